/*
 * A layout tree node that wraps a shape and its index, links to its parent through a child
 * collection that sets Parent on insert, and holds the X, Y, Prelim and Modifier values that a
 * positioning pass fills in. Helpers walk the tree recursively to find siblings, the left neighbor
 * on the same level across subtrees, subtree depth, ancestors and all descendants. Level must be
 * set, with the root at 0, before LeftNeighbor is read.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace MelveRel.DiagramMap.Core.Algorithm.Layout;

public class LayoutTreeNode
{
    /// <summary>
    /// Created on first access to Nodes, so a node without children gets an empty collection rather
    /// than null.
    /// </summary>
    private LayoutTreeNode.Collection m_nodes;

    public Interface.IShape Shape { get; private set; }

    public int Level { get; set; }

    public LayoutTreeNode.Collection Nodes
    {
      get
      {
        if (m_nodes == null)
          m_nodes = new LayoutTreeNode.Collection(this);
        return m_nodes;
      }
    }

    /// <summary>
    /// Reading Nodes here creates the collection if it does not exist yet.
    /// </summary>
    public bool IsLeaf => Nodes.Count == 0;

    internal int ShapeIndex { get; private set; }

    public LayoutTreeNode Parent { get; private set; }

    public LayoutTreeNode Root
    {
      get
      {
        LayoutTreeNode root = this;
        while (root.Parent != null)
          root = root.Parent;
        return root;
      }
    }

    private LayoutTreeNode m_neighbor = null;

    public LayoutTreeNode(Interface.IShape shape, int shapeIndex)
    {
      Shape = shape;
      ShapeIndex = shapeIndex;
    }

    public override string ToString()
    {
      // Returns null when the shape has no text.
      return !(Shape is Interface.ITextOper shape) ? null : shape.TextMeta.Text;
    }

    internal LayoutTreeNode LeftNode
    {
      get
      {
        if (Parent != null)
        {
          // IndexOf scans the parent's children, so each sibling lookup is linear in the number of
          // siblings.
          int index = Parent.Nodes.IndexOf(this);
          if (index > 0)
            return Parent.Nodes[index - 1];
        }
        return null;
      }
    }

    internal LayoutTreeNode RightNode
    {
      get
      {
        if (Parent != null)
        {
          int index = Parent.Nodes.IndexOf(this);
          if (index < Parent.Nodes.Count - 1)
            return Parent.Nodes[index + 1];
        }
        return null;
      }
    }

    internal LayoutTreeNode LeftNeighbor
    {
      get
      {
        // Only a found neighbor is cached. A null result is searched again on every read, and a
        // cached value is not refreshed if the tree or Level changes later.
        if (m_neighbor == null)
        {
          List<LayoutTreeNode> list = new List<LayoutTreeNode>();
          // Collects every node whose depth below the root equals Level, in left-to-right order.
          // For example, Level 2 gives all grandchildren of the root, and the node just before
          // this one is its left neighbor.
          GetSpecialDepthNodes(Root, 0, Level, list);
          int index = list.IndexOf(this);
          if (index > 0)
            m_neighbor = list[index - 1];
        }
        return m_neighbor;
      }
    }

    internal double Y;

    internal double X { get; set; }

    internal double Prelim { get; set; }

    internal double Modifier { get; set; }

    internal int GetDepth() => GetDepth(this);

    /// <summary>
    /// Counts nodes on the longest downward path: a leaf gives 1, and a node whose children are all
    /// leaves gives 2.
    /// </summary>
    private int GetDepth(LayoutTreeNode currNode)
    {
      int val1 = 0;
      if (currNode.Nodes.Count == 0)
        return 1;
      foreach (LayoutTreeNode node in (Collection<LayoutTreeNode>) currNode.Nodes)
      {
        int depth = GetDepth(node);
        if (depth > val1)
          val1 = depth;
      }
      return val1 + 1;
    }

    internal List<LayoutTreeNode> GetParentNodeCascade()
    {
      List<LayoutTreeNode> parentNodeCascade = new List<LayoutTreeNode>();
      for (LayoutTreeNode parent = Parent; parent != null; parent = parent.Parent)
        parentNodeCascade.Add(parent);
      return parentNodeCascade;
    }

    internal List<LayoutTreeNode> GetSpecialDepthNodes(int level, int standardLevel)
    {
      List<LayoutTreeNode> list = new List<LayoutTreeNode>();
      GetSpecialDepthNodes(this, level, standardLevel, list);
      return list;
    }

    private void GetSpecialDepthNodes(
      LayoutTreeNode currNode,
      int level,
      int standardLevel,
      List<LayoutTreeNode> list)
    {
      // Leaves add nothing. If standardLevel is not above the starting level, level never equals
      // it and the list stays empty.
      if (currNode.Nodes.Count <= 0)
        return;
      ++level;
      if (level == standardLevel)
      {
        list.AddRange((IEnumerable<LayoutTreeNode>) currNode.Nodes);
      }
      else
      {
        foreach (LayoutTreeNode node in (Collection<LayoutTreeNode>) currNode.Nodes)
          GetSpecialDepthNodes(node, level, standardLevel, list);
      }
    }

    internal List<LayoutTreeNode> GetAllChildNodes()
    {
      List<LayoutTreeNode> allChildNodes = new List<LayoutTreeNode>();
      GetAllChildNodes(this, allChildNodes);
      return allChildNodes;
    }

    private void GetAllChildNodes(LayoutTreeNode currNode, List<LayoutTreeNode> list)
    {
      if (currNode.Nodes.Count <= 0)
        return;
      list.AddRange((IEnumerable<LayoutTreeNode>) currNode.Nodes);
      foreach (LayoutTreeNode node in (Collection<LayoutTreeNode>) currNode.Nodes)
        GetAllChildNodes(node, list);
    }

    public class Collection(LayoutTreeNode parentNode) : Collection<LayoutTreeNode>
    {
        private LayoutTreeNode m_parentNode = parentNode;

        protected override void InsertItem(int index, LayoutTreeNode item)
        {
            // Each node added through Add or Insert takes this collection's owner as its parent.
            item.Parent = this.m_parentNode;
            base.InsertItem(index, item);
        }
    }
}
