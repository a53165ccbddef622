/*
 * One node of the table's row tree, holding cell values in column order plus layout rectangles
 * that GanttTableModel fills in. Values are reached by column object, column name or position. The
 * column and name indexers resolve to an index in Table.Columns and fall through to the position
 * indexer, whose setter asks the table's owner to redraw. Child rows live in a nested Collection
 * that sets each inserted row's Parent, which Root, Index and the tree layout rely on.
 * GanttTableModel.CreateRow sets Table; without it, Values stays null.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelveRel.Controls.GanttChart.Common
{
    /// <summary>
    /// 行类
    /// </summary>
    public class GanttRow
    {
        #region Fields
        private string m_id;//唯一ID
        #endregion

        #region Properties
        public string ID
        {
            get
            {
                // A missing or empty ID is replaced by a new GUID on first read and kept from then
                // on.
                if(string.IsNullOrEmpty(m_id))
                    m_id = Guid.NewGuid().ToString();
                return m_id;
            }
            set { m_id = value; }
        }//唯一标识
        public string BusinessID { get; private set; }//业务ID
        public string PID { get; private set; }//父ID

        public object this[GanttColumn column]
        {
            get 
            {
                // A row with no Table throws the same "no such column" exception as an unknown
                // column.
                var index = Table == null ? -1 : Table.Columns.IndexOf(column);
                if (index > -1)
                    return this[index];
                else throw new Exception("表中没有相应列");
            }
            set 
            {
                var index = Table == null ? -1 : Table.Columns.IndexOf(column);
                if (index > -1)
                {
                    this[index] = value;
                }
                else throw new Exception("表中没有相应列");
            }
        }
        public object this[string name]
        {
            get
            {
                // When column names repeat, the first column whose Name matches wins.
                var column = Table == null?null : Table.Columns.FirstOrDefault(s => s.Name == name);
                if (column != null)
                    return this[column];
                else throw new Exception($"未找到名称为'{name}'的列");
            }
            set
            {
                var column = Table == null ? null : Table.Columns.FirstOrDefault(s => s.Name == name);
                if (column != null)
                    this[column]= value;
                else throw new Exception($"未找到名称为'{name}'的列");
            }
        }
        public object this[int i]
        {
            get 
            {
                // An index at or past the column count throws here; a negative index passes this
                // check, and List then throws ArgumentOutOfRangeException.
                if (Values.Count > i)
                    return Values[i];
                else
                    throw new Exception("超出列数索引");
            }
            set 
            { 
                if(Values.Count>i)
                {
                    Values[i]=value;
                    // Every successful write redraws the owning GanttTable's visual; a null Table
                    // skips the redraw.
                    Table?.Owner.InvalidateVisual();
                }
                else
                    throw new Exception("超出列数索引");
            }
        }

        public bool IsSelected { get; set; }
        public object Tag { get; set; }
        public bool IsExpand { get; set; }=true;
        #endregion

        #region Ctor
        internal GanttRow(string businessID,string pid) 
        {
            BusinessID = businessID;
            PID= pid;
        }
        internal GanttRow(string businessID, string pid,IImage img)
        {
            BusinessID = businessID;
            PID = pid;
            Image = img;
        }
        #endregion

        #region Methods
        public override string ToString()
        {
            // Shows the first cell's text, or an empty string when there are no values or the
            // first value is null.
            return Values.Count>0? Values[0]!=null?Values[0].ToString():"":"";
        }
        /// <summary>
        /// 赋值
        /// </summary>
        /// <param name="objs"></param>
        public void AddValue(params object[] objs)
        {
            if (objs == null) return;
            // Values beyond the column count are dropped. With 3 columns, AddValue(a, b, c, d)
            // fills three cells and ignores d. Unlike the indexer, this requests no redraw.
            for (int i=0;i<objs.Length;i++)
            {
                if (i< Values.Count)
                    Values[i] = objs[i];
            }
        }
        #endregion

        #region Public
        public IImage Image { get; set; }//关联图片

        /// <summary>
        /// Child list that sets Parent on every added or inserted row. The table's top-level list
        /// is built with a null owner, so root rows keep a null Parent.
        /// </summary>
        public class Collection : System.Collections.ObjectModel.Collection<GanttRow>
        {
            private GanttRow m_owner;

            public Collection(GanttRow owner)
            {
                m_owner = owner;
            }

            protected override void InsertItem(int index, GanttRow item)
            {
                item.Parent = m_owner;
                base.InsertItem(index, item);
            }

        }  
       
        #endregion

        #region Internal
        internal GanttRow Root
        {
            get
            {
                var p = Parent;
                // Walks up to the ancestor that has no parent. For C under B under A it returns A;
                // for a root row it returns null, since that row's own Parent is null.
                while (p != null && p.Parent != null)
                {
                    p = p.Parent;
                }
                return p;
            }
        }
        internal GanttRow Parent { get; private set; }
        internal int Index
        {
            // Position among its siblings; root rows report -1 even though they sit in Table.Rows.
            get { return Parent == null ? -1 : Parent.Rows.IndexOf(this); }
        }
        internal bool IsLeaf
        {
            get { return Rows.Count == 0; }
        }
        internal Collection Rows
        {
            get
            {
                if (m_rows == null)
                {
                    m_rows = new Collection(this);
                }
                return m_rows;
            }
        }
        internal List<object> Values //行对应值
        {
            get 
            {
                // Created on first read with one null slot for each column that exists at that
                // moment; columns added later don't extend it.
                if(Table!=null && m_values == null)
                {
                    m_values = new List<object>(Table.Columns.Count);
                    while (m_values.Count < Table.Columns.Count)
                    {
                        m_values.Add(null);
                    }
                }
                return m_values;
            }
        }
        
        internal GanttTableModel Table { get; set; }

        /// <summary>
        /// Where the text starts after indentation; also the origin of the fold-icon hit area.
        /// </summary>
        internal Rect TextRect { get; set; }//文字绘制区域
        /// <summary>
        /// The full row rectangle across all visible columns, used for row hit tests.
        /// </summary>
        internal Rect Rect { get; set; }//绘制区域

        /// <summary>
        /// Reports whether any top-level row of the table has children. CalcuTreeNodeRect uses this
        /// to indent leaf root rows past the expand-icon column.
        /// </summary>
        internal bool SampleLevelHaveChild
        {
            get
            {
                Collection lst = null;
                if (lst == null)
                {
                    lst = Table?.Rows;
                }
                else
                {
                    lst = Parent?.Rows;
                }
                return lst?.FirstOrDefault(s => !s.IsLeaf) != null;
            }
        }
        #endregion

        #region Private
        Collection m_rows = null;
        List<object> m_values = null;
        #endregion
    }
}
