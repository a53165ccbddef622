/*
 * Holds a link between a source and a target TreeNode, plus highlight and selection flags. Each
 * property raises a ReactiveUI change notification only when its value actually changes, so bound
 * views can update the connection.
 */
using MelveRel.Controls.TreeMap.ViewModels;
using ReactiveUI;

namespace MelveRel.Controls.TreeMap.Models
{
    /// <summary>
    /// 树节点之间的映射关系模型
    /// </summary>
    public class MappingConnection : ViewModelBase
    {
        /// <summary>
        /// Either end may be null, because the constructor defaults both nodes to null.
        /// TreeMapService.IsValidMapping is the check that rejects such a half-built connection.
        /// </summary>
        private TreeNode _sourceNode;
        /// <summary>
        /// 源节点
        /// </summary>
        public TreeNode SourceNode
        {
            get => _sourceNode;
            set => this.RaiseAndSetIfChanged(ref _sourceNode, value);
        }
        
        private TreeNode _targetNode;
        /// <summary>
        /// 目标节点
        /// </summary>
        public TreeNode TargetNode
        {
            get => _targetNode;
            set => this.RaiseAndSetIfChanged(ref _targetNode, value);
        }
        
        private bool _isHighlighted;
        /// <summary>
        /// 是否高亮显示连接
        /// </summary>
        public bool IsHighlighted
        {
            get => _isHighlighted;
            set => this.RaiseAndSetIfChanged(ref _isHighlighted, value);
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
        /// 构造函数
        /// </summary>
        /// <param name="sourceNode">源节点</param>
        /// <param name="targetNode">目标节点</param>
        public MappingConnection(TreeNode? sourceNode = null, TreeNode? targetNode = null)
        {
            // Assigning through the properties rather than the fields means construction also goes
            // through RaiseAndSetIfChanged, so a connection can be built first and have its ends
            // chosen later.
            SourceNode = sourceNode;
            TargetNode = targetNode;
        }
    }
}
