/*
 * Picks which vertical edge of a shape, Left or Right, a connecting line should meet, based on the
 * element at the other end. The IElement overload dispatches on runtime type. A lifeline is
 * compared against its LineX. Activations, fragments and canvases are compared edge to edge. Any
 * other non-null element is compared against the horizontal centre of its scene points. Each path
 * reduces to a left and a right distance for the distance overload, which returns the X of the
 * nearer edge.
 */
using MelveRel.DiagramMap.Core.Interface;

namespace MelveRel.DiagramMap.GarleRen.Element;

public static class InfererExtensions
{
    /// <summary>
    /// 获取连线与图例交点坐标
    /// </summary>
    /// <param name="isSource">是否为起点图例,为否时则为终点图例</param>
    public static double GetCrossPointX(this IShape current, bool isSource, IElement anotherElem)
    {
        if (anotherElem is Sequence.Lifeline.Lifeline lifeline)
            return current.GetCrossPointX(isSource, lifeline);
        else if (anotherElem is Sequence.Activation.Activation actElem)
            return current.GetCrossPointX(isSource, (IShape)actElem);
        else if (anotherElem is Sequence.Fragment.Fragment fragElem)
            return current.GetCrossPointX(isSource, (IShape)fragElem);
        else if (anotherElem is Core.Model.Shape.Canvas canvas)
            return current.GetCrossPointX(isSource, (IShape)canvas);
        else if (anotherElem is not null)
        {
            // Takes the midpoint of the element's horizontal extent. For example, points spanning
            // X 100 to 300 give a centre of 200, so a shape at Left 50, Right 90 gets distances
            // 150 and 110 and resolves to Right.
            var points = anotherElem.GetScenePos(false);
            double center = (points.Min(p => p.X) + points.Max(p => p.X)) / 2.0;
            return current.GetCrossPointX(isSource, Math.Abs(current.Left - center), Math.Abs(current.Right - center));
        }
        // A null partner yields 0 rather than an edge coordinate.
        return 0;
    }

    public static double GetCrossPointX(this IShape current, bool isSource, Sequence.Lifeline.Lifeline lifeline)
    {
        return current.GetCrossPointX(isSource, Math.Abs(current.Left - lifeline.LineX), Math.Abs(current.Right - lifeline.LineX));
    }

    public static double GetCrossPointX(this IShape current, bool isSource, double leftDistance, double rightDistance)
    {
        // Both branches return the edge with the smaller distance, and both return Left when the
        // distances are equal.
        if (isSource)
        {
            return leftDistance <= rightDistance ? current.Left : current.Right;
        }
        else
        {
            return leftDistance > rightDistance ? current.Right : current.Left;
        }
    }

    public static double GetCrossPointX(this IShape current, bool isSource, IShape another)
    {
        // Each edge of current is measured to whichever edge of another is closer. For example,
        // current 0..40 and another 100..200 give 100 for Left and 60 for Right, so Right is
        // chosen.
        return current.GetCrossPointX(isSource, Math.Min(Math.Abs(current.Left - another.Left), Math.Abs(current.Left - another.Right)),
                        Math.Min(Math.Abs(current.Right - another.Left), Math.Abs(current.Right - another.Right)));
    }
}
