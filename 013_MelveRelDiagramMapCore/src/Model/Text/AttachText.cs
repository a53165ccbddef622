/*
 * Text that belongs to another element, its Parent, drawn with a dashed focus box in design mode.
 * AttachText keeps X and Y offsets that are written to and read from entity collections only when
 * non-zero, and creates the grey dashed pen on first use. ShapeAttachText cannot be moved by
 * default. It draws the focus box according to whether it or its parent is selected, and while
 * dragging it draws a guide line toward the parent shape's centre. Hit tests ignore main text
 * until the parent is selected. It reports border 3 or 1 by the nearer top corner and rebuilds its
 * formatted text after a Points property command is undone or redone.
 */
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Core;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Interface.EndPointPositionInfer;
using MelveRel.DiagramMap.Core.Model.Line.Infer.Creating.Implement;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

namespace MelveRel.DiagramMap.Core.Model.Text
{
    /// <summary>
    /// 与节点关联的文本域
    /// </summary>
    public class AttachText : TextMeta
    {
        /// <summary>
        /// x方向偏移
        /// </summary>
        public double LenX { get { return m_lenX; } set { if (m_lenX != value) { m_lenX = value; } } }
        /// <summary>
        /// y方向偏移 
        /// </summary>
        public double LenY { get { return m_lenY; } set { if (m_lenY != value) { m_lenY = value; } } }
        protected double m_lenX = 0;
        protected double m_lenY = 0;

        /// <summary>
        /// 焦点框画笔
        /// </summary>
        protected Avalonia.Media.Pen FocusPen
        {
            get
            {
                if (m_pen == null)
                {
                    // Built once on first access and reused, as a dashed pen in the grey set in
                    // m_penColor.
                    m_pen = new Pen(m_penColor.ToUInt32());
                    m_pen.DashStyle = DashStyle.Dash;
                }
                return m_pen;
            }
        }
        private Pen m_pen = null;
        private Color m_penColor = Color.FromRgb(100, 100, 100);

        public override void Draw(DrawingContext context, IDiagram dgm)
        {
            if (Visible)
            {
                base.Draw(context, dgm);
                // Focus boxes are drawn only in design mode, after converting the scene rectangle
                // to diagram coordinates.
                if (dgm.DesignMode)
                {
                    Rect coordRc = dgm.GetDiagramRectangle(GetSceneRectangle());
                    DrawFocus(context, coordRc);
                }
            }
        }

        /// <summary>
        /// 绘制焦点
        /// </summary>
        protected virtual void DrawFocus(DrawingContext context, Rect coordRc)
        {
        }
        protected override void BorderPointChanged(Point[] oldPs, Point[] newPs)
        {
            base.BorderPointChanged(oldPs, newPs);
        }
        
        #region 序列化

        /// <summary>
        /// 写入偏移量
        /// </summary>
        /// <param name="entities"></param>
        /// <param name="isTemplate"></param>
        public override void WriteValueTo(EntityDefinition.Collection entities, bool isTemplate = false)
        {
            base.WriteValueTo(entities, isTemplate);
            // Zero offsets are not written; the keys differ in case ("lenX", "LenY"), and
            // ReadValueFrom must use the same spelling.
            if (m_lenX != 0) entities.Add(new EntityDefinition("lenX", m_lenX.ToString()));
            if (m_lenY != 0) entities.Add(new EntityDefinition("LenY", m_lenY.ToString()));
        }
        public override void ReadValueFrom(EntityDefinition.Collection entities, bool isTemplate = false)
        {
            base.ReadValueFrom(entities, isTemplate);
            entities.ReadValueFrom("lenX", (ed) =>
            {
                double val = 0;
                // If the text does not parse, TryParse leaves val at 0, so the offset becomes 0.
                double.TryParse(ed.Value, out val);
                m_lenX = val;
            }, !isTemplate);
            entities.ReadValueFrom("LenY", (ed) =>
            {
                double val = 0;
                double.TryParse(ed.Value, out val);
                m_lenY = val;
            }, !isTemplate);
        }

        #endregion
    }


    /// <summary>
    /// 形状文本
    /// </summary>
    public class ShapeAttachText : AttachText 
    {
        public override IElementEndPointPositionInfer EndPointPostionInfer//在拖拽添加的时候 结合终点
        {
            get { if (m_endPointPostionInfer == null) m_endPointPostionInfer = new TextInfer(this); return m_endPointPostionInfer; }
            set { m_endPointPostionInfer = value; }
        }
        private IElementEndPointPositionInfer m_endPointPostionInfer = null;
        public override MapType MapType
        {
            get { return MapType.ShapeText; }

        }
        public ShapeAttachText()
        {
            EditAlign = Avalonia.Layout.HorizontalAlignment.Left;
            AllowMove = false;
        }
        protected override void DrawFocus(DrawingContext context, Rect coordRc)
        {
            if (AllowDrawFocusBorder && FocusPen != null)
            {
                // The box is first narrowed by 3 so it covers less of the right edge; only the
                // main-text branch restores the full width.
                coordRc = (new Avalonia.Rect(coordRc.X, coordRc.Y, coordRc.Width - 3, coordRc.Height));//-3为了隐藏坐标
                if (TextType == TextMetaType.Main)
                {
                    // Main text shows its box when it or its parent is selected, or when the
                    // parent is a selected port.
                    if ((Parent != null && (Selected || Parent.Selected)) || (Parent is IPort && ((IPort)Parent).Selected))
                    {
                        coordRc = coordRc.WithWidth(coordRc.Width + 3);
                        context.DrawRectangle(FocusPen, coordRc);
                    }
                }
                else
                {
                    if (Selected)
                    {
                        context.DrawRectangle(FocusPen, coordRc);
                    }
                }
            }
        }
        public override void DrawBorderFrameWhenIsDrag(DrawingContext graphics, IDiagram dgm, MovedElement mov, Point[] screenPs)
        {
            base.DrawBorderFrameWhenIsDrag(graphics, dgm, mov, screenPs);
            // The guide line is drawn only while the mouse is still down and the text may move.
            if (!MouseUpState && AllowMove)
            {
                IShape shape = Parent as IShape;
                if (shape != null)
                {
                    Point focusScreenPt = dgm.GetDiagramPtByScenePt(shape.GetCenterPoint());
                    Point[] focusBorderPs = screenPs;
                    // Centre of the dragged frame on screen.
                    double xpos = (focusBorderPs[0].X + focusBorderPs[1].X) / 2;
                    double ypos = (focusBorderPs[1].Y + focusBorderPs[2].Y) / 2;
                    // Where the line from the frame centre to the parent shape's centre leaves the
                    // frame; EmptyPoint means no crossing, and then nothing is drawn.
                    Point myCrossPoint = GeoToolkit.GetCrossPoint(focusBorderPs, new Point(xpos, ypos), focusScreenPt);
                    if (myCrossPoint != ExtendClass.EmptyPoint)
                    {
                        graphics.DrawLine(FocusPen, myCrossPoint, focusScreenPt);
                    }
                }
            }
        }
        public override HitTest OnHitTest(IDiagram dgm, Point scenePt, MouseState state)
        {
            Point[] pts = GetScenePos(false);
            //主文本描述 并且不允许移动 父类未选中时不响应点击
            if (IsMainText && !AllowMove)
            {  //父类未选中 不响应
                // Main text that cannot move returns no hit while its parent is unselected, so the
                // click falls through to other elements.
                if (Parent != null && !Parent.Selected) return null;
            }
            if (GeoToolkit.PtInPolygon(pts, scenePt))//在三者关联在一起的情况起作用
            {
                // Secondary text with SecOneClickSelected selects itself at once when the parent
                // is not selected.
                if (!IsMainText && SecOneClickSelected && Parent != null && !Parent.Selected)
                {  //父类未选中 直接选中自己
                    return new HitTest(scenePt, this, HitTestCode.Element, this, Cursors.Hand, Cursors.Hand);
                }
                else
                {
                    if (string.IsNullOrEmpty(FormatDescribe))
                    {
                        return new HitTest(scenePt, this, HitTestCode.Element, this, Cursors.Hand, Cursors.Hand);
                    }
                    else//可格式化
                    {
                        // Parsed regions are tested only on mouse move; each region spans the full
                        // element height from its ToLeft offset, and a hit returns the region
                        // rather than the element.
                        if (state == MouseState.MouseMove && TextParser != null)
                        {
                            Rect rc = GetSceneRectangle();
                            foreach (TextArea tr in TextParser.Areas)//区域检测魔法类
                            {
                                Rect area = new Rect(tr.ToLeft, rc.Y, tr.Width, rc.Height);//文本的具体矩形范围按照ToLeft和width计算
                                if (area.Contains(scenePt))
                                {
                                    return new HitTest(scenePt, this, HitTestCode.Element, tr, Cursors.Hand, Cursors.Hand);
                                }
                            }
                        }
                        return new HitTest(scenePt, this, HitTestCode.Element, this, Cursors.Hand, Cursors.Hand);
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// 3或1
        /// </summary>
        /// <param name="otherShape"></param>
        /// <param name="point"></param>
        /// <returns></returns>
        public override int GetBorderNo(IElement otherShape, Point point)
        {
            return GetBorderNo(point);
        }
        public override int GetBorderNo(Point point)
        {
            Rect pr = GetSceneRectangle();
            double yc = pr.Y + pr.Height / 2;
            Point p1 = pr.TopLeft;
            Point p3 = new Point(pr.Right, pr.Top);
            // Nearer the top-left corner gives 3, otherwise 1 (ties too): in a box from X 0 to
            // 100, a point at X 20 gives 3.
            if (GeoToolkit.GetDistance(p1, point) < GeoToolkit.GetDistance(p3, point))
            {
                return 3;
            }
            else
            {
                return 1;
            }
        }

        public override int GetPointDistance(int borderNo, Point point)
        {
            int ret = base.GetPointDistance(borderNo, point);
            return ret;
        }

        public override void UndoCommand(ICommand cmd)
        {
            base.UndoCommand(cmd);
            PropertyCommand pc = cmd as PropertyCommand;
            if (pc != null && pc.PropertyName == "Points")
            {//文本域需要更改格式///如果是添加文本域 路由找到形状需要更改
                // After undoing a Points change, the formatted text is rebuilt for the restored
                // size, keeping its existing alignment.
                if (FormattedText != null)
                {
                    Size sz = Size;
                    SetFormattedText(sz.Width, sz.Height, FormattedText.TextAlignment);
                }
            }
        }

        public override void RedoCommand(ICommand cmd)
        {
            base.RedoCommand(cmd);
            PropertyCommand pc = cmd as PropertyCommand;
            if (pc != null && pc.PropertyName == "Points")
            {//文本域需要更改格式///如果是添加文本域 路由找到形状需要更改
                if (FormattedText != null)
                {
                    // On redo, text whose parent is a port is not reformatted.
                    if (!(Parent is IPort))
                    {
                        Size sz = Size;
                        SetFormattedText(sz.Width, sz.Height, FormattedText.TextAlignment);
                    }
                }
            }

        }

    }
}
