/*
 * Container shape for a grid of swimlanes. When it is created, it hides its text, creates two
 * vertical and two horizontal swimlanes attached to itself, and then aligns them. The alignment
 * shifts each set of lanes past the other set's header, resizes the container to the attached
 * elements' extent, and finally stretches every lane to the container's right or bottom edge.
 * Dragging the container by its body is suppressed in hit testing. Corner arrays are indexed
 * top-left, top-right, bottom-right, bottom-left, as their paired X and Y updates show.
 */
using Avalonia;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Shape;
using MelveRel.DiagramMap.Core.Common;
using System;
using System.Linq;
using MelveRel.DiagramMap.Core.Model;
using MelveRel.DiagramMap.Core;
using MelveRel.DiagramMap.Core.Views;

namespace MelveRel.DiagramMap.GarleRen.Element.Activity
{
    public class CrossSwimlane : Rectangle
    {
        protected VerticalSwimlane m_verticalSwimlane = null;
        protected HorizontalSwimlane m_horizontalSwimlane = null;
        /// <summary>
        /// Element type ids passed when creating the vertical and the horizontal lanes,
        /// respectively.
        /// </summary>
        private string m_verSwTypeID = "10685";
        private string m_horSwTypeID = "10686";

        private int m_defaultWidth = 426;
        public override int DefaultWidth
        {
            get { return m_defaultWidth; }
            set { m_defaultWidth = value; }
        }

        private int m_defaultHeight = 426;
        public override int DefaultHeight
        {
            get { return m_defaultHeight; }
            set { m_defaultHeight = value; }
        }

        public CrossSwimlane()
        {
            FillPattern.IsFill = false;
            AllowGotoMark = false;
            VisibleOptimalSize = false;
            AllowStereotypeImageVis = false;
            AllowChangeAttachIDWhenDrag = false;
            AllowPointMove = false;
        }

        public override void CreatedElement(IDiagram dgm)
        {
            base.CreatedElement(dgm);

            // Hiding the text and creating the lanes are wrapped in one command set, so they form
            // a single group of diagram changes.
            dgm.BeginCommandSet();

            dgm.UpdateValue(TextMeta, "Visible", false);

            CreateCrossSwimlane(dgm);
            
            dgm.EndCommandSet();
        }

        private void CreateCrossSwimlane(IDiagram dgm)
        {
            var scenePs = GetScenePos(false);
            ((MelveRel.DiagramMap.Core.Views.Diagram)dgm).OnCreatingElementTypeChanged(m_verSwTypeID);

            // The first vertical lane is placed 100 right of and 200 below the container's first
            // corner; the first horizontal lane below is placed 200 right of and 100 below it.
            Avalonia.Point scenePos1 = new Avalonia.Point(scenePs[0].X + 100, scenePs[0].Y + 200);
            ShapeCreatingParam param1 = new ShapeCreatingParam("", "", "垂直泳道1", m_verSwTypeID, scenePos1);
            param1.AttachID = this.ID; 
            var verSw1 = dgm.CreateShapeElement(param1);
            if (verSw1.IsNotEmpty())
            {
                // The second lane is created as a sibling of the first and attached to the same
                // container id.
                var verSw2 = (verSw1[0] as VerticalSwimlane).CreateSibling(true, null, null, null, "垂直泳道2", null, this.ID);
            }
            ((MelveRel.DiagramMap.Core.Views.Diagram)dgm).OnCreatingElementTypeChanged(m_verSwTypeID);

            Avalonia.Point scenePos2 = new Avalonia.Point(scenePs[0].X + 200, scenePs[0].Y + 100);
            ShapeCreatingParam param2 = new ShapeCreatingParam("", "", "水平泳道1", m_horSwTypeID, scenePos2);
            param2.AttachID = this.ID;
            var horSw1 = dgm.CreateShapeElement(param2);
            if (horSw1.IsNotEmpty())
            {
                var horSw2 = (horSw1[0] as VerticalSwimlane).CreateSibling(true, m_horSwTypeID, null, null, "水平泳道2", null, this.ID);
            }

            // Corner points are read again after the lanes exist, and these fresh values are what
            // the alignment below works from.
            scenePs = GetScenePos(false);

            ResetLocAndSize(horSw1, verSw1, scenePs);
            ResetAllSwimlane();
        }

        private void ResetLocAndSize(IElement[] horSws, IElement[] verSws, Avalonia.Point[] mainPs)
        {
            if (horSws.IsNotEmpty() && verSws.IsNotEmpty())
            {
                if (horSws[0] is HorizontalSwimlane horSw && verSws[0] is VerticalSwimlane verSw)
                {
                    ResetVerSwimlane(horSw, verSw, mainPs);
                    ResetHorSwimlane(horSw, verSw, mainPs);

                    ResetCurrElement(mainPs);
                }
            }
        }

        private void ResetVerSwimlane(HorizontalSwimlane horSw, VerticalSwimlane verSw, Avalonia.Point[] mainPs)
        {
            var horHeadH = horSw.HeadHeight;
            if (horSw != null)
            {
                var verPs = verSw.GetScenePos(false);
                // The first vertical lane's left edge should sit one horizontal header height from
                // the container's left edge. Example: with a header of 30, a lane at X 100 and a
                // container at X 0, the offset is 100, so every non-horizontal attached element
                // moves by -70.
                if (horHeadH != verPs[0].X - mainPs[0].X)
                {

                    var moveDis = horHeadH - (verPs[0].X - mainPs[0].X);
                    var mvSws = GetAttachElement(false).Where(s => !(s is HorizontalSwimlane));
                    foreach (var mvs in mvSws)
                    {
                        mvs.MoveElement(moveDis, 0);
                    }
                }
            }
        }

        private void ResetHorSwimlane(HorizontalSwimlane horSw, VerticalSwimlane verSw, Avalonia.Point[] mainPs)
        {
            var verHeadH = verSw.HeadHeight;
            if (verSw != null)
            {
                var horPs = horSw.GetScenePos(false);
                if (verHeadH != horPs[0].Y - mainPs[0].Y)
                {
                    var moveDis = verHeadH - (horPs[0].Y - mainPs[0].Y);
                    // Same rule on the other axis: horizontal lanes move so their top sits one
                    // vertical header height below the container's top.
                    var mvSws = GetAttachElement(false).Where(s => (s is HorizontalSwimlane));
                    foreach (var mvs in mvSws)
                    {
                        mvs.MoveElement(0, moveDis);
                    }
                }
            }
        }

        private void ResetCurrElement(Avalonia.Point[] mainPs)
        {
            var flag = false;

            // All attached elements are copied into an array for CommonFun.GetPoints, whose point
            // 1 X and point 2 Y are then used as the right and bottom of their extent.
            var attchEles = GetAttachAllElement(null, false);
            int i = 0;
            IElement[] elesPs = new IElement[attchEles.Count];
            foreach (var ele in attchEles)
            {
                elesPs[i] = ele;
                i++;
            }
            var attachPs = CommonFun.GetPoints(elesPs);
            if (mainPs[1].X != attachPs[1].X)
            {
                // Moving the right edge updates both right-hand corners, and moving the bottom
                // updates both lower corners; mainPs is the caller's array and is changed in
                // place.
                mainPs[1] = mainPs[1].WithX(attachPs[1].X);
                mainPs[2] = mainPs[2].WithX(attachPs[1].X);
                flag = true;
            }

            if (mainPs[2].Y != attachPs[2].Y)
            {
                mainPs[2] = mainPs[2].WithY(attachPs[2].Y);
                mainPs[3] = mainPs[3].WithY(attachPs[2].Y);
                flag = true;
            }

            if (flag)
            {
                // The border is updated only when an edge actually changed.
                Diagram.UpdateBorderPoints(this, mainPs);
            }
        }

        private void ResetAllSwimlane()
        {
            var mainPs = GetScenePos(false);

            foreach (var vsw in GetAttachElement(false).Where(s => !(s is HorizontalSwimlane)))
            {
                var ps = vsw.GetScenePos(false);
                // Vertical lanes are stretched down to the container's bottom and horizontal lanes
                // out to its right edge; lanes that already match are left untouched.
                if (ps[2].Y != mainPs[2].Y)
                {
                    ps[2] = ps[2].WithY(mainPs[2].Y);
                    ps[3] = ps[3].WithY(mainPs[3].Y);
                    Diagram.UpdateBorderPoints(vsw, ps);
                }
            }
            foreach (var hsw in GetAttachElement(false).Where(s => (s is HorizontalSwimlane)))
            {
                var ps = hsw.GetScenePos(false);
                if (ps[1].X != mainPs[1].X)
                {
                    ps[1] = ps[1].WithX(mainPs[1].X);
                    ps[2] = ps[2].WithX(mainPs[1].X);
                    Diagram.UpdateBorderPoints(hsw, ps);
                }
            }
        }

        public override HitTest OnHitTest(IDiagram dgm, Point scenePt, MouseState state)
        {
            HitTest result = base.OnHitTest(dgm, scenePt, state);
            if (result != null)
            {
                // A MoveShape hit is turned into no hit, so the container cannot be dragged by its
                // body; all other hit results pass through unchanged.
                if (result.Code == HitTestCode.MoveShape)
                {
                    return null;
                }
            }
            return result;
        }
        
        /// <summary>
        /// Moves attached elements back into the cell they belong to
        /// </summary>
        public void RelocateAttachedElements()
        {
            var attachedElements = GetAttachElement(false);

            foreach (var element in attachedElements)
            {
                var cell = FindCellForElement(element);

                if (cell != null)
                {
                    EnsureElementInCell(element, cell);
                }
            }
        }

        private CrossCell FindCellForElement(IElement element)
        {
            return null;
        }

        private void EnsureElementInCell(IShape element, CrossCell cell)
        {
            var rect = element.GetSceneRectangle();

            // An element already inside the cell is left alone; otherwise it is clamped to stay 5
            // units inside each edge. Example: for a cell spanning 0 to 100, an element at Left 90
            // that is 20 wide gets newX = max(5, min(90, 75)) = 75, a move of -15. An element
            // wider than the cell ends at the cell's left edge plus 5, because Max is applied
            // last.
            if (!cell.Area.Contains(rect))
            {
                double newX = Math.Max(cell.Area.Left + 5, Math.Min(rect.Left, cell.Area.Right - rect.Width - 5));
                double newY = Math.Max(cell.Area.Top + 5, Math.Min(rect.Top, cell.Area.Bottom - rect.Height - 5));

                double moveX = newX - rect.Left;
                double moveY = newY - rect.Top;

                element.MoveElement(moveX, moveY);
            }
        }

        public void AddVerticalSwimlane()
        {

        }

        public void AddHorizontalSwimlane()
        {

        }
    }
}
