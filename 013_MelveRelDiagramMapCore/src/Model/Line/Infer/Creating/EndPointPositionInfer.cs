using Avalonia;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Interface.EndPointPositionInfer;
using MelveRel.DiagramMap.Core.Model.Line;
using static System.Net.Mime.MediaTypeNames;
using MelveRel.DiagramMap.Core.Model.Shape;
using Avalonia.LogicalTree;

namespace MelveRel.DiagramMap.Core.Model.Line.Infer.Creating
{
    /// <summary>
    /// 端点位置计算类;
    /// </summary>
    public class EndPointPositionInfer : IEndPointPositionInfer
    {
        /// <summary>
        /// 获取与原形状相关联的元素;
        /// </summary>
        public IElement Element { get; private set; }

        /// <summary>
        /// 创建端点位置推导者;
        /// </summary>
        /// <param name="ele">要跟踪的元素;</param>
        public EndPointPositionInfer(IElement ele)
        {
            // The element is fixed at construction and has no public setter, so every result this
            // inferrer gives is measured against that one shape.
            Element = ele;
        }

        /// <summary>
        /// 获取原始端点的交叉点;
        /// </summary>
        /// <param name="dgm">图表对象;</param>
        /// <param name="ep">连线端点;</param>
        /// <param name="realValue"></param>
        /// <returns></returns>
        public virtual Point GetCrossPoint(IDiagram dgm, IEndPoint ep, bool realValue = true)
        {
            // The base version ignores the diagram and defers to the end point itself, passing
            // false as its second argument; subclasses override this to measure against the shape.
            return ep.GetCrossPoint(realValue, false);
        }

        /// <summary>
        /// 获取临时端点的交叉点;
        /// </summary>
        /// <param name="dgm">图表对象;</param>
        /// <param name="tempEp">临时线段端点;</param>
        /// <param name="point"></param>
        /// <returns></returns>
        public virtual Point GetTempCrossPoint(IDiagram dgm, IEndPoint tempEp, Point point)
        {
            // By default a temporary end point takes the given point unchanged, with no snapping
            // to any border.
            return point;
        }
    }
}
