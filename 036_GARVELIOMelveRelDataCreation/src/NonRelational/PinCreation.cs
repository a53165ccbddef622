/*
 * Creates pin data items and links each new pin to the parameter or property it stands for.
 * CreateNew builds the pin through the base class. If its owner is an activity node, it registers
 * the pin with that owner, and it then runs CreateRelevanceData, unless the call comes from a
 * panel. Toolbutton creation reaches the same helper through
 * SpecialProcessingAfterToolbuttonCreation. The helper follows the owning action's behavior,
 * operation or signal reference to the referenced element. Under that element it creates a
 * matching Parameter or Property, an activity parameter node when the element is an Activity, and
 * an equalRef relation back to the pin.
 */
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Core;
using System.Collections.Generic;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface.DataCreation;
using MelveRel.DiagramMap.Core.Interface;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataCreation;

/// <summary>
/// 此实现类用于管脚数据对象创建之用，文件创建时间为: 202505271114, 文件最后更新时间为: 2025年5月27日11时24分
/// <about>
/// 此实现类用于管脚数据对象创建之用，文件创建时间为: 202505271114, 文件最后更新时间为: 2025年5月27日11时24分
/// </about>
/// </summary>
namespace GARVELIO.MelveRel.DataCreation.NonRelational
{
    /// <summary>
    /// 此实现类用于管脚数据对象创建之用，文件创建时间为: 202505271114, 文件最后更新时间为: 2025年5月27日11时14分
    /// </summary>
	public partial class PinCreation : NonRelationalDataCreation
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
            // The base call receives only ownerId and name, so logicType affects nothing but the
            // branch below.
            DataItem data = base.CreateNew(ownerId, name);
            // Panel-originated creation gets no owner registration and no linked parameter. The
            // same happens when ownerId does not resolve to an item in the current work, for
            // example when it is a SchemaId.
            if (logicType != LogicalMark.FromPanel && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, ownerId, out DataItem parent))
            {
                // Only owners that generalize ActivityNode receive the pin through AddPin. Other
                // resolved owners still get the related data below.
                if(CustomizationExtend.IsGeneralizationFrom(parent.SchemaId, CustomizationExtend.ToSchemaId("ActivityNode")))
                {
                    AddPin(parent, new List<DataItem>() { data });
                }
                // Runs after AddPin, so the pin is already attached to its owner when the linked
                // data is built.
                CreateRelevanceData(data);
            }
            return data;
        }

        /// <summary>
        /// 从工具按钮创建后置方法，此方法作用是在创建图元后时调用
        /// </summary>
        /// <param name="data">创建的数据对象</param>
        /// <param name="element">按工具条信息创建的图元对象</param>
        public override void SpecialProcessingAfterToolbuttonCreation(DataItem data, IElement element)
        {
            // Toolbutton creation skips CreateNew's owner lookup, so the linked parameter or
            // property is built here instead.
            CreateRelevanceData(data);
        }

        /// <summary>
        /// 创建与管脚有关联关系的其它条目
        /// </summary>
        /// <param name="data">创建的管脚对象</param>
        private void CreateRelevanceData(DataItem data)
        {
            // referData and parameterSchemaId stay empty unless the owner is one of the three
            // handled action kinds and its reference resolves.
            DataItem referData = null;
            string parameterSchemaId = string.Empty;

            // pin holds the item that owns the new data, which is the action, not the newly
            // created pin passed in as data.
            if(DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, data.OwnerId, out DataItem pin) == true)
            {
                string refPropertyName = string.Empty;

                // Checks run in this order and the first match wins. An action that generalizes
                // more than one kind takes the first matching branch.
                if(CustomizationExtend.IsGeneralizationFrom(pin.SchemaId, CustomizationExtend.ToSchemaId("CallBehaviorAction")))
                {
                    refPropertyName = "behavior";
                    parameterSchemaId = CustomizationExtend.ToSchemaId("Parameter");
                }
                else if(CustomizationExtend.IsGeneralizationFrom(pin.SchemaId, CustomizationExtend.ToSchemaId("CallOperationAction")))
                {
                    refPropertyName = "operation";
                    parameterSchemaId = CustomizationExtend.ToSchemaId("Parameter");
                }
                else if(CustomizationExtend.IsGeneralizationFrom(pin.SchemaId, CustomizationExtend.ToSchemaId("SendSignalAction")))
                {
                    refPropertyName = "signal";
                    parameterSchemaId = CustomizationExtend.ToSchemaId("Property");
                }

                // All three conditions must hold: a handled action kind, a reference property
                // present on the action, and a reference value that resolves to an item.
                if(string.IsNullOrEmpty(refPropertyName) == false)
                if(ExtendMethodService.TryGetDataProperty(pin, refPropertyName, out DataProperty refProperty) == true)
                if(DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, refProperty.Value, out DataItem target) == true)
                {
                    referData = target;
                }
            }

            // Nothing is created when the referenced element has no package owner, because the
            // equalRef relation below needs a package to live in.
            if (referData != null)
            if (DataExtends.TryGetPackageOwner(SingleApp.Instance().CurrentWork, referData.OwnerId, out BusinessModel package))
            {
                // Pins default to "in"; only OutputPin kinds get "out". For example, an OutputPin
                // on a CallOperationAction yields an out Parameter on the operation.
                string direction = "in";
                if (CustomizationExtend.IsGeneralizationFrom(data.SchemaId, CustomizationExtend.ToSchemaId("OutputPin")))
                {
                    direction = "out";
                }

                // The new Parameter or Property is owned by the referenced element and copies the
                // pin's name, so both show the same label.
                DataItem parameter = DataExtends.CreateInstance(SingleApp.Instance().CurrentWork, parameterSchemaId, referData.Id);
                parameter.Value = data.Value;
                FillDefaultPropertyBy(parameter);
                ExtendMethodService.TrySetDataPropertyValue(parameter, "direction", direction);
                AddNewData(parameter, referData.Id);
                ProductTreeServiceProxyer.Instance().AddTreeNode(parameter, TreeOperate.Add);

                // An activity parameter node is created only for Parameter links. A
                // SendSignalAction's Property link never enters this block.
                if (parameterSchemaId == CustomizationExtend.ToSchemaId("Parameter"))
                if(DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, referData.Id, out DataItem pr) == true)
                {
                    // Only a referenced Activity gets an ActivityParameterNode. A referenced
                    // operation gets just the Parameter.
                    if (CustomizationExtend.IsGeneralizationFrom(pr.SchemaId, CustomizationExtend.ToSchemaId("Activity")))
                    {
                        DataItem parameterNode = DataExtends.CreateInstance(SingleApp.Instance().CurrentWork, CustomizationExtend.ToSchemaId("ActivityParameterNode"), referData.Id);
                        parameterNode.Value = GetIncrementName(parameterNode, ""); 
                        AddNewData(parameterNode, referData.Id);
                        ProductTreeServiceProxyer.Instance().AddTreeNode(parameterNode, TreeOperate.Add);
                        
                        // The node's "parameter" reference is set after it has been added to the
                        // work and the tree.
                        ExtendMethodService.TrySetDataPropertyValue(parameterNode, "parameter", parameter.Id);
                    }

                    ProductTreeServiceProxyer.Instance().ModifyTreeNode(data);
                }

                // The relation points from the new parameter or property to the pin and is stored
                // in the package found above.
                DataRelation relation = new DataRelation() { SourceId = parameter.Id, TargetId = data.Id, RelationType = "equalRef" };
                DataExtends.AddNew(SingleApp.Instance().CurrentWork, package.Id, relation);

                ProductTreeServiceProxyer.Instance().ModifyTreeNode(referData);

                // Runs last, after the parameter exists and is related to the pin. It receives the
                // new parameter, the referenced element and the owning action.
                CreatePin(parameter, referData, pin);
            }
        }
	}
}
