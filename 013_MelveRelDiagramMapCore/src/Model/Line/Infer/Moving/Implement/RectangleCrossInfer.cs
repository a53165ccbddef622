/*
 * Computes the rays a connecting line may use to leave a rectangular shape. Without a fixed
 * connection point, all four sides are offered as edges. Rays are then spread evenly along the
 * requested side, each position adjusted by MovingInfer helpers using a lattice index from both
 * shapes' corners. With a fixed connection point, no edges are offered and every ray starts at the
 * side's midpoint. Border numbers 0 to 3 are top, right, bottom and left, and each ray points
 * outward from its side.
 */
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;

namespace MelveRel.DiagramMap.Core.Model.Line.Infer.Moving.Implement;

public class RectangleCrossInfer:CrossInfer
{
    
    /// <summary>
    /// Even spreading is on only when the shape does not use a fixed connection point.
    /// </summary>
    public override bool AvageLayout => !Shape.UseFixedConnectionPoint;
    public RectangleCrossInfer(IShape shape):base(shape)
    {
    }
    
    /// <summary>
    /// Edges 2 and 3 run from points[3] to points[2] and from points[0] to points[3], so every edge
    /// goes left-to-right or top-to-bottom rather than around the rectangle. An empty array comes
    /// back for a fixed connection point or a shape with no points.
    /// </summary>
    public override RayLine[] GetEdgeLine(IShape otherShape)
    {
        if (Shape.UseFixedConnectionPoint == true)
            return [];
        var points = Shape.GetScenePos(false);
        if (points.Length == 0)
            return [];
        return
        [
            new RayLine(0,points[0], points[1]), new RayLine(1,points[1], points[2]), new RayLine(2,points[3], points[2]), new RayLine(3,points[0], points[3]),
        ];
    }

    /// <summary>
    /// 基于平均计算
    /// </summary>
    public override List<RayLine> GetRayLines(IShape otherShape,int borderNo, int lineCount)
    {
        if(Shape.UseFixedConnectionPoint==true)
          return GetFixConnPointRayLines(borderNo, lineCount);
        
        // The lattice index depends on both shapes' corners and is passed to every position
        // adjustment below.
        int index=MovingInfer.GetLatticeIndex(otherShape.GetScenePos(false), Shape.GetScenePos(false));
        List<RayLine> result=new List<RayLine>();
        var points = Shape.GetScenePos(false);
        if (borderNo ==0)
        {
            double w = points[1].X - points[0].X;
            // Dividing by lineCount+1 leaves equal gaps at both ends. A width of 120 with 3 lines
            // gives a step of 30, so raw positions are left+30, left+60 and left+90 before
            // GetValueWhenAvage adjusts them. A lineCount of zero adds nothing.
            double step = w / (lineCount + 1);
            var avgPoint = points[0].X + step;
            // The first position is rescaled through the diagram's GridSize before each line's
            // step is added.
            var xStart = (avgPoint / (Shape.Diagram.GridSize/2) * Shape.Diagram.GridSize / 2d);
            for (int i = 0; i < lineCount; i++)
            {
                var x =MovingInfer.GetValueWhenAvage(Shape, xStart + step * i, borderNo, index);
                var startPoint = new Avalonia.Point(x, points[0].Y);
                var endPoint = new Avalonia.Point(startPoint.X, -10000d);
                var line = new RayLine(borderNo,startPoint, endPoint);
                result.Add(line);
            }
        }

        if (borderNo == 2)
        {
            double w = points[1].X - points[0].X;
            double step = w / (lineCount + 1);
            var avgPoint = points[0].X + step;
            var xStart = (avgPoint / (Shape.Diagram.GridSize/2) * Shape.Diagram.GridSize / 2d);
            for (int i = 0; i < lineCount; i++)
            {
                var x =MovingInfer.GetValueWhenAvage(Shape, xStart + step * i, borderNo, index);
                var startPoint = new Avalonia.Point(x, points[2].Y);
                var endPoint = new Avalonia.Point(startPoint.X, 10000d);
                var line = new RayLine(borderNo,startPoint, endPoint);
                result.Add(line);
            }
        }
            
        
        if (borderNo == 1)
        {
            // Left and right sides spread along the height between points[1] and points[2] in the
            // same way.
            double w = points[2].Y - points[1].Y;
            double step = w / (lineCount + 1);
            var avgPoint = points[1].Y + step;
            var yStart = (avgPoint / (Shape.Diagram.GridSize/2) * Shape.Diagram.GridSize / 2d);
            for (int i = 0; i < lineCount; i++)
            {
                var y =MovingInfer.GetValueWhenAvage(Shape, yStart + step * i, borderNo, index);
                var startPoint = new Avalonia.Point(points[1].X,y);
                var endPoint = new Avalonia.Point(10000d, startPoint.Y);
                var line = new RayLine(borderNo,startPoint, endPoint);
                result.Add(line);
            }
        }

        if (borderNo == 3)
        {
            double w = points[2].Y - points[1].Y;
            double step = w / (lineCount + 1);
            var avgPoint = points[1].Y + step;
            var yStart = (avgPoint / (Shape.Diagram.GridSize/2) * Shape.Diagram.GridSize / 2d);
            for (int i = 0; i < lineCount; i++)
            {
                var y =MovingInfer.GetValueWhenAvage(Shape, yStart + step * i, borderNo, index);
                var startPoint = new Avalonia.Point(points[0].X,y);
                var endPoint = new Avalonia.Point(-10000d, startPoint.Y);
                var line = new RayLine(borderNo,startPoint, endPoint);
                result.Add(line);
            }
        }
        return result;
    }

    /// <summary>
    /// Every pass yields the same ray from the middle of the side, so the list holds lineCount
    /// identical rays. An unknown border gives an empty list.
    /// </summary>
    private List<RayLine> GetFixConnPointRayLines(int borderNo, int lineCount)
    {
        List<RayLine> result=new List<RayLine>();
        var points = Shape.GetScenePos(false);
        if (borderNo == 0)
        {
            for (int i = 0; i < lineCount; i++)
            {
                var x = (points[1].X + points[0].X) / 2;
                var startPoint = new Avalonia.Point(x, points[0].Y);
                var endPoint = new Avalonia.Point(startPoint.X, -10000d);
                var line = new RayLine(borderNo,startPoint, endPoint);
                result.Add(line);
            }
        }
        
        else if (borderNo == 2)
        {
            for (int i = 0; i < lineCount; i++)
            {
                var x = (points[2].X + points[3].X) / 2;
                var startPoint = new Avalonia.Point(x, points[2].Y);
                var endPoint = new Avalonia.Point(startPoint.X, 10000d);
                var line = new RayLine(borderNo,startPoint, endPoint);
                result.Add(line);
            }
        }
        
        else if (borderNo == 1)
        {
            for (int i = 0; i < lineCount; i++)
            {
                var y = (points[1].Y + points[2].Y) / 2;
                var startPoint = new Avalonia.Point(points[1].X, y);
                var endPoint = new Avalonia.Point(10000d,startPoint.Y);
                var line = new RayLine(borderNo,startPoint, endPoint);
                result.Add(line);
            }
        }
        
        else if (borderNo == 3)
        {
            for (int i = 0; i < lineCount; i++)
            {
                var y = (points[0].Y + points[3].Y) / 2;
                var startPoint = new Avalonia.Point(points[0].X, y);
                var endPoint = new Avalonia.Point(-10000d,startPoint.Y);
                var line = new RayLine(borderNo,startPoint, endPoint);
                result.Add(line);
            }
        }
        return result;
    }
    
    
  
}
