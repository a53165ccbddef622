/*
 * Draws and lays out a document-style rectangle whose top-right corner is replaced by a square
 * notch of side m_triangleLen, crossed by a diagonal line. GetBorderPoints turns the four corner
 * points into that six-point outline, and the drawing and drag and target frames all use it.
 * Layout stacks the text boxes inside the body. Constraint and tag-value texts hang right-aligned
 * under the notch, and the main text sits below them, narrowed by the notch width. Size,
 * stereotype and edit-width results are widened or narrowed by the same notch length.
 */
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using Avalonia;
using Avalonia.Layout;
using Avalonia.Media;
using System.Linq;

namespace MelveRel.DiagramMap.Core.Model.Shape
{
    public class DocumentShape : Rectangle
    {
        /// <summary>
        /// Side length of the corner notch, in scene units. Every border, text, icon and size
        /// calculation below adds or subtracts it, so changing it reshapes the whole layout.
        /// </summary>
        protected int m_triangleLen = 15;

        /// <summary>
        /// New shapes start at 100 by 50 and grow and wrap to fit their text.
        /// </summary>
        public DocumentShape()
        {
            DefaultWidth = 100;
            DefaultHeight = 50;
            AutoResize = true;
            AutoWrap = true;
        }

        /// <summary>
        /// Expects ps as the corners top-left, top-right, bottom-right, bottom-left, and keeps
        /// ps[0], ps[2] and ps[3]. Example: with ps[1] at (200,100) and a length of 15, p1 is
        /// (185,100), p2 is (185,115) and p3 is (200,115), so the outline steps in and down around
        /// the corner.
        /// </summary>
        private Point[] GetBorderPoints(Point[] ps)
        {
            Point p1 = new Point(ps[1].X - m_triangleLen, ps[1].Y);
            Point p2 = new Point(p1.X, p1.Y + m_triangleLen);
            Point p3 = new Point(ps[1].X, p2.Y);

            return new Point[] { ps[0], p1, p2, p3, ps[2], ps[3] };
        }

        protected override void DrawShape(DrawingContext graphics, IDiagram dgm, Point[] screenPs)
        {
            Point[] border = GetBorderPoints(screenPs);
            Avalonia.Media.IBrush brush = null;
            // The brush stays null unless FillPattern.IsFill is set, so the polygon can be drawn
            // as an outline only.
            if (FillPattern.IsFill) brush = FillPattern.FillBrush;
            ExtendClass.DrawPolygon(graphics, brush, BorderPattern.Pen, border);
            // Draws the diagonal from p1 to p3 across the notch, which gives the folded-corner
            // look.
            graphics.DrawLine(BorderPattern.Pen, border[1], border[3]);
        }

        /// <summary>
        /// Passes the notched outline rather than the plain rectangle, so the drag frame follows
        /// the drawn shape.
        /// </summary>
        public override void DrawBorderFrameWhenIsDrag(DrawingContext graphics, IDiagram dgm, MovedElement mov, Point[] screenPs)
        {
            Point[] border = GetBorderPoints(screenPs);
            base.DrawBorderFrameWhenIsDrag(graphics, dgm, mov, border);
        }

        public override void DrawBorderFrameWhenIsTrg(DrawingContext graphics, IDiagram dgm, Point[] screenPs)
        {
            Point[] border = GetBorderPoints(screenPs);
            base.DrawBorderFrameWhenIsTrg(graphics, dgm, border);
        }

        public override void CreatedElement(IDiagram dgm)
        {
            base.CreatedElement(dgm);
            // SetTextFormat reads Diagram and pushes new text points into it, so it must run after
            // base.CreatedElement.
            SetTextFormat();
            AutoWrap = true;
        }

        private void SetTextFormat()
        {
            // Main text is aligned left and top, grows vertically and accepts Enter, so the user
            // can type multi-line text.
            TextMeta.EditAlign = HorizontalAlignment.Left;
            TextMeta.HorAlign = StringAlignment.Near;
            TextMeta.VerAlign = StringAlignment.Near;
            TextMeta.ExtensionType = TextExtensionType.Ver;
            TextMeta.ReceiveEnterKey = true;

            FormattedText txts = TextMeta.FormattedText;
            if (txts != null)
            {
                txts.TextAlignment = TextAlignment.Left;
            }

            // Uses this class's own layout rules to find where the main text box now belongs.
            Rect r = GetTextMetaRectangle(Diagram, TextMeta);

            // TriggerBusinessStore is called while TextMeta still holds its old border points,
            // before UpdateBorderPoints replaces them.
            Diagram.TriggerBusinessStore(TextMeta, false);
            Point[] ps = GeoToolkit.GetPoints(r);
            Diagram.UpdateBorderPoints(TextMeta, ps);
        }

        /// <summary>
        /// Main text follows the base layout. Constraint and tag-value texts are placed under the
        /// notch. Any other text type gets an empty rectangle.
        /// </summary>
        public override Rect GetTextMetaRectangle(IDiagram dgm, ITextMeta txtElem)
        {
            if (txtElem.TextType == TextMetaType.Main)
            {
                return base.GetTextMetaRectangle(dgm, txtElem);
            }
            else if (txtElem.TextType == TextMetaType.Constraint)
            {
                return GetConstraintRectangle(dgm, txtElem, GetScenePos());
            }
            else if (txtElem.TextType == TextMetaType.TagValue)
            {
                return GetTagValueTextRectangle(dgm, txtElem, GetScenePos());
            }
            else
            {
                return ExtendClass.EmptyRect;
            }
        }

        protected override Rect GetMainTextRectWhenDoNotDisplay(IDiagram dgm, Point[] scenePs)
        {
            // Removes the notch from the width, and the notch plus one unit from the top. Example:
            // a 100 by 50 scene rectangle becomes 85 by 34, starting 16 units lower.
            Rect r = GetSceneRectangle();
            r = new Rect(r.X, r.Y + m_triangleLen + 1, r.Width - m_triangleLen, r.Height - (m_triangleLen + 1));
            // Constraint and tag-value texts are measured unwrapped and stacked above the main
            // text. Each one present pushes the main box down by its height.
            ITextMeta cTxt = GetAllTextMeta().FirstOrDefault(s => s.TextType == TextMetaType.Constraint);
            if (cTxt != null)
            {
                Size s = cTxt.GetTextMetaSize(dgm, double.PositiveInfinity);
                r = new Rect(r.X, r.Y + s.Height, r.Width, r.Height - s.Height);
            }
            cTxt = GetAllTextMeta().FirstOrDefault(s => s.TextType == TextMetaType.TagValue);
            if (cTxt != null)
            {
                Size s = cTxt.GetTextMetaSize(dgm, double.PositiveInfinity);
                r = new Rect(r.X, r.Y + s.Height, r.Width, r.Height - s.Height);
            }

            return r;
        }

        protected override Rect GetMainTextRectWhenTextOnly(IDiagram dgm, Point[] scenePs)
        {
            Rect r = GetSceneRectangle();

            // Without stereotypes the top margin is the notch. With stereotypes it is the
            // stereotype height, which GetOptimalStereotypeSize has already widened by the notch.
            if (Stereotype.Names.IsEmpty())
            {
                r = new Rect(r.X, r.Y + m_triangleLen + 1, r.Width - m_triangleLen, r.Height - (m_triangleLen + 1));
            }
            else
            {
                Size sp = GetOptimalStereotypeSize();
                r = new Rect(r.X, r.Y + sp.Height + 1, r.Width - m_triangleLen, r.Height - (sp.Height + 1));
            }
            ITextMeta mDtase = GetAllTextMeta().FirstOrDefault(s => s.IsMainText);
            if (mDtase != null)
            {
                Size s = mDtase.GetTextMetaSize(dgm, r.Width);
            }
            ITextMeta cTxt = GetAllTextMeta().FirstOrDefault(s => s.TextType == TextMetaType.Constraint);
            if (cTxt != null)
            {
                Size s = cTxt.GetTextMetaSize(dgm, double.PositiveInfinity);
                r = new Rect(r.X, r.Y + s.Height, r.Width, r.Height - s.Height);
            }
            cTxt = GetAllTextMeta().FirstOrDefault(s => s.TextType == TextMetaType.TagValue);
            if (cTxt != null)
            {
                Size s = cTxt.GetTextMetaSize(dgm, double.PositiveInfinity);
                r = new Rect(r.X, r.Y + s.Height, r.Width, r.Height - s.Height);
            }
            return r;
        }

        protected override Rect GetMainTextRectWhenIconText(IDiagram dgm, Point[] scenePs)
        {
            return GetMainTextRectWhenTextOnly(dgm, scenePs);
        }

        protected override Rect GetMainTextRectWhenIcon(IDiagram dgm, Point[] scenePs)
        {
            return GetMainTextRectWhenDoNotDisplay(dgm, scenePs);
        }

        /// <summary>
        /// Computes the box for a constraint text, or for a tag-value text when no constraint
        /// exists.
        /// </summary>
        protected Rect GetConstraintRectangle(IDiagram dgm, ITextMeta txtElem, Point[] ps)
        {
            double y = ps[0].Y;
            if (Stereotype.Names.IsEmpty())
            {
                y += m_triangleLen + 1;
            }
            else
            {
                Size s = GetOptimalStereotypeSize();
                y += s.Height + 1 + m_triangleLen + 1;
            }
            // Measured without wrapping, then right-aligned against the notch's left edge and
            // placed just below the notch. Example: with ps[1] at (200,100) and a text width of
            // 40, the box starts at (145,115).
            Size size = txtElem.GetTextMetaSize(dgm, double.PositiveInfinity, false);
            Rect r = new Rect(ps[1].X - m_triangleLen - size.Width, ps[1].Y + m_triangleLen, size.Width, size.Height);
            return r;
        }

        /// <summary>
        /// Places the tag-value text directly below the constraint box, with the two right edges
        /// aligned. If there is no constraint, it takes the constraint's slot instead.
        /// </summary>
        protected Rect GetTagValueTextRectangle(IDiagram dgm, ITextMeta txtElem, Point[] ps)
        {
            ITextMeta cTextMeta = GetAllTextMeta().FirstOrDefault(s => s.TextType == TextMetaType.Constraint);
            if (cTextMeta != null)
            {
                Rect r = GetConstraintRectangle(dgm, cTextMeta, ps);
                Size size = txtElem.GetTextMetaSize(dgm, double.PositiveInfinity, false);
                Rect r2 = new Rect(r.Right - size.Width, r.Bottom, size.Width, size.Height);
                return r2;
            }
            else
            {
                return GetConstraintRectangle(dgm, txtElem, ps);
            }
        }

        protected override Size GetOptimalStereotypeSize()
        {
            Size s = base.GetOptimalStereotypeSize();
            // An empty size stays empty, so a shape without stereotypes gains no notch width here.
            if (s != ExtendClass.EmptySize)
                s = new Size(s.Width + m_triangleLen, s.Height);
            return s;
        }

        /// <summary>
        /// The stereotype line runs from one unit inside the left edge and stops short of the
        /// notch.
        /// </summary>
        protected override Rect GetStereotypeTextRectWhenTextOnly(IDiagram dgm, Point[] ps)
        {
            double x = ps[0].X + 1;
            double w = ps[1].X - 1 - m_triangleLen;
            double y = ps[0].Y + 1;

            return GetStereotypeTextRectangle(dgm, x, w, y);
        }

        protected override Rect GetStereotypeIconRectangle(Point[] ps)
        {
            if (Icon != null)
            {
                // A 16 by 16 icon sits flush with the right edge, just below the notch.
                return new Rect(ps[1].X - 0 - 16, ps[1].Y + m_triangleLen + 0, 16, 16);
            }
            else
            {
                return ExtendClass.EmptyRect;
            }
        }

        protected override Size GetOptimalMainTextSize(OptimalSizeType type, double cWidth = 0)
        {
            string str = Text;
            if (string.IsNullOrEmpty(str)) str = "杉石";

            Point[] ps = GetScenePos();
            double _cWidth = cWidth;
            Size textSize;
            if (_cWidth == 0)
            {
                // The text is wrapped to the shape width minus the notch and 2 units, or to cWidth
                // minus the same amount when cWidth is non-zero. Example: a 100-wide shape wraps
                // at 83.
                textSize = TextMeta.GetTextMetaSize(Diagram, ps[1].X - ps[0].X - m_triangleLen - 2);
            }
            else
                textSize = TextMeta.GetTextMetaSize(Diagram, cWidth - m_triangleLen - 2);
            // The returned height adds back the notch and 2 units, so the text clears the corner.
            return new Size(textSize.Width, textSize.Height + m_triangleLen + 2);
        }

        public override void OnStereotypeNameChanged(string[] oldNames, string[] newNames)
        {
            base.OnStereotypeNameChanged(oldNames, newNames);
            // Cached text points are cleared before TextMeta.GetSceneRectangle is requested, so
            // the rectangle is asked for after the points are reset.
            ClearTextPoints(true);
            TextMeta?.GetSceneRectangle();
        }

        public override void LoadCompleted(IDiagram dgm)
        {
            base.LoadCompleted(dgm);
            // After loading, the shape stops auto-resizing while keeping wrap. The main text is
            // then formatted to the DragUp optimal size.
            AutoResize = false;
            AutoWrap = true;
            Size s = GetOptimalSize(OptimalSizeType.DragUp);
            TextMeta?.SetFormattedText(s.Width, s.Height, TextAlignment.Left);
        }

        protected override void BorderPointChanged(Point[] oldPs, Point[] newPs)
        {
            base.BorderPointChanged(oldPs, newPs);
            if (TextMeta != null)
            {
                // All text boxes are relaid first, so the main text's scene points used next
                // reflect the new border.
                ResetAllTextMetasBorderPoints(Diagram);
                Point[] ps = TextMeta.GetScenePos();
                // Width is taken from the top edge (ps[1].X minus ps[0].X) and height from the
                // right edge (ps[2].Y minus ps[1].Y) of the text box.
                TextMeta.SetFormattedText(ps[1].X - ps[0].X, ps[2].Y - ps[1].Y, TextAlignment.Left);
            }
        }

        public override Size GetOptimalSize(OptimalSizeType type = OptimalSizeType.None, double cwidth = 0)
        {
            Size s = base.GetOptimalSize(type, cwidth);
            // Widens the base optimal size by the notch, so the text area keeps its computed width
            // beside the corner.
            return new Size(s.Width + m_triangleLen, s.Height);
        }

        public override Rect GetMaxRectWhenEditing(IDiagram dgm, ITextMeta txtElem)
        {
            Rect r = base.GetMaxRectWhenEditing(dgm, txtElem);
            // Narrows the editing area by the notch plus 2 units, matching the wrap width used in
            // GetOptimalMainTextSize.
            r = r.WithWidth(r.Width - m_triangleLen - 2);
            return r;
        }
    }
}
