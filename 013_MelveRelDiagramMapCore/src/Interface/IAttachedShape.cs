using MelveRel.DiagramMap.Core.Common;
using Avalonia;

namespace MelveRel.DiagramMap.Core.Interface
{
    /// <summary>
    /// 可被附属的图形接口
    /// </summary>
    public interface IAttachedShape
    {
        /// <summary>
        /// 附属时允许扩展父级图形
        /// </summary>
        bool AllowExpandParentWhenAttach { get; set; }
        /// <summary>
        /// 子图形附属时允许扩展
        /// </summary>
        bool AllowExpandWhenChildAttach { get; set; }
        /// <summary>
        /// 获取附属端口的中心点
        /// </summary>
        /// <param name="dgm"></param>
        /// <param name="distance"></param>
        /// <param name="borderNo"></param>
        /// <param name="halfWidth"></param>
        /// <param name="halfHeight"></param>
        /// <param name="attachType"></param>
        /// <returns></returns>
        Point GetAttachPortCenterPoint(IDiagram dgm, double distance, int borderNo, int halfWidth, int halfHeight, PortAttachType attachType);
        /// <summary>
        /// 获取点对应的距离与边线索引
        /// </summary>
        /// <param name="dgm"></param>
        /// <param name="point"></param>
        /// <param name="distance"></param>
        /// <param name="borderNo"></param>
        void GetDistanceAndEgdeIndex(IDiagram dgm, Point point, out double distance, out int borderNo);
    }
}
