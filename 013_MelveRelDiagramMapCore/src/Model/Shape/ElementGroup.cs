/*
 * A document shape that also carries an element name and a generated subtitle of the form {name =
 * "X", size = N}. N is the number of entries returned by GetLines. The subtitle's unwrapped width
 * sets the minimum main text width. The subtitle is also written out as a "subtitle" entity when
 * values are saved. The main text box leaves room for one extra line below the stereotype.
 */
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using Avalonia;
using Avalonia.Media;
using System;
using System.Linq;

namespace MelveRel.DiagramMap.Core.Model.Shape
{
    public class ElementGroup : DocumentShape
    {
        private string m_elementName = null;
        public string ElementName
        {
            get { return m_elementName; }
            // Only assigns when the value differs. A null name appears as an empty name inside the
            // subtitle, because string concatenation treats null as empty.
            set { if (m_elementName != value) { m_elementName = value; } }
        }

        /// <summary>
        /// Recomputed on every read, so the subtitle always reflects the current line count.
        /// </summary>
        private int Count { get { return GetLines().Count; } }
        private string Subtitle { get { return "{name = \"" + ElementName + "\", size = " + Count.ToString() + "}"; } }

        protected override void DrawShape(DrawingContext graphics, IDiagram dgm, Point[] screenPs)
        {
            base.DrawShape(graphics, dgm, screenPs);
            Rect r = GetStereotypeTextRectangle(dgm, GetScenePos());
            Point[] ps = GetScenePos();

            Size s = dgm.MeasureString(Subtitle, TextMeta.FontPattern.FontName, TextMeta.FontPattern.FontSize, ps[1].X - ps[0].X - 2);
            Point p2 = new Point(ps[0].X + 1, r.Top + 1);
        }

        /// <summary>
        /// Uses scene points for every case. Main text goes through this class's own layout, and
        /// constraint and tag-value texts reuse the DocumentShape placement.
        /// </summary>
        public override Rect GetTextMetaRectangle(IDiagram dgm, ITextMeta txtElem)
        {
            Point[] ps = GetScenePos();
            if (txtElem.TextType == TextMetaType.Main)
            {
                return GetMainTextRectangle(dgm, txtElem, ps);
            }
            else if (txtElem.TextType == TextMetaType.Constraint)
            {
                return GetConstraintRectangle(dgm, txtElem, ps);
            }
            else if (txtElem.TextType == TextMetaType.TagValue)
            {
                return GetTagValueTextRectangle(dgm, txtElem, ps);
            }
            else
            {
                return ExtendClass.EmptyRect;
            }
        }


        private Rect GetMainTextRectangle(IDiagram dgm, ITextMeta txtElem, Point[] ps)
        {
            // Measures the main text wrapped to the shape width minus 2. Its height reserves one
            // line of space when stereotypes are shown.
            Size singleTextSize = txtElem.GetTextMetaSize(dgm, ps[1].X - ps[0].X - 2);
            Rect r = GetSceneRectangle();

            if (Stereotype.Names.IsEmpty())
            {
                r = new Rect(r.X, r.Y + m_triangleLen + 1, r.Width - m_triangleLen, r.Height - (m_triangleLen + 1));
            }
            else
            {
                // With stereotypes, the top offset is the stereotype height plus that line plus 2.
                // Example: a height of 20 and a line of 15 push the box down 37 units.
                Size sp = GetOptimalStereotypeSize();
                double h = sp.Height + 1 + singleTextSize.Height + 1;
                r = new Rect(r.X, r.Y + h, r.Width - m_triangleLen, r.Height - h);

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

        protected override Size GetOptimalMainTextSize(OptimalSizeType type, double cWidth = 0)
        {
            Point[] ps = GetScenePos();

            // The subtitle is measured with unlimited width, so it never wraps, and its width acts
            // as a floor for the main text width.
            Size idSize = Diagram.MeasureString(Subtitle, TextMeta.FontPattern.FontName, TextMeta.FontPattern.FontSize, double.PositiveInfinity);
            string str = Text;
            if (string.IsNullOrEmpty(str)) str = "杉石";

            Size textSize = TextMeta.GetTextMetaSize(Diagram, ps[1].X - ps[0].X);

            // The wider of the subtitle and the wrapped text wins. The height adds the notch and 2
            // units, as in DocumentShape.
            double width = Math.Max(idSize.Width, textSize.Width);
            return new Size(width, textSize.Height + m_triangleLen + 2);
        }

        public override void WriteValueTo(EntityDefinition.Collection entities, bool isTemplate = false)
        {
            base.WriteValueTo(entities, isTemplate);
            // Appended after the base entities, so the saved record carries the subtitle string as
            // computed at save time.
            entities.Add(new EntityDefinition("subtitle", Subtitle));
        }
    }
}
