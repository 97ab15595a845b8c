using ScatterAroundExpanded.Scripts;
using static ScatterAroundExpanded.Scripts.Enums;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;

namespace ScatterAroundExpanded
{
	public class SaveFileManager
	{
		private static SaveFileManager _instance;
		//the XmlSerializer that manage conversion between objects and xml
		private static XmlSerializer _xmlSerialize;
		// Singleton handler for SaveFileManager class (use same instance everywhere)
		public static SaveFileManager SaveFileManagerInstance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new SaveFileManager();
				}
				return _instance;
			}
		}

		//Singleton handler for XmlSerializer class (use same instance everywhere)
		private static XmlSerializer XmlSerializer
		{
			get
			{
				if (_xmlSerialize == null)
				{
					// One serializer for XmlEntity is built lazily and reused, because
					// constructing an XmlSerializer is costly.
					_xmlSerialize = new XmlSerializer(typeof(XmlEntity));
				}
				return _xmlSerialize;
			}
		}

		//Constructor
		private SaveFileManager()
		{
		}

		//method to delete a save of the actual scene from the save file
		public void DeleteSave(string saveName)
		{
			//if we found the save file
			if (File.Exists(Constants.FILE_MARKER_PATH))
			{
				//get the file datas
				XmlEntity xmlFile = GetXMLFileData();
				//get the save with all map list
				XmlMapEntity map = xmlFile.getSceneData();
				//if we found it
				if (map != null)
				{
					//if it is a siege_and_defence mission type for the player, 
					if (Utils.IsSiegeAndDefence(Mission.Current))
						//delete all defender saves with this name
						map.DefencerSaves.RemoveAll(s => s.SavedName == saveName);
					else
						//delete all attacker saves with this name
						map.AttackerSaves.RemoveAll(s => s.SavedName == saveName);
					//serialize it
					Serialize("", xmlFile);
					//tell the user save has been delete
					Utils.Print("Save deleted!");
				}
				//if map not found
				else
				{
					//warn the user
					Utils.Print("WARNING ! Map data not found !\n Save please!");
				}
			}
			else // if save not found
			{
				//we warn the user
				Utils.Print("You try to delete a save but you never saved... you are weird.", 0f);
			}
		}
		//method to save markers into xml file
		public void SaveMarkersIntoFile(string saveName = "quicksave")
		{
			// Only IOException is caught here; a failed write shows the error and returns before
			// "Markers saved!".
			try
			{
				//if we got the file we serialize it
				if (File.Exists(Constants.FILE_MARKER_PATH))
				{
					//Get the file
					XmlEntity xmlFile = GetXMLFileData();
					//select the scene we were using
					XmlMapEntity map = xmlFile.getSceneData();
					//if the scene is already in our file
					if (map != null)
					{
						// if it is a siege_and_defence mission type for the player, 
						if (Utils.IsSiegeAndDefence(Mission.Current))
						{
							//overwrite the save if it exists
							if (map.DefencerSaves.Exists(s => s.SavedName == saveName))
								map.DefencerSaves.Find(s => s.SavedName == saveName).MarkerList = AddMarkerInMarkerList();
							//or create it if inexisting
							else
								map.DefencerSaves.Add(new XmlSavedEntity(saveName, AddMarkerInMarkerList()));
						}
						//if not siege and defence
						else
						{
							//overwrite the save if it exists
							if (map.AttackerSaves.Exists(s => s.SavedName == saveName))
								map.AttackerSaves.Find(s => s.SavedName == saveName).MarkerList = AddMarkerInMarkerList();
							//or create it if inexisting
							else
								map.AttackerSaves.Add(new XmlSavedEntity(saveName, AddMarkerInMarkerList()));
						}
						//tell player the map was found
						Utils.Print("Save found !");
					}
					//if the scene is not in file 
					else
					{
						//we create it
						XmlMapEntity mapData = new XmlMapEntity(Mission.Current.SceneName, new List<XmlSavedEntity>(), new List<XmlSavedEntity>(), Mission.Current.MissionTeamAIType);
						// The first save for a new scene goes into the side list matching
						// IsSiegeAndDefence. That is the same rule DeleteSave uses.
						XmlSavedEntity saveData = new XmlSavedEntity(saveName, AddMarkerInMarkerList());
						//we select the save list according the player team
						if (Utils.IsSiegeAndDefence(Mission.Current))
							mapData.DefencerSaves.Add(saveData);
						else
							mapData.AttackerSaves.Add(saveData);
						//finally we save it in the class
						xmlFile.MapList.Add(mapData);
						//tell player it is the first save on this map
						Utils.Print("Never save on this map !");
					}
					//serialize it
					Serialize(saveName, xmlFile);
				}
				//if the save file not found we create it and serialize it
				else
				{
					// With no file on disk, Serialize builds a whole new file holding only this
					// scene and this one save.
					Serialize(saveName, null);
				}
			}
			catch (IOException e)
			{
				//we say to the player something went wrong when we save
				Utils.Print("Something went wrong during the save : " + e.Message);
				return;
			}
			//tell player markers got saves
			Utils.Print("Markers saved!");
		}
		//this method get all save name related to scene and side character
		public List<string> getSavesName(Mission mission)
		{
			// Returns null when the player has no team yet, or when the file or the current scene
			// is missing. Callers must handle null as well as an empty list.
			return mission.PlayerTeam == null ? null : GetXMLFileData()?.getSceneData()?.GetSavesRelatedToContext(mission.PlayerTeam.IsDefender).Select(s => s.SavedName).ToList();
		}
		//method to load markers from the file
		public void LoadMarkersFromFile(string saveName = "quicksave")
		{
			try
			{
				//if the save file exist
				if (File.Exists(Constants.FILE_MARKER_PATH))
				{
					//if no save is selected
					if (saveName == "")
					{
						Utils.Print("Please, select a save");
						// An empty name stops the load before anything is read, so the markers
						// already in the scene are kept.
						return;
					}
					//get all data from the file
					XmlEntity xmlFile = GetXMLFileData();
					//print to the player that his order is taking in count
					Utils.Print("Loading markers...");
					//get the scene datas
					XmlMapEntity map = xmlFile.getSceneData();
					//if the scene is out of xml file
					if (map == null)
					{
						//warn the player
						Utils.Print("WARNING ! Map data not found !\n please save before");
						// Returning here leaves the current markers untouched. They are only
						// cleared once the scene data is found.
						return;
					}
					//we obtian this map with the save chosen by the player
					List<XmlMarkerEntity> markerList = map.GetMarkersRelatedToContextBySave(Mission.Current.PlayerTeam.IsDefender, saveName);
					//delete all marker in scene
					GroupManager.GroupManagerInstance.GetAllGroups().ForEach(group =>
					{
						// Each marker entity is deleted from the scene before the list is cleared.
						// Clearing the list alone would leave orphaned markers in the world.
						group._markerEntityList.ForEach(marker => marker.DeleteMarkerEntity());
						group._markerEntityList.Clear();
					});
					ScatterAroundExpanded.ScatterAroundxpandedInstance.allCustomMarkerList.Clear();

					//for each marker stored in our map
					markerList.ForEach(marker =>
					{
						//We create their setting with groupId, rotation and item used
						ConstructRotationAndOriginAndCallSpawn(marker);
					});
				}
				//if file not found
				else
				{
					//warn player
					Utils.Print("You never save on any map. Please save before.");
				}
			}
			catch (Exception e)
			{
				//if something went wrong we also printit;
				Utils.Print("Fail to open the file : $" + e.Message);
			}
		}

		/// <summary>
		/// Rebuilds the world frame from the flattened XML fields and spawns the marker in its
		/// saved group with its saved type.
		/// </summary>
		private void ConstructRotationAndOriginAndCallSpawn(XmlMarkerEntity marker)
		{
			//our rotation vector
			TaleWorlds.Library.Vec3 VectorRotationS = new TaleWorlds.Library.Vec3(marker.RotationSX, marker.RotationSY, marker.RotationSZ, marker.RotationSW);
			// Each axis is rebuilt from its four stored components, in s, f, u order. That matches
			// the order AddMarkerInMarkerList writes them.
			TaleWorlds.Library.Vec3 VectorRotationF = new TaleWorlds.Library.Vec3(marker.RotationFX, marker.RotationFY, marker.RotationFZ, marker.RotationFW);
			TaleWorlds.Library.Vec3 VectorRotationU = new TaleWorlds.Library.Vec3(marker.RotationUX, marker.RotationUY, marker.RotationUZ, marker.RotationUW);
			//cast it into TW system
			TaleWorlds.Library.Mat3 rotationFrame = new TaleWorlds.Library.Mat3(VectorRotationS, VectorRotationF, VectorRotationU);
			//our origin vector
			TaleWorlds.Library.Vec3 OriginVector = new TaleWorlds.Library.Vec3(marker.OriginX, marker.OriginY, marker.OriginZ, marker.OriginW);
			//cast it into TW system
			TaleWorlds.Library.MatrixFrame markworldFrame = new TaleWorlds.Library.MatrixFrame(rotationFrame, OriginVector);
			//Call Spawn method
			SpawnCustomMarker(markworldFrame, marker.GroupId, (MarkerType)marker.MarkerEntityEnum);
		}
		//method SpawnCustomMarker
		private void SpawnCustomMarker(TaleWorlds.Library.MatrixFrame markworldFrame, int groupIndex, MarkerType markerType)
		{
			//call the mission behaviour instance to spawn the marker
			ScatterAroundExpanded.ScatterAroundxpandedInstance.SpawnCustomMarker(markworldFrame, markerType, groupIndex);
		}
		//the method that convert data to xml format
		private void Serialize(string saveName, XmlEntity dataToSave = null)
		{
			//if parameter ins't set
			if (dataToSave == null)
			{
				// A fresh file starts with both side lists present and empty, so the side that
				// isn't saved serializes as an empty list.
				List<XmlSavedEntity> AttackerSaves = new List<XmlSavedEntity>();
				List<XmlSavedEntity> DefencerSaves = new List<XmlSavedEntity>();
				XmlSavedEntity saveData = new XmlSavedEntity(saveName, AddMarkerInMarkerList());
				// if it is a siege_and_defence mission type for the player, 
				if (Utils.IsSiegeAndDefence(Mission.Current))
					DefencerSaves.Add(saveData);
				else
					AttackerSaves.Add(saveData);
				// The new file always holds exactly one map, the current scene.
				List<XmlMapEntity> maps = new List<XmlMapEntity>()
				{
					new XmlMapEntity(Mission.Current.SceneName, AttackerSaves, DefencerSaves, Mission.Current.MissionTeamAIType)
				};
				//create xmlEntity which contains a list of XmlMapEntity
				dataToSave = new XmlEntity(maps);
			}
			//Serialize it
			using (TextWriter writer = new StreamWriter(Constants.FILE_MARKER_PATH))
			{
				// StreamWriter truncates the file, so the whole XmlEntity is rewritten on every
				// save or delete.
				XmlSerializer.Serialize(writer, dataToSave);
			}
		}
		//private method to add right marker in the list to save
		private List<XmlMarkerEntity> AddMarkerInMarkerList()
		{
			// Rotation is read from CustomMarker's global frame, while the origin comes from
			// StrategicArcherPoint's frame. Loading recombines them into one frame.
			List<XmlMarkerEntity> markerList = new List<XmlMarkerEntity>();
			//get our group manager and fill our xml marker list with actual groups data
			GroupManager.GroupManagerInstance.GetAllGroups().ForEach(group =>
			{
				group._markerEntityList.ForEach(marker =>
				{
					// Argument order must match the XmlMarkerEntity constructor: type, border RGB,
					// marker RGB, group id, then the s, f and u rotation axes as X, Y, Z, w, then
					// origin X, Y, Z, w.
					markerList.Add(new XmlMarkerEntity((int)marker.MarkerType,
					marker.BorderColor.Red, marker.BorderColor.Green, marker.BorderColor.Blue,
					marker.MarkerColor.Red, marker.MarkerColor.Green, marker.MarkerColor.Blue,
					marker.ParentGroup.Id,
					marker.CustomMarker.GetGlobalFrame().rotation.s.X, marker.CustomMarker.GetGlobalFrame().rotation.s.Y, marker.CustomMarker.GetGlobalFrame().rotation.s.Z, marker.CustomMarker.GetGlobalFrame().rotation.s.w,
					marker.CustomMarker.GetGlobalFrame().rotation.f.X, marker.CustomMarker.GetGlobalFrame().rotation.f.Y, marker.CustomMarker.GetGlobalFrame().rotation.f.Z, marker.CustomMarker.GetGlobalFrame().rotation.f.w,
					marker.CustomMarker.GetGlobalFrame().rotation.u.X, marker.CustomMarker.GetGlobalFrame().rotation.u.Y, marker.CustomMarker.GetGlobalFrame().rotation.u.Z, marker.CustomMarker.GetGlobalFrame().rotation.u.w,
					marker.StrategicArcherPoint.GetFrame().origin.X, marker.StrategicArcherPoint.GetFrame().origin.Y, marker.StrategicArcherPoint.GetFrame().origin.Z, marker.StrategicArcherPoint.GetFrame().origin.w));
				});
			});
			return markerList; 
		}
		//get datas from file
		 public XmlEntity GetXMLFileData()
		{
			try
			{
				// Returns null when there is no file. Callers that dereference the result check
				// File.Exists themselves first.
				if (File.Exists(Constants.FILE_MARKER_PATH))
				{
					// FileMode.Open fails if the file is removed between the Exists check and the
					// open. That case lands in the IOException handler.
					using (Stream streamWriter = new FileStream(Constants.FILE_MARKER_PATH, FileMode.Open))
					{
						//we convert xml to our class
						return (XmlEntity)XmlSerializer.Deserialize(streamWriter);
					}
				}
				else
				{
					Utils.Print("You never saved");
					return null;
				}
			}
			catch (IOException e)
			{
				//if something went wrong we say the user
				Utils.Print("Fail to open the file : " + e.Message);
				// The error is shown in game and then rethrown, so callers still see the failure.
				// SaveMarkersIntoFile catches it as IOException.
				throw e;
			}

		}

	}
}
