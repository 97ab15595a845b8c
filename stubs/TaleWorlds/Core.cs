// Stand-in for the game's API (TaleWorlds.Core): only what the module calls, not the game's code.
using System;
using System.Collections.Generic;
using TaleWorlds.Library;

namespace TaleWorlds.Core
{
	public enum BattleSideEnum
	{
		Defender,
		Attacker
	}

	public enum MissionMode
	{
		StartUp,
		Conversation,
		Battle,
		Duel,
		Deployment
	}
}

namespace TaleWorlds.Core.ViewModelCollection.Selector
{
	public class SelectorItemVM : ViewModel
	{
		public SelectorItemVM(string s) => StringItem = s;

		public string StringItem { get; }
	}

	public class SelectorVM<T> : ViewModel where T : SelectorItemVM
	{
		private readonly Action<SelectorVM<T>> _onChange;
		private int _selectedIndex;

		public SelectorVM(List<string> list, int selectedIndex, Action<SelectorVM<T>> onChange)
		{
			list.ForEach(s => AddItem((T)Activator.CreateInstance(typeof(T), s)));
			_selectedIndex = selectedIndex;
			_onChange = onChange;
		}

		public List<T> ItemList { get; } = new List<T>();

		/// <summary>Setting another index tells the owner through the action given at construction.</summary>
		public int SelectedIndex
		{
			get => _selectedIndex;
			set
			{
				if (value != _selectedIndex)
				{
					_selectedIndex = value;
					OnPropertyChangedWithValue(value);
					_onChange?.Invoke(this);
				}
			}
		}

		public void AddItem(T item) => ItemList.Add(item);
	}
}
