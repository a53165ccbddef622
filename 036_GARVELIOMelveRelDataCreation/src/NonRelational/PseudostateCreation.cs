/*
 * After a pseudostate is placed from the toolbar, it may be moved into a newly created region when
 * it lands on an attached shape. In that case the owning state is flagged as composite. The
 * pseudostate's tree node is then marked as modified.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Interface;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataCreation;


namespace GARVELIO.MelveRel.DataCreation.NonRelational;

public class PseudostateCreation : NonRelationalDataCreation
{
    public override async void SpecialProcessingAfterToolbuttonCreation(DataItem data, IElement element)
    {
        var pseudostateType = data.GetPseudostateType();

        // Entry and exit points skip the region step and only get the status reset at the end.
        if (pseudostateType != "EntryPoint" && pseudostateType != "ExitPoint")
        {
            var attachTypeId = ((IShape)element)?.AttachElem?.TypeID;
            // A null type ID, meaning nothing is attached, or a type ID of 2400 leaves the shape
            // where it is.
            if (attachTypeId != null && attachTypeId != "2400")
            {
                var d = DataCreationService.GetService<INonRelationalDataCreation>(CustomizationExtend.ToSchemaId("Region")).CreateNew(data.OwnerId);
                if (d.TryGetAllElementItems(out var items))
                {
                    ((IShape)element)?.SetAttachID(items[0].Id, element.GetScenePos(), true);

                    // The region was created under data.OwnerId, so this owner is the state that
                    // now holds a region. Its simple and composite flags are flipped and its tree
                    // icon is refreshed.
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(d.OwnerId, out var state))
                    {
                        state.TrySetDataPropertyValue("isSimple", false.ToString());
                        state.TrySetDataPropertyValue("isComposite", true.ToString());
                        ProductTreeServiceProxyer.Instance().RefreshTreeNodeImage(state);
                    }
                }
            }
        }

        ProductTreeServiceProxyer.Instance()
            .ResetTreeNodeStatus(data, TreeNodeStatus.Modify);
    }
}
