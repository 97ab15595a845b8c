/*
 * Backs the in-mission marker menu. It shows or hides the menu and the cursor, turns GroupManager
 * groups on and off, and manages the named marker saves for the current mission. Clicks are
 * resolved by reading numeric widget Ids from the tree under the static _movie. After each group
 * change, the marker count is refreshed through the static _datasources view model, which also
 * re-syncs every group's check and selection widgets. Save handling keeps SaveList, SelectedIndex,
 * CurrentSave and CurrentSaveNameText in step, and leaves the file work to SaveFileManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.Core;
using TaleWorlds.Core.ViewModelCollection.Selector;
using TaleWorlds.Engine;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;
using TaleWorlds.ScreenSystem;
using ScatterAroundExpanded.Scripts;


namespace ScatterAroundExpanded
{
    public class ScatterAroundxpandedVM : TaleWorlds.Library.ViewModel
    {
        private int _markerAmount;
        private string _savenameinput;
        private bool _isVisible;
        private int _hintmarker;
        private bool _isactive;
        private bool _isSaveVisible;
        private bool _isSaveMenuVisible;
        private SelectorVM<SelectorItemVM> _saveList;
        private int _saveIndex;
        private OriginSaveVM _currentSave;
        private string _currentSaveNameText;
        private bool _isSiegeMission;
        /// <summary>
        /// Holds the Id string of the clicked widget's child, parsed by ToggleVM and ToggleSelected
        /// into a group number.
        /// </summary>
        private string _latestMouseUpWidgetWhenActivatedVM;
        /// <summary>
        /// Opening the menu restricts all input to the menu layer, and closing it sets the mask
        /// back to Invalid. IsSaveVisible is always cleared, so the name entry never reopens
        /// together with the menu.
        /// </summary>
        public void MenuShowsUp(bool IsSwhowingUp = false)
        {
            IsVisible = IsSwhowingUp;
            bool flag = true;
            IsSaveVisible = false;
            // During deployment the cursor stays shown even when the menu closes. In any other
            // mode it follows the argument.
            if (Mission.Current.Mode == MissionMode.Deployment)
            {
                flag = true;
            }
            else
                flag = IsSwhowingUp;

            if (IsSwhowingUp)
            {
                ((ScreenLayer)ScatterAroundExpanded._layer).InputRestrictions.SetInputRestrictions(IsSwhowingUp, InputUsageMask.All);
                MouseManager.ShowCursor(flag);
            }
            else
            {
                ((ScreenLayer)ScatterAroundExpanded._layer).InputRestrictions.SetInputRestrictions(IsSwhowingUp, InputUsageMask.Invalid);
                MouseManager.ShowCursor(flag);
            }
        }
        public void ButtonActivation()
        {
            MenuShowsUp(false);
        }
        /// <summary>
        /// After every group flag changes, the count of entities tagged CURSOR_MARKER is pushed
        /// through _datasources, and that call also refreshes each group's widgets.
        /// </summary>
        public void DisableAllGroups()
        {
            GroupManager.GroupManagerInstance.GetAllGroups().ForEach(group => group.IsActive = false);
            ScatterAroundExpanded._datasources.UpdateMarkerCount(Mission.Current.Scene.FindEntitiesWithTag(Constants.CURSOR_MARKER).ToList());
        }
        public void ActivateAllgroups()
        {
            GroupManager.GroupManagerInstance.GetAllGroups().ForEach(group => group.IsActive = true);
            ScatterAroundExpanded._datasources.UpdateMarkerCount(Mission.Current.Scene.FindEntitiesWithTag(Constants.CURSOR_MARKER).ToList());

        }
        /// <summary>
        /// The mouse-down widget's first child carries a numeric Id, and HintMarker is that value
        /// plus one. For example, Id "2" gives HintMarker 3. int.Parse throws if the Id is not
        /// numeric.
        /// </summary>
        public void ToggleVM()
        {

            _latestMouseUpWidgetWhenActivatedVM = ScatterAroundExpanded._movie.RootWidget.EventManager.LatestMouseDownWidget.GetChild(0).Id;
            HintMarker = (int.Parse(_latestMouseUpWidgetWhenActivatedVM)) + 1;
            ToggleMarker();
            ScatterAroundExpanded._datasources.UpdateMarkerCount(Mission.Current.Scene.FindEntitiesWithTag(Constants.CURSOR_MARKER).ToList());
        }

        /// <summary>
        /// Walks from the clicked widget to its parent's second child, then to that child's first
        /// child, and reads its Id. It adds one and selects that group with IsShowed true.
        /// </summary>
        public void ToggleSelected()
        {
            _latestMouseUpWidgetWhenActivatedVM = ScatterAroundExpanded._movie.RootWidget.EventManager.LatestMouseDownWidget.ParentWidget.GetChild(1).GetChild(0).Id;
            GroupManager.GroupManagerInstance.SetSelectedGroup((int.Parse(_latestMouseUpWidgetWhenActivatedVM)) + 1, IsShowed: true);
            ScatterAroundExpanded._datasources.UpdateMarkerCount(Mission.Current.Scene.FindEntitiesWithTag(Constants.CURSOR_MARKER).ToList());

        }

        /// <summary>
        /// Flips IsActive on the group numbered HintMarker without keeping it selected. The group
        /// is selected only so it can be reached, and the earlier selectedGroup reference is put
        /// back afterwards.
        /// </summary>
        public void ToggleMarker()
        {
            GroupManager.Group lastMarker = GroupManager.GroupManagerInstance.selectedGroup;
            GroupManager.GroupManagerInstance.SetSelectedGroup(HintMarker, IsShowed: false);
            GroupManager.GroupManagerInstance.selectedGroup.IsActive = !GroupManager.GroupManagerInstance.selectedGroup.IsActive;
            GroupManager.GroupManagerInstance.selectedGroup = lastMarker;
            ScatterAroundExpanded._datasources.UpdateMarkerCount(Mission.Current.Scene.FindEntitiesWithTag(Constants.CURSOR_MARKER).ToList());
        }
        public void ToggleBaseMarker()
        {
            ScatterAroundExpanded.ScatterAroundxpandedInstance.ToogleAllNonCustomMarker();
        }
        public void DeletePlayerMarker()
        {
            ScatterAroundExpanded.ScatterAroundxpandedInstance.DeleteAllCustomMarker();
        }

        /// <summary>
        /// Creates SaveList empty with index _saveIndex (0 here) and OnSaveSelection as its
        /// callback. It then fills the list from SaveFileManager only when XML data exists and this
        /// mission has save names.
        /// </summary>
        public ScatterAroundxpandedVM(GroupManager Group, Mission mission)
        {

            IsSiegeMission = mission.IsSiegeBattle;
            // Reads selectedGroup, so a selected group must already exist when the view model is
            // built.
            _markerAmount = Group.selectedGroup._markerEntityList.Count();
            OnMissionModeChanged(mission);
            SaveList = new SelectorVM<SelectorItemVM>(new List<string>(), _saveIndex, OnSaveSelection);
            SelectedIndex = 0;
            if (SaveFileManager.SaveFileManagerInstance.GetXMLFileData() != null)
            {
                if (SaveFileManager.SaveFileManagerInstance.getSavesName(mission) != null)
                {
                    foreach (string save in SaveFileManager.SaveFileManagerInstance.getSavesName(mission))
                    {
                        SaveList.AddItem(new OriginSaveVM(save));
                    }
                }
                else
                {
                    Utils.Print("No Save here", 1f, 1f, 1f, 1f);
                }

            }
        }

        /// <summary>
        /// Closes both save panels and, if the list is not empty, makes the entry at SelectedIndex
        /// the current save.
        /// </summary>
        public void actualize()
        {
            IsSaveMenuVisible = false;
            IsSaveVisible = false;
            if (SaveList.ItemList.Count != 0)
            {
                CurrentSave = new OriginSaveVM(SaveList.ItemList[SelectedIndex].StringItem);
                CurrentSaveNameText = CurrentSave.StringItem;
            }
        }

        /// <summary>
        /// Stores the selector's index straight into _saveIndex, so no SelectedIndex change
        /// notification is raised. It updates the shown name only when the index is not -1.
        /// </summary>
        void OnSaveSelection(SelectorVM<SelectorItemVM> newIndex)
        {
            _saveIndex = newIndex.SelectedIndex;
            if (SaveList != null && SelectedIndex != -1)
            {
                CurrentSaveNameText = SaveList.ItemList[SelectedIndex].StringItem;
            }
        }
        public void OnMissionModeChanged(Mission mission)
        {


            IsVisible = false;

        }
        /// <summary>
        /// Uses group.Id as a child index under the root's second child. Within that widget, the
        /// path 1/0 is shown only while the group is active, and the path 0/0 only while it is the
        /// selected group.
        /// </summary>
        public void CheckIsActive(GroupManager.Group group)
        {
            ScatterAroundExpanded._movie.RootWidget.GetChild(1).GetChild(group.Id).GetChild(1).GetChild(0).IsVisible = group.IsActive;
            ScatterAroundExpanded._movie.RootWidget.GetChild(1).GetChild(group.Id).GetChild(0).GetChild(0).IsVisible = group == GroupManager.GroupManagerInstance.selectedGroup;

        }

        /// <summary>
        /// Sets the shown count from the given list, then re-syncs the widgets of all groups.
        /// </summary>
        public void UpdateMarkerCount(List<GameEntity> Markers)
        {
            MarkerAmount = Markers.Count();
            GroupManager.GroupManagerInstance.GetAllGroups().ForEach(group => CheckIsActive(group));
        }



        /// <summary>
        /// Toggles the saves panel. Closing it also hides the name entry.
        /// </summary>
        public void SavesMenuVisible()
        {

            if (!IsSaveMenuVisible)
            {
                IsSaveMenuVisible = true;
            }
            else
            {
                IsSaveMenuVisible = false;
                IsSaveVisible = false;
            }

        }
        /// <summary>
        /// Opens the name entry with an empty input, so SaveDone does nothing unless a name has
        /// been typed.
        /// </summary>
        public void Save()
        {
            IsSaveVisible = true;
            SaveNameInput = "";
        }

        /// <summary>
        /// An empty name only closes the entry. Otherwise any entry with the same name is removed
        /// before the file is written, and the new entry is appended and selected. For example,
        /// with [a, b, c], saving "b" gives [a, c, b] and SelectedIndex 2.
        /// </summary>
        public void SaveDone()
        {
            if (SaveNameInput != "")
            {
                if (SaveList.ItemList.FindIndex(x => x.StringItem == SaveNameInput) != -1)
                {
                    SaveList.ItemList.Remove(SaveList.ItemList[SaveList.ItemList.FindIndex(x => x.StringItem == SaveNameInput)]);
                }
                SaveFileManager.SaveFileManagerInstance.SaveMarkersIntoFile(SaveNameInput);
                SaveList.ItemList.Add(new OriginSaveVM(SaveNameInput));
                CurrentSaveNameText = SaveNameInput;
                CurrentSave = new OriginSaveVM(SaveNameInput);
                SelectedIndex = SaveList.ItemList.Count() - 1;
            }
            IsSaveVisible = false;
        }

        /// <summary>
        /// Loads the markers of the save whose name is in CurrentSaveNameText.
        /// </summary>
        public void Load()
        {
            SaveFileManager.SaveFileManagerInstance.LoadMarkersFromFile(CurrentSaveNameText);
        }

        /// <summary>
        /// Runs only when more than one save is listed, so this path never empties the list. It
        /// deletes the file named by CurrentSaveNameText, removes the entry at SelectedIndex, then
        /// falls back to the first entry at index 0.
        /// </summary>
        public void DeleteSave()
        {
            if (SaveList.ItemList.Count > 1)
            {
                if (CurrentSave != null)
                {
                    SaveFileManager.SaveFileManagerInstance.DeleteSave(CurrentSaveNameText);
                    SaveList.ItemList.Remove(SaveList.ItemList[SelectedIndex]);
                    CurrentSave = new OriginSaveVM(SaveList.ItemList[0].StringItem);
                    CurrentSaveNameText = CurrentSave.StringItem;
                    SelectedIndex = 0;
                }
            }
        }

        [DataSourceProperty]
        public int MarkerAmount
        {
            get => _markerAmount;
            set
            {
                if (value != _markerAmount)
                {
                    _markerAmount = value;
                    OnPropertyChangedWithValue(value, "MarkerAmount");
                }
            }
        }
        [DataSourceProperty]
        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                if (value != _isVisible)
                {
                    _isVisible = value;
                    OnPropertyChangedWithValue(value, "IsVisible");
                }
            }
        }
        public bool IsActive
        {
            get => _isactive;
            set
            {
                if (value != _isactive)
                {
                    _isactive = value;
                    OnPropertyChangedWithValue(value, "IsActive");
                }
            }
        }
        public int HintMarker
        {
            get => _hintmarker;
            set
            {
                if (value != _hintmarker)
                {
                    _hintmarker = value;
                    OnPropertyChangedWithValue(value, "HintMarker");
                }
            }
        }
        public bool IsSaveVisible
        {
            get => _isSaveVisible;
            set
            {
                if (value != _isSaveVisible)
                {
                    _isSaveVisible = value;
                    OnPropertyChangedWithValue(value, "IsSaveVisible");
                }
            }
        }
        public bool IsSaveMenuVisible
        {
            get => _isSaveMenuVisible;
            set
            {
                if (value != _isSaveMenuVisible)
                {
                    _isSaveMenuVisible = value;
                    OnPropertyChangedWithValue(value, "IsSaveMenuVisible");
                }
            }
        }
        [DataSourceProperty]
        public SelectorVM<SelectorItemVM> SaveList
        {
            get => _saveList;
            set
            {
                if (value != _saveList)
                {
                    _saveList = value;
                    OnPropertyChangedWithValue(value, "SaveList");
                }
            }
        }
        /// <summary>
        /// The value must not be null, because the setter copies its NameText into
        /// CurrentSaveNameText before raising its own notification.
        /// </summary>
        [DataSourceProperty]
        public OriginSaveVM CurrentSave
        {
            get
            {
                return _currentSave;
            }
            set
            {
                if (value != _currentSave)
                {
                    _currentSave = value;
                    CurrentSaveNameText = _currentSave.NameText;
                    OnPropertyChangedWithValue(value, "CurrentSave");
                }
            }
        }

        [DataSourceProperty]
        public string CurrentSaveNameText
        {
            get
            {
                return _currentSaveNameText;
            }
            set
            {
                if (value != _currentSaveNameText)
                {
                    _currentSaveNameText = value;
                    OnPropertyChangedWithValue(value, "CurrentSaveNameText");
                }
            }
        }

        public string SaveNameInput
        {
            get => _savenameinput;
            set
            {
                if (value != _savenameinput)
                {
                    _savenameinput = value;
                    OnPropertyChangedWithValue(value, "SaveNameInput");
                }
            }
        }
        public bool IsSiegeMission
        {
            get => _isSiegeMission;
            set
            {
                if (value != _isSiegeMission)
                {
                    _isSiegeMission = value;
                    OnPropertyChangedWithValue(value, "IsSiegeMission");
                }
            }
        }
        /// <summary>
        /// Backed by _saveIndex, the same field OnSaveSelection writes directly.
        /// </summary>
        public int SelectedIndex
        {
            get => _saveIndex;
            set
            {
                if (value != _saveIndex)
                {
                    _saveIndex = value;
                    OnPropertyChangedWithValue(value, "SelectedIndex");
                }
            }
        }

    }
}
