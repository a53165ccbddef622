/*
 * Model behind the table part of the Gantt control: it owns the columns and the tree of rows, lays
 * them out into rectangles and answers hit tests. SetColRect places the visible column headers
 * from left to right. SetRowRect walks the row tree depth first, gives each shown row a Rect and
 * an indented TextRect, and finally sets the owner's Height. GetExpandRows flattens the expanded
 * tree in the same order, so the cached VisibleRows list is sorted by Y and GetRowAt can
 * binary-search it. ScreenRows narrows that list to rows overlapping the table body, and hit
 * testing tries column headers before rows.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelveRel.Controls.GanttChart.Common
{
    /// <summary>
    /// 表格模型
    /// </summary>
    public class GanttTableModel
    {
        #region Fields
        GanttColumn.Collection m_columns = null;
        GanttRow.Collection m_rows = null;
        IImage m_expandImage = null;
        IImage m_shrinkImage = null;

        List<GanttRow> m_allRows = null;//缓存全部行
        /// <summary>
        /// The flattened expanded tree; VisibleRows rebuilds it only when it is null or empty.
        /// </summary>
        List<GanttRow> m_visibleRows = null;//显示可见行的数据
        /// <summary>
        /// The part of VisibleRows that overlaps the table body; ScreenRows fills it only when it
        /// is empty.
        /// </summary>
        List<GanttRow> m_screenRows = null;//在屏幕里可见部分行的数据
        #endregion

        #region Properties
        public GanttColumn.Collection Columns
        {
            get
            {
                if (m_columns == null)
                {
                    m_columns = new GanttColumn.Collection(this);
                }
                return m_columns;
            }
        }//列集合
        public GanttRow.Collection Rows
        {
            get
            {
                if (m_rows == null)
                {
                    // Built with a null owner, so top-level rows get a null Parent, which marks
                    // them as roots for layout and for Index.
                    m_rows = new GanttRow.Collection(null);
                }
                return m_rows;
            }
        }//行集合

        public IImage ExpandImage
        {
            get
            {
                if (m_expandImage == null)
                {
                    // A failed load returns null, so this getter retries on every read until a
                    // load succeeds.
                    m_expandImage = ImageHelper.LoadAppResource("Assets/Expand.png");
                }
                return m_expandImage;
            }
        }//展开图附
        public IImage ShrinkImage
        {
            get
            {
                if (m_shrinkImage == null)
                {
                    m_shrinkImage = ImageHelper.LoadAppResource("Assets/Shrink.png");
                }
                return m_shrinkImage;
            }
        }//折叠图片
        #endregion

        internal Rect Rect { get; set; } = new Rect();//区域大小

        #region internal
        /// <summary>
        /// 所有的行数据缓存
        /// </summary>
        internal List<GanttRow> AllRows
        {
            get
            {
                if (m_allRows == null)
                    m_allRows = new List<GanttRow>();
                return m_allRows;
            }
        }
        /// <summary>
        /// 可见的行
        /// </summary>
        internal List<GanttRow> VisibleRows
        {
            get
            {
                // The list is reused as long as it holds rows; an empty result is recomputed on
                // the next read.
                if (m_visibleRows == null||m_visibleRows.Count==0)
                    m_visibleRows = GetExpandRows();
                return m_visibleRows;
            }
        }
        /// <summary>
        /// 屏幕内可见行
        /// </summary>
        internal List<GanttRow> ScreenRows
        {
            get
            {
                if (m_screenRows == null)
                    m_screenRows = new List<GanttRow>();
                // Rows are added only when the cached list is empty, so a list that is already
                // filled is returned as is.
                if(m_screenRows.Count==0)
                {
                    var rowData = GetScreenRows();
                    m_screenRows.AddRange(rowData);
                }
                return m_screenRows;
            }
        }
        public GanttTable Owner { get; private set; }
        #endregion

        #region
        /// <summary>
        /// The cursor handed out with column split-line hits, to show horizontal resizing.
        /// </summary>
        public Cursor SizeWestEast = new Cursor(StandardCursorType.SizeWestEast);
        #endregion

        #region Ctor
        public GanttTableModel(GanttTable owner)
        {
            Owner = owner;
        }
        #endregion

        #region Methods
        /// <summary>
        /// 创建列
        /// </summary>
        /// <param name="name">列数据属性名</param>
        /// <param name="type">列数据属性类型</param>
        /// <returns></returns>
        public GanttColumn CreateColumn(string name, Type type, bool addColumn = false)
        {
            // The column stays detached unless addColumn is true; its name is what the row's
            // string indexer matches.
            GanttColumn column = new GanttColumn(name, type);
            if (addColumn)
            {
                AddColumn(column);
            }
            return column;
        }

        /// <summary>
        /// 添加列
        /// </summary>
        /// <param name="column"></param>
        public void AddColumn(GanttColumn column)
        {
            Columns.Add(column);
        }

        /// <summary>
        /// 创建单元格
        /// </summary>
        /// <param name="businessID">业务ID</param>
        /// <param name="pid">上级ID</param>
        /// <returns></returns>
        public GanttRow CreateRow(string businessID,string pid, bool addRow = false)
        {
            // Table is set here so the row's Values list can be sized from Columns. With addRow
            // false, the caller must add the row to Rows or to a parent's Rows itself.
            var row = new GanttRow(businessID,pid)
            {
                Table = this
            };
            if (addRow)
            {
                AddRow(row);
            }
            return row;
        }

        public GanttRow CreateRow(string businessID, string pid,IImage img, bool addRow = false)
        {
            var row = new GanttRow(businessID,pid,img)
            {
                Table = this
            };
            if (addRow)
            {
                AddRow(row);
            }
            return row;
        }

        /// <summary>
        /// 添加行
        /// </summary>
        /// <param name="row"></param>
        public void AddRow(GanttRow row)
        {
            Rows.Add(row);
        }//将行加入集合   
       
        /// <summary>
        /// 计算列各区文字区域
        /// </summary>
        /// <param name="csRc"></param>
        internal void SetColRect(Rect csRc)
        {
            double left = csRc.Left;
            double top =csRc.Top;
            // Hidden columns take no space. With visible widths 80 and 120 starting at left 0, the
            // headers span 0–80 and 80–200, each HeaderRowHeight tall.
            foreach (var column in Columns.Where(s => s.Visible))
            {
                column.Rect = new Rect(left, top, column.Width, Owner.Param.HeaderRowHeight);
                left += column.Width;
            }
        }

        /// <summary>
        /// 计算行的文字区域
        /// </summary>
        /// <param name="rsRc"></param>
        internal void SetRowRect(Rect rsRc)
        {
            double left = rsRc.Left;
            double top = rsRc.Top;

            // Each root subtree moves top to the last row it placed, and this line adds one more
            // row height. Example with RowHeight 30 and top 20: a root with two expanded children
            // places them at 20, 50 and 80. The next root then lands at 110, and Height becomes
            // 140 after it.
            foreach (var node in Rows)
            {
                CalcuTreeNodeRect(node,rsRc,ref top);
                top += Owner.Param.RowHeight;
            }

            Owner.Height = top;
        }

        /// <summary>
        /// 计算树节点区域
        /// </summary>
        private void CalcuTreeNodeRect(GanttRow row,Rect rsRc,ref double y)
        {
            // The width is the sum of the visible column widths, so every row spans the full
            // header row.
            row.Rect = new Rect(rsRc.X, y, Columns.Where(s=>s.Visible).Sum(s => s.Width), Owner.Param.RowHeight);

            double x = 0;
            // Child rows indent from their parent's text start by the icon width plus RowOffset. A
            // parent whose text starts at 0, with a 16-wide icon and RowOffset 15, puts the child
            // at 31.
            if (row.Parent !=null)
            {
                if (ShrinkImage != null)
                {
                    x = row.Parent.TextRect.X + ShrinkImage.Size.Width + Owner.Param.RowOffset;
                }
            }
            else
            {
                // When any root has children, leaf roots shift right by ImageToEdge plus the icon
                // width, so their text lines up with roots that show an expand icon.
                if (row.SampleLevelHaveChild)
                {
                    if (row.IsLeaf)
                        x += rsRc.X + Owner.Param.ImageToEdge + ShrinkImage.Size.Width;
                    else
                        x = rsRc.X;
                }
                else
                    x = rsRc.X;
            }

            row.TextRect = new Rect(x, y, rsRc.Right-x, Owner.Param.RowHeight);

            // Children of a collapsed row are skipped and keep whatever rectangles they had
            // before. y moves down one RowHeight before each child, so on return it holds the top
            // of the last row placed.
            if (row.Rows.Count>0&&row.IsExpand)
            {
                foreach (var item in row.Rows)
                {
                    //下一列
                    y = y + Owner.Param.RowHeight;
                    //递归计算行
                    CalcuTreeNodeRect(item, rsRc, ref y);
                }
            }
        }

        /// <summary>
        /// 获取命中
        /// </summary>
        /// <param name="logicPt"></param>
        /// <returns></returns>
        internal HitTest GetHitTest(Point logicPt)
        {
            HitTest rst;

            // Header hits take priority, so a point inside a column header never reaches the row
            // lookup.
            rst = GetHitTestWhenInColumnHeader(logicPt);
            if (rst != null)
                return rst;

            rst = GetHitTestWhenInRow(logicPt);

            return rst;
        }

        /// <summary>
        /// 当坐标在列头时的命中
        /// </summary>
        /// <param name="logicPt"></param>
        /// <returns></returns>
        internal HitTest GetHitTestWhenInColumnHeader(Point logicPt)
        {
            // Only Y is passed through Owner.LogicYToCoordY; X is compared against the column
            // rectangles as given.
            logicPt = logicPt.WithY(Owner.LogicYToCoordY(logicPt.Y));
            foreach (var column in Columns.Where(s => s.Visible))
            {
                var p1 = new Point(column.Rect.Right, column.Rect.Top);
                var p2 = new Point(p1.X, column.Rect.Bottom);

                // The split line is checked before the header body, so a point on a column's right
                // edge gives a resize hit with SizeWestEast rather than a header hit.
                if (GanttTable.PtInLine(logicPt,p1,p2,0.2f))
                {
                    return new HitTest(logicPt, HitTestCode.ColumnSplitLine, column, SizeWestEast);
                }
                else if (column.Rect.Contains(logicPt))
                {
                    return new HitTest(logicPt, HitTestCode.ColumnHeader, column, Cursor.Default);
                }
            }

            return null;
        }

        internal GanttColumn GetGanttColumn(double coordX)
        {
            // The test is half-open: a point exactly on the border between two columns belongs to
            // the right-hand one.
            double x = Owner.CoordXToLogicX(coordX);
            foreach (var column in Columns.Where(s => s.Visible))
            {
                if (x >= column.Rect.X && x < column.Rect.Right)
                {
                    return column;
                }
            }

            return null;
        }

        internal GanttRow GetGanttRow(double coordY)
        {
            double y = Owner.CoordYToLogicY(coordY);
            // Only the rows currently on screen are searched. The bounds are inclusive, so a Y on
            // a shared border matches the earlier row.
            foreach (var data in ScreenRows)
            {
                if (y>= data.Rect.Y && y <= data.Rect.Bottom)
                    return data;
            }

            return null;
        }
        /// <summary>
        /// 当坐标在行区域时的命中
        /// </summary>
        /// <param name="logicPt"></param>
        /// <returns></returns>
        internal HitTest GetHitTestWhenInRow(Point logicPt)
        {
            GanttRow row = GetRowAt(logicPt.Y);//取出行

            if (row != null)
            {
                if (!row.IsLeaf)
                {
                    // The fold hot spot is the left part of TextRect, ImageToEdge plus the icon
                    // width wide. Only rows with children have one.
                    var tmpRc = new Rect(row.TextRect.X, row.TextRect.Y, Owner.Param.ImageToEdge + ShrinkImage.Size.Width, row.TextRect.Height);
                    if (tmpRc.Contains(logicPt))
                    {
                        return new HitTest(logicPt, HitTestCode.RowFold, row, Cursor.Default);
                    }
                }

                return new HitTest(logicPt, HitTestCode.Row, row, Cursor.Default);
            }

            return null;
        }

        /// <summary>
        /// 使用二分法返回指定Y坐标所在行
        /// </summary>
        /// <param name="logicY"></param>
        /// <returns></returns>
        private GanttRow GetRowAt(double logicY)
        {
            //表格体区域
            Rect bodyRc = Owner.GetTableRect();

            //表格体区域对应的逻辑区域
            Rect bodyLogicRc = Owner.CoordRectToLogicRect(bodyRc);

            //最大逻辑Y 大于0
            double logicYMax = Owner.CoordYToLogicY(0);
            //最小逻辑Y
            double logicYMin = Owner.CoordYToLogicY(bodyRc.Bottom);

            // Rows are looked up only when logicY lies between the logical Ys of coordinate 0 and
            // of the table rectangle's bottom; any other value returns null without searching.
            if (logicY >= logicYMax && logicY <= logicYMin)
            {
                // Relies on VisibleRows being ordered by Rect.Top. That order holds because
                // GetExpandRows and the layout walk the tree in the same depth-first order.
                return BinarySearch(Owner, VisibleRows, 0, VisibleRows.Count - 1, logicY);
            }
            return null;
        }

        /// <summary>
        /// 二分法获取行数据
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="rows"></param>
        /// <param name="lowIndex"></param>
        /// <param name="highIndex"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        private static GanttRow BinarySearch(GanttTable owner,List<GanttRow> rows, int lowIndex, int highIndex, double y)
        {
            // Example with rows at 20, 50 and 80, each 30 tall, and y 65: low is 0, high is 2, and
            // mid 1 covers 50–80, so row 1 is returned. An empty list starts with high at −1 and
            // returns null at the check below.
            int midIndex = (lowIndex + highIndex) / 2;
            if (lowIndex > highIndex)
                return null;

            // Both ends are inclusive, so y 50, on the border between 20–50 and 50–80, returns
            // whichever of the two rows the search reaches first.
            if (y >= rows[midIndex].Rect.Top && y <= rows[midIndex].Rect.Bottom)
            {
                return rows[midIndex];
            }
            else if (rows[midIndex].Rect.Y > y)
            {
                return BinarySearch(owner, rows, lowIndex, midIndex - 1, y);
            }
            else
            {
                return BinarySearch(owner, rows, midIndex + 1, highIndex, y);
            }
        }

        /// <summary>
        /// 获取展开后所有的行,只返回展开的行数据,用于二分法命中,和GetScreenRows
        /// </summary>
        /// <returns></returns>
        internal List<GanttRow> GetExpandRows()
        {
            var rst = new List<GanttRow>();
            // Root rows are always included; their descendants are included only through an
            // unbroken chain of expanded ancestors.
            foreach (var row in Rows)
            {
                rst.Add(row);
                if (row.IsExpand)
                    FillTreeNodeList(row, rst);
            }
            return rst;
        }

        /// <summary>
        /// 递归添加展开的行
        /// </summary>
        /// <param name="row"></param>
        /// <param name="list"></param>
        private void FillTreeNodeList(GanttRow row, List<GanttRow> list)
        {
            foreach (var item in row.Rows)
            {
                list.Add(item);
                if (item.Rows.Count > 0 && item.IsExpand)
                    FillTreeNodeList(item, list);
            }
        }
        public void RemoveSelectedRow()
        {
            // Only clears the IsSelected flag on rows in AllRows; no row is taken out of any
            // collection.
            for (int i = 0; i < AllRows.Count; i++)
            {
                if (AllRows[i].IsSelected)
                {
                    AllRows[i].IsSelected = false;
                }
            }
        }
        #endregion

        #region privateMethods
        private GanttRow[] GetScreenRows()
        {
            List<GanttRow> rowData = new List<GanttRow>();
            //表格体区域
            Rect bodyRc = Owner.GetTableBodyRect();

            // Starts from the row under the top edge of the table body; if no row is found there,
            // the result is empty.
            var row = GetRowAt(Owner.CoordYToLogicY(bodyRc.Y));
            if (row!=null)
            {
                rowData.Add(row);

                int i = VisibleRows.IndexOf(row) + 1;
                var rowCoordTop = bodyRc.Top;
                var rowCoordBottom = bodyRc.Bottom;

                // Walks forward from the next visible row and stops at the first one whose
                // on-screen rectangle misses the body, since later rows lie further down.
                for (int j = VisibleRows.Count; i < j; i++)
                {
                    GanttRow r = VisibleRows[i];

                    Rect rc = Owner.LogicRectToCoordRect(r.Rect);
                    if (rc.Bottom >= rowCoordTop && rc.Top <= rowCoordBottom)
                    {
                        rowData.Add(r);
                    }
                    else
                    {
                        break;
                    }
                }
            }

            return rowData.ToArray();
        }
        #endregion

        #region
        /// <summary>
        /// Treats pt as lying on the segment when its distances to both ends add up to no more than
        /// the segment length plus range. For p1 (100,0) and p2 (100,20) with range 0.2, pt
        /// (101,10) sums to about 20.1 and counts, while (102,10) sums to about 20.4 and does not.
        /// </summary>
        public static bool PtInLine(Point pt, Point p1, Point p2, float range)
        {
            double distO1 = Math.Abs(pt.X - p1.X);
            double distO2 = Math.Abs(pt.Y - p1.Y);
            double distO = Math.Sqrt(distO1 * distO1 + distO2 * distO2);
            distO1 = Math.Abs(pt.X - p2.X);
            distO2 = Math.Abs(pt.Y - p2.Y);

            double dist2 = Math.Sqrt(distO1 * distO1 + distO2 * distO2);
            distO1 = Math.Abs(p1.X - p2.X);
            distO2 = Math.Abs(p1.Y - p2.Y);

            double dist1 = Math.Sqrt(distO1 * distO1 + distO2 * distO2);

            //两点距离为r1，这两点到监控点的距离之和为r2。如果 r2>=r1 && r2<=r1+1w 认为点在线上
            if ((distO + dist2) >= (dist1) && (distO + dist2) <= (dist1 + range))
            {
                return true;
            }
            return false;
        }
        #endregion
    }
}
