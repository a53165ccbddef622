/*
 * Reacts to a changed property value of a data item by switching on the schema property's name and
 * running the matching update: adding or removing relations, retargeting a line, redrawing diagram
 * or compartment elements, or updating product tree nodes. Several cases act only when the item's
 * schema derives from a given base schema. The method returns true for every listed property name
 * and false for any other, with Key "uToz" naming the trigger.
 */
using System.Collections.Generic;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Common;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataAccess;

namespace GARVELIO.MelveRel.Property.PropertyValueTrigger
{
    /// <summary>
    /// u到z的属性改变触发类
    /// </summary>
    public class UToZStartPorpertyTrigger : BasePropertyTrigger
    {
        /// <summary>
        /// 模型构建和属性面板共用的属性值
        /// </summary>
        public override string Key => "uToz";

        /// <summary>
        /// 触发刷新
        /// </summary>
        /// <param name="dataItem">结果</param>
        /// <param name="schema">属性架构</param>
        /// <param name="newValue">新值</param>
        /// <param name="oldValue">旧值</param>
        public override bool RefreshDataByPropertyValueChanged(DataItem dataItem, SchemaPropertyItem schema, string newValue, string oldValue)
        {
            // Only the default branch clears this flag, so any listed name returns true even when
            // its case does nothing, such as useCase on a schema that does not derive from
            // Classifier.
            bool isExecuted = true;

            switch (schema.Name)
            {
                case "useCase":
                    // 用例 - 主题
                    //判断是否为主题或一般化子类
                    if ((dataItem as DataProperty)!.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Classifier")))
                    {
                        // The subject property is kept in step with the use case, and both the new
                        // and old values are passed so the previous link can be undone.
                        ChangeRelevanceProperty(dataItem, newValue, oldValue, "subject");
                    }
                    break;
                case "utilizedElement":
                    // 虚线箭头 - utilizedElement  存储路径
                    ChangeLineTarget(dataItem, newValue);
                    break;
                case "value":
                    // Items derived from Vertical redraw their diagram element with the new value,
                    // while all other items only refresh their product tree node.
                    if ((dataItem as DataProperty)!.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Vertical")))
                    {
                        ExtendMethodService.RefreshMapElement(dataItem, MapRefreshFirstType.VerticalValue, MapRefreshSecondType.Default, new PropertyItem("", "", newValue));
                    }
                    else
                    {
                        ProductTreeServiceProxyer.Instance().ModifyTreeNode(dataItem);
                    }
                    break;
                case "Verifies":
                    // 对应虚线箭头基数约束现被代替（关联关系-验证类型表示验证关系）
                    AddAndRemoveRelation(dataItem, newValue, oldValue, CustomizationExtend.ToSchemaId("Verify"), true);
                    break;
                case "verifiedBy":
                    // 被验证基数约束
                    AddAndRemoveRelation(dataItem, newValue, oldValue, CustomizationExtend.ToSchemaId("Verify"), false);
                    break;
                case "vertical":
                    // 子类竖线标识
                    bool.TryParse(newValue, out bool isVertical);
                    ExtendMethodService.RefreshMapElement(dataItem, MapRefreshFirstType.Vertical, MapRefreshSecondType.Default, new PropertyItem("", "", isVertical ? "1" : "0"));
                    break;
                case "visibility":
                    // 可见性图标
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(dataItem.OwnerId, out var data))
                    {
                        ExtendMethodService.RefreshCompartmentElement(data!, ExtendMethodService.ToMapRefreshSecondType(dataItem.SchemaId), OperType.Modify, dataItem);
                    }
                    //直接或间接修改可见性时刷新模型构建（createRef）& 产品树节点
                    if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out var dataItemAccess))
                    {
                        // Only the first item found through createRef is refreshed, and any
                        // further matches are left unchanged.
                        List<DataItem> associateData = dataItemAccess.GetAssociatedDataItemByTarget(dataItem.Id, "createRef");
                        if (associateData.Count > 0)
                        {
                            ExtendMethodService.ModifyElementItem(associateData[0]);
                        }
                    }
                    // The tree node name is refreshed on every visibility change, whatever the
                    // schema is.
                    ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(dataItem);
                    //fromElementImport、fromPackageImport
                    if ((dataItem as DataProperty)!.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("PackageImport")) || (dataItem as DataProperty)!.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ElementImport")))
                    {
                        // A value of "public" draws an import line, and any other visibility,
                        // including null, draws an access line.
                        string lineType = newValue == "public" ? "import" : "access"; // 构建关系

                        ExtendMethodService.RefreshMapElement(dataItem, MapRefreshFirstType.Link, MapRefreshSecondType.Default, new PropertyItem("", "", lineType));
                    }
                    break;
                case "viewpoint":
                    // 虚线箭头 - viewpoint    存储关系
                    AddAndRemoveRelation(dataItem, newValue, oldValue, CustomizationExtend.ToSchemaId("Conform"), true);
                    break;
                case "when":
                    // 时标特征
                    ProductTreeServiceProxyer.Instance().ModifyTreeNode(dataItem);
                    break;
                case "weight":
                    // A weight change only redraws the caption of the item's diagram element.
                    ExtendMethodService.RefreshCaptionOfMapElement(dataItem);
                    break;

                default:
                    // A name outside this list reports to the caller that this trigger handled
                    // nothing.
                    isExecuted = false;
                    break;
            }
            return isExecuted;
        }
    }
}
