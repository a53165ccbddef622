/*
 * Draws a rectangle-based shape that shows a left and a right mark string, braces by default, at
 * its two vertical edges, with its main text filling the box. Fill, border and moving are switched
 * off in the constructor. LeftFormattedText and RightFormattedText each build an Avalonia
 * FormattedText from their mark and TextMeta's font, and keep it until either of those changes.
 * DrawShape draws the base shape first and then places both marks, vertically centered. The marks
 * are saved and loaded as the "leftMark" and "rightMark" entities, and the optimal width makes
 * room for them.
 */
using Avalonia.Media;
using Avalonia;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using System.Globalization;

namespace MelveRel.DiagramMap.Core.Model.Shape
{
    /// <summary>
    /// 约束条件。常见的有角括号和简化大括号
    /// </summary>
    public class Constraint : Rectangle
    {
        #region 属性

        /// <summary>
        /// 大括号左侧约束
        /// </summary>
        public string LeftMark
        {
            get { return m_leftMark; }
            set { m_leftMark = value; }
        }
        /// <summary>
        /// Left mark text, an opening brace until it is set directly or by ReadValueFrom through
        /// the "leftMark" entity.
        /// </summary>
        private string m_leftMark = "{";

        /// <summary>
        /// 大括号右侧约束
        /// </summary>
        public string RightMark
        {
            get { return m_rightMark; }
            set { m_rightMark = value; }
        }
        /// <summary>
        /// Right mark text, a closing brace until it is set directly or read from the "rightMark"
        /// entity.
        /// </summary>
        private string m_rightMark = "}";

        /// <summary>
        /// 缓存大括号左侧格式化
        /// </summary>
        private FormattedText LeftFormattedText
        {
            get
            {
                // The left mark is formatted on first use and formatted again whenever the
                // LeftMark or the font it was built from has changed.
                var font = TextMeta.FontPattern;
                // The boxed tuple is compared with Equals, which checks it element by element. A
                // change in the mark, font name, style, boldness, size or brush, by that element's
                // own equality, makes the cached text stale.
                var key = (this.LeftMark, font.FontName, font.FontStyle, font.IsBold, font.FontSize, font.FontBrush);
                if (m_leftFormattedText == null || !Equals(m_leftKey, key))
                {
                    m_leftKey = key;
                    var weight = font.IsBold ? FontWeight.Bold : FontWeight.Normal;
                    var typeFace = new Typeface(font.FontName, font.FontStyle, weight);
                    m_leftFormattedText = new FormattedText(this.LeftMark, CultureInfo.InvariantCulture, FlowDirection.LeftToRight, typeFace, font.FontSize, font.FontBrush)
                    {
                        TextAlignment = TextAlignment.Center,
                        Trimming = TextTrimming.CharacterEllipsis,
                    };
                }
                return m_leftFormattedText;
            }
        }

        /// <summary>
        /// 缓存大括号右侧格式化
        /// </summary>
        private FormattedText RightFormattedText
        {
            get
            {
                // The right mark is cached like the left, and formatted again when RightMark
                // or the font changes.
                var font = TextMeta.FontPattern;
                var key = (this.RightMark, font.FontName, font.FontStyle, font.IsBold, font.FontSize, font.FontBrush);
                if (m_rightFormattedText == null || !Equals(m_rightKey, key))
                {
                    m_rightKey = key;
                    var weight = font.IsBold ? FontWeight.Bold : FontWeight.Normal;
                    var typeFace = new Typeface(font.FontName, font.FontStyle, weight);
                    m_rightFormattedText = new FormattedText(this.RightMark, CultureInfo.InvariantCulture, FlowDirection.LeftToRight, typeFace, font.FontSize, font.FontBrush)
                    {
                        TextAlignment = TextAlignment.Center,
                        Trimming = TextTrimming.CharacterEllipsis,
                    };
                }
                return m_rightFormattedText;
            }
        }
        /// <summary>
        /// Cached mark texts and the keys they were built from. The keys hold boxed tuples and stay
        /// null until the matching property is first read.
        /// </summary>
        private FormattedText m_leftFormattedText = null;
        private FormattedText m_rightFormattedText = null;
        private object m_leftKey = null;
        private object m_rightKey = null;

        #endregion 属性




        #region 默认样式

        /// <summary>
        /// 默认宽度
        /// </summary>
        public override int DefaultWidth
        {
            get;
            set;
        } = 30;

        /// <summary>
        /// 默认高度
        /// </summary>
        public override int DefaultHeight
        {
            get;
            set;
        } = 20;

        #endregion 默认样式



        /// <summary>
        /// Only the marks and the text are visible: no fill, no border, and the shape cannot be
        /// moved.
        /// </summary>
        public Constraint()
        {
            this.FillPattern.IsFill = false;
            this.BorderPattern.IsDraw = false;
            this.AllowMove = false;
        }

        /// <summary>
        /// 实际绘制成型状
        /// </summary>
        /// <param name="context"></param>
        /// <param name="dgm"></param>
        /// <param name="screenPs"></param>
        protected override void DrawShape(DrawingContext context, IDiagram dgm, Avalonia.Point[] screenPs)
        {
            base.DrawShape(context, dgm, screenPs);
            // ydiff is the box height from point 0 down to point 3, and each mark is lowered by
            // half the spare height. For example, a 20-high box and 14-high text start the text 3
            // below the top; text taller than the box gives a negative offset.
            double ydiff = screenPs[3].Y - screenPs[0].Y;
            // The left mark starts at the left edge. The right mark is shifted left by its own
            // width, so its right edge meets the box's right edge.
            if (this.LeftFormattedText != null)
                context.DrawText(LeftFormattedText, new Avalonia.Point(screenPs[0].X, screenPs[0].Y + (ydiff - LeftFormattedText.Height) / 2));
            if (this.RightFormattedText != null)
                context.DrawText(RightFormattedText, new Avalonia.Point(screenPs[1].X - RightFormattedText.Width, screenPs[1].Y + (ydiff - RightFormattedText.Height) / 2));
        }

        /// <summary>
        /// Only the main text gets a rectangle, which is the whole scene rectangle of the shape.
        /// Every other text meta gets the empty rectangle.
        /// </summary>
        public override Avalonia.Rect GetTextMetaRectangle(IDiagram dgm, ITextMeta txtElem)
        {
            if (txtElem.IsMainText)
                return GetSceneRectangle();
            return ExtendClass.EmptyRect;
        }

        /// <summary>
        /// The marks are appended after the base entities, under the keys ReadValueFrom reads back.
        /// </summary>
        public override void WriteValueTo(EntityDefinition.Collection entities, bool isTemplate = false)
        {
            base.WriteValueTo(entities, isTemplate);
            entities.Add(new EntityDefinition("leftMark", LeftMark));
            entities.Add(new EntityDefinition("rightMark", RightMark));
        }

        public override void ReadValueFrom(EntityDefinition.Collection entities, bool isTemplate = false)
        {
            // Base values are read first, then each mark is assigned from its entity through the
            // callbacks passed to CommonFun.ReadValueFrom.
            base.ReadValueFrom(entities, isTemplate);
            CommonFun.ReadValueFrom(entities, "leftMark", (ed) => { LeftMark = ed.Value; }, !isTemplate);
            CommonFun.ReadValueFrom(entities, "rightMark", (ed) => { RightMark = ed.Value; }, !isTemplate);
        }

        public override Avalonia.Size GetOptimalSize(OptimalSizeType type = OptimalSizeType.None, double cwidth = 0)
        {
            // The base optimal width is widened by twice the measured width of LeftMark, which
            // stands in for both marks. For example, a base width of 40 and a 6-wide "{" give 52;
            // the height stays as the base computed it.
            var s = base.GetOptimalSize(type, cwidth);
            var ss = Diagram.MeasureString(LeftMark, TextMeta.FontPattern);

            s = s.WithWidth(s.Width + ss.Width * 2);
            return s;
        }

        protected override void BorderPointChanged(Avalonia.Point[] oldPs, Avalonia.Point[] newPs)
        {
            // After the border moves, the text metas' border points are reset from the new border,
            // so the main text rectangle (the whole shape) follows it.
            base.BorderPointChanged(oldPs, newPs);
            ResetAllTextMetasBorderPoints(Diagram, true);
        }
    }
}
