/*
 * Sets up exception handler relationships. After creation, handlerBody points to the owner of the
 * target when that owner derives from ExecutableNode. After toolbar creation, the drawn line gets
 * the ExceptionHandler.svg icon.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;

namespace GARVELIO.MelveRel.DataCreation.Relational
{
    /// <summary>
    /// 异常处理器的创建
    /// </summary>
    public class ExceptionHandlerCreation : RelationalDataCreation
    {
        public override void SpecialProcessingAfterCreation(DataItem data)
        {
            // Both lookups must succeed and the owner must generalize from ExecutableNode;
            // otherwise handlerBody is left unset.
            if (SingleApp.Instance().CurrentWork.TryGetDataItem(data.TargetId, out var targetData) && SingleApp.Instance().CurrentWork.TryGetDataItem(targetData.OwnerId, out var ownerData) && ownerData.SchemaId.IsGeneralizationFrom("ExecutableNode".ToSchemaId()))
            {
                //如果异常绘制在了可执行流程节点 中，那么设置 handlerBody = 拥有者的ID
                Extend.ExtendMethodService.TrySetDataPropertyValue(data, "handlerBody", ownerData.Id);
            }
        }

        public override void SpecialProcessingAfterToolbuttonCreation(DataItem data, IElement line, IElement source, IElement target)
        {
            // If the resource manager isn't an _IResourceManagerService, iconPath is null, and
            // that null is what goes into the refresh below.
            var iconPath = (SingleApp.Instance().ResourceManager as _IResourceManagerService)?.ImageService.GetSvgPathBy("ExceptionHandler.svg");
            Extend.ExtendMethodService.RefreshMapElement(line, MapRefreshFirstType.LINE_ICON, MapRefreshSecondType.None, new PropertyItem("", "", iconPath));
        }
    }
}
