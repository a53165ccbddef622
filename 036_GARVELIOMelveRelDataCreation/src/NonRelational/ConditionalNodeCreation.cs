/*
 * When a conditional node is placed from the toolbar, adds its first Clause and redraws the node.
 */
using ADK =MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataCreation;

namespace GARVELIO.MelveRel.DataCreation.NonRelational
{
    public class ConditionalNodeCreation : NonRelationalDataCreation
    {
        public override void SpecialProcessingAfterToolbuttonCreation(DataItem data, IElement element)
        {
            // The clause is created with the node as owner. Its id, value and attach-text caption
            // are then passed to the node's map refresh as a New operation, with the line-wrap,
            // child-text and forced-refresh flags. Finally the node's tree entry is marked
            // modified.
            var subData = DataCreationService.GetService<INonRelationalDataCreation>(MetaClassConst.Clause.ToSchemaId())
                .CreateNew(data.Id);

            data.RefreshMapElement(MapRefreshFirstType.换行 |
                               MapRefreshFirstType.强刷子元素文本信息, MapRefreshSecondType.强制刷新,
                new PropertyItem(subData.Id, subData.Value, subData.GetCaptionOfAttachText(),
                    OperType.New));
            ProductTreeServiceProxyer.Instance().ResetTreeNodeStatus(data, TreeNodeStatus.Modified);
        }
    }
}
