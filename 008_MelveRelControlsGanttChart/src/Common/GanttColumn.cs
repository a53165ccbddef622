/*
 * Describes one column of the gantt table: its name, data type, width limits, visibility, whether
 * it is the main tree column, and the editor that opens on double-click. Type fixes how
 * GanttCellEditor converts edited text. Rect holds the header area and is set inside the library;
 * the editor uses its X to place the text box. The nested Collection holds a table model's
 * columns.
 */
using Avalonia;
using System;
using System.Collections.Generic;

namespace MelveRel.Controls.GanttChart.Common
{
    /// <summary>
    /// 表格列
    /// </summary>
    public class GanttColumn
    {
        #region Properties
        /// <summary>
        /// 列名，绘制在列头
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 列数据类型，编辑后的文本按此类型转换
        /// </summary>
        public Type Type { get; private set; }
        /// <summary>
        /// 列宽
        /// </summary>
        public double Width { get; set; } = 100;
        /// <summary>
        /// 拖动分割线时的最小列宽
        /// </summary>
        public double MinWidth { get; set; } = 20;
        /// <summary>
        /// 是否显示
        /// </summary>
        public bool Visible { get; set; } = true;
        /// <summary>
        /// 是否主列（带折叠图标和行图标的树列）
        /// </summary>
        public bool IsMain { get; set; }
        /// <summary>
        /// 单元格编辑器，双击单元格时打开；为null时该列不可编辑
        /// </summary>
        public GanttCellEditor? Editor { get; set; }

        /// <summary>
        /// 列头区域
        /// </summary>
        internal Rect Rect { get; set; }
        #endregion

        #region Ctor
        /// <summary>
        /// Each column gets its own GanttCellEditor, so columns start editable. Type has a private
        /// setter, so only this constructor sets it.
        /// </summary>
        public GanttColumn(string name, Type type)
        {
            Name = name;
            Type = type;
            Editor = new GanttCellEditor();
        }
        #endregion

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// 列集合
        /// </summary>
        public class Collection : System.Collections.ObjectModel.Collection<GanttColumn>
        {
            private readonly GanttTableModel m_owner;

            public Collection(GanttTableModel owner)
            {
                m_owner = owner;
            }

            /// <summary>
            /// Adds the columns one at a time through Add, keeping the given order; a null sequence
            /// throws when enumerated.
            /// </summary>
            public void AddRange(IEnumerable<GanttColumn> columns)
            {
                foreach (var column in columns)
                    Add(column);
            }
        }
    }
}
