/*
 * Draws a scrollable Gantt chart inside an ancestor ScrollViewer and turns pointer input into
 * selection, progress-time and drag edits of bar items. Bars are kept as a tree whose flattened
 * form is AllBars, and VisibleBars caches the depth-first list of expanded rows. SetBarRect turns
 * VisibleBars into the row and bar rectangles that drawing and hit testing both read, so any
 * change to bars, times or header rows goes through SetRowRectAndScroll before the next draw.
 * Times map to x through StartTime and DayLength and then the horizontal scroll offset, so View
 * must be found before drawing or converting. Render draws background and grid, then header, then
 * bars, each layer painting over the one before.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Media.TextFormatting;
using MelveRel.Controls.GanttChart.Common;
using System.Globalization;
using Avalonia.Diagnostics;

namespace MelveRel.Controls.GanttChart
{
    public partial class GanttMap : UserControl
    {
        /// <summary>
        /// Names the reason passed to SetRowRectAndScroll; every named case there rebuilds
        /// rectangles through SetBarRect, and None matches no case but still leads to a redraw.
        /// </summary>
        public enum OperType
        {
            None,
            Load,
            Size,
            RowFold,
            DragBar,
            Scroll
        }

        #region 内部属性
        private DateTime m_startTime = DateTime.Now;
        private DateTime m_stopTime = DateTime.Now.AddDays(1000);            // 结束时间

        /// <summary>
        /// Bounds of the shaded band DrawMarkRange paints when VisibleMarkRange is on; setting them
        /// does not redraw by itself, the next draw reads them.
        /// </summary>
        public DateTime MarkStartTime { get; set; } = DateTime.Now;   // 标记范围开始时间
        public DateTime MarkEndTime { get; set; } = DateTime.Now.AddDays(20);        // 标记范围结束时间

        private MapParam m_param = null;
        /// <summary>
        /// Created on first read with this control as its owner, so every later read returns the
        /// same instance with its brushes, pens, fonts and sizes.
        /// </summary>
        public MapParam Param
        {
            get
            {
                if(m_param == null)
                    m_param = new MapParam(this);
                return m_param;
            }
        }

        /// <summary>
        /// Origin of the time axis: TimeToLogicX measures every x from this instant, so logical x 0
        /// is StartTime. The setter only stores the value; rectangles and control size follow only
        /// on the next SetRowRectAndScroll or CalcuControlSize.
        /// </summary>
        public DateTime StartTime
        {
            get
            {
                return m_startTime;
            }
            set
            {
                m_startTime = value;
            }
        }

        /// <summary>
        /// End of the time axis: header cells, row rectangles and the whole-range image width stop
        /// here. SetStartStopTime rounds it up to the next midnight before storing it.
        /// </summary>
        public DateTime StopTime
        {
            get
            {
                return m_stopTime;
            }
            set
            {
                m_stopTime = value;
            }
        }
        #endregion

        #region 外部属性
        /// <summary>
        /// Pixels per day before zoom: with the default 50, a span of 2.5 days is 2.5 × 50 = 125
        /// logical units wide, and a drag of 75 units moves a bar by 1.5 days.
        /// </summary>
        private float m_dayLength = 50;                                     // 天长
        private float m_zoom = 1.0f;                                        // 缩放

        private bool m_visibleMarkRange = false;                            // 时间标记范围
        private bool m_markToday = false;                                   // 突出显示今天
        private bool m_visibleDayVerLine = false;                           // 日内虚线
        private bool m_visibleHorGrid = false;                              // 水平网格线

        private bool m_displayYear = true;                                  // 显示年表头
        private bool m_displayMonth = true;                                 // 显示月表头
        private bool m_displayDay = true;                                   // 显示日表头

        public bool VisibleMarkRange
        {
            get
            {
                return m_visibleMarkRange;
            }
            set
            {
                // The redraw is skipped when the value is unchanged; VisibleHorGrid, MarkToday and
                // VisibleDayVerLine follow the same pattern and only invalidate, since they change
                // no layout.
                if (m_visibleMarkRange != value)
                {
                    m_visibleMarkRange = value;
                    InvalidateVisual();
                }
            }
        }

        /// <summary>
        /// Counts the shown header rows, 0 to 3; multiplied by HeaderRowHeight it gives the y where
        /// bar rows begin, the same value GetHeaderHeight and GetHeaderRect compute.
        /// </summary>
        public int RowsCount
        {
            get
            {
                int rows = 0;
                if (DisplayYear)
                    rows++;
                if (DisplayMonth)
                    rows++;
                if (DisplayDay)
                    rows++;

                return rows;
            }
        }

        public bool VisibleHorGrid
        {
            get
            {
                return m_visibleHorGrid;
            }
            set
            {
                if (m_visibleHorGrid != value)
                {
                    m_visibleHorGrid = value;
                    InvalidateVisual();
                }
            }
        }

        /// <summary>
        /// Setting it changes no rectangles and no control size by itself; SetRowRectAndScroll and
        /// CalcuControlSize read it on their next call.
        /// </summary>
        public float DayLength
        {
            get
            {
                return m_dayLength;
            }
            set
            {
                m_dayLength = value;
            }
        }

        public bool DisplayYear
        {
            get
            {
                return m_displayYear;
            }
            set
            {
                if (m_displayYear != value)
                {
                    m_displayYear = value;
                    // Hiding or showing a header row moves every bar row by HeaderRowHeight, so
                    // rectangles are rebuilt here instead of only redrawing.
                    SetRowRectAndScroll(OperType.Load);
                }
            }
        }

        public bool DisplayMonth
        {
            get 
            { 
                return m_displayMonth; 
            }
            set
            {
                if (m_displayMonth != value)
                {
                    m_displayMonth = value;
                    SetRowRectAndScroll(OperType.Load);
                    // Raised after the rectangles are rebuilt, so a handler already sees the new
                    // header layout.
                    if (MonthVisibleChanged != null)
                        MonthVisibleChanged();
                }
            }
        }

        public bool DisplayDay
        {
            get 
            { 
                return m_displayDay;
            }
            set
            {
                if (m_displayDay != value)
                {
                    m_displayDay = value;
                    SetRowRectAndScroll(OperType.Load);
                    if (DayVisbileChanged != null)
                        DayVisbileChanged();
                }
            }
        }

        public bool MarkToday
        {
            get { return m_markToday; }
            set
            {
                if (m_markToday != value)
                {
                    m_markToday = value;
                    InvalidateVisual();
                }
            }
        }

        public bool VisibleDayVerLine
        {
            get { return m_visibleDayVerLine; }
            set
            {
                if (m_visibleDayVerLine != value)
                {
                    m_visibleDayVerLine = value;
                    InvalidateVisual();
                }
            }
        }

        public float ZoomLevel
        {
            get { return m_zoom; }
            set
            {
                if(m_zoom != value)
                {
                    // ZoomLevelChanged fires before Param.SetZoomLevel, and this setter does not
                    // invalidate; ZoomInOut requests the redraw after setting it.
                    m_zoom = value;
                    if (ZoomLevelChanged != null)
                    {
                        ZoomLevelChanged(this, m_zoom);
                    }

                    Param.SetZoomLevel(m_zoom);
                }
            }
        }

        /// <summary>
        /// Every bar of the tree, parents before their subtrees as AddBars lays them out;
        /// selection, lookup by ID and deletion all search this list rather than VisibleBars.
        /// </summary>
        public List<GanttBar> AllBars
        {
            get
            {
                if (m_allBars == null)
                    m_allBars = new List<GanttBar>();

                return m_allBars;
            }
        }

        /// <summary>
        /// Cache of the rows to draw. A null or empty list triggers a rebuild from GetExpandBars,
        /// so callers discard it with Clear(); when no bar qualifies, the rebuild runs again on
        /// every read.
        /// </summary>
        internal List<GanttBar> VisibleBars
        {
            get
            {
                if (m_visibleBars == null || m_visibleBars.Count == 0)
                    m_visibleBars = GetExpandBars();

                return m_visibleBars;
            }
        }

        /// <summary>
        /// Builds the row order depth-first: each parent comes before its children. Collapsed bars
        /// keep their whole subtree out of the list. Bars whose PID is empty or matches no bar
        /// count as roots here.
        /// </summary>
        internal List<GanttBar> GetExpandBars()
        {
            List<GanttBar> list = new List<GanttBar>();

            foreach (var item in AllBars.Where(s => string.IsNullOrEmpty(s.PID) || !AllBars.Any(p => p.ID == s.PID)))
            {
                list.Add(item);
                if (item.IsExpand)
                    FillTreeNodeList(item, list);
            }

            return list;
        }

        /// <summary>
        /// Adds each child right after its parent and, if that child is expanded and has children
        /// of its own, recurses into it before moving on to the next sibling.
        /// </summary>
        private void FillTreeNodeList(GanttBar bar, List<GanttBar> list)
        {
            foreach(var child in bar.Bars)
            {
                list.Add(child);
                if (child.Bars.Count > 0 && child.IsExpand)
                    FillTreeNodeList(child, list);
            }
        }

        /// <summary>
        /// 是否只读
        /// </summary>
        public bool ReadOnly { get; set; }

        private ScrollViewer m_view = null;
        /// <summary>
        /// Looked up on first read by walking up the parents; the ScrollChanged handler is attached
        /// only when a viewer is found, so a miss is retried on later reads. The coordinate
        /// conversions read View.Offset, so the control must sit inside a ScrollViewer before they
        /// run.
        /// </summary>
        private ScrollViewer View
        {
            get
            {
                if(m_view == null)
                {
                    m_view = GetViewer(this);
                    if (m_view != null)
                    {
                        m_view.ScrollChanged += M_view_ScrollChanged;
                    }
                }

                return m_view;
            }
        }

        private void M_view_ScrollChanged(object? sender, ScrollChangedEventArgs e)
        {
            // Only vertical scrolling is forwarded, and with the absolute offset rather than the
            // delta, so a listener can set another view's vertical offset to the same value.
            if(e.OffsetDelta.Y != 0)
            {
                ScrollBarChanged?.Invoke(View.Offset.Y);
            }
        }

        /// <summary>
        /// Returns the nearest ancestor that is a ScrollViewer, or null once the chain of parents
        /// runs out.
        /// </summary>
        private ScrollViewer GetViewer(StyledElement element)
        {
            if (element == null)
                return null;

            ScrollViewer sv = element.Parent as ScrollViewer;
            if (sv != null)
            {
                return sv;
            }
            else
            {
                return GetViewer(element.Parent);
            }
        }

        /// <summary>
        /// 是否按住了Ctrl
        /// </summary>
        public bool CtrlDown { get; set; }
        #endregion

        #region 外部事件
        /// <summary>
        /// Raised with null when a press hits nothing, and with the row's first item when a row is
        /// selected with the pointer.
        /// </summary>
        public event Action<GanttBarItem> SelectedBar;                                          // 选择槽

        public event Action<double> ScrollBarChanged;                                           // 滚动值变化

        /// <summary>
        /// BarStartTimeChanged and BarEndTimeChanged fire on every pointer move during a drag, not
        /// once at release.
        /// </summary>
        public event Action<GanttBarItem, DateTime> BarStartTimeChanged;                        // 槽起始时间改变

        public event Action<GanttBarItem, DateTime> BarEndTimeChanged;                          // 槽结束时间改变

        public event Action<GanttMap, double> ZoomLevelChanged;                                 // 缩放比例改变

        public event Action<GanttBarItem, DateTime> CurrTimeChanged;                            // 中线时间改变

        /// <summary>
        /// Receives the deleted bar together with all its descendants, the deleted bar first.
        /// </summary>
        public event Action<GanttBar[]> DeletedBars;                                            // 删除了Bar

        public event Action MonthVisibleChanged;                                                // 月头显隐改变

        public event Action DayVisbileChanged;                                                  // 日头显隐改变
        #endregion

        #region 内部变量
        private List<GanttBar> m_allBars = null;
        private List<GanttBar> m_visibleBars = null;

        // 按下
        private HitTest m_downHitTest = null;
        // 移动
        private HitTest m_movHitTest = null;
        /// <summary>
        /// Zoom-divided pointer position at press; every drag offset is measured from this point.
        /// </summary>
        private Point m_downPoint = new Point(0, 0);
        /// <summary>
        /// Copy of the pressed item taken at press. Drags set the item's times to the clone's times
        /// plus the current offset, so move events don't build on each other and moving back to the
        /// press point restores the original times.
        /// </summary>
        private GanttBarItem m_cloneBar = null;

        /// <summary>
        /// Last zoom-divided pointer position; header cells that contain it get the SelectedBrush
        /// highlight on the next draw.
        /// </summary>
        private Point m_movePoint = new Point(0, 0);

        // Header cells end at this coordinate: the viewport's right edge on screen, the drawn
        // width in an image.
        private double m_headerWidth = 0;

        /// <summary>
        /// Hit tests hand these out as the hover cursor: Hand over a progress line, SizeWestEast
        /// over a bar edge, SizeAll over a bar body.
        /// </summary>
        public Cursor CursorHand = new Cursor(StandardCursorType.Hand);      // 普通光标
        public Cursor SizeWestEast = new Cursor(StandardCursorType.SizeWestEast);  // 左右
        public Cursor CursorSizeAll = new Cursor(StandardCursorType.SizeAll);   // 十字
        #endregion

        #region 初始化

        public GanttMap()
        {
            InitializeComponent();
        }
        #endregion

        #region 内部绘图
        /// <summary>
        /// UI界面绘图
        /// </summary>
        /// <param name="context"></param>
        public override void Render(DrawingContext context)
        {
            // Screen path: with isSysDraw true, OnDraw uses the control's Width, which
            // CalcuControlSize sets from the time range, and header cells end at the viewport's
            // right edge.
            OnDraw(context, true);
        }

        /// <summary>
        /// 自绘
        /// </summary>
        /// <param name="graphics"></param>
        private void OnDraw(DrawingContext g, bool isSysDraw)
        {
            // Everything after this is drawn in unscaled units and scaled by ZoomLevel here; the
            // pointer handlers divide by the same factor so hit tests compare against the same
            // rectangles.
            var scaleTransform = Matrix.CreateScale(ZoomLevel, ZoomLevel);
            g.PushTransform(scaleTransform);

            double width;
            // Image path: the control-sized area is filled white first so the exported image has a
            // solid background.
            if (!isSysDraw)
            {
                var size = GetDrawSize(true);
                Rect rect = new Rect(0, 0, size.Width, size.Height);
                g.FillRectangle(Brushes.White, rect);
                width = size.Width;
            }
            else
            {
                width = Width;
            }
            // Must be assigned before DrawHeader, because the year, month and day cells read
            // m_headerWidth to find the date where the visible header ends.
            m_headerWidth = isSysDraw && View != null ? View.Viewport.Width : width;
            

            // Order matters: background and grid first, header next, bars last, so each layer
            // paints over the earlier ones.
            DrawBack(g, width);

            DrawHeader(g, width);

            DrawBar(g, width);
        }

        /// <summary>
        /// Whole-range image path, run while the scroll offset is zero: there is no zoom transform,
        /// and width spans StartTime to StopTime.
        /// </summary>
        private void OnDrawAllRange(DrawingContext g)
        {
            Size size = GetDrawSize(false);
            Rect rc = new Rect(0, 0, size.Width, size.Height);
            g.FillRectangle(Brushes.White, rc);
            m_headerWidth = size.Width;

            DrawBack(g, size.Width);
            DrawHeader(g, size.Width);
            DrawBar(g, size.Width);
        }

        #region

        /// <summary>
        /// 画底色
        /// </summary>
        /// <param name="graphics"></param>
        private void DrawBack(DrawingContext graphics, double width)
        {
            // Without a scroll viewer the extent is unknown, so no background, frame or grid is
            // drawn.
            if (View == null)
                return;

            // Fills and frames the scroll extent, the full scrollable content, not only the part
            // shown in the viewport.
            Size size = new Size(View.Extent.Width, View.Extent.Height);

            // Shrunk by one so the frame's right and bottom edges fall inside the extent.
            Rect rc = new Rect(0, 0, size.Width - 1, size.Height - 1);

            graphics.FillRectangle(Brushes.White, rc);

            // 画外框
            graphics.DrawRectangle(Param.Pen, rc);

            int y = this.RowsCount * Param.HeaderRowHeight;
            // This guard keeps the later VisibleBars[Count - 1] lookups from running on an empty
            // list. Mark band, vertical lines and today marker all start at the header's bottom y;
            // day lines replace month lines, the two are never drawn together.
            if (VisibleBars.Count > 0)
            {
                // 画标记范围
                if (VisibleMarkRange)
                    DrawMarkRange(graphics, y);

                // 画日垂直虚线
                if (VisibleDayVerLine)
                    DrawDayVerLine(graphics, y, width);
                else
                    DrawMonthVerLine(graphics, y, width);

                // 画今天
                if (MarkToday)
                    DrawMarkToday(graphics, y);
            }
        }

        /// <summary>
        /// 画表头
        /// </summary>
        /// <param name="graphics"></param>
        private void DrawHeader(DrawingContext graphics, double width)
        {
            // Rows stack top-down in the fixed order year, month, day, each HeaderRowHeight tall,
            // and hidden rows take no space.
            int y = 0;
            if (DisplayYear)
            {
                // 画年
                DrawYear(graphics, y, width);
                y += Param.HeaderRowHeight;
            }

            if (DisplayMonth)
            {
                // 画月
                DrawMonth(graphics, y, width);
                y += Param.HeaderRowHeight;
            }

            if (DisplayDay)
            {
                // 画日
                DrawDays(graphics, y, width);
            }
        }

        /// <summary>
        /// 画年
        /// </summary>
        /// <param name="graphics"></param>
        /// <param name="y"></param>
        private void DrawYear(DrawingContext graphics, double y, double width)
        {
            // Draws every year from the one at the viewport's left edge through the one holding
            // the end date, which is the header-width date capped at StopTime. Example: left edge
            // 2023-11-15 and end 2024-02-10 draw two cells, 2023 and 2024.
            DateTime start = CoordXToDateTime(0);

            DateTime end = GetMinDateTime(m_headerWidth);
                
            for(int i = start.Year; i <= end.Year; i++)
            {
                DrawDrawYear(graphics, y, i, start, width);
            }

            // The horizontal line under this row runs from x 0 to the end date's logical x.
            DrawGridHorLine(graphics, y, end);
        }

        private void DrawDrawYear(DrawingContext graphics, double y, int i, DateTime start, double width)
        {
            double startX, stopX;
            DateTime dt = DateTime.Parse(i + "-01-01");
            DateTime dtStart = CoordXToDateTime(0);
            // The year cell is clamped to the visible part: it starts no earlier than the left
            // edge, and ends no later than the header width (the viewport's right edge on screen)
            // or StopTime.
            dt = dt > dtStart ? dt : dtStart;               // 如果本年开始比起始时间小，取起始时间
            startX = TimeToLogicX(dt);

            DateTime dtNext = DateTime.Parse((i + 1) + "-01-01");
            DateTime dtStop = CoordXToDateTime(m_headerWidth);
            dtNext = dtNext < dtStop ? dtNext : dtStop;     // 如果下一年比结束时间小，取结束时间

            if (dtNext > StopTime)
                dtNext = StopTime;

            stopX = TimeToLogicX(dtNext);
            if (stopX > width)
                stopX = width;

            Rect rc = new Rect(startX, y, stopX - startX, Param.HeaderRowHeight);

            // 如果鼠标移动到了范围内
            if (rc.Contains(m_movePoint))
            {
                // Inset by one unit so the highlight leaves the cell's border lines visible.
                var rect = rc.Inflate(-1);
                graphics.FillRectangle(Param.SelectedBrush, rect);
            }

            var text = new FormattedText(i.ToString() + "年", System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface(Param.FontName), Param.FontSize, Param.FontBrush)
            {
                TextAlignment = TextAlignment.Left,
                Trimming = TextTrimming.CharacterEllipsis
            };

            var textHeight = text.Height;

            // Centres the label; when the centred x would land inside the TextToEdge margin, the
            // text is pinned at the margin and capped to the inner width so CharacterEllipsis
            // trims it. Example: a 30-wide cell, 40-wide text and TextToEdge 2 give a centred x of
            // rc.X - 5, pinned to rc.X + 2 with a 26 maximum width.
            var textX = rc.X + (rc.Width - text.Width) / 2;
            if (textX < rc.X + Param.TextToEdge)
            {
                textX = rc.X + Param.TextToEdge;
                var maxWidth = rc.Width - Param.TextToEdge * 2;
                if (maxWidth > 0)
                    text.MaxTextWidth = maxWidth;

                // Capping the height at one line's measured height keeps the trimmed label on a
                // single line instead of wrapping.
                text.MaxTextHeight = textHeight;
            }

            var textY = rc.Y + (rc.Height - text.Height) / 2;

            graphics.DrawText(text, new Point(textX, textY));

            // 画右线
            if (stopX != width)
            {
                // Reached only when the cell was not clamped to the drawing width, so the cell cut
                // off at the right edge gets no border line there.
                Point pt = new Point(stopX, y);
                Point pt2 = new Point(pt.X, y + Param.HeaderRowHeight);
                graphics.DrawLine(Param.Pen, pt, pt2);
            }
        }

        /// <summary>
        /// 画月
        /// </summary>
        /// <param name="graphics"></param>
        /// <param name="y"></param>
        private void DrawMonth(DrawingContext graphics, double y, double width)
        {
            DateTime start = CoordXToDateTime(0);
            DateTime end = GetMinDateTime(m_headerWidth);

            DateTime dt = start;

            // Walks one month at a time from the left-edge date. Example: left edge 15 Jan and end
            // 10 Mar: 15 Jan and 15 Feb draw January and February, 15 Mar passes the end but
            // shares its month so dt becomes 10 Mar and March is drawn, then 10 Apr differs and
            // the loop stops.
            while (dt <= end)
            {
                DrawMonth(graphics, y, start, dt, width);

                // 以下为了保证：当最后一个日期的月份与上一个月份相同时，仍旧绘制。如：2024年1月1日~2024年1月31日
                dt = dt.AddMonths(1);
                if (dt > end)
                {
                    // 如果月份相同则处理
                    if (dt.Month == end.Month)
                        dt = end;
                    else
                        break; // 月份不一样，则退出
                }
            }

            DrawGridHorLine(graphics, y, end);
        }

        /// <summary>
        /// 画月，有多个月
        /// </summary>
        /// <param name="graphics"></param>
        /// <param name="y"></param>
        /// <param name="i"></param>
        /// <param name="start"></param>
        private void DrawMonth(DrawingContext graphics, double y, DateTime start, DateTime dt, double width)
        {
            double startX, stopX;

            // Cell runs from the first of dt's month to the first of the next month. It is clamped
            // to the left edge, the header width (the viewport's right edge on screen) and StopTime.
            DateTime dtStart = DateTime.Parse(dt.Year + "-" + dt.Month + "-01");
            DateTime first = CoordXToDateTime(0);
            dtStart = dtStart > first ? dtStart : first;
            startX = TimeToLogicX(dtStart);

            DateTime dtNext = dt.AddMonths(1);
            dtNext = DateTime.Parse(dtNext.Year + "-" + dtNext.Month + "-" + "01");
            DateTime dtStop = CoordXToDateTime(m_headerWidth);
            dtNext = dtNext < dtStop ? dtNext : dtStop;
            if (dtNext > StopTime)
                dtNext = StopTime;

            stopX = TimeToLogicX(dtNext);
            if (stopX > width)
                stopX = width;

            Rect rc = new Rect(startX, y, stopX - startX, Param.HeaderRowHeight);

            // 如果鼠标移动到了范围内
            if (rc.Contains(m_movePoint))
            {
                var rect = rc.Inflate(-1);
                graphics.FillRectangle(Param.SelectedBrush, rect);
            }

            var text = new FormattedText(dt.Month.ToString() + "月", System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface(Param.FontName), Param.FontSize, Param.FontBrush)
            {
                TextAlignment = TextAlignment.Center,
                Trimming = TextTrimming.CharacterEllipsis,
            };

            var textHeight = text.Height;

            // Same centring and ellipsis rule as the year cell; startX equals rc.X here.
            var textX = startX + (rc.Width - text.Width) / 2;
            if (textX < rc.X + Param.TextToEdge)
            {
                textX = rc.X + Param.TextToEdge;
                var maxWidth = rc.Width - Param.TextToEdge * 2;
                if (maxWidth > 0)
                    text.MaxTextWidth = maxWidth;

                text.MaxTextHeight = textHeight;
            }
            var textY = rc.Y + (rc.Height - text.Height) / 2;

            graphics.DrawText(text, new Point(textX, textY));

            // 画右线
            if (stopX != width)
            {
                Point pt = new Point(stopX, y);
                Point pt2 = new Point(pt.X, y + Param.HeaderRowHeight);
                graphics.DrawLine(Param.Pen, pt, pt2);
            }
        }

        /// <summary>
        /// 画日
        /// </summary>
        /// <param name="graphics"></param>
        /// <param name="rc"></param>
        private void DrawDays(DrawingContext graphics, double y, double width)
        {
            DateTime start = CoordXToDateTime(0);
            DateTime end = GetMinDateTime(m_headerWidth);

            // Counts the days from left edge to end, rounded up. Example: left edge 1 Jan 12:00
            // and end 4 Jan 00:00 give 2.5, so three cells for 1, 2 and 3 Jan.
            int days = (int)Math.Ceiling((end - start).TotalDays);

            for (int i = 0; i < days; i++)
            {
                DrawDays(graphics, y, i, start, width);
            }

            DrawGridHorLine(graphics, y, end);
        }

        /// <summary>
        /// 画日
        /// </summary>
        /// <param name="graphics"></param>
        /// <param name="y"></param>
        /// <param name="i"></param>
        /// <param name="start"></param>
        private void DrawDays(DrawingContext graphics, double y, int i, DateTime start, double width)
        {
            double startX, stopX;
            DateTime dt = start.AddDays(i);
            // Truncated to midnight, so a cell always starts at the beginning of its day and the
            // first one can begin left of the viewport when the left edge falls mid-day.
            dt = DateTime.Parse(dt.Year + "-" + dt.Month + "-" + dt.Day + "");
            startX = TimeToLogicX(dt);

            DateTime next = start.AddDays(i + 1);
            next = DateTime.Parse(next.Year + "-" + next.Month + "-" + next.Day + "");
            stopX = TimeToLogicX(next);
            // Only the right side is clamped to the drawing width; the left side is left as
            // computed.
            if (stopX > width)
                stopX = width;

            Rect rc = new Rect(startX, y, stopX - startX, Param.HeaderRowHeight);

            // 如果鼠标移动到了范围内
            if (rc.Contains(m_movePoint))
            {
                var rect = rc.Inflate(-1);
                graphics.FillRectangle(Param.SelectedBrush, rect);
            }

            var text = new FormattedText(dt.Day.ToString(), System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface(Param.FontName), Param.FontSize, Param.FontBrush)
            {
                TextAlignment = TextAlignment.Left,
                Trimming = TextTrimming.CharacterEllipsis
            };

            var textHeight = text.Height;
            var textX = rc.X + (rc.Width - text.Width) / 2;
            if (textX < rc.X + Param.TextToEdge)
            {
                textX = rc.X + Param.TextToEdge;
                var maxWidth = rc.Width - Param.TextToEdge * 2;
                if (maxWidth > 0)
                    text.MaxTextWidth = maxWidth;

                text.MaxTextHeight = textHeight;
            }
            var textY = rc.Y + (rc.Height - text.Height) / 2;

            graphics.DrawText(text, new Point(textX, textY));

            // 画右线
            if (stopX != width)
            {
                Point pt = new Point(stopX, y);
                Point pt2 = new Point(pt.X, y + Param.HeaderRowHeight);
                graphics.DrawLine(Param.Pen, pt, pt2);
            }
        }
        #endregion

        /// <summary>
        /// Date where drawing stops: the date at the given x, or StopTime if that comes earlier.
        /// </summary>
        DateTime GetMinDateTime(double width)
        {
            DateTime dt = StopTime;
            DateTime dt2 = CoordXToDateTime(width);
            return dt < dt2 ? dt : dt2;
        }

        /// <summary>
        /// 画表头的头线
        /// </summary>
        /// <param name="graphics"></param>
        /// <param name="y"></param>
        /// <param name="end"></param>
        private void DrawGridHorLine(DrawingContext graphics, double y, DateTime end)
        {
            Point pt = new Point(0, y + Param.HeaderRowHeight);
            double width = TimeToLogicX(end);
            Point pt2 = new Point(width, pt.Y);
            graphics.DrawLine(Param.Pen, pt, pt2);
        }

        /// <summary>
        /// 画月垂直线
        /// </summary>
        /// <param name="graphics"></param>
        /// <param name="width"></param>
        private void DrawMonthVerLine(DrawingContext graphics, double y, double width)
        {
            // Same month walk as the month header, one dashed line per month start, but bounded by
            // the width passed in rather than by the header width.
            DateTime start = CoordXToDateTime(0);
            var minDt = GetMinDateTime(width);
            DateTime dt = start;

            while (dt <= minDt)
            {
                DrawMonthVerLine(graphics, y, start, dt, width);

                // 以下为了保证：当最后一个日期的月份与上一个月份相同时，仍旧绘制。如：2024年1月1日~2024年1月31日
                dt = dt.AddMonths(1);
                if (dt > minDt)
                {
                    // 如果月份相同则处理
                    if (dt.Month == minDt.Month)
                        dt = minDt;
                    else
                        return; // 月份不一样，则退出
                }
            }
        }

        private void DrawMonthVerLine(DrawingContext graphics, double y, DateTime start, DateTime dt, double width)
        {
            double startX;
            // The first date visited gets x 0 instead of the x of its month's first day.
            if (dt == start)
                startX = 0;
            else
            {
                DateTime dtStart = DateTime.Parse(dt.Year + "-" + dt.Month + "-01");
                startX = TimeToLogicX(dtStart);
            }

            if (startX < width)
            {
                Point pt = new Point(startX, y);
                // Lines stop at the bottom of the last visible row or at the control's Height,
                // whichever is smaller.
                double height = Math.Min(this.VisibleBars[this.VisibleBars.Count - 1].RowRect.Bottom, Height);
                Point pt2 = new Point(pt.X, height);
                // The dash style is set only for this one line and reset right after it.
                Param.DashStyle = DashStyle.Dash;
                graphics.DrawLine(Param.Pen, pt, pt2);
                Param.DashStyle = null;
            }
        }

        /// <summary>
        /// 画日垂直线
        /// </summary>
        /// <param name="graphics"></param>
        /// <param name="y"></param>
        /// <param name="width"></param>
        private void DrawDayVerLine(DrawingContext graphics, double y, double width)
        {
            DateTime start = CoordXToDateTime(0);

            DateTime end = GetMinDateTime(width);

            // The loop below runs with <=, so it visits one more boundary than DrawDays has cells:
            // with 2.5 days it visits i = 0 to 3, one line per day boundary.
            int days = (int)Math.Ceiling((end - start).TotalDays);

            for (int i = 0; i <= days; i++)
            {
                DrawDaysVerLine(graphics, y, i, start, width);
            }
        }

        private void DrawDaysVerLine(DrawingContext graphics, double y, int i, DateTime start, double width)
        {
            double startX;
            DateTime dt = start;
            if (i == 0)
                startX = 0;
            else
            {
                dt = start.AddDays(i);
                dt = DateTime.Parse(dt.Year + "-" + dt.Month + "-" + dt.Day + "");
                startX = TimeToLogicX(dt);
            }
            // An x past the width is clamped to it and then skipped by the next check, so no line
            // is drawn beyond the right edge.
            if (startX > width)
                startX = width;

            if (startX != width)
            {
                Point pt = new Point(startX, y);
                double height = Math.Min(this.VisibleBars[this.VisibleBars.Count - 1].RowRect.Bottom, Height);
                Point pt2 = new Point(pt.X, height);
                graphics.DrawLine(Param.Pen, pt, pt2);
            }
        }

        /// <summary>
        /// 画今天
        /// </summary>
        /// <param name="graphics"></param>
        private void DrawMarkToday(DrawingContext graphics, int y)
        {
            var todayX = TimeToLogicX(DateTime.Now);

            double height = Math.Min(this.VisibleBars[this.VisibleBars.Count - 1].RowRect.Bottom, Height);
            Point pt = new Point(todayX, y);
            Point pt2 = new Point(pt.X, height);
        }

        /// <summary>
        /// 画标记范围
        /// </summary>
        /// <param name="graphics"></param>
        private void DrawMarkRange(DrawingContext graphics, int y)
        {
            double startX = TimeToLogicX(MarkStartTime);
            double stopX = TimeToLogicX(MarkEndTime);

            double height = Math.Min(this.VisibleBars[this.VisibleBars.Count - 1].RowRect.Bottom, Height);

            // The band spans MarkStartTime to MarkEndTime across and from the header bottom to the
            // last row bottom or Height down; a mark end before its start gives a non-positive
            // width, and the check below skips the draw.
            Rect rc = new Rect(startX, y, stopX - startX, height - y);

            if (rc.Width <= 0 || rc.Height <= 0)
                return;

            Brush brush = Param.GetMarkBrush(rc);

            graphics.FillRectangle(brush, rc);

            // 画外框
            graphics.DrawRectangle(Param.Pen, rc);
        }

        /// <summary>
        /// 绘制Bar
        /// </summary>
        /// <param name="graphics"></param>
        private void DrawBar(DrawingContext graphics, double width)
        {
            // Rows start under the header and y advances by RowHeight converted to int; the
            // rectangles used inside come from SetBarRect, so they must be up to date before
            // drawing.
            int y = GetHeaderHeight();
            foreach (var item in VisibleBars)
            {
                DrawBarBack(graphics, item, y, width);

                foreach (var gantt in item.Items)
                {
                    // Items whose start is not before their end are skipped, so zero-length and
                    // reversed items are not drawn.
                    if (gantt.StartTime < gantt.EndTime)
                    {
                        DrawBarItem(graphics, item, gantt, y);
                    }
                }
                // Milestones are drawn only for rows that have items, at the row y plus half the
                // first item's bar height.
                if(item.Items.Count > 0)
                    DrawMilestones(graphics, item, y + item.Items[0].BarRect.Height / 2, width);

                if (VisibleHorGrid)
                    DrawBarHorLine(graphics, item);

                y += Convert.ToInt32( Param.RowHeight );
            }
        }

        /// <summary>
        /// 绘制Bar的背景
        /// </summary>
        /// <param name="graphics"></param>
        private void DrawBarBack(DrawingContext graphics, GanttBar bar, double y, double width)
        {
            // Only selected rows get a background; the row rectangle's x is raised to 0 when
            // negative, and when its right passes the width its width is set to that width.
            if (bar.IsSelected)
            {
                Rect rc = bar.RowRect;
                if(rc.X < 0)
                    rc = rc.WithX(0);
                if (rc.Right > width)
                    rc = rc.WithWidth(width);

                graphics.FillRectangle(Param.SelectedBrush, rc);
            }
        }

        /// <summary>
        /// 绘制Bar
        /// </summary>
        /// <param name="graphics"></param>
        private void DrawBarItem(DrawingContext graphics, GanttBar bar, GanttBarItem item, int y)
        {
            Rect rc = item.BarRect;

            if (rc.Width <= 0 || rc.Height <= 0)
                return;

            // Parent rows draw a thinner summary strip, the middle third of the bar. Example: an
            // 18-high bar at y 66 becomes y 72 with height 6.
            if(!bar.IsLeaf)
            {
                rc = rc.WithY(rc.Y + rc.Height / 3);
                rc = rc.WithHeight(rc.Height / 3);
            }

            // Leaf and parent bars take brushes from separate parameter sets; a null brush skips
            // the item entirely, progress line and text included.
            Brush brush = bar.IsLeaf ? Param.ChildBarParam.GetBrush(rc) : Param.MainBarParam.GetBrush(rc);

            if (brush == null)
                return;


            graphics.FillRectangle(brush, rc);



            if (bar.IsLeaf)
            {
                // DateTime.MinValue means the item has no progress time; otherwise a line runs
                // from the bar's left edge to the x of CurrTime along the bar's vertical centre.
                if (item.CurrTime != DateTime.MinValue)
                {
                    double currX = TimeToLogicX(item.CurrTime);
                    Point pt = new Point(rc.X, rc.Y + rc.Height / 2);
                    Point pt2 = new Point(currX, pt.Y);
                    graphics.DrawLine(Param.CurrTimePen, pt, pt2);
                }
            }

            if (bar.IsLeaf)
                DrawBarText(graphics, bar, item);
        }

        /// <summary>
        /// 绘制Bar文字
        /// </summary>
        /// <param name="graphics"></param>
        private void DrawBarText(DrawingContext graphics, GanttBar bar, GanttBarItem item)
        {
            // LabelPositionType.None hides every bar label.
            if (Param.ChildBarParam.PositionType == LabelPositionType.None) return;

            if (bar.IsLeaf)
            {
                var text = new FormattedText(item.Name, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface(Param.FontName), Param.FontSize, Param.FontBrush);

                Size size = new Size(text.Width, text.Height);
                // Label width is the image width plus the text width truncated and padded by one;
                // the placement helpers size their boxes from it.
                double imgWidth = item.Image != null ? item.Image.Size.Width : 0;
                int txtWidth = (int)(size.Width) + 1;
                double imgAndTxtWidth = imgWidth + txtWidth;


                // 不在middleLine进度线，则绘制图标和文本
                if (item.CurrTime == DateTime.MinValue)
                {
                    if (Param.ChildBarParam.PositionType == LabelPositionType.BarStart)
                    {
                        DrawBarTextInStart(graphics, item, imgAndTxtWidth);
                    }
                    else if (Param.ChildBarParam.PositionType == LabelPositionType.BarEnd)
                    {
                        DrawBarTextInEnd(graphics, item, imgAndTxtWidth);
                    }
                }
                else
                {
                    // With a progress time set, the label goes outside the bar, before its start
                    // or after its end, leaving the bar's interior to the progress line.
                    if (Param.ChildBarParam.PositionType == LabelPositionType.BarStart)
                    {
                        DrawBarTextOutStart(graphics, item, imgAndTxtWidth);
                    }
                    else if (Param.ChildBarParam.PositionType == LabelPositionType.BarEnd)
                    {
                        DrawBarTextOutEnd(graphics, item, imgAndTxtWidth);
                    }
                }
            }
        }

        /// <summary>
        /// 在Bar内左侧绘制Bar文字
        /// </summary>
        /// <param name="graphics"></param>
        /// <param name="bar"></param>
        /// <param name="imgAndTxtWidth"></param>
        private void DrawBarTextInStart(DrawingContext graphics, GanttBarItem bar, double imgAndTxtWidth)
        {
            // Inside placement caps the label box at the bar width, so a short bar gets a box no
            // wider than itself; the text drawn in it is not clipped.
            if (imgAndTxtWidth > bar.BarRect.Width) imgAndTxtWidth = (int)bar.BarRect.Width;
            Rect logicRc = new Rect(bar.BarRect.X + Param.TextToEdge, bar.BarRect.Top, imgAndTxtWidth, bar.BarRect.Height);
            DrawImageAndText(graphics, bar.Image, bar.Name, logicRc);
        }

        /// <summary>
        /// 在Bar内右侧绘制Bar文字
        /// </summary>
        /// <param name="graphics"></param>
        /// <param name="bar"></param>
        /// <param name="imgAndTxtWidth"></param>
        private void DrawBarTextInEnd(DrawingContext graphics, GanttBarItem bar, double imgAndTxtWidth)
        {
            if (imgAndTxtWidth > bar.BarRect.Width) imgAndTxtWidth = (int)bar.BarRect.Width;
            // Places the box flush against the bar's right edge.
            Rect logicRc = new Rect(bar.BarRect.Right - imgAndTxtWidth, bar.BarRect.Top, imgAndTxtWidth, bar.BarRect.Height);
            DrawImageAndText(graphics, bar.Image, bar.Name, logicRc);
        }

        /// <summary>
        /// 在Bar外左侧绘制Bar文字
        /// </summary>
        /// <param name="graphics"></param>
        /// <param name="bar"></param>
        /// <param name="imgAndTxtWidth"></param>
        private void DrawBarTextOutStart(DrawingContext graphics, GanttBarItem bar, double imgAndTxtWidth)
        {
            // Outside placement keeps the full label width and ends the box exactly at the bar's
            // start.
            Rect logicRc = new Rect(bar.BarRect.X - imgAndTxtWidth, bar.BarRect.Top, imgAndTxtWidth, bar.BarRect.Height);
            DrawImageAndText(graphics, bar.Image, bar.Name, logicRc);
        }

        /// <summary>
        /// 在Bar外右侧绘制Bar文字
        /// </summary>
        /// <param name="graphics"></param>
        /// <param name="bar"></param>
        /// <param name="imgAndTxtWidth"></param>
        private void DrawBarTextOutEnd(DrawingContext graphics, GanttBarItem bar, double imgAndTxtWidth)
        {
            Rect logicRc = new Rect(bar.BarRect.Right, bar.BarRect.Top, imgAndTxtWidth, bar.BarRect.Height);
            DrawImageAndText(graphics, bar.Image, bar.Name, logicRc);
        }

        /// <summary>
        /// 绘制图标和文本
        /// </summary>
        /// <param name="graphics"></param>
        /// <param name="img"></param>
        /// <param name="name"></param>
        /// <param name="logicRc"></param>
        private void DrawImageAndText(DrawingContext graphics, IImage img, string name, Rect logicRc)
        {
            Rect rc = logicRc;

            double x = rc.X;
            // The image is drawn only when IsDrawImage is on and the item has an image; text then
            // starts after ImageToEdge, the image width rounded to an int, and TextToEdge.
            // Otherwise text starts at the box's left.
            if (Param.ChildBarParam.IsDrawImage && img != null)
            {
                x += Param.ImageToEdge;

                double y = rc.Y + (rc.Height - img.Size.Height) / 2;

                graphics.DrawImage(img, new Rect(0, 0, img.Size.Width, img.Size.Height), new Rect(x, y, img.Size.Width, img.Size.Height));

                x += Convert.ToInt32( img.Size.Width) + Param.TextToEdge;

            }

            var txtRc = rc;
            txtRc = txtRc.WithX(x);

            var text = new FormattedText(name, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface(Param.FontName), Param.FontSize, Param.FontBrush);

            double tx = txtRc.X;
            // Text is centred vertically in the box and starts at the box's left; the box width
            // does not limit it.
            double ty = txtRc.Y + (txtRc.Height - text.Height) / 2;

            graphics.DrawText(text, new Point(tx, ty));
        }

        /// <summary>
        /// 绘制里程碑
        /// </summary>
        /// <param name="graphics"></param>
        /// <param name="bar"></param>
        /// <param name="y"></param>
        private void DrawMilestones(DrawingContext graphics, GanttBar bar, double y, double width)
        {
            // Milestones without an image are skipped, as are those whose x falls outside 0 to
            // width; each image is centred on its time and on y.
            foreach (var mark in bar.Milestones)
            {
                if (mark.Image != null)
                {
                    var x = TimeToLogicX(mark.Time);

                    if (x >= 0 && x <= width)
                    {
                        Rect rc = new Rect(x - mark.Image.Size.Width / 2, y - mark.Image.Size.Height / 2, mark.Image.Size.Width, mark.Image.Size.Height);
                        graphics.DrawImage(mark.Image, new Rect(0, 0, mark.Image.Size.Width, mark.Image.Size.Height), rc);
                    }
                }
            }
        }

        /// <summary>
        /// 获取Header高度
        /// </summary>
        /// <returns></returns>
        private int GetHeaderHeight()
        {
            // Same value as RowsCount × HeaderRowHeight; SetBarRect and DrawBar both start the
            // first row here.
            int height = 0;
            if (DisplayYear)
                height += Param.HeaderRowHeight;
            if (DisplayMonth)
                height += Param.HeaderRowHeight;
            if (DisplayDay)
                height += Param.HeaderRowHeight;

            return height;
        }

        /// <summary>
        /// 绘制Bar上下的横线
        /// </summary>
        /// <param name="graphics"></param>
        /// <param name="bar"></param>
        private void DrawBarHorLine(DrawingContext graphics, GanttBar bar)
        {
            // 绘制下横线
            Point pt = LogicPtToCoordPt(new Point(bar.RowRect.X, bar.RowRect.Bottom));
            Point pt2 = LogicPtToCoordPt(new Point(bar.RowRect.Right, bar.RowRect.Bottom));

            graphics.DrawLine(Param.Pen, pt, pt2);
        }
        #endregion

        #region 鼠标事件相关

        protected override void OnPointerPressed(PointerPressedEventArgs e)
        {
            Focus();
            // The map is drawn scaled by ZoomLevel, so the pointer is divided by it for hit testing.
            var downPos = e.GetPosition(this);
            m_downPoint = new Point(downPos.X / ZoomLevel, downPos.Y / ZoomLevel);
            // The zoom-divided point is tested directly against the logical rectangles that
            // SetBarRect produced.
            m_downHitTest = OnHitTest(m_downPoint);

            if (m_downHitTest != null && m_downHitTest.Tag is GanttBarItem gantt)
            {
                // Snapshot taken before anything changes, so later drag moves measure from the
                // pressed state.
                m_cloneBar = gantt.Clone();
                MouseDownBar(gantt, m_downPoint);
            }
            else if(m_downHitTest == null)
            {
                // A press on empty space clears the selection and reports null; a hit leaves
                // selection to MouseDownBar.
                SetSelectedBar(null);
                SelectedBar?.Invoke(null);
            }
        }

        private void MouseDownBar(GanttBarItem bar, Point pt)
        {
            // Row hits select the row; a press on the progress line moves CurrTime to the
            // pointer's date unless ReadOnly. Presses on a bar's body or edges change nothing
            // here; the change happens as the pointer moves with the left button held.
            if (m_downHitTest.Code == HitTestCode.Row)
            {
                MouseSelectedRow(bar);
                if (SelectedBar != null)
                    SelectedBar(bar);
            }
            else if (m_downHitTest.Code == HitTestCode.BarMiddleLine)
            {
                if (ReadOnly) return;
                // pt.X has the zoom already removed; CoordXToDateTime then adds the horizontal
                // scroll offset before turning it into a date.
                bar.CurrTime = CoordXToDateTime(pt.X);
                if (CurrTimeChanged != null)
                {
                    CurrTimeChanged(bar, bar.CurrTime);
                }
            }

            InvalidateVisual();
        }

        private void MouseSelectedRow(GanttBarItem bar)
        {
            // Selection is single: every row is cleared, then only the owner row of the
            // item is selected.
            foreach (var item in AllBars)
            {
                item.IsSelected = false;
            }

            if (bar.Owner != null)
            {
                bar.Owner.IsSelected = true;
            }
        }

        /// <summary>
        /// Null or empty clears the first selected row; an ID selects that row through its first
        /// item, so a row without items is not selected and an unknown ID changes nothing. A redraw
        /// is requested only when something changed.
        /// </summary>
        internal void SetSelectedBar(string? id)
        {
            if(string.IsNullOrEmpty(id))
            {
                var bar = AllBars.FirstOrDefault(s => s.IsSelected);
                if(bar != null)
                {
                    bar.IsSelected = false;
                    InvalidateVisual();
                }
            }
            else
            {
                var bar = AllBars.FirstOrDefault(s => s.ID == id);
                if (bar != null && bar.Items.Count > 0)
                {
                    MouseSelectedRow(bar.Items[0]);
                    InvalidateVisual();
                }
            }
        }

        protected override void OnPointerMoved(PointerEventArgs e)
        {
            // In read-only mode moves are ignored entirely: no header hover, no cursor change and
            // no drag.
            if (ReadOnly) return;

            var movePos = e.GetPosition(this);
            m_movePoint = new Point(movePos.X / ZoomLevel, movePos.Y / ZoomLevel);
            // The header rectangle spans the control's Width; a redraw is requested only while the
            // pointer is over it, which keeps the hover highlight current.
            Rect rcHeader = GetHeaderRect(Width);
            if (rcHeader.Contains(m_movePoint))
                InvalidateVisual();

            var ppoint = e.GetCurrentPoint(this);
            bool ppp = ppoint.Properties.IsLeftButtonPressed;
            bool ppp2 = ppoint.Properties.IsRightButtonPressed;
            bool ppp3 = ppoint.Properties.IsMiddleButtonPressed;

            // With no button held only the cursor updates; with the left button held, the item
            // pressed earlier is dragged. Right and middle drags do nothing.
            if (!ppp && !ppp2 && !ppp3)
                ProcessCursor(rcHeader, m_movePoint, Width);
            else if (ppp)               // 左键
            {
                if (m_downHitTest != null && m_downHitTest.Tag is GanttBarItem tagBar)
                {
                    MouseMoveBar(tagBar, m_movePoint);
                }
            }
        }

        /// <summary>
        /// Rectangle of the shown header rows across the given width; ProcessCursor treats
        /// everything below it as the bar area.
        /// </summary>
        private Rect GetHeaderRect(double width)
        {
            int height = 0;
            if (DisplayYear)
            {
                height += Param.HeaderRowHeight;
            }
            if (DisplayMonth)
            {
                height += Param.HeaderRowHeight;
            }
            if (DisplayDay)
            {
                height += Param.HeaderRowHeight;
            }

            return new Rect(0, 0, width, height);
        }

        private void ProcessCursor(Rect rc, Point pt, double width)
        {
            // Bar area is everything below the header down to the control's Height; outside it the
            // cursor resets to default and the move hit test is cleared.
            Rect rect = new Rect(0, rc.Bottom, width, Height - rc.Height);

            if (rect.Contains(pt))
            {
                m_movHitTest = OnHitTest(pt);
                if (m_movHitTest != null)
                {
                    Cursor = m_movHitTest.HoverCursor;
                }
                else
                    this.Cursor = Cursor.Default;
            }
            else
            {
                m_movHitTest = null;
                this.Cursor = Cursor.Default;
            }

        }

        /// <summary>
        /// 鼠标移动，Bar上的操作
        /// </summary>
        /// <param name="bar"></param>
        /// <param name="point"></param>
        private void MouseMoveBar(GanttBarItem bar, Point point)
        {
            // The hit code recorded at press, not the current position, picks the operation, so a
            // drag keeps its mode even after the pointer leaves the bar. Row and progress-line
            // codes do nothing here.
            switch (m_downHitTest.Code)
            {
                case HitTestCode.BarStart:
                    MoveBarStar(bar, point);
                    break;
                case HitTestCode.BarEnd:
                    MoveBarEnd(bar, point);
                    break;
                case HitTestCode.Bar:
                    MoveBar(bar, point);
                    break;
            }

            // Rebuilds every rectangle so the dragged item's BarRect follows its new times before
            // the redraw.
            this.SetRowRectAndScroll(OperType.DragBar);
        }

        private void MoveBar(GanttBarItem bar, Point movPt)
        {
            if (m_cloneBar == null)
                return;

            // The pointer offset from the press becomes days: with DayLength 50, moving 75 units
            // gives 1.5 days, added to the clone's times so the bar keeps its length.
            double x = movPt.X - m_downPoint.X;
            double interval = WidthToTimeInterval(x);
            bar.StartTime = m_cloneBar.StartTime.AddDays(interval);
            bar.EndTime = m_cloneBar.EndTime.AddDays(interval);
            // CurrTime moves with the bar only when the clone had one; CurrTimeChanged is raised
            // either way.
            if (m_cloneBar.CurrTime != DateTime.MinValue)
                bar.CurrTime = m_cloneBar.CurrTime.AddDays(interval);

            if (BarStartTimeChanged != null)
                BarStartTimeChanged(bar, bar.StartTime);
            if (BarEndTimeChanged != null)
                BarEndTimeChanged(bar, bar.EndTime);
            if (CurrTimeChanged != null)
                CurrTimeChanged(bar, bar.CurrTime);
        }

        private void MoveBarStar(GanttBarItem bar, Point movPt)
        {
            if (m_cloneBar == null)
                return;

            double x = movPt.X - m_downPoint.X;
            double interval = WidthToTimeInterval(x);
            // Only the start moves; EndTime keeps its current value.
            bar.StartTime = m_cloneBar.StartTime.AddDays(interval);

            if (BarStartTimeChanged != null)
                BarStartTimeChanged(bar, bar.StartTime);
        }

        private void MoveBarEnd(GanttBarItem bar, Point movPt)
        {
            if (m_cloneBar == null)
                return;

            double x = movPt.X - m_downPoint.X;
            double interval = WidthToTimeInterval(x);
            // Only the end moves; StartTime keeps its current value.
            bar.EndTime = m_cloneBar.EndTime.AddDays(interval);

            if (BarEndTimeChanged != null)
                BarEndTimeChanged(bar, bar.EndTime);
        }

        protected override void OnPointerReleased(PointerReleasedEventArgs e)
        {
            base.OnPointerReleased(e);
        }

        public void ZoomInOut(PointerWheelEventArgs e)
        {
            // Wheel up adds 0.1 while the level is below 3 and wheel down subtracts 0.1 while it
            // is above 0.3. The bound is checked before the step and float steps are not exact, so
            // the final level can land slightly off 3 or 0.3.
            if (e.Delta.Y > 0)
            {
                if (ZoomLevel < 3)
                {
                    ZoomLevel += 0.1f;
                    InvalidateVisual();
                }
            }
            else if (e.Delta.Y < 0)
            {
                if (ZoomLevel > 0.3f)
                {
                    ZoomLevel -= 0.1f;
                    InvalidateVisual();
                }
            }
        }
        #endregion

        #region 坐标转换
        /// <summary>
        /// Logical x of a time is days since StartTime times DayLength. Example: StartTime 1 Jan
        /// 00:00, DayLength 50 and 3 Jan 12:00 give 2.5 × 50 = 125; times before StartTime give a
        /// negative x.
        /// </summary>
        double TimeToLogicX(DateTime dataTime)
        {
            double totalDays = (dataTime - StartTime).TotalDays;
            return totalDays * DayLength;
        }

        /// <summary>
        /// Inverse of TimeToLogicX: 125 turns back into 2.5 days after StartTime.
        /// </summary>
        DateTime LogicXToDateTime(double logicX)
        {
            double days = logicX / DayLength;
            return StartTime.AddDays(days);
        }

        double TimeToCoordX(DateTime dataTime)
        {
            double logicX = TimeToLogicX(dataTime);
            return LogicXToCoordX(logicX);
        }

        DateTime CoordXToDateTime(double coordX)
        {
            double logicX = CoordXToLogicX(coordX);
            return LogicXToDateTime(logicX);
        }

        /// <summary>
        /// Logical to screen x subtracts the horizontal scroll offset: 125 with an offset of 100
        /// gives 25. The coordinate conversions here all read View, so a viewer must exist.
        /// </summary>
        double LogicXToCoordX(double logicX)
        {
            return logicX - View.Offset.X;
        }

        double CoordXToLogicX(double coodX)
        {
            return coodX + View.Offset.X;
        }

        double LogicYToCoordY(double logicY)
        {
            return logicY - View.Offset.Y;
        }

        double CoordYToLogicY(double coordY)
        {
            return coordY + View.Offset.Y;
        }

        Point CoordPtToLogicPt(Point coordPt)
        {
            double x = CoordXToLogicX(coordPt.X);
            double y = CoordYToLogicY(coordPt.Y);

            return new Point(x, y);
        }

        Point LogicPtToCoordPt(Point logicPt)
        {
            double x = LogicXToCoordX(logicPt.X);
            double y = LogicYToCoordY(logicPt.Y);

            return logicPt;
        }

        /// <summary>
        /// Position is shifted by the scroll offset, and width and height are rounded to whole
        /// numbers by Convert.ToInt32.
        /// </summary>
        Rect LogicRectToCoordRect(Rect logicRc)
        {
            Rect rc = logicRc;
            double x = LogicXToCoordX(logicRc.X);
            double y = LogicYToCoordY(logicRc.Y);
            double width = Convert.ToInt32(logicRc.Width);
            double height = Convert.ToInt32(logicRc.Height);

            return new Rect(x, y, width, height);

        }

        /// <summary>
        /// Length in logical units to days, used by the drags: 75 / 50 = 1.5 days.
        /// </summary>
        private double WidthToTimeInterval(double width)
        {
            return width / DayLength;
        }

        #endregion

        #region 重新设置尺寸
        private Size GetDrawSize(bool isCurrScreen)
        {
            double width = 0;
            double height = 0;
            // The current screen uses the control's Width and Height; the whole range spans
            // StartTime to StopTime, where the scroll offset cancels out, and reaches down to the
            // last visible row, or to the header alone when there are no rows.
            if (isCurrScreen)
            {
                width = Width;
                height = Height;
            }
            else
            {
                double start = TimeToCoordX(StartTime);
                double stop = TimeToCoordX(StopTime);

                width = stop - start;
                if (VisibleBars.Count == 0)
                    height = RowsCount * Param.HeaderRowHeight;
                else
                    height = VisibleBars[VisibleBars.Count - 1].RowRect.Bottom;
            }

            return new Size(width, height);
        }

        internal void SetRowRectAndScroll(OperType type)
        {
            switch (type)
            {
                case OperType.Load:
                case OperType.Size:
                    SetBarRect();
                    break;
                case OperType.RowFold:
                    SetBarRect();
                    break;
                case OperType.DragBar:
                case OperType.Scroll:
                    SetBarRect();
                    break;
            }

            // The redraw is requested for every type, None included.
            InvalidateVisual();
        }

        /// <summary>
        /// 设置Bar绘制矩形
        /// </summary>
        private void SetBarRect()
        {
            int headerHeight = GetHeaderHeight();

            // Every row spans the whole axis, so startX is 0 and the row width is the total days
            // times DayLength.
            var startX = TimeToLogicX(StartTime);
            var stopX = TimeToLogicX(StopTime);

            for (int i = 0; i < VisibleBars.Count; i++)
            {
                GanttBar bar = VisibleBars[i];

                // Rows are laid out from the header bottom in VisibleBars order, RowHeight apart;
                // rows hidden under a collapsed parent keep whatever rectangle they had.
                bar.RowRect = new Rect(startX, headerHeight, stopX - startX, Param.RowHeight);

                foreach (var gar in bar.Items)
                {
                    double startBarX = TimeToLogicX(gar.StartTime);
                    double stopBarX = TimeToLogicX(gar.EndTime);
                    // Bars are centred vertically in their row: RowHeight 30, BarHeight 18 and a
                    // header of 60 give y = 60 + 6 = 66 for the first row.
                    gar.BarRect = new Rect(startBarX, headerHeight + (Param.RowHeight - Param.BarHeight) / 2, stopBarX - startBarX, Param.BarHeight);
                }

                headerHeight += Param.RowHeight;
            }
        }
        #endregion

        #region HitTest
        /// <summary>
        /// 查询鼠标位置的包含对象
        /// </summary>
        /// <param name="pt"></param>
        /// <returns></returns>
        private HitTest OnHitTest(Point coordPt)
        {
            Point pt = coordPt;

            // Rows are tested top-down and the first match wins. With AllowEdit on, each item is
            // checked for progress line, then start edge, end edge and body; otherwise, or when
            // none match, a point in the row returns its first item with code Row, and rows with
            // no items are never hit.
            for (int i = 0; i < VisibleBars.Count; i++)
            {
                GanttBar bar = VisibleBars[i];
                if (Param.AllowEdit)
                {
                    foreach (var gar in bar.Items)
                    {
                        Rect rc = gar.BarRect;
                        Point ptStart = new Point(rc.X, rc.Y + rc.Height / 2);
                        Point ptEnd = new Point(rc.Right, ptStart.Y);

                        // The progress line is tested only when CurrTime is set, along the full
                        // bar width at its vertical centre; when it does not match, the edge and
                        // body tests follow.
                        if (gar.CurrTime != DateTime.MinValue && GanttTable.PtInLine(pt, ptStart, ptEnd, 0.05f))
                        {
                            return new HitTest(coordPt, HitTestCode.BarMiddleLine, gar, CursorHand);
                        }
                        else
                        {
                            ptStart = rc.TopLeft;
                            ptEnd = new Point(ptStart.X, ptStart.Y + rc.Height);
                            if (GanttTable.PtInLine(pt, ptStart, ptEnd, 0.2f))
                            {
                                return new HitTest(coordPt, HitTestCode.BarStart, gar, SizeWestEast);
                            }

                            ptStart = ptStart.WithX(rc.Right);
                            ptEnd = ptEnd.WithX(ptStart.X);
                            if (GanttTable.PtInLine(pt, ptStart, ptEnd, 0.2f))
                            {
                                return new HitTest(coordPt, HitTestCode.BarEnd, gar, SizeWestEast);
                            }

                            if (rc.Contains(pt))
                                return new HitTest(coordPt, HitTestCode.Bar, gar, CursorSizeAll);
                        }
                    }
                }

                if (bar.Items.Count > 0 && bar.RowRect.Contains(pt))
                {
                    return new HitTest(coordPt, HitTestCode.Row, bar.Items[0], Cursor.Default);
                }
            }

            return null;
        }
        #endregion

        #region 外部成员模块


        /// <summary>
        /// 添加根节点任务
        /// </summary>
        /// <param name="bars"></param>
        public void AddBars(GanttBar[] bars)
        {
            // Replaces the whole chart: both lists are cleared, parent links are rebuilt from PID,
            // and rectangles are recomputed.
            AllBars.Clear();
            VisibleBars.Clear();
            AddRootRow(bars);
            SetRowRectAndScroll(OperType.Load);
        }

        private void AddRootRow(GanttBar[] bars)
        {
            List<GanttBar> rootBars = new List<GanttBar>();
            // ab 将root 和 child分开存储
            for (int i = 0; i < bars.Length; i++)
            {
                // A bar whose PID names another bar in the array is added to that bar's Bars, the
                // first match if IDs repeat; an empty or unknown PID makes it a root.
                if (!string.IsNullOrEmpty(bars[i].PID))
                {
                    var parentBar = bars.FirstOrDefault(s => s.ID == bars[i].PID);
                    if (parentBar != null)
                        parentBar.Bars.Add(bars[i]);
                    else
                        rootBars.Add(bars[i]);
                }
                else
                {
                    rootBars.Add(bars[i]);
                }
            }

            // bc 将存储的root和children合并
            foreach (var item in rootBars)
            {
                // Each root is added followed by its subtree depth-first, so AllBars lists every
                // parent before its descendants.
                AddBarToAllBars(item, AllBars);
            }
        }

        private void AddBarToAllBars(GanttBar bar, List<GanttBar> allBars)
        {
            allBars.Add(bar);
            if (bar.Bars.Count > 0)
            {
                foreach (var child in bar.Bars)
                {
                    AddBarToAllBars(child, allBars);
                }
            }
        }

        /// <summary>
        /// 添加子结点任务
        /// </summary>
        /// <param name="bar"></param>
        public void AddChildBar(GanttBar bar)
        {
            if (bar == null)
                return;

            // 查找父节点
            var pBar = AllBars.FirstOrDefault(s => s.ID == bar.PID);
            // A bar whose PID matches no existing bar is not added.
            if (pBar != null)
            {
                // Insert position is the parent's index plus its direct child count plus one: a
                // parent at index 2 with two children puts the new bar at index 5.
                int index = AllBars.IndexOf(pBar);
                index += pBar.Bars.Count;
                pBar.Bars.Add(bar);

                AllBars.Insert(index + 1, bar);
                VisibleBars.Clear();
                SetRowRectAndScroll(OperType.Load);
            }
        }

        /// <summary>
        /// 设置标尺起始结束时间
        /// </summary>
        /// <param name="start"></param>
        /// <param name="stop"></param>
        public void SetStartStopTime(DateTime start, DateTime stop)
        {
            this.StartTime = start;
            // The stop is rounded up to the next midnight so the last day is drawn whole: 10 Mar
            // 15:00 becomes 11 Mar 00:00.
            DateTime stopTime = stop.Date.AddDays(1);
            StopTime = stopTime;

            SetRowRectAndScroll(OperType.Load);
            // Rectangles are rebuilt first, then the control size, both from the new range.
            CalcuControlSize();
        }

        /// <summary>
        /// 删除任务
        /// </summary>
        /// <param name="id"></param>
        public void DeleteBar(string id)
        {
            var pRow = AllBars.FirstOrDefault(s => s.ID == id);
            if (pRow != null)
            {
                // Collects the bar and its whole subtree; GetBarAndChildBar adds each level's
                // children before going deeper, and this list, deleted bar first, is also what
                // DeletedBars receives.
                List<GanttBar> list = new List<GanttBar>();
                list.Add(pRow);
                GetBarAndChildBar(pRow, list);


                foreach (var bar in list)
                {
                    AllBars.Remove(bar);
                }

                // Detaching from the parent's Bars keeps GetExpandBars from reaching the deleted
                // subtree again.
                if (pRow.Parent != null)
                    pRow.Parent.Bars.Remove(pRow);

                VisibleBars.Clear();
                SetRowRectAndScroll(OperType.Load);

                if (DeletedBars != null)
                    DeletedBars(list.ToArray());
            }
        }

        private void GetBarAndChildBar(GanttBar pRow, List<GanttBar> list)
        {
            if (pRow.Bars.Count > 0)
            {
                list.AddRange(pRow.Bars);
                foreach (var child in pRow.Bars)
                {
                    if (child.Bars.Count > 0)
                    {
                        GetBarAndChildBar(child, list);
                    }
                }
            }
        }

        /// <summary>
        /// 获取选中项ID
        /// </summary>
        /// <returns></returns>
        public string? GetSelectedID()
        {
            // Returns the first selected row's ID, or null when none is selected; pointer
            // selection and SetSelectedBar keep at most one row selected.
            var bar = AllBars.FirstOrDefault(s => s.IsSelected);

            if(bar != null)
            {
                return bar.ID;
            }
            return null;
        }

        /// <summary>
        /// 获取甘特图图片
        /// </summary>
        /// <param name="isCurrScreen"></param>
        /// <returns></returns>
        public IImage GetImage(bool isCurrScreen)
        {
            Size size = GetDrawSize(isCurrScreen);

            // Bitmap size is the draw size truncated to whole pixels; the caller owns the returned
            // bitmap.
            var pixelSize = new PixelSize((int)size.Width, (int)size.Height);
            var rtb = new RenderTargetBitmap(pixelSize);
            using (var context = rtb.CreateDrawingContext())
            {
                if (isCurrScreen)
                {
                    // isSysDraw false makes OnDraw fill a white background and end header cells at
                    // the draw width rather than the viewport edge.
                    this.OnDraw(context, false);
                }
                else
                {
                    DrawTheWholeImage(context);
                }
            }
            return rtb;
        }

        private void DrawTheWholeImage(DrawingContext g)
        {
            // 记下原来的坐标信息
            Vector offset = View.Offset;
            View.Offset = new Vector(0, 0);

            // With the offset at zero, CoordXToDateTime(0) returns StartTime, so header cells and
            // grid lines start at the beginning of the range; the saved offset is put back
            // afterwards so the on-screen view does not move.
            OnDrawAllRange(g);


            // 恢复原来的坐标信息
            View.Offset = offset;
        }

        /// <summary>
        /// 计算控件大小
        /// </summary>
        public void CalcuControlSize()
        {
            // Sizes the control from the range: 30 days × 50 gives a width of 1500. The height
            // leaves room for three header rows whichever of them are shown.
            Width = (StopTime.Subtract(StartTime).TotalDays) * DayLength;
            Height = VisibleBars.Count * Param.RowHeight + (Param.HeaderRowHeight * 3);
        }

        /// <summary>
        /// 重新计算槽位置
        /// </summary>
        /// <param name="bar"></param>
        internal void ResetGanttBar(GanttBar bar)
        {
            // Recomputes only each item's x and width from its times; the y from the last layout
            // is kept.
            foreach (var gantt in bar.Items)
            {
                double x = this.TimeToLogicX(gantt.StartTime);
                double endX = TimeToLogicX(gantt.EndTime);
                gantt.BarRect = new Rect(x, gantt.BarRect.Y, endX - x, Param.BarHeight);
            }

            InvalidateVisual();
        }

        internal void SetGanttBarState(string id, bool isExpand)
        {
            // Only visible rows are searched, and the visible list is rebuilt even when the ID is
            // not found.
            var bar = VisibleBars.FirstOrDefault(s => s.ID == id);
            if (bar != null)
                bar.IsExpand = isExpand;

            VisibleBars.Clear();

            SetRowRectAndScroll(OperType.RowFold);
        }

        internal void SetScrollBarValue(double value)
        {
            // Changes only the vertical offset; when it actually moves, the ScrollChanged handler
            // raises ScrollBarChanged with the new value.
            View.Offset = new Vector(View.Offset.X, value);
        }
        #endregion
    }
}
