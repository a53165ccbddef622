/*
 * Table-side settings: adds the indent for each child level and an image flag that redraws the
 * owner when it changes.
 */
using Avalonia.Controls;
using Avalonia.Media;

namespace MelveRel.Controls.GanttChart.Common
{
    /// <summary>
    /// 参数对象
    /// </summary>
    public class TableParam : GanttParam
    {
        #region Field
        bool m_isDrawImage = true;
        #endregion

        #region Properties
        /// <summary>
        /// GanttTableModel.CalcuTreeNodeRect adds this to the icon width for each tree level.
        /// </summary>
        public int RowOffset { get; set; } = 15;//子节点位移像素
        public bool IsDrawImage {
            get { return m_isDrawImage; }
            set 
            { 
                if (m_isDrawImage != value)
                {
                    m_isDrawImage = value; 
                    // Called without a null check, so the owner given to the constructor must be
                    // non-null before this flag changes.
                    m_owner.InvalidateVisual();
                }
            }
        }//绘制图标
        #endregion

        #region Ctor
        public TableParam(Control owenr) : base(owenr)
        {
        }
        #endregion
    }
}
