/*
 * Creates property data items, filling in names, defaults and kind-specific links. CreateNew
 * builds the instance itself without calling the base CreateNew. It applies parent-specific
 * handling through SpecialProcessing before the item is added. After adding, it redraws
 * associations affected by a nested property and sets defaults for resource roles.
 * CreateNewByToolbutton redirects a property dropped on another property to that property's type,
 * creating and attaching a type when none resolves. SpecialProcessingAfterToolbuttonCreation
 * copies a classifier behavior into the type of a classifier behavior property.
 */
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Core;
using System.Collections.Generic;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.DataService;
using MelveRel.DiagramMap.Core.Interface;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataCreation;

/// <summary>
/// 此实现类用于属性数据对象创建之用，文件创建时间为: 202501161047, 文件最后更新时间为: 2025年1月16日10时47分
/// <about>
/// 此实现类用于属性数据对象创建之用，文件创建时间为: 202501161047, 文件最后更新时间为: 2025年1月16日10时47分
/// </about>
/// </summary>
namespace GARVELIO.MelveRel.DataCreation.NonRelational
{
    /// <summary>
    /// 属性创建
    /// </summary>
	public partial class PropertyCreation : NonRelationalDataCreation
	{
        /// <summary>
        /// 取得数据产生时后置的逻辑处理，由实现类实现；在此方法中会自动添加至当前工作中，并产生Undo/Redo
        /// 1) 创建未连线的节点；
        /// 2) 创建连线；源于工具按钮；
        /// 3) 创建连线；源于空白处；
        /// 4) 历史数据的转换，如为了图库笔刷更新。
        /// </summary>
        /// <param name="ownerId">新数据的拥有者ID，可以是一个数据对象，也可是一个SchemaId</param>
        /// <param name="logicType">数据创建的情况：具体参见<see cref="LogicalMark"/>枚举，默认为创建未连线的节点</param>
        /// <param name="name">数据名称</param>
        /// <returns>实例化的数据，如果存在多个数据时，返回的是主数据，如连线；如果创建管脚，则不会自动在图面上创建对应的图形元素，需要外部调用相应的方法</returns>
        public override DataItem CreateNew(string ownerId, string name = "", LogicalMark logicType = LogicalMark.Normal)
        {
            // The instance is created directly with this class's SchemaId, so any handling in the
            // base CreateNew does not run for properties.
            DataItem data = DataExtends.CreateInstance(SingleApp.Instance().CurrentWork, SchemaId, ownerId);
            
            // The name must be set before SpecialProcessing, which copies data.Value onto the pins
            // it creates for signals.
            data.Value = GetIncrementName(data, name); 
            FillDefaultPropertyBy(data);

            // 添加附加数据
            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, ownerId, out DataItem parentData))
            {
                // Runs before AddNewData, so the signal pins and relations are added to the work
                // before the property itself.
                SpecialProcessing(data, parentData);
            }

            // The property goes into the work before its tree node is added and before any
            // association refresh reads the parent.
            AddNewData(data, ownerId);                      // 添加新数据

            ProductTreeServiceProxyer.Instance().AddTreeNode(data, TreeOperate.Add);

            if (parentData != null)
            {
                // Only a parent that is itself a Property triggers the refresh, and only when the
                // item-access service is available.
                if(CustomizationExtend.IsGeneralizationFrom(parentData.SchemaId, CustomizationExtend.ToSchemaId("Property")))
                if(DataAccessService.GetProxy().GetService<IDataItemAccess>(out IDataItemAccess dataItemAccess) == true)
                {
                    // 刷新受影响的关联实体
                    List<DataItem> associations = dataItemAccess.GetAssociatedDataItemByTarget(parentData.Id, "createRef");
                    // Items linked to the parent by createRef are filtered so that only
                    // Association kinds have their diagram elements refreshed.
                    foreach(var association in associations)
                    {
                        if (CustomizationExtend.IsGeneralizationFrom(association.SchemaId, CustomizationExtend.ToSchemaId("Association")))
                        {
                            ExtendMethodService.ModifyElementItem(association);
                        }
                    }
                }
            }

            // A ResourceRole always gets roleKind "Other". Its tree node is refreshed only when a
            // parent item was found.
            if (CustomizationExtend.IsGeneralizationFrom(data.SchemaId, CustomizationExtend.ToSchemaId("ResourceRole")))
            {
                ExtendMethodService.TrySetDataPropertyValue(data, "roleKind", "Other");
                if (parentData != null)
                {
                    ProductTreeServiceProxyer.Instance().ModifyTreeNode(data);
                }
            }

            return data;
        }

        /// <summary>
        /// 从工具按钮创建后置方法，此方法作用是在创建图元后时调用
        /// </summary>
        /// <param name="ownerId">所属的容器ID</param>
        /// <param name="toolBarButton">工具条信息</param>
        /// <param name="additionalSters">附加的参数信息，用于数据创建时的一部分属性值的设置</param>
        /// <returns>创建的数据对象</returns>
        public override DataItem CreateNewByToolbutton(string ownerId, ToolBarButton toolBarButton, params string[] additionalSters)
        {
            // Only an owner that is a Property is redirected, unlike ports, which also accept a
            // Port owner.
            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, ownerId, out DataItem ownerData))
            if (CustomizationExtend.IsGeneralizationFrom(ownerData.SchemaId, CustomizationExtend.ToSchemaId("Property")))
            if (DataAccessService.GetProxy().GetService<IDataPropertyAccess>(out IDataPropertyAccess dataPropertyAccess) == true)
            {
                string createNewDatId = string.Empty;

                DataProperty refTypeProperty = dataPropertyAccess.GetDataPropertyBy(ownerData, "type");
                // A null or dangling "type" value fails this lookup and sends control to the
                // branch that creates a new type.
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, refTypeProperty?.Value, out DataItem refTypeData))
                {
                    createNewDatId = refTypeData.Id;
                }
                else
                {
                    // A new type can only be placed when the owner's own parent resolves, because
                    // the new type's owner is derived from it.
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, ownerData.OwnerId, out DataItem ownerParent) == true)
                    if (DataAccessService.GetProxy().GetService<ICustomizationAccess>(out ICustomizationAccess customizationAccess) == true)
                    {
                        string bindingSchemaId = string.Empty;
                        List<CustomizationItem> bindingTypes = customizationAccess.GetBindingElementType(ownerData.SchemaId);
                        // One binding type is taken as is. With several, the rule is an exact
                        // SchemaId match with the parent first, then the first in the same domain
                        // model. With none, bindingSchemaId ends null and nothing is created.
                        if (bindingTypes.Count == 1)
                        {
                            bindingSchemaId = bindingTypes[0].Id;
                        }
                        else
                        {
                            bindingSchemaId = bindingTypes.Find(o => o.Id == ownerParent.SchemaId)?.Id;
                            if (string.IsNullOrEmpty(bindingSchemaId) == true)
                            foreach (var bindingType in bindingTypes)
                            {
                                if (SchemaExtends.IsSameDomainModel(SingleApp.Instance().CurrentWork, ownerParent.SchemaId, bindingType.Id))
                                {
                                    bindingSchemaId = bindingType.Id;
                                    break;
                                }
                            }
                        }

                        if (string.IsNullOrEmpty(bindingSchemaId) == false)
                        {
                            // The type instance is created directly rather than through a creation
                            // service. It goes under the parent when the parent's OwnerId equals
                            // this fixed string literal, and under the parent's owner otherwise.
                            DataItem refTypeData2 = DataExtends.CreateInstance(SingleApp.Instance().CurrentWork, bindingSchemaId, ownerParent.OwnerId == "SYDEVIK-20150326-QUALERA30-PROJECT" ? ownerParent.Id : ownerParent.OwnerId);
                            if (refTypeData2 != null)
                            {
                                // Because the instance is created directly, it is named, added and
                                // put in the tree here before the owner's "type" points to it.
                                refTypeData2.Value = GetIncrementName(refTypeData2, "");  
                                AddNewData(refTypeData2, refTypeData2.OwnerId);
                                ProductTreeServiceProxyer.Instance().AddTreeNode(refTypeData2, TreeOperate.Add);

                                // Once "type" points to the new element, later drops on the same
                                // owner reuse it instead of creating another.
                                ExtendMethodService.TrySetDataPropertyValue(ownerData, "type", refTypeData2.Id);
                                ProductTreeServiceProxyer.Instance().ModifyTreeNode(ownerData);

                                createNewDatId = refTypeData2.Id;
                            }
                        }
                    }
                }

                // The property is created under the owner's type element instead of under the
                // clicked property.
                if (string.IsNullOrEmpty(createNewDatId) == false)
                {
                    return base.CreateNewByToolbutton(createNewDatId, toolBarButton, additionalSters);
                }
            }

            // Reached when the owner is not a Property, a service is missing, or no type was found
            // or created.
            return base.CreateNewByToolbutton(ownerId, toolBarButton, additionalSters);
        }

        /// <summary>
        /// 从工具按钮创建后置方法，此方法作用是在创建图元后时调用
        /// </summary>
        /// <param name="data">创建的数据对象</param>
        /// <param name="element">按工具条信息创建的图元对象</param>
        public override void SpecialProcessingAfterToolbuttonCreation(DataItem data, IElement element)
        {
            // Only ClassifierBehaviorProperty kinds whose owner resolves and has a
            // "classifierBehavior" property get their "type" copied from that value.
            if (CustomizationExtend.IsGeneralizationFrom(data.SchemaId, CustomizationExtend.ToSchemaId("ClassifierBehaviorProperty")))
            if(DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, data.OwnerId, out DataItem parentData) == true)
            if(ExtendMethodService.TryGetDataProperty(parentData, "classifierBehavior", out DataProperty classifierBehavior) == true)
            {
                ExtendMethodService.TrySetDataPropertyValue(data, "type", classifierBehavior.Value);
                ProductTreeServiceProxyer.Instance().ModifyTreeNode(data);
            }

            // Every property created from a toolbutton has its tree node reset to Added, whether
            // or not its type was set above.
            ProductTreeServiceProxyer.Instance().ResetTreeNodeStatus(data, TreeNodeStatus.Added);
        }

        /// <summary>
        /// 特性处理
        /// </summary>
        /// <param name="data">创建的数据对象</param>
        /// <param name="parentData">特性的父数据对象</param>
        private void SpecialProcessing(DataItem data, DataItem parentData)
        {
            // Signal and Interface parents are handled. For parents of any other kind, nothing
            // happens here.
            if (CustomizationExtend.IsGeneralizationFrom(parentData.SchemaId, CustomizationExtend.ToSchemaId("Signal")))
            {
                if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out IDataItemAccess dataItemAccess) == true)
                {
                    // Each SendSignalAction related to the signal receives a new input pin for the
                    // new property. With none related, nothing is created.
                    List<DataItem> sendSignalActions = GetRelevanceItems(parentData, "SendSignalAction");
                    if (sendSignalActions != null && sendSignalActions.Count > 0)
                    {
                        foreach (var sendSignalAction in sendSignalActions)
                        {
                            // The package owner is looked up from the property's owner once per
                            // action. If no package is found, that action gets no pin.
                            if (DataExtends.TryGetPackageOwner(SingleApp.Instance().CurrentWork, data.OwnerId, out BusinessModel package))
                            {
                                // The pin is created through the creation service registered for
                                // InputPin, owned by the send signal action.
                                DataItem pin = DataCreationService.GetService<INonRelationalDataCreation>(CustomizationExtend.ToSchemaId("InputPin")).CreateNew(sendSignalAction.Id);
                                if (pin != null)
                                {
                                    // The pin takes the property's name, which was set by
                                    // CreateNew before this call, and its tree node is refreshed
                                    // to show it.
                                    pin.Value = data.Value; 
                                    ProductTreeServiceProxyer.Instance().ModifyTreeNode(pin);

                                    // The relation points from the property to the pin, matching
                                    // the direction used when a pin is linked back to its
                                    // parameter or property.
                                    DataRelation relation = new DataRelation() { SourceId = data.Id, TargetId = pin.Id, RelationType = "equalRef" };
                                    DataExtends.AddNew(SingleApp.Instance().CurrentWork, package.Id, relation);
                                }
                            }
                        }
                    }
                }
            }
            else if (CustomizationExtend.IsGeneralizationFrom(parentData.SchemaId, CustomizationExtend.ToSchemaId("Interface")))
            {
                // Properties added to an Interface get public visibility.
                ExtendMethodService.TrySetDataPropertyValue(data, "visibility", "public");
            }
        }

    }
}
