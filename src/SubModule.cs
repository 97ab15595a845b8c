/*
 * Hooks the mod into the game. At load it switches the marker save file and config file paths to
 * the Steam workshop folder when the config file is found there. At each battle or startup mission
 * it resets the error flag and adds a new ScatterAroundExpanded behavior, printing a red error if
 * that throws.
 */
using ScatterAroundExpanded.Scripts;
using System;
using System.IO;
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;
using TaleWorlds.MountAndBlade.Launcher.Library;

namespace ScatterAroundExpanded
{
    public class SubModule : MBSubModuleBase
    {
        protected override void OnSubModuleLoad()
        {
            // The paths change only when the config file exists at that location; otherwise the
            // Constants values stay as they are.
            if (LauncherPlatform.PlatformType == LauncherPlatformType.Steam)
            {
                if (File.Exists("../../../../workshop/content/261550/2878964722/SAEconfig.xml"))
                {
                    Constants.FILE_MARKER_PATH = "../../../../workshop/content/261550/2878964722/savedMarkers.xml";
                    Constants.CONFIG_FILE_PATH = "../../../../workshop/content/261550/2878964722/SAEconfig.xml";
                }
            }
            base.OnSubModuleLoad();
        }

        public override void OnMissionBehaviorInitialize(Mission mission)
		{
			base.OnMissionBehaviorInitialize(mission);
			try
			{
				if (mission.Mode == MissionMode.Battle || mission.Mode == MissionMode.StartUp)
				{
					// Clears the flag on the shared instance, which may still be set from an
					// earlier mission, before the new behavior is added.
					ScatterAroundExpanded.ScatterAroundxpandedInstance._modError = false;
					mission.AddMissionBehavior(new ScatterAroundExpanded(Mission.Current));
				}
			}
			catch (Exception e)
			{
				Utils.Print($"Something went wrong with Scatter Around Expanded. Mod DISABLED during this scene. Error : {e.Message}", 1, 0, 0, 1);
			}
		}
	}
}
