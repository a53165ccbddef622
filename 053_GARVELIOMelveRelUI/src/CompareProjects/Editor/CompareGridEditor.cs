/*
 * Holds one row of the compare property grid for a single schema property of a data item. Init
 * only stores the item, the schema property and an optional difference record, and
 * InitDefaultValue must follow it to fill the current and baseline values. With a difference
 * record both values come from it; without one, the item's property value is read through the data
 * property access service and copied to both sides. DisplayValue and DisplayBaseValue turn the
 * stored values into text through overridable hooks.
 */
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.Interface.Compare;
using GARVELIO.MelveRel.Interface.DataAccess;
using ReactiveUI;

namespace GARVELIO.MelveRel.UI.CompareProjects.Editor
{
    /// <summary>
    /// 对比属性表格的一行：一个语义属性在基线工程与当前工程中的值。
    /// 有差异记录时两边的值取自差异记录，否则两边都是当前数据项的属性值。
    /// </summary>
    public class CompareGridEditor : ReactiveObject, ICompareGridEditor
    {
        public DataItem MainData;
        protected SchemaPropertyItem _schemaProperty;
        protected DifferenceProperty _differenceProperty;
        protected object value;
        protected object baseValue;
        private string group;

        public string Group
        {
            get => group;
            set => this.RaiseAndSetIfChanged(ref group, value);
        }

        public int GroupIndex { get; set; }

        /// <summary>
        /// Prefers the schema property's NameAs and falls back to Name; gives null when Init has
        /// not supplied a schema property.
        /// </summary>
        public string Name => _schemaProperty?.NameAs ?? _schemaProperty?.Name;

        public string ControlType { get; internal set; }

        public SchemaPropertyItem SchemaProperty => _schemaProperty;

        /// <summary>
        /// 该属性在两个工程中不同
        /// </summary>
        public bool IsDifferent => _differenceProperty != null;

        public object DisplayValue => GetDisplayValue(value);

        public object DisplayBaseValue => GetDisplayBaseValue(baseValue);

        public void Init(DataItem dataItem, SchemaPropertyItem schemaProperty, DifferenceProperty differenceProperty)
        {
            MainData = dataItem;
            _schemaProperty = schemaProperty;
            _differenceProperty = differenceProperty;
        }

        public virtual void InstantiatedEditor()
        {
        }

        public virtual object GetDisplayBaseValue(object val)
        {
            return val?.ToString();
        }

        public virtual object GetDisplayValue(object val)
        {
            return val?.ToString();
        }

        public virtual void InitDefaultValue()
        {
            if (_differenceProperty != null)
            {
                value = _differenceProperty.Value;
                baseValue = _differenceProperty.BaseValue;
            }
            else
            {
                if (DataAccessService.GetProxy().GetService(out IDataPropertyAccess pAccess))
                {
                    value = pAccess.GetRealValueOfProperty(MainData, _schemaProperty);
                }
                // Both columns then show the same text, which matches IsDifferent being false for
                // this row.
                baseValue = value;
            }
            // DisplayValue and DisplayBaseValue are computed properties, so a bound grid learns of
            // the new field values only through these two notices.
            this.RaisePropertyChanged(nameof(DisplayValue));
            this.RaisePropertyChanged(nameof(DisplayBaseValue));
        }

        public virtual bool Validate(object val)
        {
            return true;
        }
    }
}
