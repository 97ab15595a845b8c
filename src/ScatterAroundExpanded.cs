/*
 * Lets the player place, group, show, rotate and delete archer and throwable strategic-area
 * markers during battle, duel and deployment missions. The screen hooks build a Gauntlet layer and
 * view model, which are shared through static fields. AfterStart puts visible arrows over the
 * scene's own custom points and, in sieges, seeds markers over the player side's active points.
 * Each screen tick then reads keys and, while the order menu is open, moves a cursor entity to the
 * order flag and spawns or deletes markers at it. Placed markers live in GroupManager groups as
 * MarkerEntity objects, and allCustomMarkerList keeps their arrow entities for visibility and
 * deletion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ScatterAroundExpanded.Scripts;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.Engine.GauntletUI;
using TaleWorlds.GauntletUI.Data;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;
using TaleWorlds.MountAndBlade.View.MissionViews;
using TaleWorlds.ScreenSystem;
using TaleWorlds.InputSystem;
using static ScatterAroundExpanded.Scripts.Enums;

namespace ScatterAroundExpanded
{
	public class ScatterAroundExpanded : MissionView
	{
		private static ScatterAroundExpanded _instanceMain;
		/// <summary>
		/// Returns the last constructed view, or builds one for Mission.Current when none exists
		/// yet. The constructor also stores itself here, so a view created by the game replaces any
		/// earlier instance.
		/// </summary>
		public static ScatterAroundExpanded ScatterAroundxpandedInstance
		{
			get
			{
				if (_instanceMain == null)
				{
					_instanceMain = new ScatterAroundExpanded(Mission.Current);
				}
				return _instanceMain;
			}
		}

		/// <summary>
		/// Type used for the next H placement. J flips it between RANGED and THROWABLE, and the
		/// two-argument SpawnCustomMarker overwrites it with the type it just placed.
		/// </summary>
		private Enums.MarkerType markerWantedToSpawn = Enums.MarkerType.RANGED;
		/// <summary>
		/// Type the current cursor entity was built for. When it differs from markerWantedToSpawn,
		/// CustomMarkerFollowCursor rebuilds the cursor.
		/// </summary>
		private Enums.MarkerType lastVisualMarkerType = Enums.MarkerType.RANGED;
		/// <summary>
		/// Cursor rotation carried over when the cursor entity is rebuilt for another type, so
		/// turning done with Q/E is kept.
		/// </summary>
		private Mat3 lastKnowRotationForVisualMarker = Mat3.Identity;

		/// <summary>
		/// Last visibility that ShowBaseStratArea applied. It starts false, so the first tick with
		/// the order menu closed changes nothing.
		/// </summary>
		private bool isCustomMarkersShown = false;

		/// <summary>
		/// Entity that tracks the order flag while the order menu is open and shows the type and
		/// group colour of the next marker. It stays null until a main agent exists.
		/// </summary>
		private GameEntity cursorMarker;
		/// <summary>
		/// Arrow entities of placed markers, kept in step with the groups' MarkerEntity lists. It
		/// drives Alt and order-menu visibility, and single deletion matches entries in it by
		/// native Pointer.
		/// </summary>
		internal List<GameEntity> allCustomMarkerList = new List<GameEntity>();
		/// <summary>
		/// Layer, movie and view model are static and shared by every instance. They are set in
		/// OnMissionScreenInitialize and cleared in OnMissionScreenFinalize. CheckInputKeyPressed
		/// reads _datasources, so input handling needs the screen to be initialized first.
		/// </summary>
		public static GauntletLayer _layer;
		public static IGauntletMovie _movie;
		public static ScatterAroundxpandedVM _datasources;
		/// <summary>
		/// Once true, IsBattleWithSpecialCases returns false and all per-tick handling stops. Each
		/// catch passes this flag by ref to Utils.SomethingWentWrong.
		/// </summary>
		public bool _modError = false;

		/// <summary>
		/// Time of the last placement by H, whether from a press or a repeat. The long-press check
		/// compares DateTime.Now against it and resets it after each spawn.
		/// </summary>
		private DateTime lastMarkerPosedTimer;
		private DateTime lastMarkerDeletedTimer;
		/// <summary>
		/// Sets itself as the shared instance and creates a GroupManager without keeping the
		/// reference. The rest of the class reaches groups only through
		/// GroupManager.GroupManagerInstance. Both repeat timers start at the current time.
		/// </summary>
		public ScatterAroundExpanded(Mission _mission)
		{
			_instanceMain = this;
			new GroupManager();
			this.lastMarkerPosedTimer = DateTime.Now;
			this.lastMarkerDeletedTimer = DateTime.Now;
		}

		public override void OnMissionScreenInitialize()
		{
			base.OnMissionScreenInitialize();
			// The view model receives the group manager and the mission, and the movie is bound to
			// it so the HUD reads its values.
			_datasources = new ScatterAroundxpandedVM(GroupManager.GroupManagerInstance, Mission.Current);

			_layer = new GauntletLayer(24, "GauntletLayer", false); // 24 -> top priority | "GauntletLayer" -> Optional Name
			_movie = _layer.LoadMovie("ScatterAroundxpandedVMIconHUD", _datasources);
			MissionScreen.AddLayer(_layer);
		}

		public override void OnMissionScreenFinalize()
		{
			base.OnMissionScreenFinalize();
			MissionScreen.RemoveLayer(_layer);
			_layer = null;
			_movie = null;
			_datasources = null;
		}

		public override void AfterStart()
		{
			base.AfterStart();

			try
			{
				// Only these modes get the arrows, the special team AI and siege seeding; other
				// missions leave the scene untouched.
				if (Mission.Mode == MissionMode.Battle || Mission.Mode == MissionMode.Duel || Mission.Mode == MissionMode.Deployment)
				{
					List<GameEntity> entities = new List<GameEntity>();
					// GetEntities fills a snapshot list, so instantiating arrows inside the loop
					// does not change what is iterated.
					Mission.Current.Scene.GetEntities(ref entities);

					foreach (GameEntity entity in entities)
					{
						if (entity.HasScriptOfType<StrategicArea>())
						{
							if (!entity.HasTag(Constants.PLAYER_START_POINT) || !entity.HasTag(Constants.CURSOR_MARKER))
							{
								// Scene-authored custom archer points get a visible archer arrow
								// at their frame. The arrow is tagged CUSTOM_MARKER_BASE so
								// ShowBaseStratArea can show it with the order menu and
								// DeleteAllNonCustomMarker can remove it. It is not parented to
								// the point.
								if (entity.GetOldPrefabName() == Constants.CUSTOM_STRATEGIC_ARCHER_POINT)
								{
									GameEntity arrowVisibilitySelector = GameEntity.Instantiate(Mission.Current.Scene, Constants.VISIBLE_ARROW_ARCHER, entity.GetGlobalFrame());
									arrowVisibilitySelector.AddTag(Constants.CUSTOM_MARKER_BASE);
									arrowVisibilitySelector.SetVisibilityExcludeParents(true);
									arrowVisibilitySelector.GetGlobalScale().Normalize();
									arrowVisibilitySelector.SetMobility(GameEntity.Mobility.dynamic);
								}
							}
						}
					}

					// Runs after the arrow pass and before siege seeding, and only acts on
					// missions without team AI.
					setSpecialScene();

					// In sieges, one RANGED marker is spawned into the selected group over each
					// active scene archer point usable by the player's side.
					if (Mission.MissionTeamAIType == Mission.MissionTeamAITypeEnum.Siege)
					{
						if (Mission.Current.Teams.Player.IsDefender)
						{
							SpawnMarkersForSiegeDependingOnSide(BattleSideEnum.Defender);
						}

						if (Mission.Current.Teams.Player.IsAttacker)
						{
							SpawnMarkersForSiegeDependingOnSide(BattleSideEnum.Attacker);
						}

						//Deactivation of the "default" group that none player understand what's doing
						GroupManager.GroupManagerInstance.GetAllGroups().Where(x => x.Name == "Group 1").Single().IsActive = false;
					}
				}
			}
			catch (Exception exc)
			{
				// Errors here pass DeleteAllCustomMarker as the cleanup callback. A Single call
				// that finds no group named "Group 1", or more than one, also ends up in this
				// catch.
				Utils.SomethingWentWrong(exc, ref _modError, this.DeleteAllCustomMarker, Mission.Current, this);
			}
		}

		public override void OnMissionScreenTick(float dt)
		{
			base.OnMissionScreenTick(dt);

			// Unlike IsBattleWithoutSpecialCases, this gate also admits missions without team AI,
			// which setSpecialScene equips.
			if (IsBattleWithSpecialCases())
			{
				try
				{
					// Key handling and Alt visibility run on every tick even without a main agent;
					// only the cursor work needs the agent's look frame.
					CheckInputKeyPressed();
					ShowMarkerWhenAltPressed(); //to see custom markers as player
					if (Mission.Current.MainAgent != null)
					{
						if (Mission.Current.IsOrderMenuOpen)
						{
							// Opening the menu reveals the scene arrows and the cursor. The cursor
							// is then moved to the order flag, and H, J, V, Q and E are read.
							ShowBaseStratArea(true);
							ManageLogicWhenOrderMenuIsOpen();
						}
						else
						{
							ShowBaseStratArea(false);
							// With the menu closed, the cursor is created or recoloured but not
							// moved to the order flag.
							CustomMarkerFollowCursor();
						}
					}
					else
					{
						// Without a main agent there is no look frame to build a cursor from, so
						// the existing cursor entity is removed and the field cleared. A new RANGED
						// cursor is built once the agent is back.
						if (this.cursorMarker != null)
						{
							this.cursorMarker.Remove(1);
							this.cursorMarker = null;
							this.lastVisualMarkerType = Enums.MarkerType.RANGED;
						}
					}
				}
				catch (Exception exc)
				{
					Utils.SomethingWentWrong(exc, ref _modError, this.DeleteAllCustomMarker, Mission.Current, this);
				}
			}
		}

		/// <summary>
		/// When the mission has no team AI, gives the player team a general team AI with a
		/// defensive-line tactic. This applies to battle scenes whose SceneLevels is empty or
		/// "siege". DeleteAllNonCustomMarker later reads PlayerTeam.TeamAI, which this supplies on
		/// such scenes.
		/// </summary>
		private void setSpecialScene()
		{
			//And agent AI
			if (Mission.MissionTeamAIType == Mission.MissionTeamAITypeEnum.NoTeamAI)
			{
				if (Mission.Mode == MissionMode.Battle && (Mission.Current.SceneLevels.Equals("") || Mission.Current.SceneLevels.Equals("siege")))
				{
					TeamAIGeneral teamTactic = new TeamAIGeneral(Mission.Current, Mission.Current.Teams.Player, 10f, 1f);
					TacticComponent defenseTactic = new TacticDefensiveLine(Mission.Current.Teams.Player);
					teamTactic.OnTacticAppliedForFirstTime();
					teamTactic.AddTacticOption(defenseTactic);

					//Compute cause of tacticOption but not show that we are active presense (so other Formation Ai behave like that)
					foreach (Formation f in Mission.Current.Teams.Player.FormationsIncludingEmpty.ToList())
					{
						// Empty formations are skipped, and ToList takes a snapshot of the
						// formation set before it is walked.
						if (f.CountOfUnits > 0)
						{
							teamTactic.OnUnitAddedToFormationForTheFirstTime(f);
						}
					}
					Mission.Current.Teams.Player.AddTeamAI(teamTactic, false);
				}
			}
		}

		/// <summary>
		/// Player-placed entities carry PLAYER_START_POINT or CURSOR_MARKER, so the filter keeps
		/// only scene points of either basic archer prefab. Those points must also be active and
		/// usable by side.
		/// </summary>
		private void SpawnMarkersForSiegeDependingOnSide(BattleSideEnum side)
		{
			List<GameEntity> entities = new List<GameEntity>();

			Mission.Current.Scene.GetEntities(ref entities);
			var entityLists = entities
				.Where(entity => entity.HasScriptOfType<StrategicArea>()
						&& !entity.HasTag(Constants.PLAYER_START_POINT)
						&& !entity.HasTag(Constants.CURSOR_MARKER)
						&& (entity.GetOldPrefabName() == Constants.BASIC_STRATEGIC_ARCHER_POINT || entity.GetOldPrefabName() == Constants.BASIC_ATTACKER_STRATEGIC_ARCHER_POINT)
						&& entity.GetFirstScriptOfType<StrategicArea>().IsUsableBy(side)
						&& entity.GetFirstScriptOfType<StrategicArea>().IsActive)
							.Select(entity => entity)
							.ToList();

			// Each point yields a RANGED marker at its exact global frame, placed in the selected
			// group. The two-argument overload also resets markerWantedToSpawn to RANGED. ToList
			// already fixed the set, so the new entities are not revisited.
			entityLists.ForEach(entity => { //For every strategic points Active on this side of the battle
				WorldFrame strategicPointLocation = new WorldFrame(
							entity.GetGlobalFrame().rotation,
							entity.GetGlobalFrame().origin.ToWorldPosition());
				SpawnCustomMarker(entity.GetGlobalFrame(), Enums.MarkerType.RANGED);
			});
		}

		/// <summary>
		/// Same mode and error test as IsBattleWithSpecialCases, but it also rejects missions whose
		/// team AI type is NoTeamAI.
		/// </summary>
		private bool IsBattleWithoutSpecialCases()
		{
			return (Mission.Mode == MissionMode.Battle || Mission.Mode == MissionMode.Duel || Mission.Mode == MissionMode.Deployment) && Mission.MissionTeamAIType != Mission.MissionTeamAITypeEnum.NoTeamAI && !_modError;
		}

		private bool IsBattleWithSpecialCases()
		{
			return (Mission.Mode == MissionMode.Battle || Mission.Mode == MissionMode.Duel || Mission.Mode == MissionMode.Deployment) && !_modError;
		}

		/// <summary>
		/// Called on each tick while the order menu is open and a main agent exists.
		/// CustomMarkerFollowCursor runs first, so the cursor exists and matches the chosen type
		/// before H reads its frame.
		/// </summary>
		private void ManageLogicWhenOrderMenuIsOpen()
		{
			CustomMarkerFollowCursor();
			if (this.cursorMarker != null)
			{
				// Only the position comes from the order flag; the rotation stays as Q/E left it.
				this.cursorMarker.SetLocalPosition(MissionScreen.GetOrderFlagPosition());

				if (Input.IsKeyDown(InputKey.Q))
				{
					// Q and E turn the cursor by the same step in opposite directions on every
					// tick the key is held, so turn speed follows the frame rate.
					RotateCursorMarker(0.03F);
				}
				if (Input.IsKeyDown(InputKey.E))
				{
					RotateCursorMarker(-0.03F);
				}
			}

			if (Input.IsKeyPressed(InputKey.H))
			{
				// A press spawns a marker at once and resets the repeat timer, so a hold waits a
				// full 0.2 s before its first repeat. The HUD count is rebuilt from all entities
				// tagged CURSOR_MARKER, the tag that placed arrows carry.
				SpawnCustomMarker(this.cursorMarker.GetGlobalFrame(), this.markerWantedToSpawn);
				this.lastMarkerPosedTimer = DateTime.Now;
				_datasources.UpdateMarkerCount(Mission.Current.Scene.FindEntitiesWithTag(Constants.CURSOR_MARKER).ToList());
			}

			if (Input.IsKeyPressed(InputKey.J))
			{
				// J alternates between RANGED and THROWABLE; any other value falls back to RANGED.
				// The cursor visual is rebuilt on the next tick, when CustomMarkerFollowCursor
				// sees the mismatch with lastVisualMarkerType.
				switch (this.markerWantedToSpawn)
				{
					case Enums.MarkerType.RANGED:
						this.markerWantedToSpawn = Enums.MarkerType.THROWABLE;
						break;
					case Enums.MarkerType.THROWABLE:
						this.markerWantedToSpawn = Enums.MarkerType.RANGED;
						break;
					default:
						this.markerWantedToSpawn = Enums.MarkerType.RANGED;
						break;
				}

				Utils.Print(markerWantedToSpawn.ToString() + " type selected.", 1, 1, 1, 1);
			}

			//To be able to constantly produce spawn of marker with long press
			if ((DateTime.Now.Ticks - lastMarkerPosedTimer.Ticks) >= 2000000 /* = 0.2 second */) {
				// Because a press resets the timer earlier in the same tick, one tick never spawns
				// twice. Example: H pressed at 0.0 s spawns one marker; if held, more follow at
				// about 0.2, 0.4 and 0.6 s. The repeat reads the frame of the entity tagged
				// CURSOR_MAIN, which is the cursor.
				if (Input.IsKeyDown(InputKey.H))
				{
					GameEntity cursorMainEntity = Mission.Current.Scene.FindEntityWithTag(Constants.CURSOR_MAIN);
					WorldFrame strategicPointOldPrefabLocation = new WorldFrame(
								cursorMainEntity.GetGlobalFrame().rotation,
								cursorMainEntity.GetGlobalFrame().origin.ToWorldPosition());
					SpawnCustomMarker(cursorMainEntity.GetGlobalFrame(), this.markerWantedToSpawn);
					this.lastMarkerPosedTimer = DateTime.Now;
				}
			}

			if (Input.IsKeyPressed(InputKey.V))
			{
				// Deletion mirrors placement: a press deletes once and resets the timer, and a
				// hold repeats every 0.2 s.
				DeleteNearestMarker();
				this.lastMarkerDeletedTimer = DateTime.Now;
			}

			//To be able to constantly produce deletion of marker with long press
			if ((DateTime.Now.Ticks - lastMarkerDeletedTimer.Ticks) >= 2000000 /* = 0.2 second */) {
				if (Input.IsKeyDown(InputKey.V))
				{
					DeleteNearestMarker();
					this.lastMarkerDeletedTimer = DateTime.Now;
				}
			}
		}

		/// <summary>
		/// Numpad, Ctrl/Alt digit and quicksave bindings only work in advanced mode. F11, Right Alt
		/// and P always work.
		/// </summary>
		private void CheckInputKeyPressed()
		{
			if (ConfigFileManager.ConfigFileManagerInstance.ConfigFile.AdvancedModeActivated)
			{
				CheckNumpadKeyBind();
				CheckCTRLGroupKeyBind();
				CheckALTGroupKeyBind();
				CheckSaveAndLoadKeyBind();
			}

			if (Input.IsKeyPressed(InputKey.F11))
			{
				// F11 opens the menu when it is hidden. When it is visible, F11 calls the view
				// model's ButtonActivation instead of MenuShowsUp(false). The marker count is
				// refreshed either way.
				if (!_datasources.IsVisible)
				{
					MenuShowsUp(true);
				}
				else
				{
					_datasources.ButtonActivation();
				}
				_datasources.UpdateMarkerCount(Mission.Current.Scene.FindEntitiesWithTag(Constants.CURSOR_MARKER).ToList());
			}

			if (Input.IsKeyPressed(InputKey.RightAlt))
			{
				DisplayNbCustomMarkerPlaced();
				Utils.Print(GroupManager.GroupManagerInstance.selectedGroup.Name + " Group selected", 1, 1, 1, 1);
			}

			// Ctrl+P crouches and plain P stands up the agents of the selected formations. The two
			// tests exclude each other, so one press never does both.
			if (this.Input.IsControlDown() && this.Input.IsKeyPressed(InputKey.P))
			{
				SelectedFormationGoCrouch(true);
				Utils.Print("Unit(s) to crouch !", 1, 1, 1, 1);
			}
			if (!this.Input.IsControlDown() && this.Input.IsKeyPressed(InputKey.P))
			{
				SelectedFormationGoCrouch(false);
				Utils.Print("Unit(s) get up !", 1, 1, 1, 1);
			}
		}

		private void SelectedFormationGoCrouch(bool isCrouching)
		{
			// Agents are picked by whether their formation is among the order controller's
			// selected formations.
			Mission.Current.PlayerTeam.TeamAgents.Where(a => Mission.Current.PlayerTeam.PlayerOrderController.SelectedFormations.Contains(a.Formation)).ToList().ForEach(e => e.SetCrouchMode(isCrouching));
		}

		#region in game key bind to configure markers
		/// <summary>
		/// Numpad 5 and 6 step through the groups and 7 flips the selected group's IsActive. Numpad
		/// 1 flips the scene points, 2 deletes player markers, and 0 deletes both scene points and
		/// player markers.
		/// </summary>
		private void CheckNumpadKeyBind()
		{
			if (Input.IsKeyPressed(InputKey.Numpad5))
			{
				GroupManager.GroupManagerInstance.Previous();
			}
			if (Input.IsKeyPressed(InputKey.Numpad6))
			{
				GroupManager.GroupManagerInstance.Next();
			}
			if (Input.IsKeyPressed(InputKey.Numpad7))
			{
				GroupManager.GroupManagerInstance.selectedGroup.IsActive = !GroupManager.GroupManagerInstance.selectedGroup.IsActive;
			}
			if (Input.IsKeyPressed(InputKey.Numpad1))
			{
				ToogleAllNonCustomMarker();
			}
			if (Input.IsKeyPressed(InputKey.Numpad2))
			{
				DeleteAllCustomMarker();
			}
			if (Input.IsKeyPressed(InputKey.Numpad0))
			{
				DeleteAllNonCustomMarker();
			}
		}

		/// <summary>
		/// Ctrl plus digit n selects group index n + 1, so Ctrl+1 picks index 2 and Ctrl+9 picks
		/// index 10. Indexes below 2 cannot be reached here.
		/// </summary>
		private void CheckCTRLGroupKeyBind()
		{
			if (this.Input.IsControlDown() && Input.IsKeyPressed(InputKey.D1))
			{
				GroupManager.GroupManagerInstance.SetSelectedGroup(2, true);
			}
			if (this.Input.IsControlDown() && Input.IsKeyPressed(InputKey.D2))
			{
				GroupManager.GroupManagerInstance.SetSelectedGroup(3, true);
			}
			if (this.Input.IsControlDown() && Input.IsKeyPressed(InputKey.D3))
			{
				GroupManager.GroupManagerInstance.SetSelectedGroup(4, true);
			}
			if (this.Input.IsControlDown() && Input.IsKeyPressed(InputKey.D4))
			{
				GroupManager.GroupManagerInstance.SetSelectedGroup(5, true);
			}
			if (this.Input.IsControlDown() && Input.IsKeyPressed(InputKey.D5))
			{
				GroupManager.GroupManagerInstance.SetSelectedGroup(6, true);
			}
			if (this.Input.IsControlDown() && Input.IsKeyPressed(InputKey.D6))
			{
				GroupManager.GroupManagerInstance.SetSelectedGroup(7, true);
			}
			if (this.Input.IsControlDown() && Input.IsKeyPressed(InputKey.D7))
			{
				GroupManager.GroupManagerInstance.SetSelectedGroup(8, true);
			}
			if (this.Input.IsControlDown() && Input.IsKeyPressed(InputKey.D8))
			{
				GroupManager.GroupManagerInstance.SetSelectedGroup(9, true);
			}
			if (this.Input.IsControlDown() && Input.IsKeyPressed(InputKey.D9))
			{
				GroupManager.GroupManagerInstance.SetSelectedGroup(10, true);
			}
		}

		/// <summary>
		/// Alt plus digit n toggles group index n + 1, with the same mapping as the Ctrl bindings.
		/// Holding Left Alt for this also shows every placed marker through
		/// ShowMarkerWhenAltPressed.
		/// </summary>
		private void CheckALTGroupKeyBind()
		{
			if (this.Input.IsAltDown() && Input.IsKeyPressed(InputKey.D1))
			{
				GroupManager.GroupManagerInstance.ToogleSelectedGroup(2);
			}
			if (this.Input.IsAltDown() && Input.IsKeyPressed(InputKey.D2))
			{
				GroupManager.GroupManagerInstance.ToogleSelectedGroup(3);
			}
			if (this.Input.IsAltDown() && Input.IsKeyPressed(InputKey.D3))
			{
				GroupManager.GroupManagerInstance.ToogleSelectedGroup(4);
			}
			if (this.Input.IsAltDown() && Input.IsKeyPressed(InputKey.D4))
			{
				GroupManager.GroupManagerInstance.ToogleSelectedGroup(5);
			}
			if (this.Input.IsAltDown() && Input.IsKeyPressed(InputKey.D5))
			{
				GroupManager.GroupManagerInstance.ToogleSelectedGroup(6);
			}
			if (this.Input.IsAltDown() && Input.IsKeyPressed(InputKey.D6))
			{
				GroupManager.GroupManagerInstance.ToogleSelectedGroup(7);
			}
			if (this.Input.IsAltDown() && Input.IsKeyPressed(InputKey.D7))
			{
				GroupManager.GroupManagerInstance.ToogleSelectedGroup(8);
			}
			if (this.Input.IsAltDown() && Input.IsKeyPressed(InputKey.D8))
			{
				GroupManager.GroupManagerInstance.ToogleSelectedGroup(9);
			}
			if (this.Input.IsAltDown() && Input.IsKeyPressed(InputKey.D9))
			{
				GroupManager.GroupManagerInstance.ToogleSelectedGroup(10);
			}
		}

		/// <summary>
		/// Placed arrows are visible while the order menu is open or Left Alt is held, and hidden
		/// otherwise. Group contour colours show only while Left Alt is held. Visibility is set
		/// only when it differs from the current state.
		/// </summary>
		private void ShowMarkerWhenAltPressed()
		{
			if (allCustomMarkerList.Count > 0)
			{
				if (Mission.Current.IsOrderMenuOpen == true) //Engine has planed that
				{
					foreach (GameEntity markers in allCustomMarkerList)
					{
						if (!markers.IsVisibleIncludeParents())
						{
							markers.SetVisibilityExcludeParents(true);
						}
					}
				}
				else
				{
					if (!Input.IsKeyDown(InputKey.LeftAlt))
					{
						foreach (GameEntity markers in allCustomMarkerList)
						{
							if (markers.IsVisibleIncludeParents())
							{
								markers.SetVisibilityExcludeParents(false);
							}
						}
					}
				}
			}

			// This part runs even with no placed markers, so contour colours follow Left Alt
			// whether or not markers exist.
			if (Input.IsKeyDown(InputKey.LeftAlt))
			{
				foreach (GameEntity markers in allCustomMarkerList)
				{
					if (!markers.IsVisibleIncludeParents())
					{
						markers.SetVisibilityExcludeParents(true);
					}
				}
				GroupManager.GroupManagerInstance.ActivateContourColorForAll(true);
			}
			else
			{
				GroupManager.GroupManagerInstance.ActivateContourColorForAll(false);
			}
		}

		/// <summary>
		/// Ctrl+F loads and Ctrl+S saves markers, both under the single fixed name quicksave.
		/// </summary>
		private void CheckSaveAndLoadKeyBind()
		{
			if (this.Input.IsControlDown() && Input.IsKeyPressed(InputKey.F))
			{
				SaveFileManager.SaveFileManagerInstance.LoadMarkersFromFile("quicksave");
			}
			if (this.Input.IsControlDown() && Input.IsKeyPressed(InputKey.S))
			{
				SaveFileManager.SaveFileManagerInstance.SaveMarkersIntoFile("quicksave");
			}
		}
		#endregion

		/// <summary>
		/// Finds, across every group, the placed marker whose arrow is nearest the order flag, and
		/// deletes it. Only a strictly smaller distance replaces the best, so ties keep the first
		/// marker met. Example: arrows 3 m and 5 m away leave the 3 m one chosen. With no markers
		/// at all nothing is deleted, but the count is still printed.
		/// </summary>
		private void DeleteNearestMarker()
		{
			MarkerEntity betterEntityArrow = null;
			MarkerEntity findMarker = null; //MarkerEntity to delete
			GroupManager.Group groupOfMarker = null; //Owner group
			GroupManager.GroupManagerInstance.GetAllGroups().ForEach(group => //Then for the closest point to the player
			{
				List<MarkerEntity> _markerEntityList = group._markerEntityList;

				foreach (MarkerEntity markerEntity in _markerEntityList)
				{
					if (betterEntityArrow != null)
					{
						if (markerEntity.CustomMarker.GlobalPosition.Distance(MissionScreen.GetOrderFlagPosition()) < betterEntityArrow.CustomMarker.GlobalPosition.Distance(MissionScreen.GetOrderFlagPosition()))
						{
							betterEntityArrow = markerEntity;
						}
					}
					else
					{
						betterEntityArrow = markerEntity;
					}
					// Both outputs are set to the current best after each step, so after the loops
					// they hold the overall nearest marker and its group.
					groupOfMarker = betterEntityArrow.ParentGroup;
					findMarker = betterEntityArrow;
				}
			});

			if (findMarker != null && groupOfMarker != null)
			{
				StrategicArea strategicAreaToRemove = findMarker.StrategicArcherPoint.GetFirstScriptOfType<StrategicArea>();
				// The arrow is removed from allCustomMarkerList by native Pointer before
				// DeleteMarkerEntity runs. The marker is then dropped from its group by Id, which
				// keeps both lists in step.
				allCustomMarkerList.RemoveAll(e => e.Pointer == findMarker.CustomMarker.Pointer);
				findMarker.DeleteMarkerEntity();
				groupOfMarker._markerEntityList.RemoveAll(m => m.Id == findMarker.Id);
			}
			Utils.Print(allCustomMarkerList.Count.ToString());
		}

		private void DisplayNbCustomMarkerPlaced()
		{
			if (GroupManager.GroupManagerInstance.selectedGroup._markerEntityList.Count() != 0)
			{
				Utils.Print(string.Format("{0} Strategic Points in this group", GroupManager.GroupManagerInstance.selectedGroup._markerEntityList.Count()));
			}
			else
			{
				Utils.Print("No strategic points in this group");
			}
		}

		/// <summary>
		/// Removes the scene's custom archer points and their CUSTOM_MARKER_BASE arrows, then every
		/// player marker as well, so it clears all markers on the map. The entity list is a
		/// snapshot, so removing entities while looping does not disturb the loop.
		/// </summary>
		public void DeleteAllNonCustomMarker()
		{
			List<GameEntity> entities = new List<GameEntity>();
			List<GroupManager.Group> allGroups;

			Mission.Current.Scene.GetEntities(ref entities);

			foreach (GameEntity entity in entities)
			{
				// The arrows AfterStart put over the custom scene points are not their children.
				if (entity.HasTag(Constants.CUSTOM_MARKER_BASE))
				{
					entity.Remove(1);
				}
				if (entity.HasScriptOfType<StrategicArea>())
				{
					if (!entity.HasTag(Constants.PLAYER_START_POINT) && !entity.HasTag(Constants.CURSOR_MARKER))
					{
						// The tags skip player-placed points here; those are removed through the
						// group loop below instead. Scene points are taken out of the player team
						// AI before their entity is removed.
						if (entity.GetOldPrefabName() == Constants.CUSTOM_STRATEGIC_ARCHER_POINT)
						{
							Mission.Current.PlayerTeam.TeamAI.RemoveStrategicArea(entity.GetFirstScriptOfType<StrategicArea>());
							entity.RemoveAllChildren();
							entity.Remove(1);
						}
					}
				}
			}

			allGroups = GroupManager.GroupManagerInstance.GetAllGroups();
			// Each marker deletes its own entities, and then the lists are cleared so the groups
			// and allCustomMarkerList stay consistent.
			allGroups.ForEach(group =>
			{
				group._markerEntityList.ForEach(marker =>
				{
					marker.DeleteMarkerEntity();
				});
				group._markerEntityList.Clear();
			});
			allCustomMarkerList.Clear();
			Utils.Print("Every markers on the map deleted!", 1, 1, 1, 1);
		}

		/// <summary>
		/// Deletes only player-placed markers from every group and leaves scene points in place.
		/// AfterStart and the tick pass this method to Utils.SomethingWentWrong as the cleanup
		/// callback.
		/// </summary>
		public void DeleteAllCustomMarker()
		{
			var allGroups = GroupManager.GroupManagerInstance.GetAllGroups();

			allGroups.ForEach(group =>
			{
				group._markerEntityList.ForEach(marker =>
				{
					marker.DeleteMarkerEntity();
				});
				group._markerEntityList.Clear();
			});
			allCustomMarkerList.Clear();
			Utils.Print("All players markers deleted!", 1, 1, 1, 1);
		}

		/// <summary>
		/// Flips IsActive on each scene basic archer point of the player's side. Each point is
		/// flipped on its own, so a mix of states is inverted rather than unified. Example: two
		/// active points and one inactive point become two inactive and one active.
		/// </summary>
		public void ToogleAllNonCustomMarker()
		{
			List<GameEntity> entities = new List<GameEntity>();
			Mission.Current.Scene.GetEntities(ref entities);

			List<GameEntity> defendersStrategicAreaList = entities.Where(entity => entity.HasScriptOfType<StrategicArea>()
						&& !entity.HasTag(Constants.PLAYER_START_POINT)
						&& !entity.HasTag(Constants.CURSOR_MARKER)
						&& entity.GetOldPrefabName() == Constants.BASIC_STRATEGIC_ARCHER_POINT)
							.Select(entity => entity)
							.ToList();
			List<GameEntity> attackersStrategicAreaList = entities.Where(entity => entity.HasScriptOfType<StrategicArea>()
						&& !entity.HasTag(Constants.PLAYER_START_POINT)
						&& !entity.HasTag(Constants.CURSOR_MARKER)
						&& entity.GetOldPrefabName() == Constants.BASIC_ATTACKER_STRATEGIC_ARCHER_POINT)
							.Select(entity => entity)
							.ToList();

			// Outside sieges, or as the siege defender, the defender prefab list is used; only
			// siege attackers use the attacker list.
			if (!(Mission.Current.IsSiegeBattle) || Mission.Current.PlayerTeam.IsDefender) // Si sur une bataille normal on prend le 1er tableau sinon on prend le 2nd
			{
				defendersStrategicAreaList.ForEach(entity =>
				{
					if (!entity.GetFirstScriptOfType<StrategicArea>().IsActive)
					{
						entity.GetFirstScriptOfType<StrategicArea>().IsActive = true;
					}
					else
					{
						entity.GetFirstScriptOfType<StrategicArea>().IsActive = false;
					}
				});
			}
			else
			{
				attackersStrategicAreaList.ForEach(entity =>
				{
					if (!entity.GetFirstScriptOfType<StrategicArea>().IsActive)
					{
						entity.GetFirstScriptOfType<StrategicArea>().IsActive = true;
					}
					else
					{
						entity.GetFirstScriptOfType<StrategicArea>().IsActive = false;
					}
				});
			}
			Utils.Print("Markers not placed by player toggled!", 1, 1, 1, 1);
		}



		/// <summary>
		/// Shows or hides the cursor together with every CUSTOM_MARKER_BASE arrow that AfterStart
		/// put over scene points.
		/// </summary>
		private void ShowBaseStratArea(bool ToF)
		{
			// This only does work when the state changes, which avoids a full scene scan on every
			// tick. The cursor may not exist yet, e.g. with the order menu open on the first tick.
			if (this.isCustomMarkersShown != ToF)
			{
				this.isCustomMarkersShown = ToF;
				this.cursorMarker?.SetVisibilityExcludeParents(ToF);
				List<GameEntity> entities = new List<GameEntity>();
				Mission.Current.Scene.GetEntities(ref entities);

				foreach (GameEntity entity in entities)
				{
					if (entity.HasTag(Constants.CUSTOM_MARKER_BASE))
					{
						if (!entity.HasTag(Constants.PLAYER_START_POINT) || !entity.HasTag(Constants.CURSOR_MARKER))
						{
							entity.SetVisibilityExcludeParents(ToF);
						}
					}
				}
			}
		}

		/// <summary>
		/// Places a marker into the group at groupIndex, or into the selected group when groupIndex
		/// is -1. A call with only two arguments binds to the overload below, since C# prefers a
		/// candidate that needs no default argument. This overload therefore runs only when an
		/// index is given. It appends straight to the group's list and leaves markerWantedToSpawn
		/// unchanged. The marker colour is the group colour when the group is active, and white
		/// otherwise.
		/// </summary>
		public void SpawnCustomMarker(MatrixFrame markworldFrame, Enums.MarkerType markerType, int groupIndex = -1)
		{
			CreateArrowEntityAndGameObject(markworldFrame, markerType, out GameEntity strategicPointOldPrefab, out GameEntity arrowVisibilitySelector);

			GroupManager.Group groupWhereMarkerLands = (groupIndex != -1) ? GroupManager.GroupManagerInstance.GetGroupFromIndex(groupIndex) : GroupManager.GroupManagerInstance.selectedGroup;
			groupWhereMarkerLands._markerEntityList.Add(new MarkerEntity(markerType, strategicPointOldPrefab, arrowVisibilitySelector, (groupWhereMarkerLands.IsActive) ? GroupManager.GroupManagerInstance.GetColorDicColor(groupWhereMarkerLands.ColorIndex) : new Color(1, 1, 1, 1), groupWhereMarkerLands, strategicPointOldPrefab.GetGlobalFrame().rotation,
										strategicPointOldPrefab.GetGlobalFrame().origin.ToWorldPosition()));
		}

		/// <summary>
		/// Places a marker into the selected group through GroupManager.AddToGroup, coloured by the
		/// same rule as above, and makes markerType the next type H will use.
		/// </summary>
		public void SpawnCustomMarker(MatrixFrame markworldFrame, Enums.MarkerType markerType)
		{
			CreateArrowEntityAndGameObject(markworldFrame, markerType, out GameEntity strategicPointOldPrefab, out GameEntity arrowVisibilitySelector);

			GroupManager.GroupManagerInstance.AddToGroup(new MarkerEntity(markerType, strategicPointOldPrefab, arrowVisibilitySelector, (GroupManager.GroupManagerInstance.selectedGroup.IsActive) ? GroupManager.GroupManagerInstance.GetColorDicColor(GroupManager.GroupManagerInstance.selectedGroup.ColorIndex) : new Color(1, 1, 1, 1), GroupManager.GroupManagerInstance.selectedGroup, strategicPointOldPrefab.GetGlobalFrame().rotation,
										strategicPointOldPrefab.GetGlobalFrame().origin.ToWorldPosition()));
			markerWantedToSpawn = markerType;
		}

		/// <summary>
		/// Instantiates two entities at the same frame: the strategic point prefab tagged
		/// PLAYER_START_POINT and the visible arrow tagged CURSOR_MARKER. RANGED selects the archer
		/// prefab and archer arrow; any other type selects the throwable prefab and infantry arrow.
		/// Other methods filter on these tags to skip player markers, and the HUD counts
		/// CURSOR_MARKER entities.
		/// </summary>
		private void CreateArrowEntityAndGameObject(MatrixFrame markworldFrame, Enums.MarkerType markerType, out GameEntity gameEntity, out GameEntity customMarker)
		{

			string prefabName = (markerType == Enums.MarkerType.RANGED) ? Constants.CUSTOM_STRATEGIC_ARCHER_POINT : Constants.CUSTOM_STRATEGIC_ARCHER_POINT_THROWABLE;
			string arrowVisibilitySelectorTag = (markerType == Enums.MarkerType.RANGED) ? Constants.VISIBLE_ARROW_ARCHER : Constants.VISIBLE_ARROW_INFANTRY;

			gameEntity = GameEntity.Instantiate(Mission.Current.Scene, prefabName, markworldFrame);
			gameEntity.SetMobility(GameEntity.Mobility.dynamic);
			gameEntity.AddTag(Constants.PLAYER_START_POINT);
			gameEntity.SetVisibilityExcludeParents(true);

			//MarkerType select the right frame thanks to variables in Constants.cs
			customMarker = GameEntity.Instantiate(Mission.Current.Scene, arrowVisibilitySelectorTag, markworldFrame);
			customMarker.AddTag(Constants.CURSOR_MARKER);
			//Without is, custom marker is not visible without Alt
			customMarker.SetVisibilityExcludeParents(false);

			customMarker.GetGlobalScale().Normalize(); //Important, do not scale like that
			customMarker.SetMobility(GameEntity.Mobility.dynamic);

			//To be able to enable delete all custom marker on new battle
			allCustomMarkerList.Add(customMarker);
		}


		/// <summary>
		/// Builds an archer-style cursor on the first call, whatever type is chosen. A later call
		/// rebuilds the cursor when the type differs. Otherwise it recolours the cursor, so a group
		/// change shows within one tick.
		/// </summary>
		public void CustomMarkerFollowCursor()
		{
			if (this.cursorMarker == null)
			{
				this.cursorMarker = this.CreateCursorMarker(Constants.VISIBLE_ARROW_ARCHER);
			}
			else
			{
				if (this.markerWantedToSpawn != this.lastVisualMarkerType)
				{
					string markerTypeStr = (this.markerWantedToSpawn == Enums.MarkerType.RANGED) ? Constants.VISIBLE_ARROW_ARCHER : Constants.VISIBLE_ARROW_INFANTRY;
					UpdateCursorMarker(markerTypeStr);
				}
				else
				{
					this.cursorMarker.SetFactorColor(GroupManager.GroupManagerInstance.selectedGroup.Color.ToUnsignedInteger());
					this.cursorMarker.SetContourColor((GroupManager.GroupManagerInstance.selectedGroup.IsActive) ? GroupManager.GroupManagerInstance.selectedGroup.Color.ToUnsignedInteger() : new Color(1, 1, 1, 1).ToUnsignedInteger(), true);
				}
			}
		}

		/// <summary>
		/// lastVisualMarkerType is updated first so the next call sees no mismatch. The old entity
		/// and its children are removed, and a new one is built at the order flag with the saved
		/// rotation. The field then refers to the new entity.
		/// </summary>
		private void UpdateCursorMarker(string visualMarkerType)
		{
			this.lastVisualMarkerType = this.markerWantedToSpawn;
			this.cursorMarker.RemoveAllChildren();
			this.cursorMarker.Remove(1);
			var newPosition = MissionScreen.GetOrderFlagPosition();
			MatrixFrame mat3 = new MatrixFrame(lastKnowRotationForVisualMarker, newPosition);
			this.cursorMarker = GameEntity.Instantiate(Mission.Current.Scene, visualMarkerType, mat3);
			this.cursorMarker.GetGlobalScale().Normalize();
			this.cursorMarker.SetMobility(GameEntity.Mobility.dynamic);
			this.cursorMarker.AddTag(Constants.CURSOR_MAIN);
			this.cursorMarker.SetFactorColor(GroupManager.GroupManagerInstance.selectedGroup.Color.ToUnsignedInteger());
			this.cursorMarker.SetContourColor((GroupManager.GroupManagerInstance.selectedGroup.IsActive) ? GroupManager.GroupManagerInstance.selectedGroup.Color.ToUnsignedInteger() : new Color(1, 1, 1, 1).ToUnsignedInteger(), true);
		}

		/// <summary>
		/// Needs Mission.Current.MainAgent, which the tick checks before any cursor work. The
		/// agent's look rotation becomes the initial cursor rotation and is stored for later
		/// rebuilds.
		/// </summary>
		private GameEntity CreateCursorMarker(string visualMarkerType)
		{
			var newPosition = MissionScreen.GetOrderFlagPosition();

			MatrixFrame mat3 = new MatrixFrame(Mission.Current.MainAgent.LookFrame.rotation, newPosition);
			lastKnowRotationForVisualMarker = Mission.Current.MainAgent.LookFrame.rotation;
			GameEntity mainCursorObject = GameEntity.Instantiate(Mission.Current.Scene, visualMarkerType, mat3);

			mainCursorObject.SetVisibilityExcludeParents(true);
			mainCursorObject.GetGlobalScale().Normalize();
			mainCursorObject.SetMobility(GameEntity.Mobility.dynamic);
			mainCursorObject.AddTag(Constants.CURSOR_MAIN);
			mainCursorObject.SetFactorColor(GroupManager.GroupManagerInstance.selectedGroup.Color.ToUnsignedInteger());
			mainCursorObject.SetContourColor((GroupManager.GroupManagerInstance.selectedGroup.IsActive) ? GroupManager.GroupManagerInstance.selectedGroup.Color.ToUnsignedInteger() : new Color(1, 1, 1, 1).ToUnsignedInteger(), true);
			return mainCursorObject;
		}

		/// <summary>
		/// Turns the cursor about the vertical axis in place and saves the result as the rotation
		/// reused when the cursor is rebuilt.
		/// </summary>
		public void RotateCursorMarker(float rotation)
		{
			GameEntity cursorEntity = this.cursorMarker;
			MatrixFrame frame = MarkerRotation(this.cursorMarker.GetGlobalFrame(), rotation);
			cursorEntity.SetGlobalFrame(ref frame);

			this.lastKnowRotationForVisualMarker = this.cursorMarker.GetFrame().rotation;

		}

		/// <summary>
		/// Rotates all three basis vectors of the frame by the same angle about Z, which turns the
		/// frame in the horizontal plane while keeping its origin. The changed copy is returned for
		/// the caller to apply.
		/// </summary>
		public static MatrixFrame MarkerRotation(MatrixFrame m, float angleDegree)
		{
			m.rotation.f.RotateAboutZ(angleDegree);
			m.rotation.u.RotateAboutZ(angleDegree);
			m.rotation.s.RotateAboutZ(angleDegree);
			return m;
		}

		/// <summary>
		/// Shows or hides the HUD view model and sets input capture. Showing restricts all input to
		/// the layer and refreshes the view model; hiding passes InputUsageMask.Invalid. The mouse
		/// cursor follows IsSwhowingUp, except in Duel mode, where it is always shown. Called with
		/// no argument, this method hides the menu.
		/// </summary>
		public void MenuShowsUp(bool IsSwhowingUp = false)
		{
			_datasources.IsVisible = IsSwhowingUp;

			bool isMouseVisibleSomeTimes = true;
			if (Mission.Current.Mode == MissionMode.Duel)
			{
				isMouseVisibleSomeTimes = true;
			}
			else
			{
				isMouseVisibleSomeTimes = IsSwhowingUp;
			}

			if (IsSwhowingUp)
			{
				_layer.InputRestrictions.SetInputRestrictions(IsSwhowingUp, InputUsageMask.All);
				MouseManager.ShowCursor(isMouseVisibleSomeTimes);
				_datasources.actualize();
			}
			else
			{
				_layer.InputRestrictions.SetInputRestrictions(IsSwhowingUp, InputUsageMask.Invalid);
				MouseManager.ShowCursor(isMouseVisibleSomeTimes);
			}
		}
	}
}
