/*
 * Holds the state of a two-tree mapping editor: source and target TreeNode collections, the
 * selected node on each side, and the MappingConnection links between them. Three ReactiveCommands
 * create, delete or clear links based on the two selections, and each one that changes the links
 * fires MappingUpdated so a listening view can redraw. ExpandTreeNode marks every node on one side
 * as expanded, then raises TreeExpansionRequested and a property change for that side's
 * collection. The constructor fills both sides with sample trees and expands the target side.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using MelveRel.Controls.TreeMap.Models;
using ReactiveUI;

namespace MelveRel.Controls.TreeMap.ViewModels;

public class TreeMapViewModel : ViewModelBase
{
    // 映射更新事件与节点展开事件
    public event Action? MappingUpdated;
    /// <summary>
    /// The argument is true for the source (left) tree and false for the target (right) tree,
    /// matching ExpandTreeNode's parameter.
    /// </summary>
    public event Action<bool>? TreeExpansionRequested;

    // 选中的节点
    private TreeNode? _selectedSourceNode;
    private TreeNode? _selectedTargetNode;

    // 中间的命令按钮
    public ReactiveCommand<Unit, Unit> CreateMappingCommand { get; }
    public ReactiveCommand<Unit, Unit> DeleteMappingCommand { get; }
    public ReactiveCommand<Unit, Unit> ClearAllMappingsCommand { get; }

    // 左侧和右侧的节点集合
    private ObservableCollection<TreeNode> _sourceNodes = new();
    private ObservableCollection<TreeNode> _targetNodes = new();

    // 映射关系集合
    private ObservableCollection<MappingConnection> _mappings = new();

    /// <summary>
    /// The selections are read only when a command runs, so changing them does not alter any
    /// existing mapping.
    /// </summary>
    public TreeNode? SelectedSourceNode
    {
        get => _selectedSourceNode;
        set
        {
            this.RaiseAndSetIfChanged(ref _selectedSourceNode, value);
            UpdateCommandStates();
        }
    }

    public TreeNode? SelectedTargetNode
    {
        get => _selectedTargetNode;
        set
        {
            this.RaiseAndSetIfChanged(ref _selectedTargetNode, value);
            UpdateCommandStates();
        }
    }

    public ObservableCollection<TreeNode> SourceNodes
    {
        get { return _sourceNodes; }
        set
        {
            this.RaiseAndSetIfChanged(ref _sourceNodes, value);
        }
    }

    public ObservableCollection<TreeNode> TargetNodes
    {
        get { return _targetNodes; }
        set
        {
            this.RaiseAndSetIfChanged(ref _targetNodes, value);
        }
    }
    public ObservableCollection<MappingConnection> Mappings
    {
        get { return _mappings; }
        set
        {
            this.RaiseAndSetIfChanged(ref _mappings, value);
        }
    }
    public TreeMapViewModel()
    {
        // 初始化命令
        CreateMappingCommand = ReactiveCommand.Create(CreateMapping);
        DeleteMappingCommand = ReactiveCommand.Create(DeleteMapping);
        ClearAllMappingsCommand = ReactiveCommand.Create(ClearAllMappings);

        // 订阅映射集合的变化
        Mappings.CollectionChanged += (s, e) => { };

        // 初始化数据
        InitializeSampleData();
    }

    /// <summary>
    /// 触发映射更新事件
    /// </summary>
    public void RaiseMappingUpdated()
    {
        MappingUpdated?.Invoke();
    }

    /// <summary>
    /// 更新命令状态
    /// </summary>
    private void UpdateCommandStates()
    {
    }
    /// <summary>
    /// 初始化示例数据
    /// </summary>
    private void InitializeSampleData()
    {
        // 左侧节点示例
        var modelElement = new TreeNode("元素属性");
        var generalization = new TreeNode("泛化");
        var isFinalSpecialization = new TreeNode("是否最终特化");
        var isTemplateMarker = new TreeNode("包含模板标记");
        var containsUseCase = new TreeNode("包含用例");

        generalization.AddChild(isFinalSpecialization);
        generalization.AddChild(isTemplateMarker);
        generalization.AddChild(containsUseCase);
        modelElement.AddChild(generalization);

        SourceNodes.Add(modelElement);

        // 右侧节点示例
        var excelColumn = new TreeNode("Excel列");
        var name = new TreeNode("Name");
        var property1 = new TreeNode("Property1");
        var property2 = new TreeNode("Property2");
        var property3 = new TreeNode("Property3");

        excelColumn.AddChild(name);
        excelColumn.AddChild(property1);
        excelColumn.AddChild(property2);
        excelColumn.AddChild(property3);

        TargetNodes.Add(excelColumn);

        // Only the target tree is expanded here. The events have no subscribers yet during
        // construction, so the only effect is setting IsExpanded.
        ExpandTreeNode(false);
    }

    /// <summary>
    /// 创建映射
    /// </summary>
    private void CreateMapping()
    {
        // Both ends must be selected; otherwise the command does nothing and raises no event.
        if (SelectedSourceNode == null || SelectedTargetNode == null) return;

        // 检查是否已经存在相同的映射
        var existingMapping = Mappings.FirstOrDefault(m => 
            m.SourceNode == SelectedSourceNode && m.TargetNode == SelectedTargetNode);

        if (existingMapping == null)
        {
            var mapping = new MappingConnection(SelectedSourceNode, SelectedTargetNode);
            Mappings.Add(mapping);
            
            // 触发映射更新事件
            MappingUpdated?.Invoke();
        }
    }

    /// <summary>
    /// 删除选中的映射
    /// </summary>
    private void DeleteMapping()
    {
        // With both ends selected only the mapping between them is deleted; with one end selected
        // all its links are, and with no selection nothing matches.
        var mappingsToDelete = Mappings.Where(m => SelectedSourceNode != null && SelectedTargetNode != null
            ? m.SourceNode == SelectedSourceNode && m.TargetNode == SelectedTargetNode
            : m.SourceNode == SelectedSourceNode || m.TargetNode == SelectedTargetNode).ToList();

        foreach (var mapping in mappingsToDelete)
        {
            Mappings.Remove(mapping);
        }

        // The event fires only when at least one link was removed.
        if (mappingsToDelete.Any())
        {
            MappingUpdated?.Invoke();
        }
    }

    /// <summary>
    /// 清除所有映射
    /// </summary>
    private void ClearAllMappings()
    {
        Mappings.Clear();
        // The event is raised even when the list was already empty.
        MappingUpdated?.Invoke();
    }

    /// <summary>
    /// 添加左侧节点
    /// </summary>
    /// <param name="node"></param>
    public void AddSourceNode(TreeNode node)
    {
        // New nodes are not expanded and no event is raised; call ExpandTreeNode to expand them.
        SourceNodes.Add(node);
    }

    /// <summary>
    /// 添加右侧节点
    /// </summary>
    /// <param name="node"></param>
    public void AddTargetNode(TreeNode node)
    {
        TargetNodes.Add(node);
    }

    /// <summary>
    /// 高亮显示指定映射
    /// </summary>
    /// <param name="mapping"></param>
    /// <param name="highlight"></param>
    public void HighlightMapping(MappingConnection mapping, bool highlight = true)
    {
        // Sets the flag on the given object even if it is not in Mappings, then asks the view to
        // redraw.
        mapping.IsHighlighted = highlight;
        MappingUpdated?.Invoke();
    }

    /// <summary>
    /// 展开左/右侧树节点
    /// </summary>
    public void ExpandTreeNode(bool isLeftTree)
    {
        ObservableCollection<TreeNode> roots =
            isLeftTree ? SourceNodes : TargetNodes;
        // An empty side returns early without raising either notification.
        if (roots.Count == 0) return;

        //递归展开指定树节点
        foreach (TreeNode item in roots)
        {
            ExpandNodeRecursive(item);
        }

        // 触发事件通知视图刷新
        TreeExpansionRequested?.Invoke(isLeftTree);

        // 手动触发属性更新，确保TreeView刷新
        this.RaisePropertyChanged(isLeftTree ? nameof(SourceNodes) : nameof(TargetNodes));
    }

    /// <summary>
    /// Depth-first walk that sets IsExpanded on the node and on all its descendants, with recursion
    /// as deep as the tree.
    /// </summary>
    private void ExpandNodeRecursive(TreeNode node)
    {
        if (node == null) return;

        node.IsExpanded = true;
        foreach (TreeNode item in node.Children)
        {
            ExpandNodeRecursive(item);
        }
    }
}
