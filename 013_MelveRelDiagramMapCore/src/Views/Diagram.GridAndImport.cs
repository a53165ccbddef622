/*
 * Covers the Diagram control's grid display and snapping, the command manager hook, styling from
 * templates, XML import and template export, plus a few drawing and disposal helpers. Snapping
 * works in scene coordinates. A shape moves by the offset that puts its first point on the nearest
 * grid intersection, while path points snap to a half-grid step when SnapPathsToGrid is on. Grid
 * dots are drawn by converting scene points to diagram points, spaced GridSize apart along one
 * axis and GridSize times m_minCount apart along the other. Import loads an XML file into an
 * EntityDefinition collection, then either rebuilds the element set or sets diagram properties
 * from it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Core;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Shape;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using System.Linq;
using System.Linq.Expressions;
using System.Xml;
using MelveRel.DiagramMap.Core.Model.Line;
using MelveRel.DiagramMap.Core.Model.Text;

namespace MelveRel.DiagramMap.Core.Views;

public partial class Diagram : IDisposable
{
    #region 必须要覆盖的功能
    /// <summary>
    /// Runs a separate pass over the list, drawing each element's attach mark at its diagram
    /// position, so marks painted here cover whatever was drawn to the context before the call.
    /// </summary>
    private void DrawMarkWhenAfterAllDrawed(DrawingContext context, List<IElement> allElems)
    {
        foreach (var ele in allElems)
        {
            ele.DrawAttachMarkAfterAllDrawed(context, this, ele.GetDiagramPos());
        }
    }
    #endregion
    private void DrawGeneralizationLineWhenIsDrag(DrawingContext context, MovedElement mov, ILine line)
    {
        // The drag result is held in scene coordinates, so it is converted to diagram coordinates
        // before the line draws its drag frame.
        Point[] pts = GetDiagramPtsByScenePts(mov.NewPoints.ToArray());
        line.DrawBorderFrameWhenIsDrag(context, this, mov, pts);
    }
    private void DrawTargetElement(DrawingContext context)
    {
        if (m_trgMovElem != null)
        {
            Point[] pts = GetDiagramPtsByScenePts(m_trgMovElem.NewPoints.ToArray());
            // 框移动时由于 isDrawBorder == false导致便框的线没有画出来
            bool borderDraw = true;
            // The shape's own border flag is saved and forced on only for this call, so a shape
            // whose border is hidden still shows a frame while it is the target.
            if (m_trgMovElem.Element is IShape shape)
            {
                borderDraw = shape.BorderPattern.IsDraw;
                shape.BorderPattern.IsDraw = true;
            }
            m_trgMovElem.Element.DrawBorderFrameWhenIsTrg(context, this, pts);
            // Restores the saved flag, so the shape's stored border setting is unchanged after
            // drawing.
            if (m_trgMovElem.Element is IShape shape2)
            {
                shape2.BorderPattern.IsDraw = borderDraw;
            }
        }
    }

    public void Dispose()
    {
        // Removes the diagram from the manager and clears the cache entries under its DiagramID,
        // so neither keeps the disposed diagram.
        DiagramManager.UnRegister(this);
        DiagramCache.Clear(DiagramID, true);
    }

    public void NotifyDrawImageSummary()
    {
        // Does nothing when no view is attached or the diagram is being disposed.
        if(this.Views.Count>0 && !IsDisposing)
        {
            // m_sumImage stays true only while the overview copy is taken and cut, and is reset
            // afterwards even when either step returns null.
            m_sumImage = true;
            var image = CopyOverViewDgm();
            if (image != null)
            {
                // Each attached view gets the same cropped bitmap, and only when both the copy and
                // the crop succeed.
                var img = CutImage(image);
                if (img != null)
                {
                    foreach (var view in this.Views)
                    {
                        view.SetOverrideImage(img, true);
                    }
                }
            }

            m_sumImage = false;
        }
    }

    private IImage CutImage(IImage image)
    {
        if (image == null) return null;
        // Crops from the image origin to the width and height of the element range, truncated to
        // whole pixels. For example, a range of 150.7 × 90.2 keeps the top-left 150 × 90 pixels.
        var rect = GetAllElelementRange();
        var w = (int)rect.Width;
        var h = (int)rect.Height;
        var rect2= new Rect(0,0,w,h);
        var pixelSize = new PixelSize(w, h);
        var rtb = new RenderTargetBitmap(pixelSize);
        using (var context = rtb.CreateDrawingContext())
        {
            context.DrawImage(image, rect2, rect2);
        }

        return rtb;
    }

    /// <summary>
    /// Builds a rectangle anchored at (0,0) that reaches the right and bottom edges of all
    /// elements, plus 20 units of padding.
    /// </summary>
    private Rect GetAllElelementRange()
    {
        Rect rect;
        List<IElement> allElem;
        // With attached elements on the canvas, the parameterless GetAllElement overload is used;
        // otherwise GetAllElement(false).
        if (Canvas != null && Canvas.GetAttachElement(false).Count > 0)
        {
            allElem = GetAllElement();
            rect =  CommonFun.GetRect(allElem.ToArray());
            if (rect.Left < 0)
            {
                rect = rect.WithWidth(rect.Right - rect.Left);
            }

            if (rect.Top < 0)
            {
                rect = rect.WithHeight(rect.Bottom - rect.Top);
            }
        }
        else
        {
            allElem = GetAllElement(false); 
            rect =  CommonFun.GetRect(allElem.ToArray());
        }

        // A positive left edge is folded into the width, so the rectangle runs from 0 to Right.
        // For example, elements spanning x 30..130 give width 100 + 30 = 130, then 150 after
        // padding.
        if (rect.Left > 0)
        {
            rect = rect.WithWidth(rect.Width + rect.Left);
        }

        if (rect.Top > 0)
        {
            rect = rect.WithHeight(rect.Height + rect.Top);
        }
        rect = rect.WithWidth(rect.Width + 20);
        rect = rect.WithHeight(rect.Height + 20);

        // Moving X and Y to 0 after widening keeps the right and bottom edges where they were
        // computed.
        rect = rect.WithX(0);
        rect = rect.WithY(0);

        return rect;
    }

    /// <summary>
    /// Redraws and raises the parameter-changed notification only when the value actually changes.
    /// </summary>
    public bool ShowGrid
    {
        get => m_showGrid;
        set
        {
            if (m_showGrid != value)
            {
                m_showGrid = value;
                this.InvalidateVisual();
                OnDiagramParamChanged();
            }
        }
    }

    /// <summary>
    /// 图元是否吸附到网格
    /// </summary>
    public bool SnapShapesToGrid
    {
        get => m_snapShapesToGrid;
        set
        {
            if (m_snapShapesToGrid != value)
            {
                m_snapShapesToGrid = value;
                // Turning snapping on aligns every existing shape at once. Turning it off leaves
                // shapes where they are.
                if (m_snapShapesToGrid)
                {
                    ReviseAllShapeByGrid();
                }
            }
        }
    }

    /// <summary>
    /// 连接路径是否吸附到网格
    /// </summary>
    public bool SnapPathsToGrid
    {
        get => m_snapPathsToGrid;
        set
        {
            // Without update permission the new value is ignored silently, and the old setting
            // stays.
            if (m_snapPathsToGrid != value && IsAllowOperationDgm(PermissionType.Update))
            {
                m_snapPathsToGrid = value;
            }
        }
    }

    /// <summary>
    /// 网格大小
    /// </summary>
    public int GridSize
    {
        get => m_gridSize;
        set
        {
            if (m_gridSize != value)
            {
                // The compare runs before the clamp, so any value below 6 is stored as 6.
                if (value < 6)
                {
                    value = 6;
                }
                m_gridSize = value;
            }
        }
    }

    private Pen GridPen
    {
        get
        {
            // The pen is built once from m_gridColor and reused. m_gridPen must be null again for
            // a changed colour to show.
            if (m_gridPen == null)
            {
                m_gridPen = new Pen(m_gridColor.ToUInt32(), 1f);
            }
            return m_gridPen;
        }
    }

    /// <summary>
    /// 获取经校正后的形状元素当前显示区内的图元坐标
    /// </summary>
    /// <param name="shapeElem"></param>
    /// <returns></returns>
    private Point[] GetReviseShapePointByGrid(IShape shapeElem)
    {
        Point[] pts = ((IElement)shapeElem).GetScenePos();
        return pts;
    }

    /// <summary>
    /// 将所有的图形校正到网格上
    /// </summary>
    private void ReviseAllShapeByGrid()
    {
        // Only main elements that are shapes are visited. Each one is still subject to the guards
        // in ReviseShapeByGrid.
        foreach (var shape in GetAllMainElement().OfType<IShape>())
        {
            ReviseShapeByGrid(shape);
        }
    }

    /// <summary>
    /// 将指定的图形校正到网格上
    /// </summary>
    /// <param name="shapeElem"></param>
    private void ReviseShapeByGrid(IShape shapeElem)
    {
        // Snapping needs three things: AllowAlign, SnapShapesToGrid and the shape's own
        // AllowAlignByGrid.
        if (!(AllowAlign && SnapShapesToGrid) || !shapeElem.AllowAlignByGrid)
        {
            return;
        }

        Point[] pts = ((IElement)shapeElem).GetScenePos();
        if (pts.Length > 0)
        {
            Point point = pts[0];

            // Only the first point is snapped. Every point then shifts by the same offset, so the
            // shape keeps its size and form.
            Point deltaPt = GetDeltaPtWhenRevisePointByGrid(point);

            if (deltaPt.X != 0 || deltaPt.Y != 0)
            {
                for (int i = 0; i < pts.Length; i++)
                {
                    pts[i] = new Point(pts[i].X + deltaPt.X, pts[i].Y + deltaPt.Y);
                }

                // Points are written back only when the offset is non-zero, which avoids an update
                // for shapes already on the grid.
                this.UpdateBorderPoints((IElement)shapeElem, pts);
            }
        }
    }

    /// <summary>
    /// 获取当修正点到网格线上时的与网格线的距离
    /// </summary>
    /// <param name="point"></param>
    /// <returns></returns>
    private Point GetDeltaPtWhenRevisePointByGrid(Point point)
    {
        /// 校正 Y的配置
        int rowStart = (int)(point.Y / GridSize); //开始行
        double startY = GridSize * rowStart - point.Y;
        double endY = GridSize * (rowStart + 1) - point.Y;
        // Picks whichever neighbouring grid line is nearer, with ties going to the lower line. For
        // example, with GridSize 10 and point (23, 47): rowStart 4, startY −7, endY 3, so deltaY
        // is 3. colStart 2, startX −3, endX 7, so deltaX is −3. The point moves to (20, 50).
        double deltaY = Math.Abs(startY) <= endY ? startY : endY;

        // 校正X 偏移点
        int colStart = (int)(point.X / GridSize); //开始列
        double startX = GridSize * colStart - point.X;
        double endX = GridSize * (colStart + 1) - point.X;
        double deltaX = Math.Abs(startX) <= endX ? startX : endX;
        return new Point(deltaX, deltaY);
    }
    /// <summary>
    /// 获取经修改后的屏幕点
    /// </summary>
    /// <param name="scenePt"></param>
    /// <returns></returns>
    private Point RevisePointByGridLine(Point scenePt)
    {
        // Snaps to the full grid with no check of any snap setting. A one-argument call binds to
        // this overload, because C# prefers the candidate with no defaulted parameters.
        Point deltaPt = GetDeltaPtWhenRevisePointByGrid(scenePt);

        if (deltaPt.X != 0 || deltaPt.Y != 0)
        {
            scenePt = new Point(scenePt.X + deltaPt.X, scenePt.Y + deltaPt.Y);
        }

        return scenePt;
    }
    
    /// <summary>
    /// Snaps to half the grid size, and only when SnapPathsToGrid is set. The result is rounded to
    /// whole units.
    /// </summary>
    private Point RevisePointByGridLine(Point scenePt, ModifyDirection dir = ModifyDirection.None)
    {
        if (!this.SnapPathsToGrid)
        {
            return scenePt;
        }

        // 校正网格的配置
        float gridSize = GridSize / 2;
        // GridSize / 2 is integer division. For example, GridSize 7 gives a step of 3.
        if (gridSize < 3f)
        {
            gridSize = GridSize;
        }

        Point point = scenePt;
        // 校正 Y的配置
        int rowStart = Convert.ToInt32(point.Y / gridSize); //开始行
        // Convert.ToInt32 rounds instead of truncating, so rowStart can be the line above the
        // point. With a step of 5: Y 13 gives 2.6, which rounds to 3. Then startY is 2 and endY is
        // 7, so Y becomes 15. Y 12 gives 2.4, which rounds to 2. Then startY is −2 and endY is 3,
        // so Y becomes 10.
        double startY = gridSize * rowStart - point.Y;
        double endY = gridSize * (rowStart + 1) - point.Y;
        double deltaY = Math.Abs(startY) <= endY ? startY : endY;

        // 校正X 偏移点
        int colStart = Convert.ToInt32(point.X / gridSize); //开始列
        double startX = gridSize * colStart - point.X;
        double endX = gridSize * (colStart + 1) - point.X;
        double deltaX = Math.Abs(startX) <= endX ? startX : endX;

        // None snaps both axes and X snaps only X. Any other direction snaps only Y.
        if (dir == ModifyDirection.None)
        {
            return new Point(Convert.ToInt32(scenePt.X + deltaX), Convert.ToInt32(scenePt.Y + deltaY));
        }
        else if (dir == ModifyDirection.X)
        {
            return new Point(Convert.ToInt32(scenePt.X + deltaX), scenePt.Y);
        }
        else
        {
            return new Point(scenePt.X, Convert.ToInt32(scenePt.Y + deltaY));
        }
    }


    /// <summary>
    /// 获取指定图元吸附到网格后的偏移量
    /// </summary>
    /// <param name="shape"></param>
    /// <param name="sceneMousePt"></param>
    /// <returns></returns>
    private Point ReviseShapeByGrid(IShape shape, Point sceneMousePt)
    {
        // Unlike the other ReviseShapeByGrid overload, this one does not check SnapShapesToGrid or
        // AllowAlign.
        if (!shape.AllowAlignByGrid)
        {
            return sceneMousePt;
        }

        Point[] pts = ((IElement)shape).GetScenePos();
        if (pts.Length > 0)
        {
            // The mouse is taken as the shape's centre. Half the width (pts[1] − pts[0]) and half
            // the height (pts[2] − pts[1]) are subtracted to get the top-left corner that gets
            // snapped. At least three points are read.
            double scenePtX = sceneMousePt.X - (pts[1].X - pts[0].X) / 2f;
            double scenePtY = sceneMousePt.Y - (pts[2].Y - pts[1].Y) / 2f;
            Point scenePt = new Point(scenePtX, scenePtY);

            Point deltaPt = GetDeltaPtWhenRevisePointByGrid(scenePt);
            // The mouse point moves by the same offset that snaps the corner, so the whole shape
            // lands on the grid.
            if (deltaPt != ExtendClass.EmptyPoint)
            {
                return new Point(sceneMousePt.X + deltaPt.X, sceneMousePt.Y + deltaPt.Y);
            }

            return sceneMousePt;
        }
        else
        {
            // A shape with no points returns EmptyPoint instead of the mouse point, and callers
            // can test for that.
            return ExtendClass.EmptyPoint;
        }
    }
    /// <summary>
    /// Draws nothing unless ShowGrid is set. The bordered variants cover only the display area,
    /// while the others also cover the margin and the control's size.
    /// </summary>
    internal void DrawGrid(DrawingContext context)
    {
        if (!ShowGrid) return;

        if (ShowBorder)
        {
            DrawHorGrid(context, this.GridPen);
            DrawVerGrid(context, this.GridPen);
        }
        else
        {
            DrawHorGridWhenNoBorder(context, this.GridPen);
            DrawVerGridWhenNoBorder(context, this.GridPen);
        }
    }

    /// <summary>
    /// 绘制水平直线系列
    /// </summary>
    /// <param name="g"></param>
    /// <param name="pen"></param>
    private void DrawHorGrid(DrawingContext g, Pen pen)
    {
        // Integer division. For example, DisplayHeight 600 with GridSize 10 gives 60 before the
        // division by m_minCount. Rows start at i = 1, and j < maxX leaves out the last column.
        int maxY = DisplayHeight / GridSize / m_minCount;
        int maxX = DisplayWidth / GridSize;
        int x = 0, y = 0;
        for (int i = 1; i <= maxY; i++)//i为行
        {
            y = i * GridSize * m_minCount;
            for (int j = 1; j < maxX; j++)//j 为列
            {
                x = j * GridSize;
                Point pt = GetDiagramPtByScenePt(new Point(x, y));
                Point leftPt, rightPt;
                // Every fifth column gets a 2-unit tick from −1 to +1. Other columns get a 1-unit
                // dot.
                if ((j % 5) == 0)
                {
                    leftPt = new Point(pt.X - 1, pt.Y);
                    rightPt = new Point(pt.X + 1, pt.Y);
                }
                else
                {
                    leftPt = new Point(pt.X, pt.Y);
                    rightPt = new Point(pt.X + 1, pt.Y);
                }
                g.DrawLine(pen, leftPt, rightPt);
            }
        }
    }
    /// <summary>
    /// 绘制垂直直线系列
    /// </summary>
    /// <param name="g"></param>
    /// <param name="pen"></param>
    private void DrawVerGrid(DrawingContext g, Pen pen)
    {
        int x = 0, y = 0;
        int maxy = DisplayHeight / GridSize;
        int maxX = DisplayWidth / GridSize / m_minCount;
        for (int i = 1; i <= maxX; i++)//i为行
        {
            x = i * GridSize * m_minCount;
            for (int j = 1; j < maxy; j++)//j 为列
            {
                y = j * GridSize;
                Point pt = GetDiagramPtByScenePt(new Point(x, y));
                Point leftPt, rightPt;
                if ((j % 5) == 0)
                {
                    leftPt = new Point(pt.X, pt.Y - 1);
                    rightPt = new Point(pt.X, pt.Y + 1);
                }
                else
                {
                    leftPt = new Point(pt.X, pt.Y);
                    rightPt = new Point(pt.X, pt.Y + 1);
                }

                g.DrawLine(pen, leftPt, rightPt);
            }
        }
    }
    /// <summary>
    /// 绘制水平直线系列
    /// </summary>
    /// <param name="g"></param>
    /// <param name="pen"></param>
    private void DrawHorGridWhenNoBorder(DrawingContext g, Pen pen)
    {
        int x = 0, y = 0;
        // The larger of the display plus its margin and the control's own size is covered, so the
        // grid fills the visible control.
        int displayHeight = Convert.ToInt32(Math.Max(DisplayHeight + DisMargin.ToBottom, this.Height));
        int displayWidth = Convert.ToInt32(Math.Max(DisplayWidth + DisMargin.ToRight, this.Width));

        // Ceiling with loops starting at 0 adds a partial final step. For example, 605 / 10 gives
        // 61 columns, at 0..600.
        int maxRow = (int)Math.Ceiling(1f * displayHeight / GridSize / m_minCount);
        int maxCol = (int)Math.Ceiling(1f * displayWidth / GridSize);
        for (int i = 0; i <= maxRow; i++)//i为行
        {
            y = i * GridSize * m_minCount;
            for (int j = 0; j < maxCol; j++)//j 为列
            {
                x = j * GridSize;
                Point pt = GetDiagramPtByScenePt(new Point(x, y));
                Point leftPt, rightPt;
                if ((j % 5) == 0)
                {
                    leftPt = new Point(pt.X - 1, pt.Y);
                    rightPt = new Point(pt.X + 1, pt.Y);
                }
                else
                {
                    leftPt = new Point(pt.X, pt.Y);
                    rightPt = new Point(pt.X + 1, pt.Y);
                }
                g.DrawLine(pen, leftPt, rightPt);
            }
        }
    }
    
    /// <summary>
    /// 绘制垂直直线系列
    /// </summary>
    /// <param name="g"></param>
    /// <param name="pen"></param>
    private void DrawVerGridWhenNoBorder(DrawingContext g, Pen pen)
    {
        int x = 0, y = 0;
        int displayHeight = Convert.ToInt32(Math.Max(DisplayHeight + DisMargin.ToBottom, this.Height));
        int displayWidth = Convert.ToInt32(Math.Max(DisplayWidth + DisMargin.ToRight, this.Width));
        int maxRow = (int)Math.Ceiling(1f * displayHeight / GridSize);
        // This mirrors the horizontal version with the axes swapped. Columns are spaced GridSize
        // times m_minCount apart, and rows are GridSize apart.
        int maxCol = (int)Math.Ceiling(1f * displayWidth / GridSize / m_minCount);
        for (int i = 0; i <= maxCol; i++)//i为列
        {
            x = i * GridSize * m_minCount;
            for (int j = 0; j < maxRow; j++)//j 为行
            {
                y = j * GridSize;
                Point pt = GetDiagramPtByScenePt(new Point(x, y));
                Point leftPt, rightPt;
                if ((j % 5) == 0)
                {
                    leftPt = new Point(pt.X, pt.Y - 1);
                    rightPt = new Point(pt.X, pt.Y + 1);
                }
                else
                {
                    leftPt = new Point(pt.X, pt.Y);
                    rightPt = new Point(pt.X, pt.Y + 1);
                }

                g.DrawLine(pen, leftPt, rightPt);
            }
        }
    }
    public CommandManger CommandManger
    {
        get
        {
            // Created on first access, with its two events subscribed once at that point.
            if (m_manager == null)
            {
                m_manager = new CommandManger(this);
                m_manager.CommandAdded += CommandAdd;
                m_manager.CommandsExecuted += CommandExcute;
            }
            return m_manager;
        }
    }

    /// <summary>
    /// 当命令被添加到管理器时触发
    /// </summary>
    /// <param name="cmd"></param>
    private void CommandAdd(ICommand cmd)
    {
        var list = new List<IElement>();
        // For an aggregated command, the operated elements of every sub-command are gathered.
        // Nulls and duplicates are dropped.
        if (cmd is AggregatedCommand agg)
        {
            foreach (var item in agg.Commands)
            {
                foreach (var ele in item.GetOperElement())
                {
                    if (ele != null && !list.Contains(ele))
                    {
                        list.Add(ele);
                    }
                }
            }
        }
        else
        {
            foreach (var ele in cmd.GetOperElement())
            {
                if (ele != null && !list.Contains(ele))
                {
                    list.Add(ele);
                }
            }
        }

        // Modification is reported only when at least one element was collected.
        if (list.Count > 0)
        {
            OnModifiedElement(list.ToArray());
        }
    }

    /// <summary>
    /// 当命令被执行时触发
    /// </summary>
    /// <param name="cmd"></param>
    private void CommandExcute(ICommand cmd)
    {
    }


    public void ClearCommand()
    {
        // Going through the property creates the manager first if it does not exist yet.
        this.CommandManger.Clear();
    }
    /// <summary>
    /// 设置文本参数
    /// </summary>
    /// <param name="textMeta"></param>
    private void SetTextMetaStyleByTemplate(IElement owner, ITextMeta textMeta)
    {
        if (CustomizationCache.Template == null)
        {
            return;
        }
        EntityDefinition texMeta = null;
        foreach (EntityDefinition ed in CustomizationCache.Template.Entities)
        {
            // The first template entry whose typeID child equals the owner's TypeID wins. If that
            // entry has no textMeta child, nothing is applied, even when a later entry would
            // match.
            if (ed.Entities.FirstOrDefault(s => s.Name == "typeID" && s.Value == owner.TypeID) != null)
            {
                texMeta = ed.Entities.FirstOrDefault(s => s.Name == "textMeta");
                break;
            }
        }

        if (texMeta != null)
        {
            textMeta.ReadValueFrom(texMeta.Entities, true);
        }
    }
    /// <summary>
    /// 设置元素样式
    /// </summary>
    /// <param name="ele"></param>
    private void SetElementStyleByTemplate(IElement ele)
    {
        if (CustomizationCache.Template == null || ele == null)
        {
            return;
        }
        EntityDefinition shapeProperty = null;
        foreach (EntityDefinition ed in CustomizationCache.Template.Entities)
        {
            if (ed.Entities.FirstOrDefault(s => s.Name == "typeID" && s.Value == ele.TypeID) != null)
            {
                shapeProperty = ed;
                break;
            }
        }

        if (shapeProperty != null)
        {
            // The whole matching entry is read onto the element in template mode. The stereotype
            // conversion only runs after that.
            ele.ReadValueFrom(shapeProperty.Entities, true);
            //给构造型赋值
            //1、通过外部传入的转换规则
            if (!ele.Stereotype.Names.IsEmpty() && GetStereotypeConversion != null)
            {
                // Stereotype names are replaced only when the supplied conversion returns a
                // non-empty result.
                var nesStereotypeNames = GetStereotypeConversion(ele, ele.Stereotype.Names);
                if (nesStereotypeNames.IsNotEmpty())
                {
                    ele.Stereotype.SetStereotype(nesStereotypeNames);
                }
            }
        }
    }

    #region 导入
    public void ImportElementType(string xmlFileName)
    {
        CustomizationCache.ImportElementType(xmlFileName);
    }
    public void ImportTemplate(string xmlFileName)
    {
        CustomizationCache.ImportTemplate(xmlFileName);
    }

    public void ImportElements(string xmlFileName)
    {
        // Reads the single elements node under root, then rebuilds the diagram's elements from it.
        var xmlPath = "/root/elements";
        EntityDefinition.Collection template = Import(xmlFileName, xmlPath);
        ImportElements(template);
    }
    private List<IElement> GetElements(string xmlFileName, string xmlPath)
    {
        List<IElement> eles = new List<IElement>();
        // A missing file, a missing root or a root with no children gives an empty list.
        if (!File.Exists(xmlFileName))
        {
            return eles;
        }
        XmlDocument doc = new XmlDocument();
        doc.Load(xmlFileName);
        XmlNode xn = doc.SelectSingleNode("root");
        if (xn == null || xn.ChildNodes.Count == 0) return eles;

        XmlNodeList xnl = doc.SelectNodes(xmlPath);
        if (xnl == null)
        {
            return eles;
        }

        foreach (XmlElement e in xnl)
        {
            IElement ele = null;
            // Nodes without a non-empty typeID attribute are skipped. Each element is built from
            // the node's full outer XML, and nodes that fail to build are left out.
            if (!string.IsNullOrEmpty(e.GetAttribute("typeID")))
            {
                var typeID = e.Attributes["typeID"]?.Value;
                if (typeID != null) ele = CustomizationCache.CreateElement(typeID, e.OuterXml);
            }
            if (ele != null) eles.Add(ele);
        }
        return eles;
    }

    public void ImportElements(EntityDefinition.Collection entities)
    {
        // Existing elements are cleared first, so an import replaces the current contents instead
        // of merging with them.
        this.ClearElement(false);
        CommonFun.ReadValueFrom(entities, "elements", (ed) =>
        {
            foreach (EntityDefinition e in ed.Entities)
            {
                this.FormElement(e,false);
            }
        });
        // LoadCompleted runs only after every element has been formed and cached, so each call
        // sees the full imported set.
        foreach (var ele in GetAllElement(false))
        {
            ele.LoadCompleted(this);
        }
        this.InvalidateVisual();
    }

    public IElement FormElement(EntityDefinition eleTemplate, bool isTemplate)
    {
        IElement ele = null;
        EntityDefinition element = eleTemplate.Entities.FirstOrDefault(s => s.Name == "typeID");
        EntityDefinition eleDef = eleTemplate.Entities.FirstOrDefault(s => s.Name == "baseTypeID");

        // Entries missing a typeID or baseTypeID are treated as text metas chosen by mapType.
        // Otherwise the element is created from the two type IDs. Null is returned when neither
        // path builds one.
        if (element == null || eleDef == null || string.IsNullOrEmpty(element.Value) || string.IsNullOrEmpty(eleDef.Value))
        {
            EntityDefinition mapType = eleTemplate.Entities.FirstOrDefault(s => s.Name == "mapType");
            if (mapType != null && !string.IsNullOrEmpty(mapType.Value))
            {
                ele = CreateTextMeta(mapType);
                if (ele != null)
                {
                    Deserialize(ele, eleTemplate, isTemplate);
                }
            }
        }
        else
        {
            if (!string.IsNullOrEmpty(element.Value) && !string.IsNullOrEmpty(eleDef.Value))
            {
                ele = CreateElement(element.Value, eleDef.Value);

                if (ele != null)
                {
                    Deserialize(ele, eleTemplate, isTemplate);
                }
            }
        }

        return ele;
    }

    private IElement CreateTextMeta(EntityDefinition mapType)
    {
        IElement ele;
        if (!string.IsNullOrEmpty(mapType.Value))
        {
            // The parsed number selects line-attached, shape-attached or standalone text. Any
            // other value gives null.
            var r = int.TryParse(mapType.Value, out var iMapType);
            var metaType = (MapType)iMapType;
            switch (metaType)
            {
                    case MapType.LineText:
                        ele = CreateElement(typeof(LineAttachText));
                        break;
                    case MapType.ShapeText:
                        ele = CreateElement(typeof(ShapeAttachText));
                        break;
                    case MapType.AloneText:
                        ele = CreateElement(typeof(Model.Text.AloneText));
                        break;
                    default:
                        ele = null;
                        break;
            }
        }
        else ele = null;

        return ele;
    }

    private void Deserialize(IElement ele, EntityDefinition eleTemplate, bool isTemplate)
    {
        if (ele == null) return;
        // Without an id entry the element is neither cached nor filled, and FormElement still
        // returns it.
        EntityDefinition id = eleTemplate.Entities.FirstOrDefault(s => s.Name == "id");
        if (id != null)
        {
            ele.ID = id.Value;
            // The id entry is removed from the caller's template before reading, so it is not read
            // again as an ordinary value.
            eleTemplate.Entities.Remove(id);
            // The element is cached before its values are read.
            AddElementToCache(ele);
            ele.ReadValueFrom(eleTemplate.Entities, isTemplate);
        }
    }

    public void ImportDiagram(string xmlFileName)
    {
        var xmlPath = "/root/diagram";
        EntityDefinition.Collection template = Import(xmlFileName, xmlPath);
        ImportDiagram(template);
    }

    private void ImportDiagram(EntityDefinition.Collection entities)
    {
        // Properties are read onto the diagram itself, followed by a redraw.
        CommonFun.ReadValueFrom(entities, "diagram", (ed) =>
        {
            this.FormDiagramPropertyValue(ed);
        });
        this.InvalidateVisual();
    }

    private void FormDiagramPropertyValue(EntityDefinition digramEntity)
    {
        this.ReadValueFrom(digramEntity.Entities);
    }
    /// <summary>
    /// 导入配置文件
    /// </summary>
    /// <param name="configString"></param>
    public void ImportDiagramConfig(string configString)
    {
        // An empty string imports nothing and leaves IsOperatingUndoCommand unchanged.
        if (string.IsNullOrEmpty(configString))
        {
            return;
        }
        
        // The flag stays raised for the whole import.
        Canvas.Diagram.IsOperatingUndoCommand = true;
        EntityDefinition.Collection template = new EntityDefinition.Collection();
        XmlDocument xmlDoc = CommonFun.CreateDocumentHeader();
        XmlNode xn = xmlDoc.SelectSingleNode("root");
        if (xn == null) return;
        xmlDoc.AppendChild(xn);
        // The string becomes the root's inner XML, and the InnerXml setter throws XmlException on
        // malformed text.
        xn.InnerXml = configString;

        XmlNodeList xnl = xn.ChildNodes;
        if (xnl.Count > 0)
        {
            // Only the first child node is read, and ImportDiagram runs whenever any child exists.
            XmlElement element = xnl[0] as XmlElement;
            if (element != null) CommonFun.FormEntityDefinition(template, element);
            ImportDiagram(template);
        }

        Canvas.Diagram.IsOperatingUndoCommand = false;
    }
    private EntityDefinition.Collection Import(string xmlFileName, string xmlPath)
    {
        EntityDefinition.Collection template = new EntityDefinition.Collection();
        if (!File.Exists(xmlFileName))
        {
            return template;
        }
        XmlDocument doc = new XmlDocument();
        doc.Load(xmlFileName);
        XmlNode xn = doc.SelectSingleNode("root");
        if (xn == null || xn.ChildNodes.Count == 0) return template;

        XmlNodeList xnl = doc.SelectNodes(xmlPath);
        // Only one match for the path is accepted. Zero or several matches give an empty
        // collection.
        if (xnl != null && xnl.Count == 1)
        {
            XmlElement element = xnl[0] as XmlElement;
            if (element != null) CommonFun.FormEntityDefinition(template, element);
        }
        return template;
    }
    #endregion
    #region 导出
    private void ExportElement()
    {

    }
    public void ExportTemplate(string xmlFileName)
    {
        var template = ExportTemplate();
        ExportXML(xmlFileName, template);
    }

    private EntityDefinition ExportTemplate()
    {
        EntityDefinition root = new EntityDefinition("template", "template");

        // Exports only shape, line and standalone text elements. Each becomes an element entry
        // named by its TypeID, with its values written in template mode.
        foreach (var e in GetAllElement(false).Where(s => s is ShapeMeta || s is LineMeta || s is AloneText))
        {
            EntityDefinition ed = new EntityDefinition("element", e.TypeID);
            root.Entities.Add(ed);
            e.WriteValueTo(ed.Entities, true);
        }
        return root;
    }
    #endregion

}
