/*
 * Builds "name[path]" display labels from an element's "::"-separated qualified name, and writes a
 * text value into a value-specification element according to its default value type.
 * TrySetValueSpecificationValue dispatches on that type, and for expression, duration and interval
 * types it updates the referenced child, or creates linked LiteralString, TimeExpression and
 * TimeEvent items through CreateDataService. Most changes end with ModifyTreeNode on the item that
 * was changed or created. The private owner lookup decides where a newly created TimeEvent is
 * placed. Item lookups go through the current work of the SingleApp instance.
 */
using System.Linq;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Extend;

namespace GARVELIO.MelveRel.DataService;

public static class CommonMethodClass
{
    /// <summary>
    /// Returns the tree node name followed by the qualified path without its last segment; for
    /// example "Model::Pkg::Block" gives "&lt;tree node name&gt;[Model::Pkg]". An empty qualified
    /// name falls back to dataID only when dataID is a basic data type, and otherwise is returned
    /// as it is.
    /// </summary>
    public static string GetNodeCaptionAndPath(string dataID)
    {
        var template = SingleApp.Instance().CurrentWork.QualifiedName(dataID);
        if (!string.IsNullOrEmpty(template))
        {
            var length = template.LastIndexOf("::");
            // A qualified name without "::" gives -1 here and is returned unchanged.
            if (length >= 0 && template.Length > 2)
            {
                template =
                    $"{ProductTreeServiceProxyer.Instance().GetTreeNodeName(dataID)}[{template.Substring(0, length)}]";
            }
        }
        else if (PropertyConst.TypeOfBasicDataType.Contains(dataID))
        {
            template = dataID;
        }

        return template;
    }

    /// <summary>
    /// Like GetNodeCaptionAndPath, but the name is the last segment of the qualified name, so
    /// "Model::Pkg::Block" gives "Block[Model::Pkg]". The label is only built when the data item
    /// exists; otherwise the raw qualified name is returned.
    /// </summary>
    public static string GetNameAndPath(string dataID)
    {
        var template = SingleApp.Instance().CurrentWork.QualifiedName(dataID);
        var isProfile = false;
        if (!string.IsNullOrEmpty(template) &&
            SingleApp.Instance().CurrentWork.TryGetDataItem(dataID, out var dataItem))
        {
            if (template.StartsWith("SysML Profile::"))
            {
                // Dropping the profile root keeps it out of the path: "SysML
                // Profile::Stereotypes::X" becomes "Stereotypes::X" and then
                // "<caption>[Stereotypes]". An element placed directly under the root becomes just
                // "X", which has no "::" and is returned without a caption.
                template = template.Remove(0, "SysML Profile::".Length);
                isProfile = true;
            }

            var length = template.LastIndexOf("::");
            if (length >= 0 && template.Length > 2)
            {
                if (isProfile)
                {
                    template =
                        $"{dataItem.GetCaptionOfNode()}[{template.Substring(0, length)}]";
                }
                else
                {
                    template = $"{template.Substring(length + 2)}[{template.Substring(0, length)}]";
                }
            }
        }

        return template;
    }


    /// <summary>
    /// 更新数据
    /// </summary>
    /// <param name="dataItem"></param>
    /// <param name="proNameAs"></param>
    /// <param name="value"></param>
    public static void TrySetValueSpecificationValue(DataItem dataItem, string proNameAs, string value,
        out DataItem valueSpe)
    {
        // valueSpe stays null unless the property exists and its value resolves to an item; only
        // then is that item updated through the type-dispatching overload.
        valueSpe = null;
        if (dataItem.TryGetDataProperty(proNameAs, out var dataProperty) &&
            SingleApp.Instance().CurrentWork.TryGetDataItem(dataProperty.Value, out valueSpe))
        {
            TrySetValueSpecificationValue(valueSpe, value);
        }
    }

    /// <summary>
    /// 更新ValueSpecification数据
    /// </summary>
    /// <param name="dataItem"></param>
    public static void TrySetValueSpecificationValue(DataItem dataItem, string value, bool isText = false)
    {
        // A null or unknown type falls to the default branch, which writes the "value" property.
        string? type = dataItem.GetDefaultValueType();
        switch (type)
        {
            case "InstanceValue":
                // With isText the value becomes the Value of the referenced instance and the
                // reference itself is kept; if the reference is missing or does not resolve,
                // nothing changes. Without isText the value is stored as the "instance" reference.
                if (isText)
                {
                    if (dataItem.TryGetDataProperty("instance", out var dataProperty) &&
                        SingleApp.Instance().CurrentWork.TryGetDataItem(dataProperty.Value, out var instance))
                    {
                        instance.Value = value;
                        ProductTreeServiceProxyer.Instance().ModifyTreeNode(instance);
                    }

                    break;
                }

                dataItem.TrySetDataPropertyValue("instance", value);
                ProductTreeServiceProxyer.Instance().ModifyTreeNode(dataItem);
                break;
            case "OpaqueExpression":
                dataItem.TrySetDataPropertyValue("body", value);
                ProductTreeServiceProxyer.Instance().ModifyTreeNode(dataItem);
                break;
            case "TimeExpression":
            case "Duration":
            {
                // These types keep their text in a LiteralString referenced by "expr". An existing
                // one is updated recursively; when the property is missing or does not resolve, a
                // new LiteralString owned by this item is created and linked, and only the new
                // item is sent to ModifyTreeNode.
                if (dataItem.TryGetDataProperty("expr", out var dataProperty))
                {
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(dataProperty.Value, out var literalString))
                    {
                        TrySetValueSpecificationValue(literalString, value);
                    }
                    else
                    {
                        var ls = CreateDataService.Instance().CreateData(CustomizationExtend.ToSchemaId(
                            "LiteralString"), dataItem.Id);
                        ls.TrySetDataPropertyValue("value", value);
                        dataItem.TrySetDataPropertyValue("expr", ls.Id);
                        ProductTreeServiceProxyer.Instance().ModifyTreeNode(ls);
                    }
                }
                else
                {
                    var ls = CreateDataService.Instance().CreateData(CustomizationExtend.ToSchemaId(
                        "LiteralString"), dataItem.Id);
                    ls.TrySetDataPropertyValue("value", value);
                    dataItem.TrySetDataPropertyValue("expr", ls.Id);
                    ProductTreeServiceProxyer.Instance().ModifyTreeNode(ls);
                }

                break;
            }
            case "DurationInterval":
            case "Interval":
            case "TimeInterval":
                // Splits at the first "..": "1..5" gives min "1" and max "5", and "1..5..7" gives
                // min "1" and max "5..7". A value without ".." (or a null or empty one) goes
                // wholly to min, and max is set to the empty string.
                if (!string.IsNullOrEmpty(value) && value.Contains(".."))
                {
                    var temp = value.IndexOf("..");
                    TimeEvent(dataItem, "min", value.Substring(0, temp));
                    TimeEvent(dataItem, "max", value.Substring(temp + 2));
                }
                else
                {
                    TimeEvent(dataItem, "min", value);
                    TimeEvent(dataItem, "max", "");
                }

                break;
            case "Expression":
                dataItem.TrySetDataPropertyValue("symbol", value);
                ProductTreeServiceProxyer.Instance().ModifyTreeNode(dataItem);
                break;
            case "ElementValue":
                
                // Same pattern as InstanceValue, using the "element" reference.
                if (isText)
                {
                    if (dataItem.TryGetDataProperty("element", out var dataProperty) &&
                        SingleApp.Instance().CurrentWork.TryGetDataItem(dataProperty.Value, out var elementItem))
                    {
                        elementItem.Value = value;
                        ProductTreeServiceProxyer.Instance().ModifyTreeNode(elementItem);
                    }
                }
                else
                {
                    dataItem.TrySetDataPropertyValue("element", value);
                    ProductTreeServiceProxyer.Instance().ModifyTreeNode(dataItem);
                }
               
                break;
            default:
                dataItem.TrySetDataPropertyValue("value", value);
                ProductTreeServiceProxyer.Instance().ModifyTreeNode(dataItem);
                break;
        }
    }

    /// <summary>
    /// Sets one bound of an interval. If the property already references an item, that item gets
    /// the value recursively. Otherwise a TimeEvent is created whose "when" is a new TimeExpression
    /// whose "expr" is a new LiteralString holding the value, and the interval property points at
    /// the TimeExpression.
    /// </summary>
    public static void TimeEvent(DataItem dataItem, string propertyName, string value)
    {
        if (dataItem.TryGetDataProperty(propertyName, out var dataProperty))
        {
            if (SingleApp.Instance().CurrentWork.TryGetDataItem(dataProperty.Value, out var expr))
            {
                TrySetValueSpecificationValue(expr, value);
            }
            else
            {
                var timeEvent =
                    CreateDataService.Instance().CreateData(CustomizationExtend.ToSchemaId("TimeEvent"),
                        GetOwnerId(dataItem.OwnerId));
                // Creation stops quietly if the TimeEvent or the TimeExpression cannot be created.
                if (timeEvent == null)
                {
                    return;
                }

                var timeExpr = CreateDataService.Instance().CreateData(CustomizationExtend.ToSchemaId("TimeExpression"),
                    timeEvent.Id);
                if (timeExpr == null)
                {
                    return;
                }

                // Links are set only after creation, because each link needs the id of the item
                // just created.
                timeEvent.TrySetDataPropertyValue("when", timeExpr.Id);
                dataItem.TrySetDataPropertyValue(propertyName, timeExpr.Id);
                var ls =
                    CreateDataService.Instance().CreateData(CustomizationExtend.ToSchemaId("LiteralString"),
                        timeExpr.Id);
                ls.TrySetDataPropertyValue("value", value);
                timeExpr.TrySetDataPropertyValue("expr", ls.Id);
                ProductTreeServiceProxyer.Instance().ModifyTreeNode(ls);
            }
        }
        else
        {
            // Same chain as above, used when the interval has no such property at all.
            var timeEvent =
                CreateDataService.Instance().CreateData(CustomizationExtend.ToSchemaId("TimeEvent"),
                    GetOwnerId(dataItem.OwnerId));
            if (timeEvent == null)
            {
                return;
            }

            var timeExpr = CreateDataService.Instance().CreateData(CustomizationExtend.ToSchemaId("TimeExpression"),
                timeEvent.Id);
            if (timeExpr == null)
            {
                return;
            }

            timeEvent.TrySetDataPropertyValue("when", timeExpr.Id);
            dataItem.TrySetDataPropertyValue(propertyName, timeExpr.Id);
            var ls =
                CreateDataService.Instance().CreateData(CustomizationExtend.ToSchemaId("LiteralString"), timeExpr.Id);
            ls.TrySetDataPropertyValue("value", value);
            timeExpr.TrySetDataPropertyValue("expr", ls.Id);
            ProductTreeServiceProxyer.Instance().ModifyTreeNode(ls);
        }
    }

    /// <summary>
    /// Searches upward from the given owner. The order of the checks means an Activity anywhere
    /// above wins over a nearer StateMachine or Interaction. Next comes the package owner, and if
    /// none of these is found, the given id is returned unchanged.
    /// </summary>
    private static string GetOwnerId(string ownerId)
    {
        var sitter = ownerId;
        if (SingleApp.Instance().CurrentWork.TryGetDataItem(ownerId, out var data))
        {
            if (trygetOwnerId(data, CustomizationExtend.ToSchemaId("Activity"), out var id))
            {
                return id;
            }

            if (trygetOwnerId(data, CustomizationExtend.ToSchemaId("StateMachine"), out var id1))
            {
                return id1;
            }

            if (trygetOwnerId(data, CustomizationExtend.ToSchemaId("Interaction"), out var id2))
            {
                return id2;
            }

            if (SingleApp.Instance().CurrentWork.TryGetPackageOwner(ownerId, out var package))
            {
                return package.Id;
            }
        }

        return sitter;
    }


    /// <summary>
    /// Climbs the OwnerId chain starting with data itself until an item's SchemaId passes
    /// IsGeneralizationFrom for schemaId. On success it returns true with that item's id. If an
    /// owner does not resolve first, it returns false and leaves id as data.Id.
    /// </summary>
    private static bool trygetOwnerId(DataItem data, string schemaId, out string id)
    {
        id = data.Id;
        var isInteraction = false;
        var isOver = false;
        var instance = data;
        while (!instance.SchemaId.IsGeneralizationFrom(schemaId))
        {
            if (SingleApp.Instance().CurrentWork.TryGetDataItem(instance.OwnerId, out var owner))
            {
                instance = owner;
                continue;
            }

            // Reaching an owner that cannot be resolved ends the climb without a match.
            isOver = true;
            break;
        }

        if (!isOver && instance.SchemaId.IsGeneralizationFrom(schemaId))
        {
            isInteraction = true;
            id = instance.Id;
        }

        return isInteraction;
    }
}
