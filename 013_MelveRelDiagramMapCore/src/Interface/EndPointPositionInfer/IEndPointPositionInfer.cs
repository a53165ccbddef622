using MelveRel.DiagramMap.Core.Common;

using Avalonia;


namespace MelveRel.DiagramMap.Core.Interface.EndPointPositionInfer
{
    /// <summary>
    /// 位置推导接口
    /// </summary>
    public interface IEndPointPositionInfer
    {
        /// <summary>
        /// 获取/设置所归属的图形
        /// </summary>
        IElement Element { get; } 

        /// <summary>
        /// 依据鼠标当前场景坐标获取相应的连接点 
        /// </summary>
        Point GetCrossPoint(IDiagram dgm, IEndPoint ep, bool realValue = true);

        /// <summary>
        /// 获取临时状态下的交点
        /// </summary> 
        Point GetTempCrossPoint(IDiagram dgm, IEndPoint tempEp, Point point);
    }
}
