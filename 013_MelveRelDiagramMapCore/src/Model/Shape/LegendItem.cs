/*
 * Defines one row of a legend: a small symbol, either a square, a short line, a long rectangle or
 * a long line, followed by its text. Both parts are positioned with the parent Legend's margin and
 * length constants. When any sibling uses a long symbol, short symbols are right-aligned with the
 * long ones, so all text starts in the same column. Moves are limited to vertical motion inside
 * the legend. After a move the item is reinserted among its siblings and the rows are repacked.
 * Changes to width or text can widen the parent so the item still fits inside it. Switching
 * between short and long symbols relays out every row and refreshes the text positions of all
 * siblings.
 */
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model;
using Avalonia;
using Avalonia.Media;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace MelveRel.DiagramMap.Core.Model.Shape
{
    public class LegendItem : Rectangle
    {
        private RepresentAs m_representAs = RepresentAs.Square;
        /// <summary>
        /// Every change goes through RepresentAsChanged, which may relay out sibling rows.
        /// ReadValueFrom and UpdatePropertyValue write the field directly when there is no diagram,
        /// and so skip that step.
        /// </summary>
        public RepresentAs RepresentAs
        {
            get => m_representAs;
            set
            {
                if (m_representAs != value)
                {
                    var oldAs = m_representAs;
                    m_representAs = value;
                    RepresentAsChanged(oldAs, m_representAs);
                }
            }
        }
        public override int DefaultWidth { get; set; } = 110;
        public override int DefaultHeight { get; set; } = 20;
        private bool m_existLongItem = false;
        public bool ExistLongItem { get; set; }

        /// <summary>
        /// The item sits flush on its parent with no edge distance, keeps at least a 20 by 20 size
        /// and does not snap to the grid or to other elements.
        /// </summary>
        public LegendItem()
        {
            ToAttachElemEdgeDistance = 0;
            MinSize = new Size(20, 20);
            AllowAlignByGrid = false;
            AllowAlignByElem = false;
        }
        /// <summary>
        /// Because legendItem is on its parent, no needed drawing its borderframe, when its state equals target state 
        /// </summary>
        /// <param name="graphics"></param>
        /// <param name="dgm"></param>
        /// <param name="screenPs"></param>
        public override void DrawBorderFrameWhenIsTrg(DrawingContext graphics, IDiagram dgm, Point[] screenPs)
        {

        }
        public override void Draw(DrawingContext graphics, IDiagram dgm)
        {
            // The symbol is drawn only when fill and border are both enabled, but the text is
            // drawn in every case.
            if (FillPattern.IsFill && BorderPattern.IsDraw)
            {
                switch (RepresentAs)
                {
                    case RepresentAs.Square:
                        DrawSquare(graphics, dgm);
                        break;
                    case RepresentAs.Rectangle:
                        DrawRectangle(graphics, dgm);
                        break;
                    case RepresentAs.Line:
                        DrawLine(graphics, dgm);
                        break;
                    case RepresentAs.ExtendedLine:
                        DrawExtendedLine(graphics, dgm);
                        break;
                }
            }
            DrawText(graphics, dgm);
        }
        private void DrawSquare(DrawingContext graphics, IDiagram dgm)
        {
            if (Parent is not Legend legend) return;
            var pts = GetScenePos();
            double x;
            // When a long shape exists, the square is shifted so that its right edge matches the
            // long symbol's right edge. That is x = left + 8 + 65 - 12 = left + 61, so the square
            // spans 61 to 73 while a long symbol spans 8 to 73.
            if (legend.IsExistLongShape())
            {
                x = pts[0].X + legend.m_toLeft + legend.m_longLength - legend.m_shortLength;
            }
            else
            {
                x = pts[0].X + legend.m_toLeft;
            }
            // Centres the 12-unit square vertically. For a 20-tall row it starts at top + (20 -
            // 12) / 2 = top + 4.
            double y = pts[0].Y + (pts[2].Y - pts[1].Y - legend.m_shortLength) / 2;
            Rect rect = new Rect(x, y, legend.m_shortLength, legend.m_shortLength);
            rect = dgm.GetDiagramRectangle(rect);
            graphics.FillRectangle(FillPattern.FillBrush, rect);
            graphics.DrawRectangle(BorderPattern.Pen, rect);
        }

        private void DrawLine(DrawingContext graphics, IDiagram dgm)
        {
            if (Parent is not Legend legend) return;
            var pts = GetScenePos();
            double x;
            if (legend.IsExistLongShape())
            {
                x = pts[0].X + legend.m_toLeft + legend.m_longLength - legend.m_shortLength;
            }
            else
            {
                x = pts[0].X + legend.m_toLeft;
            }
            // The short line is drawn at mid-height, is 12 units long and uses the same aligned
            // start X as the square.
            double y = pts[0].Y + (pts[2].Y - pts[1].Y) / 2;
            var startP = dgm.GetDiagramPtByScenePt(new Point(x, y));
            var endP = dgm.GetDiagramPtByScenePt(new Point(x + legend.m_shortLength, y));
            graphics.DrawLine(BorderPattern.Pen, startP, endP);
        }

        private void DrawRectangle(DrawingContext graphics, IDiagram dgm)
        {
            if (Parent is not Legend legend) return;
            var pts = GetScenePos();
            // Long symbols always start at the left margin and are 65 units wide. The rectangle is
            // 12 units tall and centred vertically.
            double x = pts[0].X + legend.m_toLeft;
            double y = pts[0].Y + (pts[2].Y - pts[1].Y - legend.m_shortLength) / 2;
            Rect rect = dgm.GetDiagramRectangle(new Rect(x, y, legend.m_longLength, legend.m_shortLength));
            graphics.FillRectangle(FillPattern.FillBrush, rect);
            graphics.DrawRectangle(BorderPattern.Pen, rect);
        }

        private void DrawExtendedLine(DrawingContext graphics, IDiagram dgm)
        {
            if (Parent is not Legend legend) return;
            var pts = GetScenePos();
            double x = pts[0].X + legend.m_toLeft;
            double y = pts[0].Y + (pts[2].Y - pts[1].Y) / 2;
            var startP = dgm.GetDiagramPtByScenePt(new Point(x, y));
            var endP = dgm.GetDiagramPtByScenePt(new Point(x + legend.m_longLength, y));
            graphics.DrawLine(BorderPattern.Pen, startP, endP);
        }


        public override Rect GetTextMetaRectangle(IDiagram dgm, ITextMeta txtElem)
        {
            if (Parent is Legend legend)
            {
                var pts = GetScenePos();
                double x;
                // Text starts after the symbol column plus ConstantDefine.ToEdge. The column is 8
                // + 65 wide if any sibling is long and 8 + 12 otherwise, so every row's text lines
                // up.
                if (legend.IsExistLongShape())
                    x = pts[0].X + legend.m_toLeft + legend.m_longLength + ConstantDefine.ToEdge;
                else
                {
                    x = pts[0].X + legend.m_toLeft + legend.m_shortLength + ConstantDefine.ToEdge;
                }
                // The text is measured with infinite width, so it stays on one line, and it is
                // centred vertically within Size.Height. Outside a Legend the method returns an
                // empty rectangle.
                var sizeText = txtElem.GetTextMetaSize(dgm, double.PositiveInfinity);
                double y = pts[0].Y + (Size.Height - sizeText.Height) / 2;
                return new Rect(x, y, sizeText.Width, sizeText.Height);
            }
            return ExtendClass.EmptyRect;
        }
        public override void MoveComplete(MovedElement movElem)
        {
            base.MoveComplete(movElem);
            //change each legendItem points of its parent
            if (Parent is Legend legend)
            {
                // The other items are kept in sorted row order. The moved item goes in at the
                // index of the first one whose rectangle, inflated by 1, intersects the new
                // rectangle, so it takes that row and the rest shift down.
                var lst = legend.GetLegendItems();
                lst.Remove(this);
                int resetIndex = -1;
                Rect rect = GeoToolkit.GetRect(movElem.NewPoints.ToArray());
                //Prevent the precision problem
                rect.Inflate(1);
                for (int i = 0; i < lst.Count; ++i)
                {
                    var rt = lst[i].GetSceneRectangle();
                    //Prevent the precision problem
                    rt.Inflate(1);
                    if (rt.Intersects(rect))
                    {
                        resetIndex = i;
                        break;
                    }
                }
                bool resetPoints = false;
                if (resetIndex != -1)
                {
                    lst.Insert(resetIndex, this);
                    resetPoints = true;
                }
                // With no overlap, the item is put first when its new top is above the first
                // item's top, or last when it is below the last item's top. Anything else,
                // including being the only item, leaves the layout as it is.
                if (resetIndex == -1 && lst.Count > 0)
                {
                    if (rect.Y < lst[0].GetSceneRectangle().Y)
                    {
                        lst.Insert(0, this);
                        resetPoints = true;
                    }
                    else if (rect.Y > lst.Last().GetSceneRectangle().Y)
                    {
                        lst.Add(this);
                        resetPoints = true;
                    }
                }
                if (resetPoints)
                    legend.ResetLegendItemPoint(lst);
            }
        }

        public override void CreatedElement(IDiagram dgm)
        {
            base.CreatedElement(dgm);
            if (Parent is Legend)
            {
                ExpandParentElement();
            }
        }

        private void RepresentAsChanged(RepresentAs oldShape, RepresentAs newShape)
        {
            var dgm = Diagram;
            if (!string.IsNullOrEmpty(AttachID) && dgm != null)
            {
                if (dgm.GetElement(AttachID) is Legend legend)
                {
                    // The default enum value and Line use the 12-unit symbol, while Rectangle and
                    // ExtendedLine use the 65-unit one. Rows are relaid out only when the change
                    // crosses between these two groups.
                    bool oldShort = oldShape == default(RepresentAs) || oldShape == RepresentAs.Line;
                    bool newShort = newShape == default(RepresentAs) || newShape == RepresentAs.Line;
                    bool oldLong = oldShape == RepresentAs.Rectangle || oldShape == RepresentAs.ExtendedLine;
                    bool newLong = newShape == RepresentAs.Rectangle || newShape == RepresentAs.ExtendedLine;
                    if ((oldShort && newLong) || (oldLong && newShort))
                    {
                        legend.ResetLegendItemPoint(legend.GetLegendItems());
                    }
                    // The long-shape state is recomputed after the change. It is then pushed into
                    // each attached item's ExistLongItem through UpdateValue, and each item's text
                    // border points are reset, because the text column moves.
                    bool existLong = legend.IsExistLongShape();
                    foreach (LegendItem item in legend.GetAttachElement())
                    {
                        item.ResetAllTextMetasBorderPoints(dgm, true);
                        if (item.ExistLongItem != existLong)
                            ((IDiagramFun)dgm).UpdateValue(item, "ExistLongItem", existLong);
                    }
                    dgm.Invalidate();
                }
            }
        }

        public override Point CorrectMovedDeltaPoint(IDiagram dgm, MovedElement movEle, Point deltaPoint)
        {
            double dx = deltaPoint.X;
            double dy = deltaPoint.Y;
            if (Parent is Legend legend)
            {
                var parentPs = legend.GetScenePos();
                // Horizontal motion is discarded. Vertical motion is clamped so the item stays
                // inside the legend. For example, with the legend top at 100, an item top at 110
                // and a delta of -30, the move is cut to -10.
                dx = 0;
                double top = movEle.OrignalPoints[0].Y;
                double bottom = movEle.OrignalPoints[2].Y;
                if (top + deltaPoint.Y < parentPs[0].Y)
                    dy = parentPs[0].Y - top;
                else if (bottom + deltaPoint.Y > parentPs[2].Y)
                    dy = parentPs[2].Y - bottom;
            }
            return new Point(dx, dy);
        }

        public override bool AllowAttachTo(IShape trgShape)
        {
            return trgShape is Legend;
        }
        protected override void OnTextChanged(string oldText, string newText)
        {
            base.OnTextChanged(oldText, newText);
            if (Parent is Legend legend)
            {
                var pts = GetScenePos();
                // Keeps the left edge and resizes the right side to the new optimal width, so the
                // row grows or shrinks with its text.
                pts[1] = pts[1].WithX(pts[0].X + GetOptimalSize().Width);
                pts[2] = pts[2].WithX(pts[1].X);
                ((IDiagramFun)Diagram).UpdateBorderPoints(this, pts);
            }
        }

        public override Size GetOptimalSize(OptimalSizeType type = OptimalSizeType.None, double cwidth = 0)
        {
            if (Parent is Legend legend)
            {
                // Width = left margin + symbol length + ConstantDefine.ToEdge + measured text
                // width. With a short symbol and 40 units of text, that is 8 + 12 + ToEdge + 40.
                // The height is always 20 inside a legend.
                double width = legend.m_toLeft;
                if (legend.IsExistLongShape()) width += legend.m_longLength;
                else width += legend.m_shortLength;
                width += ConstantDefine.ToEdge;
                var size = ((IDiagramFun)Diagram).MeasureString(Text, TextMeta.FontPattern);
                width += size.Width;
                return new Size(width, 20);
            }
            else
                return base.GetOptimalSize(type, cwidth);
        }
        protected override void BorderPointChanged(Point[] oldPs, Point[] newPs)
        {
            base.BorderPointChanged(oldPs, newPs);
            //item legend width must small than its parent
            if (Parent is Legend legend)
            {
                var parentPs = legend.GetScenePos();
                var ps = GetScenePos();
                // The legend keeps a right margin of m_toRight past every item. For example, with
                // the legend's right edge at 200 and the item's right edge at 195, 195 > 190, so
                // the legend widens to 205.
                if (ps[1].X > parentPs[1].X - legend.m_toRight)
                {
                    parentPs[1] = parentPs[1].WithX(ps[1].X + legend.m_toRight);
                    parentPs[2] = parentPs[2].WithX(parentPs[1].X);
                    ((IDiagramFun)Diagram).UpdateBorderPoints(legend, parentPs);
                }
            }
        }

        public override void WriteValueTo(EntityDefinition.Collection entities, bool isTemplate = false)
        {
            base.WriteValueTo(entities, isTemplate);
            // The symbol kind is stored as its integer value, and ExistLongItem as the bool's
            // text.
            entities.Add(new EntityDefinition("representAs", ((int)RepresentAs).ToString()));
            entities.Add(new EntityDefinition("existlongItem", ExistLongItem.ToString()));
        }
        public override void ReadValueFrom(EntityDefinition.Collection entities, bool isTemplate = false)
        {
            base.ReadValueFrom(entities, isTemplate);
            entities.ReadValueFrom("representAs", ed =>
            {
                int int_shape;
                // A value that fails to parse leaves 0, which maps to the default enum member. The
                // field is set directly, so loading does not trigger a relayout.
                int.TryParse(ed.Value, out int_shape);
                m_representAs = (RepresentAs)int_shape;
            }, !isTemplate);
        }

        protected override void UpdatePropertyValue(IDiagram dgm, ITextMeta[] textMetas, BusinessUpdateContent content)
        {
            if (content.UpdateType == (int)PropType.RepresentAs)
            {
                // Only the first property item's text is used, and an empty text is ignored.
                // Non-numeric text parses to 0. With a diagram, the change goes through
                // UpdateValue on "RepresentAs" and not straight into the field.
                if (content.Items.Count == 0 || string.IsNullOrEmpty(content.Items[0].Text))
                    return;
                string val = content.Items[0].Text;
                int int_val;
                int.TryParse(val, out int_val);
                if (dgm == null)
                    m_representAs = (RepresentAs)int_val;
                else
                {
                    ((IDiagramFun)dgm).UpdateValue(this, "RepresentAs", (RepresentAs)int_val);
                }
            }
            else
                base.UpdatePropertyValue(dgm, textMetas, content);
        }
    }
}
