/*
 * Draws an elliptical diagram shape whose geometry is four border points in scene coordinates; the
 * code treats them as top-left, top-right, bottom-right and bottom-left. Centre, radii, side
 * midpoints and line crossings are all derived from those points. Drawing fills and strokes the
 * ellipse inscribed in the screen points' rectangle, clips compartment split lines to the outline
 * and can add a small link-signal glyph. Sizing inflates the text-driven optimal size so the text
 * box fits inside the ellipse. When AutoResize is on, text, stereotype and property changes grow
 * the border points through the diagram. Non-rectangular line ends are snapped onto the outline.
 */
using System;
using System.Collections.Generic;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Interface.EndPointPositionInfer;
using MelveRel.DiagramMap.Core.Model.Line;
using Avalonia;
using Avalonia.Media;
using System.Linq;
using MelveRel.DiagramMap.Core.Model.Line.Infer.Creating.Implement;

namespace MelveRel.DiagramMap.Core.Model.Shape
{
    /// <summary>
    /// 椭圆
    /// </summary>
    public class Ellipse : BaseMetaClass
    {
        #region prop

       /// <summary>
       /// Created lazily by EndPointPostionInfer on first read and reused after that.
       /// </summary>
       private IElementEndPointPositionInfer m_endPointPostionInfer = null;
        /// <summary>
        /// Vertical semi-axis last computed by GetShowSize.
        /// </summary>
        private int m_b = 0;
        
        
        /// <summary>
        /// Overwritten on every Center read, so it only holds the most recently computed centre.
        /// </summary>
        private Point m_centerPt = ExtendClass.EmptyPoint;

        /// <summary>
        /// 中心点
        /// </summary>
        public Point Center 
        {
            get 
            {
                // The centre is worked out from the border points on every read, so it follows
                // drags and resizes.
                m_centerPt = GetCenterPoint();
                return m_centerPt; 
            }
            set 
            {
                // The offset is taken against the centre derived from the current border points.
                // Example: centre (50,40) set to (60,40) gives dx=10, so every border point shifts
                // 10 to the right.
                var dx = value.X - Center.X;
                var dy = value.Y - Center.Y;
                m_centerPt = value;

                List<Point> items = new List<Point>();
                foreach (var pt in GetScenePos(false))
                {
                    items.Add(new Point(pt.X + dx, pt.Y + dy));
                }
                AddBorderPoint(items.ToArray(), false);
            }
        }

        /// <summary>
        /// 半径
        /// </summary>
        public Size Radii
        {
            get
            {
                // Width is taken from the top edge and height from the right edge. Example:
                // ps[0]=(0,0), ps[1]=(100,0), ps[2]=(100,60) gives radii 50×30.
                var ps = GetScenePos(false);
                var w= ps[1].X - ps[0].X;
                var h = ps[2].Y - ps[1].Y;
                return new Size(w/2, h/2);
            }
            set 
            {
                var ps = GetScenePos(false);
                var distanceX = (ps[1].X - ps[0].X) / 2;
                var distanceY = (ps[2].Y - ps[1].Y) / 2;
                // Every side moves out by the radius difference, so the outline takes the new
                // radii and the centre stays where it is.
                var moveDistanceX = value.Width - distanceX;
                var moveDistanceY = value.Height - distanceY;
                // Example: radii 50×30 set to 60×30 gives moveDistanceX=10, so left x goes 0→-10
                // and right x goes 100→110. The width becomes 120, and the centre x stays at 50.
                AddBorderPoint(new Point[] { new Point(ps[0].X - moveDistanceX, ps[0].Y - moveDistanceY), new Point(ps[1].X + moveDistanceX, ps[1].Y - moveDistanceY), new Point(ps[2].X + moveDistanceX, ps[2].Y + moveDistanceY), new Point(ps[3].X - moveDistanceX, ps[3].Y + moveDistanceY) }, false);
            }
        }
        #endregion
        /// <summary>
        /// Extra margin added above and below the text when sizing the ellipse. Half of it is the
        /// main text's top distance, and the full value offsets the stereotype icon from the top.
        /// GetShowSize needs it above about 1.5, or its square-root denominator stops being
        /// positive.
        /// </summary>
        private int m_toTop = 10;//上偏移量
        /// <summary>
        /// Band added under the main text when the link signal is shown. DrawLinkSignal subtracts
        /// it again to place the glyph inside that band.
        /// </summary>
        private int m_signalHeight = 20;
        /// <summary>
        /// Scene endpoints of the most recently drawn compartment split line. Each draw overwrites
        /// them, and WriteValueTo saves them once m_start is no longer empty.
        /// </summary>
        private Point m_start = ExtendClass.EmptyPoint;
        private Point m_end = ExtendClass.EmptyPoint;
        public override IElementEndPointPositionInfer EndPointPostionInfer
        {
            get
            {
                #region initial
           
                if (m_endPointPostionInfer == null) m_endPointPostionInfer = new CircleInfer(this);
                    #endregion
                return m_endPointPostionInfer;
            }
        }
        /// <summary>
        /// Turns on the glyph drawing and the extra text height. It is persisted under
        /// "existSignal".
        /// </summary>
        public bool ExistLinkSignal { get; set; } = false;
        #region 画图
        public override void DrawBorderFrameWhenIsDrag(DrawingContext context, IDiagram dgm, MovedElement mov, Point[] screenPs)
        {
            base.DrawBorderFrameWhenIsDrag(context, dgm, mov, screenPs);
        }

        public override void DrawBorderFrameWhenIsTrg(DrawingContext context, IDiagram dgm, Point[] screenPs)
        {
            base.DrawBorderFrameWhenIsTrg(context, dgm, screenPs);
         }
        protected override void DrawShape(DrawingContext context, IDiagram dgm, Point[] screenPs)
        {
            base.DrawShape(context, dgm, screenPs);
            // The glyph is only drawn when there are screen points, after the base drawing has
            // run.
            if (null == screenPs || 0 == screenPs.Length) return;
            if (ExistLinkSignal)
                DrawLinkSignal(context, dgm, screenPs);

        }
        protected override void FillShape(DrawingContext context, IDiagram dgm, Point[] screenPs)
        {
            // Only the fill is drawn here, with no pen. A null brush when filling is off makes
            // this draw nothing visible.
            var rect = GeoToolkit.GetRect(screenPs);
            IBrush brush = FillPattern.IsFill ? FillPattern.FillBrush : null;
            context.DrawEllipse(brush, null, rect);
        }
        protected override void DrawBorder(DrawingContext context, IDiagram dgm, Point[] screenPs)
        {
            var rect = GeoToolkit.GetRect(screenPs);
            IPen pen = BorderPattern.IsDraw ? BorderPattern.Pen : null;
            context.DrawEllipse(null, pen, rect);
        }
        /// <summary>
        /// 画连接信号
        /// </summary>
        /// <param name="context"></param>
        /// <param name="dgm"></param>
        /// <param name="screenPs"></param>
        private void DrawLinkSignal( DrawingContext context,IDiagram dgm, Point[] screenPs)
        {
            // The glyph is anchored to the text element, so nothing is drawn without one.
            if (null == TextMeta) return;
            Point[] tps= TextMeta.GetScenePos(false);
            var ps= GetScenePos(false);
            var size=GetMainPartOptimalSize();
            // x is the right side of the text element's top edge. y is the ellipse top plus the
            // main part's optimal height, minus the signal band, which places the glyph at the
            // start of that band.
            Point startPt = new Point(tps[1].X, ps[0].Y + size.Height-m_signalHeight);
            var offsetV=5;
            // The glyph is a 10-wide, 5-high bracket open at the bottom, with a vertical stroke
            // through its middle. Example: startPt (100,200) gives pt1 (100,215), pt2 (100,210),
            // pt3 (110,210), pt4 (110,215), pt5 (105,205) and pt6 (105,215).
            Point pt1 = new Point(startPt.X, startPt.Y+offsetV*3);
            Point pt2 = new Point(pt1.X, pt1.Y-offsetV);
            Point pt3 = new Point(pt2.X+offsetV*2, pt2.Y);
            Point pt4 = new Point(pt3.X, pt1.Y);
            Point pt5 = new Point(pt1.X+offsetV, pt2.Y-offsetV);
            Point pt6 = new Point(pt5.X, pt1.Y);
            // The points are built in scene coordinates and converted to diagram coordinates just
            // before drawing.
            context.DrawLines(Pens.Black, dgm.GetDiagramPtsByScenePts(new Point[] { pt1, pt2,pt3,pt4 }));
            context.DrawLine(Pens.Black, dgm.GetDiagramPtByScenePt(pt5), dgm.GetDiagramPtByScenePt(pt6));

        }
        /// <summary>
        /// 得到某种边界的中点
        /// </summary>
        /// <param name="borderNo"></param>
        /// <param name="distance"></param>
        /// <returns></returns>
        public override Point GetDistancePoint(int borderNo, double distance)
        {
            // The distance argument is ignored; the midpoint of the chosen side is always
            // returned. Example: with corners (0,0) and (100,60), border 1 gives (100,30), and an
            // unknown border number gives the centre (50,30).
            var ps = GetScenePos(false);
            var x1 = (ps[1].X + ps[0].X) / 2;
            var y1 = (ps[2].Y + ps[1].Y) / 2;
            switch (borderNo)
            {
                case 0://上边
                    return new Point(x1, ps[0].Y);
                case 2://下边
                    return new Point(x1, ps[2].Y);
                case 1:
                    return new Point(ps[1].X, y1);
                case 3:
                    return new Point(ps[0].X, y1);
                default:
                    return new Point(x1, y1);

            }
        }

        public override int GetPointDistance(int borderNo, Point point)
        {
            // The point argument is ignored; the result is half the chosen side's length, which is
            // the distance to the midpoint GetDistancePoint returns. Convert.ToInt32 rounds halves
            // to even, so a width of 101 gives 50.
            var ps = GetScenePos(false);
            switch (borderNo)
            {
                case 0://上边
                    return Convert.ToInt32((ps[1].X-ps[0].X) / 2);
                case 2://下边
                 
                    return Convert.ToInt32((ps[2].X - ps[3].X) / 2);
                    
     
                case 1:
                    
                    return Convert.ToInt32((ps[2].Y-ps[1].Y) / 2);
          
                case 3:
                    return Convert.ToInt32((ps[3].Y-ps[0].Y) / 2);
                   
                default:
                    return 0;

            }
        }
        protected override void DrawCompartmentSplitLine(DrawingContext graphics, Compartment category, double startHeight, Point[] ps)
        {
            // A horizontal line at startHeight spans the full bounding width and is then clipped
            // to the outline. The intersection call is given the ellipse's full width and height.
            Point p1 = new Point(ps[0].X, startHeight);
            var p2 = new Point(ps[1].X, startHeight);
            Point cP = new Point((ps[0].X + ps[1].X) / 2, (ps[1].Y + ps[2].Y) / 2);
            var ievs = GeoToolkit.IntersectEllipseLine(cP, ps[1].X - ps[0].X, ps[2].Y - ps[1].Y, p1, p2,false);
            // The line is drawn and remembered only when the diagram exists and exactly two
            // crossings were found.
            if (null != Diagram && null!=ievs && ievs.Count()==2)
            {

                var sp = ievs.ElementAt(0);
                var ep = ievs.ElementAt(1);
                var diaSp = Diagram.GetDiagramPtByScenePt(sp);
                var diaEp = Diagram.GetDiagramPtByScenePt(ep);
                graphics.DrawLine(BorderPattern.Pen, diaSp, diaEp);
                m_start = sp;
                m_end=ep;
            }
        }
        protected override void OnTextChanged(string oldText, string newText)
        {
            base.OnTextChanged(oldText, newText);
            // A longer text may need a bigger ellipse, so the size is rechecked.
            ModifyBorderPoint();
            
        }
        public override void OnStereotypeNameChanged(string[] oldNames, string[] newNames)
        {
            base.OnStereotypeNameChanged(oldNames, newNames);
            ModifyBorderPoint();
        }
        /// <summary>
        /// Only grows the shape. The right edge (ps[1], ps[2]) and the bottom edge (ps[2], ps[3])
        /// move out, while the top-left stays put. Example: width 80 with optimal width 120 moves
        /// ps[1].X to ps[0].X+120. The change goes through Diagram.UpdateBorderPoints rather than
        /// being written directly.
        /// </summary>
        private void ModifyBorderPoint()
        {
            if (AutoResize == false)
                return;
            //修改点
            Size optimalSize = GetOptimalSize();
            bool isModify = false;
            var ps = GetScenePos(false);
            if (0 == ps.Length) return;
            if ((ps[1].X - ps[0].X) < optimalSize.Width)
            {
                ps[1] = ps[1].WithX(ps[0].X + optimalSize.Width);//右边坐标
                ps[2] = ps[2].WithX(ps[1].X);//右边坐标
                isModify = true;
            }
            if ((ps[2].Y - ps[1].Y) < optimalSize.Height)
            {
                ps[2] = ps[2].WithY(ps[1].Y + optimalSize.Height);//下边坐标
                ps[3] = ps[3].WithY(ps[2].Y);//下边坐标
                isModify = true;
            }
            if (isModify)
            {
                Diagram.UpdateBorderPoints(this, ps);
            }
        }
        /// <summary>
        /// 得到控件显示的大小
        /// </summary>
        /// <returns></returns>
        private Size GetShowSize(Size optimalSize)
        {
            // Finds the smallest ellipse whose vertical semi-axis is half the text height plus
            // m_toTop, and which passes through the text box corner (a/2+1, b/2+1). It solves
            // x²/A²+y²/B²=1 for A. Example: 100×40 with m_toTop 10 gives B=30, corner (51,21),
            // A=sqrt(900·2601/459)≈71, so the size is 142×60.
            double a = optimalSize.Width;
            double b = optimalSize.Height;
            // Convert.ToInt32 rounds halves to even, so a height of 41 gives 20, and newB is 30.
            int newB = Convert.ToInt32(1.0 * b / 2) + m_toTop;
            var newA = a / 2 + 1;
            var newO = b / 2 + 1;
            var temp = newB * newB * newA * newA;
            if (temp < 0)
                temp = Int32.MaxValue;
            int newAA = Convert.ToInt32(Math.Sqrt(temp / (newB * newB - newO * newO)));
            m_b = newB;
            return new Size(newAA * 2, newB * 2);
        }
        protected override int GetMainTextToTopDis()
        {
            // With m_toTop at 10, the main text starts 5 units from the top.
            return m_toTop/2;
        }
        protected override int GetMainTextToLeftDis(int compartID)
        {
            // The same compartment type that GetOptimalSize treats as the structure compartment
            // starts at the left, like compartment 0.
            if (compartID == 0 || compartID == 262145)
                return 0;
            else
            {
                var width = Size.Width;//当前宽度
                var costSize = GetSureOptimalSize();
                // Other compartments are centred horizontally. Example: width 142 with an optimal
                // width of 100 gives 21.
                return Convert.ToInt32((width - costSize.Width)/2);
            }
        }
        /// <summary>
        /// 得到最优大小
        /// </summary>
        /// <param name="cwidth"></param>
        /// <returns></returns>
        public override Size GetOptimalSize(OptimalSizeType type = OptimalSizeType.None, double cwidth = 0)
        {
            var showSize = GetOptimalSizeWhenNoAttachShape(type);
            double attachHeight = 0;//关联元素高度
            // Attached BaseMetaClass elements shown in a visible structure compartment are kept
            // out of the ellipse fitting and stacked below it.
            var attachElements= GetAttachElement(false).Where(s=>s is BaseMetaClass).ToArray();
            if (attachElements.Length!=0)//使用结构
            {
                var compart=Compartments.FirstOrDefault(s=>s.TypeID== 262145);
                if (compart != null && compart.Visible)//使用结构分割符
                {
                    var rt = GetStructureRect();
                    // The height runs from the structure area's top to the bottom of the attached
                    // elements' bounds, plus 1.
                    attachHeight = attachElements.GetRectangle().Bottom - rt.Top+1;
                }
            }
            // Example: a 100×140 base size with attachHeight 100 fits 100×40 into 142×60, then
            // adds the height back to give 142×160.
            showSize=showSize.WithHeight( showSize.Height- attachHeight);//减去连接的元素大小
            var size=GetShowSize(showSize);
            size = size.WithHeight(size.Height + attachHeight);//加上连接元素的大小
            return size;
        }
        private List<Point> GetCrossPointEllipseLine(Point[] childPs)
        {
            List<Point> list = new List<Point>();
            var ps = GetScenePos(false);
            // Walks each edge of the child outline, so every child point starts one edge. The
            // final edge joins the last point and the first, given as first-to-last.
            for (int i = 0; i < childPs.Length; i++)
            {
                Point p1, p2;
                if (i == childPs.Length - 1)
                {
                    p1 = childPs[0];
                    p2 = childPs[i];
                }
                else
                {
                    p1 = childPs[i];
                    p2 = childPs[i + 1];
                }
                // The crossings are appended in edge order, so callers reading list[0] and list[1]
                // get those from the earliest edges.
                var crossPts = GetCrossPointEllipseLine(ps, p1, p2);
                if (crossPts.Length != 0)
                {
                    list.AddRange(crossPts);
                }
            }
            return list;
        }
        private Point[] GetCrossPointEllipseLine(Point[] ps, Point p1, Point p2)
        {
            // The centre and the full width and height come from this ellipse's current border
            // points. An empty array means the segment misses the outline.
            Point cP = new Point((ps[0].X + ps[1].X) / 2, (ps[1].Y + ps[2].Y) / 2);
            var ievs = GeoToolkit.IntersectEllipseLine(cP, ps[1].X - ps[0].X, ps[2].Y - ps[1].Y, p1, p2, true);
            if (ievs.Count() > 0)
            {
                return ievs.ToArray();
            }
            return Array.Empty< Point>();
        }
        /// <summary>
        /// 得到移动后的边界点
        /// </summary>
        /// <param name="movEle"></param>
        /// <param name="deltaPoint"></param>
        /// <returns></returns>
        private Point[] GetMovedBorderPoints(MovedElement movEle, Point deltaPoint)
        {
            // Shifts the moved element's original points by the delta without changing
            // OrignalPoints.
            List<Point> list = new List<Point>();
            foreach (var item in movEle.OrignalPoints)
            {
                list.Add(new Point(item.X + deltaPoint.X, item.Y + deltaPoint.Y));
            }
            return list.ToArray();
        }
        /// <summary>
        /// 得到与椭圆相交点的最大x坐标与椭圆中心点的差值
        /// </summary>
        /// <param name="dgm"></param>
        /// <param name="movEle"></param>
        /// <param name="deltaPoint"></param>
        /// <returns></returns>
        private Point GetDeltePointXByEillpsControl(IDiagram dgm, MovedElement movEle, Point deltaPoint)
        {
            // Places the child at its proposed position and intersects its outline with this
            // ellipse. The child's original centre x is passed so the X delta can be corrected.
            var ps = GetMovedBorderPoints(movEle, new Point(deltaPoint.X, deltaPoint.Y));
            var list = GetCrossPointEllipseLine(ps);
            var childOriCenterPtX = (movEle.OrignalPoints[0].X + movEle.OrignalPoints[1].X) / 2;
            var dPt = GetDeltePointXByEillpsControl(list, ps, childOriCenterPtX, deltaPoint);
            return dPt;
        }
        private Point GetDeltePointXByEillpsControl(List<Point> list, Point[] childPs, double childOriCenterPtX, Point deltaPt)
        {
            // Fewer than two crossings, or two at the same height within a tolerance of 1, leave
            // the delta unchanged.
            if (list.Count < 2) return deltaPt;
          
            if (GeoToolkit.ValueIsEqual(list[0].Y, list[1].Y, 1))//表示不跨越了椭圆
            {
                return deltaPt;
            }
            var minX = Math.Min(list[0].X, list[1].X);
            var maxX = Math.Max(list[0].X, list[1].X);
            var centerPt = GetCenterPoint();
            // A child originally centred on the ellipse whose crossings straddle the centre keeps
            // its horizontal position.
            if (centerPt.X==childOriCenterPtX&&minX<centerPt.X&&maxX>centerPt.X)
            {
                deltaPt=deltaPt.WithX(0);//不移动

            }
           if(deltaPt.X==0&&centerPt.X==childOriCenterPtX)//表示中心点已经在椭圆内，而且不需要移动
            {

            }
              
           else if (deltaPt.X > 0)
            {
                // For moves to the right, the delta is cut by how far the child extends past the
                // leftmost crossing when the ellipse centre is left of the child. Otherwise the
                // crossing span is added. Example: delta 10, childPs[1].X 90 and minX 80 give 0.
                if(centerPt.X<childOriCenterPtX)//原始中心点比子节点性中心点小，因此移动后
                deltaPt=deltaPt.WithX(deltaPt.X- (childPs[1].X - minX));
                else
                    deltaPt = deltaPt.WithX(deltaPt.X + maxX - minX);
            }
            else
            {
                // For moves to the left or zero moves not covered above, the gap from the child's
                // left edge to the rightmost crossing is added.
                deltaPt=deltaPt.WithX( deltaPt.X+maxX- childPs[0].X);
            }
            return deltaPt;
        }
        /// <summary>
        /// 得到与椭圆相交点的最大y坐标与椭圆中心点的差值
        /// </summary>
        /// <param name="dgm"></param>
        /// <param name="movEle"></param>
        /// <param name="deltaPoint"></param>
        /// <returns></returns>
        private Point GetDeltePointYByEillpsControl(IDiagram dgm, MovedElement movEle, Point deltaPoint)
        {
            var ps = GetMovedBorderPoints(movEle, deltaPoint);
            var list = GetCrossPointEllipseLine(ps);
            // Holds the child's original vertical centre, taken from its right side's top and
            // bottom.
            var childOriCenterPtX = (movEle.OrignalPoints[1].Y + movEle.OrignalPoints[2].Y) / 2;
            var dPt = GetDeltePtYByEillpsControl(list, ps, childOriCenterPtX, deltaPoint);
            
            return dPt;
        }
        private Point GetDeltePtYByEillpsControl(List<Point> list, Point[] childPs, double childOriCenterPtX, Point deltaPt)
        {
              if (list.Count < 2) return deltaPt;

            
            var minY = Math.Min(list[0].Y, list[1].Y);
            // Only downward moves are corrected. The delta is reduced by how far the child's
            // bottom lies below the topmost crossing. Example: delta 20, bottom 150 and minY 130
            // give 0.
            if (deltaPt.Y > 0)
            {
                deltaPt = deltaPt.WithY(deltaPt.Y - (childPs[2].Y - minY));
            }
            return deltaPt;
        }
        protected override Rect GetStereotypeIconRectangle(Point[] scenePs)
        {
            if (ExistIcon())
            {
                string iconString = null;
                // The icon label is the text in Icon style. In IconAndText style it is the
                // stereotype's friendly name, falling back to the text when there are no names.
                if (Stereotype.VisibleStyle == StereotypeVisibleStyle.Icon)
                {
                    iconString = Text;
                }
                else if (Stereotype.VisibleStyle == StereotypeVisibleStyle.IconAndText)
                {
                    if (!Stereotype.Names.IsEmpty())
                        iconString = Stereotype.FriendName;
                    else
                        iconString = Text;
                }
                iconString = string.IsNullOrEmpty(iconString) ? "" : iconString;
                var iconSize = Diagram.MeasureString(iconString, Stereotype.FontPattern);
                // The label width plus a 2-unit gap and a 16-unit icon is centred on the ellipse,
                // and the icon takes the right end. Example: x 0..200 with a label width of 50
                // gives w=68, centreX=134, and an icon spanning 117..133.
                var w = iconSize.Width + 2 + 16;
                var centerX = (scenePs[0].X+scenePs[1].X) / 2 + w / 2;
                // The icon sits m_toTop below the top edge.
                return new Rect(centerX- 16-1, scenePs[1].Y + m_toTop, 16, 16);

            }
            return ExtendClass.EmptyRect;
        }
        protected override void UpdatePropertyValueEnd(IDiagram dgm, BusinessUpdateContent content)
        {
            base.UpdatePropertyValueEnd(dgm, content);
            // Property edits can change the optimal size, so the shape may grow afterwards.
            ModifyBorderPoint();
        }
        protected override void UpdatePropertyValue(IDiagram dgm, ITextMeta[] textMetas, BusinessUpdateContent content)
        {
            if (content.UpdateType == BusinessUpdateType.EllipseExistSign)
            {
                // The signal is on only when exactly one item is given and its text is "1".
                var isExist = content.Items.Count == 1 ? content.Items[0].Text == "1" : false;
                // The property is set by its string name through the diagram, so the string must
                // stay in step with ExistLinkSignal.
                dgm.UpdateValue(this, "ExistLinkSignal", isExist, false);
            }
            else
            {
                base.UpdatePropertyValue(dgm, textMetas, content);
            }
        }
        //获取主文本的最优大小
        protected override Size GetOptimalMainTextSize(OptimalSizeType type, double cWidth = 0)
        {
            var optimalSize = base.GetOptimalMainTextSize(type);
            if (ExistLinkSignal)
            {
                // Reserves the band below the main text that DrawLinkSignal draws into.
                optimalSize=optimalSize.WithHeight(optimalSize.Height + this.m_signalHeight);
            }
            return optimalSize;
        }
        public override void WriteValueTo(EntityDefinition.Collection entities, bool isTemplate = false)
        {
            #region initial
          
            base.WriteValueTo(entities, isTemplate);
            if (ExistLinkSignal)
            {
                // The flag is written only when set, so a missing key reads back as off.
                entities.Add(new EntityDefinition("existSignal", ExistLinkSignal.ToString()));
            }
            if (m_start != ExtendClass.EmptyPoint)
            {
                // Written as "x,y" using the default double formatting.
                entities.Add(new EntityDefinition("start", m_start.X.ToString() + "," + m_start.Y.ToString()));
                entities.Add(new EntityDefinition("end", m_end.X.ToString() + "," + m_end.Y.ToString()));
            }
            #endregion
        }
        public override void ReadValueFrom(EntityDefinition.Collection entities, bool isTemplate = false)
        {
            base.ReadValueFrom(entities, isTemplate);
           CommonFun. ReadValueFrom(entities, "existSignal", (ed) =>
            {
               
                // Unparsable text leaves res false, which turns the signal off.
                bool.TryParse(ed.Value, out var res);
                ExistLinkSignal = res;

            },!isTemplate);
           
        }
        #endregion
        public override void NotifyConnEndPointLineCreatedCompleted(ILine line)
        {
            // Non-rectangular line ends attached here are cleared to EmptyPoint. When this ellipse
            // is not the start, the end is assumed to be attached.
            if (line.LineType != LineType.Rectangular)
            {
                if (line.Start.AttachElem == this)
                    line.Start.SetPoint(ExtendClass.EmptyPoint, false);
                else
                    line.End.SetPoint(ExtendClass.EmptyPoint, false);
            }
        }
        public override Point GetPointCorrection(ILine line, IEndPoint ep, Point crossPt)
        {
            if (line.LineType != LineType.Rectangular)
            {
                var cP = GetCenterPoint();
                var ps = GetScenePos(false);
                // Intersects the segment from the centre to the proposed point with the outline,
                // so the line end lands on the ellipse. When there is no crossing, the proposed
                // point is kept.
                var ievs = GeoToolkit.IntersectEllipseLine(GetCenterPoint(), ps[1].X - ps[0].X, ps[2].Y - ps[1].Y, cP, crossPt, true);
                if (ievs.Count() > 0)
                    return ievs.ElementAt(0);
                return crossPt;

            }
            else
                return base.GetPointCorrection(line, ep, crossPt);
        }
        public override Rect GetTextMetaRectangle(IDiagram dgm, ITextMeta txtElem)
        {
            var rect= base.GetTextMetaRectangle(dgm, txtElem);
            // Secondary text keeps the base position but is resized to its measured size plus 2 in
            // each direction.
            if (txtElem != null && !txtElem.IsMainText)
            {
                var size = txtElem.GetTextMetaSize(true);
                rect = new Rect(rect.X, rect.Y, size.Width + 2, size.Height + 2);
            }
            return rect;
        }
    }
}
