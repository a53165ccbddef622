/*
 * Arranges diagram shapes as layered trees inside one canvas command set. Layout collects shapes
 * and builds a source-to-target matrix from the lines between them. Columns with no incoming entry
 * become roots, each node is trimmed to a single parent, and input with no root or a repeated
 * visit throws. LayoutTreeNode trees then get sibling offsets through Prelim, Modifier and
 * Apportion, and absolute coordinates along the chosen direction, before being moved onto the
 * canvas. Finally every line on the canvas is rerouted as a rectangular connector whose border
 * sides match the direction.
 */
using Avalonia;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Shape;

namespace MelveRel.DiagramMap.Core.Algorithm.Layout;

/// <summary>
/// Tree布局算法
/// </summary>
public class TreeLayouter
{
     /// <summary>
     /// Canvas that supplies shapes and lines and receives the moves and value updates; Layout
     /// makes its moves and line updates between BeginCommandSet and EndCommandSet.
     /// </summary>
     protected IDiagram m_canvas;
     /// <summary>
     /// Gap used between siblings, between layers and between side-by-side trees, and as the margin
     /// from the origin. Halved with integer division, it is also the offset of a line's bend from
     /// a shape edge.
     /// </summary>
     private int m_space = 40;
     /// <summary>
     /// Starting sibling-axis offset passed to CalcuCoordinate for every direction except
     /// LeftToRight, which uses m_space instead.
     /// </summary>
     private int m_startX = 100;
     private LayoutDirectionType m_directionType = LayoutDirectionType.TopToBottom;
     public int Space { get { return m_space; } set { m_space = value; } }
     /// <summary>
     /// TopToBottom and BottomToTop put layers along Y and siblings along X; the other two swap the
     /// axes. BottomToTop and RightToLeft mirror the layer coordinate against the tree's total
     /// extent.
     /// </summary>
     public LayoutDirectionType DirectionType { get { return m_directionType; } set { m_directionType = value; } }
     public LineType LineType { get; set; } = LineType.Rectangular;
     public bool RoundCornerSideline { get; set; } = true;

     public TreeLayouter(IDiagram canvas, LayoutDirectionType directionType = LayoutDirectionType.TopToBottom)
     {
          m_canvas = canvas;
          m_directionType = directionType;
     }

     /// <summary>
     /// Lays out every visible ShapeMeta that allows layout and has no AttachID; the trees end up
     /// in a row starting at (m_space, m_space).
     /// </summary>
     public void Layout()
     {
          Layout(null);
     }

     /// <summary>
     /// With a shape given, only that shape and the shapes reachable from it through lines it is
     /// the source of are laid out, and each tree is shifted back afterwards so its root keeps its
     /// earlier position.
     /// </summary>
     public void Layout(IShape mainShape)
     {
          // 开始命令集
          m_canvas.BeginCommandSet();
          // 获取所有关系图元
          List<IShape> shapes = new List<IShape>();
          if (mainShape == null)
          {
               // The cast to ShapeMeta drops every shape that is not one, along with attached
               // shapes and shapes with AllowLayout off.
               var allShapes = m_canvas.GetAllElement(false).Where(s => s.Visible && (s as ShapeMeta)?.AllowLayout == true && string.IsNullOrEmpty((s as ShapeMeta)?.AttachID));
               foreach (IShape shape in allShapes)
               {
                    shapes.Add(shape);
               }
          }
          else
          {
               // Collects mainShape and its descendants only, not its ancestors; if a descendant
               // points back at mainShape, mainShape has an incoming entry and is not a root.
               GetAllRelationShape(mainShape, shapes);
          }

          // 获取关系矩阵
          var array = FormMatrixRelation(shapes);
          // Roots are found on the untrimmed matrix, before ReviseArray clears any entry.
          var rootIndexes = FindRootNode(shapes, array);

          // After this step, a node with several parents keeps only the one with the longest
          // ancestor chain, which places it on the deepest possible layer.
          ReviseArray(array);

          // Throws when there is no root or a node is reached twice from one root. The throw
          // happens after BeginCommandSet, so the command set is ended before it is rethrown.
          try
          {
               Verify(array, rootIndexes);
          }
          catch
          {
               m_canvas.EndCommandSet();
               throw;
          }

          // 构建树
          var trees = FormTree(rootIndexes, array, shapes);
          // 计算坐标
          SetShapeElementlocation(trees);
          // 设置图元位置
          MoveShapeElement(trees, mainShape == null);
          // 调整线条
          ReviseLine();

          // 结束命令集
          m_canvas.EndCommandSet();
          // 扩展画布
          m_canvas.ExpandDiagram();
     }

     /// <summary>
     /// 获取所有存在上下级关系的图元
     /// </summary>
     /// <param name="mainShape">当前关系图元</param>
     /// <param name="list"></param>
     private void GetAllRelationShape(IShape mainShape, List<IShape> list)
     {
          // The Contains checks stop the walk at shapes already collected, so shared children are
          // added once and cycles in the line graph do not recurse forever.
          if (!list.Contains(mainShape))
               list.Add(mainShape);

          // Only visible ShapeMeta neighbours are followed; AllowLayout and AttachID are not
          // checked on this path.
          var shapeElements = mainShape.GetRelationElement().Where(s => s.Visible && s as ShapeMeta != null).ToArray();
          foreach (IShape curShape in shapeElements)
          {
               // IsRelation(mainShape, curShape) keeps only shapes that mainShape reaches as a
               // line source, so the walk follows the outgoing direction only.
               if (!list.Contains(curShape) && IsRelation(mainShape, curShape))
               {
                    list.Add(curShape);
                    // 以此图元为主体继续获取关联的所有子级图元
                    GetAllRelationShape(curShape, list);
               }
          }
     }

     /// <summary>
     /// 形成关系矩阵
     /// </summary>
     /// <param name="shapes"></param>
     /// <returns></returns>
     private int[,] FormMatrixRelation(List<IShape> shapes)
     {
          int count = shapes.Count;

          // The row is the source and the column the target: relationArray[i, j] is 1 when
          // shapes[i] has a line to shapes[j]. Indexes match positions in shapes, and every later
          // step relies on that.
          int[,] relationArray = new int[count, count];

          for (int i = 0; i < count; i++)
          {
               for (int j = 0; j < count; j++)
               {
                    // The diagonal stays 0, so a line from a shape to itself is ignored and never
                    // makes the shape its own parent.
                    if (i == j) continue;
                    if (IsRelation(shapes[i], shapes[j]))
                         relationArray[i, j] = 1; //设置存在关系
               }
          }

          return relationArray;
     }

     /// <summary>
     /// Defines a tree edge: any line whose source is srcShape and whose target is trgShape. An
     /// override changes both which shapes GetAllRelationShape collects and which matrix entries
     /// are set.
     /// </summary>
     protected virtual bool IsRelation(IShape srcShape, IShape trgShape)
     {
          return srcShape.GetLineWhenIsSrcElement(trgShape).Count > 0;
     }

     /// <summary>
     /// 修正数组，使某一个列只保留一个值
     /// </summary>
     /// <param name="array"></param>
     private void ReviseArray(int[,] array)
     {
          // Columns are handled in index order, and each removal is written straight into array,
          // so later level calculations see the earlier trims. Example: C has parents A, a root,
          // and B, a child of A; A's level is 1 and B's is 2, so array[A, C] is cleared and C
          // hangs under B.
          int linkCount = array.GetLength(0);

          for (int i = 0; i < linkCount; i++)
          {
               // 找到指向此列的所有行下标
               int[] rowIndexes = FindInputRowIndex(array, i);
               if (rowIndexes.Length > 1)
               {
                    // 只保留最深的那个关系
                    int maxLevel = 0;
                    int saveReleatonRowIndex = -1;
                    foreach (var rowIdx in rowIndexes)
                    {
                         // 计算这一行的上级节点有几个
                         // 上级节点，一直到跟节点，中间的是这一个的级数
                         List<int> existIdxs = new List<int>();
                         existIdxs.Add(i);

                         int nodeLevel = CalcuNodeLevel(array, rowIdx, 0, existIdxs, i);
                         // maxLevel 0 means no candidate is kept yet. A candidate whose level is
                         // 0, which happens only when every upward path closed a cycle, is
                         // replaced by the next candidate without its entry being cleared here.
                         if (maxLevel == 0)
                         {
                              maxLevel = nodeLevel;
                              saveReleatonRowIndex = rowIdx;
                         }
                         else
                         {
                              // 比较维持级数最大的那个
                              if (maxLevel <= nodeLevel)
                              {
                                   // Because the test is <=, the later row wins on equal levels
                                   // and the entry of the previously kept row is cleared.
                                   maxLevel = nodeLevel;
                                   array[saveReleatonRowIndex, i] = 0;//之前行
                                   saveReleatonRowIndex = rowIdx;
                              }
                              else
                              {
                                   // A shallower candidate loses its entry at once, and the kept
                                   // row stays as it is.
                                   array[rowIdx, i] = 0;//之后修改
                              }
                         }
                    }
               }
          }
     }

     /// <summary>
     /// Returns the parents of colIdx, meaning the rows with a 1 in that column, in ascending index
     /// order.
     /// </summary>
     private int[] FindInputRowIndex(int[,] array, int colIdx)
     {
          List<int> rowIndexes = new List<int>();
          int linkCount = array.GetLength(0);
          for (int i = 0; i < linkCount; i++)
          {
               if (array[i, colIdx] == 1)
               {
                    rowIndexes.Add(i);
               }
          }
          return rowIndexes.ToArray();
     }

     /// <summary>
     /// 计算某一行的上级节点有几个(递归)
     /// </summary>
     /// <param name="array">关系矩阵</param>
     /// <param name="rowIdx">行下标</param>
     /// <param name="levelCount">级数</param>
     /// <param name="existIdxs">已经存在的下标[根节点到节点]</param>
     /// <param name="childIdx">子节点下标</param>
     /// <returns></returns>
     private int CalcuNodeLevel(int[,] array, int rowIdx, int levelCount, List<int> existIdxs, int childIdx)
     {
          // existIdxs holds the path climbed so far, starting at the child being resolved. Meeting
          // rowIdx again means the climb closed a cycle, so the edge from rowIdx into childIdx is
          // cleared from array for good and this path counts as level 0.
          if (existIdxs.Contains(rowIdx))//存在循环
          {
               array[rowIdx, childIdx] = 0;
               return 0;
          }

          // Each branch gets its own copy of existIdxs, so only indexes on the current path
          // count as a cycle.
          existIdxs.Insert(0, rowIdx);
          // The level counts the nodes from the starting parent up to a node with no parents; a
          // parent that is itself a root returns 1.
          levelCount++;

          // 查找此行的上级节点
          int[] rowIndexes = FindInputRowIndex(array, rowIdx);
          if (rowIndexes.Length == 0) return levelCount;

          // With several parents the deepest route wins, so the result is the length of the
          // longest ancestor chain.
          int maxValue = 0;
          foreach (var idx in rowIndexes)
          {
               int tmpLvl = CalcuNodeLevel(array, idx, levelCount, new List<int>(existIdxs), rowIdx);
               if (maxValue < tmpLvl)
               {
                    maxValue = tmpLvl;
               }
          }
          return maxValue;
     }

     private void Verify(int[,] array, int[] rootIdxes)
     {
          // A graph in which every shape has an incoming edge, such as a pure cycle, has no roots
          // and ends here.
          if (rootIdxes.Length == 0) throw new Exception("无法找到根节点");
          foreach (var rootIdx in rootIdxes)
          {
               //从根节点开始查找，如果出现了重复类即为有环
               List<int> list = new List<int>();
               // One list per root records every index visited from it, so each node may be
               // reached at most once below that root.
               list.Add(rootIdx);
               VerifyLoop(array, rootIdx, list);
          }
     }

     /// <summary>
     /// 验证是否形成了环
     /// </summary>
     /// <param name="array"></param>
     /// <param name="rootIdx"></param>
     /// <param name="list"></param>
     /// <exception cref="Exception"></exception>
     private void VerifyLoop(int[,] array, int rootIdx, List<int> list)
     {
          list.Add(rootIdx);

          List<int> rowIndexes = new List<int>();
          int linkCount = array.GetLength(0);
          for (int i = 0; i < linkCount; i++)
          {
               if (array[rootIdx, i] == 1)
               {
                    // The list is shared across all branches below the root, so this also throws
                    // when two branches reach the same node, not only on a true cycle.
                    if (list.Contains(i))
                         throw new Exception("出现了循环");
                    list.Add(i);
                    rowIndexes.Add(i);
               }
          }

          foreach (var rowIdx in rowIndexes)
          {
               VerifyLoop(array, rowIdx, list);
          }
     }

     /// <summary>
     /// 查找出最顶级的节点
     /// </summary>
     /// <param name="shapes"></param>
     /// <param name="array"></param>
     /// <returns></returns>
     private int[] FindRootNode(List<IShape> shapes, int[,] array)
     {
          // A column whose entries are all 0 has no parent, so its index is a root; an empty
          // shapes list gives an empty result and Verify then throws.
          List<int> indexes = new List<int>();
          int linkCount = array.GetLength(0);

          for (int j = 0; j < linkCount; j++)
          {
               bool isExist = true;
               for (int i = 0; i < linkCount; i++)
               {
                    if (array[i, j] != 0)
                    {
                         isExist = false;
                         break;
                    }
               }
               if (isExist) indexes.Add(j);
          }

          return indexes.ToArray();
     }

     /// <summary>
     /// 构建树
     /// </summary>
     /// <param name="rootIndexes"></param>
     /// <param name="array"></param>
     /// <param name="shapes"></param>
     /// <returns></returns>
     private List<LayoutTreeNode> FormTree(int[] rootIndexes, int[,] array, List<IShape> shapes)
     {
          List<LayoutTreeNode> list = new List<LayoutTreeNode>();

          // Builds one tree per root in root index order. FormChildNode reads the trimmed matrix,
          // so only edges kept by ReviseArray become tree links.
          foreach (var rootIdx in rootIndexes)
          {
               var rootShape = shapes[rootIdx];
               LayoutTreeNode rootNode = new LayoutTreeNode(rootShape, rootIdx);
               rootNode.Level = 0;
               // 根据根节点构建树
               FormChildNode(rootIdx, rootNode, array, shapes, 0);
               list.Add(rootNode);
          }

          return list;
     }

     /// <summary>
     /// 生成结点树
     /// </summary>
     /// <param name="rootIdx"></param>
     /// <param name="rootNode"></param>
     /// <param name="array"></param>
     /// <param name="shapes"></param>
     /// <param name="level"></param>
     private void FormChildNode(int rootIdx, LayoutTreeNode rootNode, int[,] array, List<IShape> shapes, int level)
     {
          List<LayoutTreeNode> list = new List<LayoutTreeNode>();
          int colCount = array.GetLength(0);
          // Children are added in ascending shape index order, which fixes their left-to-right
          // order for the spacing pass.
          for (int i = 0; i < colCount; i++)
          {
               if (array[rootIdx, i] == 1)
               {
                    LayoutTreeNode curNode = new LayoutTreeNode(shapes[i], i);
                    curNode.Level = level + 1;
                    rootNode.Nodes.Add(curNode);
                    list.Add(curNode);
               }
          }

          // All children are attached before any is expanded, so each node's direct children are
          // complete before their subtrees are built.
          foreach (var curNode in list)
          {
               // 查找此节点的所有子节点
               FormChildNode(curNode.ShapeIndex, curNode, array, shapes, level + 1);
          }
     }

     /// <summary>
     /// 设置图元位置
     /// </summary>
     /// <param name="trees"></param>
     /// <returns></returns>
     private void SetShapeElementlocation(List<LayoutTreeNode> trees)
     {
          // Each tree is computed on its own; MoveShapeElement later keeps trees apart by placing
          // them side by side.
          foreach (var tree in trees)
          {
               // 求出横向的最大值或竖向的最大值，用于反向计算坐标
               double maxValue = GetMaxHeightOrWidth(tree);
               // Prelim and Modifier must be set before CalcuCoordinate, which adds them up along
               // the path from the root.
               CalcuPrelimModifier(tree);
               float space = m_directionType == LayoutDirectionType.LeftToRight ? m_space : m_startX;
               CalcuCoordinate(space, 0, tree, maxValue);
          }
     }

     /// <summary>
     /// 将整个图元组平移
     /// </summary>
     /// <param name="root"></param>
     /// <param name="pt"></param>
     private void MoveMapElem(LayoutTreeNode root, Point pt)
     {
          // Translates the whole tree so the smallest first-point X and Y over its shapes land on
          // pt; maxX holds that minimum. Example: with minimum corner (130, 70) and pt (40, 40),
          // every shape moves by (-90, -30).
          var nodes = root.GetAllChildNodes();
          nodes.Insert(0, root);
          // 求出整图的位置
          double maxX = int.MaxValue, minY = int.MaxValue;
          foreach (var node in nodes)
          {
               var pts = node.Shape.GetScenePos(false);
               if (maxX > pts[0].X)
                    maxX = pts[0].X;
               if (minY > pts[0].Y)
                    minY = pts[0].Y;
          }
          // 需要平移的距离
          double okX = pt.X - maxX, okY = pt.Y - minY;
          foreach (var node in nodes)
          {
               node.Shape.MoveElement(okX, okY);
          }
     }

     private void MoveShapeElement(List<LayoutTreeNode> trees, bool changedRootNodeLoc)
     {
          // Root positions are saved before anything moves, so they are where the roots were
          // before Layout ran.
          Dictionary<LayoutTreeNode, Point[]> keyValue = new Dictionary<LayoutTreeNode, Point[]>();
          // 当没有指定根节点时，不更改根节点的位置，求出所有根节点的起始位置
          foreach (var node in trees)
          {
               keyValue.Add(node, node.Shape.GetScenePos(false));
          }

          // somX is the left edge for the next tree: m_space for the first, then the right of the
          // previous tree's bounding rectangle plus m_space. Example with m_space 40: a first tree
          // spanning 40 to 300 puts the second at 340.
          double somX = 0;
          for (int i = 0; i < trees.Count; i++)
          {
               LayoutTreeNode tree = trees[i];
               // Places every node at its computed X and Y shifted by somX; MoveMapElem then
               // translates the tree so its minimum first-point coordinates are (somX, m_space).
               MoveShapeElement(tree, somX);
               if (i == 0) somX = m_space;

               Point pt = new Point(somX, m_space);
               MoveMapElem(tree, pt);
               // 计算下一个图元组所在的起始位置
               var nodes = tree.GetAllChildNodes();
               nodes.Insert(0, tree);
               var shapes = nodes.Select(s => s.Shape);
               somX = CommonFun.GetRect(shapes.ToArray()).Right + m_space;
          }

          // Runs only when Layout was given a shape. Each tree is shifted by the difference
          // between its root's saved and current first point, so the root returns to where it was
          // and the subtree is arranged around it.
          if (!changedRootNodeLoc)
          {
               foreach (var keyVal in keyValue)
               {
                    var node = keyVal.Key;
                    // 当没有指定根节点时，更改根节点的位置与指定的相同
                    var pts = node.Shape.GetScenePos(false);
                    // 求出前后根节点的差值
                    double okX = keyVal.Value[0].X - pts[0].X;
                    double okY = keyVal.Value[0].Y - pts[0].Y;
                    // 移动根节点下所有的节点
                    var nodes = node.GetAllChildNodes();
                    nodes.Insert(0, node);
                    foreach (var curNode in nodes.Select(s => s.Shape))
                    {
                         curNode.MoveElement(okX, okY);
                    }
               }
          }
     }

     /// <summary>
     /// 移动图标
     /// </summary>
     /// <param name="node"></param>
     /// <param name="movParam"></param>
     private void MoveShapeElement(LayoutTreeNode node, double movParam)
     {
          // Convert.ToInt32 rounds to the nearest integer, with halves going to the even
          // neighbour; the same movParam is applied to every node in the subtree.
          node.Shape.MoveTo(new Point(
               Convert.ToInt32(node.X + movParam),
               Convert.ToInt32(node.Y)),
               true);

          foreach (LayoutTreeNode child in node.Nodes)
          {
               MoveShapeElement(child, movParam);
          }
     }

     /// <summary>
     /// 计算初步的协调值
     /// </summary>
     /// <param name="curNode"></param>
     /// <returns></returns>
     private void CalcuPrelimModifier(LayoutTreeNode curNode)
     {
          // Post-order pass. A parent handles its children left to right, so every child's Prelim
          // is set before its parent's and a node's LeftNode gets its Prelim before the node does.
          if (curNode.IsLeaf)
          {
               if (curNode.LeftNode == null)
                    curNode.Prelim = 0;
               else
               {
                    // 计算左右间隔
                    double halfLength = m_directionType == LayoutDirectionType.TopToBottom || m_directionType == LayoutDirectionType.BottomToTop ?
                          GetNodeHalfWidth(curNode.LeftNode) + GetNodeHalfWidth(curNode) : GetNodeHalfHeight(curNode.LeftNode) + GetNodeHalfHeight(curNode);
                    // Spacing between neighbours is centre to centre: m_space plus half of each
                    // node's size along the sibling axis. Example: a left sibling with Prelim 0
                    // and width 80, this node with width 60 and m_space 40 give 0 + 40 + 40 + 30 =
                    // 110.
                    curNode.Prelim = curNode.LeftNode.Prelim + m_space + halfLength;
               }
          }
          else
          {
               double mLeftMost = 0f;
               double mRightMost = 0f;

               LayoutTreeNode child = curNode.Nodes[0];
               CalcuPrelimModifier(child);
               mLeftMost = child.Prelim;

               while (child.RightNode != null)
               {
                    child = child.RightNode;
                    CalcuPrelimModifier(child);
               }
               mRightMost = child.Prelim;

               // A parent is centred over its first and last child; for children at 0 and 220, mid
               // is 110.
               double mid = (mLeftMost + mRightMost) / 2;
               if (curNode.LeftNode != null)
               {
                    // 计算左右间隔
                    double halfLength = m_directionType == LayoutDirectionType.TopToBottom || m_directionType == LayoutDirectionType.BottomToTop ?
                          GetNodeHalfWidth(curNode.LeftNode) + GetNodeHalfWidth(curNode) : GetNodeHalfHeight(curNode.LeftNode) + GetNodeHalfHeight(curNode);

                    curNode.Prelim = curNode.LeftNode.Prelim + m_space + halfLength;
                    // When the parent must instead sit right of its left sibling, Modifier records
                    // how far its whole subtree has to move so the children stay centred under it;
                    // CalcuCoordinate adds it to every descendant.
                    curNode.Modifier = curNode.Prelim - mid;

                    //调整位置
                    Apportion(curNode);
               }
               else
               {
                    // Here only Prelim is set, to the midpoint, and Modifier is left untouched.
                    curNode.Prelim = mid;
               }
          }
     }

     /// <summary>
     /// Treats the first two scene points as spanning the width; GetNodeHalfHeight treats the
     /// second and third as spanning the height.
     /// </summary>
     private double GetNodeHalfWidth(LayoutTreeNode curNode)
     {
          Point[] pts = curNode.Shape.GetScenePos(false);
          return (pts[1].X - pts[0].X) / 2;
     }

     private double GetNodeHalfHeight(LayoutTreeNode curNode)
     {
          Point[] pts = curNode.Shape.GetScenePos(false);
          return (pts[2].Y - pts[1].Y) / 2;
     }

     /// <summary>
     /// 调整位置
     /// </summary>
     /// <param name="node"></param>
     private void Apportion(LayoutTreeNode node)
     {
          //node结点是分支结点
          //用下列各量重新定位node结点的所有下层结点
          //distance结点之间的距离
          //vsAncestor模切大小
          //vsShift压缩大小
          LayoutTreeNode leftMost = node.Nodes[0];
          // Walks down the left edge of node's subtree one depth at a time and compares it with
          // the LeftNeighbor found at the same depth, pushing node right wherever they would
          // overlap.
          LayoutTreeNode neighbor = leftMost.LeftNeighbor;
          int compareDepth = 1;

          while (leftMost != null && neighbor != null)
          {
               double vsShift = 0;
               double vsAncestor = 0;
               LayoutTreeNode tmpLeftMost = leftMost;
               LayoutTreeNode tmpNeihbor = neighbor;

               int i = 0;
               // Climbs compareDepth levels from both nodes and sums the Modifiers met on the way.
               // This turns the two Prelims, each relative to its own parent, into positions that
               // can be compared at node's level.
               while (i < compareDepth)
               {
                    if (tmpLeftMost != null) tmpLeftMost = tmpLeftMost.Parent;
                    if (tmpNeihbor != null) tmpNeihbor = tmpNeihbor.Parent;

                    if (tmpLeftMost == null || tmpNeihbor == null)
                    {
                         break;
                    }

                    vsShift += tmpLeftMost.Modifier;
                    vsAncestor += tmpNeihbor.Modifier;

                    i++;
               }

               // 计算左右间隔
               double halfLength = m_directionType == LayoutDirectionType.TopToBottom || m_directionType == LayoutDirectionType.BottomToTop ?
                    GetNodeHalfWidth(neighbor) + GetNodeHalfWidth(leftMost) : GetNodeHalfHeight(neighbor) + GetNodeHalfHeight(leftMost);

               // A positive distance means the two contours are closer than m_space plus their
               // half sizes. Example: neighbor Prelim 100 with vsAncestor 50, leftMost Prelim 0
               // with vsShift 120, halves of 30 and 30, and m_space 40 give 150 + 40 + 60 - 120 =
               // 130.
               double distance = neighbor.Prelim + vsAncestor + m_space + halfLength - (leftMost.Prelim + vsShift);

               if (distance > 0)
               {
                    LayoutTreeNode curNode = node;
                    int counter = 0;

                    // counter is the number of LeftNode steps from node back to tmpNeihbor, the
                    // neighbor's ancestor on node's level; if that ancestor is not in the chain,
                    // curNode ends as null and nothing moves.
                    while (curNode != null && tmpNeihbor != null && curNode != tmpNeihbor)
                    {
                         counter++;
                         curNode = curNode.LeftNode;
                    }
                    if (curNode != null)
                    {
                         // 移动
                         double okDis = distance / counter;
                         // node moves by the full distance, and each sibling further left moves by
                         // one share less. Example: distance 30 with counter 3 moves node 30, the
                         // next 20 and the next 10.
                         curNode = node;
                         while (curNode != null && tmpNeihbor != null && curNode != tmpNeihbor)
                         {
                              curNode.Prelim = curNode.Prelim + distance;
                              curNode.Modifier = curNode.Modifier + distance;
                              distance -= okDis;
                              curNode = curNode.LeftNode;
                         }
                    }
               }

               compareDepth++;
               // Steps one depth lower. The next left-edge node is the first child, or for a leaf
               // the first node at compareDepth below node; a null result ends the loop.
               if (leftMost.Nodes.Count == 0)
               {
                    leftMost = GetLeftMost(node, 0, compareDepth);
               }
               else
                    leftMost = leftMost.Nodes[0];

               if (leftMost != null && leftMost.LeftNeighbor != null)
                    neighbor = leftMost.LeftNeighbor;
          }
     }

     private LayoutTreeNode GetLeftMost(LayoutTreeNode node, int level, int CompareDepth)
     {
          // Returns the first node at CompareDepth below node, or null when the subtree is not
          // that deep.
          var nodes = node.GetSpecialDepthNodes(0, CompareDepth);

          if (nodes.Count == 0)
               return null;
          else
               return nodes[0];
     }

     /// <summary>
     /// Sums the largest extent at each depth along the layer axis, height for vertical directions
     /// and width for horizontal ones, then adds the gaps and margins. Example: depth 3 with
     /// largest heights 50, 40 and 30 and m_space 40 gives 120 + 80 + 80 = 280.
     /// </summary>
     private double GetMaxHeightOrWidth(LayoutTreeNode root)
     {
          bool isVerOfHor = m_directionType == LayoutDirectionType.TopToBottom || m_directionType == LayoutDirectionType.BottomToTop;
          double allHeightOrWidth = 0;
          int depth = root.GetDepth();

          for (int i = 0; i < depth; i++)
          {
               var roots = root.GetSpecialDepthNodes(0, i);
               // The root is added explicitly at depth 0 so the first layer includes its size.
               if (i == 0)
               {
                    // 增加根
                    roots.Add(root);
               }
               // 求出每层的最大值
               double maxValue = float.MinValue;
               foreach (var curNode in roots)
               {
                    var curPts = curNode.Shape.GetScenePos(false);
                    if (isVerOfHor)
                    {
                         if (maxValue < curPts[2].Y - curPts[1].Y)
                              maxValue = curPts[2].Y - curPts[1].Y;
                    }
                    else
                    {
                         if (maxValue < curPts[1].X - curPts[0].X)
                              maxValue = curPts[1].X - curPts[0].X;
                    }
               }
               allHeightOrWidth += maxValue;
          }
          // 1.加上层之间的间隔 2.再留出开始坐标的位置
          return allHeightOrWidth + m_space * (depth - 1) + m_space * 2;
     }

     /// <summary>
     /// 计算子节点绝坐标
     /// </summary>
     /// <param name="modSomX"></param>
     /// <param name="startY"></param>
     /// <param name="node"></param>
     /// <param name="maxValue"></param>
     /// <returns></returns>
     private void CalcuCoordinate(double modSomX, double startY, LayoutTreeNode node, double maxValue)
     {
          if (node == null) return;

          // Top-down, the layer coordinate is startY + m_space + half the node's height. Example
          // with m_space 40: a root of height 60 at startY 0 gets Y 70, its children start at 100,
          // and a child of height 40 gets Y 160.
          if (m_directionType == LayoutDirectionType.TopToBottom)
          {
               // The sibling coordinate is Prelim plus modSomX, which carries the start offset
               // plus every ancestor's Modifier.
               node.X = node.Prelim + modSomX;
               node.Y = startY + m_space + GetNodeHalfHeight(node);
          }
          else if (m_directionType == LayoutDirectionType.BottomToTop)
          {
               node.X = node.Prelim + modSomX;
               node.Y = maxValue - (startY + m_space + GetNodeHalfHeight(node));
          }
          else if (m_directionType == LayoutDirectionType.LeftToRight)
          {
               node.X = startY + m_space + GetNodeHalfWidth(node);
               node.Y = node.Prelim + modSomX;
          }
          else if (m_directionType == LayoutDirectionType.RightToLeft)
          {
               node.X = maxValue - (startY + m_space + GetNodeHalfWidth(node));
               node.Y = node.Prelim + modSomX;
          }

          if (node.Nodes.Count > 0)
          {
               // Each child layer starts after the largest node on the parent's whole layer, not
               // only after the parent, so all nodes of one depth share one layer line.
               double subMaxHeight = GetNodeLevelMapElemHeight(node);
               for (int i = 0; i < node.Nodes.Count; i++)
               {
                    double x = node.Modifier;
                    LayoutTreeNode curchildNode = node.Nodes[i];
                    CalcuCoordinate(modSomX + x, startY + m_space + subMaxHeight, curchildNode, maxValue);
               }
          }
     }

     /// <summary>
     /// For the root this is its own size. For deeper nodes it is the largest size among all nodes
     /// on the same level of the root's tree, measured along the layer axis.
     /// </summary>
     private double GetNodeLevelMapElemHeight(LayoutTreeNode currNode)
     {
          double height = 0;

          if (currNode.Level == 0)
          {
               height = (m_directionType == LayoutDirectionType.TopToBottom || m_directionType == LayoutDirectionType.BottomToTop ?
                    GetNodeHalfHeight(currNode) : GetNodeHalfWidth(currNode)) * 2;
          }
          else
          {
               var nodes = currNode.Root.GetSpecialDepthNodes(0, currNode.Level);
               foreach (LayoutTreeNode node in nodes)
               {
                    double subHeight = (m_directionType == LayoutDirectionType.TopToBottom || m_directionType == LayoutDirectionType.BottomToTop ?
                         GetNodeHalfHeight(node) : GetNodeHalfWidth(node)) * 2;
                    if (height < subHeight)
                    {
                         height = subHeight;
                    }
               }
          }
          return height;
     }
     #region 调整线条
     /// <summary>
     /// Runs inside the command set after the shapes have moved, so the line routes use the final
     /// shape positions.
     /// </summary>
     private void ReviseLine()
     {
          this.SetRectangularline();
     }

     /// <summary>
     /// 设置折线
     /// </summary>
     private void SetPolyline()
     {
          // 这里不能一个资源，一个资源的改，不然会进入多次
          var lines = m_canvas.GetAllElement<ILine>(false);
          // Only lines with both endpoints set get fresh border points, after which both endpoint
          // points are reset to empty.
          foreach (var curLine in lines)
          {
               if (curLine.Start.IsEmpty == false && curLine.End.IsEmpty == false)
               {
                    m_canvas.UpdateBorderPoints(curLine);
                    curLine.Start.SetPoint(ExtendClass.EmptyPoint);
                    curLine.End.SetPoint(ExtendClass.EmptyPoint);
               }
          }
     }

     /// <summary>
     /// 设置矩形线
     /// </summary>
     private void SetRectangularline()
     {
          // Covers every line on the canvas, including lines between shapes that were not laid
          // out.
          var lines = m_canvas.GetAllElement<ILine>(false);
          foreach (var curLine in lines)
          {
               // Border points are recomputed first, so each line starts from its shapes' current
               // positions before the bend points are replaced.
               m_canvas.UpdateBorderPoints(curLine);

               var srcPart = curLine.Start;
               var trgPart = curLine.End;
               if (srcPart == null || trgPart == null)
                    continue;

               if (m_directionType == LayoutDirectionType.TopToBottom || m_directionType == LayoutDirectionType.BottomToTop)
               {
                    ReviseLineWhenRectangularlineIsVer(curLine, srcPart, trgPart);
                    SetEndPointDistance(srcPart, true);
                    SetEndPointDistance(trgPart, true);
               }
               else
               {
                    ReviseLineWhenRectangularlineIsHor(curLine, srcPart, trgPart);
                    SetEndPointDistance(srcPart, false);
                    SetEndPointDistance(trgPart, false);
               }

               // 调整到矩形
               srcPart.SetPoint(ExtendClass.EmptyPoint);
               trgPart.SetPoint(ExtendClass.EmptyPoint);

               // A line of any other type is switched to Rectangular through the canvas, like the
               // other updates here.
               if (curLine.LineType != LineType.Rectangular)
                    m_canvas.UpdateValue(curLine, nameof(curLine.LineType), LineType.Rectangular);
          }
     }

     private void SetEndPointDistance(IEndPoint ep, bool isVer)
     {
          IShape? shape = ep.AttachElem as IShape;
          if (shape != null)
          {
               var shapePts = shape.GetScenePos(false);
               // Vertical layouts use half the attached shape's width and horizontal ones half its
               // height, which is the length of the Up/Down or Left/Right side chosen as BorderNo.
               double distance = isVer ? (shapePts[1].X - shapePts[0].X) / 2 : (shapePts[2].Y - shapePts[1].Y) / 2;

               m_canvas.UpdateValue(ep.Line, ep, nameof(ep.Distance), distance);
          }
     }

     private void ReviseLineWhenRectangularlineIsVer(ILine line, IEndPoint srcPart, IEndPoint trgPart)
     {
          // 那么srcshape是上层图元，trgshape是下级图元
          IShape? srcShape = line.GetSourceElement() as IShape;
          IShape? trgShape = line.GetTargetElement() as IShape;

          if (srcShape != null && trgShape != null)
          {
               Point[] srcPts = srcShape.GetScenePos(false);
               Point[] trgPts = trgShape.GetScenePos(false);

               if (srcPts.Length == 0 || trgPts.Length == 0) return;

               Point newSrcPt = ExtendClass.EmptyPoint, newTrgPt = ExtendClass.EmptyPoint;
               // Which shape is higher is decided by the Y of the first scene point, so a child
               // drawn above its parent in BottomToTop takes the other branch.
               if (srcPts[0].Y < trgPts[0].Y)
               {
                    // 源节点在上面
                    newTrgPt = new Point((trgPts[0].X + trgPts[1].X) / 2, trgPts[1].Y - m_space / 2);
                    // Both bend points share one Y, half a gap before the lower shape's second
                    // scene point. Example: with m_space 40 and that Y at 200, the horizontal run
                    // is at 180.
                    newSrcPt = new Point((srcPts[0].X + srcPts[1].X) / 2, newTrgPt.Y);
                    m_canvas.UpdateValue(srcPart.Line, srcPart, nameof(srcPart.BorderNo), (int)BorderType.Down);
                    m_canvas.UpdateValue(trgPart.Line, trgPart, nameof(trgPart.BorderNo), (int)BorderType.Up);
               }
               else
               {
                    // 目标节点在上面
                    newSrcPt = new Point((srcPts[0].X + srcPts[1].X) / 2, srcPts[1].Y - m_space / 2);
                    // Mirrored case: the source is lower or level, so the run sits above the
                    // source, which connects on its Up side while the target connects on its Down
                    // side.
                    newTrgPt = new Point((trgPts[0].X + trgPts[1].X) / 2, newSrcPt.Y);
                    m_canvas.UpdateValue(srcPart.Line, srcPart, nameof(srcPart.BorderNo), (int)BorderType.Up);
                    m_canvas.UpdateValue(trgPart.Line, trgPart, nameof(trgPart.BorderNo), (int)BorderType.Down);
               }

               // When parent and child centres share an X, the two bend points coincide, so the
               // line falls back to plain border points and runs straight.
               if (newSrcPt.X != newTrgPt.X || newSrcPt.Y != newTrgPt.Y)
                    m_canvas.UpdateBorderPoints(line, newSrcPt, newTrgPt);
               else
                    m_canvas.UpdateBorderPoints(line);
          }
     }

     private void ReviseLineWhenRectangularlineIsHor(ILine line, IEndPoint srcPart, IEndPoint trgPart)
     {
          // 那么srcshape是上层图元，trgshape是下级图元
          IShape? srcShape = line.GetSourceElement() as IShape;
          IShape? trgShape = line.GetTargetElement() as IShape;

          if (srcShape != null && trgShape != null)
          {
               Point[] srcPts = srcShape.GetScenePos(false);
               Point[] trgPts = trgShape.GetScenePos(false);

               if (srcPts.Length == 0 || trgPts.Length == 0) return;

               Point newSrcPt = ExtendClass.EmptyPoint, newTrgPt = ExtendClass.EmptyPoint;
               // Left or right is decided by the first scene point's X, and the vertical run sits
               // half a gap left of the right-hand shape's first point.
               if (srcPts[0].X < trgPts[0].X)
               {
                    // 源节点在左面
                    newTrgPt = new Point(trgPts[0].X - m_space / 2, (trgPts[0].Y + trgPts[3].Y) / 2);
                    newSrcPt = new Point(newTrgPt.X, (srcPts[1].Y + srcPts[2].Y) / 2);
                    m_canvas.UpdateValue(srcPart.Line, srcPart, nameof(srcPart.BorderNo), (int)BorderType.Right);
                    m_canvas.UpdateValue(trgPart.Line, trgPart, nameof(trgPart.BorderNo), (int)BorderType.Left);
               }
               else
               {
                    // 目标节点在左面
                    newSrcPt = new Point(srcPts[0].X - m_space / 2, (srcPts[0].Y + srcPts[3].Y) / 2);
                    newTrgPt = new Point(newSrcPt.X, (trgPts[1].Y + trgPts[2].Y) / 2);
                    m_canvas.UpdateValue(srcPart.Line, srcPart, nameof(srcPart.BorderNo), (int)BorderType.Left);
                    m_canvas.UpdateValue(trgPart.Line, trgPart, nameof(trgPart.BorderNo), (int)BorderType.Right);
               }

               // Unlike the vertical case, the two bend points share X but not Y, and they are
               // always passed on.
               m_canvas.UpdateBorderPoints(line, newSrcPt, newTrgPt);
          }
     }
     #endregion
}
