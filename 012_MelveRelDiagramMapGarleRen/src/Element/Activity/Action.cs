/*
 * Draws an activity action as a rounded rectangle with a corner radius of 12 and a default size of
 * 80x24. When ShowFork is set, it adds a fork glyph near one corner. ShowFork comes from business
 * update 0x80012. With a diagram the value goes through the diagram's UpdateValue and the shape is
 * then resized; without one the property is set directly. The value is saved under "showFork", and
 * ShowFork widens the optimal size by 27. When the border moves inside a VerticalSwimlane, the
 * swimlane is notified later on the UI thread.
 */
using System;
using static MelveRel.DiagramMap.Core.Common.EntityDefinition;
using MelveRel.DiagramMap.Core.Model.Shape;
using Avalonia;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using Avalonia.Media;
using MelveRel.DiagramMap.GarleRen.Element.Common;
using MelveRel.DiagramMap.GarleRen.Element.Activity;

namespace MelveRel.DiagramMap.GarleRen.Element.Activity
{
    public class Action : Rectangle
    {
        private const Int32 CORNER_RADIUS = 12;
        private const Single FORK_OFFSET = 7.0f;
        private const Single FORK_WIDTH = 10.0f;
        private const Single MARGIN_FORK_TEXT = 10.0f;
        private const Int32 MIN_HEIGHT = 24;
        private const Int32 MIN_WIDTH = 80;

        #region Constructor

        public Action() : base()
        {
            this.CornerRadius = CORNER_RADIUS;
            this.DefaultWidth = MIN_WIDTH;
            this.DefaultHeight = MIN_HEIGHT;
            this.ToAttachElemEdgeDistance = 1;
        }

        #endregion

        #region Methods

        /// <summary>
        /// 绘制动作叉入口要素。
        /// </summary>
        protected virtual void DrawFork(DrawingContext graphics, IDiagram dgm)
        {
            var points = this.GetDiagramPos();
            if (points.Length == 0)
                return;

            Single forkWidth = FORK_WIDTH;
            // A 10x10 box set 7 units in from the corner at points[2]. Example: corner (200,100)
            // gives a box from (183,83) to (193,93).
            Rect tmpRect = new Rect(points[2].X - forkWidth - FORK_OFFSET, points[2].Y - forkWidth - FORK_OFFSET, forkWidth, forkWidth);

            // Draws an open rectangle from the middle height down to the bottom, then a centre
            // stem through the full height of the box, giving a three-pronged fork.
            ExtendClass.DrawLines(graphics, BorderPattern.Pen
                , new Point(tmpRect.Left, tmpRect.Bottom)
                , new Point(tmpRect.Left, tmpRect.Top + forkWidth / 2)
                , new Point(tmpRect.Right, tmpRect.Top + forkWidth / 2)
                , new Point(tmpRect.Right, tmpRect.Bottom));
            ExtendClass.DrawLine(graphics, BorderPattern.Pen, tmpRect.Left + forkWidth / 2, tmpRect.Top, tmpRect.Left + forkWidth / 2, tmpRect.Bottom);
        }

        protected override void UpdatePropertyValue(IDiagram? dgm, ITextMeta?[] textMetas, BusinessUpdateContent content)
        {
            switch (content.UpdateType)
            {
                case 0x80012: UpdateShowForkValue(dgm, content); break;
                default: base.UpdatePropertyValue(dgm, textMetas, content); break;
            }
        }

        private void UpdateShowForkValue(IDiagram? dgm, BusinessUpdateContent content)
        {
            var showFork = false;
            // The fork is shown only when there is exactly one item and its text is non-empty.
            if (content.Items.Count == 1)
            {
                var itemText = content.Items[0].Text;
                showFork = !string.IsNullOrEmpty(itemText) && itemText != "";
            }
            if (dgm != null)
                this.UpdateShowForkValueWhenHaveDgm(dgm, showFork);
            else
                this.UpdateShowForkValueWhenNoHaveDgm(showFork);
        }

        private void UpdateShowForkValueWhenHaveDgm(IDiagram dgm, Boolean showFork)
        {
            dgm.UpdateValue(this, nameof(this.ShowFork), showFork, false);
            // Resizes right after the change because GetOptimalSize adds width for the fork.
            SetOptimalSize(SetSizeType.Default);
        }

        private void UpdateShowForkValueWhenNoHaveDgm(Boolean showFork)
        {
            this.ShowFork = showFork;
        }

        protected override void DrawShape(DrawingContext graphics, IDiagram dgm, Point[] screenPs)
        {
            base.DrawShape(graphics, dgm, screenPs);
            if (this.ShowFork)
                DrawFork(graphics, dgm);
        }

        public Boolean ShowFork { get; set; }

        protected override void BorderPointChanged(Point[] oldPs, Point[] newPs)
        {
            base.BorderPointChanged(oldPs, newPs);
            // An empty old point set skips the notification, so a first placement does not trigger
            // it.
            if (!oldPs.IsEmpty())
            {
                if (AttachElem is VerticalSwimlane)
                {
                    // Posting defers the swimlane callback until the current border update has
                    // finished.
                    Avalonia.Threading.Dispatcher.UIThread.Post(() =>
                    {
                        AttachElem.OnAttachElementPositionChanged(this); 
                    });
                }
            }
        }

        public override Size GetOptimalSize(OptimalSizeType type = OptimalSizeType.Default, Double cwidth = 0)
        {
            var size = base.GetOptimalSize(type, cwidth);
            // The locals are named the other way round: width holds the height and height holds
            // the width. The result is width at least 80 (plus 27 with the fork) and height at
            // least 24. Example: a base of 60x20 with the fork gives 107x24.
            var width = size.Height;
            var height = size.Width;

            if (width < MIN_HEIGHT)
                width = MIN_HEIGHT;
            if (height <= MIN_WIDTH)
                height = MIN_WIDTH;

            if (this.ShowFork)
                height += 3 * 9;
            return new Size(height, width);
        }

        public override void ReadValueFrom(EntityDefinition.Collection entities, Boolean isTemplate = false)
        {
            base.ReadValueFrom(entities, isTemplate);
            entities.ReadValueFrom("showFork", ed =>
            {
                if (bool.TryParse(ed.Value, out var bValue))
                    this.ShowFork = bValue;
            }, !isTemplate);
        }

        public override void WriteValueTo(EntityDefinition.Collection entities, Boolean isTemplate = false)
        {
            base.WriteValueTo(entities, isTemplate);
            // Always written, unlike the boolean fields that are written only when true.
            entities.Write("showFork", ShowFork);
        }

        #endregion
    }
}
