/*
 * Draws a decision diamond that shows a short key string, "IF" by default, centered along the top
 * of the shape, with the main text laid out in the band below it. The key's FormattedText is built
 * lazily from the main text's font. It is dropped whenever the key string or the border points
 * change, so the next Draw rebuilds it. Drawing, text layout and sizing all measure the key
 * through GetKeyStringRect, and the key is saved and loaded under the "keyStr" entry.
 */
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Shape;
using Avalonia;
using Avalonia.Media;

namespace MelveRel.DiagramMap.GarleRen.Element.Other
{
    /// <summary>
    /// 判断框形状
    /// </summary>
    public class DiamondExt : Diamond
    {
        public FormattedText KeyFormattedText
        {
            get
            {
                // Built once and cached; it stays null while there is no TextMeta, and Draw then
                // skips the key.
                if (m_keyFormattedText == null && TextMeta != null)
                {
                    Typeface font = new Typeface(TextMeta.FontPattern.FontName, TextMeta.FontPattern.FontStyle);
                    m_keyFormattedText = new FormattedText(KeyString, System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
                        font, TextMeta.FontPattern.FontSize, TextMeta.FontPattern.FontBrush);
                }
                return m_keyFormattedText;
            }
        }

        public string KeyString
        {
            get
            {
                // A null set through the setter reads back as an empty string, which Draw,
                // WriteValueTo and GetKeyStringRect all treat as no key.
                if (m_keyString == null) m_keyString = string.Empty;
                return m_keyString;
            }
            set
            {
                if (m_keyString != value)
                {
                    m_keyString = value;
                    // Dropping the cached text makes KeyFormattedText rebuild with the new string
                    // on next access.
                    m_keyFormattedText = null;
                }
            }
        }

        private string m_keyString = "IF";//判断框内显示的key字符串
        private FormattedText m_keyFormattedText = null;

        public DiamondExt()
        {
            AllowChangeBorderByTextChanged = true;
        }

        public override void Draw(DrawingContext context, IDiagram dgm)
        {
            base.Draw(context, dgm);

            if (!string.IsNullOrEmpty(KeyString))
            {
                // The key rectangle is computed in scene coordinates and converted to drawing
                // coordinates; an empty rectangle means there was no diagram, font or key to
                // measure.
                Rect rc = Diagram.GetDiagramRectangle(GetKeyStringRect(dgm));
                if (rc != ExtendClass.EmptyRect && KeyFormattedText != null)
                {
                    context.DrawText(KeyFormattedText, rc.TopLeft);
                }
            }
        }

        private Rect GetKeyStringRect(IDiagram dgm)
        {
            Point[] pts = GetScenePos();
            if (string.IsNullOrEmpty(KeyString) || dgm == null || TextMeta == null)
            {
                return ExtendClass.EmptyRect;
            }
            Size source = dgm.MeasureString(KeyString, TextMeta.FontPattern);
            // Centers the measured key between the first two scene points and puts its top on the
            // first point's Y; e.g. points at X 100 and 200 with a 20-wide key give x = 150 - 10 =
            // 140.
            double x = (pts[0].X + pts[1].X) / 2 - source.Width / 2;
            double y = pts[0].Y;
            return new Rect(x, y, source.Width, source.Height);
        }

        public override Rect GetTextMetaRectangle(IDiagram dgm, ITextMeta txtElem)
        {
            Point[] pts = GetScenePos();
            Size size = GetKeyStringRect(dgm).Size;
            // The main text gets the vertical span between points 1 and 2 minus two key heights,
            // and starts one key height down so it sits below the key; e.g. a 100-high span and a
            // 14-high key leave 72.
            double h = pts[2].Y - pts[1].Y - size.Height * 2;
            Size size2 = txtElem.GetTextMetaSize(dgm, double.PositiveInfinity, true);
            // A zero measured width is replaced by 30 so empty text still gets a usable rectangle.
            if (size2.Width == 0) size2 = size2.WithWidth(30);

            return new Rect(pts[0].X + (pts[1].X - pts[0].X - size2.Width) / 2, pts[0].Y + size.Height, size2.Width, h);
        }

        public override void CreatedElement(IDiagram dgm)
        {
            base.CreatedElement(dgm);

            ////默认虚假不允许用户拖动
            if (TextMeta != null)
            {
                TextMeta.AllowMove = false;
            }
        }

        public override void WriteValueTo(EntityDefinition.Collection entities, bool isTemplate = false)
        {
            base.WriteValueTo(entities, isTemplate);

            if (!string.IsNullOrEmpty(KeyString))
                entities.Add(new EntityDefinition("keyStr", KeyString));

        }

        public override void ReadValueFrom(EntityDefinition.Collection entities, bool isTemplate = false)
        {
            base.ReadValueFrom(entities, isTemplate);

            CommonFun.ReadValueFrom(entities, "keyStr",
                                  (EntityDefinition ed) =>
                                  {
                                      KeyString = ed.Value;
                                  }, isTemplate == false);
        }

        public override Size GetOptimalSize(OptimalSizeType type = OptimalSizeType.Normal, double cwidth = 0)
        {
            Size size = base.GetOptimalSize(type, cwidth);
            // Width grows to the widest of base size, main text and key, height to key plus main
            // text, then 20 is added to each; e.g. base 80x40, text 100x20, key 16x14 gives
            // 100x40, returned as 120x60.
            Size textsize = TextMeta.GetTextMetaSize(true);
            if (size.Width < textsize.Width)
            {
                size = size.WithWidth(textsize.Width);
            }
            
            Size ksize = GetKeyStringRect(Diagram).Size;
            if (size.Width < ksize.Width)
            {
                size = size.WithWidth(ksize.Width);
            }
            if (size.Height < ksize.Height + textsize.Height)
            {
                size = size.WithHeight(ksize.Height + textsize.Height);
            }

            size = size.WithWidth(size.Width + 20);
            size = size.WithHeight(size.Height + 20);
            return size;
        }

        protected override void BorderPointChanged(Point[] oldPs, Point[] newPs)
        {
            base.BorderPointChanged(oldPs, newPs);

            // Both cached texts depend on the shape's geometry, so they are cleared before the
            // text metas are re-laid out against the new border points.
            m_keyFormattedText = null;
            if (TextMeta != null)
            {
                TextMeta.FormattedText = null;
                ResetAllTextMetasBorderPoints(Diagram, true);
            }
        }
    }
}
