/*
 * Keeps nine colored groups of markers and tracks which one is selected, so newly placed markers
 * land there through AddToGroup. Each Group pushes its color and active state down to every marker
 * it already holds, and toggling a group also switches each marker's strategic area script.
 * Selection moves either by a key value offset by two into the list, or by Next and Previous,
 * which wrap around. One shared instance is reached through GroupManagerInstance.
 */
using ScatterAroundExpanded.Scripts;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.Engine;
using TaleWorlds.Library;
using TaleWorlds.Core;
using TaleWorlds.InputSystem;
using TaleWorlds.MountAndBlade;




namespace ScatterAroundExpanded
{
	public class GroupManager
	{

		#region PropertieFields
		/// <summary>
		/// Keyed 0 to 8, matching each group's index; only entry 0 is built with IsAvailable false.
		/// </summary>
		public Dictionary<int, ReturnedColor> colorDic;

		private Group defaultGroup;
		private Group group2;
		private Group group3;
		private Group group4;
		private Group group5;
		private Group group6;
		private Group group7;
		private Group group8;
		private Group group9;

		private List<Group> groupList;
		private int nbMaxGroup = 9;

		public Group selectedGroup;

		private static GroupManager _instance;

		#endregion

		public class Group
		{
			private Color _color;
			private bool _isActive;

			public List<MarkerEntity> _markerEntityList;

			public Group(string name, Color color, int index, bool isActivate = true)
			{
				Name = name;
				Id = index;
				// The list is created before Color and IsActive are assigned, because both setters
				// iterate it.
				_markerEntityList = new List<MarkerEntity>();
				Color = color;
				ColorIndex = index;
				IsActive = isActivate;

			}

			public Color Color
			{
				get { return _color; }
				set
				{
					_color = value;
					_markerEntityList.ForEach(marker => marker.BorderColor = value);
				}
			}

			public int Id
			{
				get; set;
			}

			public string Name
			{
				get; set;
			}

			public int ColorIndex
			{
				get;
				private set;
			}

			public bool IsActive
			{
				get { return _isActive; }
				// For each marker, an inactive group shows a white border instead of the group
				// color. When the marker's point carries a StrategicAreaThrowable, only that
				// script is switched; otherwise its StrategicArea is.
				internal set
				{
					_isActive = value;
					_markerEntityList.ForEach((marker) =>
					{
						marker.IsActive = value;
						marker.BorderColor = value ? Color : new Color(1f, 1f, 1f, 1f);

						StrategicArea strategicArea = marker.StrategicArcherPoint.GetFirstScriptOfType<StrategicArea>();
						PatchHarmony.StrategicAreaThrowable throwableArea = marker.StrategicArcherPoint.GetFirstScriptOfType<PatchHarmony.StrategicAreaThrowable>();

						if (throwableArea != null)
						{
							throwableArea.IsActive = value;
						}
						else
						{
							strategicArea.IsActive = value;
						}
					});
					// Because the constructor assigns IsActive, building a GroupManager prints an
					// activated message for each of its nine groups.
					Utils.Print(Name + " " + (IsActive ? "activated" : "deactivated"));
				}
			}
		}

		#region Constructor
		public GroupManager()
		{
			colorDic = new Dictionary<int, ReturnedColor>
			{
				{ 0, new ReturnedColor(new Color(1.00f, 0.00f, 0.00f, 1.00f),false) },
				{ 1, new ReturnedColor(new Color(1.00f, 0.49803922f, 0.00f, 1.00f),true) },
				{ 2, new ReturnedColor(new Color(1.00f, 1.00f, 0.00f, 1.00f),true) },
				{ 3, new ReturnedColor(new Color(0.00f, 0.50196075f, 0.00f, 1.00f),true) },
				{ 4, new ReturnedColor(new Color(0.00f, 1.00f, 1.00f, 1.00f),true) },
				{ 5, new ReturnedColor(new Color(0.00f, 0.00f, 1.00f, 1.00f),true) },
				{ 6, new ReturnedColor(new Color(0.4627451f, 0.11372549f, 0.9843137f,1.00f),true) },
				{ 7, new ReturnedColor(new Color(0.9843137f, 0.11372549f, 0.9843137f, 1.00f),true) },
				{ 8, new ReturnedColor(new Color(0.9843137f, 0.11372549f, 0.38039216f, 1.00f),true) },
			};

			defaultGroup = new Group("Group 1", colorDic[0].Color, 0);
			group2 = new Group("Group 2", colorDic[1].Color, 1);
			group3 = new Group("Group 3", colorDic[2].Color, 2);
			group4 = new Group("Group 4", colorDic[3].Color, 3);
			group5 = new Group("Group 5", colorDic[4].Color, 4);
			group6 = new Group("Group 6", colorDic[5].Color, 5);
			group7 = new Group("Group 7", colorDic[6].Color, 6);
			group8 = new Group("Group 8", colorDic[7].Color, 7);
			group9 = new Group("Group 9", colorDic[8].Color, 8);

			selectedGroup = defaultGroup;
			groupList = new List<Group> { defaultGroup, group2, group3, group4, group5, group6, group7, group8, group9 };
			// The most recently constructed instance replaces any earlier one returned by
			// GroupManagerInstance.
			_instance = this;
		}
		#endregion

		public Group GetGroupFromIndex(int index) => groupList[index];

		#region PublicProperties
		public static GroupManager GroupManagerInstance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new GroupManager();
				}
				return _instance;
			}
		} 
		#endregion

		public class ReturnedColor
		{
			public Color Color
			{
				get; set;
			}

			public bool IsAvailable
			{
				get; set;
			}

			public ReturnedColor(Color color, bool isAvailable = true)
			{
				this.Color = color;
				this.IsAvailable = isAvailable;
			}
		}

		#region Publicmethods
		public List<Group> GetAllGroups() => groupList;
		public void SetSelectedGroup(int inputKey, bool IsShowed = true)
		{
			// Keys are offset by two: inputKey 2 selects Group 1 at index 0 and 10 selects Group
			// 9; values outside 2 to 10 throw an out-of-range exception.
			selectedGroup = groupList[inputKey - 2];
			if (IsShowed)
			{
				Utils.Print(selectedGroup.Name + " selected");
			}
		}
		public void ToogleSelectedGroup(int inputKey)
		{
			// Uses the same offset of two as SetSelectedGroup.
			var groupToToggle = groupList[inputKey - 2];
			groupToToggle.IsActive = !groupToToggle.IsActive;

		}
		public Color GetColorDicColor(int groupIndexColor)
			=> colorDic[groupIndexColor].Color;
		public void AddToGroup(MarkerEntity entityToAdd)
			=> selectedGroup._markerEntityList.Add(entityToAdd);
		public void Next()
		{
			// Id equals list position, so FindIndex returns the current slot. From index 8, the
			// next index 9 exceeds 8 and wraps to Group 1.
			int currentIndex = groupList.FindIndex(group => selectedGroup.Id == group.Id);
			selectedGroup = currentIndex + 1 > groupList.Count - 1 ? groupList.First() : groupList[currentIndex + 1];
			Utils.Print(selectedGroup.Name + " selected");

		}
		public void Previous()
		{
			int currentIndex = groupList.FindIndex(group => selectedGroup.Id == group.Id);
			// From index 0 the selection wraps to the last group, Group 9.
			selectedGroup = currentIndex - 1 < 0 ? groupList.Last() : groupList[currentIndex - 1];
			Utils.Print("Group : " + selectedGroup.Name + " selected");
		}
		/// <summary>
		/// With activate true, each marker gets its own BorderColor as a packed uint contour;
		/// otherwise null is passed for every marker.
		/// </summary>
		public void ActivateContourColorForAll(bool activate) => groupList.ForEach(group => group._markerEntityList.ForEach(markerEntity => markerEntity.CustomMarker.SetContourColor(activate ? new uint?(markerEntity.BorderColor.ToUnsignedInteger()) : null)));



		#endregion
	}

}
