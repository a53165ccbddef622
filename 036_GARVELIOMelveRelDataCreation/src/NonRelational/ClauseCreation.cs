/*
 * Creates clause items and redraws the diagram element of the item that owns them.
 */
using ADK =MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.GarleRen.Common;
using MelveRel.DiagramMap.Core.Common;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataCreation;

namespace GARVELIO.MelveRel.DataCreation.NonRelational;

    public class ClauseCreation : NonRelationalDataCreation
    {
        /// <summary>
        /// Builds the item directly from the current work rather than through the base CreateNew.
        /// The steps run in this order: instance creation, default property values, registration
        /// under the owner, then a new tree node.
        /// </summary>
        public override DataItem CreateNew(string ownerId, string name = "", LogicalMark logicType = LogicalMark.自动)
        {
            var data = DataExtends.CreateInstance(SingleApp.Instance().CurrentWork, SchemaId, ownerId);
            FillDefaultPropertyBy(data);
            AddNewData(data, ownerId);
            ProductTreeServiceProxyer.Instance().AddTreeNode(data);
            return data;
        }

        /// <summary>
        /// The owner's map element is refreshed with the line-wrap and child-text flags and a
        /// forced refresh. The new clause's id, value and attach-text caption are passed as a New
        /// operation. If the owner is not found, nothing is redrawn.
        /// </summary>
        public override void SpecialProcessingAfterGeneralCreation(DataItem data)
        {
            if (SingleApp.Instance().CurrentWork.TryGetDataItem(data.OwnerId, out var node))
            {
                node.RefreshMapElement(MapRefreshFirstType.换行 |
                           MapRefreshFirstType.强刷子元素文本信息, MapRefreshSecondType.强制刷新,
                    new PropertyItem(data.Id, data.Value, data.GetCaptionOfAttachText(),
                        OperType.New));
            }
        }
    }
