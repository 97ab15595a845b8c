/*
 * Shared helpers: SomethingWentWrong sets the caller's error flag, runs its cleanup callback and
 * prints a red error. Print shows an in-game message in the given RGBA color, white by default.
 * IsSiegeAndDefence is true only for a siege-AI mission where the player's team defends.
 */
using System;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;
using static TaleWorlds.MountAndBlade.Mission;

namespace ScatterAroundExpanded.Scripts
{
	public class Utils
	{
		public static void SomethingWentWrong(Exception e, ref bool _modError, Action callback, Mission mission, MissionBehavior mode)
		{
			_modError = true;
			callback();
			// The arguments 1, 0, 0, 1 make the message opaque red.
			Print($"Something went wrong with Scatter Around Expanded. Mod DISABLED during this scene. Error : {e.Message}", 1, 0, 0, 1);
		}
		public static void Print(string message, float red = 1f, float green = 1f, float blue = 1f, float alpha = 1f)
		{
			InformationManager.DisplayMessage(new InformationMessage(message, new Color(red, green, blue, alpha)));
		}

		//this method take account mission type and player's side
		public static bool IsSiegeAndDefence(Mission mission) => mission.MissionTeamAIType == MissionTeamAITypeEnum.Siege && mission.PlayerTeam.IsDefender;
	}
}
