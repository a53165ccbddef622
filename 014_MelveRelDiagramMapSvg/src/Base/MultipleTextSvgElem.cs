/*
 * Base for SVG shapes and lines that carry several texts. InitParam stores the element node, ID
 * and base type ID and then calls the subclass's Split. Split reads attributes through the
 * protected Analysis helpers and, through AnalysisTextSvgElem, builds one text unit per attached
 * text node into TextElems. Attached texts are found by scanning the document root's direct
 * children, not the element's own subtree. For output, the Get...String and Get...SvgFormat
 * helpers return attribute and element fragments that end in a space, ready to be joined;
 * GetTextSvgString renders the visible texts.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Xml;

using Avalonia;

using MelveRel.DiagramMap.Svg.Common;
using MelveRel.DiagramMap.Svg.Line;
using MelveRel.DiagramMap.Svg.Shape;
using MelveRel.DiagramMap.Svg.Text;
using System.Globalization;

namespace MelveRel.DiagramMap.Svg.Base
{
    /// <summary>
    /// 带多个文本的SVG图元基类（图形和连接线）。InitParam 记下图元节点后由 Split 解析，
    /// 图元的附属文本是图文件中 mapType 为 GetTextMapType()、attachID 为本图元ID的 element 节点
    /// </summary>
    public abstract class MultipleTextSvgElem
    {
        /// <summary>
        /// Created on the first read of TextElems, so callers never see a null list.
        /// </summary>
        private List<BaseTextSvgElem> m_textElems;

        /// <summary>
        /// 图元节点
        /// </summary>
        public XmlElement Node { get; private set; }

        /// <summary>
        /// 图元ID
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// 基础类型ID
        /// </summary>
        public string BaseTypeID { get; private set; }

        /// <summary>
        /// 是否可见，不可见的文本不输出
        /// </summary>
        public bool Visible { get; set; } = true;

        /// <summary>
        /// 提示框类型
        /// </summary>
        public TipsFrameType TipsFrameType { get; set; } = TipsFrameType.None;

        /// <summary>
        /// 不填充的图形是否写出透明填充（SVG中未写 fill 的图形按黑色填充）
        /// </summary>
        public static bool AllowWriteFillIsWhenIsFillFalse { get; set; } = true;

        /// <summary>
        /// 图元的文本集合
        /// </summary>
        public List<BaseTextSvgElem> TextElems
        {
            get
            {
                if (m_textElems == null) m_textElems = new List<BaseTextSvgElem>();
                return m_textElems;
            }
        }

        /// <summary>
        /// 初始化参数并解析节点
        /// </summary>
        public void InitParam(XmlElement node, string id, string baseTypeID)
        {
            Node = node;
            ID = id;
            BaseTypeID = baseTypeID;
            // ID and BaseTypeID are assigned before Split because GetTextNodes matches attachID
            // against ID. With a null node nothing is parsed and the properties keep their
            // defaults.
            if (Node != null) Split();
        }

        /// <summary>
        /// 拆分节点
        /// </summary>
        protected abstract void Split();

        /// <summary>
        /// 附属文本的 mapType
        /// </summary>
        protected abstract string GetTextMapType();

        /// <summary>
        /// 获取SVG格式字符串，defs 为需要放入 defs 节点的定义
        /// </summary>
        public abstract string GetSvgForamtString(out string defs);

        #region 解析
        /// <summary>
        /// 解析提示框类型（tipsType）
        /// </summary>
        protected void AnalysisTipsFrameType()
        {
            string str = Node.GetAttribute("tipsType");
            // A missing or non-numeric tipsType leaves the current value, which is None by
            // default.
            if (!string.IsNullOrEmpty(str) && int.TryParse(str, out int value))
            {
                TipsFrameType = (TipsFrameType)value;
            }
        }

        /// <summary>
        /// 解析可见性（visible），缺失或无法解析时不变
        /// </summary>
        protected void AnalysisVisible()
        {
            string str = Node.GetAttribute("visible");
            if (!string.IsNullOrEmpty(str) && bool.TryParse(str, out bool value))
            {
                Visible = value;
            }
        }

        /// <summary>
        /// 解析附属文本，全部加入 TextElems 后调用 AnalysisTextSvgElemComplete。
        /// 自动换行且不自动调整大小时用自动换行文本，否则用普通文本
        /// </summary>
        protected void AnalysisTextSvgElem(bool autoSize, bool autoWrap)
        {
            // Texts are added in document order, not by their index attribute, and are appended
            // after any units already in TextElems.
            foreach (XmlElement textNode in GetTextNodes())
            {
                BaseTextSvgElem textElem;
                // Only wrapping without auto-size needs the wrap-aware unit, which takes its
                // alignment from the node's horAlign. Every other combination uses a plain text
                // unit.
                if (autoWrap && !autoSize)
                    textElem = new AutoWrapTextSvgElem(GetTextAlignStyle(textNode));
                else
                    textElem = new BaseTextSvgElem();
                InitTextSvgElem(textElem, textNode);
                TextElems.Add(textElem);
            }
            // Runs once, after every text unit of this call exists, so an override sees the
            // complete TextElems.
            AnalysisTextSvgElemComplete();
        }

        /// <summary>
        /// 文本单元创建后
        /// </summary>
        protected virtual void AnalysisTextSvgElemComplete()
        {
        }

        /// <summary>
        /// 由主文本节点（index 最小者）新建一个文本单元；没有附属文本时返回 null
        /// </summary>
        protected BaseTextSvgElem GetTextSvgElem()
        {
            // OrderBy is stable, so among nodes with equal index, or with none (read as 0), the
            // first in document order wins. The new unit is not added to TextElems.
            XmlElement mainNode = GetTextNodes().OrderBy(GetTextIndex).FirstOrDefault();
            if (mainNode == null) return null;
            var textElem = new BaseTextSvgElem();
            InitTextSvgElem(textElem, mainNode);
            return textElem;
        }

        /// <summary>
        /// 附属于本图元的文本节点，按文档顺序
        /// </summary>
        private List<XmlElement> GetTextNodes()
        {
            var list = new List<XmlElement>();
            XmlElement root = Node?.OwnerDocument?.DocumentElement;
            // Without a document root or an ID no text can be matched, so the result is an empty
            // list.
            if (root == null || string.IsNullOrEmpty(ID)) return list;
            string mapType = GetTextMapType();
            foreach (XmlNode child in root.ChildNodes)
            {
                // Only direct children of the root are tested, and the element itself is skipped
                // even if it matches. Example: with mapType "T" and ID "s1", a child <element
                // mapType="T" attachID="s1"> is taken.
                if (child is XmlElement ele && ele != Node && ele.Name == "element"
                    && ele.GetAttribute("mapType") == mapType && ele.GetAttribute("attachID") == ID)
                {
                    list.Add(ele);
                }
            }
            return list;
        }

        private static int GetTextIndex(XmlElement textNode)
        {
            // A missing or unparsable index yields 0, because TryParse sets its out value to 0 on
            // failure.
            int.TryParse(textNode.GetAttribute("index"), out int index);
            return index;
        }

        /// <summary>
        /// 水平对齐（horAlign，缺省为居中）对应的换行文本对齐方式
        /// </summary>
        private static TextAlignStyle GetTextAlignStyle(XmlElement textNode)
        {
            string str = textNode.GetAttribute("horAlign");
            // Center, a missing attribute and any non-numeric text all fall through to centered
            // alignment.
            if (int.TryParse(str, out int value))
            {
                switch ((StringAlignment)value)
                {
                    case StringAlignment.Near:
                        return TextAlignStyle.Left;
                    case StringAlignment.Far:
                        return TextAlignStyle.Right;
                }
            }
            return TextAlignStyle.Center;
        }

        private void InitTextSvgElem(BaseTextSvgElem textElem, XmlElement textNode)
        {
            // 文本与所属图形使用同一生成器和图片路径
            if (this is BaseShapeSvgElem shape)
            {
                // These are copied before InitParam, so they are already set when the text node is
                // parsed.
                textElem.SvgCreateor = shape.SvgCreateor;
                textElem.ImageURL = shape.ImageURL;
                textElem.ImageSavePath = shape.ImageSavePath;
            }
            textElem.InitParam(textNode, textNode.GetAttribute("id"), textNode.GetAttribute("baseTypeID"));
        }

        /// <summary>
        /// 解析节点的 rect 属性：四个数 "x,y,w,h" 为矩形；点列 "x y,x y,..." 时取前三个点构成的矩形。
        /// 缺失或格式不对时返回 EmptyRect
        /// </summary>
        protected Rect AnalysisRect(XmlElement node)
        {
            string rect = node?.GetAttribute("rect");
            if (string.IsNullOrEmpty(rect)) return ExtendClass.EmptyRect;
            string[] info = rect.Split(',');
            // The space test tells the two layouts apart. "10,20,100,50" is four plain numbers.
            // "10 20,110 20,110 70,10 70" also splits into four parts, but each part holds a
            // space, so it is read as points. An unparsable number in the first form becomes 0.
            if (info.Length == 4 && info.All(s => !s.Trim().Contains(' ')))
            {
                double.TryParse(info[0], out double x);
                double.TryParse(info[1], out double y);
                double.TryParse(info[2], out double w);
                double.TryParse(info[3], out double h);
                return new Rect(x, y, w, h);
            }
            Point[] pts = ParsePointList(rect);
            if (pts.Length >= 3)
            {
                // The first three points are taken as top-left, top-right and bottom-right. Width
                // is the second X minus the first, and height is the third Y minus the second. For
                // the point list above this gives Rect(10,20,100,50).
                return new Rect(pts[0].X, pts[0].Y, pts[1].X - pts[0].X, pts[2].Y - pts[1].Y);
            }
            return ExtendClass.EmptyRect;
        }

        /// <summary>
        /// 节点 rect 属性中的边界点：矩形给出左上、右上、右下、左下四个角，点列则原样给出
        /// </summary>
        protected Point[] GetBorderPoints(XmlElement node)
        {
            string rect = node?.GetAttribute("rect");
            if (string.IsNullOrEmpty(rect)) return new Point[0];
            string[] info = rect.Split(',');
            // This uses the same layout test as AnalysisRect. Only the four-number form is
            // expanded into corners, clockwise from top-left.
            if (info.Length == 4 && info.All(s => !s.Trim().Contains(' ')))
            {
                Rect rc = AnalysisRect(node);
                return new Point[] { rc.TopLeft, rc.TopRight, rc.BottomRight, rc.BottomLeft };
            }
            // A point list is returned as written, with however many valid points it has, even
            // fewer than three.
            return ParsePointList(rect);
        }

        /// <summary>
        /// 解析 "x,y" 形式的点，格式不对时返回 EmptyPoint
        /// </summary>
        protected Point AnalysisPoint(string str)
        {
            if (string.IsNullOrEmpty(str)) return ExtendClass.EmptyPoint;
            string[] xy = str.Split(',');
            // Exactly two comma-separated numbers are required; "3" or "3,4,5" yields EmptyPoint.
            if (xy.Length == 2 && double.TryParse(xy[0], out double x) && double.TryParse(xy[1], out double y))
            {
                return new Point(x, y);
            }
            return ExtendClass.EmptyPoint;
        }

        /// <summary>
        /// 解析点列："x,y;x,y;..." 或 "x y,x y,..."，格式不对的点被跳过
        /// </summary>
        protected List<Point> AnalysisPoints(string str)
        {
            var list = new List<Point>();
            if (string.IsNullOrEmpty(str)) return list;
            // A semicolon selects the "x,y;x,y" form. For example, "1,2;3,4" gives (1,2) and
            // (3,4), and a malformed entry such as "5" is dropped while the rest are kept.
            if (str.Contains(';'))
            {
                foreach (string item in str.Split(';'))
                {
                    string[] xy = item.Split(',');
                    if (xy.Length == 2 && double.TryParse(xy[0], out double x) && double.TryParse(xy[1], out double y))
                        list.Add(new Point(x, y));
                }
            }
            else
            {
                list.AddRange(ParsePointList(str));
            }
            return list;
        }

        private static Point[] ParsePointList(string str)
        {
            var list = new List<Point>();
            foreach (string item in str.Split(','))
            {
                // RemoveEmptyEntries lets repeated spaces separate X and Y, so " 1  2" still
                // parses. Entries without exactly two numbers are skipped.
                string[] xy = item.Trim().Split(' ', System.StringSplitOptions.RemoveEmptyEntries);
                if (xy.Length == 2 && double.TryParse(xy[0], out double x) && double.TryParse(xy[1], out double y))
                    list.Add(new Point(x, y));
            }
            return list.ToArray();
        }
        #endregion

        #region SVG格式
        /// <summary>
        /// 全部可见文本的SVG，以换行分隔；没有时返回 null
        /// </summary>
        public virtual string GetTextSvgString()
        {
            string str = null;
            foreach (BaseTextSvgElem text in TextElems)
            {
                // Invisible texts and texts that render to an empty string are left out.
                if (!text.Visible) continue;
                string textStr = text.GetSvgForamtString(out string defs);
                if (string.IsNullOrEmpty(textStr)) continue;
                // For the first text, str and the separator expression are both null, so no
                // leading newline is written. Later texts are joined with one newline.
                str += (str == null ? null : "\n") + textStr;
            }
            return str;
        }

        /// <summary>
        /// 本图元的ID属性
        /// </summary>
        protected string GetIDString()
        {
            if (string.IsNullOrEmpty(ID)) return string.Empty;
            // Escape turns XML-special characters into entities so the attribute value stays
            // well-formed. The trailing space lets the next attribute follow directly.
            return "id=\"" + SecurityElement.Escape(ID) + "\" ";
        }

        /// <summary>
        /// 从属于某图元的部分的归属ID属性
        /// </summary>
        protected string GetBelongIDString(string id)
        {
            if (string.IsNullOrEmpty(id)) return string.Empty;
            return "belongid=\"" + SecurityElement.Escape(id) + "\" ";
        }

        /// <summary>
        /// 未闭合的直线元素，调用者追加样式和 "/&gt;"
        /// </summary>
        protected string GetLineSvgFormat(Point start, Point end)
        {
            // Coordinates use the invariant culture so decimals are written with a dot. A comma
            // decimal separator would corrupt the attribute.
            return "<line x1=\"" + start.X.ToString(CultureInfo.InvariantCulture) + "\" y1=\"" + start.Y.ToString(CultureInfo.InvariantCulture) + "\" x2=\"" + end.X.ToString(CultureInfo.InvariantCulture) + "\" y2=\"" + end.Y.ToString(CultureInfo.InvariantCulture) + "\" ";
        }

        /// <summary>
        /// 未闭合的折线元素，调用者追加样式和 "/&gt;"
        /// </summary>
        protected string GetPolylineSvgFormat(Point[] ps)
        {
            // Points become space-separated "x,y" pairs; (0,0) and (10,5.5) give points="0,0
            // 10,5.5".
            string points = string.Join(" ", ps.Select(p => p.X.ToString(CultureInfo.InvariantCulture) + "," + p.Y.ToString(CultureInfo.InvariantCulture)));
            return "<polyline points=\"" + points + "\" ";
        }

        /// <summary>
        /// 线型对应的 stroke-dasharray 属性，实线返回 null。自定义线型使用图元的 DashPattern，未设置时为 10 5
        /// </summary>
        protected string GetLineDashStyleString(LineDashStyle style)
        {
            string pattern;
            switch (style)
            {
                case LineDashStyle.Dash:
                    pattern = "9 3";
                    break;
                case LineDashStyle.Dot:
                    pattern = "3 3";
                    break;
                case LineDashStyle.DashDot:
                    pattern = "9 3 3 3";
                    break;
                case LineDashStyle.DashDotDot:
                    pattern = "9 3 3 3 3 3";
                    break;
                case LineDashStyle.Custom:
                    // Only shape and line subclasses carry a DashPattern. Any other subclass, or a
                    // null or empty pattern, falls back to "10 5"; a pattern {6, 2} gives "6 2".
                    int[] dash = this switch
                    {
                        BaseShapeSvgElem shape => shape.DashPattern,
                        BaseLineSvgElem line => line.DashPattern,
                        _ => null,
                    };
                    pattern = dash != null && dash.Length > 0 ? string.Join(" ", dash) : "10 5";
                    break;
                // Any style not listed, such as solid, returns null, so no dash attribute is
                // produced.
                default:
                    return null;
            }
            return "stroke-dasharray=\"" + pattern + "\" ";
        }
        #endregion
    }
}
