/*
 * Creates requirements either directly or from a toolbar button, and gives each one an
 * owner-scoped unique number in its "id" property. After toolbar placement, the id and text values
 * are pushed onto the diagram element. Both creation paths instantiate, name, fill defaults, store
 * and number the item before adding the tree node, so the node appears with its number already
 * set.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataCreation;

namespace GARVELIO.MelveRel.DataCreation.NonRelational;

public class RequirementCreation : NonRelationalDataCreation
{
    public override DataItem CreateNew(string ownerId, string name = "", LogicalMark logicType = LogicalMark.NullValue)
    {
        DataItem data = SingleApp.Instance().CurrentWork.CreateInstance(SchemaId, ownerId);
        // An empty or null name falls back to an incremented default name.
        data.Value = string.IsNullOrEmpty(name) ? GetIncrementName(data) : name;
        FillDefaultPropertyBy(data);
        AddNewData(data, ownerId);
        // The number is requested only after AddNewData stores the item, and the numbering service
        // is keyed by the owner id.
        data.TrySetDataPropertyValue("id", ElementNumberingService.Instance().GetUniqueNumber(ownerId));
        ProductTreeServiceProxyer.Instance().AddTreeNode(data, TreeOperate.Add);

        return data;
    }

    public override DataItem CreateNewByToolbutton(string ownerId, ToolBarButton toolBarButton, params string[] additionalSters)
    {
        var dataItem = SingleApp.Instance().CurrentWork.CreateInstance(SchemaId, ownerId);
        dataItem.Value = GetIncrementName(dataItem);

        if (additionalSters is { Length: > 0 })
        {
            SingleApp.Instance().CurrentWork.TryAttachExtraStereotypes(dataItem, additionalSters);
        }

        FillDefaultPropertyBy(dataItem, toolBarButton);

        AddNewData(dataItem, ownerId);
        dataItem.TrySetDataPropertyValue("id", ElementNumberingService.Instance().GetUniqueNumber(ownerId));
        ProductTreeServiceProxyer.Instance().AddTreeNode(dataItem, TreeOperate.Add);

        return dataItem;
    }

    public override void SpecialProcessingAfterToolbuttonCreation(DataItem data, IElement element)
    {
        // Each property that is found is sent to the element as a property-value change, and a
        // missing id or text is simply skipped. Both use the same second refresh type.
        if (data.TryGetDataProperty("id", out DataProperty id))
        {
            element.RefreshMapElement(MapRefreshFirstType.ChangePropertyValue, MapRefreshSecondType.ChangeStereotypeRequirementId,
                new PropertyItem[] { new PropertyItem(id.Id, id.Value, id.GetTextOfTaggedValue()) });
        }

        if (SingleApp.Instance().CurrentWork.TryGetDataProperty(data, "text", out DataProperty text, false))
        {
            element.RefreshMapElement(MapRefreshFirstType.ChangePropertyValue, MapRefreshSecondType.ChangeStereotypeRequirementId,
                new PropertyItem[] { new PropertyItem(text.Id, text.Value, text.GetTextOfTaggedValue()) });
        }

        ProductTreeServiceProxyer.Instance()
            .ResetTreeNodeStatus(data, TreeNodeStatus.Modify);
    }
}
