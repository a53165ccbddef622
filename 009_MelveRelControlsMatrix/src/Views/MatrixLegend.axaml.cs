/*
 * Draws a legend for a matrix control: a title, then one row for each distinct relation type in
 * the owning control's main matrix, each row showing a diagonal arrow in that type's pen followed
 * by the type's label. Font and placement settings come from the static MatrixControl.Param, and
 * pens come from MainControl.MatrixRegion, so MainControl must be set before anything beyond the
 * white background is drawn. GetImage replays Render into an off-screen bitmap sized by Rect. A
 * pointer press makes this legend the owner's selected control, clears both trees' selections and
 * schedules repaints.
 */
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using MelveRel.Controls.Matrix.Common;
using MelveRel.Controls.Matrix.Models;

namespace MelveRel.Controls.Matrix.Views
{
    public partial class MatrixLegend : UserControl, IConvertToImage
    {
        public virtual FormattedText FormattedText
        {
            get
            {
                // Built on first access from the current font settings and reused after that, so
                // the title is measured only once.
                if (m_formattedText == null)
                {
                    Typeface typeface = new(MatrixControl.Param.FontName);
                    m_formattedText = new FormattedText(m_legendName, System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight, typeface, MatrixControl.Param.FontSize, MatrixControl.Param.FontBrush)
                    {
                        TextAlignment = TextAlignment.Center,
                        Trimming = TextTrimming.WordEllipsis,
                    };
                }
                return m_formattedText;
            }
        }

        private string m_legendName = "图例";
        private FormattedText? m_formattedText = null;
        public double ZoomLevel
        {
            get => m_zoolLevel;
            set
            {
                if (m_zoolLevel == value)
                    return;

                m_zoolLevel = value;
            }
        }
        private double m_zoolLevel = 1.0f;
        public MatrixControl MainControl { get; set; }

        public Rect Rect
        {
            // Without an owner the legend has no area; otherwise it is anchored at the origin with
            // the owner's legend width and height.
            get => MainControl switch
            {
                null => ExtendClass.EmptyRect,
                _ => new(0, 0, MainControl.GetLegendWidth(), MainControl.GetLegendHeight())
            };
        }

        /// <summary>
        /// Row height of each legend entry, in pixels; the arrow cell is a square of this size.
        /// </summary>
        private int m_lengendHeight = 20;
        /// <summary>
        /// Inset of the arrow's ends from the cell edges, and the leg length of its head.
        /// </summary>
        private int m_arrowToEdge = 6;
        private int m_arrowSize = 3;

        public MatrixLegend()
        {
            InitializeComponent();
        }

        public override void Render(DrawingContext context)
        {
            base.Render(context);
            // The background is filled before the placement check, so the area is cleared even
            // when no legend is drawn.
            context.FillRectangle(Brushes.White, Rect);

            if (MatrixControl.Param.LegendLocType == LegendLocType.None)
                return;

            // Only top-left placement draws content; any other placement leaves just the
            // background.
            if(MatrixControl.Param.LegendLocType == LegendLocType.Top_Left_Corner)
                DrawLegendWhenTopLeftConern(context);
        }

        private void DrawLegendWhenTopLeftConern(DrawingContext context)
        {
            if (MainControl == null) return;
            context.DrawText(FormattedText, new Point(0, 0));

            // Duplicate types collapse to one row, but null and empty strings are distinct values,
            // so both can produce rows with the fallback label.
            var rtypes = MainControl.mainMatrix.DataRelations.Select(s => s.RelationType).Distinct().ToArray();
            if (rtypes.Length == 0) return;

            int x = 10;
            int y = (int)FormattedText.Height + 5;
            int lh = m_lengendHeight;
            for (int i = 0, l = rtypes.Length; i < l; i++)
            {
                var type = rtypes[i];
                if(string.IsNullOrEmpty(type))
                {
                    type = "关系";
                }
                // Example: a title 16 high gives y = 21, so row i = 2 starts at 21 + 2 * 20 = 61,
                // and its arrow cell is 20 by 20 at (10, 61).
                int top = y + i * lh;
                Rect rowcir = new Rect(x, top, lh, lh);
                DrawLegendSingleArrow(context, rowcir, true, type);

                {
                    Typeface typeface = new(MatrixControl.Param.FontName);
                    FormattedText text = new(type, System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight, typeface, MatrixControl.Param.FontSize, MatrixControl.Param.FontBrush)
                    {
                        TextAlignment = TextAlignment.Center,
                        Trimming = TextTrimming.WordEllipsis,
                    };
                    // The label starts at the arrow cell's right edge and is centred vertically: a
                    // row 20 high with text 14 high gives an offset of 3.
                    rowcir = new Rect(rowcir.Right, top + (int)(rowcir.Height - text.Height) / 2, (int)text.Width + 2, (int)text.Height);
                    context.DrawText(text, rowcir.TopLeft);
                }
            }
        }

        private void DrawLegendSingleArrow(DrawingContext context, Rect rc, bool rowToCol, string relationType)
        {
            if (MainControl == null) return;

            // The line and the head come from separate GetPen calls; if either is null, no arrow
            // is drawn, but the label still is.
            var pen = MainControl.MatrixRegion.GetPen(relationType, false);
            var brush = MainControl.MatrixRegion.GetPen(relationType, true);
            if (pen == null || brush == null)
                return;

            if (rowToCol)
            {
                // The arrow runs from bottom-left to top-right. For a cell at (10, 61) it runs
                // from (16, 75) to (24, 67), and the head's legs end at (21, 67) and (24, 70).
                var leftTop = new Point(rc.X + m_arrowToEdge, rc.Bottom - m_arrowToEdge);
                var rightTop = new Point(rc.Right - m_arrowToEdge, rc.Y + m_arrowToEdge);
                context.DrawLine(pen, leftTop, rightTop);
                var a1 = new Point(rightTop.X - m_arrowSize, rightTop.Y);
                var a2 = new Point(rightTop.X, rightTop.Y + m_arrowSize);
                context.DrawLines(brush, [a1, rightTop, a2]);
            }
            else
            {
                // The reverse direction runs from top-right to bottom-left, with the head at the
                // bottom-left end.
                var leftTop = new Point(rc.Right - m_arrowToEdge, rc.Y + m_arrowToEdge);
                var rightTop = new Point(rc.X + m_arrowToEdge, rc.Bottom - m_arrowToEdge);
                context.DrawLine(pen, leftTop, rightTop);
                var a1 = new Point(rightTop.X, rightTop.Y - m_arrowSize);
                var a2 = new Point(rightTop.X + m_arrowSize, rightTop.Y);
                context.DrawLines(brush, [a1, rightTop, a2]);
            }
        }

        public IImage GetImage(bool currScreen = true)
        {
            if (MainControl == null)
                return null;

            var rt = Rect;
            // Fractional legend sizes are truncated to whole pixels.
            var image = new RenderTargetBitmap(new PixelSize((int)rt.Width, (int)rt.Height));
            using (var context = image.CreateDrawingContext())
            {
                // The bitmap is drawn through the same Render path as the screen, so both show the
                // same content.
                Render(context);
            }
            return image;
        }

        protected override void OnPointerPressed(PointerPressedEventArgs e)
        {
            // The selection is set and the tree selections are cleared before the invalidations,
            // so the scheduled repaints show the new state.
            if(MainControl != null)
                MainControl.SelectedControl = this;
            MainControl?.horTree.RemoveSelectedNodes();
            MainControl?.verTree.RemoveSelectedNodes();
            MainControl?.horTree.InvalidateVisual();
            MainControl?.verTree.InvalidateVisual();
            MainControl?.MatrixRegion.InvalidateVisual();
            MainControl?.OnClickedMatrix(HitTarget.Default);
        }

        protected override void OnPointerReleased(PointerReleasedEventArgs e)
        {
            base.OnPointerReleased(e);
            // The release is forwarded to the owning control with this legend as the source.
            MainControl?.OnMouseReleased(this, e);
        }
    }
}
