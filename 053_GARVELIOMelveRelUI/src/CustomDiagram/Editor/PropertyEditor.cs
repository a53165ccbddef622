/*
 * The abstract base for property cell editors. An editor keeps a reference to a shared dictionary
 * of CustomProperty entries, one property name, and its current value in newValue. Subclasses
 * build the control in InstantiatedEditor and map a value to DisplayModel lists and to that
 * control. Init must run before InitDefaultValue, SetValue or NameAs, since all of them read
 * MainDataDic and name. Assigning Value writes into the shared dictionary entry, refreshes
 * DisplayValue, and then raises EditorValueChanged.
 */
using MelveRel.AppFrame.Interface;
using System.Collections.Generic;
using System.Linq;
using GARVELIO.MelveRel.Property.Editors;
using ReactiveUI;
using Avalonia.Controls;
using GARVELIO.MelveRel.UI.CustomDiagram.Models;

namespace GARVELIO.MelveRel.UI.CustomDiagram.Editor
{
    public abstract class PropertyEditor : ReactiveObject
    {
        /// <summary>
        /// This dictionary is shared, not copied: SetValue writes PropertyValue into its entries
        /// directly.
        /// </summary>
        public Dictionary<string, CustomProperty> MainDataDic;
        /// <summary>
        /// 原始数据对象
        /// </summary>
        public DataItem MainDataItem;
        public delegate void VauleChangedHandle(string name, object value);
        public event VauleChangedHandle EditorValueChanged;
        protected string oldValue;
        protected string group;
        protected string name;
        protected string _nameAs;
        protected object newValue;
        protected string _controlType;
        protected List<DisplayModel> displayValue;
        protected Control editCtl;

        public abstract void InstantiatedEditor();
        public abstract List<DisplayModel> GetDisplayValue(object val);
        public abstract void FillEditorContent(object val);
        /// <summary>
        /// Every read recomputes the list from newValue and overwrites the stored field.
        /// </summary>
        public List<DisplayModel> DisplayValue
        {
            get
            {
                displayValue = GetDisplayValue(newValue);
                return displayValue;
            }
            // RaiseAndSetIfChanged compares by reference, so a list instance equal to the stored
            // one raises no change notification.
            set { this.RaiseAndSetIfChanged(ref displayValue, value); }
        }

        public string Group
        {
            get { return group; }
            set
            {
                group = value;
            }
        }
        public int GroupIndex { get; set; }

        public string Name
        {
            get { return name; }
        }
        public string NameAs
        {
            get
            {
                return GetDisplayNameAs();
            }
            set
            {
                _nameAs = value;
            }
        }

        public string Key
        {
            get { return name; }
        }
        /// <summary>
        /// The setter raises EditorValueChanged even when the new value equals the old one.
        /// </summary>
        public object Value
        {
            get { return newValue; }
            set
            {
                newValue = value;
                SetValue();
                // Listeners are notified only after the dictionary entry and DisplayValue are
                // updated.
                EditorValueChanged?.Invoke(name, newValue);
            }
        }
        public Control EditControl
        {
            get { return editCtl; }
        }

        public string ControlType
        {
            get { return _controlType; }
            set { _controlType = value; }
        }
        public virtual void InitDefaultValue()
        {
            // The owner property of an item with this specific OwnerId is shown as empty.
            // MainDataItem is only dereferenced when the name is "owner".
            if (name == "owner" && MainDataItem.OwnerId == "SYDEVIK-20150326-QUALERA30-PROJECT")
            {

                newValue = "";
                return;
            }
            // A missing key or a null entry leaves newValue as it was.
            if (MainDataDic.TryGetValue(name, out var value) && value != null)
            {
                newValue = value.PropertyValue;
            }
        }
        public virtual bool Validate(object val)
        {
            return true;
        }
        /// <summary>
        /// Always returns true. For "Applied Stereotype", nothing is written back to the
        /// dictionary.
        /// </summary>
        public virtual bool TrySetValue()
        {
            if (name == "Applied Stereotype")
            {
                return true;
            }
            SetValue();
            return true;
        }
        public void Init(Dictionary<string, CustomProperty> dataDic, string propertyName, string controlType)
        {
            this.MainDataDic = dataDic;
            this.name = propertyName;
        }
        public virtual void SetValue()
        {
            // Names with no dictionary entry are skipped entirely, so the display is not refreshed
            // either.
            if (MainDataDic.Keys.Contains(name))
            {
                MainDataDic[name].PropertyValue = newValue;
                this.DisplayValue = GetDisplayValue(newValue);
            }
        }

        private string GetDisplayNameAs()
        {
            if (MainDataDic.Keys.Contains(name))
            {
                // NameAs always comes from this dictionary entry; assigning NameAs only stores
                // _nameAs.
                return MainDataDic[name].PropertyNameAs;
            }
            return null;
        }
    }
}
