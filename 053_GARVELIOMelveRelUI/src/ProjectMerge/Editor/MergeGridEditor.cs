/*
 * Adapts one schema property of a data item to the merge grid. It holds the source, target,
 * ancestor and merged values both as raw strings and as objects, and the getters turn those
 * objects into DisplayModel lists. The MergeProperty overload of Init copies the values, change
 * flags and states out of a MergeProperty and keeps the reference. After that, the SourceState,
 * TargetState, MergeRealValue, MergeValue and IsUpdate setters write each change back into it, and
 * the Receive methods push new merge choices or selection states through those setters. Subclasses
 * supply the edit control and may override the display and validation hooks. TrySetValue finally
 * writes the chosen merge string into the data item of the current work.
 */
using System.Collections.Generic;
using Avalonia.Controls;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Language;
using GARVELIO.MelveRel.PubControl;
using GARVELIO.MelveRel.UI.CompareProjects;
using GARVELIO.MelveRel.Property.Editors;
using ReactiveUI;

namespace GARVELIO.MelveRel.UI.ProjectMerge.Editor
{
    public class MergeGridEditor : ReactiveObject
    {
        /// <summary>
        /// Data item whose property this row edits; InitDefaultValue reads from it and TrySetValue
        /// writes into it.
        /// </summary>
        public DataItem MainData;
        protected string oldValue;
        protected string group;
        protected string _name;
        protected object newValue = null;
        /// <summary>
        /// Each side keeps a raw string (the *RealValue field) and an object form (sourceValue,
        /// targetValue and so on) that may be a ViewItem, a list of ViewItems or any other value
        /// for the display getters to convert.
        /// </summary>
        protected string _sourceRealValue;
        /// <summary>
        /// Written by the SourceValue setter, but the SourceValue getter does not read it back; it
        /// rebuilds a fresh list from sourceValue on every read.
        /// </summary>
        public List<DisplayModel> _sourceValue;
        public object sourceValue;
        protected bool _isSourceChange;
        protected ChangeSelectionState _sourceState;

        protected string _targetRealValue;
        public List<DisplayModel> _targetValue;
        public object targetValue;
        protected bool _isTargetChange;
        protected ChangeSelectionState _targetState;

        protected string _mergeRealValue;
        protected List<DisplayModel> _mergeValue;
        public object mergeValue;

        protected string _ancestorRealValue;
        protected List<DisplayModel> _ancestorValue;
        public object ancestorValue;
        protected bool _isUpdate;

        public List<DisplayModel> DisplayValue
        {
            get
            {
                // Every read recomputes from newValue and overwrites displayValue, so a list
                // assigned through the setter is replaced on the next read; in this base class the
                // result is null.
                displayValue = GetDisplayValue(newValue);
                return displayValue;
            }
            set { this.RaiseAndSetIfChanged(ref displayValue, value); }
        }

        public string Group
        {
            get { return group; }
            set { group = value; }
        }

        public int GroupIndex { get; set; } = 0;

        /// <summary>
        /// Shows the schema's display name once Init has stored a schema property; Key always stays
        /// the raw schema name.
        /// </summary>
        public string Name => _schemaProperty != null ? _schemaProperty.NameAs : _name;

        public string Key => _name;

        public string SourceRealValue
        {
            get => _sourceRealValue;
            set => _sourceRealValue = value;
        }

        public List<DisplayModel> SourceValue
        {
            get => GetDisplaySourceValue(sourceValue);
            set => this.RaiseAndSetIfChanged(ref _sourceValue, value);
        }

        public bool IsSourceChange
        {
            get => _isSourceChange;
            set => _isSourceChange = value;
        }

        public ChangeSelectionState SourceState
        {
            get => _sourceState;
            set
            {
                // Writes through to the stored MergeProperty, so the MergeProperty overload of
                // Init must run first; otherwise _mergeProperty is null and this assignment
                // throws. The same holds for the other write-through setters.
                _sourceState = value;
                _mergeProperty.SourceSelectionState = _sourceState;
            }
        }

        public string TargetRealValue
        {
            get => _targetRealValue;
            set => _targetRealValue = value;
        }

        public List<DisplayModel> TargetValue
        {
            get => GetDisplayTargetValue(targetValue);
            set => this.RaiseAndSetIfChanged(ref _targetValue, value);
        }

        public bool IsTargetChange
        {
            get => _isTargetChange;
            set => _isTargetChange = value;
        }

        public ChangeSelectionState TargetState
        {
            get => _targetState;
            set
            {
                _targetState = value;
                _mergeProperty.TargetSelectionState = _targetState;
            }
        }

        public string MergeRealValue
        {
            get => _mergeRealValue;
            set
            {
                _mergeRealValue = value;
                _mergeProperty.MergeRealValue = _mergeRealValue;
            }
        }

        public List<DisplayModel> MergeValue
        {
            get => GetDisplayMergeValue(mergeValue);
            set
            {
                // The change notification fires first, then the same list object is pushed into
                // the MergeProperty; the getter still rebuilds from mergeValue, not from this
                // list.
                this.RaiseAndSetIfChanged(ref _mergeValue, value);
                _mergeProperty.MergeValue = _mergeValue;
            }
        }

        public string AncestorRealValue
        {
            get => _ancestorRealValue;
            set => _ancestorRealValue = value;
        }

        public List<DisplayModel> AncestorValue
        {
            // Calls the private converter directly, so overriding the display hooks does not
            // change how the ancestor is shown; the setter raises no notification.
            get => GetDisplayModels(ancestorValue);
            set => _ancestorValue = value;
        }

        public bool IsUpdate
        {
            get => _isUpdate;
            set
            {
                _isUpdate = value;
                _mergeProperty.IsUpdate = _isUpdate;
            }
        }

        public SchemaPropertyItem SchemaProperty { get => _schemaProperty; private set => _schemaProperty = value; }

        protected List<DisplayModel> displayValue;
        protected Control editCtl;
        public Control EditControl => editCtl;
        public string ControlType { get; internal set; }
        protected SchemaPropertyItem _schemaProperty;
        protected DataProperty dataProperty;

        /// <summary>
        /// Shared record assigned by the second Init overload; the write-through setters keep it in
        /// step with this row.
        /// </summary>
        protected MergeProperty _mergeProperty;

        public virtual void InstantiatedEditor()
        {
        }

        public virtual void InitDefaultValue()
        {
            // For the owner property on a data item with this fixed owner id, the default is an
            // empty string instead of the stored value.
            if (_name == "owner" && MainData.OwnerId == "SYDEVIK-20150326-QUALERA30-PROJECT")
            {
                this.newValue = "";
            }
            else
            {
                IDataPropertyAccess pAccess;
                // If the data access proxy cannot supply the service, newValue keeps whatever it
                // held before, null on a fresh editor.
                if (DataAccessService.GetProxy().GetService(out pAccess))
                {
                    this.newValue = pAccess.GetRealValueOfProperty(MainData, SchemaProperty);
                }
            }
        }

        public virtual List<DisplayModel> GetDisplayValue(object val)
        {
            return null;
        }

        public virtual List<DisplayModel> GetDisplaySourceValue(object val)
        {
            return GetDisplayModels(val);
        }

        public virtual List<DisplayModel> GetDisplayTargetValue(object val)
        {
            return GetDisplayModels(val);
        }

        public virtual List<DisplayModel> GetDisplayMergeValue(object val)
        {
            return GetDisplayModels(val);
        }

        /// <summary>
        /// Converts any value to a list: a List&lt;ViewItem&gt; of two items gives two models
        /// carrying icon, text and id; a single ViewItem gives one; an empty list gives an empty
        /// result.
        /// </summary>
        private List<DisplayModel> GetDisplayModels(object val)
        {
            List<DisplayModel> ret = new List<DisplayModel>();
            if (val is List<ViewItem> lst)
            {
                foreach (var item in lst)
                {
                    ret.Add(new DisplayModel()
                    {
                        Icon = item.ImageKey,
                        Text = item.Text,
                        DataId = item.Id
                    });
                }
            }
            else if (val is ViewItem viewItem)
            {
                ret.Add(new DisplayModel()
                {
                    Icon = viewItem.ImageKey,
                    Text = viewItem.Text,
                    DataId = viewItem.Id
                });
            }
            else
            {
                // Any other value becomes one text-only model, e.g. the string "42" gives Text
                // "42"; null gives one model with null Text, not an empty list.
                ret.Add(new DisplayModel() { Text = val != null ? val.ToString() : null });
            }

            return ret;
        }

        public virtual bool Validate(object val)
        {
            return true;
        }

        /// <summary>
        /// Writes the chosen merge value (MergeRealValue) into MainData of the open project. Always
        /// returns true, whether or not the value was written.
        /// </summary>
        public virtual bool TrySetValue()
        {
            // Rows for this property are never written back by this method.
            if (SchemaProperty.Name == "Applied Stereotype")
                return true;

            // Only rows whose control purpose differs from APP are written; a null merge string is
            // written as an empty string.
            if (SchemaProperty.Control.SpecPurpose != (int)SpecPurpose.APP)
            {
                DataExtends.TrySetDataProperty(
                    SingleApp.Instance().CurrentWork, MainData,
                    SchemaProperty.Id, _mergeRealValue ?? string.Empty);
                return true;
            }

            return true;
        }

        public void Init(DataItem dataItem, DataProperty property, SchemaPropertyItem schemaProperty)
        {
            MainData = dataItem;
            dataProperty = property;
            _schemaProperty = schemaProperty;
            _name = schemaProperty.Name;

            // Requires editCtl to exist already, normally created by a subclass; this overload
            // leaves _mergeProperty unset, so the write-through setters cannot be used after it.
            editCtl.IsEnabled = !schemaProperty.Control.IsReadOnly;
        }

        public void Init(DataItem dataItem, SchemaPropertyItem schemaProperty, MergeProperty mergeProperty)
        {
            // Fields are assigned directly rather than through the setters, so copying raises no
            // change notifications and writes nothing back into mergeProperty.
            MainData = dataItem;
            _schemaProperty = schemaProperty;
            _name = schemaProperty.Name;

            _sourceRealValue = mergeProperty.SourceRealValue;
            sourceValue = mergeProperty.SourceValue;

            _targetRealValue = mergeProperty.TargetRealValue;
            targetValue = mergeProperty.TargetValue;

            _mergeRealValue = mergeProperty.MergeRealValue;
            mergeValue = mergeProperty.MergeValue;

            _isSourceChange = mergeProperty.IsSourceChange;
            _sourceState = mergeProperty.SourceSelectionState;
            _isTargetChange = mergeProperty.IsTargetChange;
            _targetState = mergeProperty.TargetSelectionState;

            _ancestorRealValue = mergeProperty.AncestorRealValue;
            ancestorValue = mergeProperty.AncestorValue;
            _isUpdate = mergeProperty.IsUpdate;

            _mergeProperty = mergeProperty;
        }

        public void ReceiveMergeValue(string mergeRealValue, object newMergeValue)
        {
            // The raw object is stored first because the MergeValue getter reads mergeValue. The
            // setter then notifies and pushes the display list, and MergeRealValue pushes the
            // string into the MergeProperty.
            mergeValue = newMergeValue;
            MergeValue = GetDisplayMergeValue(newMergeValue);
            MergeRealValue = mergeRealValue;
        }

        public void ReceiveSourceState(ChangeSelectionState sourceState)
        {
            // Goes through the property setter so the stored MergeProperty is updated too; the
            // same applies to ReceiveTargetState and ReceiveIsUpdate.
            SourceState = sourceState;
        }

        public void ReceiveTargetState(ChangeSelectionState targetState)
        {
            TargetState = targetState;
        }

        public void ReceiveIsUpdate(bool update)
        {
            IsUpdate = update;
        }

        public void ReceiveMergeValue(object newValue, string mergeRealValue)
        {
            // Same effect as the other overload with the parameters in reverse order; the compiler
            // picks the overload by argument types.
            mergeValue = newValue;
            MergeValue = GetDisplayMergeValue(newValue);
            MergeRealValue = mergeRealValue;
        }
    }
}
