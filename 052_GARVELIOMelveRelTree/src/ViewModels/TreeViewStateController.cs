/*
 * Keeps a TreeView's expanded items across a refresh that callers wrap between SaveState and
 * LoadState. Nested pairs are tracked on a stack, so only the outermost pair does any work. That
 * outermost SaveState begins init, records the expanded top-level ids and the selected id, and
 * raises IsRefreshing. The matching LoadState ends init and reapplies the expansion.
 */
using Avalonia.Controls;
using GARVELIO.MelveRel.CommonClass;

namespace GARVELIO.MelveRel.Tree.ViewModels;

/// <summary>
///     树控件状态管理器
/// </summary>
public class TreeViewStateController
{
    /// <summary>
    /// Ids of top-level items that had children and were expanded at save time; LoadState expands
    /// exactly these and collapses the rest.
    /// </summary>
    private readonly List<string> expandNodeList;
    private string currentTreeKey; //支持切换树后外部指定树刷新树
    private string focusedId; //记录上次选中的条目，避免离开后重新计算
    private TreeViewItem preNode;
    private string preNodeId;

    /// <summary>
    /// One entry per SaveState: true only for the outermost call. For Save, Save, Load, Load the
    /// stack gets true then false; the first Load pops false and does nothing, and the second pops
    /// true and restores.
    /// </summary>
    private Stack<bool> stateStack; //负负得正原则，保存调用顺序，接着还原顺序保证树属性的正确性
    private int topIndex;
    private TreeView treeList;

    public TreeViewStateController()
        : this(null, "")
    {
    }

    public TreeViewStateController(TreeView treeList, string treeKey = "")
    {
        this.treeList = treeList;
        currentTreeKey = treeKey;
        expandNodeList = new List<string>();
        stateStack = new Stack<bool>();
    }

    public TreeView TreeList
    {
        get => treeList;
        set
        {
            treeList = value;
            // Assigning a different tree drops all saved state, including pending stack entries.
            Clear();
        }
    }

    public bool IsRefreshing { get; private set; }
    public bool IsRecovering { get; private set; }

    public void Clear()
    {
        expandNodeList.Clear();
        stateStack.Clear();
        focusedId = string.Empty;
        preNode = null;
        topIndex = 0;
        preNodeId = string.Empty;
    }

    /// <summary>
    ///     获取展开节点
    /// </summary>
    private void GetExpandedNodes()
    {
        expandNodeList.Clear();
        // Only top-level items are examined, so expansion deeper in the tree is not recorded.
        foreach (TreeViewItem item in TreeList.Items)
            if (item.Items?.Count > 0 && item.IsExpanded)
                expandNodeList.Add((item.DataContext as MTreeNodeEntity).Id);
        // Items without an id are left out of the list.
        expandNodeList.RemoveAll(o => string.IsNullOrEmpty(o));
    }

    /// <summary>
    ///     保存TreeView状态
    /// </summary>
    public void SaveState()
    {
        // Only an empty stack marks the outermost save; nested saves push false and return before
        // touching the tree.
        if (stateStack.Count == 0)
            stateStack.Push(true);
        else
        {
            stateStack.Push(false);
            return;
        }

        // Init stays open until the outermost LoadState pops its true entry and calls EndInit.
        TreeList.BeginInit();
        //树有选中项目
        if (TreeList.SelectedItem != null)
        {
            GetExpandedNodes();
            // The selection may be a TreeViewItem container or the entity itself, so the id is
            // read from whichever form is present.
            focusedId = ((TreeList.SelectedItem as TreeViewItem)?.DataContext as MTreeNodeEntity
                         ?? TreeList.SelectedItem as MTreeNodeEntity)?.Id;
            IsRefreshing = true;
        }
        else
        {
            // With no selection, Clear also empties stateStack, removing the true just pushed, and
            // init ends at once; the matching LoadState then finds an empty stack and restores
            // nothing.
            Clear();
            TreeList.EndInit();
        }
    }

    /// <summary>
    ///     加载TreeView状态
    /// </summary>
    public void LoadState()
    {
        try
        {
            // False entries from nested saves are popped and ignored.
            if (stateStack.Count != 0)
                if (stateStack.Pop())
                {
                    TreeList.EndInit();
                    IsRefreshing = false;
                    IsRecovering = true;
                    foreach (TreeViewItem item in TreeList.Items)
                        if (expandNodeList.Contains((item.DataContext as MTreeNodeEntity).Id))
                            item.IsExpanded = true;
                        else
                            item.IsExpanded = false;
                }
        }
        catch (Exception ex)
        {
        }
    }
}
