/*
 * Sets up endpoint-position inference for rectangle connections by giving one element both a
 * straight-line helper and a rectangular-routing helper.
 */
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using Avalonia;

namespace MelveRel.DiagramMap.Core.Model.Line.Infer.Creating.Implement
{
    public class RectangleConnInfer : BaseEndPointPositionInfer
    {
        // 初始化 Infer 主体
        public RectangleConnInfer(IElement ele) : base(ele)
        {
            StraightInfer = new RectangleConnStraightInfer(ele);
            RectangularInfer = new RectangleConnRectangularInfer(ele);
        }
    }
}
