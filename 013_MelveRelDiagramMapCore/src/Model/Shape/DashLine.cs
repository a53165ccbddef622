/*
 * Draws separator lines as unfilled, borderless rectangles that render only one line through their
 * middle, either horizontal or vertical depending on HorLine. SplitLine holds the shared
 * behaviour. Rotate flips the orientation and rotates the border points through the diagram.
 * Dragging a single point is held to the line's own axis, and drag feedback is drawn thicker.
 * HorSplitLine and VerSplitLine set default sizes and place the text label: above the start of a
 * horizontal line, or at the start of a vertical line and rotated about its first point.
 */
using MelveRel.DiagramMap.Core.Model;
using Avalonia;
using System.Xml.Linq;
using Avalonia.Media;
using Avalonia.Controls;
using System;
using Avalonia.Media.Imaging;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;

namespace MelveRel.DiagramMap.Core.Model.Shape
{
    public class SplitLine: Rectangle
    {
        /// <summary>
        /// 是否是横线
        /// </summary>
        public bool HorLine { get; set; } = true;

        public SplitLine() : base()
        {
            // Fill and border are switched off, but DrawShape still draws with the border pen, so
            // the visible line takes its colour, width and dash from BorderPattern.
            this.FillPattern.IsFill = false;
            this.BorderPattern.IsDraw = false;
            this.BorderPattern.DashStyle = LineDashStyle.Custom;
            AllowChangeBorderByTextChanged = false;
            MinSize = new Size(1, 1);
            AllowGotoMark = false;
            VisibleOptimalSize = false;
            AllowExpandParentWhenAttach = false;
            AllowAlignByGrid = false;
        }

        /// <summary>
        /// 旋转
        /// </summary>
        public void Rotate()
        {
            // The orientation flag is changed through the diagram before the scene points are
            // rotated and written back, so the flag and the geometry both go through Diagram
            // updates.
            Diagram.UpdateValue(this, nameof(HorLine), !this.HorLine);
            Point[] rectPoints = this.GetScenePos();
            Point[] tmpPoints = CommonFun.GetRotate(rectPoints);
            Diagram.UpdateBorderPoints(this, tmpPoints);
        }

        protected override void DrawShape(DrawingContext graphics, IDiagram dgm, Point[] ps)
        {
            Point a = ExtendClass.EmptyPoint;
            Point b = ExtendClass.EmptyPoint;
            if (this.HorLine)
            {
                // The line runs along the vertical midpoint between ps[0] and ps[3]. For example,
                // Y values 10 and 14 give y = 12, and the line goes from ps[0].X to ps[1].X.
                double y = (ps[0].Y + ps[3].Y) / 2;
                a = new Point(ps[0].X, y);
                b = new Point(ps[1].X, y);
            }
            else
            {
                // The vertical case mirrors the horizontal one: x is the midpoint of ps[0].X and
                // ps[1].X, and the line spans ps[0].Y to ps[3].Y.
                double x = (ps[0].X + ps[1].X) / 2;
                a = new Point(x, ps[0].Y);
                b = new Point(x, ps[3].Y);
            }
            graphics.DrawLine(this.BorderPattern.Pen!, a, b);
        }

        public override Point CorrectMovedDeltaPoint(IDiagram dgm, MovedElement movEle, Point deltaPoint)
        {
            // The delta is clamped only when exactly one point is being moved. For example, a
            // delta of (5,3) becomes (5,0) on a horizontal line, and any other count passes
            // through unchanged.
            if (movEle.MovedPoints.Count == 1)
            {
                if (this.HorLine)
                    //横线只能横向移动
                    deltaPoint = deltaPoint.WithY(0);
                else
                    //竖线只能纵向移动
                    deltaPoint = deltaPoint.WithX(0);
            }
            return deltaPoint;
        }

        public override void DrawBorderFrameWhenIsDrag(DrawingContext graphics, IDiagram dgm, MovedElement mov, Point[] screenPs)
        {
            int lw = this.BorderPattern.LineWidth;
            // The width is raised to 2 only for this drag preview, and the saved value is put back
            // afterwards so the element's stored width stays the same.
            this.BorderPattern.LineWidth = 2;
            this.DrawShape(graphics, dgm, screenPs);
            this.BorderPattern.LineWidth = lw;
        }

        protected override Size GetMainPartOptimalSize(OptimalSizeType type = OptimalSizeType.None, double width = 0d)
        {
            // Optimal sizing always returns MinSize, so a horizontal line auto-sizes to 50 by 1.
            return this.MinSize;
        }
    }

    /// <summary>
    /// 构件水平分割线
    /// </summary>
    public class HorSplitLine : SplitLine
    {
        public HorSplitLine() : base()
        {
            this.DefaultWidth = 200;
            this.DefaultHeight = 2;
            this.HorLine = true;
            MinSize = new Size(50, 1);
        }

        public override Rect GetTextMetaRectangle(IDiagram dgm, ITextMeta txtElem)
        {
            Point[] rectPoints = this.GetScenePos();
            Size txtSize = txtElem.GetTextMetaSize(dgm, Double.PositiveInfinity, true);
            if (txtSize == ExtendClass.EmptySize)
            {
                // An empty measured text size falls back to 50 by 20 so the label still gets a
                // rectangle.
                txtSize = new Size(50, 20);
            }
            // The label's bottom edge sits 1 unit above the line's first point. For example, point
            // (100,40) with text 30x12 gives Rect(100,27,30,12).
            return new Rect(rectPoints[0].X, rectPoints[0].Y - txtSize.Height - 1, txtSize.Width, txtSize.Height);
        }
    }

    /// <summary>
    /// 构件垂直分割线
    /// </summary>
    public class VerSplitLine : SplitLine
    {
        public VerSplitLine() : base()
        {
            this.DefaultWidth = 2;
            this.DefaultHeight = 200;
            this.HorLine = false;
            MinSize = new Size(1, 50);
        }

        public override void CreatedElement(IDiagram dgm)
        {
            base.CreatedElement(dgm);
            this.TextMeta.HorAlign = StringAlignment.Near;
            this.TextMeta.VerAlign = StringAlignment.Near;
        }

        public override Rect GetTextMetaRectangle(IDiagram dgm, ITextMeta txtElem)
        {
            Point[] rectPoints = this.GetScenePos();
            Size txtSize = txtElem.GetTextMetaSize(dgm, Double.PositiveInfinity, true);
            if (txtSize == ExtendClass.EmptySize)
            {
                txtSize = new Size(50, 20);
            }
            // The text is flagged as rotated about the first point, while the returned rectangle
            // starts at that point unrotated.
            txtElem.IsRotate = true;
            txtElem.RotatePoint = rectPoints[0];
            return new Rect(rectPoints[0].X, rectPoints[0].Y, txtSize.Width, txtSize.Height);

        }
    }
}
