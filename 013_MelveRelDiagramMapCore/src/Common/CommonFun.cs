/*
 * Static helpers shared by the diagram engine. FormEntityDefinition and FormNode move saved entity
 * trees to and from XmlDocument, recursing over child entities and sharing one rule for when a
 * value equals the element name. ReadValueFrom hands each named entry to a callback. The remaining
 * helpers are stateless conversions: point and rectangle queries forwarded to GeoToolkit, colour
 * text parsing, mapping between LineDashStyle and Avalonia dash styles in both directions,
 * gradient brushes, base64 and SVG image loading, and appending creation-timing logs to a file
 * under the application directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Avalonia;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Svg.Skia;
using MelveRel.DiagramMap.Core.Algorithm;
using MelveRel.DiagramMap.Core.Interface;

namespace MelveRel.DiagramMap.Core.Common
{
    /// <summary>
    /// 图表引擎的公共函数：实体表读写与 XML 转换、图片编码、线型画刷、点集运算
    /// </summary>
    public static class CommonFun
    {
        /// <summary>
        /// 图片编码格式
        /// </summary>
        public enum BitmapFormat
        {
            Png = 0,
        }

        #region 实体表
        /// <summary>
        /// 把实体表中每个名为name的实体依次交给action处理。isUpdateTextMeta为false（读模板时）不读取
        /// </summary>
        public static void ReadValueFrom(EntityDefinition.Collection entities, string name, Action<EntityDefinition> action, bool isUpdateTextMeta = true)
        {
            // When isUpdateTextMeta is false the action is never called, so values the caller
            // holds keep their defaults. The name match is an exact, case-sensitive comparison,
            // and every match, duplicates included, is handed over in list order.
            if (!isUpdateTextMeta || entities == null || action == null) return;
            foreach (var ed in entities.Where(s => s.Name == name)) action(ed);
        }

        /// <summary>
        /// 创建只有根节点 root 的 XML 文档
        /// </summary>
        public static XmlDocument CreateDocumentHeader()
        {
            // The document gets a version 1.0, utf-8 declaration followed by a single empty root
            // element, so doc.DocumentElement is ready to take children.
            var doc = new XmlDocument();
            doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", null));
            doc.AppendChild(doc.CreateElement("root"));
            return doc;
        }

        /// <summary>
        /// 把 XML 元素转成实体加入实体表：属性成为下级叶子实体，子元素递归成为下级实体。
        /// 没有属性和子元素的元素是叶子实体，值为其文本；否则实体的值为其直接文本，没有文本时取元素名
        /// </summary>
        public static void FormEntityDefinition(EntityDefinition.Collection entities, XmlElement element)
        {
            if (entities == null || element == null) return;
            // Only the element's own text and CDATA nodes are joined; text inside nested elements
            // belongs to those child entities and is not repeated here.
            string text = string.Concat(element.ChildNodes.OfType<XmlNode>()
                .Where(n => n.NodeType == XmlNodeType.Text || n.NodeType == XmlNodeType.CDATA).Select(n => n.Value));
            bool isLeaf = element.Attributes.Count == 0 && !element.ChildNodes.OfType<XmlElement>().Any();
            // Example: an element a with attribute x=1 and a child element b holding the text t is
            // not a leaf and has no direct text, so its entity is a=a, with children x=1 and then
            // b=t.
            var ed = new EntityDefinition(element.Name, isLeaf || text.Length > 0 ? text : element.Name);
            // Attributes are added before child elements are recursed, so attribute entities
            // always come before element entities in the child list.
            foreach (XmlAttribute att in element.Attributes)
            {
                ed.Entities.Add(new EntityDefinition(att.Name, att.Value));
            }
            foreach (XmlNode child in element.ChildNodes)
            {
                if (child is XmlElement ce)
                    FormEntityDefinition(ed.Entities, ce);
            }
            // The entity is added to the collection only after its whole subtree has been built.
            entities.Add(ed);
        }

        /// <summary>
        /// 把实体的下级实体写到 XML 节点下：名称不重复的叶子实体写成属性，其余写成子元素
        /// （与 FormEntityDefinition 互逆）
        /// </summary>
        public static void FormNode(EntityDefinition ed, XmlDocument doc, XmlNode node)
        {
            if (ed == null || doc == null || node == null) return;
            // The per-name counts decide the attribute case. An element can carry each attribute
            // only once, so a leaf whose name repeats among its siblings is written as separate
            // child elements rather than overwriting a single attribute.
            var counts = ed.Entities.GroupBy(s => s.Name).ToDictionary(g => g.Key, g => g.Count());
            foreach (var child in ed.Entities)
            {
                // Children with an empty name are skipped, because XML allows neither an attribute
                // nor an element with an empty name.
                if (string.IsNullOrEmpty(child.Name)) continue;
                // Only an XmlElement can take attributes, so when writing directly under the
                // document node, leaves become elements. A single leaf read from a child element,
                // such as b=t, is written back as the attribute b="t".
                if (child.Entities.Count == 0 && counts[child.Name] == 1 && node is XmlElement element)
                {
                    element.SetAttribute(child.Name, child.Value ?? string.Empty);
                    continue;
                }
                XmlElement sub = doc.CreateElement(child.Name);
                node.AppendChild(sub);
                if (child.Entities.Count == 0)
                {
                    sub.InnerText = child.Value ?? string.Empty;
                }
                else
                {
                    // Skipping a value equal to the name mirrors FormEntityDefinition, which
                    // stores the element name as the value when an element has no text, so such an
                    // entity writes no extra text node.
                    if (!string.IsNullOrEmpty(child.Value) && child.Value != child.Name)
                        sub.AppendChild(doc.CreateTextNode(child.Value));
                    // Recursion writes the grandchildren under the new element using the same
                    // attribute rules.
                    FormNode(child, doc, sub);
                }
            }
        }
        #endregion

        #region 点集与矩形
        /// <summary>
        /// 各元素场景坐标的外接矩形
        /// </summary>
        public static Rect GetRect(IEnumerable<IElement> elements)
        {
            return GeoToolkit.GetRect(elements);
        }

        /// <summary>
        /// 各元素场景坐标点依次连在一起
        /// </summary>
        public static Point[] GetPoints(IEnumerable<IElement> elements)
        {
            var ps = new List<Point>();
            if (elements == null) return ps.ToArray();
            foreach (var e in elements)
            {
                // Null elements and elements that return no scene points are skipped, so the
                // result may be empty but is never null; points keep the element order.
                var eps = e?.GetScenePos(false);
                if (eps != null) ps.AddRange(eps);
            }
            return ps.ToArray();
        }

        /// <summary>
        /// 把图表上的顶层图形（不含端口和文字）都设为其最佳大小，供布局前使用
        /// </summary>
        public static void SetShapeOptimalSize(IDiagram dgm)
        {
            if (dgm == null) return;
            foreach (var shape in dgm.GetAllElement<IShape>(false))
            {
                // Ports, text metas and shapes with a non-empty AttachID keep their current size,
                // so only free-standing shapes are resized.
                if (shape is IPort || shape is ITextMeta || !string.IsNullOrEmpty(shape.AttachID)) continue;
                shape.SetOptimalSize(SetSizeType.Do);
            }
        }

        /// <summary>
        /// 矩形点集绕中心转90度（宽高互换）
        /// </summary>
        public static Point[] GetRotate(Point[] ps)
        {
            return GeoToolkit.GetRotate(ps);
        }

        /// <summary>
        /// 两组点逐点相等
        /// </summary>
        public static bool Equal(Point[] ps1, Point[] ps2)
        {
            return GeoToolkit.IsEqual(ps1, ps2);
        }

        /// <summary>
        /// 折线 P0-P1-P2 在拐点 P1 处倒圆角的切点、圆心和角度；三点共线或有重合点时返回 false。
        /// 圆角半径为 ConstantDefine.ShrinkLength，且不超过较短一边的一半
        /// </summary>
        public static bool GetCrossPointData(Point P0, Point P1, Point P2, out TangentData tangentData)
        {
            // Example: with P0-P1 of length 4 and P1-P2 of length 20, shortest is 4 and the radius
            // is Math.Min(5, 2) = 2 under the default ShrinkLength. The corner P1 is passed to
            // CircleTangent first.
            double shortest = Math.Min(GeoToolkit.GetDistance(P0, P1), GeoToolkit.GetDistance(P1, P2));
            float radius = (float)Math.Min(ConstantDefine.ShrinkLength, shortest / 2);
            return CircleTangent.GetTangent(P1, P0, P2, radius, out tangentData);
        }
        #endregion

        #region 颜色、线型、画刷
        /// <summary>
        /// 颜色文本转换为颜色。支持 "r,g,b"、"a,r,g,b"、32位ARGB整数（有符号或无符号）以及
        /// "#rrggbb" 或颜色名；无法识别时返回 defaultColor
        /// </summary>
        public static Color ColorConverter(string value, Color defaultColor)
        {
            // Null, empty or blank text goes straight to defaultColor.
            if (string.IsNullOrWhiteSpace(value)) return defaultColor;
            string str = value.Trim();
            // A comma marks component form. Every part must parse as a byte from 0 to 255, so
            // "256,0,0" or "a,0,0" falls back to defaultColor, as does any count of parts other
            // than three or four.
            if (str.Contains(','))
            {
                string[] parts = str.Split(',');
                byte[] bytes = new byte[parts.Length];
                for (int i = 0; i < parts.Length; i++)
                {
                    if (!byte.TryParse(parts[i].Trim(), out bytes[i])) return defaultColor;
                }
                // Example: "255,0,0" gives opaque red through FromRgb; "128,255,0,0" puts 128 in
                // alpha because the four-part order is a,r,g,b.
                if (bytes.Length == 3) return Color.FromRgb(bytes[0], bytes[1], bytes[2]);
                if (bytes.Length == 4) return Color.FromArgb(bytes[0], bytes[1], bytes[2], bytes[3]);
                return defaultColor;
            }
            // Unsigned parsing is tried before signed: "-16777216" fails as uint, parses as int,
            // and the unchecked cast gives 0xFF000000, which is opaque black. A small number such
            // as "255" becomes 0x000000FF, whose alpha byte is zero.
            if (uint.TryParse(str, out uint argb)) return Color.FromUInt32(argb);
            if (int.TryParse(str, out int signedArgb)) return Color.FromUInt32(unchecked((uint)signedArgb));
            // Only text that is neither in component form nor an integer reaches Color.TryParse.
            if (Color.TryParse(str, out Color color)) return color;
            return defaultColor;
        }

        /// <summary>
        /// 线型对应的画笔虚线样式；实线为 null
        /// </summary>
        public static IDashStyle GetDashStyle(LineDashStyle style)
        {
            // Dot and Custom build a new immutable dash style on each call, while the other dashed
            // cases return Avalonia's shared DashStyle instances. Solid and any unlisted value
            // give null, meaning a solid pen.
            switch (style)
            {
                case LineDashStyle.Dot:
                    return new Avalonia.Media.Immutable.ImmutableDashStyle(new double[] { 0, 2 }, 0);
                case LineDashStyle.DashDot:
                    return DashStyle.DashDot;
                case LineDashStyle.DashDotDot:
                    return DashStyle.DashDotDot;
                case LineDashStyle.Dash:
                    return DashStyle.Dash;
                case LineDashStyle.Custom:
                    return new Avalonia.Media.Immutable.ImmutableDashStyle(new double[] { 10, 5 }, 1);
                default:
                    return null;
            }
        }

        /// <summary>
        /// 画笔虚线样式对应的线型（GetDashStyle 的反向）；null 或没有虚线段为实线，
        /// 无法对应的虚线样式为自定义
        /// </summary>
        public static LineDashStyle GetLineDashStyle(IDashStyle dashStyle)
        {
            // A null style, null Dashes or an empty dash list all read as Solid before any
            // comparison, which also keeps the loop from comparing against a null style.
            if (dashStyle?.Dashes == null || dashStyle.Dashes.Count == 0) return LineDashStyle.Solid;
            // Solid is left out of the candidates because GetDashStyle returns null for it. Each
            // candidate is rebuilt and matched on both its dash sequence and its offset, and the
            // first match in this order wins.
            foreach (LineDashStyle style in new[] { LineDashStyle.Dash, LineDashStyle.Dot, LineDashStyle.DashDot, LineDashStyle.DashDotDot, LineDashStyle.Custom })
            {
                var ds = GetDashStyle(style);
                if (ds.Dashes.SequenceEqual(dashStyle.Dashes) && ds.Offset == dashStyle.Offset) return style;
            }
            // Example: dashes {4, 4} match no candidate, so they read as Custom.
            // GetDashStyle(Custom) then produces its own fixed pattern, not the one read here.
            return LineDashStyle.Custom;
        }

        /// <summary>
        /// 两色渐变画刷，方向由 mode 决定；两色相同时为纯色画刷
        /// </summary>
        public static Brush GetFillBrush(Color color1, Color color2, FillPattern.RegionFillMode mode)
        {
            // Equal colours short-circuit to a SolidColorBrush, so a LinearGradientBrush comes
            // back only when the colours differ.
            if (color1 == color2) return new SolidColorBrush(color1);
            RelativePoint start, end;
            // The points are relative to the filled bounds, so the gradient stretches with the
            // shape. Any mode other than the three named ones runs left to right, from (0,0) to
            // (1,0).
            switch (mode)
            {
                case FillPattern.RegionFillMode.Vertical:
                    start = new RelativePoint(0, 0, RelativeUnit.Relative);
                    end = new RelativePoint(0, 1, RelativeUnit.Relative);
                    break;
                case FillPattern.RegionFillMode.ForwardDiagonal:
                    start = new RelativePoint(0, 0, RelativeUnit.Relative);
                    end = new RelativePoint(1, 1, RelativeUnit.Relative);
                    break;
                case FillPattern.RegionFillMode.BackwardDiagonal:
                    start = new RelativePoint(1, 0, RelativeUnit.Relative);
                    end = new RelativePoint(0, 1, RelativeUnit.Relative);
                    break;
                default:
                    start = new RelativePoint(0, 0, RelativeUnit.Relative);
                    end = new RelativePoint(1, 0, RelativeUnit.Relative);
                    break;
            }
            // color1 sits at offset 0, the start point, and color2 at offset 1, the end point.
            var brush = new LinearGradientBrush { StartPoint = start, EndPoint = end };
            brush.GradientStops.Add(new GradientStop(color1, 0.0));
            brush.GradientStops.Add(new GradientStop(color2, 1.0));
            return brush;
        }
        #endregion

        #region 图片
        /// <summary>
        /// 位图编码为 base64 文本
        /// </summary>
        public static string ToBase64(Bitmap bitmap, BitmapFormat format)
        {
            // A null bitmap yields an empty string rather than an exception. Otherwise Save writes
            // the encoded image into the memory stream, and those bytes are base64 encoded.
            if (bitmap == null) return string.Empty;
            using var ms = new MemoryStream();
            bitmap.Save(ms);
            return Convert.ToBase64String(ms.ToArray());
        }

        /// <summary>
        /// base64 文本解码为位图；空文本或无法解码时为 null
        /// </summary>
        public static Bitmap ToImage(string base64)
        {
            if (string.IsNullOrEmpty(base64)) return null;
            // Only FormatException from bad base64 text and ArgumentException are turned into
            // null; exceptions of any other type raised while decoding the image reach the caller.
            try
            {
                byte[] bytes = Convert.FromBase64String(base64);
                using var ms = new MemoryStream(bytes);
                return new Bitmap(ms);
            }
            catch (FormatException)
            {
                return null;
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        /// <summary>
        /// 读取 SVG 文件为图片；文件不存在时为 null。size 非空时按该尺寸栅格化为位图
        /// </summary>
        public static IImage ConvertSvgToBitMap(string fileName, Size size)
        {
            // A missing file, or SvgSource.Load returning null, gives null instead of an
            // exception.
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName)) return null;
            var source = SvgSource.Load(fileName, null);
            if (source == null) return null;
            var image = new SvgImage { Source = source };
            // Passing EmptySize returns the vector SvgImage without rasterizing it; any other size
            // renders a bitmap.
            if (size == ExtendClass.EmptySize) return image;
            // Pixel dimensions are truncated and held at a minimum of 1, so a size of 10.7 by 0.4
            // produces a 10 by 1 pixel bitmap.
            var bmp = new RenderTargetBitmap(new PixelSize(Math.Max(1, (int)size.Width), Math.Max(1, (int)size.Height)));
            using (var ctx = bmp.CreateDrawingContext())
            {
                // The whole SVG, taken at its natural size, is scaled into the requested
                // rectangle, so its aspect ratio changes when the two sizes differ in proportion.
                ctx.DrawImage(image, new Rect(image.Size), new Rect(size));
            }
            return bmp;
        }

        /// <summary>
        /// 读取图片文件：.svg 文件读为矢量图，其他读为位图；文件不存在时为 null
        /// </summary>
        public static IImage LoadBitMapToSvgImage(string fileName)
        {
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName)) return null;
            // The extension check ignores case, so ".SVG" files also load as vector images at
            // natural size; every other file goes to the Bitmap constructor.
            if (string.Equals(Path.GetExtension(fileName), ".svg", StringComparison.OrdinalIgnoreCase))
                return ConvertSvgToBitMap(fileName, ExtendClass.EmptySize);
            return new Bitmap(fileName);
        }
        #endregion

        /// <summary>
        /// 创建图形耗时日志，追加到程序目录下 Log/CreateElement.log
        /// </summary>
        public static void LogRecord(DgmCreatElementLog log)
        {
            if (log == null) return;
            // The Log folder is created on every call, which does nothing when it already exists,
            // and each record is appended as one line, so records accumulate across runs.
            string dir = Path.Combine(AppContext.BaseDirectory, "Log");
            Directory.CreateDirectory(dir);
            File.AppendAllText(Path.Combine(dir, "CreateElement.log"), log.ToString() + Environment.NewLine);
        }
    }
}
