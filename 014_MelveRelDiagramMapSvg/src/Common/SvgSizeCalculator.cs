/*
 * Computes the extent of an SVG document's drawn content by loading it as XML and walking every
 * element below the root. CalculateBoundingBox resets the running extents and then calls Visit on
 * each child of the root. Visit recurses, skips definition-only subtrees and passes corner, end
 * and control points to Add, which widens the min and max fields shared by the whole walk. Path
 * data goes through AddPath, which splits it into command letters and numbers and tracks the
 * current point. The extents are instance fields that each call resets first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Xml;

namespace MelveRel.DiagramMap.Svg.Common
{
    /// <summary>
    /// SVG内容的范围
    /// </summary>
    public class SvgSizeInfo
    {
        public double MinX { get; set; }
        public double MinY { get; set; }
        public double MaxX { get; set; }
        public double MaxY { get; set; }
    }

    /// <summary>
    /// 计算SVG文本中图形内容的包围范围（不含 defs、marker、style 等定义部分）
    /// </summary>
    public class SvgSizeCalculator
    {
        /// <summary>
        /// Visit returns before it recurses on these elements, so nothing inside them counts; a
        /// circle inside defs or a path inside a marker is ignored.
        /// </summary>
        private static readonly HashSet<string> s_skipped = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "defs", "marker", "style", "clipPath", "mask", "pattern", "linearGradient", "radialGradient", "symbol", "title", "desc", "metadata"
        };

        /// <summary>
        /// Matches signed decimals with an optional exponent. Numbers uses it to read "10px" as 10
        /// and to split a points list like "0,0 5,-2" into four values.
        /// </summary>
        private static readonly Regex s_number = new Regex(@"[-+]?(?:\d+\.?\d*|\.\d+)(?:[eE][-+]?\d+)?", RegexOptions.Compiled);

        private double m_minX;
        private double m_minY;
        private double m_maxX;
        private double m_maxY;
        /// <summary>
        /// This flag is false until the first point arrives, so Add seeds min and max from that
        /// point instead of comparing against the zeros. Content lying wholly at negative
        /// coordinates is therefore not stretched to the origin.
        /// </summary>
        private bool m_any;

        /// <summary>
        /// 计算包围范围；文本无法解析或没有图形时各值为0
        /// </summary>
        public SvgSizeInfo CalculateBoundingBox(string svgText)
        {
            m_any = false;
            m_minX = m_minY = m_maxX = m_maxY = 0;

            if (!string.IsNullOrWhiteSpace(svgText))
            {
                var doc = new XmlDocument();
                try
                {
                    doc.LoadXml(svgText);
                }
                catch (XmlException)
                {
                    // Malformed XML leaves all four values at 0, the same result as a document
                    // with no shapes.
                    doc = null;
                }
                if (doc?.DocumentElement != null)
                {
                    // The root's own attributes, such as width, height or viewBox, are not
                    // counted; only its descendants are.
                    foreach (XmlNode child in doc.DocumentElement.ChildNodes)
                    {
                        if (child is XmlElement ele) Visit(ele);
                    }
                }
            }

            return new SvgSizeInfo { MinX = m_minX, MinY = m_minY, MaxX = m_maxX, MaxY = m_maxY };
        }

        private void Visit(XmlElement ele)
        {
            string name = ele.LocalName;
            if (s_skipped.Contains(name)) return;

            switch (name)
            {
                case "rect":
                case "image":
                case "foreignObject":
                case "svg":
                case "use":
                    {
                        double x = Num(ele, "x");
                        double y = Num(ele, "y");
                        Add(x, y);
                        // A missing width or height reads as 0, so the second point equals the
                        // first. For use, only its own box counts and not the content it refers
                        // to.
                        Add(x + Num(ele, "width"), y + Num(ele, "height"));
                        // 嵌套的svg自成坐标系，不再深入
                        if (name == "svg") return;
                        break;
                    }
                case "circle":
                    {
                        double cx = Num(ele, "cx");
                        double cy = Num(ele, "cy");
                        double r = Num(ele, "r");
                        Add(cx - r, cy - r);
                        // For example, cx=10, cy=20 and r=5 add the corners (5,15) and (15,25).
                        Add(cx + r, cy + r);
                        break;
                    }
                case "ellipse":
                    {
                        double cx = Num(ele, "cx");
                        double cy = Num(ele, "cy");
                        double rx = Num(ele, "rx");
                        double ry = Num(ele, "ry");
                        Add(cx - rx, cy - ry);
                        Add(cx + rx, cy + ry);
                        break;
                    }
                case "line":
                    Add(Num(ele, "x1"), Num(ele, "y1"));
                    Add(Num(ele, "x2"), Num(ele, "y2"));
                    break;
                case "polyline":
                case "polygon":
                    {
                        var nums = Numbers(ele.GetAttribute("points"));
                        // Values are taken in x,y pairs, and a trailing odd value is dropped: "0,0
                        // 10,5 7" adds only (0,0) and (10,5).
                        for (int i = 0; i + 1 < nums.Count; i += 2)
                            Add(nums[i], nums[i + 1]);
                        break;
                    }
                case "path":
                    AddPath(ele.GetAttribute("d"));
                    break;
                case "text":
                case "tspan":
                    // Only the anchor point counts, not the extent of the glyphs. Without x or y
                    // the element adds nothing, but its children are still visited below.
                    if (ele.HasAttribute("x") || ele.HasAttribute("y"))
                        Add(Num(ele, "x"), Num(ele, "y"));
                    break;
            }

            foreach (XmlNode child in ele.ChildNodes)
            {
                if (child is XmlElement c) Visit(c);
            }
        }

        /// <summary>
        /// 路径的各个端点与控制点（M L H V C S Q T A Z，大小写均可）
        /// </summary>
        private void AddPath(string d)
        {
            if (string.IsNullOrEmpty(d)) return;
            var tokens = Regex.Matches(d, @"[MmLlHhVvCcSsQqTtAaZz]|[-+]?(?:\d+\.?\d*|\.\d+)(?:[eE][-+]?\d+)?");
            // The command starts as M, so numbers that come before any command letter are read as
            // an absolute moveto.
            char cmd = 'M';
            double cx = 0, cy = 0, startX = 0, startY = 0;
            var args = new List<double>();

            void Flush()
            {
                bool rel = char.IsLower(cmd);
                char c = char.ToUpperInvariant(cmd);
                // size is the number of arguments one repeat of the command consumes; commands
                // that repeat take the next group of the same size.
                int size = c switch
                {
                    'M' or 'L' or 'T' => 2,
                    'H' or 'V' => 1,
                    'C' => 6,
                    'S' or 'Q' => 4,
                    'A' => 7,
                    _ => 0,
                };
                // Z, and any letter not in the table, has no arguments, so numbers collected after
                // it are discarded.
                if (size == 0)
                {
                    args.Clear();
                    return;
                }
                int i = 0;
                // A trailing group with fewer values than size is discarded. For example, "L 1 2
                // 3" draws to (1,2) and drops the 3.
                while (i + size <= args.Count)
                {
                    // ox and oy are re-read on every repeat, so each relative group is offset from
                    // the endpoint of the previous one, not from where the command began.
                    double ox = rel ? cx : 0;
                    double oy = rel ? cy : 0;
                    switch (c)
                    {
                        case 'H':
                            cx = ox + args[i];
                            break;
                        case 'V':
                            cy = oy + args[i];
                            break;
                        case 'A':
                            // For an arc only the endpoint counts, taken from the last two of its
                            // seven values; the radii and the bulge of the curve are not added.
                            cx = ox + args[i + 5];
                            cy = oy + args[i + 6];
                            break;
                        default:
                            // This loop adds the control points of a curve but not its endpoint.
                            // For an absolute C 1 2 3 4 5 6 it adds (1,2) and (3,4), and (5,6)
                            // becomes the current point; for M, L and T the loop does not run.
                            for (int k = 0; k + 1 < size - 1; k += 2)
                                Add(ox + args[i + k], oy + args[i + k + 1]);
                            cx = ox + args[i + size - 2];
                            cy = oy + args[i + size - 1];
                            break;
                    }
                    // H and V add the point with the other coordinate unchanged.
                    Add(cx, cy);
                    // Only the first pair after an M sets the subpath start; later pairs in the
                    // same M group move the current point like a lineto.
                    if (c == 'M' && i == 0)
                    {
                        startX = cx;
                        startY = cy;
                    }
                    i += size;
                }
                args.Clear();
            }

            foreach (Match m in tokens)
            {
                string t = m.Value;
                if (char.IsLetter(t[0]) && t.Length == 1 && t != "e" && t != "E")
                {
                    // A new letter ends the previous command's arguments, so Flush must run under
                    // the old command before cmd changes.
                    Flush();
                    cmd = t[0];
                    if (cmd == 'Z' || cmd == 'z')
                    {
                        // Closing the path returns the current point to the subpath start, so a
                        // relative command after z is measured from there.
                        cx = startX;
                        cy = startY;
                    }
                }
                else if (double.TryParse(t, NumberStyles.Float, CultureInfo.InvariantCulture, out double v))
                {
                    args.Add(v);
                }
            }
            // The last command has no letter after it to trigger Flush, so its arguments are
            // processed here.
            Flush();
        }

        private static double Num(XmlElement ele, string attr)
        {
            var nums = Numbers(ele.GetAttribute(attr));
            // The first number in the attribute is used, or 0 when there is none.
            return nums.Count > 0 ? nums[0] : 0;
        }

        private static List<double> Numbers(string text)
        {
            var list = new List<double>();
            if (string.IsNullOrEmpty(text)) return list;
            foreach (Match m in s_number.Matches(text))
            {
                if (double.TryParse(m.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double v))
                    list.Add(v);
            }
            return list;
        }

        private void Add(double x, double y)
        {
            if (!m_any)
            {
                m_minX = m_maxX = x;
                m_minY = m_maxY = y;
                m_any = true;
                return;
            }
            m_minX = Math.Min(m_minX, x);
            m_minY = Math.Min(m_minY, y);
            m_maxX = Math.Max(m_maxX, x);
            m_maxY = Math.Max(m_maxY, y);
        }
    }
}
