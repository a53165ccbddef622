/*
 * Creates parameters and keeps related model items in step with them. CreateNew builds the
 * parameter through the base class, and when the owner is an Activity it also adds an
 * ActivityParameterNode linked to that parameter. CreatePinOld mirrors a parameter as an InputPin
 * on the call actions related to a Behavior or Operation owner.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataCreation;

namespace GARVELIO.MelveRel.DataCreation.NonRelational;

public class ParameterCreation : NonRelationalDataCreation
{
    /// <summary>
    /// logicType is not passed on to the base call. When ownerId resolves to no item, the parameter
    /// is returned without a tree refresh or pin creation.
    /// </summary>
    public override DataItem CreateNew(string ownerId, string name = "", LogicalMark logicType = LogicalMark.None)
    {
        var data = base.CreateNew(ownerId, name);
        if (SingleApp.Instance().CurrentWork.TryGetDataItem(ownerId, out var ownerData))
        {
            if (ownerData.SchemaId.IsGeneralizationFrom("Activity".ToSchemaId()))
            {
                // The node is created under the same owner and given an incremented name. It is
                // added to the data and the tree before its parameter property is pointed at the
                // new parameter.
                var parameterNodeData = SingleApp.Instance().CurrentWork.CreateInstance("ActivityParameterNode".ToSchemaId(), ownerId, null);
                parameterNodeData.Value = GetIncrementName(parameterNodeData);
                this.AddNewData(parameterNodeData, ownerId);
                ProductTreeServiceProxyer.Instance().AddTreeNode(parameterNodeData, TreeOperate.AppendData);
                parameterNodeData.TrySetDataPropertyValue("parameter", data.Id);
            }
            ProductTreeServiceProxyer.Instance().ModifyTreeNode(data);
            CreatePin(data, ownerData, null);
        }
        return data;
    }


    /// <summary>
    /// Picks CallBehaviorAction for Behavior owners and CallOperationAction for Operation owners;
    /// any other owner leaves schemaId empty, and nothing happens. Each related call action with a
    /// package owner gets an InputPin named after the parameter, joined to it by an equalRef
    /// relation stored in that package.
    /// </summary>
    private void CreatePinOld(DataItem data, DataItem parentData)
    {
        string schemaId = string.Empty;
        if (parentData.SchemaId.IsGeneralizationFrom("Behavior".ToSchemaId()))
        {
            schemaId = "CallBehaviorAction".ToSchemaId();
        }
        else if (parentData.SchemaId.IsGeneralizationFrom("Operation".ToSchemaId()))
        {
            schemaId = "CallOperationAction".ToSchemaId();
        }
        if (!string.IsNullOrEmpty(schemaId))
        {
            var items = GetRelevanceItems(parentData, schemaId);
            if (items != null && items.Count > 0)
            {
                foreach (var item in items)
                {
                    if (SingleApp.Instance().CurrentWork.TryGetPackageOwner(item.OwnerId, out var packageData))
                    {
                        var pin = DataCreationService.GetService<INonRelationalDataCreation>("InputPin".ToSchemaId()).CreateNew(item.Id);
                        if (pin != null)
                        {
                            pin.Value = data.Value;
                            ProductTreeServiceProxyer.Instance().ModifyTreeNode(pin);
                            var relationData = new DataRelation()
                            {
                                SourceId = data.Id,
                                TargetId = pin.Id,
                                RelationType = "equalRef",
                            };
                            SingleApp.Instance().CurrentWork.AddNew(packageData.Id, relationData);
                        }
                    }
                }
            }
        }
    }
}
