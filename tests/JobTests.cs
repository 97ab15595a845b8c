/*
 * Drives each player-facing job of the module end to end: every test feeds text commands (mission,
 * entity, start, tick, key, hold, click, set, flag, agent, order) through the base class to the
 * example host, then inspects the scene's entities, the player's groups and strategic areas, the
 * menu's view model and the files on disk. The module's statics carry over between Run calls in
 * one test, so command order matters: a mission is set up, started and ticked before keys act, and
 * markers need the order menu open with the flag placed. Tests that use advanced keys write
 * SAEconfig.xml before the battle starts.
 */
using System.Xml.Serialization;
using ScatterAroundExpanded;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.Engine.GauntletUI;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;
using TaleWorlds.MountAndBlade.Launcher.Library;
using Xunit;
using static ScatterAroundExpanded.Scripts.Enums;
using Behaviour = ScatterAroundExpanded.ScatterAroundExpanded;

namespace Tests
{
	/// <summary>One test a job of the module, each started as the player starts it.</summary>
	public class JobTests : BattleTest
	{
		/// <summary>
		/// The view model behind the F11 menu, read from the behaviour's static field, so it
		/// reflects the most recently started battle.
		/// </summary>
		private static ScatterAroundxpandedVM Menu => Behaviour._datasources;
		/// <summary>
		/// Single throws unless exactly one scene entity came from that prefab, so the lookup
		/// doubles as an assertion.
		/// </summary>
		private static GameEntity Entity(string prefab) => Entities().Single(e => e.GetOldPrefabName() == prefab);

		[Fact]
		public void ModuleLoadOnSteamSwitchesBothPathsToTheWorkshopFolderHoldingTheConfig()
		{
			// Only the workshop folder holds a config, so a save file appearing there and no
			// config in the module folder show that both paths moved.
			WriteConfig(Workshop, true);
			Start(LauncherPlatformType.Steam);
			// ctrl+S writes the quick save, so where savedMarkers.xml lands reveals the marker
			// path in use.
			Run("mission Battle FieldBattle scene_a Attacker", "start", "tick", "key ctrl+S");
			Assert.True(File.Exists(Path.Combine(Workshop, "savedMarkers.xml")));
			Assert.False(File.Exists(Path.Combine(ModuleFolder, "SAEconfig.xml")));
		}

		[Fact]
		public void AttachOnlyToBattleAndStartUpMissions()
		{
			// A Battle mission gets exactly one behaviour, the module's.
			Run("mission Battle FieldBattle scene_a Attacker", "start");
			Assert.IsType<Behaviour>(Assert.Single(Mission.Current.MissionBehaviors));
			// A StartUp mission also gets a single behaviour, while a Duel mission below gets
			// none.
			Run("mission StartUp FieldBattle scene_a Attacker", "start");
			Assert.Single(Mission.Current.MissionBehaviors);
			Run("mission Duel FieldBattle scene_a Attacker", "start");
			Assert.Empty(Mission.Current.MissionBehaviors);
			// A null mission makes attaching fail; the failure is printed as a message instead of
			// escaping as an exception.
			Assert.Contains("Something went wrong with Scatter Around Expanded. Mod DISABLED", Capture(() => new SubModule().OnMissionBehaviorInitialize(null)));
		}

		[Fact]
		public void F11OpensAndClosesTheMenuWithItsCountMarksAndSaves()
		{
			OrderMenu();
			// The first battle places one marker, saves it under the name alpha and ends.
			Run("key H", "key F11", "click Saves", "click Save", "set SaveName Text alpha", "click SaveDone", "end");
			// Ending the mission clears the static layer, so the next battle builds its own.
			Assert.Null(Behaviour._layer);
			OrderMenu();
			GauntletLayer layer = Behaviour._layer;
			Assert.False(Behaviour._movie.RootWidget.IsVisible);
			Run("key H", "key F11");
			Assert.True(Behaviour._movie.RootWidget.IsVisible);
			Assert.Equal(InputUsageMask.All, layer.InputRestrictions.InputUsageMask);
			Assert.True(MouseManager.IsCursorVisible);
			// The save name typed in the earlier battle is still shown in the new one.
			Assert.Equal("alpha", Menu.CurrentSaveNameText);
			Assert.Equal(1, Menu.MarkerAmount);
			// These widget paths follow the child order in the movie's XML; reordering its
			// children breaks them.
			Assert.True(Behaviour._movie.RootWidget.GetChild(1).GetChild(0).GetChild(0).GetChild(0).IsVisible);
			Assert.False(Behaviour._movie.RootWidget.GetChild(1).GetChild(1).GetChild(0).GetChild(0).IsVisible);
			Run("key F11");
			Assert.False(Behaviour._movie.RootWidget.IsVisible);
			// Closing the menu resets the input restrictions to Invalid and hides the cursor.
			Assert.Equal(InputUsageMask.Invalid, layer.InputRestrictions.InputUsageMask);
			Assert.False(MouseManager.IsCursorVisible);
		}

		[Fact]
		public void BattleStartMarksScenePointsAndTakesOverSiegePointsOfThePlayersSide()
		{
			// In a field battle the scene-authored fdc point gets a visible arrow at its own
			// position (x=5), and no player marker is created.
			Run("mission Battle FieldBattle scene_a Attacker", "entity fdc_strategic_archer_position_1000 5 5 0", "entity strategic_archer_point 1 1 0 Attacker", "start");
			GameEntity arrow = Assert.Single(Mission.Current.Scene.FindEntitiesWithTag(Constants.CUSTOM_MARKER_BASE));
			Assert.Equal(Constants.VISIBLE_ARROW_ARCHER, arrow.GetOldPrefabName());
			Assert.Equal(5f, arrow.GlobalPosition.X);
			Assert.Empty(Arrows);

			// In a siege only the player's side is taken over: the Defender entities at x=1 and
			// x=3 become markers in group 1, the Attacker one at x=2 does not.
			Run("mission Battle Siege castle Defender", "entity strategic_archer_point 1 1 0 Defender", "entity strategic_archer_point 2 2 0 Attacker",
				"entity strategic_attacker_archer_position 3 3 0 Defender", "start");
			Assert.Equal(new[] { 1f, 3f }, Groups[0]._markerEntityList.Select(m => m.StrategicArcherPoint.GlobalPosition.X));
			// The taken-over group starts inactive, so every area in the player's list is off.
			Assert.False(Groups[0].IsActive);
			Assert.All(Areas, area => Assert.False(area.IsActive));

			// Without team AI the module is expected to supply a general with a single
			// defensive-line tactic and to list only one of the two formations added, with 3 and 0
			// agents.
			Run("mission Battle NoTeamAI field Attacker", "formation 3", "formation 0", "start");
			var general = Assert.IsType<TeamAIGeneral>(Mission.Current.PlayerTeam.TeamAI);
			Assert.IsType<TacticDefensiveLine>(Assert.Single(general.TacticOptions));
			Assert.Single(general.Formations);
		}

		[Fact]
		public void HInTheOrderMenuPlacesRangedThenAfterJThrowableMarkers()
		{
			OrderMenu();
			// J switches the placement type, so after a tick the cursor following the flag shows
			// the infantry arrow at x=20; the next H places a throwable marker there.
			Run("key H", "flag 20 0 0", "key J", "tick");
			GameEntity cursor = Mission.Current.Scene.FindEntityWithTag(Constants.CURSOR_MAIN);
			Assert.Equal(Constants.VISIBLE_ARROW_INFANTRY, cursor.GetOldPrefabName());
			Assert.Equal(20f, cursor.GlobalPosition.X);
			Run("key H");
			// Each type maps to an area class and arrow prefab: ranged gives StrategicArea and the
			// archer arrow, throwable gives StrategicAreaThrowable and the infantry arrow.
			Assert.Equal(new[] { MarkerType.RANGED, MarkerType.THROWABLE }, Groups[0]._markerEntityList.Select(m => m.MarkerType));
			Assert.IsType<StrategicArea>(Areas[0]);
			Assert.IsType<ScatterAroundExpanded.PatchHarmony.StrategicAreaThrowable>(Areas[1]);
			Assert.Equal(new[] { Constants.VISIBLE_ARROW_ARCHER, Constants.VISIBLE_ARROW_INFANTRY }, Arrows.Select(a => a.GetOldPrefabName()));
			// Color(1, 0, 0, 1) packs to 0xFFFF0000, the red expected for group 1's arrows.
			Assert.All(Arrows, a => Assert.Equal(new Color(1f, 0f, 0f, 1f).ToUnsignedInteger(), a.FactorColor));

			// Taking the main agent away and bringing it back must keep the cursor and its
			// throwable type, now following the flag to x=30.
			Run("agent off", "tick", "tick", "agent on", "flag 30 0 0", "tick", "tick");
			cursor = Mission.Current.Scene.FindEntityWithTag(Constants.CURSOR_MAIN);
			Assert.Equal((Constants.VISIBLE_ARROW_INFANTRY, 30f), (cursor.GetOldPrefabName(), cursor.GlobalPosition.X));
			// J pressed while the agent is away still switches back to ranged, which shows as the
			// archer arrow once it returns.
			Run("key J", "agent off", "tick", "agent on", "tick");
			Assert.Equal(Constants.VISIBLE_ARROW_ARCHER, Mission.Current.Scene.FindEntityWithTag(Constants.CURSOR_MAIN)?.GetOldPrefabName());
			// Holding H for 0.3 seconds must not trip the module's error handler.
			Assert.DoesNotContain("Mod DISABLED", Run("hold H 0.3"));

			// A new battle starts without the earlier markers, so one H leaves exactly one arrow.
			Run("mission Battle FieldBattle scene_a Attacker", "start", "order open", "flag 10 0 0", "tick", "key H");
			Assert.Single(Arrows);
		}

		[Fact]
		public void VDeletesTheMarkerNearestTheOrderFlag()
		{
			OrderMenu();
			// Markers sit at x=10 and x=20; with the flag at 18 the distances are 8 and 2, so V
			// removes the one at 20.
			Run("key H", "flag 20 0 0", "key H", "flag 18 0 0", "key V");
			MarkerEntity left = Assert.Single(Groups[0]._markerEntityList);
			Assert.Equal(10f, left.CustomMarker.GlobalPosition.X);
			// Removing a marker also removes its strategic area, its arrow and its point entity.
			Assert.Same(left.StrategicAreaScript, Assert.Single(Areas));
			Assert.Same(left.CustomMarker, Assert.Single(Arrows));
			Assert.DoesNotContain(Entities(), e => e.HasTag(Constants.PLAYER_START_POINT) && e.GlobalPosition.X == 20f);
		}

		[Fact]
		public void MarkersShowWhileAltIsHeldOrTheOrderMenuIsOpen()
		{
			// The fdc entity yields a scene arrow and H yields a player marker, so both kinds of
			// visibility are checked.
			Run("mission Battle FieldBattle scene_a Attacker", "entity fdc_strategic_archer_position_1000 5 5 0", "start", "tick", "order open", "flag 10 0 0", "tick", "key H", "tick");
			GameEntity marker = Assert.Single(Arrows), sceneArrow = Mission.Current.Scene.FindEntityWithTag(Constants.CUSTOM_MARKER_BASE);
			Assert.True(marker.IsVisibleIncludeParents());
			Assert.True(sceneArrow.IsVisibleIncludeParents());
			// Closing the order menu hides both.
			Run("order close", "tick");
			Assert.False(marker.IsVisibleIncludeParents());
			Assert.False(sceneArrow.IsVisibleIncludeParents());
			// Holding Alt shows only the player's marker, outlined in red, and leaves the scene
			// arrow hidden.
			Run("hold LeftAlt 0.1");
			Assert.True(marker.IsVisibleIncludeParents());
			Assert.Equal(new Color(1f, 0f, 0f, 1f).ToUnsignedInteger(), marker.ContourColor);
			Assert.False(sceneArrow.IsVisibleIncludeParents());
			// The next tick without Alt hides the marker again and clears its contour.
			Run("tick");
			Assert.False(marker.IsVisibleIncludeParents());
			Assert.Null(marker.ContourColor);
		}

		[Fact]
		public void CtrlPCrouchesAndPStandsUpTheSelectedFormations()
		{
			// Only the selected formation of 3 agents should crouch; the unselected formation of 2
			// stays standing.
			Run("mission Battle FieldBattle scene_a Attacker", "formation 3 selected", "formation 2", "start", "tick", "key ctrl+P");
			Assert.Equal(3, Mission.Current.PlayerTeam.TeamAgents.Count(a => a.IsCrouching));
			Assert.All(Mission.Current.PlayerTeam.TeamAgents.Where(a => a.IsCrouching), a => Assert.Contains(a.Formation, Mission.Current.PlayerTeam.PlayerOrderController.SelectedFormations));
			// P without ctrl stands every agent up again.
			Run("key P");
			Assert.DoesNotContain(Mission.Current.PlayerTeam.TeamAgents, a => a.IsCrouching);
		}

		[Fact]
		public void RightAltTellsTheSelectedGroupsMarkerCount()
		{
			OrderMenu();
			// RightAlt names the selected group and its count: none at first, then 2 after two
			// presses of H.
			string output = Run("key RightAlt");
			Assert.Contains("No strategic points in this group", output);
			Assert.Contains("Group 1 Group selected", output);
			Assert.Contains("2 Strategic Points in this group", Run("key H", "key H", "key RightAlt"));
		}

		[Fact]
		public void AdvancedKeysSelectAndToggleTheNineGroups()
		{
			// The config must exist before the battle starts, because the module keeps the config
			// once read.
			WriteConfig(ModuleFolder, true);
			OrderMenu();
			// Numpad5 steps back from group 1 and wraps to group 9; Numpad6 steps forward and
			// wraps to group 1.
			Run("key H", "key Numpad5");
			Assert.Equal("Group 9", GroupManager.GroupManagerInstance.selectedGroup.Name);
			Run("key Numpad6");
			Assert.Equal("Group 1", GroupManager.GroupManagerInstance.selectedGroup.Name);
			// After ctrl+D3 and Numpad7, group 3 is selected and inactive.
			Run("key ctrl+D3", "key Numpad7");
			Assert.Equal("Group 3", GroupManager.GroupManagerInstance.selectedGroup.Name);
			Assert.False(Groups[2].IsActive);
			// alt+D1 switches group 1's marker off, turning its area off and its border white,
			// 0xFFFFFFFF.
			Run("key alt+D1");
			MarkerEntity marker = Assert.Single(Groups[0]._markerEntityList);
			Assert.False(marker.StrategicAreaScript.IsActive);
			Assert.Equal(new Color(1f, 1f, 1f, 1f).ToUnsignedInteger(), marker.BorderColor.ToUnsignedInteger());
		}

		[Fact]
		public void AdvancedNumpadKeysToggleNativePointsAndDeleteMarkers()
		{
			WriteConfig(ModuleFolder, true);
			// The scene holds a plain archer point, an attacker archer position and an fdc point;
			// one marker is then placed.
			Run("mission Battle FieldBattle scene_a Attacker", "entity strategic_archer_point 1 1 0", "entity strategic_attacker_archer_position 2 2 0",
				"entity fdc_strategic_archer_position_1000 5 5 0", "start", "tick", "order open", "flag 10 0 0", "tick", "key H", "key Numpad1");
			// Numpad1 switches off the plain archer point but leaves the attacker position active.
			Assert.False(Entity(Constants.BASIC_STRATEGIC_ARCHER_POINT).GetFirstScriptOfType<StrategicArea>().IsActive);
			Assert.True(Entity(Constants.BASIC_ATTACKER_STRATEGIC_ARCHER_POINT).GetFirstScriptOfType<StrategicArea>().IsActive);
			// Numpad2 deletes the player's markers and their areas.
			Run("key Numpad2");
			Assert.Empty(Arrows);
			Assert.Empty(Areas);
			// With nothing left to delete, V prints 0.
			Assert.Equal("0", Run("key V").Trim());
			// Numpad2 leaves one custom strategic point entity, while Numpad0 after a new marker
			// leaves none.
			Assert.Single(Entities(), e => e.GetOldPrefabName() == Constants.CUSTOM_STRATEGIC_ARCHER_POINT);
			Run("key H", "key Numpad0");
			Assert.DoesNotContain(Entities(), e => e.GetOldPrefabName() == Constants.CUSTOM_STRATEGIC_ARCHER_POINT);
			Assert.Empty(Arrows);
			Assert.Empty(Areas);
			Assert.Equal("0", Run("key V").Trim());
		}

		[Fact]
		public void QuickLoadRespawnsTheQuickSaveInItsGroupsTypesPositionsAndRotations()
		{
			WriteConfig(ModuleFolder, true);
			OrderMenu();
			// Q turns the marker, H places ranged at 10 in group 1, Numpad6 selects group 2, J
			// with H places throwable at 20, ctrl+S saves, Numpad2 deletes and ctrl+F reloads.
			Run("key Q", "key H", "key Numpad6", "flag 20 0 0", "key J", "key H", "key ctrl+S", "key Numpad2", "key ctrl+F");
			MarkerEntity ranged = Assert.Single(Groups[0]._markerEntityList), throwable = Assert.Single(Groups[1]._markerEntityList);
			Assert.Equal((MarkerType.RANGED, 10f), (ranged.MarkerType, ranged.StrategicArcherPoint.GlobalPosition.X));
			Assert.Equal((MarkerType.THROWABLE, 20f), (throwable.MarkerType, throwable.StrategicArcherPoint.GlobalPosition.X));
			// Q turned the marker 0.03 radians about Z, so the side vector (1, 0, 0) becomes (cos
			// 0.03, sin 0.03), and its Y is about 0.029996.
			Assert.Equal((float)Math.Sin(0.03), ranged.CustomMarker.GetGlobalFrame().rotation.s.Y, 5);
			Assert.Equal(new[] { ranged.StrategicAreaScript, throwable.StrategicAreaScript }, Areas);
			// After loading again over the loaded markers, V's last printed line is expected to be
			// 1.
			Assert.Equal("1", Run("key ctrl+F", "key V").Split('\n', StringSplitOptions.RemoveEmptyEntries).Last().Trim());
		}

		[Fact]
		public void LoadedMarkersShowLikePlacedOnesInEveryBattle()
		{
			WriteConfig(ModuleFolder, true);
			// The second battle loads the save made in the first, so loaded markers must behave
			// like placed ones both times.
			for (int battle = 0; battle < 2; battle++)
			{
				OrderMenu();
				if (battle == 0)
				{
					Run("key H", "key ctrl+S");
				}
				Run("key ctrl+F", "tick");
				GameEntity loaded = Assert.Single(Arrows);
				Assert.True(loaded.IsVisibleIncludeParents());
				Run("order close", "tick");
				Assert.False(loaded.IsVisibleIncludeParents());
				// Toggling the menu with F11 must not stop Alt from showing the loaded marker.
				Run("key F11", "hold LeftAlt 0.1");
				Assert.True(loaded.IsVisibleIncludeParents());
				Assert.Equal(1, Menu.MarkerAmount);
			}
		}

		[Fact]
		public void ConfigFileIsWrittenWithAdvancedModeOffWhenMissingAndReadWhenPresent()
		{
			OrderMenu();
			// No config exists yet, so the module writes one with advanced mode off and Numpad6
			// leaves group 1 selected.
			Run("key Numpad6");
			string config = Path.Combine(ModuleFolder, "SAEconfig.xml");
			using (FileStream file = File.OpenRead(config))
			{
				Assert.False(((XmlConfig)new XmlSerializer(typeof(XmlConfig)).Deserialize(file)).AdvancedModeActivated);
			}
			Assert.Equal("Group 1", GroupManager.GroupManagerInstance.selectedGroup.Name);
			WriteConfig(ModuleFolder, true);
			// Clearing the kept config makes the module reread the file, now with advanced mode
			// on.
			ConfigFileManager.ConfigFileManagerInstance._configFile = null;
			Run("key Numpad6");
			Assert.Equal("Group 2", GroupManager.GroupManagerInstance.selectedGroup.Name);
		}

		[Fact]
		public void MenuButtonsToggleSelectAndDeleteGroupsAndMarkers()
		{
			Run("mission Battle FieldBattle scene_a Attacker", "entity strategic_archer_point 1 1 0", "start", "tick", "order open", "flag 10 0 0", "tick", "key H", "key F11", "click DisableAllGroups");
			Assert.All(Groups, g => Assert.False(g.IsActive));
			Assert.False(Areas.Single().IsActive);
			// After all groups are reactivated, Toggle3 turns only group 3 off and Select5 selects
			// group 5.
			Run("click ActivateAllGroups", "click Toggle3", "click Select5");
			Assert.Equal(new[] { true, true, false }, Groups.Take(3).Select(g => g.IsActive));
			Assert.Equal("Group 5", GroupManager.GroupManagerInstance.selectedGroup.Name);
			// These paths follow the movie XML's child order and check the rows of groups 3 and 5.
			Assert.False(Behaviour._movie.RootWidget.GetChild(1).GetChild(2).GetChild(1).GetChild(0).IsVisible);
			Assert.True(Behaviour._movie.RootWidget.GetChild(1).GetChild(4).GetChild(0).GetChild(0).IsVisible);
			Assert.Equal(1, Menu.MarkerAmount);
			// ToggleNativePoints switches off the scene's archer point, and DeletePlayerMarkers
			// removes the marker along with its area.
			Run("click ToggleNativePoints", "click DeletePlayerMarkers");
			Assert.False(Entity(Constants.BASIC_STRATEGIC_ARCHER_POINT).GetFirstScriptOfType<StrategicArea>().IsActive);
			Assert.Empty(Arrows);
			Assert.Empty(Areas);
		}

		[Fact]
		public void MenuSavesAreNamedListedOnceSelectedLoadedAndDeleted()
		{
			OrderMenu("Battle Siege castle Defender");
			string[] save(string name) => new[] { "click Save", $"set SaveName Text {name}", "click SaveDone" };
			// first is saved with one marker and second with two; saving first again keeps a
			// single entry listed after second, and the empty name adds none.
			Run(new[] { "key H", "key F11", "click Saves" }.Concat(save("first")).Append("flag 20 0 0").Append("key H").Concat(save("second")).Concat(save("first")).Concat(save("")).ToArray());
			Assert.Equal(new[] { "second", "first" }, Menu.SaveList.ItemList.Select(i => i.StringItem));
			// Index 1 selects first, which was re-saved with both markers, so loading it gives 2.
			Run("click DeletePlayerMarkers", "set SaveSelector SelectedIndex 1", "click Load");
			Assert.Equal(2, Groups[0]._markerEntityList.Count);
			// After both deletes, second is left both in the menu and in the save file.
			Run("click DeleteSave", "click DeleteSave");
			Assert.Equal("second", Assert.Single(Menu.SaveList.ItemList).StringItem);
			Assert.Equal(new[] { "second" }, SaveFileManager.SaveFileManagerInstance.getSavesName(Mission.Current));
		}

		[Fact]
		public void SaveFileKeepsEachScenesAttackerAndDefenderSaves()
		{
			WriteConfig(ModuleFolder, true);
			// The last two quick saves share scene and side, so only one of them is expected in
			// the file.
			foreach (string mission in new[] { "Battle FieldBattle scene_a Defender", "Battle Siege castle Defender", "Battle Siege castle Attacker", "Battle Siege castle Attacker" })
			{
				OrderMenu(mission);
				Run("key H", "key ctrl+S");
			}
			XmlEntity file;
			using (FileStream stream = File.OpenRead(Path.Combine(ModuleFolder, "savedMarkers.xml")))
			{
				file = (XmlEntity)new XmlSerializer(typeof(XmlEntity)).Deserialize(stream);
			}
			Assert.Equal(new[] { "scene_a", "castle" }, file.MapList.Select(m => m.MapName));
			// The field battle's quick save, made as Defender, is expected under AttackerSaves,
			// with DefencerSaves empty.
			Assert.Equal(("quicksave", 0), (file.MapList[0].AttackerSaves.Single().SavedName, file.MapList[0].DefencerSaves.Count));
			Assert.Single(file.MapList[1].DefencerSaves.Single().MarkerList);
			Assert.Single(file.MapList[1].AttackerSaves.Single().MarkerList);
		}

		[Fact]
		public void AnErrorDeletesThePlayersMarkersAndIdlesTheModForThatBattleOnly()
		{
			WriteConfig(ModuleFolder, true);
			// The siege defender's own archer point becomes a marker when the battle starts.
			Run("mission Battle Siege castle Defender", "entity strategic_archer_point 1 1 0 Defender", "start", "tick");
			Assert.Single(Arrows);
			// A save file that cannot be read makes the next quick save fail.
			File.WriteAllText(Path.Combine(ModuleFolder, "savedMarkers.xml"), "not a save file");
			// The failure deletes the player's markers and their areas.
			Assert.Contains("Mod DISABLED during this scene", Run("key ctrl+S"));
			Assert.Empty(Arrows);
			Assert.Empty(Areas);
			// For the rest of this battle H places nothing.
			Run("order open", "tick", "key H");
			Assert.Empty(Arrows);
			// A new battle brings the module back, so H places a marker again.
			OrderMenu();
			Run("key H");
			Assert.Single(Arrows);
		}
	}
}
