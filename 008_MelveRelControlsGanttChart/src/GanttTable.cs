/*
 * Draws and drives an editable tree table for a Gantt chart, with header cells, grid lines, row
 * values, fold icons and a selection highlight. Render calls OnDraw, which paints in layers from
 * the column and row rectangles that the GanttTableModel in Table computes when
 * ResetTableRectAndScrollBar or AddColumn asks it to. Pointer handlers divide positions by
 * ZoomLevel and hit test through the model. They then select rows, fold or expand them, drag
 * column widths or open a column editor on double click, and raise the public events. The press
 * position and press hit test are stored on press and read again by the move handler and the
 * double-click check. Columns must be added before rows, or AddRow throws.
 */
#define DEBUG
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Styling;
using Avalonia.Utilities;

using MelveRel.Controls.GanttChart.Common;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;

namespace MelveRel.Controls.GanttChart;

public partial class GanttTable : UserControl
{
    #region 事件
    /// <summary>
    /// 选中时发生的事件
    /// </summary>
    public event Action<GanttRow> SelectedRow;
    /// <summary>
    /// 滚动条改变
    /// </summary>
    public event Action<double> ScrollBarChanged;
    /// <summary>
    /// 节点的折叠， 展开
    /// </summary>
    public event Action<GanttRow> RowExpandShrinkChanged;
    /// <summary>
    /// 单元格值发生改变时发的事件
    /// </summary>
    public event Action<GanttCell> CellValueChanged;
    /// <summary>
    /// 当删除某条记录时发生的事件
    /// </summary>
    public event Action<GanttRow[]> DeletedGanttRows;
    #endregion

    #region 变量
    #region 公共
    /// <summary>
    /// Pointer positions in unzoomed table coordinates. Both handlers divide by ZoomLevel, so the
    /// points can be compared with model rectangles directly. m_movePoint also drives the header
    /// hover highlight.
    /// </summary>
    internal Point m_downPoint;
    internal Point m_movePoint;

    /// <summary>
    /// Hit test results of the last press and the last move. m_downHitTest is kept after release
    /// until the next press. The move handler uses it to keep the press cursor and to continue a
    /// column resize while the left button is held.
    /// </summary>
    internal HitTest m_downHitTest = null;
    internal HitTest m_moveHitTest = null;
    #endregion

    #region 私有
    /// <summary>
    /// 用来计算表格参数的，在第一次访问时创建
    /// </summary>
    private TableParam m_re = null;
    /// <summary>
    /// 用来存储列表相关信息的，在第一次访问时创建
    /// </summary>
    private GanttTableModel m_table = null;

    /// <summary>
    /// Holds the column and the width it had at the moment of the press. A resize adds the total
    /// drag distance to this starting width, so repeated move events do not add up.
    /// </summary>
    private ColumnInfo m_columnInfo = null;

    /// <summary>
    /// Used only by the Size operation: Table recomputes column and row rectangles, Both recomputes
    /// row rectangles only, and any other value recomputes neither.
    /// </summary>
    private GanttPliotType m_pliotType = GanttPliotType.Table;
    /// <summary>
    /// Height of the map header behind MapHeaderHeight. The table's top is this value minus
    /// HeaderRowHeight, so the bottom of the table header lines up with the bottom of the map
    /// header. With 60 and a header row height of 30, the table starts at y 30.
    /// </summary>
    private int m_headerHeight = 60;

    #region 视图
    /// <summary>
    /// Cached ancestor ScrollViewer, filled lazily by the View getter. It stays null while no
    /// ancestor ScrollViewer exists.
    /// </summary>
    private ScrollViewer m_view = null;
    #endregion

    #region 缩放
    /// <summary>
    /// Scale factor used for drawing and for converting pointer positions. 1 means no scaling, and
    /// the ZoomLevel setter clamps it.
    /// </summary>
    private double m_zoomLevel = 1;
    #endregion

    #region 双击事件
    /// <summary>
    /// Time of the previous press on a row. MinValue means the first press can never complete a
    /// double click. m_timeInterval is the window in milliseconds.
    /// </summary>
    private DateTime m_lastPointerPressedTime = DateTime.MinValue;
    private int m_timeInterval = 300;
    #endregion
    #endregion

    #region 缩小与放大
    /// <summary>
    /// 监视器，是否按下ctrl
    /// </summary>
    public bool CtrlDown { get; set; } = false;
    #endregion
    #endregion

    #region 构造函数
    /// <summary>
    /// 构造方法
    /// </summary>
    public GanttTable()
    {
        this.InitializeComponent();
    }

    /// <summary>
    /// Passes isSysDraw as true, so OnDraw skips the extra white fill meant for exported images.
    /// DrawBack still fills the control area.
    /// </summary>
    public override void Render(DrawingContext context)
    {
        OnDraw(context, true);
    }

    /// <summary>
    /// 绘制表格
    /// </summary>
    /// <param name="g"></param>
    private void OnDraw(DrawingContext g, bool isSysDraw)
    {
        // The scale applies to every drawing step below, background included. Pointer positions
        // used for hit testing are divided by the same zoom level.
        var zoomMatrix = Matrix.CreateScale(ZoomLevel, ZoomLevel);
        g.PushTransform(zoomMatrix);

        // Only for image export: paints the whole content size white, so parts beyond the
        // control's Width and Height are not transparent in the bitmap.
        if (!isSysDraw)
        {
            var size = GetDrawSize(false);
            var rect = new Rect(0, 0, size.Width, size.Height);
            g.FillRectangle(Brushes.White, rect);
        }

        // Order matters because later layers paint over earlier ones. The selected-row fill is
        // inset by one unit, so the grid lines drawn before it stay visible.
        DrawBack(g);
        DrawGrid(g);
        DrawTableColumn(g);
        DrawTableRow(g);
    }
    #endregion

    #region 绘画
    /// <summary>
    /// Size used for bitmap export. When isCurrScreen is true it uses the control's Width and
    /// Height, which UpdateControlWidth and AddRow set. Otherwise it uses the right edge of the
    /// last visible column and the bottom of the last visible row, or the header bottom when there
    /// are no rows. With no columns it returns an infinite size.
    /// </summary>
    private Size GetDrawSize(bool isCurrScreen)
    {
        if (Table.Columns.Count == 0) return Size.Infinity;

        double width, height;
        if (isCurrScreen)
        {
            width = Width;
            height = Height;
        }
        else
        {
            var cols = Table.Columns.Where(s => s.Visible).ToArray();
            if (cols.Length > 0)
                width = cols[cols.Length - 1].Rect.Right;
            else
                width = 1;
            if (Table.AllRows.Count == 0)
                height = Table.Columns[0].Rect.Bottom;
            else
                height = Table.VisibleRows[Table.VisibleRows.Count - 1].Rect.Bottom;
           
        }
        return new Size(width, height);
    }

    /// <summary>
    /// 绘制背景
    /// </summary>
    /// <param name="graphics"></param>
    private void DrawBack(DrawingContext graphics)
    {
        // Uses the control's Width and Height properties, not its laid-out Bounds.
        Rect rc = new Rect(0, 0, Width, Height);
        graphics.FillRectangle(Brushes.White, rc);
        
        graphics.DrawRectangle(Param.Pen, rc, 0);


    }
    /// <summary>
    /// 绘制网格
    /// </summary>
    /// <param name="graphics"></param>
    private void DrawGrid(DrawingContext graphics)
    {
        #region 可见结点,可见列宽
        // The header outline is cut to end at the right edge of the last visible column, not at
        // the control width. With no visible column it keeps the full table width.
        var cols = Table.Columns.Where(s => s.Visible).ToArray();
        var headerRc = GetTableHeaderRect();
        if (cols.Length > 0)
            headerRc = headerRc.WithWidth(cols[cols.Length - 1].Rect.Right - headerRc.X);
        #endregion

        #region 绘制大方框

        #region 绘制表头列的外方框
        graphics.DrawRectangle(Param.Pen, headerRc, 0);

        #endregion

        #endregion

        #region 绘制单元格的竖线

        // Each column's Rect is its header cell. A vertical line runs down from the cell's right
        // edge to the bottom of the last visible row's text area. No vertical lines are drawn
        // while there are no visible rows.
        foreach (var col in cols)
        {
            if (!(this.Table.VisibleRows.Count <= 0))
            {
                var p1 = new Point(col.Rect.Right, col.Rect.Top);
                var p2 = new Point(p1.X, this.Table.VisibleRows[this.Table.VisibleRows.Count - 1].TextRect.Bottom);
                graphics.DrawLine(Param.Pen, p1, p2);
            }
        }
        #endregion

        #region 绘制单元格的横线
        // One horizontal line along the bottom of each visible row, from the row's left edge to
        // the right edge of the last visible column.
        foreach (var row in Table.VisibleRows)
        {
            if (cols.Length > 0)
            {
                var p1 = new Point(row.Rect.X, row.Rect.Bottom);
                var p2 = new Point(cols[cols.Length - 1].Rect.Right, p1.Y);
                graphics.DrawLine(Param.Pen, p1, p2);
            }
        }
        #endregion
    }

    /// <summary>
    /// Header text cells start at x and move right by each column's width rounded to an integer.
    /// Column j therefore starts at the sum of the rounded widths before it, not at col.Rect.X.
    /// </summary>
    private void DrawTableColumn(DrawingContext graphics)
    {
        #region 客户端表头Rect
        var headerRc = GetTableHeaderRect();
        #endregion

        var re = Param;
        double x = headerRc.X;
        var cols = Table.Columns.Where(s => s.Visible).ToArray();
        for (int j = 0; j < cols.Length; j++)
        {
            var col = cols[j];
            #region 绘制鼠标Hover
            if (m_moveHitTest != null)
            {
                // Highlights a header cell only when the current move hit is a column header and
                // the unzoomed move point lies inside this column's rectangle.
                if (m_moveHitTest.Code == HitTestCode.ColumnHeader && col.Rect.Contains(m_movePoint))
                {
                    var rc = col.Rect;
                    // The width is rounded, then shrunk by one unit on every side, so the header
                    // borders stay visible over the fill.
                    rc = rc.WithWidth(Convert.ToInt32(rc.Width));
                    rc = rc.Inflate(-1);
                    graphics.FillRectangle(Param.SelectedBrush, rc);
                }
            }
            #endregion

            #region 绘制列名称
            var rcText = new Rect(x, headerRc.Y, Convert.ToInt32(col.Width), re.HeaderRowHeight);
            var ft = new FormattedText(col.Name,
                CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                new Typeface(re.FontName, FontStyle.Normal, FontWeight.Normal, FontStretch.Normal),
                re.FontSize,
                re.FontBrush)
            {
                TextAlignment = TextAlignment.Left,
                Trimming = TextTrimming.CharacterEllipsis
            };

            double singleRowHeight = ft.Height;

            // The text is centred first. For a width of 100 and text width 60, textX is X+20. If
            // centring would start left of X+TextToEdge, the text is left-aligned there instead.
            // It is then limited to the width minus both margins and to one line, so it is cut
            // with an ellipsis rather than wrapped. Example: width 100, text 120, TextToEdge 5
            // gives textX of X-10, so X+5 and a 90 limit.
            double textX = rcText.X + (rcText.Width - ft.Width) / 2;
            if (textX < rcText.X + Param.TextToEdge)
            {
                textX = rcText.X + Param.TextToEdge;
                double maxWidth = rcText.Width - Param.TextToEdge * 2;
                if (maxWidth > 0)
                {
                    ft.MaxTextWidth = maxWidth;
                    ft.MaxTextHeight = singleRowHeight;
                }
            }

            // Vertical centring uses ft.Height after any limits have been set.
            double textY = rcText.Y + (rcText.Height - ft.Height) / 2;
            graphics.DrawText(ft, new Point(textX, textY));
            x += Convert.ToInt32(col.Width);
            #endregion
        }
    }
    private void DrawTableRow(DrawingContext graphics)
    {


        // Draws each entry of ScreenRows. The overload below also descends into the expanded
        // children of each entry.
        foreach (var row in Table.ScreenRows)
        {
            DrawTableRow(graphics, row);
        }
    }
    /// <summary>
    /// Draws one row: first the selection background, then each visible column's value, then,
    /// recursively, the children if the row is expanded.
    /// </summary>
    private void DrawTableRow(DrawingContext graphics, GanttRow row)
    {
        #region 选中状态的背景颜色
        if (row.IsSelected)
        {
            DrawRowBack(graphics, row);
        }
        #endregion
        var re = Param;
        var cols = Table.Columns.Where(s => s.Visible).ToArray();
        for (int j = 0; j < cols.Length; j++)
        {
            var col = cols[j];
            if (col.IsMain)
            {
                DrawFirstColumn(graphics, row, col, re);
            }
            else
            {
                // Values are looked up by position in the full Columns list, not by visible
                // position. With columns A, B hidden and C, the second visible column C reads
                // row[2].
                int index = Table.Columns.IndexOf(col);
                if (row[index] != null)
                {
                    // The text cell is inset by TextToEdge on both sides. The centring below can
                    // move it in by another TextToEdge.
                    var rcText = new Rect(
                        col.Rect.X + re.TextToEdge,
                        row.Rect.Y,
                        col.Width - 2 * re.TextToEdge,
                        row.Rect.Height
                        );
                    var ft = new FormattedText(row[index].ToString(),
                        CultureInfo.CurrentCulture,
                        FlowDirection.LeftToRight,
                        new Typeface(re.FontName, FontStyle.Normal, FontWeight.Normal, FontStretch.Normal),
                        re.FontSize,
                        re.FontBrush)
                    {
                        TextAlignment = TextAlignment.Left,
                        Trimming = TextTrimming.CharacterEllipsis
                    };

                    double singleRowHeight = ft.Height;

                    double textX = rcText.X + (rcText.Width - ft.Width) / 2;
                    if (textX < rcText.X + Param.TextToEdge)
                    {
                        textX = rcText.X + Param.TextToEdge;
                        double maxWidth = rcText.Width - Param.TextToEdge * 2;
                        // The width limit is set only when room remains after the margins. The
                        // one-line height limit applies either way.
                        if (maxWidth > 0)
                            ft.MaxTextWidth = maxWidth;
                        ft.MaxTextHeight = singleRowHeight;
                    }

                    double textY = rcText.Y + (rcText.Height - ft.Height) / 2;

                    graphics.DrawText(ft, new Point(textX, textY));
                }
            }
        }
        // Children are drawn only while their parent is expanded. The recursion is depth-first, so
        // each subtree is painted right after its parent.
        if (row.Rows.Count > 0 && row.IsExpand)
        {
            foreach (var item in row.Rows)
            {
                DrawTableRow(graphics, item);
            }
        }
    }

    /// <summary>
    /// 绘制选中的效果
    /// </summary>
    /// <param name="graphics"></param>
    /// <param name="row"></param>
    private void DrawRowBack(DrawingContext graphics, GanttRow row)
    {
        // Shrinks the row rectangle by one unit on every side, so the grid lines around a selected
        // row stay visible.
        var rect = row.Rect;
        rect = rect.Inflate(-1);
        graphics.FillRectangle(Param.SelectedBrush, rect);
    }
    /// <summary>
    /// 专门绘制第一列的表格
    /// </summary>
    /// <param name="graphics"></param>
    /// <param name="row"></param>
    /// <param name="col"></param>
    /// <param name="re"></param>
    private void DrawFirstColumn(DrawingContext graphics, GanttRow row, GanttColumn col, TableParam re)
    {
        // Lays out the main column from left to right with the cursor x: fold icon, then the
        // optional row image, then the text, starting at the row's TextRect.X.
        var rc = row.TextRect;
        var rcImg = new Rect(col.Rect.X, rc.Y, col.Width, rc.Height);
        double x = rc.X;

        // The fold icon is drawn only for non-leaf rows and only when both icons are set. Its
        // vertical position and the advance use ExpandImage's size, whichever icon is drawn.
        // Example: row height 24 and icon height 16 give y = rc.Y + 4.
        if (!row.IsLeaf && Table.ExpandImage != null && Table.ShrinkImage != null)
        {
            x += re.ImageToEdge;
            double y = rc.Y + Convert.ToInt32((rc.Height - Table.ExpandImage.Size.Height) / 2);
            var img = row.IsExpand ? Table.ExpandImage : Table.ShrinkImage;
            var targetRc = new Rect(x, y,
                Convert.ToInt32(img.Size.Width),
                Convert.ToInt32(img.Size.Height)
                );
            graphics.DrawImage(img, new Rect(0, 0, img.Size.Width, img.Size.Height), targetRc);
            x += Convert.ToInt32(Table.ExpandImage.Size.Width);
        }
        // Remembers the row image's width so the text rectangle can be narrowed by it.
        int imageWidth = 0;
        if (Param.IsDrawImage && row.Image != null)
        {
            x += re.ImageToEdge;
            double y = rc.Y + Convert.ToInt32((rc.Height - row.Image.Size.Height) / 2);
            var targetRc = new Rect(x, y, Convert.ToInt32(row.Image.Size.Width), Convert.ToInt32(row.Image.Size.Height));
            graphics.DrawImage(row.Image, new Rect(0, 0, row.Image.Size.Width, row.Image.Size.Height), targetRc);
            imageWidth = Convert.ToInt32(row.Image.Size.Width);
            x += imageWidth;
        }
        x += re.TextToEdge;
        // The main column always shows row[0], whatever the main column's position in Columns.
        if (row[0] != null)
        {
            // The text width is the column width minus the row image width. LogicValueToCoordValue
            // returns its input unchanged.
            var rcText = new Rect(x, rc.Top, LogicValueToCoordValue(col.Rect.Width) - imageWidth, rc.Height);
            var ft = new FormattedText(row[0].ToString(),
                CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                new Typeface(re.FontName, FontStyle.Normal, FontWeight.Normal, FontStretch.Normal),
                re.FontSize,
                re.FontBrush)
            {
                TextAlignment = TextAlignment.Left,
                Trimming = TextTrimming.CharacterEllipsis
            };

            double singleRowHeight = ft.Height;

            double textX = rcText.X + (rcText.Width - ft.Width) / 2;
            if (textX < rcText.X + Param.TextToEdge)
            {
                textX = rcText.X + Param.TextToEdge;
                double maxWidth = rcText.Width - Param.TextToEdge * 2;
                if (maxWidth > 0)
                    ft.MaxTextWidth = maxWidth;
                ft.MaxTextHeight = singleRowHeight;
            }

            double textY = rcText.Y + (rcText.Height - ft.Height) / 2;
            // The text is drawn at the layout cursor x, not at textX. Main-column text is
            // therefore always left-aligned after the icons, and the centring above only decides
            // the width and height limits.
            graphics.DrawText(ft, new Point(x, textY));
        }
    }
    #endregion

    #region 事件响应
    /// <summary>
    /// Handles a press. It divides the position by ZoomLevel, stores it and its hit test, and acts
    /// on a row or a column header. Example: a press at x 150 with zoom 1.5 becomes x 100 in table
    /// coordinates.
    /// </summary>
    protected override void OnPointerPressed(PointerPressedEventArgs e)
    {
        this.Focus();

        var downPos = e.GetPosition(this);
        m_downPoint = new Point(downPos.X / ZoomLevel, downPos.Y / ZoomLevel);
        m_downHitTest = OnHitTest(m_downPoint);

        if (m_downHitTest != null)
        {
            // 关闭所Visible 为true的编辑器
            foreach (var col in Table.Columns)
            {
                // Any press that hits something first hides the editor of every column, so an open
                // editor closes before the click is handled.
                col.Editor?.SetHide();
            }

            // 如果点的是行
            var row = m_downHitTest.Tag as GanttRow;
            if (row != null)
            {
                MouseDownRow(row, m_downHitTest.Code);
            }
            else
            {
                // 如果点的是列头
                var col = m_downHitTest.Tag as GanttColumn;
                if (col != null)
                {
                    // Any hit whose Tag is a column stores that column and its current width. This
                    // is the starting point for a resize drag in OnPointerMoved.
                    m_columnInfo = new ColumnInfo(col, col.Width);
                }
            }
        }
        else
        {
            // 取消选中行
            SetSelectedRow(null);
            SelectedRow?.Invoke(null);
        }
    }
    /// <summary>
    /// 处理在行上按下鼠标
    /// </summary>
    /// <param name="row"></param>
    /// <param name="code"></param>
    private void MouseDownRow(GanttRow row, HitTestCode code)
    {
        // 鼠标点击到行表格
        if (code == HitTestCode.Row)
        {
            // On a row body press, the row is selected before the double-click check. When the
            // press completes a double click, the method returns early, so SelectedRow is not
            // raised for that second press.
            RowSelected(row);
            // 添加双击事件
            if (AddDoubleClickedEvent(row))
                return;

            // 行的是否选中事件
            if (SelectedRow != null)
                SelectedRow(row);
        }
        // 鼠标点击到行的折叠图标
        else if (code == HitTestCode.RowFold)
        {
            // A press on the fold icon flips the row's state and recomputes layout before
            // RowExpandShrinkChanged is raised. Handlers therefore see the new layout.
            ExpandOrShrinkRow(row);
            if (RowExpandShrinkChanged != null)
                RowExpandShrinkChanged(row);
        }
    }
    /// <summary>
    /// 设置选中行
    /// </summary>
    /// <param name="row"></param>
    private void RowSelected(GanttRow row)
    {
        // Clears the previous selection first, so at most one row is selected after this call.
        Table.RemoveSelectedRow();
        row.IsSelected = true;
        InvalidateVisual();
    }
    /// <summary>
    /// 扩展或收起行
    /// </summary>
    /// <param name="row"></param>
    private void ExpandOrShrinkRow(GanttRow row)
    {
        // RowFold clears the visible and on-screen row lists and recomputes row rectangles only,
        // because column widths do not change.
        row.IsExpand = !row.IsExpand;
        ResetTableRectAndScrollBar(OperType.RowFold);
    }
    /// <summary>
    /// With no button held, the cursor follows the current hover hit. With a button held, it keeps
    /// the cursor of the press hit, so a resize cursor remains while the pointer drifts off the
    /// split line.
    /// </summary>
    protected override void OnPointerMoved(PointerEventArgs e)
    {
        var movePos = e.GetPosition(this);
        m_movePoint = new Point(movePos.X / ZoomLevel, movePos.Y / ZoomLevel);
        m_moveHitTest = OnHitTest(m_movePoint);

        var point = e.GetCurrentPoint(this);
        bool leftPress = point.Properties.IsLeftButtonPressed;
        bool rightPress = point.Properties.IsRightButtonPressed;
        bool middlePress = point.Properties.IsMiddleButtonPressed;

        if (m_moveHitTest != null)
        {
            if (!leftPress && !rightPress && !middlePress)
                Cursor = m_moveHitTest.HoverCursor;
            else if (m_downHitTest != null)
                Cursor = m_downHitTest.HoverCursor;

            // Repaints on every move over a header, because DrawTableColumn draws the hover fill
            // from m_movePoint.
            if (m_moveHitTest.Code == HitTestCode.ColumnHeader)
                InvalidateVisual();
        }
        else
        {
            // 标题栏恢复普通样式
            Cursor = Cursor.Default;
        }

        if (leftPress && m_downHitTest != null)
        {
            #region 鼠标左键按下处理
            // A resize needs the left button held, a press that hit a column split line, and
            // m_columnInfo recorded for that same column. Example: starting width 100 and a press
            // at x 300: moving to 340 gives 140, and moving to 200 gives 0, which is raised to
            // MinWidth.
            if (m_downHitTest.Code == HitTestCode.ColumnSplitLine)
            {
                var col = m_downHitTest.Tag as GanttColumn;
                if (col != null)
                {
                    if (this.m_columnInfo != null && this.m_columnInfo.Colulmn == col)
                    {
                        double newWidth = m_columnInfo.Width + (m_movePoint.X - m_downPoint.X);
                        if (newWidth < m_columnInfo.Colulmn.MinWidth)
                            newWidth = m_columnInfo.Colulmn.MinWidth;
                        m_columnInfo.Colulmn.Width = newWidth;
                        // ColumlSplit recomputes column and row rectangles and the control width,
                        // then repaints.
                        ResetTableRectAndScrollBar(OperType.ColumlSplit);
                    }
                }
            }
            #endregion
        }
    }

    protected override void OnPointerReleased(PointerReleasedEventArgs e)
    {
        base.OnPointerReleased(e);
    }

    /// <summary>
    /// Changes the zoom by 0.1 per wheel notch, up for a positive delta and down for a negative
    /// one, within 0.3 to 3. At 2.95 a step up gives 3.05, which the setter clamps to 3. Only a
    /// repaint follows, because the scale is applied while drawing and the layout rectangles stay
    /// unscaled.
    /// </summary>
    public void ZoomInOut(PointerWheelEventArgs e)
    {
        if (e.Delta.Y > 0 && ZoomLevel < 3)
        {
            ZoomLevel += 0.1f;
            InvalidateVisual();
        }
        else if (e.Delta.Y < 0 && ZoomLevel > 0.3f)
        {
            ZoomLevel -= 0.1f;
            InvalidateVisual();
        }

    }
    #endregion

    #region 双击事件
    /// <summary>
    /// 添加双击事件，时间间隔在 m_timeInterval以内为可能有效的双击匹配成双击事件  
    /// </summary>
    /// <param name="row">行</param>
    /// <returns></returns>
    private bool AddDoubleClickedEvent(GanttRow row)
    {
        // Compares this press with the previous row press. Under m_timeInterval milliseconds, for
        // example 250 against 300, it opens the editor for the column under the press and reports
        // a double click. The previous press may have been on another row. The timestamp is
        // updated on every call, so a third quick press counts again.
        var bRt = false;
        var downTime = DateTime.Now;
        if ((downTime - m_lastPointerPressedTime).TotalMilliseconds < m_timeInterval)
        {
            var col = Table.GetGanttColumn(m_downPoint.X);
            if (col != null)
            {
                OnDoubleClicked(row, col);
                bRt = true;
            }
        }
        m_lastPointerPressedTime = downTime;
        return bRt;
    }

    protected void OnDoubleClicked(GanttRow row, GanttColumn col)
    {
        // Opens the column's editor only when the column has one and the press did not hit the
        // fold icon.
        if (col.Editor != null && m_downHitTest != null)
            if (m_downHitTest.Code != HitTestCode.RowFold)
                col.Editor.SetEditObject(row, col);
    }
    #endregion

    #region 计算坐标
    /// <summary>
    /// 表格的区域
    /// </summary>
    /// <returns></returns>
    internal Rect GetTableRect()
    {
        // The table spans the laid-out width from x 0 and starts at MapHeaderHeight minus
        // HeaderRowHeight. Inside a ScrollViewer the height is the viewport height; otherwise it
        // is the laid-out height minus that top.
        var x = 0;
        // 表格起始位置：map表头高度减去表格表头高度
        var y = (MapHeaderHeight - Param.HeaderRowHeight);
        // The laid-out size (Bounds): Width and Height stay NaN unless set, and Width never is.
        var w = Bounds.Width;
        var h = View == null ? (Bounds.Height - y) : View.Viewport.Height;
        return new Rect(x, y, w, h);
    }
    /// <summary>
    /// 表头的矩形区域
    /// </summary>
    /// <returns></returns>
    internal Rect GetTableHeaderRect()
    {
        var rc = GetTableRect();
        return new Rect(rc.X, rc.Y, rc.Width, Param.HeaderRowHeight);
    }
    /// <summary>
    /// 表格身体矩形区域（除去表头矩形区域） 
    /// </summary>
    /// <returns></returns>
    internal Rect GetTableBodyRect()
    {
        // The body starts below the header and moves up with the vertical scroll offset until it
        // reaches 0. With the header bottom at 60, an offset of 20 gives y 40 and an offset of 80
        // gives y 0. The y value is truncated to an integer.
        var rcTbl = GetTableRect();
        double y = rcTbl.Y + Param.HeaderRowHeight;
        if (View?.Offset.Y > 0)
        {
            if (rcTbl.Y + Param.HeaderRowHeight > View.Offset.Y)
            {
                y -= View.Offset.Y;
            }
            else
            {
                y = 0;
            }

        }

        return new Rect(rcTbl.X, (int)y, rcTbl.Width, rcTbl.Height - Param.HeaderRowHeight);
    }
    /// <summary>
    /// X客户端坐标，转逻辑坐标
    /// </summary>
    /// <param name="coordX"></param>
    /// <returns></returns>
    internal double CoordXToLogicX(double coordX)
    {
        // Client-to-logic conversions only add or subtract the ScrollViewer offset. Zoom is not
        // part of them; the pointer handlers divide by ZoomLevel separately.
        double offsetX = View == null ? 0 : View.Offset.X;
        return offsetX + coordX;
    }

    /// <summary>
    /// X逻辑坐标，转客户端坐标
    /// </summary>
    /// <param name="logicX"></param>
    /// <returns></returns>
    internal double LogicXToCoordX(double logicX)
    {
        double coordX = logicX;
        if (View != null)
            coordX -= View.Offset.X;
        return coordX;
    }

    /// <summary>
    /// 逻辑值(如宽度)转坐标值
    /// </summary>
    /// <param name="logicValue"></param>
    /// <returns></returns>
    internal double LogicValueToCoordValue(double logicValue)
    {
        // Widths and heights are the same in both spaces, so this and the reverse conversion
        // return their input.
        double coordValue = logicValue;
        return coordValue;
    }

    /// <summary>
    /// 坐标值(如宽度)转逻辑值
    /// </summary>
    /// <param name="coordValue"></param>
    /// <returns></returns>
    internal double CoordValueToLogicValue(double coordValue)
    {
        double logicValue = coordValue;
        return logicValue;
    }

    /// <summary>
    /// Y客户端坐标，转逻辑坐标
    /// </summary>
    /// <param name="coordY"></param>
    /// <returns></returns>
    internal double CoordYToLogicY(double coordY)
    {
        double offsetY = (View == null) ? 0 : View.Offset.Y;
        return offsetY + coordY;
    }

    /// <summary>
    /// Y逻辑坐标，转客户端坐标
    /// </summary>
    /// <param name="logicY"></param>
    /// <returns></returns>
    internal double LogicYToCoordY(double logicY)
    {
        double coordY = logicY;
        if (View != null)
            coordY -= View.Offset.Y;
        return coordY;
    }

    /// <summary>
    /// 客户端坐标转逻辑坐标
    /// </summary>
    /// <param name="coordPt"></param>
    /// <returns></returns>
    internal Point CoordPtToLogicPt(Point coordPt)
    {
        return new Point(CoordXToLogicX(coordPt.X), CoordYToLogicY(coordPt.Y));
    }

    /// <summary>
    /// 逻辑点坐标转客户端绘图坐标
    /// </summary>
    /// <param name="logicPt"></param>
    /// <returns></returns>
    internal Point LogicPtToCoordPt(Point logicPt)
    {
        return new Point(LogicXToCoordX(logicPt.X), LogicYToCoordY(logicPt.Y));
    }

    /// <summary>
    /// 多个客户端坐标点转换成逻辑坐标
    /// </summary>
    /// <param name="coordPs"></param>
    /// <returns></returns>
    internal Point[] CoordPtsToLogicPts(Point[] coordPs)
    {
        // A null or empty input gives an empty array rather than null.
        if (coordPs == null || coordPs.Length == 0)
            return new Point[0];

        var logicPs = new Point[coordPs.Length];
        for (int i = 0; i < coordPs.Length; ++i)
        {
            logicPs[i] = CoordPtToLogicPt(coordPs[i]);
        }

        return logicPs;
    }

    /// <summary>
    /// 多个逻辑坐标点转成客户端坐标
    /// </summary>
    /// <param name="logicPs"></param>
    /// <returns></returns>
    internal Point[] LogicPtsToCoordPts(Point[] logicPs)
    {
        if (logicPs == null || logicPs.Length == 0)
            return new Point[0];

        var coordPs = new Point[logicPs.Length];
        for (int i = 0; i < logicPs.Length; ++i)
        {
            coordPs[i] = LogicPtToCoordPt(logicPs[i]);
        }

        return coordPs;
    }

    /// <summary>
    /// 客户端矩形坐标转逻辑矩形坐标
    /// </summary>
    /// <param name="coordRc"></param>
    /// <returns></returns>
    internal Rect CoordRectToLogicRect(Rect coordRc)
    {
        var logicPt = CoordPtToLogicPt(coordRc.TopLeft);
        // Width and height are rounded with Convert.ToInt32, which rounds halves to even: 2.5
        // becomes 2 and 3.5 becomes 4. Only the corner is shifted by the scroll offset.
        var logicW = Convert.ToInt32(coordRc.Width);
        var logicH = Convert.ToInt32(coordRc.Height);
        return new Rect(logicPt.X, logicPt.Y, logicW, logicH);
    }

    /// <summary>
    /// 逻辑 Rect 转换成 坐标矩形
    /// </summary>
    /// <param name="logicRc"></param>
    /// <returns></returns>
    internal Rect LogicRectToCoordRect(Rect logicRc)
    {
        var coordPt = LogicPtToCoordPt(logicRc.TopLeft);
        var coordW = Convert.ToInt32(logicRc.Width);
        var coordH = Convert.ToInt32(logicRc.Height);
        return new Rect(coordPt.X, coordPt.Y, coordW, coordH);
    }
    #endregion

    #region 表格的整体操作
    /// <summary>
    /// 改变大小
    /// </summary>
    internal void ResetTableRectAndScrollBar(OperType type)
    {
        // Each operation clears the cached row lists its change invalidates and recomputes what is
        // needed. Load clears both lists and recomputes everything. Size clears on-screen rows
        // only. RowFold redoes rows. Split redoes columns and width. ColumlSplit redoes everything
        // without clearing. Zoom clears on-screen rows and redoes everything. None, like every
        // case, ends with a repaint.
        switch (type)
        {
            case OperType.Load:
                {
                    // 重新加载，则更清空所有的记录
                    Table.VisibleRows.Clear();
                    Table.ScreenRows.Clear();
                    SetTableRect(null);
                }
                break;
            case OperType.Size:
                {
                    // 只是改变了表格的大小，但是数据没有变化
                    Table.ScreenRows.Clear();
                    if (m_pliotType == GanttPliotType.Table)
                        SetTableRect(null);
                    else if (m_pliotType == GanttPliotType.Both)
                    {
                        SetTableRect(false);
                    }
                }
                break;
            case OperType.RowFold:
                {
                    Table.VisibleRows.Clear();
                    Table.ScreenRows.Clear();
                    SetTableRect(false);
                }
                break;
            case OperType.Split:
                SetTableRect(true);
                break;
            case OperType.ColumlSplit:
                SetTableRect(null);
                break;
            case OperType.Zoom:
                Table.ScreenRows.Clear();
                SetTableRect(null);
                break;
        }
        InvalidateVisual();
    }
    /// <summary>
    /// 设置表格的区域
    /// </summary>
    /// <param name="hor"></param>
    private void SetTableRect(bool? hor)
    {
        // null recomputes column rectangles, then row rectangles, then the control width. true
        // recomputes columns and width only. false recomputes rows only.
        if (hor != null)
        {
            if (hor == true)
            {
                Table.SetColRect(GetTableHeaderRect());
                UpdateControlWidth();
            }
            else
                Table.SetRowRect(GetTableBodyRect());
        }
        else
        {
            Table.SetColRect(GetTableHeaderRect());
            Table.SetRowRect(GetTableBodyRect());
            UpdateControlWidth();
        }
    }

    /// <summary>
    /// 更新控件宽度以匹配可见列的总宽度
    /// </summary>
    private void UpdateControlWidth()
    {
        // Sets Width to the sum of the visible column widths; for example 120, 80 and 200 give
        // 400. With no columns, Width is left as it was.
        if (Table.Columns.Count > 0)
        {
            var cols = Table.Columns.Where(s => s.Visible).ToArray();
            double totalWidth = cols.Sum(s => s.Width);
            Width = totalWidth;
            
            Debug.WriteLine($"[GanttTable] 更新宽度: 可见列数={cols.Length}, 总列数={Table.Columns.Count}, 总宽度={totalWidth}");
        }
    }

    /// <summary>
    /// 在父节点的树状目录里一路找ScrollViewer
    /// </summary>
    /// <param name="element"></param>
    /// <returns></returns>
    private ScrollViewer GetViewer(Avalonia.StyledElement element)
    {
        // Walks up the logical Parent chain and returns the nearest ancestor ScrollViewer, or null
        // once the chain ends.
        if (element == null)
        {
            return null;
        }
        else if (element.Parent is ScrollViewer)
        {
            return element.Parent as ScrollViewer;
        }
        return GetViewer(element.Parent);
    }
    #endregion

    #region ScrollView
    /// <summary>
    /// 测量控件所需的大小
    /// </summary>
    /// <param name="availableSize"></param>
    protected override Size MeasureOverride(Size availableSize)
    {
        // Returns the base measurement unchanged.
        Size retSz = base.MeasureOverride(availableSize);
        var desiredSize = DesiredSize;
        return retSz;
    }

    protected override Size ArrangeOverride(Size finalSize)
    {

        Size ret = base.ArrangeOverride(finalSize);
        var desiredSize = DesiredSize;
        return ret;
    }
    #endregion

    #region 测试方法
    /// <summary>
    /// Expects a point already divided by ZoomLevel and passes it to the model's hit test
    /// unchanged.
    /// </summary>
    private HitTest OnHitTest(Point screenPt)
    {
        var pt = screenPt;
        var ht = Table.GetHitTest(pt);
        return ht;
    }
    /// <summary>
    /// 设置选中行转台
    /// </summary>
    /// <param name="id">行的ID</param>
    internal void SetSelectedRow(string id)
    {
        // A null or empty id clears the first selected row found and repaints. Otherwise the row
        // with that ID is selected through RowSelected, which clears any other selection. An
        // unknown ID changes nothing.
        if (string.IsNullOrEmpty(id))
        {
            var row1 = Table.AllRows.FirstOrDefault(s => s.IsSelected == true);
            if (row1 != null)
            {
                row1.IsSelected = false;
                InvalidateVisual();
            }
        }
        else
        {
            var row = Table.AllRows.FirstOrDefault(s => s.ID == id);
            if (row != null)
            {
                RowSelected(row);
            }
        }
    }
    /// <summary>
    /// 在单元格值发生改变时发生的事件
    /// </summary>
    /// <param name="row"></param>
    /// <param name="col"></param>
    internal void OnValueChanged(GanttRow row, GanttColumn col)
    {
        // A new GanttCell is created and CellValueChanged raised only when a handler is
        // subscribed.
        if (CellValueChanged != null)
            CellValueChanged(new GanttCell(row, col));
    }

    /// <summary>
    ///  计算判断点是否在线排上
    /// </summary>
    /// <param name="pt"></param>
    /// <param name="p1"></param>
    /// <param name="p2"></param>
    /// <param name="range"></param>
    /// <returns></returns>
    public static bool PtInLine(Point pt, Point p1, Point p2, float range)
    {
        // Uses the triangle inequality. The distances from pt to both ends add up to exactly the
        // segment length when pt lies on the segment, and grow as pt moves away. Example: p1
        // (0,0), p2 (10,0), pt (5,1): each distance is about 5.099, their sum 10.198 against c 10,
        // so it is true for a range of at least about 0.198. Points beyond the ends give larger
        // sums, so this tests the segment, not the infinite line.
        double dX = Math.Abs(pt.X - p1.X);
        double dY = Math.Abs(pt.Y - p1.Y);
        double a = Math.Sqrt(dX * dX + dY * dY);

        dX = Math.Abs(pt.X - p2.X);
        dY = Math.Abs(pt.Y - p2.Y);
        double b = Math.Sqrt(dX * dX + dY * dY);

        dX = Math.Abs(p1.X - p2.X);
        dY = Math.Abs(p1.Y - p2.Y);
        double c = Math.Sqrt(dX * dX + dY * dY);

        if (a + b >= c && a + b <= c + range)
        {
            return true;
        }
        return false;
    }
    #endregion

    #region 事件响应
    /// <summary>
    /// 表格视图响应
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void view_ScrollChanged(object? sender, ScrollChangedEventArgs e)
    {
        // Any scroll clears the on-screen row list. ScrollBarChanged is raised only when the
        // vertical offset changed, and it carries the new vertical offset.
        Table.ScreenRows.Clear();

        if (e.OffsetDelta.Y != 0)
        {
            ScrollBarChanged?.Invoke(View.Offset.Y);
        }
    }
    #endregion

    #region IGanttTable 成员
    public void AddTable(GanttColumn[] columns, GanttRow[] rows)
    {
        // Columns go first because AddRow throws when there are no columns.
        AddColumn(columns);
        AddRow(rows);
    }

    public void AddColumn(params GanttColumn[] columns)
    {
        // Replaces every column and lays out the header at once. Row values are read by column
        // position, so the new column order decides which value each column shows.
        Table.Columns.Clear();
        Table.Columns.AddRange(columns);
        Table.SetColRect(GetTableHeaderRect());
        UpdateControlWidth();
    }

    public void AddRow(GanttRow[] rows)
    {
        // Rows cannot be added before columns.
        if (Table.Columns.Count == 0)
            throw new Exception("还没有列");
        AddRootRow(rows);
        // 控件宽度设置
        Width = Table.Columns.Where(s => s.Visible).Sum(s => s.Width);
        // The height is the visible row count times RowHeight plus three header row heights. For
        // example, 10 rows at 25 with a header of 30 gives 250 + 90 = 340.
        Height = (Table.VisibleRows.Count * Param.RowHeight) + (Param.HeaderRowHeight * 3);
    }
    /// <summary>
    /// 添加根结点（这里的根结点是表格数据的根结点，而非树的根结点）
    /// </summary>
    /// <param name="rows"></param>
    private void AddRootRow(GanttRow[] rows)
    {
        // Builds the tree from a flat array. A row whose PID matches another row's ID is appended
        // to that row's Rows, using the first match. Rows with an empty or unmatched PID become
        // top-level. Example: A (ID 1), B (PID 1), C (PID 9) gives top-level A with child B, and
        // top-level C. AllRows receives every row in array order.
        Table.Rows.Clear();
        Table.AllRows.Clear();
        var nullPRows = new List<GanttRow>();
        for (int i = 0; i < rows.Length; i++)
        {
            if (!string.IsNullOrEmpty(rows[i].PID))
            {
                var row = rows.FirstOrDefault(s => s.ID == rows[i].PID);
                if (row != null)
                    row.Rows.Add(rows[i]);
                else
                    nullPRows.Add(rows[i]);
            }
            else
            {
                nullPRows.Add(rows[i]);
            }
            Table.AllRows.Add(rows[i]);
        }

        foreach (var row in nullPRows)
        {
            Table.Rows.Add(row);
        }
        // Load clears the cached row lists and recomputes all rectangles, so the new tree is laid
        // out from scratch.
        ResetTableRectAndScrollBar(OperType.Load);
    }
    #endregion

    #region 删除某行
    /// <summary>
    /// 根据行的id，删除某行
    /// </summary>
    /// <param name="id"></param>
    public void DeleteRow(string id)
    {
        // Does nothing for an unknown ID. Otherwise it collects the row and all its descendants. A
        // top-level row is removed from Table.Rows; a child row only from its parent's Rows, which
        // takes its subtree with it. Every collected row also leaves AllRows, then layout is
        // rebuilt and DeletedGanttRows receives the collected rows, the deleted row first.
        var row = Table.AllRows.FirstOrDefault(s => s.ID == id);
        if (row == null)
            return;

        var rows = new List<GanttRow>();
        rows.Add(row);
        GetRowAndChildRow(row, rows);

        // 从表格中移除
        if (row.Parent == null)
        {
            foreach (var item in rows)
            {
                Table.Rows.Remove(item);
            }
        }
        else
        {
            row.Parent.Rows.Remove(row);
        }
        foreach (var item in rows)
        {
            Table.AllRows.Remove(item);
        }

        Table.VisibleRows.Clear();
        Table.ScreenRows.Clear();
        ResetTableRectAndScrollBar(OperType.Load);

        DeletedGanttRows?.Invoke(rows.ToArray());
    }

    /// <summary>
    /// 获取pRow 结点和其孩子结点
    /// </summary>
    /// <param name="pRow"></param>
    /// <param name="list"></param>
    private void GetRowAndChildRow(GanttRow pRow, List<GanttRow> list)
    {
        // Appends all direct children first, then descends into each child. For A with children B
        // and C, and B with child D, the list becomes A, B, C, D.
        if (pRow.Rows.Count > 0)
        {
            list.AddRange(pRow.Rows);
            foreach (var item in pRow.Rows)
            {
                if (item.Rows.Count > 0)
                    GetRowAndChildRow(item, list);
            }
        }
    }
    #endregion

    public string GetSelectedID()
    {
        var row = GetSElectedRow();
        if (row != null)
            return row.ID;
        return null;
    }

    public GanttRow GetSElectedRow()
    {
        // Returns the first selected row in AllRows, or null when none is selected.
        return Table.AllRows.FirstOrDefault(s => s.IsSelected == true);
    }

    /// <summary>
    /// 给出所有的行
    /// </summary>
    /// <returns></returns>
    public GanttRow[] GetAllRows()
    {
        return Table.AllRows.ToArray();
    }

    /// <summary>
    /// 给出所有列
    /// </summary>
    /// <returns></returns>
    public GanttColumn[] GetAllColumns()
    {
        return Table.Columns.ToArray();
    }

    /// <summary>
    /// 获取当前图像图片
    /// <para>isCurrScreen 为true，则给出当前屏幕的图片，为false 则给出整个图表控件的截图</para>
    /// </summary>
    /// <param name="isCurrScreen">
    /// true 则给出当前屏幕的截图
    /// false 则表示给出把整个的截图
    /// </param>
    /// <returns></returns>
    public Avalonia.Media.IImage GetImage(bool isCurrScreen)
    {
        // The bitmap's pixel size is the draw size truncated to integers, at the default 96 DPI,
        // so one drawing unit is one pixel before zoom. The current-screen capture draws with the
        // present scroll offset. The full capture scrolls to the origin first.
        var size = GetDrawSize(isCurrScreen);
        var pixelSize = new Avalonia.PixelSize((int)size.Width, (int)size.Height);
        var bitmap = new RenderTargetBitmap(pixelSize);
        using(var context = bitmap.CreateDrawingContext())
        {

            if(isCurrScreen)
                OnDraw(context, false);
            else
                DrawTheWholeImage(context);
        }
        return bitmap;
    }

    private void DrawTheWholeImage(DrawingContext g)
    {
        // Saves the scroll offset, scrolls to the top-left for drawing, then restores it. It needs
        // an ancestor ScrollViewer, because View is used without a null check.
        var offset = View.Offset;
        View.Offset = new Vector(0, 0);
        OnDraw(g, false);
        View.Offset = offset;
    }

    public Avalonia.Media.IImage GetImage(int width, int height)
    {
        // Returns the whole-content capture of GetImage(false).
        var bitmap = GetImage(false);
        return bitmap;
    }


    internal void SetScrollBarValue(double value)
    {
        // Clears the cached row lists, moves the ScrollViewer to the given vertical offset while
        // keeping the horizontal one, and repaints. It needs an ancestor ScrollViewer.
        Table.VisibleRows.Clear();
        Table.ScreenRows.Clear();
        View.Offset = new Vector(View.Offset.X, value);
        InvalidateVisual();
    }

    /// <summary>
    /// Tells ResetTableRectAndScrollBar which caches to clear and which rectangles to recompute.
    /// None matches no case there, so it only repaints.
    /// </summary>
    public enum OperType
    {
        None,
        /// <summary>
        /// 是重新加载文件
        /// </summary>
        Load,
        /// <summary>
        /// 只是改变了控件的大小
        /// </summary>
        Size,
        /// <summary>
        /// 行的折叠
        /// </summary>
        RowFold,
        /// <summary>
        /// 只是拖拽了下侧的拖拽条
        /// </summary>
        Split,
        /// <summary>
        /// 列宽改变
        /// </summary>
        ColumlSplit,
        /// <summary>
        /// 缩放时需要动态改变列
        /// </summary>
        Zoom
    }
    #region 辅助属性

    /// <summary>
    /// map表头高度
    /// </summary>
    internal int MapHeaderHeight
    {
        get
        {
            return m_headerHeight;
        }
        set
        {
            m_headerHeight = value;
        }
    }

    public TableParam Param
    {
        get
        {
            // Created with this control on first access, and the same instance is returned
            // afterwards.
            if (m_re == null)
                m_re = new TableParam(this);
            return m_re;
        }
    }
    public GanttTableModel Table
    {
        get
        {
            // The row and column model, created with this control on first access and reused
            // afterwards.
            if (m_table == null)
                m_table = new GanttTableModel(this);
            return m_table;
        }
    }
    public GanttMap RelationMap { get; set; }

    public bool ReadOnly { get; set; } = false;

    /// <summary>
    /// 水平边框线
    /// </summary>
    public bool ShowHorLine { get; set; }
    #endregion
    private ScrollViewer View
    {
        get
        {
            // The search runs on each access until an ancestor ScrollViewer is found, for example
            // once the control has a parent. After that it is cached, and ScrollChanged is
            // subscribed only at that first success.
            if (m_view == null)
            {
                m_view = GetViewer(this);
                if (m_view != null)
                {
                    m_view.ScrollChanged += view_ScrollChanged;
                }
            }
            return m_view;
        }
    }
    #region 缩小与放大
    /// <summary>
    /// 当前的缩放级别
    /// </summary>
    public double ZoomLevel
    {
        get { return m_zoomLevel; }
        // Clamps to the 0.3 to 3 range: 0.25 becomes 0.3 and 3.2 becomes 3. Only this class can
        // set it, through ZoomInOut.
        private set
        {
            if (value < 0.3f)
                value = 0.3f;
            else if (value > 3)
                value = 3;
            m_zoomLevel = value;
        }
    }
    #endregion
}
