/*
 * Implements a swimlane whose sibling lanes stack top to bottom, with the header as a strip of
 * width HeadHeight along the left edge. As a result, inherited "bottom" logic works on X
 * coordinates and "right" logic works on Y coordinates. Header and stereotype text are drawn
 * rotated by -90 degrees to fit that strip. Structural edits (creating sublanes or siblings,
 * removing a lane, dragging an edge, swapping lanes by the header) follow a shared order: resize
 * the lane or header, restack later siblings so each top meets the previous bottom, push the new
 * extent up to parent lanes, then shift attached shapes and recorded lines by the same delta.
 * DoRemoveSwimlane stores the lanes that follow the removed one in a field that DeletedElement
 * reads afterwards, so those calls must run in that order.
 */
using MelveRel.DiagramMap.GarleRen.Element.Common;
using Avalonia;
using Avalonia.Media;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Core;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Shape;

namespace MelveRel.DiagramMap.GarleRen.Element.Activity
{
    /// <summary>
    /// Reuses the VerticalSwimlane tree (Prev/Next siblings, ParentLane, sublanes) but lays it out
    /// sideways; in this class edge index 1 is the top edge, 2 the right edge and 3 the bottom
    /// edge, matching the SetBorderLocation and DoSetBottom calls below.
    /// </summary>
    public class HorizontalSwimlane : VerticalSwimlane
    {
        /// <summary>
        /// 泳道头下方
        /// </summary>
        protected override double HeadBottom => this.Left + this.HeadHeight;
        
        /// <summary>
        /// Lanes that followed this one when DoRemoveSwimlane last ran; it starts empty and is read
        /// by DeletedElement to revise line end points after the lane is gone.
        /// </summary>
        List<VerticalSwimlane> m_afterCurrentVers = new List<VerticalSwimlane>();
        
        /// <summary>
        /// MinSize is read crosswise by this class: its Width (100) is the vertical minimum in
        /// GetOptimalRight and its Height (60) is the horizontal minimum in GetOptimalBottom.
        /// </summary>
        public HorizontalSwimlane()
        {
            DefaultHeight = 200;
            DefaultWidth = 400;
            MinSize = new Size(100, 60);
            IsVertical = false;
            ToAttachElemEdgeDistance = 0;
        }

        /// <summary>
        /// Draws only the top, left and bottom sides as one open polyline (top-right, top-left,
        /// bottom-left, bottom-right), then a vertical divider at Left + HeadHeight that separates
        /// the header strip from the body.
        /// </summary>
        protected override void DrawShape(DrawingContext context, Point[] screenPoints)
        {
            var pen = this.BorderPattern.Pen;
            var rect = GeoToolkit.GetRect(screenPoints);

            //formatter:off
            var rgnPoints = new Point[] { rect.TopRight, rect.TopLeft, rect.BottomLeft, rect.BottomRight };
            context.DrawLines(this.BorderPattern.Pen, rgnPoints);
            context.DrawLine(this.BorderPattern.Pen, 
                                        rect.Left + this.HeadHeight, 
                                        rect.Top,
                                        rect.Left + this.HeadHeight, 
                                        rect.Bottom);
            //formatter:on

            if (this.IsDragingDataToAttachCurrent)
            {
                // While data is dragged onto this lane, the header rectangle shrunk by 1 on every
                // side is outlined in blue as a drop hint.
                Rect r = this.Diagram.GetDiagramRectangle(this.GetHeaderRect().Inflate(-1));
                context.DrawRectangle(MelveRel.DiagramMap.Core.Common.Pens.Blue, r);
            }
        }

        protected override void DrawDragShapeEdge(DrawingContext context, IDiagram dgm, MovedElement mov, Point[] screenPoints)
        {
            // The preview is drawn only when the diagram reports the move as valid for the
            // argument 3.
            if (!dgm.MoveIsValid(3)) return;

            // Dragging the right edge affects the whole stack, so the guide line spans from the
            // first root lane's top to the bottom of that root's Tail, at the dragged X.
            if (mov.IsMoveRightEdge())
            {
                var headElem = this.FirstRootSwimlane;
                if (headElem is not null)
                {
                    VerticalSwimlane? tailElemInHead = headElem.Tail;
                    if (tailElemInHead is not null)
                    {
                        var pt = dgm.GetDiagramPtByScenePt(mov.NewPoints[1]);
                        var ptStart = new Point(pt.X, headElem.Top);
                        var ptEnd = new Point(pt.X, tailElemInHead.Bottom);
                        context.DrawLine(this.BorderPattern.Pen, ptStart, ptEnd);
                    }
                }
            }
            else if (mov.IsMoveBottomEdge())
            {
                // Dragging the bottom edge only changes this lane, so just the new outline is
                // previewed.
                Rect r = dgm.GetDiagramRectangle(GeoToolkit.GetRect(mov.NewPoints.ToArray()));
                context.DrawRectangle(this.BorderPattern.Pen, r);
            }
        }

        protected override void DrawStereotypeText(DrawingContext context, IDiagram dgm, Point[] scenePs)
        {
            if (Stereotype.VisibleStyle != StereotypeVisibleStyle.None && Stereotype.Names.IsNotEmpty())
            {
                if (Stereotype.VisibleStyle is StereotypeVisibleStyle.IconAndText or StereotypeVisibleStyle.TextOnly)
                {
                    Rect r = dgm.GetDiagramRectangle(GetStereotypeTextRectWhenTextOnly(dgm, scenePs));
                    var ptOrigin = r.BottomLeft;
                    // Rotating -90 degrees around the rectangle's bottom-left turns the text so it
                    // reads bottom-to-top inside the header strip; the inverse transform is pushed
                    // afterwards so the icon is drawn unrotated.
                    var rotateTransform = new RotateTransform(-90, ptOrigin.X, ptOrigin.Y);
                    context.PushTransform(rotateTransform.Value);
                    if(Stereotype.FormattedText is not null)
                    {
                        context.DrawText(Stereotype.FormattedText, r.BottomLeft);
                    }
                    context.PushTransform(rotateTransform.Value.Invert());
                }

                if (Stereotype.VisibleStyle is StereotypeVisibleStyle.IconAndText or StereotypeVisibleStyle.IconOnly)
                {
                    DrawStereotypeIcon(context, dgm, scenePs);
                }
            }
        }

        /// <summary>
        /// Returns an empty rectangle unless the style shows stereotype text (neither None nor
        /// IconOnly) and at least one name exists.
        /// </summary>
        protected virtual Rect CalculateStereotypeRectangle()
        {
            if (!(Stereotype.VisibleStyle is not StereotypeVisibleStyle.None and not StereotypeVisibleStyle.IconOnly &&
                  Stereotype.Names.IsNotEmpty()))
            {
                return ExtendClass.EmptyRect;
            }
            
            var size = Stereotype.GetSize();
            Rect r = this.GetSceneRectangle();
            // Width and height are swapped because the text is rotated; the box sits at the lane's
            // left edge, vertically centred. Example: lane Top 0, Height 200, text 80 wide and 16
            // tall gives Rect(Left, 60, 16, 80).
            return new Rect(r.Left, r.Top + (r.Height - size.Width) / 2, size.Height, size.Width);
        }

        /// <summary>
        /// An empty FriendName yields an empty rectangle, which also stops
        /// CalculateMainTextRectangle from offsetting the main text.
        /// </summary>
        protected override Rect GetStereotypeTextRectWhenTextOnly(IDiagram dgm, Point[] ps)
        {
            if (string.IsNullOrEmpty(this.Stereotype.FriendName))
                return ExtendClass.EmptyRect;
            else
                return this.CalculateStereotypeRectangle();
        }
        
        public override Rect GetTextMetaRectangle(IDiagram dgm, ITextMeta txtElem)
        {
            if (txtElem.IsMainText)
            {
                Rect r = this.CalculateMainTextRectangle(txtElem.Text);
                // The rotation pivot is set to the rectangle's bottom-left so the -90 degree
                // rotation keeps the text inside the box computed for it.
                txtElem.RotatePoint = r.BottomLeft.WithY(r.Bottom);
                return r;
            }

            return base.GetTextMetaRectangle(dgm, txtElem);
        }

        /// <summary>
        /// Places the main text next to the stereotype text when that has width, otherwise 5 units
        /// in from the lane's left; it returns empty when TextMeta is null or hidden.
        /// </summary>
        protected virtual Rect CalculateMainTextRectangle(string mainText)
        {
            if (TextMeta is not null && TextMeta.Visible)
            {
                Rect r = this.GetSceneRectangle();
                var stereotypeRect = this.CalculateStereotypeRectangle();
                Size size = TextMeta.CalculateTextSize();
                double left = r.Left;
                if(stereotypeRect.Width > 0)
                {
                    left = stereotypeRect.Right;
                }
                else
                {
                    left += 5;
                }
                // As with the stereotype box, dimensions are swapped for the rotated text.
                // Example: stereotype box right edge at 16, lane Top 0, Height 200, text 100x20
                // gives Rect(16, 50, 20, 100).
                return new Rect(left, r.Top + (r.Height - size.Width) / 2, size.Height, size.Width);
            }
            else return ExtendClass.EmptyRect;
        }

        /// <summary>
        /// Rotation is set after base.CreatedElement so that the base call cannot leave the text
        /// unrotated.
        /// </summary>
        public override void CreatedElement(IDiagram dgm)
        {
            base.CreatedElement(dgm);
            TextMeta.IsRotate = true;
            TextMeta.RotateAngle = -90;
        }

        /// <summary>
        /// Nothing happens when the value is unchanged; otherwise the header command runs first and
        /// the sublanes are shifted afterwards.
        /// </summary>
        protected override void SetHeadHeight(double headHeight)
        {
            if(HeadHeight != headHeight)
            {
                double oldHeight = HeadHeight;
                //因为SetHeadHeightCmd中有ResizeContain操作，所以移动下属Shap前需要先改头高
                this.SetHeaderHeightCmd(headHeight);

                // The delta is read back from HeadHeight after the command rather than taken from
                // the argument, so sublanes move by the change actually applied. Example: 30 to 45
                // moves each sublane right by 15.
                double delta = this.HeadHeight - oldHeight;
                foreach(var shape in Sublanes)
                {
                    shape.MoveElement(delta, 0);
                }
            }
        }
        
        /// <summary>
        /// Only the first call splits the lane; when sublanes already exist, the last one is
        /// returned and nothing new is created.
        /// </summary>
        public override VerticalSwimlane CreateSublane(string typeId = null)
        {
            if (FirstSublane != null)
                return LastSublane;
            
            // The early returns on a null sub-lane close the command set before returning.
            Diagram.BeginCommandSet();
            // The X extent of this lane before the split, used below to measure how far the lane
            // grew.
            double distance = Bottom;
            var subLane = DoCreateSublane(typeId);
            if (subLane == null)
            {
                Diagram.EndCommandSet();
                return null;
            }
            
            // Shapes attached to this lane are moved into the first new sublane before the second
            // is created, so the second one starts empty.
            MoveAttachedShapeToSublane(subLane);
            
            // A second sublane is created with the false argument; the split therefore leaves two
            // sublanes, and the first one is returned.
            var subLaneExpand = DoCreateSublane(typeId, false);
            if (subLaneExpand == null)
            {
                Diagram.EndCommandSet();
                return null;
            }
            
            // Header dividers are aligned before restacking, because aligning them can shift
            // attached shapes horizontally.
            UpdateHeadHeight();
            subLaneExpand.RelocateSubsequentSwimlanes();
            
            var newDistance = Bottom;
            // Lines are shifted right by the sublane's header width and down by the growth of
            // Bottom. Example: Bottom 300 before and 500 after gives a Y delta of 200, applied
            // only to points below the first sublane's bottom.
            ReviseLine(subLane, new Point(subLane.HeadHeight, newDistance - distance), subLane.Bottom);
            ExpandContainAndSwimlane(true);
            Diagram.EndCommandSet();
            Diagram.ExpandDiagram();
            return subLane;
        }
        
        /// <summary>
        /// Works on a snapshot of the lines recorded in the swimlanes: it edits their old points in
        /// memory and writes them back once through SaveLinePoints.
        /// </summary>
        protected override void ReviseLine(VerticalSwimlane current, Point deltaPoint, double standartValue)
        {
            // The Y pass considers only shapes in the lanes after current, excluding nested lanes,
            // because only those lanes were pushed down.
            var recLines = this.GetRecLineInSws();
            var afterCurrents = current.GetAfterCurrentVers();
            var shapes = new List<IShape>();
            // 遍历list会发生错误，即在循环中修改list，故分开写
            foreach (var swLane in afterCurrents)
            {
                shapes.AddRange(swLane.GetAttachAllElement().Where(s => s is not VerticalSwimlane));
            }
            // A zero component skips its pass, so a pure vertical change leaves X coordinates
            // untouched.
            if (deltaPoint.X != 0)
                this.ReviseLineByHor(recLines, deltaPoint.X);

            if (deltaPoint.Y != 0)
                this.ReviseLineByVer(current, recLines, shapes, deltaPoint.Y, standartValue);
            
            this.SaveLinePoints(recLines);
        }
        
        protected void ReviseLineByHor(List<RecElemPoint> recLines, double delta)
        {
            foreach (var item in recLines)
            {
                // Lines whose snapshot has fewer than two points are left unchanged.
                if (item.OldPoints.Length > 1)
                {
                    for (int i = 0; i < item.OldPoints.Length; i++)
                    {
                        item.OldPoints[i] = item.OldPoints[i].WithX(item.OldPoints[i].X + delta);
                    }
                }
            }
        }

        protected void ReviseLineByVer(VerticalSwimlane current, List<RecElemPoint> recLines, List<IShape> shapes, double delta, double standartValue)
        {
            // Tracks lines already handled so a line touching several moved shapes is shifted only
            // once.
            List<RecElemPoint> bedifferentLines = new List<RecElemPoint>();
            foreach (var item in recLines)
            {
                IElement startElem = ((ILine)item.Elem).GetSourceElement();
                IElement endElem = ((ILine)item.Elem).GetTargetElement();
                if (shapes.Contains(startElem) || shapes.Contains(endElem))
                {
                    if (!bedifferentLines.Contains(item))
                    {
                        bedifferentLines.Add(item);
                        // A line is shifted only when at least one end is a shape attached to
                        // something other than current. Lines whose shape ends are all attached to
                        // current keep their points.
                        if ((startElem is IShape startShape && startShape.AttachID != current.ID)
                            || (endElem is IShape endShape && endShape.AttachID != current.ID))
                        {
                            this.ResetLineBorder(item, delta, standartValue);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only points strictly below standartValue move. Example: standartValue 300, delta 200: a
        /// point at Y 250 stays, one at 320 becomes 520.
        /// </summary>
        protected void ResetLineBorder(RecElemPoint recLine, double delta, double standartValue)
        {
            for (int i = 0; i < recLine.OldPoints.Length; i++)
            {
                // The end-point positions are cleared afterwards so the line reconnects to the
                // moved shapes.
                if (recLine.OldPoints[i].Y > standartValue)
                    recLine.OldPoints[i] = recLine.OldPoints[i].WithY(recLine.OldPoints[i].Y + delta);
            }

            (recLine.Elem as ILine)?.ClearEndPointPosition();
        }

        protected override VerticalSwimlane DoCreateSibling(bool after, 
                                                            string typeId,
                                                            string id,
                                                            string name,
                                                            string text,
                                                            string businessID,
                                                            string attachID)
        {
            // A new sibling is always 200 high and as wide as this lane, placed at this lane's
            // Bottom when after is true, or at its Top otherwise.
            Rect r = after
                             ? new Rect(Left, Bottom, this.Size.Width, 200)
                             : new Rect(Left, Top, this.Size.Width, 200);
            var newHeader = this.CreateSwimlane(r, this.AttachID, typeId, id, name, text, businessID, null);
            if (newHeader == null) return null;

            var pts = GeoToolkit.GetPoints(r);
            Diagram.UpdateBorderPoints(newHeader, pts);

            if (after)
                this.InsertNext(newHeader);
            else
                this.InsertPrev(newHeader);

            // A lane inserted at the front of a parent's chain becomes that parent's first
            // sublane, so FirstSublaneId is updated through the diagram rather than set directly.
            if (newHeader.HasPrev == false && newHeader.ParentLane != null)
            {
                Diagram.UpdateValue(newHeader.ParentLane, nameof(VerticalSwimlane.FirstSublaneId), newHeader.ID);
            }
            
            return newHeader;
        }

        /// <summary>
        /// Default divider X is this lane's Left plus the optimal height of the main text part,
        /// since the header lies sideways.
        /// </summary>
        protected override double GetDefaultHeadBottom()
        {
            return Left + GetMainPartOptimalSize().Height;
        }
        
        /// <summary>
        /// Nested lanes are skipped; each other shape moves right by delta, except ports, which are
        /// not moved but still have their lines revised.
        /// </summary>
        protected override void RelocateAttachedElements(List<IShape> childShapes, double delta)
        {
            foreach (IShape element in childShapes.Where(s => s is not VerticalSwimlane))
            {
                if (element is not IPort)
                {
                    element.MoveElement(delta, 0);
                }

                foreach (ILine line in element.GetLines())
                {
                    if (line.GetKeyPoints().Length != 0)
                    {
                        // A line with key points is revised only at the end attached to the moved
                        // element.
                        line.RevisePoint(line.GetSourceElement() == element ? line.Start : line.End);
                    }
                    else
                    {
                        // 如果线只有两个点，新建时就是直线，可以先不处理，直接清空两个端点
                        line.ClearEndPointPosition();
                    }
                }
            }
        }

        /// <summary>
        /// Aligns the header divider of every leaf lane to the global divider X, then shifts all
        /// shapes in those leaves right by the largest widening.
        /// </summary>
        protected override void UpdateHeadHeight()
        {
            double bottom = this.GetGlobalHeadBottom();

            //拿到所有泳道
            List<VerticalSwimlane> swimlanesInMain = this.GetAllLeaves();
            // No adjustment is made when the only leaf is this lane's Parent, a ParentLane exists
            // and that ParentLane has no first sublane.
            if (swimlanesInMain.Count == 1 && Parent == swimlanesInMain[0]
                                           && ParentLane is not null
                                           && ParentLane.FirstSublane is null)
            {
            }
            else if (swimlanesInMain.IsNotEmpty())
            {
                //存所有泳道头高最大值
                double value = 0;
                // The cast in this foreach requires every leaf to be a HorizontalSwimlane; another
                // type throws InvalidCastException.
                foreach (HorizontalSwimlane item in swimlanesInMain)
                {
                    //泳道头比较，都调整到最大值(bottom-当前泳道头的左边)
                    double delta = bottom - item.HeadBottom;
                    
                    //delta很小也有可能存在
                    if (delta != 0)
                    {
                        // value starts at 0, so only widenings (positive deltas) raise it.
                        // Example: divider at 120, leaf A at 100 and leaf B at 110 gives value 20.
                        value = Math.Max(value, delta);
                        //因为SetHeadHeightCmd中有ResizeContain操作，所以移动下属Shap前需要先改头高
                        item.SetHeaderHeightCmd(bottom - item.Left);
                    }
                }

                // Attached shapes move only if some header widened. All leaves' shapes move by the
                // same maximum value, so their spacing is kept.
                if (value != 0)
                {
                    //存储当前层级向下所有的shape
                    List<IShape> _Shapes = new List<IShape>();
                    foreach (HorizontalSwimlane item in swimlanesInMain)
                    {
                        _Shapes.AddRange(item.GetAttachAllElement());
                    }
                    if (_Shapes.Count > 0)
                    {
                        //剩余的是挂载的shape元素
                        //只有一个层级的泳道是没有head的，不用处理
                        RelocateAttachedElements(_Shapes, value);
                    }
                }
            }
        }

        //重新布置当前泳道以及下属
        internal override void RelocateSubsequentSwimlanes()
        {
            // Walks upward from this lane. At each level it stretches the lane's bottom to its
            // last sublane, pushes each following sibling so its top meets the previous bottom,
            // then repeats for the parent of the last sibling. Example: if A's bottom grows from
            // 300 to 350, B is moved from top 300 to 350, then the parent's bottom follows.
            Queue<VerticalSwimlane> queue = new Queue<VerticalSwimlane>();

            //从当前泳道开始
            queue.Enqueue(this);

            //遍历泳道树
            while (queue.Count > 0)
            {
                var ele = queue.Dequeue();

                // A lane with sublanes takes the bottom of its last sublane, so growth inside a
                // child reaches the parent.
                if (ele.LastSublane is not null)
                {
                    //最下面的子泳道
                    ele.SetBorderLocation(3, ele.LastSublane.Bottom);
                }

                //当前泳道的下一个Brother
                while (ele is not null && ele.Next is not null)
                {
                    ele = ele.Next;

                    //判断不能少，因为上面的Brother可能已经重新定位了
                    if (ele is not null && ele.Prev is not null)
                    {
                        ele.MoveElement(0, ele.Prev.Bottom - ele.Top);
                    }
                }

                // The queue holds at most one lane at a time; the walk ends at a lane without a
                // ParentLane.
                if (ele is not null && ele.ParentLane is not null)
                {
                    queue.Enqueue(ele.ParentLane);
                }
            }
        }

        /// <summary>
        /// The outer box spans from the first root's top-left, has that root's width, and reaches
        /// down to the bottom of its Tail; it is empty if either lane is missing.
        /// </summary>
        protected override Rect GetOutRectOfAllSwimlanes()
        {
            VerticalSwimlane? rootSwimlane = this.FirstRootSwimlane;
            if (rootSwimlane is null) 
                return ExtendClass.EmptyRect;

            Rect r = rootSwimlane.GetSceneRectangle();
            VerticalSwimlane? lastRoot = rootSwimlane.Tail;

            if (lastRoot is null) 
                return ExtendClass.EmptyRect;

            Rect r2 = lastRoot.GetSceneRectangle();
            // Height is measured from the first root's Top to the tail's Bottom, so gaps between
            // root lanes are included.
            return new Rect(r.TopLeft, new Size(r.Width, r2.Bottom - r.Top));
        }

        /// <summary>
        /// Keeps the left points and pulls the right-hand points in to Left + HeadHeight, giving
        /// the header strip.
        /// </summary>
        protected override Rect GetHeadRect()
        {
            var pts = GetScenePos(false);
            //formatter:off
            pts[1] = new Point(pts[0].X + this.HeadHeight, pts[1].Y);
            pts[2] = new Point(pts[1].X, pts[2].Y);
            //formatter:on
            return GeoToolkit.GetRect(pts);
        }

        /// <summary>
        /// Moves the left-hand points out to the divider, giving the area to the right of the
        /// header.
        /// </summary>
        protected override Rect GetBodyRect()
        {
            var pts = GetScenePos(false);
            //formatter:off
            pts[0] = new Point(pts[0].X+ this.HeadHeight, pts[1].Y);
            pts[3] = new Point(pts[0].X, pts[3].Y);
            //formatter:on
            return GeoToolkit.GetRect(pts);
        }

        /// <summary>
        /// 得到添加最后一个SubSwimlane时新增泳道大小
        /// </summary>
        protected override Rect GetRectangleOfNewSublane()
        {
            // Stays empty when sublanes exist but LastSublane is null.
            Rect r = ExtendClass.EmptyRect;
            if (this.FirstSublane is null)
            {
                // For the first sublane, height covers the lowest attached element
                // (GetOptimalRight minus Top) or defaults to 200, and is never below 200.
                double height = GetAttachElement(false).Count > 0 ? this.GetOptimalRight() - Top : 200;

                if (height < 200)
                {
                    height = 200;
                }

                double newHeadHeight = this.GetMainPartOptimalSize().Height;
                // The diagram command updates HeadHeight before the rectangle is built, so the new
                // sublane starts at the updated divider.
                if (this.HeadBottom > newHeadHeight)
                {
                    //因为SetHeadHeightCmd中有ResizeContain操作，所以移动下属Shap前需要先改头高
                    this.Diagram.UpdateValue(this, "HeadHeight", newHeadHeight);
                }
                // The first sublane fills the body. Example: Left 0, HeadHeight 30, Right 400
                // gives x 30 and width 370.
                r = new Rect(Left + HeadHeight, Top, Right - HeadBottom, height);
            }
            else
            {
                if (LastSublane is not null)
                {
                    Rect rr = LastSublane.GetSceneRectangle();
                    // Later sublanes go below the last one with height at least 200, or enough to
                    // reach this lane's Bottom. Example: last bottom 300, Bottom 600 gives 300;
                    // Bottom 400 gives 200.
                    double height = Math.Max(rr.Bottom + 200, Bottom) - rr.Bottom;
                    r = new Rect(rr.Left, rr.Bottom, rr.Width, height);
                }
            }
            return r;
        }

        /// <summary>
        /// Despite the name, the result is a Y coordinate: the lowest edge of attached content plus
        /// 1, or Top + MinSize.Width when there is none.
        /// </summary>
        protected override double GetOptimalRight()
        {
            double right;
            // Nested lanes, forks and split lines are excluded so that only ordinary content sets
            // the minimum.
            var items = this.GetAttachElement(false).Where(elem => elem
                                                                   is not VerticalSwimlane
                                                                   and not Fork
                                                                   and not MelveRel.DiagramMap.Core.Model.Shape.SplitLine)
                                                    .ToList();
            if (items.IsNotEmpty())
            {
                //formatter:off
                right = items.Max(elem => elem.GetScenePos(false)[2].Y) + 1;
                //formatter:on
            }
            else
            {
                right = Top + this.MinSize.Width;
            }

            return right;
        }

        /// <summary>
        /// A header drag moves the lane only vertically, within the sibling chain from Head to
        /// Tail. A single lane uses the body rules, and a broken chain leaves the delta unchanged.
        /// </summary>
        protected override Point GetDeltaPtWhenMoveHead(MovedElement movedElem, Point deltaPoint)
        {
            VerticalSwimlane? firstElem = this.Head;
            VerticalSwimlane? lastElem = this.Tail;

            if (firstElem is null || lastElem is null)
                return deltaPoint;
            else if (firstElem == lastElem)
            {
                return this.GetDeltaPtWhenMoveBody(deltaPoint);
            }
            else
            {
                double dX = 0, Y = deltaPoint.Y;
                // Clamps Y so the dragged lane's top stays at or below Head's top and its bottom
                // at or above Tail's bottom. Example: Head top 0, original top 50, delta -80 gives
                // -50.
                if (movedElem.OrignalPoints[0].Y + deltaPoint.Y < firstElem.Top)
                    Y = firstElem.Top - movedElem.OrignalPoints[0].Y;
                else if (movedElem.OrignalPoints[3].Y + deltaPoint.Y > lastElem.Bottom)
                    Y = lastElem.Bottom - movedElem.OrignalPoints[3].Y;
                return new Point(dX, Y);
            }
        }

        protected override void MoveShapeEdge(MovedElement movedElem)
        {
            int edtIdx = movedElem.GetEdgtIndex();

            // The right edge is applied through SetBottom with the current Right, forced by the
            // true flag.
            if (edtIdx == 2)
            {
                double bottom = Right;
                this.SetBottom(bottom, true);
            }
            else
            {
                //这个需要上级泳道移动重新排列，需要在此处写
                this.RelocateSubsequentSwimlanes();

                // The offset of the first moved point gives the delta used to shift lines after
                // the other edges are restacked.
                int idxMove0 = movedElem.MovedPoints[0].Index;
                Point deltaPts = movedElem.NewPoints[idxMove0] - movedElem.OrignalPoints[idxMove0];
                this.ReviseLine(this, deltaPts, Bottom);
            }
        }

        protected override void DoSetBottom(double bottom, bool isMoveEdge)
        {
            var pts = GetScenePos(false);
            // The right edge is only pushed outward unless isMoveEdge forces it; bottom here is an
            // X value.
            if (pts[2].X < bottom || isMoveEdge)
                this.SetBorderLocation(2, bottom);
        }

        /// <summary>
        /// 返回移动是否有效
        /// 当鼠标位置处于泳道上方时，如果上方还有兄弟泳道，则当前泳道和移动上方泳道的位置
        /// 当鼠标位置处于泳道下方时，如果下方还有兄弟泳道，则当前泳道和移动下方泳道的位置
        /// 兄弟泳道不会有子节点
        /// </summary>
        public override bool MoveCompleteIsValid(MovedElement? movElem)
        {
            //在移动泳道
            if (movElem.IsMoveShape())
            {
                //鼠标位置
                if (movElem is {  HitTest: not null } && movElem.HitTest.Tag is not null && movElem.HitTest.Tag.ToString() == "Head")
                {
                    //因为已经移动，导致鼠标位置和泳道已经发生变化
                    Point mousePt = Diagram.GetScenePtByDiagramPt(this.Diagram.DgmMousePostion);
                    // The lane has already moved, so the hit test is redone at the mouse position
                    // and this lane is removed from the result.
                    var shapes = Diagram.GetShapeElems(mousePt);
                    shapes.Remove(this);
                    if (shapes.Count == 0)
                    {
                        return false;
                    }

                    // Only the topmost hit is considered, and it must be a sibling lane for the
                    // drop to count.
                    if (shapes[0] is not VerticalSwimlane ele)
                    {
                        return false;
                    }

                    if (!this.Siblings.Contains(ele))
                    {
                        return false;
                    }

                    // A drop in the upper half of the lane right after this one, or in the lower
                    // half of the lane right before it, would leave the order unchanged and is
                    // rejected. Example: sibling spans 200-400, mouse at 250 and sibling.Prev is
                    // this.
                    var pts = ele.GetScenePos(false);

                    //如果在当前泳道内
                    if ((mousePt.Y >= pts[0].Y && mousePt.Y <= (pts[0].Y + pts[3].Y) / 2 && ele.Prev == this)
                        || (mousePt.Y > (pts[0].Y + pts[3].Y) / 2 && mousePt.Y <= pts[3].Y && ele.Next == this))
                    {
                        return false;
                    }

                    // Lines are recorded only once a header drop is accepted, so they can be
                    // revised after the exchange.
                    RecordSwLines();
                }
            }

            //在移动泳道
            int selectionsCount = Diagram.Selections.Where(s => s is VerticalSwimlane).Count();
            // Valid only when at most one swimlane is selected.
            if (selectionsCount > 1)
            {
                //只能移动一个
                return false;
            }

            //默认验证通过
            return true;
        }

        /// <summary>
        /// 交换位置，要求鼠标位置在同层级的lane上方或下方
        /// </summary>
        /// <param name="movElem"></param>
        protected override void ExchangeSwimlane(MovedElement movElem)
        {
            // Without a hit test, no exchange is made.
            if (movElem.HitTest is null)
                return;

            //鼠标位置
            Point mousePt = Diagram.GetScenePtByDiagramPt(this.Diagram.DgmMousePostion);
            var items = Diagram.GetShapeElems(mousePt);
            items.Remove(this);
            if (items.Count > 0 && items[0] is VerticalSwimlane ele)
            {
                var pts = ele.GetScenePos(false);
                //如果在当前泳道上方
                if (mousePt.Y >= pts[0].Y && mousePt.Y <= (pts[0].Y + pts[3].Y) / 2)
                {
                    // Upper half of the lane under the mouse: this lane goes before it.
                    this.InsertSwToLeft(movElem, ele);

                }
                else if (mousePt.Y > (pts[0].Y + pts[3].Y) / 2 && mousePt.Y <= pts[3].Y)
                {
                    // Lower half: this lane goes after it; a drop outside the lane's Y range does
                    // nothing.
                    this.InsertSwToRight(movElem, ele);
                }
            }
        }

        /// <summary>
        /// Restacks siblings from a start Y so that each lane's top equals the sum of the heights
        /// above it, then revises lines and end points.
        /// </summary>
        protected override void ResetSiblingBorderPoints(MovedElement movElem)
        {
            double top = 0;
            VerticalSwimlane? sw;
            // At root level, the start is the top of the box around all siblings and the dragged
            // lane's original points, so the stack keeps its old top.
            if (ParentLane == null)
            {
                //最顶部，排除被搬移的
                var points = new List<Point>();
                //不加this是因为当前泳道是必须存在的，否则会导致点数据不同
                points.AddRange(CommonFun.GetPoints(Siblings.ToArray<IElement>()));
                points.AddRange(movElem.OrignalPoints);
                var siblingsRect = GeoToolkit.GetRect(points.ToArray());
                top = siblingsRect.Top;
                sw = Head;
            }
            else
            {
                top = ParentLane.Top;
                sw = ParentLane.FirstSublane;
            }

            while (sw is not null)
            {
                var points = sw.GetScenePos(false);
                // Running total example: start 0, heights 100 and 150 give tops 0 and 100, with
                // the next lane at 250.
                sw.MoveElement(0, top - points[0].Y);
                top += points[3].Y - points[0].Y;
                sw = sw.Next;
            }
            this.ReviseSwLine();
            this.ReviseEndPoint();
        }
        
        /// <summary>
        /// Limits edge drags so the lane never shrinks past its content.
        /// </summary>
        protected override Point UpdateBorderMovement(MovedElement movedElem, Point deltaPoint)
        {
            int edtIdx = movedElem.GetEdgtIndex();

            // Right edge: the new X may not go left of the global optimal value. Example: optimal
            // 320 and a drag to 300 is clamped to 320.
            if (edtIdx == 2)
            {
                double optBottom = GetGlobalOptimalBottom();

                if (movedElem.OrignalPoints[2].X + deltaPoint.X < optBottom)
                {
                    deltaPoint = deltaPoint.WithX(optBottom - movedElem.OrignalPoints[2].X);
                }
            } else if (edtIdx == 3)
            {
                // Bottom edge: the new Y may not go above the lowest attached content of this
                // lane.
                double optRight = this.GetOptimalRight();
                if (movedElem.OrignalPoints[2].Y + deltaPoint.Y < optRight)
                {
                    deltaPoint = deltaPoint.WithY(optRight - movedElem.OrignalPoints[2].Y);
                }
            }
            return deltaPoint;
        }

        /// <summary>
        /// 全局最优底
        /// </summary>
        protected override double GetGlobalOptimalBottom()
        {
            // Returns 0 when there is no root, and otherwise at least root.Left.
            var root = this.FirstRootSwimlane;
            if (root is null) return 0;
            
            double bottom = root.Left;
            Queue<VerticalSwimlane> queue = new Queue<VerticalSwimlane>();
            queue.Enqueue(root);
            while (queue.Count > 0)
            {
                var ele = queue.Dequeue();
                // Walks each sibling chain through Next and queues each first sublane, visiting
                // every lane in the tree. A chain stops at the first lane that is not a
                // HorizontalSwimlane.
                for(HorizontalSwimlane? lane = ele as HorizontalSwimlane; lane is not null; lane = lane.Next as HorizontalSwimlane)
                {
                    double bt = lane.GetOptimalBottom();
                    if (bt > bottom) bottom = bt;
                    
                    if (lane.FirstSublane != null)
                        queue.Enqueue(lane.FirstSublane);
                }
            }

            return bottom;
        }

        /// <summary>
        /// Returns an X value: the rightmost edge of attached non-lane elements plus 1, or Left +
        /// MinSize.Height when there are none.
        /// </summary>
        protected override double GetOptimalBottom()
        {
            double bottom;
            var items = this.GetAttachElement(false).Where(s => s is not VerticalSwimlane).ToList();
            if (items.Count > 0)
                bottom = items.Max(elem => elem.GetScenePos(false)[2].X) + 1;
            else
                bottom = Left + MinSize.Height;
            return bottom;
        }

        protected override void MoveOutElementInHeader(IShape shape)
        {
            if (this.InHeadRectangle(shape))
            {
                // A shape inside the header is pushed right so its left edge sits 1 unit past the
                // divider.
                var newHeadBottom = this.HeadBottom + 1;
                var pts = shape.GetScenePos(false);
                shape.MoveElement(newHeadBottom - pts[0].X, 0);
            }
        }

        /// <summary>
        /// The Y this lane may extend to: the next sibling's Top, otherwise the parent's Bottom,
        /// otherwise its own Bottom.
        /// </summary>
        protected override double GetOriginalRight()
        {
            double right = 0;

            if (Next != null)
                right = Next.Top;
            else if (ParentLane != null)
                right = ParentLane.Bottom;
            else
                right = Bottom;

            return right;
        }

        /// <summary>
        /// Bottom Y of the shape plus 1, the lowest Y the lane must reach to contain it.
        /// </summary>
        private double GetOptimalBottom(IShape shape)
        {
            return shape.GetScenePos(false)[2].Y + 1;
        }

        protected override double ExpandWidth(IShape shape)
        {
            double oriRight = this.GetOriginalRight();
            // A zero original extent skips resizing and returns 0.
            if (oriRight != 0)
            {
                double optRight = Math.Max(Bottom, GetOptimalBottom(shape));
                if (oriRight != optRight)
                {
                    // The bottom edge is set to the larger of the required and available Y, so the
                    // lane does not shrink below oriRight here.
                    SetBorderLocation(3, Math.Max(optRight, oriRight));
                    //调整下属泳道
                    this.RelocateSubsequentSwimlanes();
                    // Returns the signed growth. Example: next Top 400, Bottom 400, shape bottom
                    // 449 gives optRight 450, bottom set to 450, return 50.
                    return optRight - oriRight;
                }
            }

            return 0;
        }

        /// <summary>
        /// Unlinks this lane and hands its space to a neighbour, returning that neighbour or null
        /// when it had none.
        /// </summary>
        protected override VerticalSwimlane? DoRemoveSwimlane()
        {
            if (ParentLane is not null
                && ParentLane.FirstSublane == this)
            {
                // A removed first sublane passes the FirstSublaneId role to its Next, or clears it
                // when there is none.
                this.Diagram.UpdateValue(ParentLane, nameof(VerticalSwimlane.FirstSublaneId), (Next == null) ? null : Next.ID);
            }

            VerticalSwimlane? result = null;
            if (HasNext)
            {
                result = Next;
                //需要根据泳道树根来判断下一个节点的关系
                if (result is not null && this.FirstRootSwimlane is not null)
                {
                    // The next lane moves up to this lane's Top, except when it is the first
                    // root's Tail, whose top edge is stretched instead so its bottom stays put.
                    if (result != this.FirstRootSwimlane.Tail)
                        result.MoveElement(0, this.Top - result.Top);
                    else
                        result.SetBorderLocation(1, this.Top);
                }
            }
            else if (HasPrev)
            {
                result = Prev;
                // A removed last lane hands its space to the previous lane by extending that
                // lane's bottom to this lane's Bottom.
                if (result is not null && this.RootParentLane is not null && this == this.RootParentLane.Tail)
                    result.SetBorderLocation(3, this.Bottom);
            }

            // Captured before BreakLink unlinks the lane; DeletedElement uses this list later.
            m_afterCurrentVers = this.GetAfterCurrentVers();
            this.BreakLink();
            if (result is null)
                return result;
            result.ResizeSublanes();
            
            return result;
        }
        
        /// <summary>
        /// Re-lays out the whole tree from the root after a removal: it restacks upward, closes the
        /// gap above the root's Tail, then aligns and restacks the Tail's sublanes.
        /// </summary>
        internal override void ResizeSublanes()
        {
            VerticalSwimlane? root = this.RootParentLane;
            if (root is null) 
                return;

            VerticalSwimlane? last = root.Tail;
            // The upward pass is skipped for a lane with no next sibling that is its root's only
            // lane.
            if (HasNext || root != last)
                this.RelocateUntilTopLevelSwimlane();
            
            // 避免只有一个泳道时重复计算，导致没有必要的移动
            if (root != last)
                root.RelocateSubsequentSiblings(last);

            // 在root的下属泳道为空时，reizeContain中会自动计算删除当前泳道后的大小，但子泳道中应由泳道计算上级修改后的下属大小
            if (last is not null && last.Prev is not null)
                last.SetBorderLocation(1, last.Prev.Bottom);

            // The Tail's sublanes are pulled up so the first one starts at the parent's top; the
            // rest are stacked only when there are at least two.
            if (last is not null && last.FirstSublane is not null)
            {
                var firstSibling = last.FirstSublane;
                var lastSublane = last.LastSublane;
                if (firstSibling is not null && firstSibling.ParentLane is not null
                                             && firstSibling != lastSublane)
                {
                    //最顶部泳道的上边为原点参考系，移动后剩下泳道完成重新排列
                    double delta = firstSibling.ParentLane.Top - firstSibling.Top;
                    // Only Y moves: the first sub-lane is aligned with the parent's top edge,
                    // and its X stays at the header divider.
                    firstSibling.MoveElement(0, delta);
                    firstSibling.RelocateSubsequentSiblings(lastSublane);
                }

                // 计算最后一个泳道上级移动后的新高度
                if(lastSublane is not null && lastSublane.Prev is not null)
                    lastSublane.SetBorderLocation(1, lastSublane.Prev.Bottom);

                last.ResizeLastSublanes();
            }
        }

        /// <summary>
        ///  处理父泳道关系
        /// </summary>
        internal override void ResizeLastSublanes()
        {
            // Follows the chain of last sublanes downward and sets each one's bottom to its
            // parent's bottom, so nested last lanes end exactly where their ancestors end.
            if(FirstSublane is not null)
            {
                for (VerticalSwimlane? lane = this.LastSublane;
                     lane is not null && lane.ParentLane is not null;
                     lane = lane.LastSublane)
                {
                    lane.SetBorderLocation(3, lane.ParentLane.Bottom);
                }
            }
        }

        /// <summary>
        /// Restacks siblings after this lane, sets each parent's bottom to the last sibling's
        /// bottom, and climbs until the root parent lane, whose own siblings are not restacked
        /// here.
        /// </summary>
        protected override void RelocateUntilTopLevelSwimlane()
        {
            VerticalSwimlane? root = RootParentLane;
            VerticalSwimlane? ele = this;

            while (ele != null && ele != root)
            {
                //当前泳道的下一个Brother
                while (ele is not null && ele.HasNext)
                {
                    ele = ele.Next;

                    //判断不能少，因为上面的Brother可能已经重新定位了
                    if (ele is not null && ele.Prev is not null)
                    {
                        ele.MoveElement(0, ele.Prev.Bottom - ele.Top);
                    }
                }

                //继续定位上级泳道「为了实现 多重child，沿着leftBottom边传播 」
                if (ele is not null)
                {
                    // A null ParentLane ends the loop when the root is null.
                    ele.ParentLane?.SetBorderLocation(3, ele.Bottom);
                    ele = ele.ParentLane;
                }
            }
        }

        /// <summary>
        /// Collects non-lane shapes in leaf lanes lying below this lane, excluding any lane
        /// contained in eles.
        /// </summary>
        protected override List<IShape> GetAfterCurrentShapes(IElement[] eles)
        {
            var lanes = GetAllSwimlanes();
            double bottom = this.Bottom;
            // Only leaf lanes (without sublanes) are used, so shapes in a parent are not counted
            // twice.
            var afterCurrents = lanes.Where(s => s.Bottom > bottom && s.Sublanes.Count() == 0 && !eles.Contains(s));
            var childShapes = new List<IShape>();
            foreach (var swLane in afterCurrents)
            {
                childShapes.AddRange(swLane.GetAttachAllElement().Where(s => s is not VerticalSwimlane));
            }
            return childShapes;
        }
        
        /// <summary>
        /// Moves the given lines up by size.Height, then clears end-point positions on every line
        /// in the diagram, not only the moved ones; an empty list does nothing.
        /// </summary>
        protected override void MoveAfterCurrentLines(List<ILine> lines, Size size)
        {
            if (lines.Count == 0) return;
            foreach (var line in lines)
            {
                line.MoveElement(0, -size.Height);
            }
            foreach (ILine line in this.Diagram.GetAllElement<ILine>())
            {
                line.ClearEndPointPosition();
            }
        }

        /// <summary>
        /// 删除元素
        /// </summary>
        public override void DeletedElement(IElement[] eles)
        {
            // The base deletion runs first; m_afterCurrentVers must already hold the lanes
            // recorded by DoRemoveSwimlane.
            base.DeletedElement(eles);
            ReviseFirstOrLastPoint(m_afterCurrentVers);
        }
        
        /// <summary>
        /// A stereotype change can change header size, so dividers are realigned, the right edge is
        /// forced to at least its current value or the content extent, and the stack is relocated.
        /// </summary>
        public override void OnStereotypeNameChanged(string[] oldNames, string[] newNames)
        {
            base.OnStereotypeNameChanged(oldNames, newNames);
            UpdateHeadHeight();
            var bottom = GetGlobalOptimalBottom();
            bottom = Math.Max(bottom, Right);
            SetBottom(bottom, true);
            RelocateSubsequentSwimlanes();
        }
        
        public override void LoadCompleted(IDiagram dgm)
        {
            base.LoadCompleted(dgm);
            TextMeta.IsRotate = true;
            TextMeta.RotateAngle = -90;

            // When the parent is a HorizontalSwimlane, the loaded left edge (points 0 and 3) is
            // snapped to the parent's divider X if it differs.
            if (Parent is HorizontalSwimlane parent)
            {
                Point[] points = GetScenePos(false);
                if (parent.HeadBottom != points[0].X)
                {
                    points[0] = points[0].WithX(parent.HeadBottom);
                    points[3] = points[3].WithX(points[0].X);
                    AddBorderPoint(points, false);
                }
            }
        }
        
        /// <summary>
        /// Text areas are recomputed after undo for every command except creation and deletion.
        /// </summary>
        public override void UndoCommand(ICommand cmd)
        {
            base.UndoCommand(cmd);
            //创建和删除时，泳道会改变，但是文本中心不变
            if (cmd is not DeleteCommand && cmd is not CreateCommand)
            {
                ResetAllTextMetasBorderPoints(Diagram, false);
            }
        }
        
        /// <summary>
        /// Same rule as UndoCommand, so redo and undo leave text areas alike.
        /// </summary>
        public override void RedoCommand(ICommand cmd)
        {
            base.RedoCommand(cmd);
            //创建和删除时，泳道会改变，但是文本中心不变
            if (cmd is not DeleteCommand && cmd is not CreateCommand)
            {
                ResetAllTextMetasBorderPoints(Diagram, false);
            }
        }

        /// <summary>
        /// Header rectangle from the lane's first point, HeadHeight wide and as tall as the right
        /// edge; DrawShape insets it for the drag hint.
        /// </summary>
        public override Rect GetHeaderRect()
        {
            var pts = this.GetScenePos(false);
            return new Rect(pts[0].X, pts[0].Y, HeadHeight, pts[2].Y - pts[1].Y);
        }
    }
}
