/*
 * Loads the mod's settings from an XML file once and shares them, and defines the XML-serializable
 * shapes for saved marker layouts. ConfigFileManager is a lazy singleton. The first read of
 * ConfigFile deserializes the file, or writes a default with advanced mode off when the file is
 * absent, and caches the result. The save types nest as a scene list, then per-map attacker and
 * defender saves, then named saves, then flat marker records of colors, group and transform
 * numbers.
 */
using ScatterAroundExpanded.Scripts;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using TaleWorlds.MountAndBlade;

namespace ScatterAroundExpanded
{
	public class ConfigFileManager
	{
		public XmlConfig _configFile;
		private static ConfigFileManager _instance;
		private static XmlSerializer _xmlSerialize;
		/// <summary>
		/// Only the first read touches the disk; later reads return the cached object, so edits to
		/// the file during a session are not picked up.
		/// </summary>
		public XmlConfig ConfigFile
		{
			get
			{
				if (_configFile == null)
				{
					_configFile = ConfigFileManagerInstance.GetConfigFile();
				}

				return _configFile;
			}
		}
		public static ConfigFileManager ConfigFileManagerInstance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new ConfigFileManager();
				}

				return _instance;
			}

		}

		private static XmlSerializer XmlSerializer
		{
			get
			{
				if (_xmlSerialize == null)
				{
					_xmlSerialize = new XmlSerializer(typeof(XmlConfig));
				}

				return _xmlSerialize;
			}
		}
		/// <summary>
		/// Private, so instances come only from ConfigFileManagerInstance.
		/// </summary>
		ConfigFileManager()
		{

		}

		private XmlConfig GetConfigFile()
		{

			try
			{
				// This default is what gets written and returned when no file exists.
				XmlConfig Configfile = new XmlConfig(false);
				if (File.Exists(Constants.CONFIG_FILE_PATH))
				{
					// Only IOException is handled here; XmlSerializer reports malformed content as
					// InvalidOperationException, which passes through without being printed.
					using (Stream file = new FileStream(Constants.CONFIG_FILE_PATH, FileMode.Open))
					{
						Configfile = (XmlConfig)XmlSerializer.Deserialize(file);
					}

				}
				else
				{
					// StreamWriter creates the file, but the folder must already exist. A missing
					// folder raises DirectoryNotFoundException, an IOException, which is printed
					// and rethrown.
					using (TextWriter textWriter = new StreamWriter(Constants.CONFIG_FILE_PATH))
					{
						XmlSerializer.Serialize(textWriter, Configfile);
					}
				}
				return Configfile;
			}catch(IOException e)
			{
				Utils.Print("Fail to open/create the config file : " + e.Message);
				throw e;
			}
		}

	}

	#region SaveManager

	public class XmlConfig
	{
		public bool AdvancedModeActivated { get; set; }

		/// <summary>
		/// XmlSerializer needs a public parameterless constructor and then fills properties from
		/// the file; the save classes below follow the same pattern.
		/// </summary>
		public XmlConfig() { }

		public XmlConfig(bool advancedMode)
			=> AdvancedModeActivated = advancedMode;
	}

	#region xml deserialization

	public class XmlEntity
	{
		public List<XmlMapEntity> MapList { get; set; }

		public XmlEntity() { }
		public XmlEntity(List<XmlMapEntity> MapList)
			=> this.MapList = MapList;

		public XmlMapEntity getSceneData()
		{
			// Matches the running mission's scene name and returns the first map entry with it, or
			// null after printing a notice.
			var data = MapList.Find(m => m.MapName == Mission.Current.SceneName);
			if (data == null)
			{
				Utils.Print("No scene data found for this scene");
				return null;
			}
			return data;

		}
	}

	public class XmlMapEntity
	{
		public string MapName { get; set; }
		public List<XmlSavedEntity> AttackerSaves { get; set; }
		public List<XmlSavedEntity> DefencerSaves { get; set; }
		public Mission.MissionTeamAITypeEnum CombatType { get; set; }
		/// <summary>
		/// Always the attacker list, whatever CombatType holds.
		/// </summary>
		public List<XmlSavedEntity> GetDefaultSaveList() => AttackerSaves;
		public XmlMapEntity() { }
		public XmlMapEntity(string name, List<XmlSavedEntity> attackerSaves, List<XmlSavedEntity> defencerSaves, Mission.MissionTeamAITypeEnum combatType)
		{
			MapName = name;
			AttackerSaves = attackerSaves;
			DefencerSaves = defencerSaves;
			CombatType = combatType;
		}

		public List<XmlSavedEntity> GetSavesRelatedToContext(bool isPlayerDefender = false)
		{
			// Defender saves are used only for a siege with the player defending. For example, a
			// siege with isPlayerDefender false, or any other combat type with it true, both
			// return AttackerSaves.
			if (CombatType == Mission.MissionTeamAITypeEnum.Siege && isPlayerDefender)
			{
				return DefencerSaves;
			}
			else
			{
				return AttackerSaves;
			}
		}

		public List<XmlMarkerEntity> GetMarkersRelatedToContextBySave(bool isPlayerDefender, string saveName)
		{
			// Takes the first save whose name matches; a missing name yields a new empty list, so
			// callers can still iterate.
			var xmlSavedEntity = GetSavesRelatedToContext(isPlayerDefender).Find(s => s.SavedName == saveName);
			if (xmlSavedEntity == null)
			{
				Utils.Print("Save not found");
				return new List<XmlMarkerEntity>();

			}
			return xmlSavedEntity.MarkerList;
		}

	}
	public class XmlSavedEntity
	{
		public string SavedName { get; set; }
		public List<XmlMarkerEntity> MarkerList { get; set; }


		public XmlSavedEntity() { }

		public XmlSavedEntity(string name, List<XmlMarkerEntity> markerEntities)
		{
			SavedName = name;
			this.MarkerList = markerEntities;
		}
	}

	/// <summary>
	/// Stores everything as flat numeric properties, so each becomes its own XML element: marker
	/// type as an int, border and marker colors as RGB without alpha, the group id, three
	/// four-component rotation rows S, F and U, and a four-component origin.
	/// </summary>
	public class XmlMarkerEntity
	{

		public XmlMarkerEntity() { }

		public XmlMarkerEntity(int markerType, float borderColorR, float borderColorG, float borderColorB, float markerColorR, float markerColorG, float markerColorB, int groupId, float rotationSX, float rotationSY, float rotationSZ, float rotationSW, float rotationFX, float rotationFY, float rotationFZ, float rotationFW, float rotationUX, float rotationUY, float rotationUZ, float rotationUW, float originX, float originY, float originZ, float originW)
		{
			this.MarkerEntityEnum = markerType;
			this.BorderColorR = borderColorR;
			this.BorderColorG = borderColorG;
			this.BorderColorB = borderColorB;
			this.MarkerColorR = markerColorR;
			this.MarkerColorG = markerColorG;
			this.MarkerColorB = markerColorB;
			this.GroupId = groupId;
			this.RotationSX = rotationSX;
			this.RotationSY = rotationSY;
			this.RotationSZ = rotationSZ;
			this.RotationSW = rotationSW;
			this.RotationFX = rotationFX;
			this.RotationFY = rotationFY;
			this.RotationFZ = rotationFZ;
			this.RotationFW = rotationFW;
			this.RotationUX = rotationUX;
			this.RotationUY = rotationUY;
			this.RotationUZ = rotationUZ;
			this.RotationUW = rotationUW;
			this.OriginX = originX;
			this.OriginY = originY;
			this.OriginZ = originZ;
			this.OriginW = originW;
		}

		public int MarkerEntityEnum { get; set; }
		public float BorderColorR { get; set; }
		public float BorderColorG { get; set; }
		public float BorderColorB { get; set; }
		public float MarkerColorR { get; set; }
		public float MarkerColorG { get; set; }
		public float MarkerColorB { get; set; }
		public int GroupId { get; set; }
		public float RotationSX { get; set; }
		public float RotationSY { get; set; }
		public float RotationSZ { get; set; }
		public float RotationSW { get; set; }
		public float RotationFX { get; set; }
		public float RotationFY { get; set; }
		public float RotationFZ { get; set; }
		public float RotationFW { get; set; }
		public float RotationUX { get; set; }
		public float RotationUY { get; set; }
		public float RotationUZ { get; set; }
		public float RotationUW { get; set; }
		public float OriginX { get; set; }
		public float OriginY { get; set; }
		public float OriginZ { get; set; }
		public float OriginW { get; set; }

	}
	#endregion
	#endregion


}
