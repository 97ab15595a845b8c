/*
 * Wraps one save name as a selector entry. The same string becomes the base selector item, the
 * read-only Savename and both bindable texts, NameText and SaveOriginNameText. Each text setter
 * raises a change notification only when the new value differs from the stored one.
 */
using TaleWorlds.Core.ViewModelCollection.Selector;
using TaleWorlds.Library;

namespace ScatterAroundExpanded
{
    public class OriginSaveVM : SelectorItemVM
    {
         private string _saveOriginNameText;
        public string Savename { get; private set; }

        public OriginSaveVM(string savename)
            : base(savename)
        {
            NameText = savename;
            Savename = savename;
            SaveOriginNameText = NameText;
        }
        /// <summary>
        /// Whatever is passed in, NameText ends up equal to Savename, which undoes any earlier
        /// change to the shown name.
        /// </summary>
        public void UpdateSearchedText(string searchedText)
        {
            NameText = Savename;
        }
        public string _nameText;

        [DataSourceProperty]
        public string NameText
        {
            get
            {
                return _nameText;
            }
            set
            {
                if (_nameText != value)
                {
                    _nameText = value;
                    OnPropertyChangedWithValue(value, "NameText");
                }
            }
        }
        [DataSourceProperty]
        public string SaveOriginNameText
        {
            get
            {
                return _saveOriginNameText;
            }
            set
            {
                if (value != _saveOriginNameText)
                {
                    _saveOriginNameText = value;
                    OnPropertyChangedWithValue(value, "SaveOriginNameText");
                }
            }
        }

    }
}
