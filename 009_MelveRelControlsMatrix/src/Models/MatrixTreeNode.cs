using Avalonia;
using Avalonia.Media;
using MelveRel.Controls.Matrix.Common;
using MelveRel.Controls.Matrix.Views;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace MelveRel.Controls.Matrix.Models
{
    /// <summary>
    /// 矩阵行树/列树的节点。
    /// 节点的区域（Rect）由所在树排布；折叠图标、图标和文本区域由Rect按所在树的方向推出：
    /// 行树自左向右为 折叠图标、图标、文本；列树自上向下为 折叠图标、图标、文本（文本自下向上竖排）。
    /// </summary>
    public class MatrixTreeNode
    {
        #region Fields
        private string m_name;
        private MatrixTree? m_tree;
        private FormattedText? m_formattedText;
        private Collection? m_nodes;
        #endregion

        #region Properties
        /// <summary>
        /// 唯一标识
        /// </summary>
        public string ID { get; private set; }

        /// <summary>
        /// 父节点ID，为空表示根节点
        /// </summary>
        public string PID { get; set; }

        /// <summary>
        /// 显示名称
        /// </summary>
        public string Name
        {
            get => m_name;
            set
            {
                if (m_name != value)
                {
                    m_name = value;
                    m_formattedText = null;
                }
            }
        }

        /// <summary>
        /// 业务数据
        /// </summary>
        public object Tag { get; set; }

        /// <summary>
        /// 节点图标
        /// </summary>
        public IImage? Image { get; set; }

        /// <summary>
        /// 虚拟节点（分组等不对应模型元素的节点），其单元格显示子孙节点的关系个数
        /// </summary>
        public bool IsVirtualNode { get; set; }

        /// <summary>
        /// 是否展开
        /// </summary>
        public bool IsExpand { get; set; } = true;

        /// <summary>
        /// 是否选中
        /// </summary>
        public bool IsSelected { get; set; }

        /// <summary>
        /// 是否叶子节点
        /// </summary>
        public bool IsLeaf => Nodes.Count == 0;

        /// <summary>
        /// 父节点，加入某节点的Nodes时设置；根节点为null
        /// </summary>
        public MatrixTreeNode? Parent { get; private set; }

        /// <summary>
        /// 子节点
        /// </summary>
        public Collection Nodes
        {
            get
            {
                if (m_nodes == null)
                    m_nodes = new Collection(this);
                return m_nodes;
            }
        }

        /// <summary>
        /// 所在的树；换树时文本重新排版
        /// </summary>
        public MatrixTree? Tree
        {
            get => m_tree;
            set
            {
                if (m_tree != value)
                {
                    m_tree = value;
                    m_formattedText = null;
                }
            }
        }

        /// <summary>
        /// 节点区域
        /// </summary>
        public Rect Rect { get; set; }

        /// <summary>
        /// 名称文本宽度（像素）
        /// </summary>
        public int NameLength { get; set; }

        /// <summary>
        /// 名称的排版文本，按矩阵参数的字体生成
        /// </summary>
        public FormattedText? FormattedText
        {
            get
            {
                if (m_formattedText == null && m_name != null)
                {
                    var param = MatrixControl.Param;
                    m_formattedText = new FormattedText(m_name,
                        CultureInfo.InvariantCulture,
                        FlowDirection.LeftToRight,
                        new Typeface(param.FontName),
                        param.FontSize,
                        param.FontBrush)
                    {
                        TextAlignment = TextAlignment.Left,
                        Trimming = TextTrimming.CharacterEllipsis
                    };
                }
                return m_formattedText;
            }
        }

        /// <summary>
        /// 折叠图标区域
        /// </summary>
        public Rect FoldRect
        {
            get
            {
                var size = GetFoldSize();
                if (IsHorizontal)
                    return new Rect(Rect.X + (Rect.Width - size.Width) / 2, Rect.Y + MatrixTree.Interval, size.Width, size.Height);
                return new Rect(Rect.X, Rect.Y + (Rect.Height - size.Height) / 2, size.Width, size.Height);
            }
        }

        /// <summary>
        /// 图标区域，没有图标时为折叠图标之后的空区域
        /// </summary>
        public Rect ImageRect
        {
            get
            {
                var fold = FoldRect;
                double zoom = Zoom;
                double w = Image == null ? 0 : Image.Size.Width * zoom;
                double h = Image == null ? 0 : Image.Size.Height * zoom;
                if (IsHorizontal)
                    return new Rect(Rect.X + (Rect.Width - w) / 2, fold.Bottom + MatrixTree.Interval, w, h);
                return new Rect(fold.Right + MatrixTree.Interval, Rect.Y + (Rect.Height - h) / 2, w, h);
            }
        }

        /// <summary>
        /// 文本区域
        /// </summary>
        public Rect TextRect
        {
            get
            {
                var start = Image == null ? FoldRect : ImageRect;
                if (IsHorizontal)
                {
                    double y = start.Bottom + MatrixTree.Interval;
                    return new Rect(Rect.X, y, Rect.Width, Math.Max(0, Rect.Bottom - y));
                }
                double x = start.Right + MatrixTree.Interval;
                return new Rect(x, Rect.Y, Math.Max(0, Rect.Right - x), Rect.Height);
            }
        }
        #endregion

        #region Ctor
        /// <summary>
        /// 根节点（或稍后设置PID的节点）
        /// </summary>
        public MatrixTreeNode(string id, string name, bool isVirtualNode)
        {
            ID = id;
            m_name = name;
            IsVirtualNode = isVirtualNode;
        }

        public MatrixTreeNode(string pid, string id, string name)
        {
            PID = pid;
            ID = id;
            m_name = name;
        }

        public MatrixTreeNode(string pid, string id, string name, bool isVirtualNode)
        {
            PID = pid;
            ID = id;
            m_name = name;
            IsVirtualNode = isVirtualNode;
        }
        #endregion

        #region Methods
        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// 子节点；allLevels 为true时给出全部子孙节点（先序）
        /// </summary>
        public MatrixTreeNode[] GetChildNodes(bool allLevels)
        {
            var list = new List<MatrixTreeNode>();
            FillChildNodes(this, list, allLevels);
            return list.ToArray();
        }

        private static void FillChildNodes(MatrixTreeNode node, List<MatrixTreeNode> list, bool allLevels)
        {
            foreach (var child in node.Nodes)
            {
                list.Add(child);
                if (allLevels)
                    FillChildNodes(child, list, true);
            }
        }

        /// <summary>
        /// 在同级节点中上移一位；已是第一个时不动
        /// </summary>
        public void MoveUp()
        {
            Move(-1);
        }

        /// <summary>
        /// 在同级节点中下移一位；已是最后一个时不动
        /// </summary>
        public void MoveDown()
        {
            Move(1);
        }

        private void Move(int step)
        {
            var siblings = Parent != null ? Parent.Nodes : Tree?.Nodes;
            if (siblings == null)
                return;
            int index = siblings.IndexOf(this);
            int target = index + step;
            if (index < 0 || target < 0 || target >= siblings.Count)
                return;

            siblings.RemoveAt(index);
            siblings.Insert(target, this);

            if (Tree?.MainControl != null)
                Tree.MainControl.ResetTreeAndScroll(Tree);
        }

        private bool IsHorizontal => m_tree is MatrixHorTree;

        private double Zoom => m_tree?.ZoomLevel ?? 1;

        private Size GetFoldSize()
        {
            var img = Res.Expand;
            double zoom = Zoom;
            return img == null ? new Size(0, 0) : new Size(img.Size.Width * zoom, img.Size.Height * zoom);
        }
        #endregion

        #region Collection
        /// <summary>
        /// 子节点集合，加入的节点以集合的所有者为父节点（树的根集合所有者为null）
        /// </summary>
        public class Collection : System.Collections.ObjectModel.Collection<MatrixTreeNode>
        {
            private readonly MatrixTreeNode? m_owner;

            public Collection(MatrixTreeNode? owner)
            {
                m_owner = owner;
            }

            protected override void InsertItem(int index, MatrixTreeNode item)
            {
                item.Parent = m_owner;
                base.InsertItem(index, item);
            }

            public void AddRange(IEnumerable<MatrixTreeNode> nodes)
            {
                foreach (var node in nodes)
                    Add(node);
            }

            /// <summary>
            /// 按名称排序（稳定排序，同名保持原顺序）
            /// </summary>
            public void Sort(bool ascending)
            {
                var sorted = ascending
                    ? this.OrderBy(s => s.Name, StringComparer.CurrentCulture).ToList()
                    : this.OrderByDescending(s => s.Name, StringComparer.CurrentCulture).ToList();
                for (int i = 0; i < sorted.Count; i++)
                    Items[i] = sorted[i];
            }
        }
        #endregion
    }
}
