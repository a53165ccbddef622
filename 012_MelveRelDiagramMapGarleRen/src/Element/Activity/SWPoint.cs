/*
 * Pairs a point with the vertical swimlane given for it and, when that lane is not null, with the
 * point's offset from the lane's top-left corner.
 */
using Avalonia;
using MelveRel.DiagramMap.Core.Model.Shape;

namespace MelveRel.DiagramMap.GarleRen.Element.Activity;

// 泳道切换信息
public class SWPoint
{
    public Point Point { get; }
    public VerticalSwimlane Sw { get; }
    // 相对于泳道切换时泳道的Point
    public Point DeltaPt { get; }
    public SWPoint(Point pt, VerticalSwimlane sw)
    {
        Point = pt;
        Sw = sw;
        // With a null lane, DeltaPt stays the default zero point; with LeftTop (30,20) and a point
        // at (50,80), it becomes (20,60).
        if (sw is not null)
            DeltaPt = pt - sw.LeftTop;
    }
}
