/*
 * Rectangular connectors attach to text only on its left side (border 3) or right side (border 1),
 * at half its height. The side is chosen by comparing the reference point's distance to the text's
 * top-left and top-right scene corners; a tie or an empty rectangle picks the right side.
 * GetCrossPoint takes that reference from the line's first or last key point, from the centre of
 * the other end's element, or from a free other end's own position. When the text's parent is a
 * shape, GetParallelLine and GetOutLineOtherLine build detour rays 20 units beyond the parent's or
 * the text's edges.
 */
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using Avalonia;

namespace MelveRel.DiagramMap.Core.Model.Line.Infer.Creating.Implement;

public class TextRectangularInfer : BaseRectangularInfer
{
    /// <summary>
    /// Null when the element is not an ITextMeta; GetParallelLine and GetOutLineOtherLine check for
    /// that, while the other members dereference it directly.
    /// </summary>
    private ITextMeta m_textMeta;

    public TextRectangularInfer(IElement ele) : base(ele)
    {
        m_textMeta = ele as ITextMeta;
    }

    /// <summary>
    /// Puts the point exactly on the chosen edge, with no 2-unit inset. Example: rect X=10, Y=10,
    /// Width=80, Height=20 and point (30,50); X=30 is left of the centre at 50, so border 3 gives
    /// (10,20).
    /// </summary>
    public override Point GetTempCrossPoint(IDiagram dgm, IEndPoint tempEp, Point point)
    {
        var rect     = m_textMeta.GetSceneRectangle();
        var borderNo = GetEdgeIndexWhenLogMosPtInShape(point);
        if (borderNo == 3)
        {
            return new Point(rect.X, rect.Y+rect.Height/2);
        }
        else
        {
            return new Point(rect.Right,rect.Y+rect.Height/2);
        }
    }

    /// <summary>
    /// Same choice of reference point as the straight variant; gives an empty point when the
    /// other end does not exist.
    /// </summary>
    public override Point GetCrossPoint(IDiagram dgm, IEndPoint ep, bool realValue = true)
    {
        Point otherPt = ExtendClass.EmptyPoint;
        var   otherEp = ep.GetOtherEndPoint();
        if (otherEp == null) return ExtendClass.EmptyPoint;
        if (otherEp.AttachElem == null)
        {
            // The other end is attached to no element, so its own cross point serves as the
            // reference.
            otherPt = otherEp.GetCrossPoint(false, false);
        }
        else
        {
            //优先从当前线对象获取拐点
            var pts = ep.Line.GetKeyPoints();
            if (pts.Length != 0)
            {
                // An input end measures against the first key point, any other end against the
                // last.
                if (ep.IsInput)
                    otherPt = pts[0];
                else
                    otherPt = pts[^1];
            }
            else
            {
                // With no key points, the other element's centre for that end is the reference.
                otherPt = otherEp.AttachElem.GetCenterPoint(otherEp);
            }
        }

        var src = GetCrossPoint(otherPt);

        return src;
    }

    /// <summary>
    /// Same side rule as GetBorderNoWhenPointOutOfShape, but the result sits 2 units inside the
    /// chosen edge at half height.
    /// </summary>
    private Point GetCrossPoint(Point otherPt)
    {
        var rect = m_textMeta.GetSceneRectangle();
        if (rect != ExtendClass.EmptyRect)
        {
            //右侧中间
            var dy      = rect.Y + rect.Height / 2;
            var topLeft = rect.TopLeft;
            var br      = new Point(rect.Right, rect.Top);
            if (GeoToolkit.GetDistance(topLeft, otherPt) <
                GeoToolkit.GetDistance(br, otherPt))
            {
                // Example: rect X=10, Y=10, Width=80, Height=20 with otherPt (0,50); the top-left
                // corner is nearer, so the result is (12,20); otherPt (95,50) would give (88,20).
                return new Point(topLeft.X + 2, dy);
            }
            else
            {
                return new Point(br.X - 2, dy);
            }
        }
        else
        {
            return ExtendClass.EmptyPoint;
        }
    }
    
    /// <summary>
    /// Points inside and outside the text go through the same corner-distance rule.
    /// </summary>
    public override int GetEdgeIndexWhenLogMosPtInShape(Point logicMosPt)
    {
        return GetBorderNoWhenPointOutOfShape(logicMosPt);
    }

    //文本边界点
    public override int GetBorderNoWhenPointOutOfShape(Point scenePt)
    {
               // br is the top-right corner. Since both corners share the top Y, the nearer one
               // depends only on whether the point's X lies left of the text's horizontal centre;
               // a point exactly on that centre line gets 1.
               var rect     = m_textMeta.GetSceneRectangle();
               if (rect != ExtendClass.EmptyRect)
               {
                    //右侧中间
                   var dy = rect.Y + rect.Height / 2;
                   var topLeft = rect.TopLeft;
                   var br = new Point(rect.Right,rect.Top);
                   if (GeoToolkit.GetDistance(topLeft, scenePt) <
                              GeoToolkit.GetDistance(br, scenePt))
                   {
                       return 3;
                   }
                   else
                   {
                       return 1;
                   }
               }
               else
               {
                   // An empty rectangle defaults to the right side.
                   return 1;
               }
              
    }

    //获取文本对象左右两条射线
    public override RayLine[] GetEdgeRayLine()
    {
        // Returns the right side first and then the left, as vertical segments on the rectangle's
        // X edges spanning the corner Y values, with border numbers 1 and 3.
        var rect   = m_textMeta.GetSceneRectangle();
        var ptArry = m_textMeta.GetScenePos(false);
        RayLine[] rayLineArry = new RayLine[2];
        //右侧
        var rightStartPt = new Point(rect.Right, ptArry[1].Y);
        var rightEndPt = new Point(rightStartPt.X, ptArry[2].Y);
        rayLineArry[0] = new RayLine(1, rightStartPt, rightEndPt);
        //左侧
        var leftStartPt = new Point(rect.X, ptArry[0].Y);
        var leftEndPt = new Point(leftStartPt.X, ptArry[3].Y);
        rayLineArry[1] = new RayLine(3, leftStartPt, leftEndPt);

        return rayLineArry;
    }

    public override RayLine GetRayLine(int borderNo, Point scenePt)
    {
        var mosPts = Element.GetScenePos(false);
        if (mosPts.Length == 0) return RayLine.Empty;
        // Rays start at half the height between corners 1 and 2 and run horizontally to X=±10000.
        // Only borders 1 and 3 produce one; other border numbers, and an element with no corners,
        // give RayLine.Empty.
        var hPt = (mosPts[0].X + mosPts[1].X) / 2;
        var vPt = (mosPts[1].Y + mosPts[2].Y) / 2;
        switch (borderNo)
        {
            case 1:
            {
                var rightRayLine_startPt = new Point(mosPts[1].X, vPt);
                var rightRayLine_endPt   = new Point(10000, vPt);
                return new RayLine(1, rightRayLine_startPt, rightRayLine_endPt);
            }
            case 3:
            {
                var leftRayLine_startPt = new Point(mosPts[0].X, vPt);
                var leftRayLine_endPt   = new Point(-10000, vPt);
                return new RayLine(3, leftRayLine_startPt, leftRayLine_endPt);
            }
        }

        return RayLine.Empty;
    }
    
    public override RayLine[] GetRayLines(IShape otherShape, Point scenePt)
    {
        var mosPts = Element.GetScenePos(false);
        var hPt = (mosPts[0].X + mosPts[1].X) / 2;
        // otherShape and scenePt are not used. The right ray, then the left, are returned at half
        // the height between corners 0 and 3.
        var vPt = (mosPts[0].Y + mosPts[3].Y) / 2;
        RayLine[] rayLines = new RayLine[2];
        //rightRayLine
        var rightRayLine_startPt = new Point(mosPts[1].X, vPt);
        var rightRayLine_endPt   = new Point(10000, rightRayLine_startPt.Y);
        rayLines[0] = new RayLine(1, rightRayLine_startPt, rightRayLine_endPt);

        //leftRayLine
        var leftRayLine_startPt = new Point(mosPts[0].X, vPt);
        var leftRayLine_endPt   = new Point(-10000, leftRayLine_startPt.Y);
        rayLines[1] = new RayLine(3, leftRayLine_startPt, leftRayLine_endPt);
        return rayLines;
    }
    
    /// <summary>
    /// src：文本元素
    /// dst:文本文档
    /// </summary>
    public override Point GetRevisePointWhenLogMosPtInShape(Point logicMosPt)
    {
        // Takes the base class's revised point and moves its X onto the edge of the chosen side,
        // keeping the Y the base computed.
        var borderNo = GetEdgeIndexWhenLogMosPtInShape(logicMosPt);
        var pt       = base.GetRevisePointWhenLogMosPtInShape(logicMosPt);
        var rect     = m_textMeta.GetSceneRectangle();
        if (borderNo == 3)
        {
            pt = pt.WithX(rect.X);
        }
        else if (borderNo == 1) pt = pt.WithX(rect.Right);

        return pt;
    }
    
    /// <summary>
    /// 采用场景射线判断是水平还是垂直，然后按照水平和垂直来区别上下左右
    /// </summary>
    public override RayLine GetRayLine(IShape srcShape, Point scenePt)
    {
        var mosPts= Element.GetScenePos(false);
        // The side comes from the element's own GetBorderNo, unlike the integer overload; a result
        // of 0, 2 or any other value gives RayLine.Empty.
        var posIndex = Element.GetBorderNo(scenePt);
        var vPt = (mosPts[0].Y + mosPts[3].Y) / 2;
        switch (posIndex)
        {
            case 1:
            {
                var rightRayLine_startPt = new Point(mosPts[1].X, vPt);
                var rightRayLine_endPt   = new Point(10000, vPt);
                return new RayLine(1, rightRayLine_startPt, rightRayLine_endPt);
            }
            case 3:
            {
                var leftRayLine_startPt = new Point(mosPts[0].X, vPt);
                var leftRayLine_endPt   = new Point(-10000, vPt);
                return new RayLine(3, leftRayLine_startPt, leftRayLine_endPt);
            }
        }

        return RayLine.Empty;
    }
    
    
    /// <summary>
    /// 根据线的出射方向获取射线，另一端必须为自身的线
    /// </summary>
    public override RayLine GetParallelLine(RayLine outLine)
    {
        if (outLine == null) return RayLine.Empty;
        var scenePts = Element.GetScenePos(false);
        // A detour is built only when the text's parent is an IShape. It lies 20 units above or
        // below the parent's corners, chosen by whether the outgoing ray ends at a positive Y.
        if (m_textMeta != null && m_textMeta.Parent is IShape shape)
        {
            var mos = shape.GetScenePos(false);
            switch (outLine.BorderNo)
            {
                case 1:
                {
                   
                    if (outLine.EndPoint.Y > 0)
                    {
                        //下
                        var startPt = new Point(outLine.StartPoint.X, mos[2].Y + 20);
                        var endPt   = new Point(-10000, startPt.Y);
                        return new RayLine(2, startPt, endPt);
                    }
                    else
                    {
                        //上
                        var startPt = new Point(outLine.StartPoint.X, mos[1].Y - 20);
                        var endPt   = new Point(-10000, startPt.Y);
                        return new RayLine(0, startPt, endPt);
                    }
                }
                // From the left side the detour runs right to X=10000, offset from the parent's
                // corner 3 when below or corner 0 when above.
                case 3:
                {
                    if (outLine.EndPoint.Y > 0)
                    {
                        //下
                        var startPt = new Point(outLine.StartPoint.X, mos[3].Y + 20);
                        var endPt   = new Point(10000, startPt.Y);
                        return new RayLine(2, startPt, endPt);
                    }
                    else
                    {
                        //上
                        var startPt = new Point(outLine.StartPoint.X, mos[0].Y - 20);
                        var endPt   = new Point(10000, startPt.Y);
                        return new RayLine(0, startPt, endPt);
                    }
                }
            }
        }

        return RayLine.Empty;
    }
    
    //根据该射线获取垂直的射线
    public override RayLine GetOutLineOtherLine(RayLine      parallelLine)
    {
        // Turns a horizontal detour from GetParallelLine into a vertical ray 20 units beyond the
        // text's own corners. The exact test against 10000 matches the end X that GetParallelLine
        // assigns.
        if (!(Element is IShape tempEle)) return RayLine.Empty;
        if (m_textMeta != null && m_textMeta.Parent is IShape shape)
        {
            var scenePts = tempEle.GetScenePos(false);
            var mos      = shape.GetScenePos(false);
            switch (parallelLine.BorderNo)
            {
                case 0:
                {
                   
                    if (parallelLine.EndPoint.X == 10000)
                    {
                        //右
                        var startPt = new Point(scenePts[1].X+20, parallelLine.EndPoint.Y);
                        var endPt   = new Point(startPt.X, 10000);
                        return new RayLine(1, startPt, endPt);
                    }
                    else
                    {
                        //左
                        var startPt = new Point(scenePts[0].X-20, parallelLine.EndPoint.Y);
                        var endPt   = new Point(startPt.X, 10000);
                        return new RayLine(3, startPt, endPt);
                    }
                }
                case 2:
                {
                    if (parallelLine.EndPoint.X == 10000)
                    {
                        //右
                        var startPt = new Point(scenePts[2].X+20, parallelLine.EndPoint.Y);
                        var endPt   = new Point(startPt.X, -10000);
                        return new RayLine(1, startPt, endPt);
                    }
                    else
                    {
                        //左
                        var startPt = new Point(scenePts[3].X-20, parallelLine.EndPoint.Y);
                        var endPt   = new Point(startPt.X, -10000);
                        return new RayLine(3, startPt, endPt);
                    }
                }
            }
        }

        return RayLine.Empty;
    }
}
