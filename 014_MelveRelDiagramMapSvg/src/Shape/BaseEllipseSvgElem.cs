/*
 * Draws an ellipse filling the shape's bounding box and, as a second element, a line between two
 * points read from the node. The base Split runs first, then SplitComplete adds an optional
 * existLinkSignal flag and the start and end points. GetSvgForamtString places the line output
 * after the ellipse and text.
 */
using MelveRel.DiagramMap.Svg.Common;
using Avalonia;
using Avalonia.Media;
using System;
using static MelveRel.DiagramMap.Svg.Base.ExtendClass;
using System.Globalization;

namespace MelveRel.DiagramMap.Svg.Shape
{
    public class BaseEllipseSvgElem : MetaClassSvgElem
    {
        /// <summary>
        /// 关联缩放关系：如果存在关联图元时，需要考虑图元的缩放问题
        /// </summary>
        public bool ExistLinkSignal { get; set; }
        private Point Start { get; set; }
        private Point End { get; set; }
        /// <summary>
        /// Runs as the last step of Split, after the base class has read geometry, border and fill.
        /// </summary>
        protected override void SplitComplete()
        {
            base.SplitComplete();
            string linkSignal = Node.GetAttribute("existLinkSignal");
            // If the attribute is missing or is not "true" or "false", ExistLinkSignal keeps its
            // previous value.
            if (!string.IsNullOrEmpty(linkSignal))
            {
                if (bool.TryParse(linkSignal, out bool result))
                {
                    ExistLinkSignal = result;
                }
            }     
            Start = AnalysisPoint(Node.GetAttribute("start"));
            End = AnalysisPoint(Node.GetAttribute("end"));
        }

        private Rect AnalysisRect(string rect)
        {
            string[] info = rect.Split(',');
            if (info.Length == 4)
            {
                double.TryParse(info[0], out double x);
                double.TryParse(info[1], out double y);
                double.TryParse(info[2], out double w);
                double.TryParse(info[3], out double h);
                Rect rc = new Rect(x, y, w, h);
                return rc;
            }
            else
            {
                return EmptyRect;
            }
        }
        protected override string GetSvgShapeString()
        {
            string value = "<ellipse ";

            // The center is the middle of the box and the radii are half the sides. For Location
            // (10,10) and size 40×20, this gives cx 30, cy 20, rx 20, ry 10.
            double x = Location.X + Width / 2;
            double y = Location.Y + Height / 2;
            value = value + "cx=\"" + x.ToString(CultureInfo.InvariantCulture) + "\" cy=\"" + y.ToString(CultureInfo.InvariantCulture) + "\"" + " rx=\"" + (Width / 2).ToString(CultureInfo.InvariantCulture) + "\"" + " ry=\"" + (Height / 2).ToString(CultureInfo.InvariantCulture) + "\" ";
            return value;
        }

        protected override string FormOtherNode(out string defs)
        {
            defs = String.Empty;
            // The line element gets the same stroke attributes as a border, whatever IsDrawBorder
            // says, and adds no definitions.
            string value = GetLineSvgFormat(Start, End) + GetBorderStyle() + "/>";
            return value;
        }

    }
}
