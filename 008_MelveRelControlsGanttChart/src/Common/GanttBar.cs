/*
 * Models one row of a Gantt chart as a node in a tree, carrying its identifiers, its milestones,
 * the time items drawn on the row and its child bars. The three collections are created on first
 * access, so reading any of them is never null. Adding a bar to another bar's Bars collection sets
 * the child's Parent to that owner, which is how Root and the tree structure are built. The
 * display state (IsSelected, IsExpand, RowRect) is kept on the bar itself.
 */
using Avalonia;
using Avalonia.Media;
namespace MelveRel.Controls.GanttChart.Common;

/// <summary>
/// Gantt表示的一条数据
/// </summary>
public class GanttBar
{

    #region - 属性 -
    public string ID { get; private set; }
    public string BusinessID { get; private set; }
    public string PID { get; private set; }
    public string Name { get; private set; }

    /// <summary>
    /// Backing field for Milestones; it stays null until the property is first read.
    /// </summary>
    private Milestone.Collection? m_milestons;
    /// <summary>
    /// 单个数据的Item
    /// </summary>
    public Milestone.Collection Milestones
    {
        // Creates the collection on first access, so callers can add to it directly without
        // checking for null.
        get
        {
            if (this.m_milestons == null)
                this.m_milestons = new Milestone.Collection();
            return this.m_milestons;
        }
    }

    /// <summary>
    /// 子数据
    /// </summary>
    public GanttBar.Collection Bars
    {
        get
        {
            if (this.m_bars == null)
                this.m_bars = new GanttBar.Collection(this);
            return this.m_bars;
        }
    }
    /// <summary>
    /// 父数据
    /// </summary>
    public GanttBar? Parent { get; private set; }
    
    /// <summary>
    /// 最高层的父数据
    /// </summary>
    internal GanttBar? Root
    {
        // Walks up Parent links to the top ancestor, e.g. for A > B > C, C.Root is A. A bar with
        // no parent returns null, not itself.
        get
        {
            GanttBar? temp = this.Parent;
            while (temp != null && temp.Parent != null)
                temp = temp.Parent;
            return temp;
        }
    }
    /// <summary>
    /// 是否选择中
    /// </summary>
    internal bool IsSelected { get; set; }
    
    /// <summary>
    /// 是否是叶子节点
    /// </summary>
    internal bool IsLeaf
    {
        // Reading Bars here creates the empty child collection if none exists, so this check
        // allocates on first use.
        get
        {
            return this.Bars.Count == 0;
        }
    }

    /// <summary>
    /// 行的范围，用于扩展功能
    /// </summary>
    internal Rect RowRect { get; set; }

    /// <summary>
    /// 显示的数据
    /// </summary>
    public GanttBarItem.Collection Items
    {
        get
        {
            if (this.m_items == null)
                this.m_items = new GanttBarItem.Collection(this);
            return this.m_items;
        }
    }
    #endregion

    #region - 私有字段 -
    /// <summary>
    /// 显示的数据
    /// </summary>
    private GanttBarItem.Collection? m_items = null;
    /// <summary>
    /// 子数据
    /// </summary>
    private GanttBar.Collection? m_bars = null;
    #endregion

    #region - 显示相关字段 -
    /// <summary>
    /// 是否展开，用于显示
    /// </summary>
    internal bool IsExpand { get; set; } = true;
    #endregion
    #region - 构造事件 -
    public GanttBar(string id, string business, string pID, string name)
    {
        ID = id;
        BusinessID = business;
        PID = pID;
        Name = name;
    }

    #endregion

    #region - 停靠方法 -
    public override string ToString()
    {
        return this.Name;
    }

    /// <summary>
    /// The copy gets the same identifiers and a clone of each item. It gets no Parent, no child
    /// bars and no milestones.
    /// </summary>
    public GanttBar Clone()
    {
        GanttBar bar = new GanttBar(ID, BusinessID, PID, Name);
        foreach (GanttBarItem item in Items)
        {
            bar.Items.Add(item.Clone());
        }
        return bar;
    }
    #endregion

    #region - 附加类 -

    /// <summary>
    /// 子对象集合类
    /// </summary>
    public class Collection : System.Collections.ObjectModel.Collection<GanttBar>
    {

        #region - 事件 -
        /// <summary>
        /// This is where Parent gets its value. Insert calls InsertItem, and so does Add.
        /// </summary>
        protected override void InsertItem(int index, GanttBar item)
        {
            item.Parent = m_owner;
            base.InsertItem(index, item);
        }
        #endregion

        #region - 构造事件 -
        /// <summary>
        /// The owner becomes the Parent of each bar inserted into this collection.
        /// </summary>
        public Collection(GanttBar owner)
        {
            this.m_owner = owner;
        }
        #endregion

        #region - 私有方法 -

        private GanttBar m_owner;

        #endregion


    }
    #endregion
}
