/*
 * Collects, for one data item, the properties its property page would show, in schema order, for
 * the HTML export. Each value starts as the item's stored property or the schema default. A
 * non-empty value computed by the data property access service replaces it. ToPropertyValue then
 * turns the text into referenced-item entries when every semicolon-separated part names a known
 * data item.
 */
using System.Collections.Generic;
using System.Linq;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataAccess;

namespace GARVELIO.MelveRel.ExportHtml
{
    /// <summary>
    /// 列出元素在属性页上显示的属性（标题与值），供导出的属性页使用
    /// </summary>
    public class PropertyService
    {
        /// <summary>
        /// The instance is created eagerly with the class, so Instance never has to check for null.
        /// </summary>
        private static readonly PropertyService _instance = new PropertyService();

        private PropertyService()
        {
        }

        public static PropertyService Instance()
        {
            return _instance;
        }

        /// <summary>
        /// 元素模式中可见的属性，按模式顺序，值同属性页（名称、限定名等按规范取）。值引用其他数据项时给出SysItem
        /// （引用多个时为List&lt;SysItem&gt;），否则给出文本；元素上没有的属性取模式默认值
        /// </summary>
        public List<DataItemProperty> GetDataItemSchemaProperty(DataItem dataItem)
        {
            List<DataItemProperty> result = new List<DataItemProperty>();
            var work = SingleApp.Instance().CurrentWork;
            // A null item, or an item whose actual schema properties cannot be found, gives an
            // empty list.
            if (dataItem == null || !work.TryGetActualSchemaProperty(dataItem.Id, out List<SchemaPropertyItem> schemaProperties))
            {
                return result;
            }
            foreach (var schemaProperty in schemaProperties)
            {
                var control = schemaProperty.Control;
                // Additional properties, properties with no control or control type, and those
                // marked NotVisible or Hide are left out. Because of this, IsAdditional in the
                // result is always false.
                if (schemaProperty.IsAdditional || control == null || string.IsNullOrEmpty(control.ControlType)
                    || control.Visblity == (int)ControlVisibility.NotVisible || control.Visblity == (int)ControlVisibility.Hide)
                {
                    continue;
                }
                // The first stored property with this schema id wins. Without one, the schema
                // default is used.
                string value = dataItem.DataProperties.Find(o => o.SchemaId == schemaProperty.Id)?.Value ?? schemaProperty.DefaultValue;
                // 与属性页一样取真实值：名称即数据项的值，限定名等由规范计算；工程根没有所有者
                if (schemaProperty.Name == "owner" && dataItem.OwnerId == AppConsts.ProjectKind)
                {
                    // For an item owned by the project kind, owner is shown empty and the
                    // computed-value lookup is skipped.
                    value = "";
                }
                else if (DataAccessService.GetProxy().GetService(out IDataPropertyAccess access) && access.GetRealValueOfProperty(dataItem, schemaProperty) is { Length: > 0 } real)
                {
                    // Only a non-empty computed value replaces the stored or default text.
                    value = real;
                }
                result.Add(new DataItemProperty
                {
                    Id = schemaProperty.Id,
                    Name = schemaProperty.Name,
                    Caption = schemaProperty.NameAs,
                    Value = ToPropertyValue(work, value),
                    ControlType = control.ControlType,
                    SchemaId = schemaProperty.Id,
                    IsAdditional = schemaProperty.IsAdditional,
                    AdditionalTarget = schemaProperty.AdditionalTarget
                });
            }
            return result;
        }

        private static object ToPropertyValue(ICurrentService work, string value)
        {
            // Null or empty text is returned unchanged.
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            List<SysItem> items = new List<SysItem>();
            // "a;b" with both ids known gives a List of two SysItems, and "a" alone gives one
            // SysItem. "a;x" with x unknown returns the original text. ";;" gives an empty list.
            foreach (string id in value.Split(';', System.StringSplitOptions.RemoveEmptyEntries))
            {
                if (!work.TryGetDataItem(id, out DataItem referenced))
                {
                    return value;
                }
                // 值项（字面量、表达式等）同属性页显示其值，其他数据项显示名称
                string caption = referenced.GetDefaultValueType().Length > 0 ? referenced.GetValueOfDefaultValue() : referenced.Value;
                items.Add(new SysItem { Id = referenced.Id, Name = caption, Caption = caption });
            }
            return items.Count == 1 ? items[0] : items;
        }
    }
}
