/*
 * Draws a legend box that lists relation line patterns: a caption, then one row per pattern with a
 * sample line and its relation name. AddLinePatterns fills the pattern list and resizes the box to
 * fit the caption and the names. DrawLegend later lays the rows out with the same spacing and
 * stores each row's line end points and text rectangle back on its pattern. When any stored
 * position changes during a draw, the diagram is asked once to store business data for this
 * legend.
 */
using Avalonia;
using Avalonia.Media;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Shape;
using System.Globalization;

namespace MelveRel.DiagramMap.GarleRen.Element.Relation
{
    public class RelationLegend : Rectangle
    {
        /// <summary>
        /// Spacing in scene units: the sample line length, the gap between rows, and the margin
        /// around the caption and before each name.
        /// </summary>
        private int m_lineLength = 80;
        private int m_shortInterval = 4;
        private int m_longInterval = 8;

        private string m_legendText = "Legend";
        /// <summary>
        /// Built on first use from the caption and the current text font, then kept, so later font
        /// changes do not rebuild it.
        /// </summary>
        private FormattedText m_formattedText = null;

        private RelationLinePattern.Collection m_linePatterns = null;

        public override int DefaultWidth { get; set; } = 250;
        public override int DefaultHeight { get; set; } = 40;
        public RelationLinePattern.Collection LinePatterns
        {
            get
            {
                if (m_linePatterns == null) m_linePatterns = new RelationLinePattern.Collection();
                return m_linePatterns;
            }
        }


        public FormattedText FormattedText
        {
            get
            {
                if (m_formattedText == null)
                {
                    Typeface typeface = new Typeface(TextMeta.FontPattern.FontName, FontStyle.Normal, FontWeight.Normal, FontStretch.Normal);
                    m_formattedText = new FormattedText(m_legendText, CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
                        typeface, TextMeta.FontPattern.FontSize, TextMeta.FontPattern.FontBrush);
                }

                return m_formattedText;
            }
        }

        public RelationLegend()
        {
            AllowPointMove = false;
            FillPattern.FillColor1 = Colors.White;
            FillPattern.FillColor2 = Colors.White;

            VisibleOptimalSize = false;
            AllowGotoMark = false;

            TypeID = "813";
            BaseTypeID = TypeID;
        }

        protected override void DrawShape(DrawingContext graphics, IDiagram dgm, Point[] screenPs)
        {
            // With no patterns the method returns before the base draw, so an empty legend leaves
            // no box on screen.
            if (LinePatterns.Count == 0) { return; }

            base.DrawShape(graphics, dgm, screenPs);

            DrawLegend(graphics, dgm);
        }

        private void DrawLegend(DrawingContext graphics, IDiagram dgm)
        {
            // Rows are laid out in scene coordinates from the top-left point and converted to
            // diagram coordinates only for drawing.
            Point[] scenePs = GetScenePos(false);

            double kXStart = scenePs[0].X + m_longInterval;
            double kY = scenePs[0].Y + m_longInterval;
            Size kSize = GetCaptionSize(dgm);
            Rect kRc = dgm.GetDiagramRectangle(new Rect(scenePs[0].X, kY, scenePs[1].X - scenePs[0].X, kSize.Height));
            graphics.DrawText(FormattedText, kRc.TopLeft);
            // Rows start one long interval below the caption: with an 8 margin and a 16 high
            // caption, the first row's top sits 32 below the legend's top.
            kY += kSize.Height + m_longInterval;
            bool bModify = false;
            for (int i = 0; i < LinePatterns.Count; i++)
            {
                string value = LinePatterns[i].RelationName;
                // An empty name keeps the size measured for the previous row, or the caption size
                // on the first row, so the row still advances by that height.
                if (!string.IsNullOrEmpty(value))
                {
                    kSize = dgm.MeasureString(value, TextMeta.FontPattern);
                }
                // The sample line is 80 wide, starts at the left margin and sits at the row's
                // vertical middle: for a 16 high name it is 8 below the row top.
                Point kStartPoint = new Point(kXStart, kY + kSize.Height / 2);
                Point kEndPoint = new Point(kXStart + m_lineLength, kY + kSize.Height / 2);
                Point kDiaStart = dgm.GetDiagramPtByScenePt(kStartPoint);
                Point kDiaEnd = dgm.GetDiagramPtByScenePt(kEndPoint);

                graphics.DrawLine(LinePatterns[i].Pen, kDiaStart, kDiaEnd);

                // Start and End are compared and kept as scene points, while Rect below is kept
                // after conversion to diagram coordinates.
                if (LinePatterns[i].Start != kStartPoint || LinePatterns[i].End != kEndPoint)
                {
                    //需要触发业务数据存储，记录线的点和模式的关系
                    LinePatterns[i].Start = kStartPoint;
                    LinePatterns[i].End = kEndPoint;
                    bModify = true;
                }

                if (kSize.Height != 0)
                {
                    // The name starts one long interval right of the line end, which is 96 in from
                    // the legend's left edge.
                    Rect kTxtRc = new Rect(kXStart + m_lineLength + m_longInterval, kY, kSize.Width, kSize.Height);
                    kTxtRc = dgm.GetDiagramRectangle(kTxtRc);
                    Brush fontBrush = TextMeta.FontPattern.FontBrush;
                    if (fontBrush != null)
                    {
                        var formattedText = LinePatterns[i].GetFormattedText(TextMeta.FontPattern.FontName, TextMeta.FontPattern.FontSize, fontBrush);
                        if (formattedText != null) graphics.DrawText(formattedText, kTxtRc.TopLeft);
                    }

                    if (LinePatterns[i].Rect != kTxtRc)
                    {
                        //需要触发业务数据存储，记录线的点和模式的关系
                        LinePatterns[i].Rect = kTxtRc;
                        bModify = true;
                    }
                }

                // The next row starts one short interval below this one.
                kY += kSize.Height + m_shortInterval;
            }

            // Storing once after the loop means a redraw with several changed rows makes a single
            // business store call.
            if (bModify) dgm.TriggerBusinessStore(this, false);
        }

        private Size GetCaptionSize(IDiagram dgm)
        {
            return dgm.MeasureString(m_legendText, TextMeta.FontPattern);
        }

        /// <summary>
        /// Replaces all patterns, then computes the size that DrawLegend's layout needs, and moves
        /// the border only when that size differs from the current one.
        /// </summary>
        public void AddLinePatterns(IDiagram dgm, RelationLinePattern[] patterns)
        {
            LinePatterns.Clear();
            foreach (var pattern in patterns)
            {
                LinePatterns.Add(pattern);
            }

            double kTxtWidth = 0;
            // Height is the caption with a long interval above and below, plus each named row's
            // height and a short interval: a 16 high caption and two 16 high names give
            // 8+16+8+20+20 = 72.
            double kVerticalLength = m_longInterval + GetCaptionSize(dgm).Height + m_longInterval;
            foreach (var pattern in patterns)
            {
                if (!string.IsNullOrEmpty(pattern.RelationName))
                {
                    Size kSize = dgm.MeasureString(pattern.RelationName, TextMeta.FontPattern);
                    if (kTxtWidth < kSize.Width)
                    {
                        kTxtWidth = kSize.Width;
                    }

                    kVerticalLength += kSize.Height + m_shortInterval;
                }
            }

            // Width is three long intervals, the line and the widest name: a widest name of 60
            // gives 8+80+8+60+8 = 164.
            double kHorizonLength = m_longInterval + m_lineLength + m_longInterval + kTxtWidth + m_longInterval;
            double cxHeight = kVerticalLength;
            Size kSizeNow = Size;
            bool bModify = false;
            if (kHorizonLength != kSizeNow.Width)
            {
                bModify = true;
            }

            if (cxHeight != kSizeNow.Height)
            {
                bModify = true;
            }

            if (bModify)
            {
                //移动边界数据

                Point[] scenePs = GetScenePos(false);
                // The top-left point stays and the other points are rebuilt from it: index 1 gets
                // the new right X, index 2 the right X and new bottom Y, and index 3 keeps its X
                // and takes that bottom Y.
                scenePs[1] = new Point(scenePs[0].X + kHorizonLength, scenePs[1].Y);
                scenePs[2] = new Point(scenePs[1].X, scenePs[1].Y + cxHeight);
                scenePs[3] = new Point(scenePs[3].X, scenePs[2].Y);
                dgm.UpdateBorderPoints(this, scenePs);
            }
        }

        public override void CreatedElement(IDiagram dgm)
        {
            base.CreatedElement(dgm);
            // Runs after the base setup, so the legend text cannot be edited in place and shows no
            // focus border.
            TextMeta.AllowToEdit = false;
            TextMeta.AllowDrawFocusBorder = false;
        }
    }
}
