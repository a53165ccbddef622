/*
 * Draws direction arrows on top of a port's normal rendering and handles updates to the arrow
 * direction. Draw lets the base port paint first, then converts the port's scene corners to
 * diagram points and picks a routine by ArrowType and then by BorderNo, so one border gets
 * opposite arrows for Input and Output. Each arrow routine draws a shaft across the port's midline
 * with the border pen, then one or two open arrowheads. Direction changes arrive through
 * UpdatePropertyValue, which parses an integer from the update and applies it as the new
 * ArrowType.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using MelveRel.DiagramMap.Algorithm;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Model.Shape;
using MelveRel.DiagramMap.Core.Interface;
using Newtonsoft.Json;
using MelveRel.DiagramMap.Core.Model.Line.Infer.Creating.Implement;
using MelveRel.DiagramMap.Core.Interface.EndPointPositionInfer;

namespace MelveRel.DiagramMap.Core.Model.Shape
{
    /// <summary>
    /// 有箭头的端口。输入输出或可相互
    /// </summary>
    public class PortTrace : Port
    {
        /// <summary>
        /// 绘制
        /// </summary>
        /// <param name="graphics">画布</param>
        /// <param name="dgm">图形</param>
        public override void Draw(DrawingContext graphics, IDiagram dgm)
        {
            base.Draw(graphics, dgm);
            // Arrows are only added for simple ports with a direction set; otherwise the port
            // looks exactly as the base drew it. An ArrowType other than Input, Output or Both
            // adds nothing.
            if (ArrowType != ArrowType.None && IsSimplePort)
            {
                // The arrow routines work in diagram coordinates, so the scene corners are
                // converted once here and the same array goes to whichever routine runs.
                Point[] screenPs = dgm.GetDiagramPtsByScenePts(GetScenePos());
                if (ArrowType == ArrowType.Input)
                {
                    this.DrawWhenInput(graphics, dgm, screenPs);
                }
                else if (ArrowType == ArrowType.Output)
                {
                    this.DrawWhenOutput(graphics, dgm, screenPs);
                }
                else if (ArrowType == ArrowType.Both)
                {
                    this.DrawWhenBoth(graphics, dgm, screenPs);
                }
            }

        }

        /// <summary>
        /// Arrowhead size in diagram units: m_arrowDeltaY is how far the arms reach back from the
        /// tip along the shaft, and m_arrowDeltaX is how far each arm spreads to either side, so
        /// each head is 5 long and 6 wide.
        /// </summary>
        int m_arrowDeltaX = 3;
        int m_arrowDeltaY = 5;

        /// <summary>
        /// 绘制输入端口
        /// </summary>
        void DrawWhenInput(DrawingContext graphics, IDiagram dgm, Point[] screenPs)
        {
            // Input and Output map each border to opposite directions; a BorderNo outside 0 to 3
            // draws no arrow.
            switch (BorderNo)
            {
                case 3:
                    DrawArrowToRight(graphics, dgm, screenPs);
                    break;
                case 1:
                    DrawArrowToLeft(graphics, dgm, screenPs);
                    break;
                case 0:
                    DrawArrowToBottom(graphics, dgm, screenPs);
                    break;
                case 2:
                    DrawArrowToTop(graphics, dgm, screenPs);
                    break;
            }
        }

        /// <summary>
        /// 绘制输出端口
        /// </summary>
        void DrawWhenOutput(DrawingContext graphics, IDiagram dgm, Point[] screenPs)
        {
            switch (BorderNo)
            {
                case 3:
                    DrawArrowToLeft(graphics, dgm, screenPs);
                    break;
                case 1:
                    DrawArrowToRight(graphics, dgm, screenPs);
                    break;
                case 0:
                    DrawArrowToTop(graphics, dgm, screenPs);
                    break;
                case 2:
                    DrawArrowToBottom(graphics, dgm, screenPs);
                    break;
            }
        }

        /// <summary>
        /// 绘制输入与输出端口
        /// </summary>
        void DrawWhenBoth(DrawingContext graphics, IDiagram dgm, Point[] screenPs)
        {
            // Borders 0 and 2 get a vertical double arrow, and borders 1 and 3 get a horizontal
            // one.
            switch (BorderNo)
            {
                case 0:
                case 2:
                    DrawTopBottom(graphics, dgm, screenPs);
                    break;
                case 1:
                case 3:
                    DrawLeftRight(graphics, dgm, screenPs);
                    break;
            }
        }

        /// <summary>
        /// 绘制向左的箭头
        /// </summary>
        protected virtual void DrawArrowToLeft(DrawingContext graphics, IDiagram canvas, Point[] screenPs)
        {
            // The shaft runs along the middle between the Y of points 0 and 3, from point 0's X to
            // point 1's X, with the tip at point 0's X. Example: X from 100 to 120 and Y from 40
            // to 60 give mY 50, tip (100,50) and arms ending at (105,47) and (105,53).
            double mY = (screenPs[0].Y + screenPs[3].Y) / 2;
            var p = new Point(screenPs[0].X, mY);
            graphics.DrawLine(this.BorderPattern.Pen, p, new Point(screenPs[1].X, mY));

            // Despite the names, sY holds the X where the arms end and sX holds the sideways
            // spread of 3.
            double sY = screenPs[0].X + m_arrowDeltaY;
            var sX = m_arrowDeltaX;
            graphics.DrawLines(this.BorderPattern.Pen, new Point[] { new Point(sY, mY - sX), p, new Point(sY, mY + sX) });
        }

        /// <summary>
        /// 绘制向右的箭头
        /// </summary>
        protected virtual void DrawArrowToRight(DrawingContext graphics, IDiagram canvas, Point[] screenPs)
        {
            double mY = (screenPs[0].Y + screenPs[3].Y) / 2;
            var p = new Point(screenPs[1].X, mY);
            graphics.DrawLine(this.BorderPattern.Pen, new Point(screenPs[0].X, mY), new Point(p.X, p.Y));

            // The arms end 5 units left of the tip at point 1's X, so the head opens back toward
            // point 0. Example: point 1 at X 120 with mY 50 gives arms ending at (115,47) and
            // (115,53).
            double sY = screenPs[1].X - m_arrowDeltaY;
            var sX = m_arrowDeltaX;
            graphics.DrawLines(this.BorderPattern.Pen, new Point[] { new Point(sY, mY - sX), p, new Point(sY, mY + sX) });
        }

        /// <summary>
        /// 绘制向上的箭头
        /// </summary>
        protected virtual void DrawArrowToTop(DrawingContext graphics, IDiagram canvas, Point[] screenPs)
        {
            // The shaft runs down the middle between the X of points 0 and 1, from point 0's Y to
            // point 2's Y, and the tip sits at point 0's Y with the arms ending 5 units below it.
            double mX = (screenPs[0].X + screenPs[1].X) / 2;
            var p = new Point(mX, screenPs[0].Y);
            graphics.DrawLine(this.BorderPattern.Pen, new Point(mX, screenPs[0].Y), new Point(mX, screenPs[2].Y));

            double sY = screenPs[0].Y + m_arrowDeltaY;
            var sX = m_arrowDeltaX;
            graphics.DrawLines(this.BorderPattern.Pen, new Point[] { new Point(mX - sX, sY), p, new Point(mX + sX, sY) });
        }

        /// <summary>
        /// 绘制向下的箭头
        /// </summary>
        protected virtual void DrawArrowToBottom(DrawingContext graphics, IDiagram canvas, Point[] screenPs)
        {
            double mX = (screenPs[0].X + screenPs[1].X) / 2;
            // The tip is placed at point 2's Y and the arm ends 5 units above point 3's Y. For a
            // port spanning Y 40 to 60, the arms end at Y 55, 3 units either side of mX.
            var p = new Point(mX, screenPs[2].Y);

            graphics.DrawLine(this.BorderPattern.Pen, new Point(mX, screenPs[0].Y), new Point(mX, screenPs[2].Y));

            double sY = screenPs[3].Y - m_arrowDeltaY;
            var sX = m_arrowDeltaX;
            graphics.DrawLines(this.BorderPattern.Pen, new Point[] { new Point(mX - sX, sY), p, new Point(mX + sX, sY) });
        }

        /// <summary>
        /// 绘制上下的箭头
        /// </summary>
        protected virtual void DrawTopBottom(DrawingContext graphics, IDiagram canvas, Point[] points)
        {
            //上箭头
            var mX = (points[0].X + points[1].X) / 2;
            // Both heads share one vertical shaft. The upper head is drawn first, tipped at point
            // 0's Y.
            var p = new Point(mX, points[0].Y);
            graphics.DrawLine(this.BorderPattern.Pen, mX, points[0].Y, mX, points[2].Y);

            double sY = points[0].Y + m_arrowDeltaY;
            var sX = m_arrowDeltaX;
            graphics.DrawLines(this.BorderPattern.Pen, new Point[] { new Point(mX - sX, sY), p, new Point(mX + sX, sY) });

            //下箭头
            mX = (points[0].X + points[1].X) / 2;
            // mX is recomputed to the same value, so the lower head sits on the same shaft, tipped
            // at point 2's Y with its arms ending 5 units above point 3's Y.
            p = new Point(mX, points[2].Y);

            sY = points[3].Y - m_arrowDeltaY;
            sX = m_arrowDeltaX;
            graphics.DrawLines(this.BorderPattern.Pen, new Point[] { new Point(mX - sX, sY), p, new Point(mX + sX, sY) });
        }

        /// <summary>
        /// 绘制左右的箭头
        /// </summary>
        protected virtual void DrawLeftRight(DrawingContext graphics, IDiagram canvas, Point[] points)
        {
            // The horizontal shaft is drawn once. The left head is tipped at point 0's X with its
            // arms ending 5 units to its right.
            double mY = (points[0].Y + points[3].Y) / 2;
            var p = new Point(points[0].X, mY);
            graphics.DrawLine(BorderPattern.Pen, p, new Point(points[1].X, mY));

            // Here sX is the X where the arms end and sY is the sideways spread of 3, the reverse
            // of the naming in the single-arrow routines.
            double sX = points[0].X + m_arrowDeltaY;
            var sY = m_arrowDeltaX;
            graphics.DrawLines(BorderPattern.Pen, new Point[] { new Point(sX, mY - sY), p, new Point(sX, mY + sY) });

            mY = (points[0].Y + points[3].Y) / 2;
            // The right head reuses the same midline and is tipped at point 1's X, with its arms
            // ending 5 units to its left.
            p = new Point(points[1].X, mY);

            sX = points[1].X - m_arrowDeltaY;
            sY = m_arrowDeltaX;
            graphics.DrawLines(BorderPattern.Pen, new Point[] { new Point(sX, mY - sY), p, new Point(sX, mY + sY) });
        }

        /// <summary>
        /// Port-direction updates are taken here so that they set ArrowType. Every other update
        /// type goes to the base port.
        /// </summary>
        protected override void UpdatePropertyValue(IDiagram dgm, ITextMeta[] textMetas, BusinessUpdateContent content)
        {
            //箭头方向
            if (content.UpdateType == (int)PropertyUpdateType.PortDirection)
            {
                UpdatePortDirection(dgm, content);
            }
            else
            {
                base.UpdatePropertyValue(dgm, textMetas, content);
            }
        }

        //更新箭头方向
        private void UpdatePortDirection(IDiagram dgm, BusinessUpdateContent content)
        {
            // The direction stays 0 when the update has no items, when the first item's text is
            // null or empty, or when the trimmed text is not an integer, since int.TryParse writes
            // 0 on failure. Only the first item is read.
            int directionInt = 0;
            if (content.Items.Count > 0)
            {
                var direction = content.Items[0];
                if (!string.IsNullOrEmpty(direction.Text))
                    int.TryParse(direction.Text.Trim(), out directionInt);
            }

            // The integer is cast straight to ArrowType. A number with no matching Input, Output,
            // Both or None member is kept as it is, and Draw then adds no arrow for it.
            ArrowType newArrTy = (ArrowType)directionInt;
            // Without a diagram the property is set directly. With one, the change is passed to
            // the diagram's UpdateValue by property name, and the diagram applies it.
            if (dgm == null)
            {
                this.ArrowType = newArrTy;
                return;
            }
            dgm.UpdateValue(this, nameof(this.ArrowType), newArrTy);
        }

    }
}
