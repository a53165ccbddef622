/*
 * Builds the five-point outline of an accept-event action, reusing the send-event base class and
 * replacing only its point list; the notch cuts inward at half the height, on the right edge when
 * m_facingRight is set and on the left edge otherwise.
 */
using Avalonia;
using System.Collections.Generic;

namespace MelveRel.DiagramMap.Svg.Shape
{
    //接受事件的动作，在业务顺序图中功能和状态有关，但形状和连接线很像发送事件的动作
    //因之使用此类取得其特性
    public class AcceptEventActionSvgElem : SendEventActionSvgElem
    {
        protected override Point[] GetPoints()
        {
            var list = new List<Point>();

            Point A, B, C, D, E;
            if (m_facingRight)
            {
                A = Location;
                B = new Point(Location.X + this.Width, A.Y);
                // With Location (0,0), Width 100, Height 40 and m_arrowWidth 10, C is (90,20), so
                // the right edge bends inward by 10.
                C = new Point(B.X - m_arrowWidth, A.Y + Height / 2);
                D = new Point(B.X, B.Y + Height);
                E = new Point(A.X, D.Y);
            }
            else
            {
                A = Location;
                B = new Point(A.X + this.Width, A.Y);
                C = new Point(B.X, A.Y + this.Height);
                D = new Point(A.X, C.Y);
                E = new Point(A.X + m_arrowWidth, A.Y + Height / 2);
            }

            list.AddRange(new Point[] { A, B, C, D, E });
            return list.ToArray();
        }
    }
}
