/*
 * Computes the rays a connecting line may follow when one end sits on a port, a shape that can
 * have an attached element and lies on one of that element's borders. Border numbers 0 to 3 are
 * top, right, bottom and left. Corner points are read in the order top-left, top-right,
 * bottom-right, bottom-left. GetRayLines and GetOutLine leave the port outward from its border.
 * GetParallelLine and GetOppsiteLine then take the previous step's ray and route around the
 * attached element. When the attached element encloses the other shape, or the port's parent is a
 * canvas, the port's border is treated as its opposite side.
 */
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;

namespace MelveRel.DiagramMap.Core.Model.Line.Infer.Moving.Implement;

public class PortCrossInfer:CrossInfer
{
    /// <summary>
    /// The same object passed to the base constructor, kept under its port interface so its
    /// BorderNo can be read.
    /// </summary>
    public IPort Port { get; set; }
    
    public PortCrossInfer(Model.Shape.Port port):base(port)
    {
        Port = port;
    }

    public override bool AllowChangedConnPoint => false;

    /// <summary>
    /// Returns a single edge of the port's own rectangle: the one on its border, flipped when the
    /// attached element encloses the other shape.
    /// </summary>
    public override RayLine[] GetEdgeLine(IShape otherShape)
    {
        int borderNo=GetBorderNo(otherShape,Port.BorderNo);
        var inlineElemLine = GetEdgeLine(borderNo);
        return [inlineElemLine];
    }

    /// <summary>
    /// Flips the border with (b+2)%4 when the attached element's scene rectangle fully contains the
    /// other shape, so top 0 becomes bottom 2 and left 3 becomes right 1. With no attached element,
    /// the border comes back unchanged.
    /// </summary>
    private int GetBorderNo(IShape otherShape,int borderNo)
    {
        if ((Shape.AttachElem!=null)&&Shape.AttachElem.GetSceneRectangle().Contains(otherShape.GetSceneRectangle()))
        {
            borderNo = (borderNo + 2) % 4;
        }

        return borderNo;
    }
    
    /// <summary>
    /// Maps a border number to the edge between consecutive corners, from 0 (points[0] to
    /// points[1]) round to 3 (points[3] back to points[0]). Any other number gives RayLine.Empty.
    /// </summary>
    private RayLine GetEdgeLine(int borderNo)
    {
        var points = Shape.GetScenePos(false);
        switch (borderNo)
        {
            case 0:
                return new RayLine(0,points[0], points[1]);
            case 1:
                return new RayLine(1,points[1], points[2]);
            case 2:
                return new RayLine(2,points[2], points[3]);
            case 3:
                return new RayLine(3,points[3], points[0]);
            default:
                return RayLine.Empty;
        }
    }

    /// <summary>
    /// A port offers exactly one border, its own BorderNo.
    /// </summary>
    public override int[] GetBorderNo()
    {
        return [Port.BorderNo];
    }
    
    /// <summary>
    /// With oppsite set this returns RayLine.Empty. Otherwise the ray comes from the base class,
    /// after a port on a canvas has had its endpoint's BorderNo switched to the opposite side.
    /// </summary>
    public override  RayLine GetRayLine(IShape otherShape,IEndPoint ep, bool oppsite = false)
    {
        if (!oppsite)
        {
            int borderNo = Port.BorderNo;
            if (((IShape)Port).Parent is Model.Shape.Canvas)
            {
                // Example: a canvas port on border 1 (right) gives border 3 (left). The endpoint
                // is updated through the diagram only when its stored value differs.
                borderNo = (borderNo + 2) % 4;
                if (ep.BorderNo != borderNo)
                {
                    ep.Line.Diagram.UpdateValue(ep.Line, ep, "BorderNo", borderNo, false);
                }
            }

            return base.GetRayLine(otherShape,ep);
        }

        return RayLine.Empty;
    }
    
    /// <summary>
    /// Nothing in the loop depends on i, so every pass adds the same ray from the middle of the
    /// requested side and the list holds lineCount identical rays. A lineCount of zero or less, or
    /// a border outside 0 to 3, yields an empty list.
    /// </summary>
    public override List<RayLine> GetRayLines(IShape otherShape,int borderNo, int lineCount)
    {
        List<RayLine> result=new List<RayLine>();
        var points = Shape.GetScenePos(false);
        for (int i = 0; i < lineCount; i++)
        {
            Avalonia.Point startPoint, endPoint;
            switch (borderNo)
            {
                case 3:
                    //左
                    startPoint=new Avalonia.Point(points[0].X,(points[0].Y+points[3].Y)/2);
                    // The ±10000 coordinate is the far end, making a long ray that leaves the side
                    // outward.
                    endPoint=new Avalonia.Point(-10000d,startPoint.Y);
                    break;
                case 1:
                    //右
                    startPoint=new Avalonia.Point(points[1].X,(points[0].Y+points[3].Y)/2);
                    endPoint=new Avalonia.Point(10000d,startPoint.Y);
                    break;
                case 0:
                    //上
                    startPoint=new Avalonia.Point((points[0].X+points[1].X)/2,points[0].Y);
                    endPoint=new Avalonia.Point(startPoint.X,-10000d);
                    break;
                case 2:
                    //下
                    startPoint=new Avalonia.Point((points[0].X+points[1].X)/2,points[2].Y);
                    endPoint=new Avalonia.Point(startPoint.X,10000d);
                    break;
                default:
                    startPoint = ExtendClass.EmptyPoint;
                    endPoint = ExtendClass.EmptyPoint;
                    break;
            }

            if (startPoint != ExtendClass.EmptyPoint)
            {
                result.Add(new RayLine(borderNo,startPoint,endPoint));
            }
        }

        return result;
    }


    /// <summary>
    /// Steps m_interval out from the ray's start along the border's outward direction (flipped as
    /// in GetBorderNo). From there it returns two rays running in opposite directions parallel to
    /// the border: the first toward -10000, the second toward +10000.
    /// </summary>
    public override RayLine[] GetOutLine(IShape otherShape,RayLine rayline)
    {
        Avalonia.Point start=rayline.StartPoint, end, extend, fix;
        int borderNo=GetBorderNo(otherShape,Port.BorderNo);
        switch (borderNo)
        {
            case 0:
                //上
                end = new Avalonia.Point(start.X, start.Y-m_interval);
                extend = new Avalonia.Point(-10000d, end.Y);
                fix = new Avalonia.Point(10000d, end.Y);
                break;
            case 2:
                end = new Avalonia.Point(start.X, start.Y + m_interval);
                extend = new Avalonia.Point(-10000d, end.Y);
                fix = new Avalonia.Point(10000d, end.Y);
                break;
            case 1:
                //右
                end = new Avalonia.Point(start.X + m_interval, start.Y);
                extend = new Avalonia.Point(end.X, -10000d);
                fix = new Avalonia.Point(end.X, 10000d);
                break;
            case 3:
                end = new Avalonia.Point(start.X - m_interval, start.Y);
                extend = new Avalonia.Point(end.X, -10000d);
                fix = new Avalonia.Point(end.X, 10000d);
                break;
            default:
                end = ExtendClass.EmptyPoint;
                extend = ExtendClass.EmptyPoint;
                fix = ExtendClass.EmptyPoint;
                break;
        }
        
        if (end != ExtendClass.EmptyPoint)
        {
            RayLine fixme = new RayLine(borderNo,end, extend);
            RayLine outline = new RayLine(borderNo,end, fix);

            return [fixme, outline];
        }
        
        // An unknown border number returns an empty array rather than RayLine.Empty.
        return [];
    }

    /// <summary>
    /// Builds the leg that runs beside the attached element, one interval beyond its left or right
    /// side for top and bottom ports, or beyond its top or bottom for side ports. This uses the
    /// unflipped BorderNo. It returns RayLine.Empty when nothing is attached or the attached
    /// element contains the other shape.
    /// </summary>
    public override RayLine GetParallelLine(IShape otherShape,RayLine outLine)
    {
        var attach = Shape.AttachElem;
        if (attach == null)
            return RayLine.Empty;
         
        if(attach.GetSceneRectangle().Contains(otherShape.GetSceneRectangle()))
        {
            return RayLine.Empty;
        }
        var points = attach.GetScenePos(false);

        switch (Port.BorderNo)
        {
            case 0:
                //上，左右
                int borderNo;
                double xvalue;
                // An out line ending at negative X is the leftward ray of the pair from
                // GetOutLine, so the leg goes left of the attached element with border 3;
                // otherwise it goes right with border 1. Example: attached element spanning X 100
                // to 200, interval 10, leftward out line gives a leg at X 90.
                if (outLine.EndPoint.X < 0)
                {
                    xvalue = points[0].X-m_interval;
                    borderNo = 3;
                }
                else
                {
                    xvalue = points[1].X + m_interval;
                    borderNo = 1;
                }

                var h1 = new Avalonia.Point(xvalue, outLine.StartPoint.Y);
                // A top port's leg starts at the out line's Y and runs downward toward +10000,
                // past the attached element. A bottom port's leg runs upward instead.
                var h2 = new Avalonia.Point(xvalue, 10000d);

                return new RayLine(borderNo,h1, h2);
                
            case 2:
                //下，左右
                if (outLine.EndPoint.X < 0)
                {
                    xvalue = points[0].X-m_interval;
                    borderNo = 3;
                }
                else
                {
                    xvalue = points[1].X + m_interval;
                    borderNo = 1;
                }

                var d1 = new Avalonia.Point(xvalue, outLine.StartPoint.Y);
                var d2 = new Avalonia.Point(xvalue, -10000d);
                return new RayLine(borderNo, d1, d2);
            case 1:
                //右，上下
                double yvalue;
                // Side ports choose the top (border 0) or bottom (border 2) by the sign of the out
                // line's end Y. Their leg runs horizontally toward the port's opposite side.
                if (outLine.EndPoint.Y < 0)
                {
                    yvalue = points[1].Y-m_interval;
                    borderNo = 0;
                }
                else
                {
                    yvalue = points[2].Y + m_interval;
                    borderNo = 2;

                }
                
                var r1 = new Avalonia.Point(outLine.StartPoint.X, yvalue);
                var r2 = new Avalonia.Point(-10000d, yvalue);
                
                return new RayLine(borderNo, r1, r2);
            case 3:
                //左，上下
                if (outLine.EndPoint.Y < 0)
                {
                    yvalue = points[1].Y-m_interval;
                    borderNo = 0;
                }
                else
                {
                    yvalue = points[2].Y + m_interval;
                    borderNo = 2;

                }
                var l1 = new Avalonia.Point(outLine.StartPoint.X, yvalue);
                var l2 = new Avalonia.Point(10000d, yvalue);
                return new RayLine(borderNo, l1, l2);
        }
        return RayLine.Empty;
    }

    /// <summary>
    /// Builds the leg across the far side of the attached element, one interval beyond it. It
    /// starts at the outer corner on the same side as the parallel line and heads across. The
    /// result carries the border opposite the port, (BorderNo+2)%4.
    /// </summary>
    public override RayLine GetOppsiteLine(RayLine paraLine)
    {
        var attach = Shape.AttachElem;
        if (attach == null)
            return RayLine.Empty;
        var points1= attach.GetScenePos(false);
        Avalonia.Point start, end;
        switch (Port.BorderNo)
        {
            case 0:
                // Any parallel line not on border 3 is treated as the right side here. For side
                // ports, any border other than 0 is treated as the bottom.
                if (paraLine.BorderNo == 3)
                {
                    // Example: top port, attached element from (100, 50) to (200, 150), interval
                    // 10, parallel line on the left. The leg starts at (90, 160) and runs right
                    // toward X 10000.
                    start = new Avalonia.Point(points1[0].X-m_interval, points1[3].Y+m_interval);
                    end=new Avalonia.Point(10000d, start.Y);
                }else
                {
                    start = new Avalonia.Point(points1[1].X+m_interval, points1[3].Y+m_interval);
                    end=new Avalonia.Point(-10000d, start.Y);
                }
                break;
            case 2:
                if (paraLine.BorderNo == 3)
                {
                    start = new Avalonia.Point(points1[0].X-m_interval, points1[0].Y-m_interval);
                    end=new Avalonia.Point(10000d, start.Y);
                }else
                {
                    start = new Avalonia.Point(points1[1].X+m_interval, points1[0].Y-m_interval);
                    end=new Avalonia.Point(-10000d, start.Y);
                }
                break;
            case 1:
                if (paraLine.BorderNo == 0)
                {
                    start = new Avalonia.Point(points1[0].X-m_interval, points1[0].Y-m_interval);
                    end=new Avalonia.Point(start.X, 10000d);
                }else
                {
                    start = new Avalonia.Point(points1[0].X-m_interval, points1[3].Y+m_interval);
                    end=new Avalonia.Point(start.X, -10000d);
                }
                break;
            case 3:
                if (paraLine.BorderNo == 0)
                {
                    start = new Avalonia.Point(points1[1].X+m_interval, points1[0].Y-m_interval);
                    end=new Avalonia.Point(start.X, 10000d);
                }else
                {
                    start = new Avalonia.Point(points1[1].X+m_interval, points1[3].Y+m_interval);
                    end=new Avalonia.Point(start.X, -10000d);
                }
                break;
            default:
                start = ExtendClass.EmptyPoint;
                end = ExtendClass.EmptyPoint;
                break;
        }

        if (start != ExtendClass.EmptyPoint)
            return new RayLine((Port.BorderNo+2)%4, start, end);
        
        return RayLine.Empty;

    }
    
}
