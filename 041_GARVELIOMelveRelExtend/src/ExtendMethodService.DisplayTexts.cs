/*
 * Builds display text for model elements and checks generalization chains among the current work's
 * data items. IsInheritedFrom walks Generalization relations upward from an item.
 * GetDefaultValueType maps a schema to a value-kind name, and GetValueOfDefaultValue switches on
 * that name to choose which property holds the value, following referenced items recursively. The
 * constraint and tagged-value captions read show and mode flags from the diagram element's Mark
 * dictionary and gather related items through the data-access proxy. Each caption method returns a
 * pair: the ids it used, each followed by ';', and the caption text in braces. The visibility and
 * attribute helpers turn single properties into one-character signs and comma-terminated keyword
 * lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Language;
using GARVELIO.MelveRel.ConfigurationCache;

namespace GARVELIO.MelveRel.Extend
{
    public static partial class ExtendMethodService
    {
        /// <summary>
        /// dataItemA是否继承自dataItemB
        /// </summary>
        /// <param name="dataItemA"></param>
        /// <param name="dataItemB"></param>
        /// <returns></returns>
        public static bool IsInheritedFrom(this DataItem dataItemA, DataItem dataItemB)
        {
            // The lambda is declared as null first so that its body can call itself by name.
            Func<string, bool> GetIsInittiedFrom = null;
            // Shared across every recursive call, so each item id is expanded at most once. This
            // stops cycles in the generalization graph from recursing forever.
            HashSet<string> visitedIds = new HashSet<string>();
            GetIsInittiedFrom = (sourceId) =>
            {
                // An id that was already seen yields false. Any branch through it has already been
                // searched, or is being searched further up the stack.
                if (!visitedIds.Add(sourceId))
                {
                    return false;
                }
                // Relations are found by their source id, so each step climbs from the specific
                // item to its general targets.
                if (SingleApp.Instance().CurrentWork.TryGetDataItemBySource(sourceId, out List<DataItem> generalizationDatas))
                {
                    foreach (DataItem generalizationData in generalizationDatas)
                    {
                        // Only relations whose schema derives from Generalization count. Other
                        // relations that start at the same item are ignored.
                        if (generalizationData.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Generalization")))
                        {
                            // Example: A generalizes to B and B generalizes to C, and dataItemB is
                            // C. A's target B does not match, so the search recurses on B, whose
                            // target C matches, and the result is true.
                            if (generalizationData.TargetId == dataItemB.Id)
                            {
                                return true;
                            }
                            else
                            {
                                // Depth-first search: the first branch that reaches dataItemB ends
                                // the whole search with true.
                                if (GetIsInittiedFrom(generalizationData.TargetId))
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
                return false;
            };
            // The search starts at dataItemA itself. An item is not reported as inheriting from
            // itself unless a Generalization chain leads back to it.
            return GetIsInittiedFrom(dataItemA.Id);
        }

        /// <summary>
        /// 获取默认值类型
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string GetDefaultValueType(this DataItem data)
        {
            // The checks run in order, and the first schema that data's schema generalizes from
            // wins. A schema deriving from several of these names gets the earliest one. For
            // example, one deriving from both Expression and StringExpression returns
            // "Expression".
            if (data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("InstanceValue")))
            {
                return "InstanceValue";
            }
            else if (data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("OpaqueExpression")))
            {
                return "OpaqueExpression";
            }
            else if (data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("TimeExpression")))
            {
                return "TimeExpression";
            }
            else if (data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Duration")))
            {
                return "Duration";
            }
            else if (data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("TimeInterval")))
            {
                return "TimeInterval";
            }
            else if (data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Expression")))
            {
                return "Expression";
            }
            else if (data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("LiteralBoolean")))
            {
                return "LiteralBoolean";
            }
            else if (data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("LiteralInteger")))
            {
                return "LiteralInteger";
            }
            else if (data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("LiteralNull")))
            {
                return "LiteralNull";
            }
            else if (data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("LiteralReal")))
            {
                return "LiteralReal";
            }
            else if (data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("LiteralString")))
            {
                return "LiteralString";
            }
            else if (data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("LiteralUnlimitedNatural")))
            {
                return "LiteralUnlimitedNatural";
            }
            else if (data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("StringExpression")))
            {
                return "StringExpression";
            }
            else if (data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Interval")))
            {
                return "Interval";
            }
            else if (data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ElementValue")))
            {
                return "ElementValue";
            }
            else
            {
                // An empty result means the schema matched none of the listed kinds.
                // GetValueOfDefaultValue sends that to its default branch, which reads "value".
                return string.Empty;
            }
        }

        /// <summary>
        /// 获取事件类型
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string GetEventType(this DataItem data)
        {
            // The first matching event kind in this order is returned, and an empty string means
            // none matched.
            if (data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("SignalEvent")))
            {
                return "SignalEvent";
            }
            else if (data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("TimeEvent")))
            {
                return "TimeEvent";
            }
            else if (data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("CallEvent")))
            {
                return "CallEvent";
            }
            else if (data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("AnyReceiveEvent")))
            {
                return "AnyReceiveEvent";
            }
            else if (data.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ChangeEvent")))
            {
                return "ChangeEvent";
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// 获取值
        /// </summary>
        public static string GetValueOfDefaultValue(this DataItem data)
        {
            // Stays empty when the property-access service cannot be obtained.
            string defaultValue = string.Empty;
            IDataPropertyAccess dataPropertyAccess;
            if (DataAccessService.GetProxy().GetService(out dataPropertyAccess))
            {
                // The kind name decides which property holds the displayed value.
                string type = data.GetDefaultValueType();
                switch (type)
                {
                    case "InstanceValue":
                        // The "instance" property holds an id of another item. The shown text is
                        // that item's Value, and it stays empty if the id does not resolve.
                        string instance = dataPropertyAccess.GetDataPropertyBy(data, "instance")?.Value;
                        if (currentService.TryGetDataItem(instance, out DataItem instanceDataItem))
                        {
                            defaultValue = instanceDataItem.Value;
                        }
                        break;
                    case "OpaqueExpression":
                        defaultValue = dataPropertyAccess.GetDataPropertyBy(data, "body")?.Value;
                        break;
                    case "TimeExpression":
                    case "Duration":
                        defaultValue = dataPropertyAccess.GetDataPropertyBy(data, "expr")?.Value;
                        // When "expr" holds an id, the referenced item is rendered recursively by
                        // this same method, so nested expressions flatten to text. An id that does
                        // not resolve gives an empty string.
                        if (defaultValue.IsGuid())
                        {
                            if (SingleApp.Instance().CurrentWork.TryGetDataItem(defaultValue, out DataItem expr))
                            {
                                defaultValue = expr.GetValueOfDefaultValue();
                            }
                            else
                            {
                                defaultValue = string.Empty;
                            }
                        }
                        break;
                    case "DurationInterval":
                    case "Interval":
                    case "TimeInterval":
                        // Min and max are each either literal text or an id of another value item,
                        // which is rendered recursively.
                        string min = dataPropertyAccess.GetDataPropertyBy(data, "min")?.Value;
                        string minString = min;
                        if (min.IsGuid())
                        {
                            if (SingleApp.Instance().CurrentWork.TryGetDataItem(min, out DataItem minData))
                            {
                                minString = minData.GetValueOfDefaultValue();
                            }
                            else
                            {
                                minString = string.Empty;
                            }
                        }
                        string max = dataPropertyAccess.GetDataPropertyBy(data, "max")?.Value;
                        string maxString = max;
                        if (max.IsGuid())
                        {
                            if (SingleApp.Instance().CurrentWork.TryGetDataItem(max, out DataItem maxData))
                            {
                                maxString = maxData.GetValueOfDefaultValue();
                            }
                            else
                            {
                                maxString = string.Empty;
                            }
                        }
                        // Only a non-empty max adds the ".." separator. Example: min "1" and max
                        // "5" give "1..5". Min "1" with an empty max gives "1". An empty min with
                        // max "5" gives "..5".
                        if (!string.IsNullOrEmpty(maxString))
                        {
                            maxString = ".." + maxString;
                        }
                        defaultValue = minString + maxString;
                        break;
                    case "Expression":
                        defaultValue = dataPropertyAccess.GetDataPropertyBy(data, "symbol")?.Value;
                        break;
                    case "LiteralBoolean":
                    case "LiteralInteger":
                    case "LiteralReal":
                    case "LiteralString":
                    case "LiteralUnlimitedNatural":
                    case "StringExpression":
                    // Literal kinds, StringExpression and any unmatched kind, including the empty
                    // string, all read the "value" property.
                    default:
                        defaultValue = dataPropertyAccess.GetDataPropertyBy(data, "value")?.Value;
                        break;
                    case "LiteralNull":
                        // LiteralNull has no stored value and always shows the text "null".
                        defaultValue = "null";
                        break;
                    case "ElementValue":
                        // Reads the "instance" property as in the InstanceValue case and shows the
                        // referenced item's Value.
                        string element = dataPropertyAccess.GetDataPropertyBy(data, "instance")?.Value;
                        if (currentService.TryGetDataItem(element, out DataItem elementDataItem))
                        {
                            defaultValue = elementDataItem.Value;
                        }
                        break;
                }
            }
            return defaultValue;
        }

        /// <summary>
        /// 获取约束显示
        /// </summary>
        /// <param name="isMain">true为主显示,false为辅显示</param>
        public static Tuple<string, string> GetDisplayCaptionOfAssociatedConstraint(this DataItem dataItem, ElementItem element, bool isMain, params DataItem[] constraints)
        {
            if (element == null)
            {
                // Without a diagram element there are no Mark flags to read, so both parts of the
                // result are empty.
                return new Tuple<string, string>("", "");
            }
            string ids = string.Empty;
            string value = string.Empty;
            // Without a Mark flag, constraints show by default on the main display and stay hidden
            // on the secondary one.
            bool isShowConstraint = isMain ? true : false;
            //表达式
            string textMode = "表达式";
            //最后是结尾以逗号结尾
            string endWith = isMain ? ",\r\n" : ",";
            //当前数据 对应的镜像 的isShow 标记名
            string propertyKey = "ShowConstraint";
            string textModeKey = "ConstraintTextMode";
            // Ports, properties, operations and receptions each have their own show flag and
            // text-mode key in Mark. Any other schema uses the generic keys.
            if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Port")))
            {
                propertyKey = "ShowPortsConstraints";
                textModeKey = "PortsConstraintTextMode";
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Property")))
            {
                propertyKey = "ShowAttributesConstraints";
                textModeKey = "AttributesConstraintTextMode";
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Operation")))
            {
                propertyKey = "ShowOperationsConstraints";
                textModeKey = "OperationsConstraintTextMode";
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Reception")))
            {
                propertyKey = "ShowReceptionsConstraints";
                textModeKey = "ReceptionsConstraintTextMode";
            }

            if (element.Mark.TryGetValue(propertyKey, out string allShowConstraint))
            {
                // bool.TryParse sets its out value to false when it fails, so a Mark value that is
                // present but not "true" or "false" hides the constraints.
                bool.TryParse(allShowConstraint, out isShowConstraint);
            }
            if (element.Mark.TryGetValue(textModeKey, out string typeMount))
            {
                textMode = typeMount;
            }

            if (isShowConstraint)
            {
                List<DataItem> dataItemConstraints = null;
                // Constraints passed by the caller take priority. Otherwise they are looked up by
                // this item's id through the data-item access service.
                if (constraints.Length != 0)
                {
                    dataItemConstraints = constraints.ToList();
                }
                else
                {
                    IDataItemAccess dataItemAccess;
                    if (DataAccessService.GetProxy().GetService(out dataItemAccess))
                    {
                        dataItemConstraints = dataItemAccess.GetContraintsBy(dataItem.Id);
                    }
                }

                foreach (var Association in dataItemConstraints)
                {
                    // Each constraint's id is recorded whatever the text mode, so an unrecognized
                    // mode yields ids with empty text.
                    ids += Association.Id + ";";
                    if (textMode == "名称")
                    {
                        value = value + Association.Value + endWith;
                    }
                    else if (textMode == "表达式")
                    {
                        // A constraint whose specification cannot be rendered still adds the
                        // separator, so its position shows up as an empty entry.
                        if (Association.TryGetDisplayValueOfValueSpecification("specification", out string instanceValue, out ValueCategory valueCategory))
                        {
                            value = value + instanceValue + endWith;
                        }
                        else
                        {
                            value += endWith;
                        }
                    }
                    else if (textMode == "名称和表达式")
                    {
                        if (!string.IsNullOrEmpty(Association.Value))
                        {
                            // In name-and-expression mode, a named constraint shows as
                            // "name=expression". An unnamed one shows only the expression.
                            value = value + Association.Value + "=";
                        }

                        if (Association.TryGetDisplayValueOfValueSpecification("specification", out string instanceValue, out ValueCategory valueCategory))
                        {
                            
                            value = value + instanceValue + endWith;
                        }
                        else
                        {
                            value += endWith;
                        }
                    }
                }

                // The trailing separator is cut by its length: 3 characters for ",\r\n" and 1 for
                // ",". Example: main mode with "x>0" and "y<3" builds "x>0,\r\ny<3,\r\n", which
                // becomes "{x>0,\r\ny<3}".
                if (value.Length > 0)
                {
                    if (isMain)
                    {
                        value = "{" + value.Substring(0, value.Length - 3) + "}";
                    }
                    else
                    {
                        value = "{" + value.Substring(0, value.Length - 1) + "}";
                    }
                }
            }
            return new Tuple<string, string>(ids, value);
        }

        /// <summary>
        /// 获取标记值显示
        /// </summary>
        public static Tuple<string, string> GetDisplayCaptionOfTaggedValue(this DataItem dataItem, ElementItem element, params DataProperty[] properties)
        {
            if (element == null)
            {
                // With no diagram element the caption is empty, as in the constraint caption.
                return new Tuple<string, string>("", "");
            }
            string ids = string.Empty;
            string value = string.Empty;

            // Each tagged value ends with ",\r\n". The final one is cut off by the 3-character
            // Substring below.
            string endsWith = ",\r\n";
            List<DataProperty> taggedValues = null;

            IDataPropertyAccess dataPropertyAccess;
            if (DataAccessService.GetProxy().GetService(out dataPropertyAccess))
            {
                // Only tag properties that the access service reports as valid are shown.
                taggedValues = dataPropertyAccess.GetValidDataPropertyOfTags(dataItem);
            }

            string compositeValue = string.Empty;
            foreach (DataProperty item in taggedValues)
            {
                if (item.Value != null)
                {
                    // An empty properties array means every tagged value is shown. Otherwise only
                    // the tagged values contained in it are shown.
                    if (properties.Length == 0 || properties.Contains(item))
                    {
                        // Reset for each tagged value, because compositeValue is built up by
                        // appending.
                        compositeValue = string.Empty;
                        // The ids part lists the tag definitions' schema ids, not the property
                        // ids.
                        ids = ids + item.SchemaId + ";";
                        string content = string.Empty;
                        // The label is the schema property's NameAs when the stereotype-Chinese
                        // setting is on and its Name otherwise. If no schema property matches, the
                        // label is the Value of a data item with that schema id.
                        if (currentService.TryGetSchemaPropertyBy(item.SchemaId, out SchemaPropertyItem schemaPropertyItem))
                        {
                            content = schemaPropertyItem?.NameAs;
                            if (!LocalConfiger.Instance().IsStereotypeChinese)
                            {
                                content = schemaPropertyItem?.Name;
                            }
                        }
                        else if (currentService.TryGetDataItem(item.SchemaId, out DataItem dataItem1))
                        {
                            content = dataItem1.Value;
                        }

                        // A value holding ids is shown as the referenced diagrams' captions or
                        // items' text, joined with "、". Ids that resolve to nothing are dropped.
                        if (item.Value.IsGuids(out List<string> ids1))
                        {
                            foreach (string str in ids1)
                            {
                                if (currentService.TryGetCustomDiagram(str, out MetaDiagram metaDiagram))
                                {
                                    compositeValue += metaDiagram.Caption + "、";
                                }
                                else if (currentService.TryGetDataItem(str, out DataItem dataItemShow))
                                {
                                    if (dataItemShow.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ConnectorEnd")))
                                    {
                                        // Connector ends have no useful Value of their own, so
                                        // their node caption is used instead.
                                        compositeValue += dataItemShow.GetCaptionOfNode() + "、";
                                    }
                                    else
                                    {
                                        compositeValue += dataItemShow.Value + "、";
                                    }
                                }
                            }
                        }
                        else
                        {
                            compositeValue = item.Value;
                        }

                        // Enumeration-typed tags are quoted and other typed tags are not. Tags
                        // without a schema property are quoted. Example: label "priority" with
                        // enumeration value "high" gives priority="high" followed by the
                        // separator.
                        if (schemaPropertyItem != null)
                        {
                            if (currentService.GetMetaDataType(schemaPropertyItem.Control.DataSourceType) == MetaDataType.Enumeration)
                            {
                                value += $"{content}=\"{compositeValue.TrimEnd('、')}\"{endsWith}";
                            }
                            else
                            {
                                value = value + content + "=" + compositeValue.TrimEnd('、') + endsWith;
                            }
                        }
                        else
                        {
                            value += $"{content}=\"{compositeValue.TrimEnd('、')}\"{endsWith}";
                        }
                    }
                }
            }

            if (value.Length > 0)
            {
                // Cuts the last ",\r\n" and wraps the result in braces.
                value = "{" + value.Substring(0, value.Length - 3) + "}";
            }
            return new Tuple<string, string>(ids, value);
        }

        /// <summary>
        /// 获取可见性符号
        /// </summary>
        public static string GetVisibilitySign(this DataItem dataItem)
        {
            string sign = string.Empty;
            // With no visibility property the sign is empty. Any value other than public,
            // protected or private, such as package, maps to "~".
            if (dataItem.TryGetDataProperty("visibility", out DataProperty visibilityProperty))
            {
                if (visibilityProperty.Value == "public")
                {
                    sign = "+";
                }
                else if (visibilityProperty.Value == "protected")
                {
                    sign = "#";
                }
                else if (visibilityProperty.Value == "private")
                {
                    sign = "-";
                }
                else
                {
                    sign = "~";
                }
            }
            return sign;
        }

        /// <summary>
        /// 获取一些属性的值
        /// </summary>
        private static string GetAttributesOfText(this DataItem dataItem, params string[] propertyIds)
        {
            StringBuilder content = new StringBuilder();
            // Each flag is added only when its property exists, parses as a bool and is true. The
            // values go through ToLanguageString, so they come out in the display language. The
            // texts are read-only, union, ordered and identifying.
            if (dataItem.TryGetDataProperty("isReadOnly", out DataProperty isReadOnlyProperty) && bool.TryParse(isReadOnlyProperty.Value, out bool isReadOnly) && isReadOnly)
            {
                content.Append("只读".ToLanguageString());
                content.Append(",");
            }

            if (dataItem.TryGetDataProperty("isDerivedUnion", out DataProperty isDerivedUnionProperty) && bool.TryParse(isDerivedUnionProperty.Value, out bool isDerivedUnion) && isDerivedUnion)
            {
                content.Append("联合".ToLanguageString());
                content.Append(",");
            }

            if (dataItem.TryGetDataProperty("isOrdered", out DataProperty isOrderedProperty) && bool.TryParse(isOrderedProperty.Value, out bool isOrdered) && isOrdered)
            {
                content.Append("排序".ToLanguageString());
                content.Append(",");
            }

            // Uniqueness is reversed: only an explicit false adds the "不唯一" (not unique) keyword.
            if (dataItem.TryGetDataProperty("isUnique", out DataProperty isUniqueProperty) && bool.TryParse(isUniqueProperty.Value, out bool isUnique) && !isUnique)
            {
                content.Append("不唯一".ToLanguageString());
                content.Append(",");
            }

            if (dataItem.TryGetDataProperty("isID", out DataProperty isIDProperty) && bool.TryParse(isIDProperty.Value, out bool isID) && isID)
            {
                content.Append("识别".ToLanguageString());
                content.Append(",");
            }
            if (dataItem.TryGetDataProperty("redefinedProperty", out DataProperty radefinedPropertyProperty))
            {
                // Redefined and subsetted properties hold ';'-separated ids. Each id that resolves
                // adds the keyword followed by the item's Value, and ids that don't resolve are
                // skipped.
                var ids = radefinedPropertyProperty.Value.ToListBySplit(';');
                foreach (string id in ids)
                {
                    if (currentService.TryGetDataItem(id, out DataItem item))
                    {
                        content.Append($"{"重定义".ToLanguageString()} {item.Value},");
                    }
                }
            }

            if (dataItem.TryGetDataProperty("subsettedProperty", out DataProperty subsettedPropertyProperty))
            {
                var ids = subsettedPropertyProperty.Value.ToListBySplit(';');
                foreach (string id in ids)
                {
                    if (currentService.TryGetDataItem(id, out DataItem item))
                    {
                        content.Append($"{"子集".ToLanguageString()} {item.Value},");
                    }
                }
            }
            // Keeps only properties whose State is Opened and leaves out default properties.
            List<DataProperty> validProperty = dataItem.DataProperties.FindAll(o => o.State == (int)DataItemState.Opened);//去除默认属性
            foreach (DataProperty property in validProperty)
            {
                if (!string.IsNullOrEmpty(property.Value))
                {
                    // Ids in propertyIds are left out, and so are any properties already shown
                    // elsewhere by the caller. A null array leaves nothing out.
                    if ((propertyIds == null || !propertyIds.Contains(property.Id)))
                    {
                        if (SingleApp.Instance().CurrentWork.TryGetSchemaPropertyBy(property.SchemaId, out SchemaPropertyItem schemaProperty))
                        {
                            // A value equal to the schema's default is not shown, so only changed
                            // settings appear.
                            if (property.Value != schemaProperty.DefaultValue)
                            {
                                // The direction of a FlowProperty is left out of this list.
                                if (!(schemaProperty.Name == "direction" && dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("FlowProperty"))))
                                {
                                    bool hasValue = false;
                                    string compositeValue = string.Empty;
                                    if (property.Value.IsGuids(out List<string> ids1))
                                    {
                                        foreach (string id in ids1)
                                        {
                                            // An id counts only if it resolves to an item that has
                                            // a "name" property, and then the item's Value is
                                            // shown. If no id qualifies, hasValue stays false and
                                            // the property is skipped.
                                            if (SingleApp.Instance().CurrentWork.TryGetDataItem(id, out var item)
                                                && currentService.TryGetDataProperty(item, "name", out var prop, false))
                                            {
                                                compositeValue += item.Value + ",";
                                                hasValue = true;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        compositeValue += property.Value + ",";
                                        hasValue = true;
                                    }

                                    if (hasValue)
                                    {
                                        // Each entry takes the form "Name = v1,v2,". Entries run
                                        // together with no other separator, and the method returns
                                        // the text as built.
                                        content.Append($"{schemaProperty.Name.ToLanguageString()} = {compositeValue}");
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return content.ToString();
        }
    }
}
