/*
 * Creates a region from a toolbar button. It instantiates the region under the owner, gives it an
 * incremented name, attaches any extra stereotypes and fills defaults from the button. It then
 * stores the region and adds its tree node with AddAndEdit.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Interface;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface.DataCreation;

namespace GARVELIO.MelveRel.DataCreation.NonRelational;

public class RegionCreation : NonRelationalDataCreation
{
    public override DataItem CreateNewByToolbutton(string ownerId, ToolBarButton toolBarButton, params string[] additionalSters)
    {
        var dataItem = SingleApp.Instance().CurrentWork.CreateInstance(SchemaId, ownerId);
        dataItem.Value = GetIncrementName(dataItem);

        // Extra stereotypes are attached only when at least one is passed; a null or empty array
        // skips the call.
        if (additionalSters is { Length: > 0 })
        {
            SingleApp.Instance().CurrentWork.TryAttachExtraStereotypes(dataItem, additionalSters);
        }

        FillDefaultPropertyBy(dataItem, toolBarButton);


        AddNewData(dataItem, ownerId);
        ProductTreeServiceProxyer.Instance().AddTreeNode(dataItem, TreeOperate.AddAndEdit);

        return dataItem;
    }
}
