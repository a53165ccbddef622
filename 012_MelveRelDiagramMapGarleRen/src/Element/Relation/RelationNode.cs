/*
 * Draws a tree node in a relation diagram: a rounded box with an icon, its text placed after the
 * icon, and a round branch mark at the right edge when the node has outgoing lines or stored
 * children. Its subtree is found by following lines where the node is the source to their targets,
 * recursively. That subtree moves with the node after a single drag, shifts sideways when the text
 * is cut or restored, and is shown or hidden by clicks on the branch mark. Collapsing removes the
 * hidden subtree from the diagram, sets ExistChildNode, and the attached business object is then
 * told to open or close the node.
 */
using Avalonia;
using Avalonia.Input;
using Avalonia.Media;
using MelveRel.DiagramMap.GarleRen.Business;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Core;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Shape;
using MelveRel.DiagramMap.Core.Views;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelveRel.DiagramMap.GarleRen.Element.Relation
{
    public class RelationNode : Rectangle
    {
        private IImage m_img = null;
        /// <summary>
        /// Margins: the icon from the left edge, the text from the left edge when there is no icon,
        /// and the branch mark radius; 120 is the width that text is cut to.
        /// </summary>
        private int m_imgToEdge = 8;
        private int m_txtToEdge = 4;
        private int m_branchInterval = 5;
        /// <summary>
        /// 0 means the text is not cut; any other value caps the text width.
        /// </summary>
        private int m_textLength = 0;
        private int m_standardLength = 120;

        internal Business.RelationBusiness m_business;

        public override int DefaultWidth { get; set; } = 100;
        public override int DefaultHeight { get; set; } = 24;
        public int TextLength
        {
            get { return m_textLength; }
            set
            {
                // Values below 50 are raised to 50, so 30 becomes 50, and setting 0 through here
                // also gives 50; the cut layout is then cleared and the diagram redrawn, which
                // needs Diagram to be set.
                if (m_textLength != value)
                {
                    if (value < 50) m_textLength = 50;
                    else m_textLength = value;

                    ClearTextPoints(true);
                    Diagram.Invalidate();
                }
            }
        }

        public IImage NodeImage
        {
            get
            {
                // The lookup by IconID repeats on each access until it returns a non-null image,
                // which is then kept.
                if (m_img == null)
                {
                    var image = CustomizationCache.GetImage(IconID);
                    m_img = image;
                }
                return m_img;
            }
        }
        public bool ExistChildNode { get; set; }

        public RelationNode()
        {
            CornerRadius = 2;
            VisibleOptimalSize = false;
            AllowGotoMark = false;
            AllowPointMove = false;

            FillPattern.FillColor1 = Color.FromRgb(239, 239, 239);
            FillPattern.FillColor2 = Color.FromRgb(239, 239, 239);
        }

        protected override void DrawShape(DrawingContext graphics, IDiagram dgm, Point[] screenPs)
        {
            base.DrawShape(graphics, dgm, screenPs);

            // Without an icon the method stops after the base box, so no branch mark is drawn
            // either.
            if (NodeImage == null) return;
            Rect imgRc = GetImageRect(dgm);
            imgRc = dgm.GetDiagramRectangle(imgRc);
            Rect kOrigin = new Rect(0, 0, NodeImage.Size.Width, NodeImage.Size.Height);
            NodeImage.Draw(graphics, kOrigin, imgRc);

            var lines = GetLineWhenIsSrcElement();
            // A node with outgoing lines gets an expanded mark; a node with only stored children
            // gets a collapsed mark.
            if (lines.Count > 0 || ExistChildNode)
            {
                Rect kBmRc = GetBranchMarkRectangle(dgm);
                kBmRc = dgm.GetDiagramRectangle(kBmRc);
                DrawBranchMark(graphics, dgm, kBmRc, lines.Count > 0);
            }
        }

        private void DrawBranchMark(DrawingContext graphics, IDiagram dgm, Rect bRc, bool isExpandNode)
        {
            Point kPointStart;
            Point kPointEnd;
            Point kCenter = bRc.Center;
            // The vertical stroke is added only for a collapsed node, turning the minus into a
            // plus; the circle is drawn in both cases.
            if (!isExpandNode)
            {
                kPointStart = new Point(kCenter.X, bRc.Top);
                kPointEnd = new Point(kPointStart.X, bRc.Bottom);
                graphics.DrawLine(BorderPattern.Pen, kPointStart, kPointEnd);
            }

            kPointStart = new Point(bRc.X, kCenter.Y);
            kPointEnd = new Point(bRc.Right, kPointStart.Y);
            graphics.DrawLine(BorderPattern.Pen, kPointStart, kPointEnd);

            graphics.DrawEllipse(null, BorderPattern.Pen, bRc);
        }

        private Rect GetImageRect(IDiagram dgm)
        {
            Point[] scenePs = GetScenePos(false);
            Rect retRc = ExtendClass.EmptyRect;
            if (NodeImage != null)
            {
                // The icon sits 8 right of the left edge and is centred in the box height: a 24
                // high box and a 16 high icon put it 4 below the top.
                retRc = new Rect((scenePs[0].X + m_imgToEdge), (scenePs[0].Y + (scenePs[2].Y - scenePs[1].Y - NodeImage.Size.Height) / 2), NodeImage.Size.Width, NodeImage.Size.Height);
            }

            return retRc;
        }

        private Rect GetBranchMarkRectangle(IDiagram dgm)
        {
            Point[] scenePs = GetScenePos(false);
            // A 10 by 10 square ending 1 inside the right edge and centred vertically: in a 24
            // high box its top is 7 below the node's top.
            Rect retRc = new Rect(scenePs[1].X - (m_branchInterval * 2) - 1, (scenePs[0].Y + (scenePs[2].Y - scenePs[1].Y - (m_branchInterval * 2)) / 2),
                m_branchInterval * 2, m_branchInterval * 2);
            
            return retRc;
        }

        public override Rect GetTextMetaRectangle(IDiagram dgm, ITextMeta txtElem)
        {
            if (string.IsNullOrEmpty(txtElem.Text))
            {
                return ExtendClass.EmptyRect;
            }

            Size szTxt = txtElem.GetTextMetaSize(dgm, double.PositiveInfinity, true);
            // Text wider than a nonzero TextLength is clipped to it: a 200 wide text with
            // TextLength 120 gets a 120 wide rectangle.
            double txtLenth = TextLength == 0 ? szTxt.Width : Math.Min(szTxt.Width, TextLength);

            Point[] scenePs = GetScenePos(false);
            Rect imgRc = GetImageRect(dgm);

            Rect retRc;
            // With an icon the text starts at the icon's right edge; otherwise it starts 4 in from
            // the left edge.
            if (imgRc != ExtendClass.EmptyRect)
                retRc = new Rect(imgRc.Right, (scenePs[0].Y + (scenePs[2].Y - scenePs[1].Y - szTxt.Height) / 2), txtLenth, szTxt.Height);
            else
                retRc = new Rect((scenePs[0].X + m_txtToEdge), (scenePs[1].Y + (scenePs[2].Y - scenePs[1].Y - szTxt.Height) / 2), txtLenth, szTxt.Height);

            return retRc;
        }

        public override void MoveComplete(MovedElement movElem)
        {
            base.MoveComplete(movElem);

            IElement[] selectedElems = Diagram.Selections;
            // 多个同树层同时移动时 只进行部分事件
            if (selectedElems.Length > 1 && selectedElems.Contains(this))
            {
                // Only this node's lines are re-snapped here; no subtree is moved and no bends are
                // removed.
                foreach (var item in GetLines())
                {
                    item.RevisePoint(item.Start);
                    item.RevisePoint(item.End);
                    item.ClearEndPointPosition();
                }
            }
            else
            {//单独移动时 进行之前的操作
                Point[] old = movElem.OrignalPoints;
                Point[] newP = movElem.NewPoints.ToArray();

                if (old.Length != 0 && newP.Length != 0)
                {
                    // The drag offset comes from the first border point: a move from (10,10) to
                    // (30,15) gives (20,5), which is applied to the whole subtree.
                    Point deltaPt = new Point(newP[0].X - old[0].X,
                                       newP[0].Y - old[0].Y);

                    MoveCascadeElement(this, deltaPt);

                    foreach (var item in GetLines())
                    {
                        item.RevisePoint(item.Start);
                        item.RevisePoint(item.End);
                        item.ClearEndPointPosition();
                        // Cross points are read after both line ends are re-snapped, so the axis
                        // check uses the positions after the move.
                        var sPoint = item.Start.GetCrossPoint(false, false);
                        var ePoint = item.End.GetCrossPoint(false, false);
                        // 对移动节点后的线段规整(规则：转点完全在一条轴线上，去掉中间点)
                        if (sPoint.X == ePoint.X || sPoint.Y == ePoint.Y)
                        {
                            item.ClearPoints(false);
                        }
                    }
                }
            }
        }

        private void MoveCascadeElement(RelationNode node, Point deltaPt)
        {
            // Lines that end at this node are adjusted first, so they end at the node's new
            // vertical centre.
            var lines = GetLineWhenIsTrgElement();
            if (lines.Count > 0)
            {
                AdjustPreLine(lines);
            }

            List<IElement> childList = new List<IElement>();
            GetAllChildCascadeElement(childList);
            foreach (IElement elem in childList)
            {
                elem.MoveElement(deltaPt.X, deltaPt.Y);
            }

            // Runs only after every element of the subtree has moved.
            foreach (ILine line in childList.Where(s => s is ILine))
            {
                line.ClearEndPointPosition();
            }
        }

        private void AdjustPreLine(List<ILine> lines)
        {
            Point[] now = GetScenePos(false);
            foreach (ILine line in lines)
            {
                var trgKeyPs = line.GetKeyPoints();
                // Only straight two-point lines change: the start stays and the end keeps its X
                // but takes the node's middle Y, so a top of 100 and a bottom of 124 give 112;
                // lines with bends are left as they are.
                if (trgKeyPs.Length == 2)
                {
                    Point newEnd = new Point(trgKeyPs[trgKeyPs.Length - 1].X, (now[0].Y + now[3].Y) / 2);
                    Diagram.UpdateBorderPoints(line, new Point[] { trgKeyPs[0], newEnd });
                }
            }
        }

        /// <summary>
        /// Appends each outgoing line and its target, then recurses into those targets, so the list
        /// holds the lines and nodes of the whole subtree without this node; each target must be a
        /// RelationNode, because the second loop casts every one of them.
        /// </summary>
        public void GetAllChildCascadeElement(List<IElement> list)
        {
            List<IElement> nextList = new List<IElement>();
            foreach (ILine line in GetLineWhenIsSrcElement())
            {
                list.Add(line);
                IElement te = line.GetTargetElement();
                if (te != null)
                {
                    list.Add(te);
                    nextList.Add(te);
                }
            }

            foreach (RelationNode elem in nextList)
            {
                if (elem != null)
                {
                    elem.GetAllChildCascadeElement(list);
                }
            }
        }

        protected override Size GetOptimalMainTextSize(OptimalSizeType type, double width = 0)
        {
            Size szTxt = base.GetOptimalMainTextSize(type, 0);
            // The width argument is ignored and the base is asked with 0; with an icon the width
            // also gets the icon, the 8 icon margin and the 4 text margin, so text 150, TextLength
            // 120 and a 16 wide icon give 148.
            double txtLenth = TextLength == 0 ? szTxt.Width : Math.Min(szTxt.Width, TextLength);
            if (NodeImage != null)
            {
                txtLenth += (NodeImage.Size.Width + m_imgToEdge + m_txtToEdge);
            }

            return new Size(txtLenth, szTxt.Height);
        }

        public void SetTextLengthAndMoveCascadeElement(bool cutText)
        {
            // Sets the field directly, bypassing the 50 minimum and the redraw in the setter.
            m_textLength = cutText ? m_standardLength : 0;
            double deltaX;
            Size szTxt = TextMeta.GetTextMetaSize(Diagram, double.PositiveInfinity, true);
            if (cutText)
            {
                // The full text width is measured before cutting, so a 200 wide text gives deltaX
                // = -80, and the right edge and the subtree move 80 to the left.
                deltaX = m_standardLength - szTxt.Width;
                TextMeta.SetFormattedText(m_standardLength, szTxt.Height, TextAlignment.Center);
            }
            else
            {
                // Restoring assumes the node currently has the 120 cut width; a 200 wide text
                // gives +80.
                deltaX = szTxt.Width - m_standardLength;
                TextMeta.SetFormattedText(double.PositiveInfinity, double.PositiveInfinity, TextAlignment.Center);
            }

            //移动自身边界数据
            Point[] scenePs = GetScenePos(false);
            scenePs[1] = scenePs[1].WithX(scenePs[1].X + deltaX);
            // Bottom-right follows the new top-right X, and the left points stay.
            scenePs[2] = scenePs[2].WithX(scenePs[1].X);
            Diagram.UpdateBorderPoints(this, scenePs);

            //移动影响的所有子节点
            MoveCascadeElementX(deltaX);
        }

        public void MoveCascadeElementX(double deltaX)
        {
            // Shifts every line and node of the subtree horizontally by the same amount.
            List<IElement> childList = new List<IElement>();
            GetAllChildCascadeElement(childList);
            foreach (IElement elem in childList)
            {
                elem.MoveElement(deltaX, 0);
            }
        }

        public override void OnMouseUp(PointerReleasedEventArgs e)
        {
            base.OnMouseUp(e);

            // The pointer position is taken relative to the diagram view, which requires Diagram
            // to be that view type, and is compared with the mark converted into the same
            // coordinates.
            var mousePoint = e.GetPosition((MelveRel.DiagramMap.Core.Views.Diagram)Diagram);
            var bRc = GetBranchMarkRectangle(Diagram);
            bRc = Diagram.GetDiagramRectangle(bRc);
            if (bRc.Contains(mousePoint))
            {
                // A click reads the current state from GetExpandState and applies the opposite.
                bool isExpand = GetExpandState();
                SetNodeExpand(!isExpand);

                // The business object is called only when the node has stored children, and it
                // gets the new expand state.
                if (m_business != null && ExistChildNode)
                {
                    m_business.OpenOrCloseNode(this, !isExpand, true);
                }
            }
        }

        private bool GetExpandState()
        {
            // The first outgoing line's target decides: its visibility is the expand state, and
            // with no outgoing lines, as after a collapse has removed them, the node counts as
            // collapsed.
            var lines = GetLineWhenIsSrcElement();
            if (lines.Count > 0)
            {
                var relElem = lines[0].GetTargetElement() as RelationNode;
                if (relElem != null)
                {
                    return relElem.Visible;
                }
            }

            return false;
        }

        public void SetNodeExpand(bool isExpand)
        {
            var childs = new List<IElement>();
            GetAllChildCascadeElement(childs);
            // Only shapes change visibility; the lines in the subtree are not touched here.
            foreach (IElement elem in childs.Where(s => s is IShape))
            {
                elem.Visible = isExpand;
            }

            if (!isExpand && childs.Count > 0)
            {// 当子节点储存在树上时 父节点展开状态不变 子节点的展开测试不会改变
                ExistChildNode = true;
                // Collapsing removes every line and node of the subtree from the diagram, so later
                // GetExpandState calls find no outgoing lines and report collapsed.
                Diagram.RemoveElement(false, childs.ToArray());
            }
        }
    }
}
