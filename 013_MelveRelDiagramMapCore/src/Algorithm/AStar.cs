/*
 * Finds a four-direction path across a grid of cells, then thins that path down to its corner
 * points. AStarSearch takes nodes from an open queue and marks each one closed. For every
 * in-bounds cell holding 0 that is neither queued nor closed, it creates a fresh node linked to
 * its parent. When a node reaches the end cell's row and column, it returns the parent chain as a
 * start-to-end list. The m_firstHorMove field is instance state written by each search and read by
 * GetNeighbors. DoMergeAndRevisePoint takes that list and the same grid, drops straight-line
 * points, then swaps corner triples for a single corner where the grid allows.
 */
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;

using System;
using System.Collections.Generic;
using System.Linq;

using Avalonia;
using Avalonia.Media;

using SkiaSharp;

namespace MelveRel.DiagramMap.Core.Algorithm
{
    public class AStar
    {
        public AStar()
        {
        }

        /// <summary>
        /// Returns an empty list both for a null grid and when the queue empties without reaching
        /// end, so the result alone does not tell these cases apart.
        /// </summary>
        public List<AGraphNode> AStarSearch(int[,] grid, AGraphNode start, AGraphNode end, bool firstHorMove)
        {
            if (grid == null) return new List<AGraphNode>();

            m_firstHorMove = firstHorMove;
            // Rows come from dimension 0 and columns from dimension 1, matching grid[row, column]
            // indexing; they are passed on as height and width.
            int gridRows = grid.GetLength(0);
            int gridCols = grid.GetLength(1);

            PriorityQueue<AGraphNode> openSet = new PriorityQueue<AGraphNode>();
            HashSet<AGraphNode> closedSet = new HashSet<AGraphNode>();


            openSet.Enqueue(start);

            while (!openSet.IsEmpty() )
            {
                AGraphNode current = openSet.Dequeue();

                // The goal test compares row and column rather than references, because end is a
                // separate object from the nodes created during the search.
                if( current.Column == end.Column && 
                    current.Row == end.Row  )
                {
                    return ReconstructPath(current);
                }

                // Closing current before the neighbour scan lets GetNeighbors exclude it, so an
                // expanded cell is not stepped into again.
                closedSet.Add(current);

                // 获取相邻节点
                IEnumerable<AGraphNode> neighbors = GetNeighbors(grid, current, gridCols, gridRows, openSet, closedSet);
                foreach (AGraphNode neighbor in neighbors)
                {
                    int tentativeG = current.G + 1; // 所有相邻节点的距离为1

                    // The open queue is searched by coordinates; the neighbour is linked when its
                    // cell is not yet queued or when the new step count is lower than its stored
                    // one.
                    if (openSet.Items.FirstOrDefault(s => s.Column == neighbor.Column && s.Row == neighbor.Row) == null ||
                            tentativeG < neighbor.G)
                    {
                        neighbor.Parent = current;
                        neighbor.G = tentativeG;
                        // H receives the Manhattan distance to end: a neighbour at column 3, row 2
                        // with end at column 6, row 6 gets 3 + 4 = 7.
                        neighbor.H = Math.Abs(neighbor.Column - end.Column) + Math.Abs(neighbor.Row - end.Row);
                        // T is 1 when the step into neighbour switches between horizontal and
                        // vertical compared with the step into current, else 0.
                        neighbor.T = IsTurnNode(neighbor, current) ? 1 : 0;

                        if (openSet.Items.FirstOrDefault(s => s.Column == neighbor.Column &&
                                                            s.Row == neighbor.Row) == null)
                            openSet.Enqueue(neighbor);
                    }
                }
            }

            return new List<AGraphNode>(); // 没有找到路径
        }

        /// <summary>
        /// 获取相邻节点
        /// </summary>
        /// <param name="grid"></param>
        /// <param name="node"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="openSet"></param>
        /// <param name="closedSet"></param>
        /// <returns></returns>
        private IEnumerable<AGraphNode> GetNeighbors(int[,] grid , AGraphNode node , int width , int height, PriorityQueue<AGraphNode> openSet , HashSet<AGraphNode> closedSet)
        {
            List<AGraphNode> neigbors = new List<AGraphNode>();
            IEnumerable<AGraphNode> values = GetNeighbors(grid, node, width, height , openSet);
            foreach (AGraphNode neighbor in values)
            {
                // Drops any cell whose row and column match a closed node; the test is by
                // coordinates because every visit to a cell builds a new node object.
                if (closedSet.FirstOrDefault(s => s.Column == neighbor.Column && s.Row == neighbor.Row) == null)
                {
                    neigbors.Add(neighbor);
                }
            }
            return neigbors;
        }

        /// <summary>
        /// 获得邻居集合
        /// </summary>
        /// <param name="grid"></param>
        /// <param name="node"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        private IEnumerable<AGraphNode> GetNeighbors(int[,] grid, AGraphNode node, int width, int height , PriorityQueue<AGraphNode> openSet)
        {
            Point[] directions;
            // Horizontal offsets come first when m_firstHorMove is true and vertical ones first
            // otherwise, which sets the order neighbours are returned and enqueued.
            if (m_firstHorMove)
            {
                directions = new Point[]
                {
                    new Point(-1, 0),  // left
                    new Point(1, 0),   // right
                    new Point(0, -1),  // up
                    new Point(0, 1)    // down

                };
            }
            else
            {
                directions = new Point[]
                {
                    new Point(0, -1),  // up
                    new Point(0, 1),   // down
                    new Point(-1, 0),  // left
                    new Point(1, 0),   // right
                };
            }

            List<AGraphNode> neighbors = new List<AGraphNode>();
            foreach (var dir in directions)
            {
                // Column maps to x and Row to y; Point holds doubles, so the offsets are cast back
                // to int.
                int newX = (int)node.Column + (int)dir.X;
                int newY = (int)node.Row + (int)dir.Y;
                // Bounds are tested first because indexing grid outside its size throws; any
                // nonzero cell is treated as blocked.
                if (newX >= 0 && newX < width && newY >= 0 && newY < height && grid[newY, newX] == 0)
                {
                    // Cells already queued are left out, so their existing node keeps its parent.
                    // New nodes take row first, then column.
                    AGraphNode ns = openSet.Items.FirstOrDefault(s => s.Column == newX && s.Row == newY);
                    if (ns == null)
                        neighbors.Add(new AGraphNode(newY, newX));
                }
            }

            return neighbors;
        }

        /// <summary>
        ///  重新构造路径
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private List<AGraphNode> ReconstructPath(AGraphNode node)
        {
            List<AGraphNode> path = new List<AGraphNode>();
            // Follows Parent links back from the goal, inserting each at the front so the list
            // runs start to goal; it stops at the first node without a Parent.
            for (AGraphNode current = node; current != null; current = current.Parent)
            {
                path.Insert(0, current);
            }
            return path;
        }

        /// <summary>
        /// 基础点为当前节点，判断是否是拐点
        /// </summary>
        /// <param name="current"></param>
        /// <param name="parent"></param>
        /// <returns></returns>
        private bool IsTurnNode(AGraphNode current, AGraphNode parent)
        {
            // A chain of fewer than three nodes cannot form a turn.
            if (parent == null || parent.Parent == null)
            {
                return false;
            }

            AGraphNode node1 = parent.Parent;

            // First case: grandparent to parent is horizontal and parent to current is vertical.
            // For example, grandparent (row 2, col 1), parent (row 2, col 2), current (row 3, col
            // 2) returns true.
            bool valHor = (Math.Abs(parent.Column - node1.Column) > 0 && parent.Row == node1.Row);
            bool valVert = Math.Abs(current.Row - parent.Row) > 0 && current.Column == parent.Column;

            bool val = valHor && valVert;
            if (val)
                return true;

            // Second case is the mirror: a vertical step followed by a horizontal one.
            valVert = Math.Abs(parent.Row - node1.Row) > 0 && parent.Column == node1.Column;
            valHor = Math.Abs(current.Column - parent.Column) > 0 && current.Row == parent.Row;

            return valVert && valHor;
        }

        /// <summary>
        /// Written by each AStarSearch call and read by GetNeighbors to pick the direction order.
        /// </summary>
        private bool m_firstHorMove = true;

        /// <summary>
        /// 处理拐点和中间点
        /// </summary>
        /// <param name="nodes"></param>
        /// <param name="grid"></param>
        public void DoMergeAndRevisePoint(List<AGraphNode> nodes, int[,] grid)
        {
            // Collinear points are removed first, so each triple the second pass inspects turns at
            // its middle node.
            DoProcessTurnNode(nodes);

            DoProcessMiddlePoint(nodes, grid);
        }

        /// <summary>
        /// 处理拐点
        /// </summary>
        /// <param name="nodes"></param>
        private void DoProcessTurnNode( List<AGraphNode> nodes)
        {
            // 去除所有直线上的中间节点
            for (int i = 1; i < nodes.Count - 1; i++)
            {
                AGraphNode prev = nodes[i - 1];
                AGraphNode current = nodes[i];
                AGraphNode next = nodes[i + 1];

                // A point whose neighbours share its column, or share its row, lies on a straight
                // run. For example, in (row 1, col 1), (row 1, col 2), (row 1, col 3) the middle
                // is marked. The first and last points are never tested, so they stay.
                if ((prev.Column == current.Column && current.Column == next.Column) ||
                    (prev.Row == current.Row && current.Row == next.Row))
                {
                    // Marking instead of removing keeps indices stable, so every comparison sees
                    // the original neighbours.
                    current.IsDeleted = true;
                }
            }

            //删除 标记为删除的点
            foreach (AGraphNode node in nodes.ToArray())
            {
                if (node.IsDeleted)
                    nodes.Remove(node);
            }
        }

        /// <summary>
        /// 处理中间点是否可以删除
        /// </summary>
        /// <param name="nodes"></param>
        /// <param name="grid"></param>
        private void DoProcessMiddlePoint( List<AGraphNode> nodes, int[,] grid)
        {
            for (int i = 0; i < nodes.Count - 2; i++)
            {
                AGraphNode current = nodes[i];
                AGraphNode middle = nodes[i + 1];
                AGraphNode next = nodes[i + 2];

                //中间结点如可以融合，就用当前和next的直角点替换
                // 1,2  2,4   2,6
                // 合成
                //1 , 2 , 6
                //变成
                //1 , 6
                bool isMerg;
                AGraphNode pNode;
                // When current and middle share a column the first leg is vertical, so pNode sits
                // at current's row and next's column, making the path go horizontal first.
                // Otherwise pNode sits at next's row and current's column.
                if (current.Column == middle.Column)
                {
                    //当前和中间 Column 一样，即上下垂直
                    //  1,2,2 3,2,6
                    pNode = new AGraphNode(current.Row, next.Column);
                    isMerg = CanMergePointWhenColEqual(grid, current, next);

                } 
                else
                {
                    // 1,2,2 2,1,4
                    pNode = new AGraphNode(next.Row, current.Column);
                    isMerg = CanMergePointWhenRowEqual(grid, current , next);
                }

                //使用pNode替换
                if (isMerg)
                {
                    //不是开始就删除
                    if( current != nodes[0] )
                        nodes.Remove(current);

                    // 删除 middle，next 不是结尾就删除
                    nodes.Remove(middle);
                    if( next != nodes[nodes.Count - 1] )
                        nodes.Remove(next);

                    //添加 新节点
                    if (i == 0)
                        nodes.Insert(1, pNode);
                    else
                        nodes.Insert(i, pNode);
                }
            }
        }

        /// <summary>
        /// Column 相等时 判断是否可以合并
        /// </summary>
        /// <param name="grid"></param>
        /// <param name="node1"></param>
        /// <param name="node3"></param>
        private bool CanMergePointWhenColEqual(int[,] grid , AGraphNode node1 , AGraphNode node3 )
        {
            //Column 间 node1 不能有值
            int min = Math.Min(node1.Column , node3.Column);
            // Traces the replacement L along node1's row across columns, then along node3's column
            // across rows; each range skips its lower bound and includes its upper. For node1 (row
            // 1, col 2) and node3 (row 4, col 6) it checks grid[1, 3..6], grid[2..4, 6] and
            // grid[1, 6]. Any cell equal to 1 blocks the merge.
            int max = Math.Max(node1.Column, node3.Column);

            for( int i = min +1; i <= max; ++i )
            {
                if (grid[node1.Row, i] == 1)
                    return false;
            }
            //Row 间 node3 不能有值
            min = Math.Min(node1.Row, node3.Row);
            max = Math.Max(node1.Row, node3.Row);

            for (int i = min + 1; i <= max; ++i)
            {
                if (grid[i , node3.Column] == 1)
                    return false;
            }
            if (grid[node1.Row, node3.Column] == 1)
                return false;

            return true;
        }


        /// <summary>
        /// Mirror of CanMergePointWhenColEqual: the L runs along node1's column across rows, then
        /// along node3's row across columns, with the corner at grid[node3.Row, node1.Column].
        /// </summary>
        private bool CanMergePointWhenRowEqual(int[,] grid, AGraphNode node1, AGraphNode node3)
        {
            //Row 间 node1 不能有值
            int min = Math.Min(node1.Row, node3.Row);
            int max = Math.Max(node1.Row, node3.Row);

            for (int i = min + 1; i <= max; ++i)
            {
                if (grid[i, node1.Column] == 1)
                    return false;
            }
            //Column 间 node3 不能有值
            min = Math.Min(node1.Column, node3.Column);
            max = Math.Max(node1.Column, node3.Column);

            for (int i = min + 1; i <= max; ++i)
            {
                if (grid[node3.Row, i] == 1)
                    return false;
            }
            if (grid[node3.Row, node1.Column] == 1)
                return false;

            return true;
        }


    }
}
