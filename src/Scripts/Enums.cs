namespace ScatterAroundExpanded.Scripts
{
	public static class Enums
	{
		/// <summary>
		/// The save file stores it as an int, so the order of the values must stay.
		/// </summary>
		public enum MarkerType
		{
			RANGED,
			THROWABLE
		}
	}
}
