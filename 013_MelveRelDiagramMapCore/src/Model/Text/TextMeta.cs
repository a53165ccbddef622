/*
 * Draws a diagram text label and measures it, either as one plain string or as a row of
 * icon-and-text areas parsed from FormatDescribe. The plain path builds FullText from the parent's
 * or the label's own Text plus Prefix and Suffix, and caches its layout in m_formattedText. Text,
 * prefix, suffix and font changes clear that cache. The layout is then placed in the label's
 * diagram rectangle by HorAlign and VerAlign, and is wrapped or cut short with "..." as the parent
 * allows. The area path draws each area left to right and records its position and width; when
 * these differ from an earlier draw, it posts a background save that rewrites FormatDescribe. Size
 * queries, border-point resets and entity read/write all go through the same cached layout and
 * parser.
 */
using Avalonia;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.Svg.Skia;
using System;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Core;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Shape;
using MelveRel.DiagramMap.Core.Views;
using System.Globalization;
using Avalonia.Layout;

namespace MelveRel.DiagramMap.Core.Model.Text
{
    public partial class TextMeta
    {
        public TextExtensionType ExtensionType { get; set; } = TextExtensionType.Hor;
        public VerticalAlignment EditVerAlignment { get; set; } = VerticalAlignment.Top;
        /// <summary>
        /// These four flags default to true, and WriteValueTo saves each one only when it is false;
        /// ReadValueFrom sets a flag to false when its stored text does not parse as a bool.
        /// </summary>
        public bool AllowToEdit { get; set; } = true;                   //允许在画布中编辑标签内容（双击鼠标触发）
        public bool AllowSelected { get; set; } = true;                 //允许用鼠标单击选中标签，单击时触发文本标签的编辑显示，所以并不是所有的元素都需要设置该属性。
        public bool AllowDrawFocusBorder { get; set; } = true;          //用户选中标签时是否绘制边框及句柄
        public bool SecOneClickSelected { get; set; } = true;            //鼠标单击图元时，同属性的所有标签都呈现选中状态
        /// <summary>
        /// Angle in degrees that DrawText rotates about the draw point, used only when IsRotate is
        /// set; it is saved and restored together with isRotate.
        /// </summary>
        public double RotateAngle { get; set; } = 90;
    }

    //文本标签元素
    public partial class TextMeta : Shape.Shape, ITextMeta
    {
        public bool IsMainText
        {
            // True only for a Main-type label anchored at the Center standard point; such a label
            // shows its parent's Text before its own (see GetFullTextWhenIsText).
            get { return StandardPointType == StandardPointType.Center && TextType == TextMetaType.Main; }
        }
        //文本标签类型
        public TextMetaType TextType { get; set; }
        
        /// <summary>
        /// Saved as editAlign only when it is not Left; the value lives in m_editAlignment,
        /// declared further down.
        /// </summary>
        public Avalonia.Layout.HorizontalAlignment EditAlign
        {
            get { return m_editAlignment; }
            set { m_editAlignment = value; }
        }
        /// <summary>
        /// When this is non-empty and the parent implements ITextOper, DrawText calls the parent's
        /// GetFixTextRectangle for this label before reading the layout.
        /// </summary>
        public string FixedText { get; set; }       //不会保存到XML中的字段，该字段对文本的值进行一定方式构建
        private FontPattern m_fontPattern = null;
        private StringAlignment m_horAlign = StringAlignment.Center;
        /// <summary>
        /// Setting the alignment keeps the cached FormattedText; GetPointByAlign reads HorAlign on
        /// every draw, and DrawText switches the cached layout to left alignment for Near.
        /// </summary>
        public StringAlignment HorAlign
        {
            get => m_horAlign;
            set
            {
                if (m_horAlign == value) return;
                m_horAlign = value;
            }
        }

        /// <summary>
        /// Changing this also keeps the cached layout; GetTextSize and RestoreOldData set it to
        /// Near when they wrap text, so wrapped lines start at the top of the area.
        /// </summary>
        private StringAlignment m_verAlign = StringAlignment.Center;
        public StringAlignment VerAlign
        {
            get => m_verAlign;
            set
            {
                if (m_verAlign == value) return;
                m_verAlign = value;
            }
        }

        private Avalonia.Layout.HorizontalAlignment m_editAlignment = Avalonia.Layout.HorizontalAlignment.Left;
        /// <summary>
        /// 字符串的前缀，防止当文本为空的时候没法绘图
        /// </summary>
        private string m_prefix = null;
        /// <summary>
        /// A changed prefix alters FullText, so the cached layout is dropped and rebuilt on the
        /// next access.
        /// </summary>
        public string Prefix
        {
            get { return m_prefix; }
            set
            {
                if (m_prefix != value)
                {
                    m_prefix = value;
                    m_formattedText = null;
                }
            }
        }

        private string m_suffix = null;
        public string Suffix
        {
            get { return m_suffix; }
            set
            {
                if (m_suffix != value)
                {
                    m_suffix = value;
                    m_formattedText = null;
                }
            }
        }

        //获取特色文本块，带前后缀的完整文本
        public string FullText
        {
            // FormatDescribe wins: when it is set, the text is the parser's Text, and Text, Prefix
            // and Suffix play no part.
            get
            {
                if (string.IsNullOrEmpty(FormatDescribe))
                    return GetFullTextWhenIsText();
                else
                    return GetFullTextWhenIsFormatDescribe();
            }
        }

        /// <summary>
        /// Layout cache read through the FormattedText property; it is null until first built, and
        /// cleared by prefix, suffix, text and font changes.
        /// </summary>
        private FormattedText m_formattedText = null;
        /// <summary>
        /// Gap placed before each icon, and the starting width in GetFormatDescribeSize.
        /// </summary>
        private int m_spaceDes = 2;                // 面板标签 格式化的文本间距
        /// <summary>
        /// Parsed lazily from FormatDescribe and discarded whenever FormatDescribe changes through
        /// its setter.
        /// </summary>
        private TextParser m_textParser = null;    // 面板标签描述格式化解析
        // 注意： 格式描述 和 文本同步更新
        public bool EditingState { get; set; }                      //是否正在编辑状态
        /// <summary>
        /// Saved only when true.
        /// </summary>
        public bool ReceiveEnterKey { get; set; } //是否响应回车键
        /// <summary>
        /// Used together with TextType in IsMainText; it is always saved outside templates.
        /// </summary>
        public StandardPointType StandardPointType { get; set; }  
        /// <summary>
        /// UpdateTypeID and SelfUpdateTypeID are each saved only when non-zero.
        /// </summary>
        public int UpdateTypeID { get; set; }          //关联文字状态处理的规则ID
        public int SelfUpdateTypeID { get; set; }      //关联文字状态处理的规则ID
        public FontPattern FontPattern
        {
            get
            {
                // Created on first access and then kept, so drawing, measuring and serialization
                // all share one instance.
                if (m_fontPattern == null)
                    m_fontPattern = new Common.FontPattern(this, this);
                return m_fontPattern;
            }
        }
        private string m_formatDescribe = null;
        public string FormatDescribe
        {
            get { return m_formatDescribe; }
            set
            {
                if (m_formatDescribe != value)
                {
                    m_formatDescribe = value;
                    // Dropping the parser makes the TextParser getter parse the new description on
                    // its next access.
                    m_textParser = null;
                }
            }
        }

        /// <summary>
        /// Builds the layout of FullText lazily and caches it; returns null when FullText is empty,
        /// and callers treat that as nothing to draw or measure.
        /// </summary>
        public FormattedText FormattedText
        {
            get
            {
                if (m_formattedText == null && !string.IsNullOrEmpty(FullText))
                {
                    // IsBold maps to FontWeight.Bold; italic comes through FontPattern.FontStyle.
                    FontWeight weight = FontPattern.IsBold ? FontWeight.Bold : FontWeight.Normal;
                    Typeface typeface = new Typeface(FontPattern.FontName, FontPattern.FontStyle, weight);

                    // Labels of lines and ports get no trimming and left alignment; every other
                    // label is centered with character ellipsis trimming.
                    bool isLines = Parent is ILine || Parent is IPort;
                    TextTrimming trimming = isLines ? TextTrimming.None : TextTrimming.CharacterEllipsis;
                    TextAlignment textAlignment = isLines ? TextAlignment.Left : TextAlignment.Center;

                    // The condition reduces to design mode, a port parent or a line parent; these
                    // get the full text, while shape labels in a running diagram go through
                    // GetFormatted(true), which may cut the text to fit Size.Width. Diagram is
                    // cast to the concrete Diagram type here.
                    if (!(!((Diagram)Diagram).DesignMode && !(Parent is IPort)) || Parent is ILine)
                    {
                        m_formattedText = new FormattedText(FullText, CultureInfo.InvariantCulture,
                            FlowDirection.LeftToRight,
                            typeface,
                            FontPattern.FontSize,
                            FontPattern.FontBrush)
                        { TextAlignment = textAlignment, Trimming = trimming };
                    }
                    else
                    {
                        m_formattedText = GetFormatted(true);
                        // GetFormatted sets no alignment of its own, so the choice made above is
                        // applied afterwards.
                        m_formattedText.TextAlignment = textAlignment;
                    }

                    // An AloneText with AutoWrap is bounded by its own Size, so lines wrap at its
                    // width and are limited to its height.
                    if (this is AloneText)
                    {
                        Size sz = Size;
                        if (AutoWrap)
                        {
                            m_formattedText.MaxTextWidth = sz.Width;    //这是自动换行
                            m_formattedText.MaxTextHeight = sz.Height;
                        }
                    }
                }
                return m_formattedText;
            }

            // Assigning null makes the next read rebuild the layout; ResetFormattedText relies on
            // this.
            set { m_formattedText = value; }
        }

        // 面板标签 格式化描述的解析模型 FormatDescribeState。
        public TextParser TextParser
        {
            // Never built for an AloneText, so such a label has a null parser even when
            // FormatDescribe is set, and its FullText is then null.
            get
            {
                if (!(this is AloneText) && m_textParser == null && !string.IsNullOrEmpty(FormatDescribe))
                    m_textParser = TextParser.ToBody(FormatDescribe);
                return m_textParser;
            }
        }

        /// <summary>
        /// Saved only while true; DrawText falls back to alignment placement when RotatePoint
        /// equals the empty point.
        /// </summary>
        public bool IsRotate { get; set; }
        public Avalonia.Point RotatePoint { get; set; }
        public TextMeta()
        {
            // A new label starts with fill and border switched off, so only its text shows unless
            // those patterns are turned back on.
            FillPattern.IsFill = false;
            BorderPattern.IsDraw = false;
        }

        /// <summary>
        /// The base shape draws first and the text is painted over it; while EditingState is true
        /// the text is not drawn at all.
        /// </summary>
        public override void Draw(DrawingContext context, IDiagram dgm)
        {
            base.Draw(context, dgm);
            if (EditingState == false)
            {
                if (string.IsNullOrEmpty(FormatDescribe))
                {
                    DrawText(context, dgm);
                }
                else
                {
                    DrawFormatDescribe(context, dgm);
                }
            }
        }

        /// <summary>
        /// Draws the plain FullText layout: it measures the area, lets RestoreOldData adjust the
        /// bounds, wraps or aligns the text, then draws it at the computed point, rotated if
        /// needed.
        /// </summary>
        private void DrawText(DrawingContext context, IDiagram dgm)
        {
            ITextOper text;
            Rect rc = GetSceneRectangle();
            Rect diagramRc = dgm.GetDiagramRectangle(rc);
            // Nothing is drawn when the label's rectangle maps to the empty rectangle or has zero
            // width or height.
            if (diagramRc == Common.ExtendClass.EmptyRect) return;
            if (diagramRc.Width == 0 || diagramRc.Height == 0) return;

            // Lets a text-operating parent work out the fixed-text rectangle for this label before
            // the layout is read.
            if (!string.IsNullOrEmpty(FixedText) && (text = Parent as ITextOper) != null)
            {
                text.GetFixTextRectangle(dgm, this);
            }

            // Reading the property rebuilds a cleared cache; null means FullText is empty.
            FormattedText fTextMeta = FormattedText;
            if (fTextMeta != null)
            {
                // RestoreOldData may move the border points; when it returns true, the scene and
                // diagram rectangles are read again so placement uses the new bounds.
                bool refreshed = RestoreOldData(dgm, fTextMeta, diagramRc, rc);
                if (refreshed)
                {
                    rc = GetSceneRectangle();
                    diagramRc = dgm.GetDiagramRectangle(rc);
                }

                // The width is read before any wrapping below, so the Near test further down also
                // compares the unwrapped width.
                double alignX = fTextMeta.Width;
                // A fixed-size, non-port shape whose text is wider than the area has its layout
                // bounded to the area and left aligned, so the text wraps instead of spilling out.
                if (alignX > diagramRc.Width && Parent is IShape shape && !shape.AutoResize && !(shape is IPort))
                {
                    SetFormattedText(diagramRc.Width, diagramRc.Height, TextAlignment.Left);
                }
                // Near text narrower than the area is left aligned inside its layout, overriding
                // the centered default.
                if (alignX < diagramRc.Width && HorAlign == StringAlignment.Near)
                {
                    fTextMeta.TextAlignment = TextAlignment.Left;
                }
                // A rotated label with RotatePoint set is drawn from that scene point converted to
                // diagram coordinates; otherwise the start comes from GetPointByAlign.
                Point drawPt = IsRotate && RotatePoint != ExtendClass.EmptyPoint ? Diagram.GetDiagramPtByScenePt(RotatePoint) : GetPointByAlign(diagramRc, new Size(fTextMeta.Width, fTextMeta.Height));

                RotateTransform rotateTransform = null;
                IDisposable rotateState = null;
                // The rotation pivots on the draw point itself; its pushed state is disposed right
                // after the text is drawn, so the underline and later drawing are not rotated.
                if (IsRotate)
                {
                    rotateTransform = new RotateTransform(RotateAngle, drawPt.X, drawPt.Y);
                    rotateState = context.PushTransform(rotateTransform.Value);
                }
                context.DrawText(fTextMeta, drawPt);
                if (IsRotate && rotateTransform != null)
                {
                    rotateState?.Dispose();
                }

                // The underline follows diagramRc, not the rotated text.
                if (FontPattern.IsUnderline)
                {
                    DrawUnderline(context, dgm, diagramRc);
                }
            }
        }

        /// <summary> 还原旧数据。 Parent 为端口，并且文本小于显示区域时，重置边框点。
        /// 约束标签位于顶部时，重置边框点；
        /// </summary>
        /// <param name="ft"></param>
        /// <param name="rc">显示区域，逻辑坐标</param>
        private bool RestoreOldData(IDiagram dgm, FormattedText ft, Rect rc, Rect logRc)
        {
            // For a port parent whose text is smaller than the area in either direction, the
            // border points are recomputed from the parent, and the cache is cleared and rebuilt
            // straight away.
            if (Parent is IPort)
            {
                // Sizes are truncated and padded by one: for example, ft.Width 47.6 gives 48,
                // which is below an area width of 50, so the reset runs.
                if ((int)ft.Width + 1 < rc.Width || (int)ft.Height + 1 < rc.Height)
                {
                    Point[] ps = ReGetBorderPoints();
                    AddBorderPoint(ps, false);
                    m_formattedText = null;
                    FormattedText ft1 = FormattedText;
                }
            }
            // A constraint label whose scene rectangle starts at Y 0 is repositioned from its
            // parent and reported as refreshed, so DrawText re-reads its rectangles.
            if (TextType == TextMetaType.Constraint)
            {
                if (logRc.Y == 0)
                {
                    ResetFormBorderPoints(false);
                    return true;//重绘刷新一次
                }
            }
            // For a parent shape whose TypeID is "10044", with AutoWrap on, text wider than the
            // area and starting with "text" or "文本" in any case is wrapped to the area, left
            // aligned and moved to the top.
            if (Parent is IShape shape && shape.TypeID == "10044" && shape.AutoWrap && ft.Width > rc.Width && (Text.StartsWith("text", StringComparison.CurrentCultureIgnoreCase) || Text.StartsWith("文本", StringComparison.CurrentCultureIgnoreCase)))
            {
                SetFormattedText(rc.Width, rc.Height, TextAlignment.Left);
                VerAlign = StringAlignment.Near;
            }
            return false;
        }

        /// <summary>
        /// 获取每行在矩形区域内的绘制起点，横轴左中右； -- 总是以区域的左上角为原点定位。
        /// </summary>
        private Point GetPointByAlign(Rect rc, Size textSz)
        {
            // Both coordinates start from the area's top-left corner and are then offset by the
            // alignment.
            double x = 0, y = 0;
            if (HorAlign == StringAlignment.Center)
            {
                // With a finite MaxTextWidth the layout already spans the area and its own
                // TextAlignment places the lines, so x stays at the left edge; otherwise the text
                // is centered: X 10, width 100 and text width 40 give x 40.
                if (FormattedText.MaxTextWidth != double.PositiveInfinity)
                    x = rc.X;
                else
                    x = rc.X + (rc.Width - textSz.Width) / 2;
            }
            else if (HorAlign == StringAlignment.Far)
            {
                // Right-aligned to the area, so Right 110 with text width 40 gives x 70; for a
                // shape parent, x is then pulled back so the text ends no later than the X of the
                // second point from its GetDiagramPos.
                x = rc.Right - textSz.Width;
                if (Parent is IShape shape)
                {
                    Point[] ps = shape.GetDiagramPos();
                    if (x + textSz.Width > ps[1].X)
                        x = ps[1].X - textSz.Width;
                }
            }
            else
            {
                x = rc.X;
            }

            if (VerAlign == StringAlignment.Near)
                y = rc.Y;
            else if (VerAlign == StringAlignment.Center)
            {
                // Vertical centering follows the same rule: a finite MaxTextHeight keeps y at the
                // top; otherwise Y 20, height 60 and text height 16 give y 42.
                if (FormattedText.MaxTextHeight != double.PositiveInfinity)
                    y = rc.Y;
                else
                    y = rc.Y + (rc.Height - textSz.Height) / 2;
            }
            else
                y = rc.Bottom - textSz.Height;        //这种是显示到底部
            return new Point(x, y);
        }

        /// <summary>
        /// 绘制下划线
        /// </summary>
        private void DrawUnderline(DrawingContext context, IDiagram dgm, Rect rc)
        {
            // The height of the sample string in this font stands for one line's height.
            Size sz = ((IDiagramFun)dgm).MeasureString("样例", FontPattern);
            // An area whose height is within 3 units of one line gets a single line along its
            // bottom edge.
            if (Math.Abs(rc.Height - sz.Height) < 3)
            {
                Point pt1 = new Point(rc.X, rc.Bottom);
                Point pt2 = new Point(rc.Right, pt1.Y);
                context.DrawLine(FontPattern.Pen, pt1, pt2);
            }
            else
            {
                // Otherwise one line is drawn per row: the row count is the area height divided by
                // the line height, rounded up, and each line sits 4 units above its row's bottom.
                // For example, height 48 and line height 16 give lines at Top+12, Top+28 and
                // Top+44.
                double i = Math.Ceiling(rc.Height / sz.Height);
                double h = rc.Top + sz.Height;
                for (int tmp = 0; tmp < i; tmp++)
                {
                    Point pt1 = new Point(rc.X, h - 4), pt2 = new Point(rc.Right, pt1.Y);
                    context.DrawLine(FontPattern.Pen, pt1, pt2);
                    h += sz.Height;
                }
            }
        }
        /// <summary>
        /// Draws the parsed areas left to right in one row along the top of the label's diagram
        /// rectangle, with any icon placed before each area's text.
        /// </summary>
        private void DrawFormatDescribe(DrawingContext graphics, IDiagram dgm)
        {
            if (TextParser == null) return;
            // A description that parsed to no areas still shows the label's Text as one area in
            // the label's font style and colour; the area is added to the cached parser, so this
            // happens once per parse.
            if (TextParser.Areas.Count == 0 && !string.IsNullOrEmpty(Text))
            {
                TextParser.Areas.Add(new TextArea(Text, true)
                {
                    FontStyle = FontPattern.FontStyle,
                    FontColor = FontPattern.FontColor,
                });
            }

            int spaceLen = m_spaceDes;
            Rect rc = GetSceneRectangle();
            // Nothing is drawn when the label's top-left lies both left of and above the first
            // scene point of its non-port parent.
            if (Parent is IShape shape1 && !(Parent is Port))
            {
                Point[] ps = shape1.GetScenePos(false);
                if (rc.X < ps[0].X && rc.Y < ps[0].Y)
                    return;
            }
            // For a label attached to a shape, the width is clamped to two units under the shape's
            // width: a shape 100 wide and a label 120 wide give 98.
            if (AttachElem is IShape shape)	//属于附加标签，限制宽度
            {
                Point[] ps = shape.GetScenePos(false);
                double wid = ps[1].X - ps[0].X;
                if (rc.Width + 2 > wid) rc = rc.WithWidth(wid - 2);
            }

            var diagramRc = dgm.GetDiagramRectangle(rc);
            double rcRight = diagramRc.Right;
            double rcLeft = diagramRc.X;

            foreach (TextArea ta in TextParser.Areas)
            {
                // Every area first moves the pen past its icon, if it has one, even when the area
                // has no text.
                rcLeft = DrawImage(graphics, dgm, ta, diagramRc, spaceLen, rcLeft);
                if (string.IsNullOrEmpty(ta.Text)) continue;
                // An empty diagram rectangle stops the loop.
                if (diagramRc.Size == Common.ExtendClass.EmptySize)
                    break;
                Avalonia.Size taSize = ta.GetSize(TextParser);
                FormattedText formattedText = ta.GetFormattedText(TextParser);
                if (formattedText != null)
                    graphics.DrawText(formattedText, new Avalonia.Point(rcLeft, diagramRc.Top));
                // ToLeft is stored in scene X but compared in diagram X; it and Width are
                // rewritten only when either one differs.
                double rcLeft1 = Diagram.GetDiagramXBySceneX(ta.ToLeft);
                if (rcLeft1 != rcLeft || ta.Width != taSize.Width)
                {
                    ta.ToLeft = Diagram.GetSceneXByDiagramX(rcLeft);
                    ta.Width = taSize.Width;
                }
                if (ta.IsUnderline)
                {
                    // The area's underline runs one unit above the bottom of its text, drawn with
                    // the area's own pen.
                    Point p1 = new Point(rcLeft, diagramRc.Top + taSize.Height - 1);
                    Point p2 = new Point(rcLeft + taSize.Width, p1.Y);
                    graphics.DrawLine(ta.Pen, p1, p2);
                }
                // The next area starts where this text ends; any gap comes only from the next
                // icon's spacing.
                rcLeft += taSize.Width;
            }
            // Comparing against copies made on earlier draws decides whether the recorded layout
            // moved.
            bool changed = FormatDescribeChanged();
            if (changed)
            {
                // The save is posted to the UI dispatcher at background priority rather than run
                // during drawing; every draw that detects a change posts another save.
                Dispatcher.UIThread.Post(async () => { await SaveFormatDescribeAsync(dgm); }, DispatcherPriority.Background);
            }
        }

        /// <summary>
        /// 绘制图片，绘制左侧，绘制后返回新的 x
        /// </summary>
        /// <param name="area"></param>
        /// <param name="rc">是 diagramRc </param>
        /// <param name="spaceLen"></param>
        /// <param name="x"></param>
        /// <returns></returns>
        private double DrawImage(DrawingContext graphics, IDiagram dgm, TextArea area, Rect rc, int spaceLen, double x)
        {
            // Icons are a fixed 16 by 16; the icon rectangle is recorded at x plus spacing on the
            // area's top edge for every area, whether or not it has an image.
            int imgWidth = 16;
            area.IconRect = new Rect(x + spaceLen, rc.Y, imgWidth, imgWidth);
            if (area.Image != null)
            {
                return DrawImage(graphics, area.Image, rc, spaceLen, imgWidth, x);
            }
            else
            {
                // A missing image is resolved from the customization cache by IconID first,
                // otherwise decoded from ImageBase64, and stored on the area for later draws.
                if (!string.IsNullOrEmpty(area.IconID))
                {
                    area.Image = CustomizationCache.GetImage(area.IconID);
                }
                else if (!string.IsNullOrEmpty(area.ImageBase64))
                {
                        area.Image = CommonFun.ToImage(area.ImageBase64);
                }

                // With no image, x is returned unchanged, so the text starts at the previous pen
                // position.
                if (area.Image != null)
                {
                    return DrawImage(graphics, area.Image, rc, spaceLen, imgWidth, x);
                }
                else
                    return x;
            }
        }

        /// <summary>
        /// Centers the icon vertically in rc and returns x advanced by the spacing plus the icon
        /// width: x 10 with spacing 2 draws at 12 and returns 28.
        /// </summary>
        private double DrawImage(DrawingContext graphics, Avalonia.Media.IImage img, Rect rc, int spaceLen, int imgWidth, double x)
        {
            x += spaceLen;
            Rect rc1 = new Rect(x, rc.Y + (rc.Height - imgWidth) / 2, imgWidth, imgWidth);
            // An SvgImage is drawn through the context directly; any other image draws its whole
            // source size scaled into the icon rectangle.
            if (img is SvgImage)
            {
                graphics.DrawImage(img, rc1);
            }
            else
            {
                img.Draw(graphics, new Rect(0, 0, img.Size.Width, img.Size.Height), rc1);
            }

            x += imgWidth;
            return x;
        }

        private async Task SaveFormatDescribeAsync(IDiagram dgm)
        {
            // Serializing the parser captures the recorded positions; assigning a different string
            // goes through the setter, which drops the parser so it is parsed again from the new
            // text.
            string v = TextParser?.ToString();
            if (v != FormatDescribe)
                FormatDescribe = v;
            // The business store runs on a thread-pool thread, between OnUpdateSaveMark(false) and
            // OnUpdateSaveMark(true).
            await Task.Run(() =>
            {
                dgm.OnUpdateSaveMark(false);
                ((IDiagramFun)dgm).TriggerBusinessStore(this, false);
                dgm.OnUpdateSaveMark(true);
            });
            // When the label belongs directly to a Canvas, the diagram is also told that its
            // parameters changed, with the same save-mark calls around it.
            IElement parent = Parent;
            if (parent is Canvas)
            {
                dgm.OnUpdateSaveMark(false);
                ((Diagram)dgm).OnDiagramParamChanged();
                dgm.OnUpdateSaveMark(true);
            }
        }

        /// <summary>
        /// FormatDescribe 有位置、宽度改变的
        /// </summary>
        private bool FormatDescribeChanged()
        {
            // Returns true only when an icon rectangle, left position or width differs from a copy
            // already holding a non-empty value. A first value just seeds its copy: ToLeftCopy 0
            // with ToLeft 30 only seeds, while a later ToLeft of 35 counts as a change. Each copy
            // is updated either way.
            bool changed = false;
            foreach (TextArea txtArea in TextParser.Areas)
            {
                if (txtArea.IconRectCopy != txtArea.IconRect)
                {
                    if (txtArea.IconRectCopy == Common.ExtendClass.EmptyRect)
                    {
                        txtArea.IconRectCopy = txtArea.IconRect;
                    }
                    else
                    {
                        txtArea.IconRectCopy = txtArea.IconRect;
                        changed = true;
                    }
                }
                if (txtArea.ToLeftCopy != txtArea.ToLeft)
                {
                    if (txtArea.ToLeftCopy == 0)
                    {
                        txtArea.ToLeftCopy = txtArea.ToLeft;
                    }
                    else
                    {
                        txtArea.ToLeftCopy = txtArea.ToLeft;
                        changed = true;
                    }
                }

                if (txtArea.Width != txtArea.WidthCopy)
                {
                    if (txtArea.WidthCopy == 0)
                    {
                        txtArea.WidthCopy = txtArea.Width;
                    }
                    else
                    {
                        txtArea.WidthCopy = txtArea.Width;
                        changed = true;
                    }
                }
            }
            return changed;
        }

        /// <summary>
        /// 重置边框点
        /// </summary>
        /// <param name="cmdOper">是否记录Undo，Redo命令</param>
        public virtual void ResetFormBorderPoints(bool cmdOper)
        {
            // Does nothing unless the parent implements ITextOper.
            if (Parent is ITextOper text)
            {
                //重绘坐标点以触发在属性变化后重绘
                Point[] formPs = ReGetBorderPoints();
                // When cmdOper is set, a diagram exists and no undo is running, the new points go
                // through the diagram's UpdateBorderPoints; otherwise, including during undo, they
                // are applied directly without a command.
                if (Parent != null)
                    if (cmdOper && Diagram != null && !Diagram.IsOperatingUndoCommand)
                        ((IDiagramFun)Diagram).UpdateBorderPoints(this, formPs);
                    else
                        AddBorderPoint(formPs, false);
            }
        }

        /// <summary>
        /// 获取 标签的场景矩形
        /// </summary>
        public virtual Point[] ReGetBorderPoints()
        {
            ITextOper text = Parent as ITextOper;
            if (text != null)
            {
                Rect rc = text.GetTextMetaRectangle(Diagram, this);
                // A label with empty Text still gets a box of at least 10 by 15; a narrower box is
                // widened about its center, so width 4 at X 20 becomes width 10 at X 17.
                if (string.IsNullOrEmpty(Text))
                {
                    if (rc.Width < 10)
                    {
                        double wid1 = rc.Width;
                        rc = rc.WithWidth(10);
                        rc = rc.WithX(rc.X - (10 - wid1) / 2);     //居中
                    }
                    if (rc.Height < 15)
                        rc = rc.WithHeight(15);
                }
                return GeoToolkit.GetPoints(rc);
            }
            else
            {
                // Without a text-operating parent, the label keeps its current scene points.
                return GetScenePos(false);
            }
        }

        /// <summary>
        /// For Sec labels, the tips frame spans the parent's horizontal extent, taken from its
        /// first two diagram points, and the label's height from screenPs, padded by one unit above
        /// and below; other label types draw no frame here.
        /// </summary>
        protected override void DrawTipsFrameType(DrawingContext graphics, IDiagram dgm, Point[] screenPs)
        {
            if (TextType == TextMetaType.Sec && Parent != null)
            {
                Point[] ps = Parent.GetDiagramPos();
                Rect rc = new Rect(ps[0].X, screenPs[0].Y - 1, ps[1].X - ps[0].X, screenPs[2].Y - screenPs[1].Y + 2);
                graphics.DrawRectangle(dgm.GetTipsFramePen(TipsFrameType), rc, 0);
            }
        }

        private string GetFullTextWhenIsText()
        {
            string s = null;
            // A main label shows its parent's Text and falls back to its own only when the
            // parent's is null or empty.
            if (IsMainText)
            {
                if (Parent != null)
                    s = Parent.Text;
                if (string.IsNullOrEmpty(s))
                    s = Text;
            }
            else
                s = Text;
            // With Prefix "A:" and no suffix or body, the result is "A: " rather than "A:".
            if (!string.IsNullOrEmpty(Prefix) && string.IsNullOrEmpty(Suffix) && string.IsNullOrEmpty(s))
            {
                s = " ";    //如果不赋值，文本将为空，会造成TextMetaChanged地方计算时出错
            }
            return Prefix + s + Suffix;
        }

        private string GetFullTextWhenIsFormatDescribe()
        {
            // Null when no parser exists, which includes every AloneText.
            return TextParser == null ? null : TextParser.Text;
        }

        /// <summary>
        /// 设置文本的前后缀
        /// </summary>
        public void SetTextFix(string preFix, string suffix)
        {
            Prefix = preFix;
            Suffix = suffix;
        }

        /// <summary>
        /// 获取字符串的大小
        /// </summary>
        /// <param name="width">给定宽度</param>
        public Size GetTextMetaSize(IDiagram dgm, double width = double.PositiveInfinity, bool allowWrap = true)
        {
            // Picks plain-text measuring or area-sum measuring by the same FormatDescribe test
            // that drawing uses.
            if (string.IsNullOrEmpty(FormatDescribe))
            {
                return GetTextSize(dgm, width, allowWrap);
            }
            else
            {
                return GetFormatDescribeSize(dgm);
            }
        }

        /// <summary>计算字符串大小。 这是 AutoWrap 的关键点
        /// </summary>
        private Size GetTextSize(IDiagram dgm, double width = double.PositiveInfinity, bool allowWrap = true)
        {
            // An empty FullText gives the empty size.
            if (FormattedText != null)
            {
                // A fixed-size, wrapping shape parent whose text is wider than a non-zero scene
                // width gets the layout bounded to that width, with unbounded height, left
                // alignment and top placement.
                if (Parent is IShape shape && !shape.AutoResize && shape.AutoWrap && allowWrap)
                {
                    Rect rc = GetSceneRectangle();
                    if (FormattedText.Width > rc.Width && rc.Width != 0)
                    {
                        SetFormattedText(rc.Width, double.PositiveInfinity, TextAlignment.Left);
                        VerAlign = StringAlignment.Near;
                    }
                }
                // An explicit width is measured by the diagram rather than taken from the cached
                // layout.
                if (width != double.PositiveInfinity)
                    return ((IDiagramFun)dgm).MeasureString(this, width);
                else
                {
                    // Sizes are truncated and padded by one, so 57.3 by 16 gives 58 by 17; an
                    // empty Text adds 2 more to the width.
                    int wid = (int)FormattedText.Width + 1;
                    int hei = (int)FormattedText.Height + 1;
                    if (string.IsNullOrEmpty(Text))
                        wid += 2;   //“输入标题”能显示完全
                    return new Size(wid, hei);
                }
            }
            else return Common.ExtendClass.EmptySize;
        }

        /// <summary>计算格式化数据的大小（包括图片）
        /// </summary> 
        private Size GetFormatDescribeSize(IDiagram dgm)
        {
            if (TextParser == null) return Common.ExtendClass.EmptySize;
            int spaceLen = m_spaceDes;
            // Width starts at one spacing, then adds spacing plus 16 for each area with an IconID
            // and the width of each text; height ends as the tallest text or 16 for icons. An icon
            // area with 40 by 14 text plus a 30 by 18 text area give 2+18+40+30 = 90 by 18.
            double width = spaceLen;
            double height = 0;
            foreach (TextArea txtArea in TextParser.Areas)
            {
                if (!string.IsNullOrEmpty(txtArea.IconID))
                {
                    width += spaceLen + 16;
                    height = 16;
                }

                // Areas with no text, or with no layout, add only their icon.
                if (string.IsNullOrEmpty(txtArea.Text)) continue;
                var formattedText = txtArea.GetFormattedText(TextParser);
                if (formattedText == null)
                    continue;
                var sz = txtArea.GetSize(TextParser);
                width += sz.Width;//wid; //字符串实际宽度和添加标识的宽度
                height = Math.Max(height, sz.Height);//wid; //字符串实际宽度和添加标识的宽度
            }
            return new Size(width, height);
        }

        /// <summary>
        /// Builds a layout of FullText in the current culture; with addEllipsis, outside design
        /// mode and for non-line parents, text wider than Size.Width is cut and ended with "...".
        /// </summary>
        public Avalonia.Media.FormattedText GetFormatted(bool addEllipsis)
        {
            if (string.IsNullOrEmpty(FullText)) return null;

            FontWeight weight = FontPattern.IsBold ? FontWeight.Bold : FontWeight.Normal;
            Typeface typeface = new Typeface(FontPattern.FontName, FontPattern.FontStyle, weight);

            // The limit is the label's own Size width, not the draw rectangle.
            double width = Size.Width;

            var text = FullText;
            FormattedText formattedText = new FormattedText(
                text,
                CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                typeface,
                FontPattern.FontSize,
                FontPattern.FontBrush
            );
            if (!addEllipsis) return formattedText;
            if (formattedText.Width <= width || ((Diagram)Diagram).DesignMode || Parent is ILine)
            {
                return formattedText;
            }

            string ellipsis = "...";
            // CalculateMaxLength counts how many characters fit together with the ellipsis; two
            // fewer are kept, so 5 fitting characters keep 3, and 2 or fewer leave only "...".
            int maxLength = CalculateMaxLength(text, typeface, FontPattern.FontSize, width, ellipsis);
            int d = maxLength - 2;
            string truncatedText = d > 0 ? text.Substring(0, d) + ellipsis : ellipsis;

            FormattedText resultTextBlock = new FormattedText(
                truncatedText,
                CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                typeface,
                FontPattern.FontSize,
                FontPattern.FontBrush
            );

            return resultTextBlock;
        }

        /// <summary>
        /// Measures each character on its own and stops at the first one whose width, added to the
        /// width so far and the ellipsis, exceeds maxWidth. With maxWidth 50, an ellipsis of 9 and
        /// 8 per character, 5 characters fit (40+9=49) and the sixth stops the loop (48+9=57).
        /// </summary>
        private int CalculateMaxLength(string text, Typeface typeface, double fontSize, double maxWidth, string ellipsis)
        {
            FormattedText ellipsisFormat = new FormattedText(
                ellipsis,
                CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                typeface,
                fontSize,
                null
            );
            double ellipsisWidth = ellipsisFormat.Width;

            double accumulatedWidth = 0;
            int length = 0;
            for (int i = 0; i < text.Length; i++)
            {
                FormattedText charFormat = new FormattedText(
                    text[i].ToString(),
                    CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight,
                    typeface,
                    fontSize,
                    null
                );
                double charWidth = charFormat.Width;

                if (accumulatedWidth + charWidth + ellipsisWidth > maxWidth)
                {
                    break;
                }

                accumulatedWidth += charWidth;
                length++;
            }

            return length;
        }


        /// <summary>
        /// 获取文本的值
        /// </summary>
        public string GetText()
        {
            // A label with a format description reports an empty string, since its content is held
            // in FormatDescribe.
            if (string.IsNullOrEmpty(FormatDescribe))
                return Text;
            return string.Empty;
        }

        /// <summary>
        /// 设置文本的值
        /// </summary>
        public void SetText(string text)
        {
            ((IDiagramFun)Diagram).UpdateValue(this, "Text", text);
        }

        /// <summary>
        /// 同时设置名称和文本
        /// </summary>
        /// <param name="operCmd">是否命令操作：支持撤销重做的</param>
        public void SetText(string name, string text, bool operCmd = true)
        {
            // Null arguments become empty strings before either path runs.
            if (name == null) name = string.Empty;
            if (text == null) text = string.Empty;
            // The command path updates Name and Text together in one UpdateValue call; the direct
            // path assigns both without going through the diagram.
            if (operCmd)
            {
                ((IDiagramFun)Diagram).UpdateValue(this, new string[] { "Name", "Text" }, new object[] { name, text });
            }
            else
            {
                Name = name;
                Text = text;
            }
        }

        /// <summary>
        /// 获取文本标签的可视矩形区域（逻辑区域）最大值，宽、高。编辑时用（逻辑区域）
        /// 默认返回空矩形。
        /// </summary>
        public Rect GetTextMetaMaxRectangle()
        {
            // Always returns the empty rectangle here.
            return Common.ExtendClass.EmptyRect;
        }

        public override string ToString()
        {
            string s = FullText ?? string.Empty;
            // The result reads "Text:ab", or with a description "Text:ab FormatDescribe:" followed
            // by the description.
            if (!string.IsNullOrEmpty(FormatDescribe))
            {
                s += " FormatDescribe:" + FormatDescribe;
            }
            return "Text:" + s;
        }

        public override void ClearPoints(bool deep = false)
        {
            base.ClearPoints(deep);
        }

        /// <summary>
        /// Empty override, so border-point changes run no base logic for labels.
        /// </summary>
        protected override void BorderPointChanged(Avalonia.Point[] oldPs, Avalonia.Point[] newPs)
        {
        }
        protected override void OnTextChanged(string oldText, string newText)
        {
            base.OnTextChanged(oldText, newText);
            m_formattedText = null;  //刷新FormattedText - 很重要
        }

        /// <summary>
        /// 编辑状态的矩形：补充 Editor 的矩形
        /// </summary>
        public Rect GetMaxRectWhenEditing(IDiagram dgm)
        {
            // A text-operating parent decides the editing rectangle; otherwise the label's own
            // scene rectangle is used.
            ITextOper lane = Parent as ITextOper;
            if (lane != null)
                return lane.GetMaxRectWhenEditing(dgm, this);
            return GetSceneRectangle();
        }

        // 这样写，基类会自动写文本
        public override void WriteValueTo(Common.EntityDefinition.Collection entities, bool isTemplate = false)
        {
            base.WriteValueTo(entities, isTemplate);
            // textStyle is always written, as the integer value of TextType.
            entities.Add(new Common.EntityDefinition("textStyle", ((int)TextType).ToString()));
            if (!isTemplate)
            {
                // Layout entries are skipped for templates and written only when they differ from
                // their defaults: Center for both alignments and Left for the editing alignment.
                if (HorAlign != StringAlignment.Center)
                    entities.Add(new Common.EntityDefinition("horAlign", ((int)HorAlign).ToString()));
                if (VerAlign != StringAlignment.Center)
                    entities.Add(new Common.EntityDefinition("verAlign", ((int)VerAlign).ToString()));
                if (EditAlign != Avalonia.Layout.HorizontalAlignment.Left)
                    entities.Add(new Common.EntityDefinition("editAlign", ((int)EditAlign).ToString()));
                if (!string.IsNullOrEmpty(Prefix))
                    entities.Add(new Common.EntityDefinition("prefix", Prefix));
                if (!string.IsNullOrEmpty(Suffix))
                    entities.Add(new Common.EntityDefinition("suffix", Suffix));
                if (ReceiveEnterKey)
                    entities.Add(new Common.EntityDefinition("receiveEnterKey", ReceiveEnterKey.ToString()));
            }
            if (!isTemplate)
                entities.Add(new Common.EntityDefinition("standardPointType", ((int)StandardPointType).ToString()));
            if (UpdateTypeID != 0)
                entities.Add(new Common.EntityDefinition("updateTypeID", UpdateTypeID.ToString()));

            // Font entries are appended by FontPattern itself, with the same template flag.
            FontPattern.WriteValueTo(entities, isTemplate);

            if (!string.IsNullOrEmpty(FormatDescribe))
                entities.Add(new Common.EntityDefinition("formatDesc", FormatDescribe));
            if (SelfUpdateTypeID != 0)
                entities.Add(new Common.EntityDefinition("selfUpdateTypeID", SelfUpdateTypeID.ToString()));
            if (!AllowToEdit)
                entities.Add(new Common.EntityDefinition("allowEdit", AllowToEdit.ToString()));
            if (!SecOneClickSelected)
                entities.Add(new Common.EntityDefinition("clickSelected", SecOneClickSelected.ToString()));
            if (!AllowDrawFocusBorder)
                entities.Add(new Common.EntityDefinition("focusBorder", AllowDrawFocusBorder.ToString()));
            if (!AllowSelected)
                entities.Add(new Common.EntityDefinition("allowSelected", AllowSelected.ToString()));
            // Rotation writes three entries together; the angle is formatted in the current
            // culture, while the point uses the invariant format.
            if (IsRotate)
            {
                entities.Add(new Common.EntityDefinition("isRotate", IsRotate.ToString()));
                entities.Add(new Common.EntityDefinition("rotateAngle", RotateAngle.ToString()));
                // The rotation point is saved as "x,y" using the invariant number format.
                entities.Add(new Common.EntityDefinition("rotatePoint", RotatePoint.X.ToString(CultureInfo.InvariantCulture) + "," + RotatePoint.Y.ToString(CultureInfo.InvariantCulture)));
            }
        }

        public override void ReadValueFrom(Common.EntityDefinition.Collection entities, bool isTemplate = false)
        {
            base.ReadValueFrom(entities, isTemplate);
            // int.TryParse sets n to 0 when the text does not parse, overwriting the initial
            // value, so an unparsable textStyle yields (TextMetaType)0; the same holds for the
            // other integer entries below.
            Common.CommonFun.ReadValueFrom(entities, "textStyle", (ed) =>//可空属性
            {
                int n = 2;
                int.TryParse(ed.Value, out n);
                TextType = (TextMetaType)n;
            }, !isTemplate);
            Common.CommonFun.ReadValueFrom(entities, "horAlign", (ed) =>
            {
                int n1 = 1;
                int.TryParse(ed.Value, out n1);
                HorAlign = (StringAlignment)n1;
            }, !isTemplate);
            Common.CommonFun.ReadValueFrom(entities, "verAlign", (ed) =>
            {
                int n1 = 1;
                int.TryParse(ed.Value, out n1);
                VerAlign = (StringAlignment)n1;
            }, !isTemplate);
            Common.CommonFun.ReadValueFrom(entities, "editAlign", (ed) =>
            {
                int n1 = 0;
                int.TryParse(ed.Value, out n1);
                EditAlign = (Avalonia.Layout.HorizontalAlignment)n1;
            }, !isTemplate);
            // Prefix and Suffix are read through their setters, which clear the cached layout.
            Common.CommonFun.ReadValueFrom(entities, "prefix", (ed) =>
            {
                Prefix = ed.Value;
            }, true);
            Common.CommonFun.ReadValueFrom(entities, "suffix", (ed) =>
            {
                Suffix = ed.Value;
            }, true);
            Common.CommonFun.ReadValueFrom(entities, "receiveEnterKey", (ed) =>
            {
                bool n1 = true;
                bool.TryParse(ed.Value, out n1);
                ReceiveEnterKey = n1;
            }, !isTemplate);
            Common.CommonFun.ReadValueFrom(entities, "standardPointType", (ed) =>
            {
                int n1 = 0;
                int.TryParse(ed.Value, out n1);
                StandardPointType = (StandardPointType)n1;
            }, !isTemplate);
            Common.CommonFun.ReadValueFrom(entities, "updateTypeID", (ed) =>
            {
                int n1 = 1;
                int.TryParse(ed.Value, out n1);
                UpdateTypeID = n1;
            }, !isTemplate);


            FontPattern.ReadValueFrom(entities, isTemplate);
            // Writes the field directly, bypassing the setter's parser reset.
            Common.CommonFun.ReadValueFrom(entities, "formatDesc", (ed) =>//可空属性
            {
                m_formatDescribe = ed.Value;
            }, true);
            Common.CommonFun.ReadValueFrom(entities, "selfUpdateTypeID", (ed) =>
            {
                int n1 = 1;
                int.TryParse(ed.Value, out n1);
                SelfUpdateTypeID = n1;
            }, !isTemplate);
            Common.CommonFun.ReadValueFrom(entities, "allowEdit", (ed) =>
            {
                bool nAllowToEdit;
                bool.TryParse(ed.Value, out nAllowToEdit);
                AllowToEdit = nAllowToEdit;
            }, !isTemplate);
            Common.CommonFun.ReadValueFrom(entities, "clickSelected", (ed) =>
            {
                bool result;
                bool.TryParse(ed.Value, out result);
                SecOneClickSelected = result;
            }, !isTemplate);
            Common.CommonFun.ReadValueFrom(entities, "focusBorder", (ed) =>
            {
                bool bAllowDrawFocusBorder;
                bool.TryParse(ed.Value, out bAllowDrawFocusBorder);
                AllowDrawFocusBorder = bAllowDrawFocusBorder;
            }, !isTemplate);
            Common.CommonFun.ReadValueFrom(entities, "allowSelected", (ed) =>
            {
                bool nAllowSeleted;
                bool.TryParse(ed.Value, out nAllowSeleted);
                AllowSelected = nAllowSeleted;
            }, !isTemplate);
            // A second read of editAlign, which assigns only when the value parses.
            Common.CommonFun.ReadValueFrom(entities, "editAlign", (ed) =>
            {
                int n;
                if (int.TryParse(ed.Value, out n))
                    EditAlign = (Avalonia.Layout.HorizontalAlignment)n;
            }, !isTemplate);
            Common.CommonFun.ReadValueFrom(entities, "isRotate", (ed) =>
            {
                bool nIsRotate;
                bool.TryParse(ed.Value, out nIsRotate);
                IsRotate = nIsRotate;
            }, !isTemplate);
            Common.CommonFun.ReadValueFrom(entities, "rotateAngle", (ed) =>
            {
                double nRotateAngle;
                double.TryParse(ed.Value, out nRotateAngle);
                RotateAngle = nRotateAngle;
            }, !isTemplate);
            // Parses "x,y" with the invariant culture, matching the format WriteValueTo uses.
            Common.CommonFun.ReadValueFrom(entities, "rotatePoint", (ed) =>
            {
                string[] values = ed.Value.Split(',');
                double.TryParse(values[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double x);
                double.TryParse(values[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double y);
                RotatePoint = new Point(x, y);
            }, !isTemplate);
        }

        /// <summary>
        /// 将HTML的字符串变为普通字符串
        /// </summary>
        protected string NoHTML(string text)
        {
            // Text that does not begin exactly with "<html>" (case-sensitive), including null, is
            // returned unchanged.
            if (string.IsNullOrEmpty(text) || !text.StartsWith("<html>")) return text;
            //去掉多余的样式
            int idx = text.IndexOf("<style>");
            // A style block is cut out only when both the opening and closing tags are found past
            // position 0.
            if (idx > 0)
            {
                int idx1 = text.IndexOf("</style>");
                if (idx1 > 0)
                {
                    string s = text.Substring(0, idx - 1);
                    string s1 = text.Substring(idx1 + 8, text.Length - (idx1 + 8));
                    text = s + s1;
                }
            }
            // This first group normalizes line breaks, whitespace, paragraphs and list items; the
            // second group strips scripts, tags and comments, then replaces or drops character
            // entities.
            text = Regex.Replace(text, @"<br>", "\n", RegexOptions.IgnoreCase);  //<br>替换为\n
            text = Regex.Replace(text, @">\n", ">", RegexOptions.IgnoreCase);   //>\n替换为>
            text = Regex.Replace(text, @">\t", ">", RegexOptions.IgnoreCase);   //>\t替换为>
            text = Regex.Replace(text, @"\s+", " ", RegexOptions.IgnoreCase);   //多个空格替换为一个空格
            text = Regex.Replace(text, @"</p>[\n\s*]", "</p>", RegexOptions.IgnoreCase); //去掉</p>后的回车
            text = Regex.Replace(text, @"</p>\s*<p>", "\r\n", RegexOptions.IgnoreCase);  //</p>\s*<p>，替换为\r\n
            text = Regex.Replace(text, @"<li>", "\r\n      ●<li>", RegexOptions.IgnoreCase); // 添加项目编号

            string v = Regex.Replace(text, @"<script[^>]*?>.*?</script>", "", RegexOptions.IgnoreCase);  //去掉脚本
            v = Regex.Replace(v, @"<(.[^>]*)>", "", RegexOptions.IgnoreCase);          //去掉HTML标签
            v = Regex.Replace(v, @"-->", "", RegexOptions.IgnoreCase);
            v = Regex.Replace(v, @"<!--.*", "", RegexOptions.IgnoreCase);

            v = Regex.Replace(v, @"&#160;", "", RegexOptions.IgnoreCase);
            v = Regex.Replace(v, @"&#(\d+);", "", RegexOptions.IgnoreCase);
            v = Regex.Replace(v, @"&rsquo", "", RegexOptions.IgnoreCase);
            v = Regex.Replace(v, @"&ldquo;", "", RegexOptions.IgnoreCase);
            v = Regex.Replace(v, @"&rdquo", "", RegexOptions.IgnoreCase);
            v = Regex.Replace(v, @"&(quot|#34);", "\"", RegexOptions.IgnoreCase);
            v = Regex.Replace(v, @"&(amp|#38);", "&", RegexOptions.IgnoreCase);
            v = Regex.Replace(v, @"&(lt|#60);", "<", RegexOptions.IgnoreCase);
            v = Regex.Replace(v, @"&(gt|#62);", ">", RegexOptions.IgnoreCase);
            v = Regex.Replace(v, @"&(nbsp|#160);", "\r\n", RegexOptions.IgnoreCase);
            v = Regex.Replace(v, @"&(iexcl|#161);", "¡", RegexOptions.IgnoreCase);
            v = Regex.Replace(v, @"&(cent|#162);", "¢", RegexOptions.IgnoreCase);
            v = Regex.Replace(v, @"&(pound|#163);", "£", RegexOptions.IgnoreCase);
            v = Regex.Replace(v, @"&(copy|#169);", "©", RegexOptions.IgnoreCase);
            v = Regex.Replace(v, @"&#(\d+);", "", RegexOptions.IgnoreCase);
            v = Regex.Replace(v, @"<img[^>]*>;", "", RegexOptions.IgnoreCase);
            // Leading and trailing whitespace is trimmed from the final result.
            return v.Trim();
        }

        /// <summary>
        /// 根据给定宽高设置格式化文本
        /// </summary>
        /// <param name="width">给定宽度</param>
        /// <param name="height">给定高度</param>
        public virtual void SetFormattedText(double width = double.PositiveInfinity, double height = double.PositiveInfinity, TextAlignment align = TextAlignment.Center)
        {
            // Bounds the cached layout to the given size and alignment; skipped for rotated
            // labels, for a width or height of 1 or less, and when there is no text. The bounds
            // last until the cache is cleared.
            if (FormattedText != null && !IsRotate && width > 1 && height > 1)
            {
                FormattedText.MaxTextWidth = width;
                FormattedText.MaxTextHeight = height;
                FormattedText.TextAlignment = align;
            }
        }

        /// <summary>
        /// Name, size, style and bold changes can alter the text's extent, so they refit the border
        /// points as an undoable step before dropping the layout; underline, italic and colour
        /// changes only drop it.
        /// </summary>
        public override void FontNameChanged(string fontName)
        {
            ResetFormBorderPoints(true);
            ResetFormattedText();
        }

        public override void FontSizeChanged(double fontSize)
        {
            ResetFormBorderPoints(true);
            ResetFormattedText();
        }

        public override void FontStyleChanged(Avalonia.Media.FontStyle fontStyle)
        {
            ResetFormBorderPoints(true);
            ResetFormattedText();
        }

        public override void FontUnderlineChanged(bool isUnderline)
        {
            ResetFormattedText();
        }

        public override void FontBoldChanged(bool isBold)
        {
            ResetFormBorderPoints(true);
            ResetFormattedText();
        }

        public override void FontItalicChanged(bool isItalic)
        {
            ResetFormattedText();
        }

        /// <summary>
        /// 字体颜色改变时，要重置，否则不好更新
        /// </summary>
        public override void FontColorChanged()
        {
            ResetFormattedText();
        }


        private void ResetFormattedText()
        {
            FormattedText = null;
            // An AloneText rebuilds its layout at once and bounds it to its current scene width
            // and height, start aligned.
            if (this is AloneText)
            {
                Point[] ps = GetScenePos(false);
                SetFormattedText(ps[1].X - ps[0].X, ps[2].Y - ps[1].Y, Avalonia.Media.TextAlignment.Start);
            }
            // A ShapeMeta parent is asked to recompute its size for the new text.
            if (Parent is ShapeMeta shapeMeta)
            {
                shapeMeta.SetOptimalSize(SetSizeType.None);
            }
        }

        public override void DeletedElement(IElement[] eles)
        {
            base.DeletedElement(eles);
            // The parent is told about the deleted label, except while an undo command is running.
            if (Parent != null && !Diagram.IsOperatingUndoCommand)
            {
                Parent.ChildrenTextMetaElementDeleted(this);
            }
        }
    }
}
