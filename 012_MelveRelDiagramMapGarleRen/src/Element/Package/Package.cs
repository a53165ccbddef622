/*
 * Draws a package as a six-point outline: a tab at the upper left joined to a larger body, with a
 * separator line under the tab. GetPoints derives the outline from the shape's rectangle. When
 * ShowCaptionInTab is set, the tab is sized to fit the main text; otherwise it takes a fixed
 * fraction of the width and a fixed height. Main, stereotype and icon rectangles are placed inside
 * the tab, with constraint and tagged-value texts stacked below the main text. Line endpoints
 * falling in the strip beside the tab are moved onto the body's edge. The caption mode is saved as
 * "captionInTab" and can also change through a business update.
 */
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Shape;
using MelveRel.DiagramMap.Core;
using Avalonia;
using Avalonia.Media;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Collections.ObjectModel;

namespace MelveRel.DiagramMap.GarleRen.Element.Package
{
    /// <summary>
    /// 包图形类
    /// 包图形可以包含其他图形，在包图形内部绘制其他图形（包括包图形）
    /// 当包图形被选中后，可以整体拖动其内部包含的图形
    /// </summary>
    public class Package : BaseMetaClass
    {
        public bool ShowCaptionInTab//是否将标题显示在TAB上
        {
            get { return m_showCaptionInTab; }
            set {
                if (m_showCaptionInTab != value)
                {
                    m_showCaptionInTab = value;
                    // Changing the caption mode changes the tab size, so the texts are re-laid out
                    // and the main text is re-formatted, centered, to the width and height of its
                    // own scene box.
                    ResetAllTextMetasBorderPoints(Diagram, true);
                    Point[] points = TextMeta.GetScenePos();
                    TextMeta.SetFormattedText(points[1].X - points[0].X, points[2].Y - points[1].Y, TextAlignment.Center);
                }
            }
        }

        private const int ShowCaptionInTabUpdateType = 196629;

        private bool m_showCaptionInTab = true;
        private int m_captionHeight = 15;//当标题显示在外面时，高度
        private int m_captionMinWidth = 50;//标题显示发外面时，标题最小宽度
        private float m_tabWidthScale = 0.4f;//TAB的宽度缩放因子

        public Package()
        {
            VisibleLeftMainMark = false;
            VisibleRightMainMark = false;
            AllowDagOutFromStruct = true;//是否允许文本移出
        }

        protected override void DrawBorder(DrawingContext context, IDiagram dgm, Point[] screenPs)
        {
            // screenPs are diagram points; GetPoints converts them to scene points to build the
            // outline, and the result is converted back before drawing.
            Point[] maps = dgm.GetDiagramPtsByScenePts(GetPoints(screenPs));

            IPen borderPen = BorderPattern.Pen;
            context.DrawPolygon(null, borderPen, maps);

            // Separator under the tab, from the left edge at the tab-bottom height to the tab's
            // lower right corner.
            Point pt1 = new Point(maps[0].X, maps[2].Y);
            Point pt2 = maps[2];
            context.DrawLine(borderPen, pt1, pt2);
        }

        protected override void FillShape(DrawingContext context, IDiagram dgm, Point[] screenPs)
        {
            Point[] maps = dgm.GetDiagramPtsByScenePts(GetPoints(screenPs));

            IBrush fill = this.FillPattern.FillBrush;
            context.DrawPolygon(fill, null, maps);
        }

        //根据鼠标按下的点信息，获取图形包围点集合；tab最左侧 tab→ structure左侧→ structure右侧
        private Point[] GetPoints(Point[] screenPs)
        {
            // Six input points are taken as an already built outline and only converted; any other
            // count is read as a rectangle whose first four points are its corners, and the tab is
            // inserted after the first. E.g. out of caption mode with corners at X 0 and 200, the
            // tab is Convert.ToInt32(0.4 * 200) = 80 wide and 15 high, giving
            // (0,0),(80,0),(80,15),(200,15), then the last two corners.
            if (screenPs.Length == 0) return System.Array.Empty<Point>();
            Point[] rots = Diagram.GetScenePtsByDiagramPts(screenPs);
            if (screenPs.Length == 6)
            {
                //表明鼠标已经松开，这时根据鼠标松开后最终的位置，来计算图形的位置
                return rots;
            }
            else
            {
                List<Point> posLst = new(6) { rots[0] };
                double tabW = 0, tabH = 0;
                if (this.m_showCaptionInTab)
                {
                    // In caption mode the tab takes the optimal caption size, which is at least 50
                    // by 15.
                    Size size = GetPkgMainPartOptimalRectangle();
                    tabW = size.Width;
                    tabH = size.Height;
                }
                else
                {
                    tabW = Convert.ToInt32(m_tabWidthScale * (rots[1].X - rots[0].X));//tab的宽度
                    tabH = m_captionHeight;//tab的高度
                }

                Point p1 = new(rots[0].X + tabW, rots[0].Y);
                Point p2 = new(p1.X, p1.Y + tabH);
                Point p3 = new(rots[1].X, p2.Y);

                posLst.Add(p1);
                posLst.Add(p2);
                posLst.Add(p3);

                posLst.Add(rots[2]);
                posLst.Add(rots[3]);

                return posLst.ToArray();
            }
        }

        // 计算出包图形显示在标题部分时的最优宽度和高度
        private Size GetPkgMainPartOptimalRectangle()
        {
            // Grows the main text's optimal size to at least 50 wide and 15 high, and adds 17 for
            // an icon when the caption is in the tab and the stereotype shows an icon; e.g. text
            // 30x12 with an icon gives 67x15.
            Size size = GetMainPartOptimalSize();
            double w = size.Width, h = size.Height;
            if (w < m_captionMinWidth) w = m_captionMinWidth;
            if (h < m_captionHeight) h = m_captionHeight;

            if (this.ShowCaptionInTab && (this.Stereotype.VisibleStyle == StereotypeVisibleStyle.Icon || this.Stereotype.VisibleStyle == StereotypeVisibleStyle.IconAndTexts))
                w += 17;

            return new Size(w, h);
        }

        /// <summary>
        /// 获取主要部分到上边的距离
        /// </summary>
        /// <returns></returns>
        protected override int GetMainTextToTopDis()
        {
            // In caption mode the main text starts at the top edge, inside the tab; otherwise it
            // starts 15 lower, below the tab.
            if (this.m_showCaptionInTab)
                return 0;
            else
                return m_captionHeight;
        }

        /// <summary>
        /// 获取文本元素的矩形区域
        /// </summary>
        /// <param name="dgm"></param>
        /// <param name="txtElem"></param>
        /// <returns></returns>
        public override Rect GetTextMetaRectangle(IDiagram dgm, ITextMeta txtElem)
        {
            // Only the main text in caption mode is moved: it keeps the base Y but is centered
            // across the tab width minus the icon allowance; e.g. a tab 80 wide, icon 17 and text
            // 40 give x = left + 11.5.
            Rect rect = base.GetTextMetaRectangle(dgm, txtElem);

            if (txtElem.IsMainText)
            {
                if (ShowCaptionInTab)
                {
                    int numImg = 0;
                    Size size = GetPkgMainPartOptimalRectangle();
                    if (Icon != null && (this.Stereotype.VisibleStyle == StereotypeVisibleStyle.Icon || this.Stereotype.VisibleStyle == StereotypeVisibleStyle.IconAndTexts))
                    {
                        numImg = 17;
                    }
                    Point[] points = GetScenePos();
                    Size psize = txtElem.GetTextMetaSize(dgm, double.PositiveInfinity, true);
                    rect = new Rect(points[0].X + (size.Width - numImg - psize.Width) / 2, rect.Y, psize.Width, psize.Height);
                }
            }

            return rect;
        }

        protected override Rect GetStereotypeTextRectangle(IDiagram dgm, Point[] scenePs)
        {
            Rect rt = base.GetStereotypeTextRectangle(dgm, scenePs);
            // In caption mode, stereotype text is centered on the tab's width; otherwise it stays
            // where the base placed it.
            return GetTextVisibleRange(rt);
        }

        private Rect GetTextVisibleRange(Rect rc)
        {
            Size size = GetPkgMainPartOptimalRectangle();
            if (ShowCaptionInTab)
            {
                rc = rc.WithX(this.GetScenePos()[0].X + (size.Width - rc.Width) / 2);
            }
            return rc;
        }

        protected override Rect GetStereotypeIconRectangle(Point[] scenePs)
        {
            Rect rt = base.GetStereotypeIconRectangle(scenePs);
            if (ShowCaptionInTab)
            {
                Size size = GetPkgMainPartOptimalRectangle();
                Point[] pts = this.GetScenePos();
                // In caption mode the icon is right-aligned 1 inside the tab's right edge;
                // otherwise it is pushed down by the top distance so it clears the tab.
                rt = rt.WithX(pts[0].X + size.Width - rt.Width - 1);
            }
            else
            {
                rt = rt.WithY(rt.Y + this.GetMainTextToTopDis());
            }

            return rt;
        }

        protected override Rect GetConstraintTextMetaRectangle(IDiagram dgm, ITextMeta? txtElem, Rect r)
        {
            if (string.IsNullOrEmpty(txtElem.FullText))
            {
                return ExtendClass.EmptyRect;
            }

            Rect rect = TextMeta.GetSceneRectangle();
            // In caption mode the constraint text is stacked directly under the main text's scene
            // rectangle.
            double y = rect.Bottom;
            if (ShowCaptionInTab)
            {
                return GetTextMetaRectangleWhenInTab(txtElem, y);
            }
            else
                return base.GetConstraintTextMetaRectangle(dgm, txtElem, r);
        }

        /// <summary>
        /// 当显示在包的Tab上时，获取文本区域
        /// </summary>
        /// <param name="txtElem"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        private Rect GetTextMetaRectangleWhenInTab(ITextMeta txtElem, double y)
        {
            // Right-aligns the text to the tab's right edge, less the right margin, with its top
            // at y. If it would run past the third scene point's Y, it is clipped to the remaining
            // height when wrapping is allowed and hidden otherwise. Main and custom texts keep
            // their own width, capped at the span of the first two points minus 2; other texts
            // take that full span.
            Size size = GetTextMetaOptimalSize(txtElem);
            Point[] points = this.GetScenePos();
            double x = points[0].X + GetPkgMainPartOptimalRectangle().Width - size.Width - this.GetMainTextToRightDis(txtElem.UpdateTypeID);

            if (y + size.Height > points[2].Y)//当位置超出包显示位置时
            {
                return AllowWrap ? new Rect(x, y, size.Width, points[2].Y - y) : ExtendClass.EmptyRect;
            }
            else
            {
                //标题需要双行居中显示
                double w = 0d;
                if (txtElem.TextType == TextMetaType.Main || txtElem.TextType == TextMetaType.Custom)
                {
                    w = size.Width;
                    if ((points[1].X - points[0].X - 2) < size.Width)
                    {
                        w = (points[1].X - points[0].X - 2);
                    }
                }
                else
                {
                    w = (points[1].X - points[0].X - 2);
                }
                return new Rect(x, y, w, size.Height);
            }
        }

        /// <summary>
        /// 获取文本最优显示尺寸
        /// </summary>
        /// <param name="meta"></param>
        /// <returns></returns>
        private Size GetTextMetaOptimalSize(ITextMeta? meta)
        {
            if (meta != null && !string.IsNullOrEmpty(meta.FullText))
            {
                Point[] pts = GetScenePos();
                // With wrapping, the text is measured against the width between the first two
                // scene points, otherwise on one unbounded line; 2 is added to the width as a
                // margin.
                Size size = this.AllowWrap ? meta.GetTextMetaSize(this.Diagram, pts[1].X - pts[0].X, true) : meta.GetTextMetaSize(this.Diagram, double.PositiveInfinity, true);

                return new Size(size.Width + 2, size.Height);
            }
            return ExtendClass.EmptySize;
        }

        protected override Rect GetTagValueTextMetaRectangle(IDiagram dgm, ITextMeta txtElem, Rect r)
        {
            if (ShowCaptionInTab)
            {
                if (string.IsNullOrEmpty(txtElem.FullText))
                {
                    return ExtendClass.EmptyRect;
                }

                // Tagged values are stacked under the first visible, non-empty main text; without
                // one, they are placed like a constraint text of their own.
                ITextMeta? mainTextElem = GetAllTextMeta().FirstOrDefault(s => s.TextType == TextMetaType.Main
                                && s.Visible && !string.IsNullOrEmpty(s.Text));
                if (mainTextElem == null)
                {
                    return GetConstraintTextMetaRectangle(dgm, txtElem, r);
                }

                Rect finalRt = GetConstraintTextMetaRectangle(dgm, mainTextElem, r);
                double y = finalRt.Bottom;

                return GetTextMetaRectangleWhenInTab(txtElem, y);
            }
            else
                return base.GetTagValueTextMetaRectangle(dgm, txtElem, r);
        }

        protected override void OnAttachedBy(IShape? shape)
        {
            base.OnAttachedBy(shape);

            // A meta-class shape attached to the package is marked as not added to a parent
            // structure and as allowed to be dragged out.
            if (shape is BaseMetaClass b)
            {
                Diagram.UpdateValue(b, new string[] { "AllowAddedToParentStruct", "AllowDagOutFromStruct" },
                    new object[] { false, true }, false);
            }
        }

        public override void AddCompartment(Compartment? part)
        {
            // The base method is not called here; the only effect is hiding the compartment's
            // name.
            part.VisibleName = false;
        }

        public override Point GetPointCorrection(ILine? line, IEndPoint? ep, Point crsPt)
        {
            Point[] scenePs = GetScenePos();
            Point[] ps = GetPoints(Diagram.GetDiagramPtsByScenePts(scenePs));
            if (ps.Length == 0) return ExtendClass.EmptyPoint;

            // The strip to the right of the tab runs from the tab's top right corner across to the
            // body's right edge, one tab high, widened by 1 so edge points count. E.g. tab corner
            // (80,0), tab bottom (80,15) and body corner (200,15) give a rectangle at (80,-1), 121
            // wide and 16 high.
            Rect rc = new Rect(ps[1].X, ps[1].Y - 1, //TAB左上角坐标
                               ps[3].X - ps[2].X + 1, //中间部分的宽度
                               ps[2].Y - ps[1].Y + 1); //TAB高度

            if (rc.Contains(crsPt))
            {
                // Connections are snapped out of the strip. A virtual endpoint right of the tab
                // drops onto the body's top edge, one on border 0 moves to the tab-bottom height,
                // and one on border 1 within the tab's height moves onto the tab's right edge.
                if (line.LineType == LineType.Connection)
                {
                    // 边框点为虚拟点
                    if (ep.BorderNo == -1)
                    {
                        // 不可停靠在其中的TAB
                        if (crsPt.Y <= ps[2].Y && crsPt.X > ps[2].X)
                            return new Point(crsPt.X, ps[2].Y);
                        return crsPt;
                    }

                    // 停靠在TAB下边线
                    if (ep.BorderNo == 0)
                    {
                        return new Point(crsPt.X, ps[2].Y);
                    }
                    // 停靠在TAB右侧边线
                    if (ep.BorderNo == 1 && crsPt.Y >= ps[0].Y && crsPt.Y <= ps[2].Y)
                    {
                        return new Point(ps[1].X, crsPt.Y);
                    }
                }
                else if (line.LineType == LineType.Line || line.LineType == LineType.Link)
                {
                    // For plain lines and links touching the outer top edge beside the tab, or the
                    // right edge within the tab's height, the point becomes where the segment from
                    // the shape's center crosses the body's top edge, else the tab's right edge;
                    // if neither crosses, the point is kept.
                    Point centerPt = GetCenterPoint();
                    // 水平方向，将终点投影到TAB下边线或右边线
                    if ((crsPt.Y == ps[0].Y && crsPt.X >= ps[1].X && crsPt.X <= ps[3].X) ||
                        (crsPt.X == ps[3].X && crsPt.Y >= ps[1].Y && crsPt.Y <= ps[2].Y))
                    {
                        Point newPt = GeoToolkit.LineSegmentIntersectsWithLineSegment(centerPt, crsPt, ps[2], ps[3]);
                        if (!ExtendClass.IsEmpty(newPt)) return newPt;
                        newPt = GeoToolkit.LineSegmentIntersectsWithLineSegment(centerPt, crsPt, ps[1], ps[2]);
                        if (!ExtendClass.IsEmpty(newPt)) return newPt;
                    }
                }
            }
            return crsPt;
        }

        public override void WriteValueTo(EntityDefinition.Collection entities, bool isTemplate = false)
        {
            base.WriteValueTo(entities, isTemplate);
            entities.Add(new EntityDefinition("captionInTab", ShowCaptionInTab.ToString()));

            //未重置大小时，保存属性取旧值
            if (Diagram != null)
            {
                Point[] pts = Diagram.GetDiagramPtsByScenePts(GetScenePos());
                if (pts.Length != 0) //创建没有完成时，为0
                {
                    Point[] points = GetPoints(pts);
                    // The tab width and height are saved as "hw" and "hh" from the rebuilt
                    // outline: width between its first two points, height between its second and
                    // third.
                    if (points.Length == 6)
                    {
                        double w = points[1].X - points[0].X;
                        double h = points[2].Y - points[1].Y;
                        entities.Add(new EntityDefinition("hw", w.ToString()));
                        entities.Add(new EntityDefinition("hh", h.ToString()));

                    }
                }
            }
        }

        public override void ReadValueFrom(EntityDefinition.Collection entities, bool isTemplate = false)
        {
            base.ReadValueFrom(entities, isTemplate);

            CommonFun.ReadValueFrom(entities, "captionInTab",
                              (EntityDefinition ed) =>
                              {
                                  // An unparseable value leaves the current mode. The field is set
                                  // directly, so unlike the property setter, no text re-layout
                                  // happens.
                                  if (bool.TryParse(ed.Value, out bool v))
                                      m_showCaptionInTab = v;
                              }, isTemplate == false);
        }

        protected override void UpdatePropertyValue(IDiagram? dgm, ITextMeta?[]? textMetas, BusinessUpdateContent content)
        {
            if (content.UpdateType == ShowCaptionInTabUpdateType)
            {
                // The value is true only for exactly one item whose text is "1"; e.g. ["1"] gives
                // true, while ["0"], ["1","1"] or no items give false.
                bool v = content.Items.Count == 1 && content.Items[0].Text == "1";
                // With no diagram, the field is written directly from the update content.
                if(dgm == null)
                    m_showCaptionInTab = v;
                else
                    dgm.UpdateValue(this, "ShowCaptionInTab", v, false);
            }
            else
                base.UpdatePropertyValue(dgm, textMetas, content);
        }

        public override Size GetOptimalSize(OptimalSizeType type = OptimalSizeType.Normal, double cwidth = 0)
        {
            Size size = base.GetOptimalSize(type, cwidth);
            Size mainSize = GetPkgMainPartOptimalRectangle();
            double w = size.Width, h = size.Height;
            // Keeps the package at least 40 larger than the tab in each direction; e.g. base
            // 100x50 with an 80x15 tab gives 120x55.
            if (size.Width - mainSize.Width < 40) w = mainSize.Width + 40;
            if (size.Height - mainSize.Height < 40) h = mainSize.Height + 40;
            return new Size(w, h);
        }
    }
}
