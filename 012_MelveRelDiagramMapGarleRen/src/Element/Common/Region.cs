/*
 * Defines a rectangular diagram region that sits in a chain of neighbouring regions, with its top
 * edge kept on its predecessor's bottom edge. A region with a predecessor draws a dashed separator
 * along its top edge, and the user can drag that edge to move the boundary between two regions.
 * Compress walks down the chain from a region, trimming each one toward the bounds of its attached
 * shapes and passing on any distance left over. A border drag runs through OnHitTest,
 * CorrectMovedDeltaPoint and MoveComplete, which share the pending edge position in m_originalTop.
 * BorderPointChanged keeps the predecessor's bottom and the parent layout in step after any
 * top-edge change, and ReadValueFrom and WriteValueTo store the region settings under matching
 * keys.
 */
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using Avalonia;
using Avalonia.Media;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelveRel.DiagramMap.GarleRen.Element.Common;

public class Region : LinkedRectangle<Region>
{
    #region Property

    /// <summary>
    /// 是否显示分隔符
    /// </summary>
    public bool ShowSeparator
    {
        get { return m_showSeparator; }
        set
        {
            if (m_showSeparator != value)
                m_showSeparator = value;
        }
    }

    #region Div

    /// <summary>
    /// Starts at -1 from the constructor and is stored under the key "regionIndex".
    /// </summary>
    public int RegionIndex { get; protected set; }

    /// <summary>
    /// 左上角圆矩形半径
    /// </summary>
    public virtual int CornerRadiusTopLeft { get; set; }

    /// <summary>
    /// 右上角圆矩形半径
    /// </summary>
    public virtual int CornerRadiusTopRight { get; set; }

    /// <summary>
    /// 左下角圆矩形半径
    /// </summary>
    public virtual int CornerRadiusBottomLeft { get; set; }

    /// <summary>
    /// 右下角圆矩形半径
    /// </summary>
    public virtual int CornerRadiusBottomRight { get; set; }

    #endregion

    #region Corner

    /// <summary>
    /// Declared with new, so this hides the base property rather than overriding it. Setting it
    /// stores the base value and copies it into all four per-corner radii, which can then be
    /// changed one by one. Code that holds the object as the base type reaches only the base
    /// setter.
    /// </summary>
    public new virtual int CornerRadius
    {
        get => base.CornerRadius;
        set
        {
            base.CornerRadius = value;

            CornerRadiusTopLeft = value;
            CornerRadiusTopRight = value;
           
            CornerRadiusBottomRight = value;
            CornerRadiusBottomLeft = value;
        }
    }

    /// <summary>
    /// This setter and the three after it have no getter. Each one sets a pair of corners that
    /// share a side.
    /// </summary>
    public virtual int CornerRadiusTop
    {
        set
        {
            CornerRadiusTopLeft = value;
            CornerRadiusTopRight = value;
        }
    }

    public virtual int CornerRadiusBottom
    {
        set
        {
            CornerRadiusBottomLeft = value;
            CornerRadiusBottomRight = value;
        }
    }

    public virtual int CornerRaiudsLeft
    {
        set
        {
            CornerRadiusTopLeft = value;
            CornerRadiusBottomLeft = value;
        }
    }

    public virtual int CornerRadiusRight
    {
        set
        {
            CornerRadiusTopRight = value;
            CornerRadiusBottomRight = value;
        }
    }

    /// <summary>
    /// 重置角半径为0
    /// </summary>
    public virtual void ResetCornerRadius()
    {
        // Goes through the CornerRadius setter, so the base value and all four corners become 0.
        CornerRadius = 0;
    }

    #endregion

    #region Compression

    /// <summary>
    /// With attached shapes, this is the smallest X of point 0 among their scene points, minus a
    /// 1-unit margin. For example, lefts of 40 and 55 give 39. With no attached shapes it falls
    /// back to MinSize.Width left of Right, so Right 200 gives 170.
    /// </summary>
    public virtual double OptimalLeft
    {
        get
        {
            double left;

            List<IShape> eles = GetAttachElement();
            if (eles != null && eles.Count > 0)
                left = eles.Min(elem => elem.GetScenePos()[0].X) - 1;
            else
                left = Right - MinSize.Width;

            return left;
        }
    }

    /// <summary>
    /// 最优右坐标位置。
    /// </summary>
    public virtual double OptimalRight
    {
        get
        {
            double right;

            // Uses point 2 of each attached shape as its right edge and adds a 1-unit margin.
            List<IShape> attachElems = GetAttachElement();
            if (attachElems != null && attachElems.Count > 0)
                right = attachElems.Max(elem => elem.GetScenePos()[2].X) + 1;
            else
                right = Left + MinSize.Width;
            return right;
        }
    }

    /// <summary>
    /// 最优上坐标位置。
    /// </summary>
    public virtual double OptimalTop
    {
        get
        {
            double top;

            // DoCompress uses OptimalTop - Top as the free space above the attached shapes. For
            // example, shape tops of 120 and 135 give 119, which leaves 19 units of slack when Top
            // is 100.
            List<IShape> attachElems = GetAttachElement();
            if (attachElems != null && attachElems.Count > 0)
                top = attachElems.Min(elem => elem.GetScenePos()[0].Y) - 1;
            else
                top = Bottom - MinSize.Height;

            return top;
        }
    }

    /// <summary>
    /// 最优下坐标位置。
    /// </summary>
    public virtual double OptimalBottom
    {
        get
        {
            double bottom;

            // Bottom - OptimalBottom is the free space below the attached shapes that DoCompress
            // can trim.
            List<IShape> attachElems = GetAttachElement();
            if (attachElems != null && attachElems.Count > 0)
                bottom = attachElems.Max(elem => elem.GetScenePos()[2].Y) + 1;
            else
                bottom = Top + MinSize.Height;
            return bottom;
        }
    }

    /// <summary>
    /// 压缩上
    /// </summary>
    public virtual bool CompressTop { get; set; }

    /// <summary>
    /// 压缩下
    /// </summary>
    public virtual bool CompressBottom { get; set; }

    /// <summary>
    /// 是否可压缩
    /// </summary>
    public virtual bool Compressible => CompressTop || CompressBottom;

    #endregion

    #region Variable

    /// <summary>
    /// 垂直压缩原始坐标
    /// </summary>
    protected double m_originalTop = 0;

    /// <summary>
    /// 是否显示分割线
    /// </summary>
    protected bool m_showSeparator = true;

    #endregion

    #endregion

    public Region()
    {
        // Regions default to at least 30 by 30, with no optimal-size display, go-to mark,
        // selection mark, edge distance or tooltip.
        MinSize = new Size(30, 30);

        VisibleOptimalSize = false;
        AllowGotoMark = false;
        VisibleSelectedMark = false;
        ToAttachElemEdgeDistance = 0;

        RegionIndex = -1;

        ToolTipVisible = false; // Element自带提示
    }

    protected override void DrawShape(DrawingContext graphics, IDiagram dgm, Point[] screenPoints)
    {
        base.DrawShape(graphics, dgm, screenPoints);

        // The first region in a chain has an empty PrevId and draws no separator.
        if (!string.IsNullOrEmpty(PrevId))
            DrawTopBorder(graphics, dgm, screenPoints);
    }

    /// <summary>
    /// 绘制边框
    /// </summary>
    protected override void DrawBorder(DrawingContext context, IDiagram dgm, Point[] screenPs)
    {
        base.DrawBorder(context, dgm, screenPs);

        if (!string.IsNullOrEmpty(PrevId))
            DrawTopBorder(context, dgm, screenPs);
    }

    /// <summary>
    /// 绘制上边缘
    /// </summary>
    protected virtual void DrawTopBorder(DrawingContext graphics, IDiagram dgm, Point[] screenPoints)
    {
        if (m_showSeparator)
        {
            // The shared BorderPattern is switched to dashed only for this line and then restored,
            // so edges drawn later are not dashed.
            LineDashStyle oldState = BorderPattern.DashStyle;
            BorderPattern.DashStyle = LineDashStyle.DashLine;
            DrawTopBorder(graphics, screenPoints[0], screenPoints[1]);
            BorderPattern.DashStyle = oldState;
        }
    }

    /// <summary>
    /// 绘制上边缘
    /// </summary>
    protected virtual void DrawTopBorder(DrawingContext graphics, Point a, Point b)
    {
        graphics.DrawLine(BorderPattern.Pen, a, b);
    }

    /// <summary>
    /// 显示区域间分隔符
    /// </summary>
    public virtual void ShowBorder(bool show)
    {
        // Goes through Diagram.UpdateValue with the property name, not the field, and only when
        // the value actually changes.
        if (m_showSeparator != show)
            Diagram.UpdateValue(this, "ShowSeparator", show);
    }

    /// <summary>
    /// 压缩
    /// </summary>
    public virtual void Compress(double compression)
    {
        // Runs only for a positive distance on a region that has a predecessor. Each DoCompress
        // returns the distance it did not use, and the loop hands that to Next until nothing is
        // left or the chain ends. For example, 20 units with 12 used here sends 8 units to the
        // next region.
        if (compression > 0 && HasPrev)
        {
            for (Region region = this; region != null && compression > 0; compression = region.DoCompress(compression), region = region.Next) ;
        }
    }

    /// <summary>
    /// 压缩。
    /// </summary>
    protected virtual double DoCompress(double distance)
    {
        // The new top is always the predecessor's current bottom, so regions further down follow
        // edges moved earlier in the same Compress pass.
        if (distance <= 0 || Prev == null)
            return distance;

        double top = Prev.Bottom;
        Point[] ps = GetScenePos();

        if (Compressible)
        {
            double dm = 0;
            if (CompressTop)
            {
                // The top trim is capped at the remaining distance, and the height, taken from
                // points 1 and 2, shrinks by that amount. For example, Top 100, OptimalTop 119 and
                // distance 8 give dm = 8, a height cut from 80 to 72, and nothing left over.
                dm = OptimalTop - Top;
                if (dm > 0)
                {
                    if (dm > distance)
                        dm = distance;
                    distance -= dm;

                    SetBorderPoints(ps, top, ps[2].Y - ps[1].Y - dm);
                }
            }

            if (distance > 0 && CompressBottom)
            {
                // ps has already been changed by the top trim, so this height cut adds to it
                // rather than replacing it.
                double dm2 = Bottom - OptimalBottom;
                if (0 < dm2)
                {
                    if (dm2 > distance)
                        dm2 = distance;
                    distance -= dm2;

                    SetBorderPoints(ps, top, ps[2].Y - ps[1].Y - dm2);
                }
            }

            Diagram.UpdateBorderPoints(this, ps);

            // Only the top trim moves attached shapes, upward by dm. The bottom trim leaves them
            // where they are.
            if (dm > 0)
                MoveAttachedElements(null, false, -1 * dm, false);
        }
        else if (Top != top)
            MoveVer(ps, top - Top);

        Diagram.UpdateBorderPoints(this, ps);

        return distance;
    }

    /// <summary>
    /// 移动附着元素。
    /// </summary>
    /// <param name="horizontal">水平方向还是垂直方向</param>
    /// <param name="distance">移动距离</param>
    public virtual void MoveAttachedElements(MovedElement movElem, bool horizontal, double distance, bool singlePointMove)
    {
        // A zero distance, or a region with no attached shapes, does nothing. Shapes move by
        // distance along one axis. The line delta has the opposite sign and is used only when
        // singlePointMove is false.
        if (0 != distance)
        {
            List<IShape> attachedShapes = GetAttachElement();
            if (attachedShapes != null && attachedShapes.Count > 0)
            {
                Point movedPoint, movedLinePoint;
                if (horizontal)
                {
                    movedPoint = new Point(distance, 0);
                    movedLinePoint = new Point(-1 * distance, 0);
                }
                else
                {
                    movedPoint = new Point(0, distance);
                    movedLinePoint = new Point(0, -1 * distance);
                }

                foreach (IShape elem in attachedShapes)
                {
                    elem.MoveElement(movedPoint.X, movedPoint.Y);
                }

                if (!singlePointMove)
                {
                    MoveLineElements(movElem, movedLinePoint);
                }
            }
        }
    }

    /// <summary>
    /// 获取附着元素关系连线
    /// </summary>
    protected virtual List<ILine> GetLineElements()
    {
        // A line shared by two attached shapes would otherwise appear twice; Distinct leaves one
        // copy so that each line is moved once.
        List<ILine> lines = new List<ILine>();

        List<IShape> attachedShapes = GetAttachElement();
        if (attachedShapes.Count > 0)
        {
            foreach (IShape elem in attachedShapes)
            {
                List<ILine> eleLines = elem.GetLines();
                lines.AddRange(eleLines);
            }
            lines = lines.Distinct().ToList();
        }
        return lines;
    }

    /// <summary>
    /// 移动。
    /// </summary>
    protected virtual void MoveVer(Point[] scenePs, double distance)
    {
        // Changes the caller's array in place. The caller then has to hand the array to
        // Diagram.UpdateBorderPoints.
        for (int i = 0; i < scenePs.Length; i++)
        {
            scenePs[i] = new Point(scenePs[i].X, scenePs[i].Y + distance);
        }
    }

    /// <summary>
    /// 移动附着关系连线
    /// </summary>
    protected virtual void MoveLineElements(MovedElement movElem, Point deltaPt)
    {
        List<ILine> lines = GetLineElements();
        if (lines != null && lines.Count > 0)
        {
            // Lines are moved as a whole only when there is no drag or all four border points
            // moved. After that, each line whose source and target differ has both ends revised
            // and its text positions reset. Self-loops are skipped.
            if (movElem == null || movElem.MovedPoints.Count == 4)
            {
                foreach (ILine line in lines)
                {
                    line.MoveElement(deltaPt.X, deltaPt.Y);
                }
            }

            foreach (ILine line in lines)
            {
                if (line.GetSourceElement() != line.GetTargetElement() &&
                    line.GetKeyPoints().Length >= 0)
                {
                    line.ReviseLine(line.Start);
                    line.ReviseLine(line.End);

                   (line as ITextOper)?.ResetAllTextMetasBorderPoints(Diagram, true);
                }
            }
        }
    }

    /// <summary>
    /// 设置边缘坐标
    /// </summary>
    protected virtual void SetBorderPoints(Point[] scenePoints, double top, double height)
    {
        // Points 0 and 1 form the top edge, and points 2 and 3 form the bottom edge. The X values
        // stay unchanged.
        scenePoints[0] = scenePoints[0].WithY(top);
        scenePoints[1] = scenePoints[1].WithY(top);
        scenePoints[2] = scenePoints[2].WithY(top + height);
        scenePoints[3] = scenePoints[3].WithY(top + height);
    }

    public override bool AllowConnLine(ILine line, bool asStart)
    {
        // A region never takes line ends itself. OnHitTest sends line creation to the parent
        // instead.
        return false;
    }

    public override Point CorrectMovedDeltaPoint(IDiagram dgm, MovedElement movElem, Point deltaPt)
    {
        // Only a BorderResize hit can move a region, and only vertically. Any other move becomes
        // EmptyPoint.
        if (movElem.HitTest != null && movElem.HitTest.Code == HitTestCode.BorderResize)
        { // 只允许上移压缩
            deltaPt = deltaPt.WithX(0);

            if (Prev != null)
            {
                // An upward drag is clamped so the predecessor's bottom stays at or below its
                // OptimalBottom. For example, Prev.Bottom 300, OptimalBottom 280 and a delta of
                // -30 give -20. A downward drag stops where Top would pass OptimalTop.
                if (deltaPt.Y < 0 && Prev.OptimalBottom >= Prev.Bottom + deltaPt.Y)
                    deltaPt = deltaPt.WithY(Prev.OptimalBottom - Prev.Bottom);
                if (deltaPt.Y > 0 && Top + deltaPt.Y > OptimalTop)
                    deltaPt = deltaPt.WithY(OptimalTop - Top);

                // Records the new shared edge for MoveComplete. A region with no predecessor gets
                // a zero delta instead.
                m_originalTop = Prev.Bottom + deltaPt.Y;
            }
            else
            {
                deltaPt = deltaPt.WithY(0);
            }
        }
        else
        {
            deltaPt = ExtendClass.EmptyPoint;
        }

        return base.CorrectMovedDeltaPoint(dgm, movElem, deltaPt);
    }

    public override void MoveComplete(MovedElement movElem)
    {
        base.MoveComplete(movElem);

        // With nothing pending there is nothing to apply.
        if (m_originalTop == 0)
            return;

        // The delta is measured from the top-left point as it was when the drag started.
        double deltaY = m_originalTop - movElem.OrignalPoints[0].Y;

        if (deltaY != 0 && Prev != null)
        {
            // Moves the predecessor's border 3 to the new edge, then moves this region's top
            // points there if they are not already at it.
            Prev.SetBorderLocation(3, m_originalTop);

            if (deltaY != 0)
            {
                Point[] ps = GetScenePos();

                if (ps[0].Y != m_originalTop)
                {
                    ps[0] = ps[0].WithY(m_originalTop);
                    ps[1] = ps[1].WithY(m_originalTop);
                    Diagram.UpdateBorderPoints(this, ps);
                }
            }

            MoveLineElements(movElem, new Point(0, deltaY));

            // Clearing the field marks the drag as applied.
            m_originalTop = 0;
        }
    }

    public override HitTest OnHitTest(IDiagram dgm, Point scenePoint, MouseState mouseState)
    {
        // 新增连线时交由父元素处理
        IElement creatingElem = dgm.GetCreatingElement();
        // While a line is being created, a hit on this region is reported as an Inner hit on
        // Parent with a hand cursor. Without a parent the result is null.
        if (creatingElem is ILine)
        {
            HitTest result = base.OnHitTest(dgm, scenePoint, mouseState);
            if (result != null && Parent != null)
                return new HitTest(scenePoint, Parent, HitTestCode.Inner, null, Cursors.Hand, Cursors.Hand);
            else
                return null;
        }

        // The top border counts only for regions that have a predecessor. Inside hits register
        // only on mouse down; anything else returns null.
        if (HasPrev && IsHitTopBorder(scenePoint))
            return CreateBorderHistTest(scenePoint);
        else if (GetSceneRectangle().Contains(scenePoint) && mouseState == MouseState.Down)
            return new HitTest(scenePoint, this, HitTestCode.Inner, this, Cursors.Default, Cursors.Default);
        else return null;
    }

    /// <summary>
    /// 生成边框移动测试。
    /// </summary>
    protected virtual HitTest CreateBorderHistTest(Point point)
    {
        // The two moved points are the ends of the border that was hit, numbered 0 and 1. The
        // result is null when the index matches neither border kind.
        int borderIndex = GetHitBorderIndex(point);
        Point[] ps = GetScenePos();
     
        if (IsIndexOfVerticalBorder(borderIndex))
            return new HitTest(point, this, HitTestCode.BorderResize, new MovedPoint[] { new MovedPoint(0, ps[3 - borderIndex]), new MovedPoint(1, ps[borderIndex]) }, Cursors.LeftSide, Cursors.LeftSide);
        else if (IsIndexOfHorizontalBorder(borderIndex))
            return new HitTest(point, this, HitTestCode.BorderResize, new MovedPoint[] { new MovedPoint(0, ps[borderIndex - 1]), new MovedPoint(1, ps[borderIndex]) }, Cursors.TopSide, Cursors.TopSide);
        return null;
    }

    /// <summary>
    /// 获取鼠标命中边框的索引
    /// </summary>
    /// <param name="point">鼠标位置</param>
    /// <returns>边框索引</returns>
    protected virtual int GetHitBorderIndex(Point point)
    {
        // Only border 1, the top edge, is ever checked; every other case returns -1.
        if (IsHitBorder(1, point))
            return 1;

        return -1;
    }

    /// <summary>
    /// 点是否在指定边界的附近。
    /// </summary>
    protected virtual bool IsHitBorder(int borderIndex, Point point)
    {
        Point[] ps = GetScenePos();

        // Builds the segment for the border from the same point pairs that CreateBorderHistTest
        // uses, and tests the point against it.
        if (IsIndexOfVerticalBorder(borderIndex))
            return GeoToolkit.PtInLine(point, new Point[] { ps[3 - borderIndex], ps[borderIndex] }, false);
        else if (IsIndexOfHorizontalBorder(borderIndex))
            return GeoToolkit.PtInLine(point, new Point[] { ps[borderIndex - 1], ps[borderIndex] }, false);
        return false;
    }

    /// <summary>
    /// 是否命中上边缘。
    /// </summary>
    protected virtual bool IsHitTopBorder(Point point)
    {
        return IsHitBorder(1, point);
    }

    protected override void BorderPointChanged(Point[] oldPoints, Point[] newPoints)
    {
        base.BorderPointChanged(oldPoints, newPoints);

        // When the top Y changes, the predecessor's bottom follows it so the two regions stay
        // flush.
        if (oldPoints.IsNotEmpty() && newPoints.IsNotEmpty() &&
            Prev != null)
        {
            if (oldPoints[0].Y != newPoints[0].Y)
            {
                Prev.SetBorderLocation(3, newPoints[0].Y);
            }
        }

        // A RegionizedRectangle parent is told to rebuild its borders after every change.
        if (Parent is RegionizedRectangle parent)
            parent.ResetBorderAndRegionBorder();

        if (newPoints.Length == oldPoints.Length && newPoints.Length > 0)
        {
            // A top shift, such as 100 to 112, clears the stored end positions of the lines on
            // attached elements.
            double height = newPoints[0].Y - oldPoints[0].Y;
            if (height != 0)
                ResetLineEndPointPoint(height);
        }
    }

    /// <summary>
    /// 重置连线端点的相对坐标点
    /// </summary>
    /// <param name="height">高度变化量</param>
    private void ResetLineEndPointPoint(double height)
    {
        // Each line is collected once, even when several end points on attached elements belong to
        // it.
        List<ILine> lines = new List<ILine>();
        foreach (IShape ele in GetAttachAllElement())
        {
            foreach (IEndPoint pt in ele.EndPoints)
            {
                if (!lines.Contains(pt.Line))
                    lines.Add(pt.Line);
            }
        }

        foreach (ILine line in lines)
        {
            line.ClearEndPointPosition();
        }
    }

    #region HumanReadable

    public override void ReadValueFrom(EntityDefinition.Collection entities, bool isTemplate = false)
    {
        base.ReadValueFrom(entities, isTemplate);
        // Each value is parsed with TryParse, and text that does not parse leaves the current
        // value as it is. The last argument is true only when not reading a template.
        entities.ReadValueFrom("regionIndex", ed => {
            if (int.TryParse(ed.Value, out int result)) RegionIndex = result;
        }, isTemplate == false);

        entities.ReadValueFrom("compressTop", ed => {
            if (bool.TryParse(ed.Value, out bool result)) CompressTop = result;
        }, isTemplate == false);

        entities.ReadValueFrom("compressBottom", ed => {
            if (bool.TryParse(ed.Value, out bool result)) CompressBottom = result;
        }, isTemplate == false);

        entities.ReadValueFrom("showSplitLine", ed =>
        {
            // Writes the field directly, so neither the setter nor Diagram.UpdateValue is
            // involved.
            if (bool.TryParse(ed.Value, out bool result)) m_showSeparator = result;
        }, isTemplate == false);
    }

    public override void WriteValueTo(EntityDefinition.Collection entities, bool isTemplate = false)
    {
        base.WriteValueTo(entities, isTemplate);
        entities.Write("regionIndex", RegionIndex);
        entities.Write("compressTop", CompressTop);
        entities.Write("compressBottom", CompressBottom);
        // bool.ToString writes "True" or "False", which bool.TryParse in ReadValueFrom accepts.
        entities.Add(new EntityDefinition("showSplitLine", m_showSeparator.ToString()));
    }

    #endregion
}
