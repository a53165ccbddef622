/*
 * Places a straight-line endpoint on a text element: the end sits 2 units inside the text's left
 * or right edge at half its height, on the side whose top corner is nearer to the reference point.
 * While the line is being drawn, the reference is the pointer position. For an existing line it is
 * the line's first or last key point, the centre of the other end's element, or a free other end's
 * position. An empty scene rectangle or a missing other end yields ExtendClass.EmptyPoint.
 */
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using Avalonia;

namespace MelveRel.DiagramMap.Core.Model.Line.Infer.Creating.Implement;

public class TextStraightInfer : BaseStraightInfer
{
    private ITextMeta      m_textMeta;

    public TextStraightInfer(IElement ele):base(ele)
    {
        m_textMeta = ele as ITextMeta;
    }

    public override Point GetTempCrossPoint(IDiagram dgm,IEndPoint tempEp, Point point)
    {
       return GetCrossPoint(point);
    }

    /// <summary>
    /// Same computation as the private GetCrossPoint in TextRectangularInfer: the nearer top corner
    /// decides the side, then the point is inset 2 units at half height.
    /// </summary>
    private Point GetCrossPoint(Point otherPt)
    {
        var rect = m_textMeta.GetSceneRectangle();
        if (rect != ExtendClass.EmptyRect)
        {
            //右侧中间
            var dy = rect.Y + rect.Height / 2;
            var topLeft = rect.TopLeft;
            var br = new Point(rect.Right,rect.Top);
            if (GeoToolkit.GetDistance(topLeft, otherPt) <
                       GeoToolkit.GetDistance(br, otherPt))
            {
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
    
    public override Point GetCrossPoint(IDiagram dgm,IEndPoint ep, bool realValue = true)
    {
        Point otherPt = ExtendClass.EmptyPoint;
        var otherEp = ep.GetOtherEndPoint();
        if (otherEp == null) return ExtendClass.EmptyPoint;
        if (otherEp != null && otherEp.AttachElem==null)
        {
            otherPt = otherEp.GetCrossPoint(false, false);
        }
        else
        {
            //优先从当前线对象获取拐点
            var pts = ep.Line.GetKeyPoints();
            // An input end uses the first key point and any other end the last; with no key
            // points, the centre of the element attached to the other end is used.
            if (pts.Length != 0)
            {
                if (ep.IsInput)
                    otherPt = pts[0];
                else
                    otherPt = pts[^1];
            }
            else
            {
                otherPt = otherEp.AttachElem.GetCenterPoint(otherEp);
            }
        }

        var src  = GetCrossPoint(otherPt);

        return src;
    }
}
