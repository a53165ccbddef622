/*
 * Extension methods on DataItem that read and write value-specification elements and named data
 * properties. TryGetValueOfValueSpecification sorts an item by testing its schema against a fixed
 * list of schemas in order, then reads the property that the matched kind keeps its value in. Id
 * references are looked up in the current work, and Interval bounds, TimeExpression and Duration
 * recurse into the items they reference. TrySetValueSpecificationValue picks the property to write
 * from the item's default value type. The name-based setters find a property's schema id and then
 * write through TrySetDataPropertyValueBy, and TrySetXmiDataPropertyValue first turns ".mdzip#"
 * references into ids with TryGetRefMdzipDataByName.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.Core;
using GARVELIO.MelveRel.CommonClass;

using MelveRel.AppFrame.Core.Extends;

namespace GARVELIO.MelveRel.Extend
{
    /// <summary>
    /// 扩展方法服务类
    /// </summary>
    public static partial class ExtendMethodService
    {
        #region ValueSpecification扩展
        /// <summary>
        /// 尝试获得ValueSpecification的显示值和实际值（至少二级）
        /// </summary>
        /// <param name="valueSpe"></param>
        /// <param name="displayValue"></param>
        /// <param name="realValue"></param>
        /// <param name="category"></param>
        /// <returns></returns>
        public static bool TryGetValueOfValueSpecification(this DataItem valueSpe, out String displayValue, out String realValue, out ValueCategory category)
        {
            // The outputs are set to empty text and None first, so every path leaves them defined.
            // The result at the end is true only when some branch has set a category.
            displayValue = "";
            realValue = "";
            category = ValueCategory.None;
            // The branches are tested in order and the first schema the item generalizes from
            // wins. Reordering them changes the result for a schema that derives from more than
            // one listed schema.
            if (valueSpe.SchemaId.IsGeneralizationFrom("LiteralNull".ToSchemaId(default(SchemaOrigin)), true, false))
            {
                // LiteralNull reads no property: display and real value are both the text "null".
                category = ValueCategory.LiteralNull;
                displayValue = "null";
                realValue = displayValue;
            }
            else if (valueSpe.SchemaId.IsGeneralizationFrom("LiteralBoolean".ToSchemaId(default(SchemaOrigin)), true, false))
            {
                category = ValueCategory.LiteralBoolean;
                // TryGetDataProperty treats a missing or empty property as not found. An empty
                // literal therefore leaves both texts as "", but the category is still set and the
                // method returns true.
                if (valueSpe.TryGetDataProperty("value", out DataProperty _value))
                {
                    displayValue = _value.Value;
                    realValue = displayValue;
                }
            }
            else if (valueSpe.SchemaId.IsGeneralizationFrom("LiteralInteger".ToSchemaId(default(SchemaOrigin)), true, false))
            {
                category = ValueCategory.LiteralInteger;
                if (valueSpe.TryGetDataProperty("value", out DataProperty _value))
                {
                    displayValue = _value.Value;
                    realValue = displayValue;
                }
            }
            else if (valueSpe.SchemaId.IsGeneralizationFrom("LiteralReal".ToSchemaId(default(SchemaOrigin)), true, false))
            {
                category = ValueCategory.LiteralReal;
                if (valueSpe.TryGetDataProperty("value", out DataProperty _value))
                {
                    displayValue = _value.Value;
                    realValue = displayValue;
                }
            }
            else if (valueSpe.SchemaId.IsGeneralizationFrom("LiteralString".ToSchemaId(default(SchemaOrigin)), true, false))
            {
                category = ValueCategory.LiteralString;
                if (valueSpe.TryGetDataProperty("value", out DataProperty _value))
                {
                    displayValue = _value.Value;
                    realValue = displayValue;
                }
            }
            else if (valueSpe.SchemaId.IsGeneralizationFrom("LiteralUnlimitedNatural".ToSchemaId(default(SchemaOrigin)), true, false))
            {
                category = ValueCategory.LiteralUnlimitedNatural;
                if (valueSpe.TryGetDataProperty("value", out DataProperty _value))
                {
                    displayValue = _value.Value;
                    realValue = displayValue;
                }
            }
            else if (valueSpe.SchemaId.IsGeneralizationFrom("LiteralSpecification".ToSchemaId(default(SchemaOrigin)), true, false))
            {
                category = ValueCategory.LiteralSpecification;
                if (valueSpe.TryGetDataProperty("value", out DataProperty _value))
                {
                    displayValue = _value.Value;
                    realValue = displayValue;
                }
            }
            else if (valueSpe.SchemaId.IsGeneralizationFrom("InstanceValue".ToSchemaId(default(SchemaOrigin)), true, false))
            {
                category = ValueCategory.IntanceValue;
                // The instance property holds the id of the referenced item. Display is that
                // item's Value and real value is its Id, so this is the one branch where the two
                // outputs differ.
                if (valueSpe.TryGetDataProperty("instance", out DataProperty _value) && DataExtends.TryGetDataItem(currentService, _value.Value, out DataItem data))
                {
                    displayValue = data.Value;
                    realValue = data.Id;
                }
            }
            else if (valueSpe.SchemaId.IsGeneralizationFrom("Interval".ToSchemaId(default(SchemaOrigin)), false, false))
            {
                // Each bound is either an id that references another value specification, which is
                // read recursively, or literal text that is used as it stands.
                category = ValueCategory.Interval;
                String min = "";
                String max = "";
                if (valueSpe.TryGetDataProperty("min", out DataProperty _min))
                {
                    // A bound whose id does not resolve in the current work leaves that bound
                    // empty.
                    if (_min.Value.IsGuid())
                    {
                        if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, _min.Value, out DataItem start))
                        {
                            // The nested call also overwrites realValue and category. Both are
                            // reset after both bounds are read.
                            start.TryGetValueOfValueSpecification(out min, out realValue, out category);
                        }
                    }
                    else
                    {
                        min = _min.Value;
                    }
                }
                if (valueSpe.TryGetDataProperty("max", out DataProperty _max))
                {
                    if (_max.Value.IsGuid())
                    {
                        if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, _max.Value, out DataItem end))
                        {
                            end.TryGetValueOfValueSpecification(out max, out realValue, out category);
                        }
                    }
                    else
                    {
                        max = _max.Value;
                    }
                }
                // Worked example: min "1" and max "5" give "1..5". Min "0" with no max gives "0".
                // No min with max "5" gives "..5". Both empty give "".
                if (!String.IsNullOrEmpty(max)) max = ".." + max;
                displayValue = min + max;
                realValue = displayValue;
                category = ValueCategory.Interval;
            }
            else if (valueSpe.SchemaId.IsGeneralizationFrom("Expression".ToSchemaId(default(SchemaOrigin)), true, false))
            {
                // Expression keeps its text in the symbol property and not in value.
                category = ValueCategory.Expressions;
                if (valueSpe.TryGetDataProperty("symbol", out DataProperty _value))
                {
                    displayValue = _value.Value;
                    realValue = displayValue;
                }
            }
            else if (valueSpe.SchemaId.IsGeneralizationFrom("OpaqueExpression".ToSchemaId(default(SchemaOrigin)), true, false))
            {
                // OpaqueExpression keeps its text in body.
                category = ValueCategory.OpaqueExpressions;
                if (valueSpe.TryGetDataProperty("body", out DataProperty _value))
                {
                    displayValue = _value.Value;
                    realValue = displayValue;
                }
            }
            else if (valueSpe.SchemaId.IsGeneralizationFrom("TimeExpression".ToSchemaId(default(SchemaOrigin)), true, false))
            {
                // When expr is an id, all three outputs come from the referenced item, category
                // included. The result can then report that item's kind and not TimeExpression,
                // and it is Interval when the item is an Interval.
                category = ValueCategory.TimeExpression;
                if (valueSpe.TryGetDataProperty("expr", out DataProperty _value))
                {
                    if (_value.Value.IsGuid())
                    {
                        if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, _value.Value, out DataItem dropData))
                        {
                            dropData.TryGetValueOfValueSpecification(out displayValue, out realValue, out category);
                        }
                        else
                        {
                            // A reference that does not resolve gives empty texts, but the
                            // category stays TimeExpression, so the method still returns true.
                            displayValue = "";
                            realValue = displayValue;
                        }
                    }
                    else
                    {
                        displayValue = _value.Value;
                        realValue = displayValue;
                    }
                }
            }
            else if (valueSpe.SchemaId.IsGeneralizationFrom("Duration".ToSchemaId(default(SchemaOrigin)), true, false))
            {
                // Duration is handled exactly like TimeExpression: the same expr property, the
                // same recursion and the same empty fallback.
                category = ValueCategory.Duration;
                if (valueSpe.TryGetDataProperty("expr", out DataProperty _value))
                {
                    if (_value.Value.IsGuid())
                    {
                        if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, _value.Value, out DataItem dropData))
                        {
                            dropData.TryGetValueOfValueSpecification(out displayValue, out realValue, out category);
                        }
                        else
                        {
                            displayValue = "";
                            realValue = displayValue;
                        }
                    }
                    else
                    {
                        displayValue = _value.Value;
                        realValue = displayValue;
                    }
                }
            }
            else if (valueSpe.SchemaId.IsGeneralizationFrom("Constraint".ToSchemaId(default(SchemaOrigin)), true, false))
            {
                // A Constraint is reported as OpaqueExpressions. Its text is the body of the item
                // its specification property references, and all three lookups must succeed or the
                // texts stay empty.
                category = ValueCategory.OpaqueExpressions;
                if (valueSpe.TryGetDataProperty("specification", out DataProperty _value) && DataExtends.TryGetDataItem(currentService, _value.Value, out DataItem data) && data.TryGetDataProperty("body", out DataProperty _bodyOfConstraintValue))
                {
                    displayValue = _bodyOfConstraintValue.Value;
                    realValue = displayValue;
                }
            }
            else if (valueSpe.SchemaId.IsGeneralizationFrom("ElementValue".ToSchemaId(default(SchemaOrigin)), true, false))
            {
                // ElementValue shares the InstanceValue category, but its real value is the
                // display text, not the referenced item's id.
                category = ValueCategory.IntanceValue;
                if (valueSpe.TryGetDataProperty("element", out DataProperty _value) && DataExtends.TryGetDataItem(currentService, _value.Value, out DataItem data))
                {
                    displayValue = data.Value;
                    realValue = displayValue;
                }
            }
            // True for any matched schema, even when no text could be read.
            return category != ValueCategory.None;
        }

        /// <summary>
        /// 解析（至少二级）设置ValueSpecification
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="value"></param>
        [Obsolete("请使用Sydevik.Qualera.DataService中的CommonMethodClass.TrySetValueSpecificationValue代替", false)]
        public static void TrySetValueSpecificationValue(this DataItem dataItem, String value, bool isText = false)
        {
            // The string returned by GetDefaultValueType chooses which property receives the
            // value. Every string not listed falls through to "value".
            switch (GetDefaultValueType(dataItem))
            {
                case "InstanceValue":
                    // With isText the value is new display text written onto the referenced item,
                    // and the reference itself is left unchanged. Otherwise the value is stored as
                    // the reference.
                    if (isText)
                    {
                        if (dataItem.TryGetDataProperty("instance", out DataProperty _instance) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, _instance.Value, out DataItem data))
                        {
                            data.Value = value;
                        }
                    }
                    else
                    {
                        dataItem.TrySetDataPropertyValue("instance", value);
                    }
                    break;
                case "OpaqueExpression":
                    dataItem.TrySetDataPropertyValue("body", value);
                    break;
                case "TimeExpression":
                case "Duration":
                    dataItem.TrySetDataPropertyValue("expr", value);
                    break;
                case "DurationInterval":
                case "Interval":
                case "TimeInterval":
                    // The value is split at the first "..". "1..5" sets min "1" and max "5", and
                    // "1..5..7" sets min "1" and max "5..7". Text without ".." writes only min and
                    // leaves max as it was.
                    if (!String.IsNullOrEmpty(value) && value.Contains(".."))
                    {
                        int index = value.IndexOf("..");
                        dataItem.TrySetDataPropertyValue("min", value.Substring(0, index));
                        dataItem.TrySetDataPropertyValue("max", value.Substring(index + 2));
                    }
                    else
                    {
                        dataItem.TrySetDataPropertyValue("min", value);
                    }
                    break;
                case "Expression":
                    dataItem.TrySetDataPropertyValue("symbol", value);
                    break;
                // ElementValue follows the same isText rule as InstanceValue, but through the
                // element property.
                case "ElementValue":
                    if (isText)
                    {
                        if (dataItem.TryGetDataProperty("element", out DataProperty _element) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, _element.Value, out DataItem data))
                        {
                            data.Value = value;
                        }
                    }
                    else
                    {
                        dataItem.TrySetDataPropertyValue("element", value);
                    }
                    break;
                default:
                    // The literal kinds and any unrecognised type write the plain value property.
                    dataItem.TrySetDataPropertyValue("value", value);
                    break;
            }
        }

        /// <summary>
        /// Sets a property found among the schema's inherent properties by exact Name, or with
        /// nameEnd by a name that starts with it and ends with nameEnd. Returns false if the
        /// schema, the property definition or the item's property is absent.
        /// </summary>
        public static bool TrySetInherentDataPropertyValue(this DataItem dataItem, String proNameAs, String value, String nameEnd = "")
        {

            // The property definitions are looked up by the item's SchemaId, and the item's own
            // DataProperties are searched afterwards.
            if (SchemaExtends.TryGetInherentSchemaProperty(currentService, dataItem.SchemaId, out List<SchemaPropertyItem> _properties))
            {
                // Matches on Name exactly. When nameEnd is given, this result is replaced below.
                SchemaPropertyItem proSchema = _properties.Find(o => o.Name == proNameAs);

                // With nameEnd, the sub-field whose name starts with proNameAs and ends with
                // nameEnd is set instead.
                if (!String.IsNullOrEmpty(nameEnd))
                {
                    proSchema = _properties.Find(o => o.Name.EndsWith(nameEnd) && o.Name.StartsWith(proNameAs));//有子字段以“:可逆字段”结尾的情况
                }

                if (proSchema != null)
                {
                    // Only a property the item already holds is changed, since none is created.
                    // The value is assigned directly and does not pass through
                    // TrySetDataPropertyValueBy.
                    DataProperty foundProperty = dataItem.DataProperties.Find(o => o.SchemaId == proSchema.Id);
                    if (foundProperty != null)
                    {
                        foundProperty.Value = value;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// 尝试设置数据属性
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="proName"></param>
        /// <param name="value"></param>
        /// <returns>是否修改成功</returns>
        public static bool TrySetDataPropertyValue(this DataItem dataItem, String proName, String value)
        {
            // The name is resolved to a property only to learn its schema id. Unlike the
            // TryGetDataProperty wrapper below, a property whose current value is empty is still
            // found and can be written.
            if (DataExtends.TryGetDataProperty(currentService, dataItem, proName, out DataProperty _value, true))
            {
                return dataItem.TrySetDataPropertyValueBy(_value.SchemaId, value);
            }
            return false;
        }

        /// <summary>
        /// 尝试设置XMI数据属性
        /// 存储Xmi会出现根据传的值跨库查询，设置到本文件中
        /// </summary>
        /// <param name="dataItem">数据项目</param>
        /// <param name="proName">属性名</param>
        /// <param name="value">属性值</param>
        /// <returns>是否修改成功</returns>
        public static bool TrySetXmiDataPropertyValue(this DataItem dataItem, String proName, String value)
        {
            // Worked example: "Lib.mdzip#Pump;abc" becomes "<id of Pump>;abc". Parts without
            // ".mdzip#", and references that cannot be resolved, are kept verbatim, and the parts
            // are rejoined with ";".
            String valueStr = value;
            var values = value.ToListBySplit(";");
            if (values != null && values.Length > 0)
            {
                List<string> ids = new List<string>();
                foreach (var _value in values)
                {
                    string _valueStr = _value;
                    if (_value.Contains(".mdzip#"))
                    {
                        if (TryGetRefMdzipDataByName(dataItem, proName, _value, out DataItem refData))
                        {
                            _valueStr = refData.Id;
                        }
                    }
                    ids.Add(_valueStr);
                }
                valueStr = string.Join(";", ids);
            }
            // The property is first found by name. If that fails, TryGetFullDataProperty matches
            // NameAs over the item's actual schema properties, and any exception there is written
            // to the console and gives false.
            if (DataExtends.TryGetDataProperty(currentService, dataItem, proName, out DataProperty _property, true))
            {
                return dataItem.TrySetDataPropertyValueBy(_property.SchemaId, valueStr);
            }
            try
            {
                if (dataItem.TryGetFullDataProperty(proName, out DataProperty dataProperty, out SchemaPropertyItem schema))
                {
                    return dataItem.TrySetDataPropertyValueBy(dataProperty.SchemaId, valueStr);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }

            return false;
        }


        /// <summary>
        /// 尝试通过ref数据名字获取ref数据，因为ref是通过名字查询的
        /// </summary>
        /// <param name="Data"></param>
        /// <param name="propertyName"></param>
        /// <param name="refDataId"></param>
        /// <param name="FindData"></param>
        /// <returns></returns>
        private static bool TryGetRefMdzipDataByName(DataItem Data, string propertyName, string refDataId, out DataItem FindData)
        {
            FindData = null;
            // Worked example: "Lib.mdzip#Pump" gives Mdzipname "Lib" and name "Pump". With several
            // '#', the name is the text after the last one.
            var Mdzipname = refDataId.Split('#').First().Replace(".mdzip", "");
            var name = refDataId.Split('#').Last();
            if (DataExtends.TryGetRefDataItemByName(SingleApp.Instance().CurrentWork, Mdzipname, name, out var findDatas))
            {
                // A single match is taken directly. With several matches, the first one whose
                // schema generalizes from the property's DataSourceType is preferred.
                if (findDatas?.Count == 1)
                {
                    FindData = findDatas[0];
                }
                else
                {
                    // The property schemas are looked up by the item's Id. If this lookup fails
                    // with several matches, FindData stays null and the method returns false.
                    if (SchemaExtends.TryGetActualSchemaProperty(SingleApp.Instance().CurrentWork, Data.Id, out var propertySchemas))
                    {
                        var tempSchemaProperty = propertySchemas.Find(o => o.Name == propertyName);
                        if (tempSchemaProperty != null)
                        {
                            var dataSourceType = tempSchemaProperty.Control.DataSourceType;
                            foreach (var findDataEnum in findDatas)
                            {
                                if (findDataEnum.SchemaId.IsGeneralizationFrom(dataSourceType, false, false))
                                {
                                    FindData = findDataEnum;
                                    break;
                                }
                            }
                        }
                        // When no match has the DataSourceType schema, or the property name is not
                        // found, the first match is used.
                        FindData = FindData == null ? findDatas[0] : FindData;
                    }
                }
            }
            return FindData != null;
        }
        /// <summary>
        /// 尝试通过schema设置数据属性
        /// 这个可以将枚举和类的字符给初始化赋值，而不在筛选的集合之中
        /// </summary>
        /// <param name="dataItem">数据项目</param>
        /// <param name="schemaPropertyId">属性类</param>
        /// <param name="value">属性值</param>
        /// <returns>是否修改成功</returns>
        public static bool TrySetDataPropertyValueBy(this DataItem dataItem, string schemaPropertyId, String value)
        {
            // The name-based setters above and the non-text branches of
            // TrySetValueSpecificationValue all reach the store through this one call.
            return DataExtends.TrySetDataProperty(currentService, dataItem, schemaPropertyId, value);
        }

        /// <summary>
        /// 尝试获得槽基中的值所有的值
        /// </summary>
        /// <param name="slot"></param>
        /// <param name="values"></param>
        /// <returns>值数量是否大于0</returns>
        public static bool TryGetValuesOfSlot(this DataItem slot, out List<String> values)
        {
            // The list is always non-null. For each child owned by the slot, a non-empty value
            // property is taken, or else a non-empty instance. Children with neither are skipped,
            // and the order follows the children as returned.
            values = new List<String>();
            if (DataExtends.TryGetChildDataItemsByOwner(currentService, slot.Id, out List<DataItem> dataItems))
            {
                foreach (DataItem item in dataItems)
                {
                    if (item.TryGetDataProperty("value", out DataProperty valueForSlot))
                    {
                        values.Add(valueForSlot.Value);
                    }
                    else
                    {
                        if (item.TryGetDataProperty("instance", out DataProperty instance))
                        {
                            values.Add(instance.Value);
                        }
                    }
                }
            }
            return values.Count > 0;
        }

        #endregion
        #region DataItem
        /// <summary>
        /// 尝试获得数据属性
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="proNameAs"></param>
        /// <param name="dataProperty"></param>
        /// <returns></returns>
        public static bool TryGetDataProperty(this DataItem dataItem, String proNameAs, out DataProperty dataProperty)
        {
            // A property that exists but holds empty or null text counts as not found. Every
            // reader in this class that goes through this wrapper relies on that.
            if (DataExtends.TryGetDataProperty(currentService, dataItem, proNameAs, out dataProperty, false) && !String.IsNullOrEmpty(dataProperty.Value))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 尝试获取完整schema的数据属性
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="proNameAs"></param>
        /// <param name="dataProperty"></param>
        /// <param name="schema"></param>
        /// <returns></returns>
        public static bool TryGetFullDataProperty(this DataItem dataItem, String proNameAs, out DataProperty dataProperty, out SchemaPropertyItem schema)
        {
            dataProperty = null;
            schema = null;
            // An item without a property list returns false before any schema lookup.
            if (dataItem.DataProperties == null)
            {
                return false;
            }
            if (SchemaExtends.TryGetActualSchemaProperty(currentService, dataItem.Id, out List<SchemaPropertyItem> _properties))
            {
                // Matches NameAs, where TrySetInherentDataPropertyValue matches Name. The schema
                // properties here come from the item's Id and not its SchemaId.
                SchemaPropertyItem proSchema = _properties.Find(o => o.NameAs == proNameAs);
                if (proSchema != null)
                {
                    DataProperty foundProperty = dataItem.DataProperties.Find(o => o.SchemaId == proSchema.Id);
                    if (foundProperty != null)
                    {
                        dataProperty = foundProperty;
                        schema = proSchema;
                        return true;
                    }
                }
            }
            return false;

        }
        #endregion
    }
}
