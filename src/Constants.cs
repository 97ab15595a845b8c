/*
 * Holds the shared string names and file paths used across the mod as public static fields. They
 * are not readonly, so any code that assigns one changes it for every later reader.
 */
namespace ScatterAroundExpanded
{
	public static class Constants
	{
		public static string CURSOR_MAIN = "cursormain";
		public static string CURSOR_MARKER = "CustomMarkers";

		public static string PLAYER_START_POINT = "PlayerStratPoint";
		public static string BASIC_STRATEGIC_ARCHER_POINT = "strategic_archer_point";
		public static string BASIC_ATTACKER_STRATEGIC_ARCHER_POINT = "strategic_attacker_archer_position";
		public static string CUSTOM_STRATEGIC_ARCHER_POINT = "fdc_strategic_archer_position_1000";
		public static string CUSTOM_STRATEGIC_ARCHER_POINT_THROWABLE = "fdc_strategic_archer_position_throwable";

		public static string VISIBLE_ARROW_ARCHER = "fdc_archer_pos_arrow";
		public static string VISIBLE_ARROW_INFANTRY = "fdc_infantry_pos_arrow";

		public static string CUSTOM_MARKER_BASE = "CustomMarkerBase";

		/// <summary>
		/// Both paths are relative, so they resolve against the process's current working
		/// directory, not against this assembly's location.
		/// </summary>
		public static string FILE_MARKER_PATH = "../../Modules/ScatterAroundExpanded/savedMarkers.xml";
		public static string CONFIG_FILE_PATH = "../../Modules/ScatterAroundExpanded/SAEconfig.xml";

	}


}
