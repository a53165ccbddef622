/*
 * Draws a timer event as a single polygon built from the four corners of the shape's bounding box.
 */
using Avalonia;
using System.Globalization;

namespace MelveRel.DiagramMap.Svg.Shape
{
    /// <summary>
    /// 定时事件类
    /// </summary>
    public class TimeEventSvgElem : BaseShapeSvgElem
    {
        protected override string GetSvgShapeString()
        {
            string svgShape = "<polygon points=\"";

            Point leftTop = Location;
            Point rightTop = new Point(leftTop.X + Width, leftTop.Y);
            Point rightBottom = new Point(rightTop.X, rightTop.Y + Height);
            Point leftBottom = new Point(leftTop.X, rightBottom.Y);

            // The order runs top-left, top-right, bottom-left, bottom-right, so the edges cross on
            // the diagonals and form two triangles meeting at the center. For Location (0,0) and
            // size 20x30 the points are "0,0 20,0 0,30 20,30".
            Point[] pts = new Point[] { leftTop, rightTop, leftBottom, rightBottom };
            string svgPoints = string.Empty;

            for (int index = 0; index < pts.Length; index++)
            {
                if (index == pts.Length - 1)
                {
                    svgPoints += pts[index].X.ToString(CultureInfo.InvariantCulture) + "," + pts[index].Y.ToString(CultureInfo.InvariantCulture) + "\" ";
                }
                else
                {
                    svgPoints += pts[index].X.ToString(CultureInfo.InvariantCulture) + "," + pts[index].Y.ToString(CultureInfo.InvariantCulture) + " ";
                }
            }
            return svgShape + svgPoints;
        }
    }
}
