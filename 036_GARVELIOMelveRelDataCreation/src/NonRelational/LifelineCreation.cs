/*
 * After a lifeline is created from the toolbar, refreshes its caption on the diagram without a
 * property refresh and marks its tree node as modified.
 */
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Interface;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;

namespace GARVELIO.MelveRel.DataCreation.NonRelational
{
    public class LifelineCreation : NonRelationalDataCreation
    {
        public override void SpecialProcessingAfterToolbuttonCreation(DataItem data, IElement element)
        {
            element.RefreshCaptionOfMapElement(MapRefreshFirstType.NoPropertyRefrsh);
            ProductTreeServiceProxyer.Instance().ResetTreeNodeStatus(data, TreeNodeStatus.Modify);
        }
    }
}
