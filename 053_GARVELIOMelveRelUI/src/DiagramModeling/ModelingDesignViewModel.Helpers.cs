/*
 * Helper methods for the modeling diagram view model, which tie diagram elements to the data items
 * behind them. TrySetValue writes a text value into a property by creating a value object under a
 * data item. GetDataItem reads such a value back, following a Constraint to its specification.
 * IsAllowConnectByContainment decides whether a containment link may be drawn, walking owner
 * chains and calling IsSameName for a name clash check. The other helpers set an element's
 * compartment visibility and default display marks, refresh behavior labels, and check text edits
 * and input strings.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using System.Text.RegularExpressions;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Command;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.Language;
using GARVELIO.MelveRel.UI.Models;

namespace GARVELIO.MelveRel.UI.DiagramModeling
{
    public partial class ModelingDesignViewModel : BaseChildViewModel, IDiagramOperate
    {
        /// <summary>
        /// When an associated item exists, the value goes into it. Otherwise a new value object is
        /// created under dataItem, but only for a non-empty value. An empty value never creates
        /// anything in either branch.
        /// </summary>
        private void TrySetValue(DataItem dataItem, string propertyName, string value)
        {
            var rel = GetAssociationData(dataItem, propertyName);
            if (rel != null)
            {
                // For a Constraint, a new OpaqueExpression owned by the constraint is linked
                // through "specification" and holds the text in "body". GetDataItem later follows
                // this same "specification" link. An empty value leaves the constraint unchanged.
                if (rel.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Constraint"), false))
                {
                    if (!string.IsNullOrEmpty(value))
                    {
                        var nonData = DataCreationService.GetService<INonRelationalDataCreation>(CustomizationExtend.ToSchemaId("OpaqueExpression")).CreateNew(rel.Id, "", LogicalMark.Original);
                        rel?.TrySetDataPropertyValue("specification", nonData?.Id);
                        nonData.TrySetDataPropertyValue("body", value?.ToString());
                        // Refreshes the product tree node for the newly created expression.
                        ProductTreeServiceProxyer.Instance().ModifyTreeNode(nonData);
                    }
                }
                else
                {
                    CommonMethodClass.TrySetValueSpecificationValue(rel, value);
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(value?.ToString()))
                {
                    List<SchemaPropertyItem>? schemaPropertyItems = null;
                    SchemaPropertyItem? schemaPropertyItem = null;
                    // Actual schema properties are tried first; inherent ones are only a fallback
                    // when the first lookup yields null.
                    SchemaExtends.TryGetActualSchemaProperty(SingleApp.Instance().CurrentWork, dataItem.Id, out schemaPropertyItems);
                    if (schemaPropertyItems == null)
                    {
                        SchemaExtends.TryGetInherentSchemaProperty(SingleApp.Instance().CurrentWork, dataItem.Id, out schemaPropertyItems);
                    }

                    // If both lookups return null, schemaPropertyItem stays null and nothing is
                    // created.
                    if (schemaPropertyItems != null)
                    {
                        // If the list is known but has no property named propertyName, the method
                        // stops here instead of reaching the null check below.
                        schemaPropertyItem = schemaPropertyItems.Find(o => o.Name == propertyName);
                        if (schemaPropertyItem == null)
                            return;
                    }

                    // The property's control DataSourceType names the customization used to create
                    // the value object. If no such customization exists, nothing is written.
                    if (schemaPropertyItem == null || CustomizationExtend.TryGetCustomizationItemBy(SingleApp.Instance().CurrentWork, schemaPropertyItem.Control.DataSourceType, out var custom) == false)
                        return;

                    var nonData = DataCreationService.GetService<INonRelationalDataCreation>(custom.Id).CreateNew(dataItem.Id, "", LogicalMark.Original);
                    if (nonData != null)
                    {
                        // The new object's "constrainedElement" is cleared before dataItem's
                        // property is pointed at its Id, and its "specification" value is then
                        // set.
                        nonData.TrySetDataPropertyValue("constrainedElement", "");
                        dataItem.TrySetDataPropertyValue(propertyName, nonData.Id);
                        CommonMethodClass.TrySetValueSpecificationValue(nonData, "specification", value, out _);
                    }
                    return;
                }
            }
        }
        /// <summary>
        /// Applies the compartment definitions registered for the element's schema. Each
        /// definition's Type is cast to MapRefreshSecondType, and its Expand flag is used as the
        /// visibility. Elements without a data item are left untouched.
        /// </summary>
        private void SetCompartments(IElement ele)
        {
            if (ele.TryGetDataItem(out var dataItem))
            {
                var types = CompartmentTypeDefinition.Instance().GetIteratorBy(dataItem.SchemaId);
                foreach (var item in types)
                {
                    ele.SetCompartmentVisibility((MapRefreshSecondType)item.Type, item.Expand);
                }
            }
        }
        private bool IsAllowConnectByContainment(IElement sorEle, IElement tarEle)
        {
            // Walks source's owner chain upward until an owner Id equals target.Id. It returns
            // false as soon as an owner cannot be resolved, which also ends the walk at a root
            // item.
            var isContainedBy = new Func<DataItem, DataItem, bool>((DataItem source, DataItem target) =>
            {
                if (source.OwnerId == target.Id)
                    return true;

                var temp = source;
                while (temp.OwnerId != target.Id)
                {
                    DataItem? dataItem;
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, temp.OwnerId, out dataItem))
                    {
                        temp = dataItem;
                    }
                    else
                    {
                        return false;
                    }
                }
                return true;
            });

            var sElement = sorEle;
            var tElement = tarEle;
            // Each guard rejects a case before any data lookup happens: no source type, no target,
            // linking an element to itself, a line as target, or a target without a type.
            if (sElement.TypeID == "")
            {
                //没有实体框时，不可连线
                return false;
            }
            if (tElement == null)
            {
                return false;
            }
            if (sElement.ID == tElement.ID)
            {
                return false;
            }
            if (tElement as ILine != null)
            {
                return false;
            }
            if (tElement.TypeID == "")
            {
                return false;
            }
            // isOpposite swaps the roles, so every rule below is checked with source and target
            // exchanged.
            if (isOpposite)
            {
                var temp = sElement;
                sElement = tElement;
                tElement = temp;
            }

            if (sElement.TryGetDataItem(out var sData) && tElement.TryGetDataItem(out var tData))
            {
                // This rejects a target nested at any depth under the source, or a source owned
                // directly by the target. For example, if tData's owner's owner is sData, the walk
                // reaches sData and the link is refused.
                if (isContainedBy(tData, sData) || (sData.OwnerId == tData.Id))
                    return false;

                // Two requirement-derived items skip the customization rule and are only checked
                // for a name clash.
                if (sData.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("AbstractRequirement"), false) && tData.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("AbstractRequirement"), false))
                {
                    return !IsSameName(sData, tData);
                }
                else if (DataAccessService.GetProxy().GetService<ICustomizationAccess>(out var customAccess))
                {
                    // The customization access decides whether this pair of schemas may be linked.
                    // An allowed pair is still refused when the names clash. If the service is
                    // unavailable, the method falls through to false.
                    var bol = customAccess.IsAllowToBeCreated(sData.SchemaId, tData.SchemaId);
                    if (bol)
                    {
                        return !IsSameName(sData, tData);
                    }
                    return bol;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns false only when BusinessID maps to a schema property whose control data source
        /// is not "String". An empty BusinessID or a failed lookup allows editing.
        /// </summary>
        private bool IsAllowEditForText(IElement txtElement)
        {
            if (!string.IsNullOrEmpty(txtElement.BusinessID))
            {
                if (SchemaExtends.TryGetSchemaPropertyBy(SingleApp.Instance().CurrentWork, txtElement.BusinessID, out SchemaPropertyItem? schemaPropertyItem))
                {
                    if (schemaPropertyItem.Control.DataSourceType != "String")
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Returns true when the target already has a child whose schema derives from the source's
        /// schema and whose Value equals the source's Value. It returns false if the access service
        /// or the children are missing.
        /// </summary>
        private bool IsSameName(DataItem sourceData, DataItem targetData)
        {
            var result = false;
            if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out var dataItemAccess))
            {
                var items = dataItemAccess.GetChildDataItemsByGeneralSchemaId(targetData.Id, sourceData.SchemaId, true, false);
                if (items?.Count > 0)
                {
                    result = items.Exists(o => o.Value == sourceData.Value);
                }
            }
            return result;
        }

        /// <summary>
        /// The schema comes from the element being created if CurrentCreatingInfo is valid,
        /// otherwise from the element's data item. Without either, no marks are set.
        /// </summary>
        private void SetElementDefaultMark(global::MelveRel.AppFrame.Interface.ElementItem elementItem)
        {
            string schemaId = string.Empty;
            if (CurrentCreatingInfo.IsValid())
            {
                schemaId = CurrentCreatingInfo.Customization.Id;
            }
            else if (elementItem.TryGetDataItem(out var dataItem))
            {
                schemaId = dataItem.SchemaId;
            }

            if (!string.IsNullOrEmpty(schemaId))
            {
                // The branches are exclusive and checked in order. A Block-derived schema gets
                // only the three stereotype flags, even if it is also user-defined.
                if (schemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Block"), false))
                {
                    elementItem.Mark["ShowPortsStereotypes"] = "false";
                    elementItem.Mark["ShowReceptionsStereotypes"] = "false";
                    elementItem.Mark["ShowOperationsStereotypes"] = "false";
                }
                else if (schemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Customization"), false))
                {
                    elementItem.Mark["ShowAttributesVisibility"] = "true";
                }
                else if (SchemaExtends.GetDomainCategoryBy(SingleApp.Instance().CurrentWork, schemaId) == global::MelveRel.AppFrame.Interface.SchemaOrigin.User)
                {
                    elementItem.Mark["ShowAttributesVisibility"] = "true";
                    elementItem.Mark["ShowPortsVisibility"] = "true";
                    elementItem.Mark["ShowOperationsVisibility"] = "true";
                    elementItem.Mark["ShowReceptionsVisibility"] = "true";
                }
            }
        }
        /// <summary>
        /// Returns the item referenced by the property's Guid value, or null if the value is not a
        /// Guid or cannot be resolved. For a Constraint C whose "specification" points to
        /// expression E, it returns E. If E cannot be resolved, it returns C itself.
        /// </summary>
        private DataItem? GetDataItem(DataItem dataItem, string propertyName)
        {
            DataItem? result = null;
            if (dataItem.TryGetDataProperty(propertyName, out DataProperty? property) && property.Value.IsGuid())
            {
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, property.Value, out var temp))
                {
                    result = temp;
                    if (temp.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Constraint"), false) &&
                        DataAccessService.GetProxy().GetService<IDataPropertyAccess>(out var dataPropertyAccess))
                    {
                        var expression = dataPropertyAccess.GetDataPropertyBy(temp, "specification");
                        if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, expression?.Value, out var value))
                        {
                            result = value;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Refreshes the element's behavior entry with a label built from the localized prefix, a
        /// slash and the item's Value, for example "&lt;prefix text&gt;/Run" when Value is "Run".
        /// An unresolved dataId sends an empty PropertyItem with OperType.Clear instead.
        /// </summary>
        private void ChangeBehaviorData(IElement element, string dataId, MapRefreshFirstType behavior, string prefix)
        {
            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataId, out var dataItem))
            {
                element.RefreshMapElement(behavior, MapRefreshSecondType.None, new PropertyItem(dataItem.Id, dataItem.Value, LanguageDic.ToLanguageString(prefix) + "/" + dataItem.Value));
            }
            else
            {
                element.RefreshMapElement(behavior, MapRefreshSecondType.None, new PropertyItem("", "", "", OperType.Clear));
            }

        }
        /// <summary>
        /// The pattern also accepts whitespace, so "Hello World" matches. "Hello1" and the empty
        /// string do not match, because + requires at least one character.
        /// </summary>
        static bool IsEnglish(string input)
        {
            // 正则表达式模式，匹配英文字母
            // ^ 表示字符串的开始
            // [A-Za-z] 表示匹配大小写英文字母
            // $ 表示字符串的结束
            Regex regex = new Regex(@"^[A-Za-z\s]+$");

            // 检查输入字符串是否匹配正则表达式
            return regex.IsMatch(input);
        }
    }
}
