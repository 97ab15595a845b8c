/*
 * xUnit checks, each driving the ScatterAroundExpanded behaviour through scripted commands passed
 * to Run and then asserting one rule against Mission.Current, the scene's tagged entities or the
 * static Behaviour._datasources. Every test sets up its own state first, with Start, a "mission"
 * command or OrderMenu. Run returns the text the commands produced, so messages can be matched
 * with Assert.Contains.
 */
using ScatterAroundExpanded;
using TaleWorlds.Engine;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;
using TaleWorlds.MountAndBlade.Launcher.Library;
using Xunit;
using Behaviour = ScatterAroundExpanded.ScatterAroundExpanded;

namespace Tests
{
	/// <summary>The rules, branches and error paths that the jobs rest on.</summary>
	public class RuleTests : BattleTest
	{
		/// <summary>
		/// Packed colours, so that a marker's border can be compared exactly inside a tuple along
		/// with its active flag.
		/// </summary>
		private static readonly uint Red = new Color(1f, 0f, 0f, 1f).ToUnsignedInteger(), White = new Color(1f, 1f, 1f, 1f).ToUnsignedInteger();

		[Fact]
		public void ModuleLoadKeepsTheDefaultPathsOffSteamOrWithoutTheWorkshopConfig()
		{
			// Taken before any Start call, so both later checks compare against the untouched
			// default paths.
			string markerPath = Constants.FILE_MARKER_PATH, configPath = Constants.CONFIG_FILE_PATH;
			Start(LauncherPlatformType.Steam);
			Assert.Equal((markerPath, configPath), (Constants.FILE_MARKER_PATH, Constants.CONFIG_FILE_PATH));
			// Writes the workshop config and then starts on platform None, so the defaults must
			// hold even when that config exists.
			WriteConfig(Workshop, true);
			Start(LauncherPlatformType.None);
			Assert.Equal((markerPath, configPath), (Constants.FILE_MARKER_PATH, Constants.CONFIG_FILE_PATH));
		}

		[Fact]
		public void StartUpMissionIsIdleUntilItTurnsToBattle()
		{
			// While the mission is still in StartUp mode, the tick and F11 must spawn no markers
			// and leave the UI hidden.
			Run("mission StartUp FieldBattle scene_a Attacker", "entity fdc_strategic_archer_position_1000 5 5 0", "start", "tick", "key F11");
			Assert.Empty(Mission.Current.Scene.FindEntitiesWithTag(Constants.CUSTOM_MARKER_BASE));
			Assert.False(Behaviour._datasources.IsVisible);
			// Only the mode changes, so the same F11 now opening the UI shows that gating follows
			// the mission mode.
			Run("mode Deployment", "tick", "key F11");
			Assert.True(Behaviour._datasources.IsVisible);
		}

		[Fact]
		public void DefensiveLineTeamAIIsAddedOnlyToNoTeamAIBattlesOnPlainOrSiegeLevels()
		{
			// One tactic option is expected for NoTeamAI on a siege level. A town level leaves
			// TeamAI null, and FieldBattle keeps the general AI with no options.
			Run("mission Battle NoTeamAI field Attacker siege", "start");
			Assert.Single(Assert.IsType<TeamAIGeneral>(Mission.Current.PlayerTeam.TeamAI).TacticOptions);
			Run("mission Battle NoTeamAI town Attacker town", "start");
			Assert.Null(Mission.Current.PlayerTeam.TeamAI);
			Run("mission Battle FieldBattle field Attacker", "start");
			Assert.Empty(Assert.IsType<TeamAIGeneral>(Mission.Current.PlayerTeam.TeamAI).TacticOptions);
		}

		[Fact]
		public void AnErrorAtBattleStartIdlesTheMod()
		{
			string prefabs = Path.Combine(ModuleFolder, "Prefabs", "ScatterAroundExpanded_prefabs.xml");
			// Renaming the arrow prefab id makes battle start fail, which should report the
			// disable and keep F11 from showing the UI.
			File.WriteAllText(prefabs, File.ReadAllText(prefabs).Replace("\"fdc_archer_pos_arrow\"", "\"renamed\""));
			Run("mission Battle FieldBattle scene_a Attacker", "entity fdc_strategic_archer_position_1000 5 5 0");
			Assert.Contains("Mod DISABLED during this scene", Run("start"));
			Run("tick", "key F11");
			Assert.False(Behaviour._datasources.IsVisible);
		}

		[Fact]
		public void GroupDeactivationSwitchesOffRangedAndThrowableMarkersAndWhitensTheirBorder()
		{
			OrderMenu();
			// Places markers of two types and then deactivates group 0 through Toggle1.
			Run("key H", "key J", "key H", "key F11", "click Toggle1");
			List<MarkerEntity> markers = Groups[0]._markerEntityList;
			Assert.All(markers, m => Assert.Equal((false, White), (m.StrategicAreaScript.IsActive, m.BorderColor.ToUnsignedInteger())));
			// An arrow placed while its group is off also starts inactive with a white border.
			Run("key H");
			Assert.Equal((false, White), (markers[2].StrategicAreaScript.IsActive, markers[2].BorderColor.ToUnsignedInteger()));
			Run("click Toggle1");
			Assert.All(markers, m => Assert.Equal((true, Red), (m.StrategicAreaScript.IsActive, m.BorderColor.ToUnsignedInteger())));
		}

		[Fact]
		public void QAndERotateTheCursorWhoseRotationOutlivesTheTypeSwitch()
		{
			OrderMenu();
			// Two Q presses and one E leave one step of net turn, expected as 0.03 rad in the sine
			// term. J then switches the cursor to the infantry arrow.
			Run("key Q", "key Q", "key E", "key J", "tick");
			GameEntity cursor = Mission.Current.Scene.FindEntityWithTag(Constants.CURSOR_MAIN);
			Assert.Equal(Constants.VISIBLE_ARROW_INFANTRY, cursor.GetOldPrefabName());
			Assert.Equal((float)Math.Sin(0.03), cursor.GetGlobalFrame().rotation.s.Y, 5);
			// The placed arrow takes the cursor's kept rotation.
			Run("key H");
			Assert.Equal((float)Math.Sin(0.03), Assert.Single(Arrows).GetGlobalFrame().rotation.s.Y, 5);
		}

		[Fact]
		public void HeldHAndVRepeatEveryFifthOfASecond()
		{
			OrderMenu();
			// Presses at 0, 0.2 and 0.4 s give three arrows, and the range allows for frame
			// timing.
			Run("hold H 0.5");
			Assert.InRange(Arrows.Count, 2, 3);
			Run("hold V 0.7");
			Assert.Empty(Arrows);
			Assert.Empty(Areas);
		}

		[Fact]
		public void AttackingASiegeTogglesTheAttackersNativePointsOnly()
		{
			Run("mission Battle Siege castle Attacker", "entity strategic_archer_point 1 1 0 Defender", "entity strategic_attacker_archer_position 2 2 0 Attacker",
				"start", "tick", "key F11", "click ToggleNativePoints");
			// Pairs follow Entities() order: the defender point stays active and the attacker
			// point is switched off.
			Assert.Equal(new[] { true, false }, Entities().Take(2).Select(e => e.GetFirstScriptOfType<StrategicArea>().IsActive));
		}

		[Fact]
		public void LoadKeepsTheMarkersWithoutAFileOrSceneDataAndFindsNoUnknownSave()
		{
			WriteConfig(ModuleFolder, true);
			OrderMenu();
			// With no save anywhere, loading reports that and keeps the placed arrow.
			Assert.Contains("You never save on any map", Run("key H", "key ctrl+F"));
			Assert.Single(Arrows);
			Run("key F11", "click Saves", "click Save", "set SaveName Text named", "click SaveDone");
			// After a save named "named", loading reports it not found and the arrows are gone.
			Assert.Contains("Save not found", Run("key ctrl+F"));
			Assert.Empty(Arrows);
			OrderMenu("Battle FieldBattle scene_b Attacker");
			// On a different scene, loading reports no map data and keeps the arrow.
			Assert.Contains("Map data not found", Run("key H", "key ctrl+F"));
			Assert.Single(Arrows);
		}
	}
}
