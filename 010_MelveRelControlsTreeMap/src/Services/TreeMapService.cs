/*
 * Provides stateless recursive helpers over TreeNode trees: deep copying a subtree, flattening it,
 * searching by name, building a root-to-node path string, checking a mapping's two ends and
 * generating sample trees. Downward walks follow Children in pre-order. The path walk follows
 * Parent links upward, so it only sees links made by AddChild.
 */
using System.Collections.Generic;
using MelveRel.Controls.TreeMap.Models;

namespace MelveRel.Controls.TreeMap.Services
{
    /// <summary>
    /// 树映射服务类
    /// </summary>
    public static class TreeMapService
    {
        /// <summary>
        /// 克隆树节点及其子节点
        /// </summary>
        /// <param name="source">要克隆的源节点</param>
        /// <returns>克隆后的树节点</returns>
        public static TreeNode CloneNode(TreeNode source)
        {
            // The node objects are new, but Data is assigned by reference, so the clone and the
            // source share the same data object. The clone's root gets no Parent.
            var clone = new TreeNode(source.Name, source.Data)
            {
                IsExpanded = source.IsExpanded,
                IsSelected = source.IsSelected
            };

            foreach (var child in source.Children)
            {
                // Going through AddChild gives each copied child a Parent inside the clone, so
                // GetNodePath works on the copy.
                clone.AddChild(CloneNode(child));
            }

            return clone;
        }
        
        /// <summary>
        /// 获取树中所有节点的扁平列表
        /// </summary>
        /// <param name="root">树根节点</param>
        /// <returns>树节点列表</returns>
        public static List<TreeNode> GetAllNodes(TreeNode root)
        {
            // The root comes first and each subtree follows in child order. For a root with
            // children A and B, where A has child A1, the result is root, A, A1, B.
            var result = new List<TreeNode> { root };
            
            foreach (var child in root.Children)
            {
                result.AddRange(GetAllNodes(child));
            }
            
            return result;
        }
        
        /// <summary>
        /// 根据名称查找节点
        /// </summary>
        /// <param name="root">搜索起始节点</param>
        /// <param name="searchText">搜索文本</param>
        /// <returns>匹配的节点列表</returns>
        public static List<TreeNode> FindNodes(TreeNode root, string searchText)
        {
            var result = new List<TreeNode>();
            
            // string.Contains is an ordinal, case-sensitive substring test, and an empty
            // searchText matches every node. Because a node is tested before its children, matches
            // come out in pre-order.
            if (root.Name.Contains(searchText))
            {
                result.Add(root);
            }
            
            foreach (var child in root.Children)
            {
                result.AddRange(FindNodes(child, searchText));
            }
            
            return result;
        }
        
        /// <summary>
        /// 获取节点的完整路径
        /// </summary>
        /// <param name="node">树节点</param>
        /// <returns>节点完整路径字符串</returns>
        public static string GetNodePath(TreeNode node)
        {
            var path = new List<string>();
            var current = node;
            
            while (current != null)
            {
                // Inserting at the front turns the upward walk into root-first order. For root R,
                // child C and grandchild G, a call on G yields "R > C > G".
                path.Insert(0, current.Name);
                current = current.Parent;
            }
            
            return string.Join(" > ", path);
        }
        
        /// <summary>
        /// 验证映射关系是否有效
        /// </summary>
        /// <param name="sourceNode">源节点</param>
        /// <param name="targetNode">目标节点</param>
        /// <returns>映射是否有效</returns>
        public static bool IsValidMapping(TreeNode? sourceNode, TreeNode? targetNode)
        {
            // Only nulls and null or empty names are rejected; whitespace names, a node mapped to
            // itself and repeated pairs all pass.
            return sourceNode != null && targetNode != null && 
                   !string.IsNullOrEmpty(sourceNode.Name) && 
                   !string.IsNullOrEmpty(targetNode.Name);
        }
        
        /// <summary>
        /// 创建样例树结构
        /// </summary>
        /// <param name="rootName">根节点名称</param>
        /// <param name="depth">树深度</param>
        /// <param name="childrenPerNode">每个节点的子节点数量</param>
        /// <returns>生成的树根节点</returns>
        public static TreeNode CreateSampleTree(string rootName, int depth = 3, int childrenPerNode = 2)
        {
            var root = new TreeNode(rootName);
            // The root counts as one level. Depth 3 with two children per node gives 1 + 2 + 4 = 7
            // nodes, and depth 1 or less gives the root alone.
            CreateSampleTreeRecursive(root, depth - 1, childrenPerNode, rootName);
            return root;
        }
        
        private static void CreateSampleTreeRecursive(TreeNode parent, int remainingDepth, int childrenPerNode, string prefix)
        {
            // With a childrenPerNode of zero or less, the loop below never runs, so only the root
            // is created.
            if (remainingDepth <= 0) return;
            
            for (int i = 1; i <= childrenPerNode; i++)
            {
                // Each name extends its parent's name, so under root "R" the children are "R子节点1"
                // and "R子节点2", and a grandchild is "R子节点1子节点2".
                var child = new TreeNode($"{prefix}子节点{i}");
                parent.AddChild(child);
                CreateSampleTreeRecursive(child, remainingDepth - 1, childrenPerNode, $"{prefix}子节点{i}");
            }
        }
    }
}
