/*
 * Represents one time bar in a gantt row: its start, end and optional progress time, an icon, and
 * the drawing rectangle filled in by the control. Identity and name are fixed at construction,
 * while the times and image stay settable afterwards. The nested Collection sets each inserted
 * bar's Owner to the row that owns the collection, and that is the only place Owner is assigned.
 */
using Avalonia;
using Avalonia.Media;
using System;

namespace MelveRel.Controls.GanttChart.Common
{
    /// <summary>
    /// 甘特图一行中显示的一个槽（时间段）
    /// </summary>
    public class GanttBarItem
    {
        #region - 属性 -
        public string ID { get; private set; }
        public string BusinessID { get; private set; }
        public string Name { get; private set; }

        /// <summary>
        /// 开始时间
        /// </summary>
        public DateTime StartTime { get; set; }
        /// <summary>
        /// 结束时间
        /// </summary>
        public DateTime EndTime { get; set; }
        /// <summary>
        /// 进度时间，DateTime.MinValue 表示没有进度线
        /// </summary>
        public DateTime CurrTime { get; set; }

        /// <summary>
        /// 图标
        /// </summary>
        public IImage? Image { get; set; }

        /// <summary>
        /// 所属的行数据，加入GanttBar.Items时设置
        /// </summary>
        public GanttBar? Owner { get; private set; }

        /// <summary>
        /// 槽的绘制区域（逻辑坐标）
        /// </summary>
        public Rect BarRect { get; internal set; }
        #endregion

        #region - 构造 -
        /// <summary>
        /// Omitting currTime gives default(DateTime), which equals DateTime.MinValue and so means
        /// no progress line.
        /// </summary>
        public GanttBarItem(string id, string businessID, string name, DateTime startTime, DateTime endTime, DateTime currTime = default, IImage? image = null)
        {
            ID = id;
            BusinessID = businessID;
            Name = name;
            StartTime = startTime;
            EndTime = endTime;
            CurrTime = currTime;
            Image = image;
        }
        #endregion

        #region - 方法 -
        public override string ToString()
        {
            return this.Name;
        }

        /// <summary>
        /// Copies the identifiers, times and image; Owner and BarRect are not copied.
        /// </summary>
        public GanttBarItem Clone()
        {
            // The copy has a null Owner and a zero BarRect until it is added to a collection and
            // its rectangle is set.
            return new GanttBarItem(ID, BusinessID, Name, StartTime, EndTime, CurrTime, Image);
        }
        #endregion

        #region - 附加类 -
        /// <summary>
        /// 槽集合，加入的槽以集合的所有者为Owner
        /// </summary>
        public class Collection : System.Collections.ObjectModel.Collection<GanttBarItem>
        {
            private readonly GanttBar m_owner;

            public Collection(GanttBar owner)
            {
                m_owner = owner;
            }

            protected override void InsertItem(int index, GanttBarItem item)
            {
                // Owner is assigned before the base insert, so the bar already points to its row
                // once it is in the list.
                item.Owner = m_owner;
                base.InsertItem(index, item);
            }
        }
        #endregion
    }
}
