/*
 * Models one node of a tree whose bindable properties (name, attached data, expansion, selection,
 * child list) raise ReactiveUI change notifications when their values change. Parent links stay in
 * step with the child list only through AddChild and RemoveChild. Adding to Children directly
 * leaves Parent unset, and TreeMapService.GetNodePath relies on Parent to walk upward.
 */
using System.Collections.Generic;
using MelveRel.Controls.TreeMap.ViewModels;
using ReactiveUI;

namespace MelveRel.Controls.TreeMap.Models
{
    /// <summary>
    /// 树节点模型类
    /// </summary>
    public class TreeNode : ViewModelBase
    {
        private string _name = string.Empty;
        /// <summary>
        /// 节点名称
        /// </summary>
        public string Name
        {
            get => _name;
            set => this.RaiseAndSetIfChanged(ref _name, value);
        }
        
        private object? _data;
        /// <summary>
        /// 节点关联数据
        /// </summary>
        public object? Data
        {
            get => _data;
            set => this.RaiseAndSetIfChanged(ref _data, value);
        }
        
        /// <summary>
        /// New nodes start expanded, and TreeMapService.CloneNode copies this flag onto the copy.
        /// </summary>
        private bool _isExpanded = true;
        /// <summary>
        /// 是否展开
        /// </summary>
        public bool IsExpanded
        {
            get => _isExpanded;
            set => this.RaiseAndSetIfChanged(ref _isExpanded, value);
        }
        
        private bool _isSelected;
        /// <summary>
        /// 是否被选中
        /// </summary>
        public bool IsSelected
        {
            get => _isSelected;
            set => this.RaiseAndSetIfChanged(ref _isSelected, value);
        }
        
        /// <summary>
        /// Children is a plain List, so adding or removing items raises no notification; only
        /// replacing the whole list through the setter does.
        /// </summary>
        private List<TreeNode> _children = new();
        /// <summary>
        /// 子节点集合
        /// </summary>
        public List<TreeNode> Children
        {
            get => _children;
            set
            {
                // A null value is swapped for a new empty list, so Children is never null and the
                // recursive walks in TreeMapService can iterate it without checks.
                if (value != null)
                {
                    this.RaiseAndSetIfChanged(ref _children, value);
                }
                else
                {
                    this.RaiseAndSetIfChanged(ref _children, new List<TreeNode>());
                }
            }
        }
        
        /// <summary>
        /// 父节点
        /// </summary>
        public TreeNode? Parent { get; set; }
        
        /// <summary>
        /// 创建树节点
        /// </summary>
        /// <param name="name">节点名称</param>
        /// <param name="data">节点数据</param>
        public TreeNode(string name, object? data = null)
        {
            Name = name;
            Data = data;
        }
        
        /// <summary>
        /// 添加子节点
        /// </summary>
        /// <param name="child">子节点</param>
        public void AddChild(TreeNode child)
        {
            // Setting Parent here is what lets GetNodePath climb from this child. The child is not
            // taken out of any earlier parent's list, so call RemoveChild on the old parent first
            // when moving a node.
            child.Parent = this;
            Children.Add(child);
        }
        
        /// <summary>
        /// 移除子节点
        /// </summary>
        /// <param name="child">子节点</param>
        public void RemoveChild(TreeNode child)
        {
            // Parent is cleared even when the child was not in this list, because List.Remove then
            // simply returns false.
            child.Parent = null;
            Children.Remove(child);
        }
    }
}
