/*
 * Turns a rectangle shape into a legend box whose attached LegendItem children are stacked in
 * 20-unit rows under a header, the header being as tall as the main part's optimal size. Row
 * positions come from the header height plus a row index, where the index is taken from the item
 * list sorted with ElementYComparer. When the legend is selected, a small plus sign is drawn just
 * outside its right edge. With update permission, clicking that sign asks the diagram to add a
 * legend item. Adding items by property update, moving the legend and moving an item all end in
 * ResetLegendItemPoint, which repacks the rows in list order.
 */
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model;
using MelveRel.DiagramMap.Core.Views;
using Avalonia;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Media;
using DynamicData;
using System.Collections.Generic;
using System.Linq;

namespace MelveRel.DiagramMap.Core.Model.Shape
{
    public class Legend : Rectangle
    {
        /// <summary>
        /// Horizontal layout constants for each row: a left margin, the lengths of the long and
        /// short symbols, and a right margin. They are internal so that LegendItem can place its
        /// symbol and text with them.
        /// </summary>
        internal int m_toLeft = 8;
        internal int m_toRight = 10;
        internal int m_longLength = 65;
        internal int m_shortLength = 12;
        private int m_itemHeigth = 20;
        private bool m_visRightMainMark = true;
        private bool m_visibleMark = true;
        /// <summary>
        /// Changing the value only triggers a redraw when it actually differs from the current one.
        /// </summary>
        public bool VisibleMark
        {
            get => m_visibleMark;
            set
            {
                if (m_visibleMark != value)
                {
                    m_visibleMark = value;
                    Diagram?.Invalidate();
                }
            }
        }
        public bool VisibleRightMainMark
        {
            get => m_visRightMainMark;
            set
            {
                if (m_visRightMainMark != value)
                {
                    m_visRightMainMark = value;
                    Diagram?.Invalidate();
                }
            }
        }

        /// <summary>
        /// is there a long legendItem in the legend
        /// </summary>
        /// <returns>bool true:exist false:not</returns>
        public bool IsExistLongShape()
        {
            // Scans every attached element, not only the sorted row list. It returns true as soon
            // as any item is drawn as a Rectangle or an ExtendedLine, since those use the long
            // symbol width.
            var eles = GetAttachAllElement(null).Where(s => s is LegendItem);
            List<LegendItem> lst = new List<LegendItem>();
            foreach (var item in eles)
            {
                lst.Add((LegendItem)item);
            }
            var legend = lst.FirstOrDefault(s => s.RepresentAs == RepresentAs.Rectangle || s.RepresentAs == RepresentAs.ExtendedLine);
            return legend != null;
        }
        /// <summary>
        /// gets Header Height
        /// </summary>
        /// <returns>double</returns>
        public double GetHeaderHeight()
        {
            return GetMainPartOptimalSize().Height;
        }
        /// <summary>
        /// gets legendItem Y Point
        /// </summary>
        /// <param name="item">legendItem</param>
        /// <returns>double</returns>
        public double GetLegendItemY(LegendItem item)
        {
            // For example, with the legend top at 100, a header of 30 and the item at index 2, the
            // result is 100 + 30 + 2 * 20 = 170. An item that is not found gives index -1, which
            // places it one row above the first row.
            return GetLegendItemIndex(() => { return GetLegendItemIndex(item); });
        }
        /// <summary>
        /// gets Creating legendItem Y Point
        /// </summary>
        /// <returns>double</returns>
        public double GetCreatingLegendItem()
        {
            // Uses the item count as the index, so the result is the row just below the last item.
            // With 3 items this is top + header + 60.
            return GetLegendItemIndex(() => { return GetLegendItemCount(); });
        }
        private double GetLegendItemIndex(System.Func<int> func)
        {
            var pts = GetScenePos();
            int itemCount = func.Invoke();
            var startH = GetHeaderHeight();
            return pts[0].Y + startH + itemCount * 20;
        }
        /// <summary>
        /// gets legendItem index of legend
        /// </summary>
        /// <param name="item">legendItem</param>
        /// <returns>legendItem index</returns>
        public int GetLegendItemIndex(LegendItem item)
        {
            var eles = GetAttachElement().Where(s => s is LegendItem);
            List<LegendItem> lst = new List<LegendItem>();
            foreach (var i in eles)
            {
                lst.Add((LegendItem)i);
            }
            // The list is sorted with ElementYComparer before the index is looked up, so the index
            // is the row position and not the order in which items were attached.
            lst.Sort(new ElementYComparer());
            var index = lst.IndexOf(item);
            return index;
        }
        /// <summary>
        /// gets legendItem count of legend
        /// </summary>
        /// <returns></returns>
        public int GetLegendItemCount()
        {
            return GetLegendItems().Count;
        }
        /// <summary>
        /// gets legendItem scene rectangle
        /// </summary>
        /// <param name="item">legendItem</param>
        /// <returns>scene rectangle</returns>
        public Rect GetLegendItemRectangle(LegendItem item)
        {
            var pts = GetScenePos();
            int itemCount = GetLegendItemIndex(item);
            var startH = GetHeaderHeight();
            // The row is inset by 1 on both the left and the right, so it spans the legend's inner
            // width minus 2 and is m_itemHeigth tall.
            double x = pts[0].X + 1;
            double y = pts[0].Y + startH + itemCount * 20;
            double width = pts[1].X - pts[0].X - 2;
            double height = m_itemHeigth;
            return new Rect(x, y, width, height);
        }
        /// <summary>
        /// gets legendItem scene rectangle
        /// </summary>
        /// <param name="item">legendItem</param>
        /// <returns>Rectangle point</returns>
        public Point[] GetLegendItemPoints(LegendItem item)
        {
            var rect = GetLegendItemRectangle(item);
            return GeoToolkit.GetPoints(rect);
        }

        public void CreateSimLegendItem()
        {
        }

        public List<LegendItem> GetLegendItems()
        {
            var eles = GetAttachElement().Where(s => s is LegendItem);
            List<LegendItem> lst = new List<LegendItem>();
            foreach (var item in eles)
            {
                lst.Add((LegendItem)item);
            }
            lst.Sort(new ElementYComparer());
            return lst;
        }

        public override void Draw(DrawingContext graphics, IDiagram dgm)
        {
            base.Draw(graphics, dgm);
            // The plus sign is drawn only while the legend is selected and VisibleRightMainMark is
            // on.
            if (this.VisibleRightMainMark && Selected)
            {
                var pts = GetScenePos();
                if (pts.IsNotEmpty())
                    DrawRightMainSign(graphics, pts[0].Y);
            }

        }

        public override HitTest OnHitTest(IDiagram dgm, Point scenePt, MouseState state)
        {
            if (Visible)
            {
                var pts = GetScenePos();
                if (!pts.IsEmpty())
                {
                    // The sign rectangle lies outside the right edge, so it is tested before the
                    // shape body. A click on it returns this legend with a hand cursor.
                    if (GetSignRectangle(pts[0].Y, false).Contains(scenePt))
                    {
                        return new HitTest(scenePt, this, HitTestCode.Element, this, Cursors.Hand, Cursors.Hand);
                    }
                    var hitElem = base.OnHitTest(dgm, scenePt, state);
                    if (hitElem != null) return hitElem;
                }
            }
            return base.OnHitTest(dgm, scenePt, state);
        }

        private void DrawRightMainSign(DrawingContext graphics, double startHeight)
        {
            // The sign is a black circle crossed by a white horizontal line and a white vertical
            // line, each inset by 2. Together they form a plus.
            var dgmSignRect = ((IDiagram)Diagram).GetDiagramRectangle(GetSignRectangle(startHeight, false));
            graphics.DrawEllipse(Brushes.Black, Pens.Black, dgmSignRect);
            graphics.DrawLine(Pens.White, dgmSignRect.X + 2, dgmSignRect.Y + dgmSignRect.Height / 2, dgmSignRect.Right - 2, dgmSignRect.Y + dgmSignRect.Height / 2);
            graphics.DrawLine(Pens.White, dgmSignRect.X + dgmSignRect.Width / 2, dgmSignRect.Y + 2, dgmSignRect.X + dgmSignRect.Width / 2, dgmSignRect.Bottom - 2);
        }
        private int m_signSize = 8;
        private int m_toTop = 10;
        /// <summary>
        /// Gives an 8 by 8 square placed at the right edge, or 8 units left of the left edge when
        /// isLeft is set. Its top is 10 units plus the main text's top distance below startHeight.
        /// </summary>
        protected virtual Rect GetSignRectangle(double startHeight, bool isLeft)
        {
            var pts = GetScenePos();
            double x = isLeft ? pts[0].X - m_signSize : pts[1].X;
            double y = startHeight + m_toTop + GetMainTextToTopDis();
            return new Rect(x, y, m_signSize, m_signSize);
        }
        public override void OnMouseDown(PointerPressedEventArgs e)
        {
            base.OnMouseDown(e);
            if (VisibleMark)
            {
                // The sign click works only when the diagram grants Update permission and
                // VisibleMark is on. The pointer position is converted to scene coordinates before
                // it is tested.
                if ((Diagram.PermissionType & PermissionType.Update) == PermissionType.Update)
                {
                    var pts = GetScenePos();
                    Point scenePt = Diagram.GetScenePtByDiagramPt(e.GetPosition((Views.Diagram)Diagram));
                    MouseDownMark(Diagram, pts, scenePt);
                }
            }
        }
        private void MouseDownMark(IDiagram dgm, Point[] ps, Point scenePt)
        {
            if (ps.IsEmpty()) return;
            if (GetSignRectangle(ps[0].Y, false).Contains(scenePt))
            {
                // A hit asks the diagram to add a system legend item to this legend, clears the
                // selected moving elements and then redraws.
                dgm.OnAddSysLegendItem(this);
                ((Views.Diagram)dgm).ClearSelectedMovElems();
                dgm.Invalidate();
            }
        }
        public Point[] GetCreateLegendItemPoints()
        {
            var pts = GetScenePos();
            double y = GetCreatingLegendItem();
            // The width is left margin + symbol length + right margin. That is 8 + 12 + 10 = 30
            // without any long shape and 8 + 65 + 10 = 83 with one. The row is placed at the next
            // free row Y.
            int width = m_toLeft;
            bool existLongShape = IsExistLongShape();
            if (existLongShape) width += m_longLength;
            else width += m_shortLength;
            width += m_toRight;
            Rect rect = new Rect(pts[0].X, y, width, m_itemHeigth);
            return GeoToolkit.GetPoints(rect);
        }
        /// <summary>
        /// Places each item in the given list order, so the caller's ordering decides the rows.
        /// Each row keeps the legend's left X, is the item's optimal width wide and is m_itemHeigth
        /// tall.
        /// </summary>
        public void ResetLegendItemPoint(List<LegendItem> items)
        {
            var pts = GetScenePos();
            double startH = GetHeaderHeight();
            for (int i = 0; i < items.Count; i++)
            {
                double y = pts[0].Y + startH + i * 20;
                var ps = items[i].GetScenePos();
                double width = items[i].GetOptimalSize().Width;
                // The points are written in the order top-left, top-right, bottom-right,
                // bottom-left. They are then applied through the diagram's UpdateBorderPoints.
                ps[0] = new Point(pts[0].X, y);
                ps[1] = new Point(ps[0].X + width, ps[0].Y);
                ps[2] = new Point(ps[1].X, ps[0].Y + m_itemHeigth);
                ps[3] = new Point(ps[0].X, ps[2].Y);
                ((IDiagramFun)Diagram).UpdateBorderPoints(items[i], ps);
            }
        }

        protected override void UpdatePropertyValue(IDiagram dgm, ITextMeta[] textMetas, BusinessUpdateContent content)
        {
            // For AddNewLegendItem, only the first property item is used. Nothing happens when the
            // list is empty or there is no diagram.
            if (content.UpdateType == (int)PropType.AddNewLegendItem)
            {
                if (content.Items.Count == 0) return;
                if (dgm != null)
                    CreateLegendItem(content.Items[0]);
            }
            else
                base.UpdatePropertyValue(dgm, textMetas, content);
        }
        private void CreateLegendItem(PropertyItem item)
        {
            var pts = GetCreateLegendItemPoints();
            // The new item is created centred in the next free row. It takes that row's width,
            // m_itemHeigth as its height, and this legend's ID as AttachID.
            double x = (pts[0].X + pts[1].X) / 2;
            double y = (pts[0].Y + pts[3].Y) / 2;
            var items = GetAttachElement<LegendItem>();
            var createItem = items.FirstOrDefault((s) => s.BusinessID == item.BusinessID);
            // An item with a matching BusinessID already on the legend only gets its name and text
            // updated, so repeated adds do not create duplicates. A null BusinessID on the incoming
            // item always creates a new item.
            if (createItem == null || item.BusinessID == null)
            {
                ShapeCreatingParam param = new ShapeCreatingParam(null, item.Name, item.Text, item.TypeID, new Point(x, y))
                {
                    AttachID = ID,
                    Size = new Size(pts[1].X - pts[0].X, m_itemHeigth),
                    BusinessID = item.BusinessID
                };
                var eles = Diagram.CreateShapeElement(param);
            }
            else
            {
                createItem.Text = item.Text;
                createItem.Name = item.Name;
            }
        }
        /// <summary>
        /// Can 
        /// 
        /// Delete legendItem ?
        /// </summary>
        /// <param name="eles">All selected elements including this</param>
        /// <returns></returns>
        public override bool DeletingElement(IElement[] eles)
        {
            return base.DeletingElement(eles);
        }

        /// <summary>
        /// Update instance which is updated after successfully deleteing.
        /// </summary>
        /// <param name="eles"></param>
        public override void DeletedElement(IElement[] eles)
        {
            base.DeletedElement(eles);
        }

        /// <summary>
        /// Update instance which is updated after moving
        /// </summary>
        /// <param name="movElem"></param>
        public override void MoveComplete(MovedElement movElem)
        {
            base.MoveComplete(movElem);
            if (movElem.MovedPoints.Count == 1)
            {
                // When MovedPoints holds exactly one entry, the rows are laid out again from the
                // legend's new top-left corner in their sorted order, so the items follow the
                // legend.
                ResetLegendItemPoint(this.GetLegendItems());
            }
        }
    }
}
