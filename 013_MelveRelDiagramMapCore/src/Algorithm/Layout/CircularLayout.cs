/*
 * Places graph nodes around a circle at equal angular steps, then shifts the whole result so it
 * sits at a fixed margin from the top-left. Layout walks the nodes in list order. For each node,
 * IsOverlapping tests a candidate spot against the nodes already placed, and the radius grows
 * until the spot is free; GetLocaionByAngle turns the angle and radius into a top-left position.
 * When bigCircle is set, GetMaxRadius reads back the largest radius reached through GetCalcuPoint,
 * and ExtendRadius puts every node on that one circle. AdjustElementLoction runs last and moves
 * all nodes together, and the node Bound values are the only state these steps share.
 */
using Avalonia;
using MelveRel.DiagramMap.Core.Common;

namespace MelveRel.DiagramMap.Core.Algorithm.Layout
{
    /// <summary>
    /// 圆形布局
    /// </summary>
    public class CircularLayout
    {
        // 节点最大重叠因子
        private const double OverlapFactor = 0.5;
        /// <summary>
        /// Margin, in scene units, that AdjustElementLoction leaves between the layout's bounding
        /// box and the X and Y axes.
        /// </summary>
        private int m_toEdge = 30;

        /// <summary>
        /// 进行布局
        /// </summary>
        /// <param name="nodes">需要布局的节点集合</param>
        /// <param name="centerPt">布局中心坐标</param>
        /// <param name="radius">布局半径</param>
        /// <param name="bigCircle">是否按照最大半径布局</param>
        public void Layout(List<CirGraphNode> nodes, Point centerPt, int radius, bool bigCircle)
        {
            // Returning here on null or empty input also keeps every later division by nodes.Count
            // in this class from dividing by zero, since those methods are reached only from
            // below.
            if (nodes == null || nodes.Count == 0)
                return;
            // Equal angular step: with 4 nodes it is π/2, so the nodes go at 0, π/2, π and 3π/2,
            // in list order.
            var incidence = 2 * Math.PI / nodes.Count;
            // 节点弧度
            var angle = 0.0;

            for (int i = 0; i < nodes.Count; i++)
            {
                var node = nodes[i];
                // The radius starts again from the requested value for every node, so one crowded
                // node does not push later nodes outward.
                var extend = 0.0;
                var newRadius = radius + extend;
                // Each overlap adds half of the node's larger side to the radius: a 120 by 60 node
                // grows it by 60 per try, so 300 becomes 360, then 420, until the spot is clear.
                while (IsOverlapping(nodes, node, centerPt, angle, newRadius))
                {
                    // 重叠，半径加大
                    extend += System.Math.Max(node.Bound.Width, node.Bound.Height) * OverlapFactor;
                    newRadius = radius + extend;
                }
                // The node is placed only after a free radius is found; IsOverlapping compares
                // against Bound values, so earlier nodes must already hold their final positions.
                var pt = GetLocaionByAngle(node, centerPt, newRadius, angle);
                node.Bound = new Rect(pt.X, pt.Y, node.Bound.Width, node.Bound.Height);

                // 重新计算弧度
                angle += incidence;
            }
            // 按照最大半径布局
            if (bigCircle)
            {
                // Takes the largest radius any node ended at (for example, radii 300, 300 and 360
                // give 360), and then every node is moved onto that circle.
                var maxRadius = GetMaxRadius(nodes, centerPt);
                // map中每个元素都根据maxRadius重新计算坐标
                ExtendRadius(nodes, centerPt, maxRadius);
            }
            // The final shift runs whether or not bigCircle was set.
            AdjustElementLoction(nodes);
        }

        // 获取节点中心在centerPt，半径最大的半径的值
        private double GetMaxRadius(List<CirGraphNode> nodes, Point center)
        {
            // Angles are rebuilt with the same step and order as in Layout, so the i-th node gets
            // the angle it was placed at.
            var incidence = 2 * Math.PI / nodes.Count;
            var angle = 0.0;
            var result = 0.0;

            for (int i = 0; i < nodes.Count; i++)
            {
                // GetCalcuPoint returns the corner or edge midpoint that GetLocaionByAngle put on
                // the circle, so its distance to the center is the radius that node ended at, up
                // to rounding to whole units.
                var pt = GetCalcuPoint(nodes[i], angle);
                var r = GeoToolkit.GetDistance(center, pt);
                if (r > result)
                    result = r;
                angle += incidence;
            }

            return result;
        }

        // 节点的中心都在圆上，半径都是radius
        private void ExtendRadius(List<CirGraphNode> nodes, Point center, double maxRadius)
        {
            var incidence = 2 * Math.PI / nodes.Count;
            var angle = 0.0;

            for (int i = 0; i < nodes.Count; i++)
            {
                // Each node is placed again from scratch at maxRadius; the overlap test is not
                // repeated here.
                var pt = GetLocaionByAngle(nodes[i], center, maxRadius, angle);
                nodes[i].Bound = new Rect(pt, nodes[i].Bound.Size);
                angle += incidence;
            }
        }

        /// <summary>
        /// 调整元素坐标
        /// </summary>
        /// <param name="nodes"></param>
        private void AdjustElementLoction(List<CirGraphNode> nodes)
        {
            // All four corners of every node go into one list, so the bounding box below covers
            // the whole layout.
            var nodePts = new List<Point>();

            foreach (var node in nodes)
            {
                var pt1 = node.Bound.TopLeft;
                var pt2 = new Point(node.Bound.Right, node.Bound.Top);
                var pt3 = new Point(node.Bound.Right, node.Bound.Bottom);
                var pt4 = new Point(node.Bound.Left, node.Bound.Bottom);
                nodePts.AddRange(new[] { pt1, pt2, pt3, pt4 });
            }
            // 计算包含当前节点所有图元的矩形
            var rect = GeoToolkit.GetRect(nodePts.ToArray());
            // Shift that moves the bounding box's top-left corner to (m_toEdge, m_toEdge): a box
            // starting at (-120, 45) gives (150, -15).
            var point = new Point(m_toEdge - rect.X, m_toEdge - rect.Y);

            // The shift is skipped when it equals ExtendClass.EmptyPoint; otherwise every node
            // moves by the same amount and keeps its place relative to the others.
            if (point != ExtendClass.EmptyPoint)
            {
                foreach (var node in nodes)
                {
                    node.Bound = new Rect(node.Bound.X + point.X, node.Bound.Y + point.Y, node.Bound.Width, node.Bound.Height);
                }
            }
        }

        // 判断当前节点坐标是否在可用区域， nodes是当前pos1之前的节点
        private bool IsOverlapping(List<CirGraphNode> nodes, CirGraphNode newNode, Point centerPt, double angle, double radius)
        {
            var pt = GetLocaionByAngle(newNode, centerPt, radius, angle);
            var newRect = new Rect(pt.X, pt.Y, newNode.Bound.Width, newNode.Bound.Height);

            // Only nodes before newNode in the list are compared; nodes after it still carry their
            // original bounds and are not placed yet, so they are ignored.
            for (int i = 0; i < nodes.Count; i++)
            {
                if (i >= nodes.IndexOf(newNode))
                    break;

                if (newRect.Intersects(nodes[i].Bound))
                {
                    // 两个节点重叠了
                    return true;
                }
            }

            return false;
        }

        // 获取当前pt与centerPt在angle角度时的圆点坐标
        private Point GetLocaionByAngle(CirGraphNode node, Point centerPt, double radius, double angle)
        {
            // Each offset from the center is rounded to a whole number by Convert.ToInt32 before
            // it is added. For example, center (300, 300), radius 200 and angle 0 give (500, 300),
            // and the 0-degree branch then lifts Y by half the height, so a node 40 high gets its
            // top-left at (500, 280).
            var x = centerPt.X + Convert.ToInt32(radius * Math.Cos(angle));
            var y = centerPt.Y + Convert.ToInt32(radius * Math.Sin(angle));

            // The branches below choose which point of the node sits on the circle, so that the
            // node lies outside it. With Y pointing down, angles between 0 and 90 degrees anchor
            // the top-left corner, 90 to 180 the top-right, 180 to 270 the bottom-right and the
            // rest the bottom-left. Exactly 0, 90, 180 and 270 degrees use the middle of the side
            // facing the center.
            var degree = 180 / Math.PI * angle; // 角度

            if (degree == 0 || degree == Math.PI)            // 水平
                y -= node.Bound.Height / 2.0;
            else if (degree > 0 && degree < 90)             // 第四象限
            {  }
            else if (degree == 90)                          // 竖直
                x -= node.Bound.Width / 2.0;
            else if (degree > 90 && degree < 180)           // 第三象限
                x -= node.Bound.Width;
            else if (degree == 180)
            {
                x -= node.Bound.Width;
                y -= node.Bound.Height / 2.0;
            }
            else if (degree > 180 && degree < 270)          // 第二象限
            {
                x -= node.Bound.Width;
                y -= node.Bound.Height;
            }
            else if (degree == 270)                         // 竖直
            {
                x -= node.Bound.Width / 2.0;
                y -= node.Bound.Height;
            }
            else                                            // 第一象限
                y -= node.Bound.Height;

            return new Point(x, y);
        }

        // 计算特殊角度下的坐标
        private Point GetCalcuPoint(CirGraphNode node, double angle)
        {
            // Mirror of GetLocaionByAngle: for the same angle it returns the same point of the
            // node's current Bound, the one that was put on the circle.
            var degree = 180 / Math.PI * angle; // 角度

            if (degree == 0 || degree == Math.PI)            // 水平
                return new Point(node.Bound.X, node.Bound.Y + node.Bound.Height / 2.0);
            else if (degree > 0 && degree < 90)             // 第四象限
                return node.Bound.TopLeft;
            else if (degree == 90)                          // 竖直               
                return new Point(node.Bound.X + node.Bound.Width / 2.0, node.Bound.Y);
            else if (degree > 90 && degree < 180)           // 第三象限            
                return new Point(node.Bound.Right, node.Bound.Top);
            else if (degree == 180)
            {
                return new Point(node.Bound.Right, node.Bound.Y + node.Bound.Height / 2.0);
            }
            else if (degree > 180 && degree < 270)          // 第二象限               
                return new Point(node.Bound.Right, node.Bound.Bottom);
            else if (degree == 270)                         // 竖直               
                return new Point(node.Bound.X + node.Bound.Width / 2.0, node.Bound.Bottom);
            else                                            // 第一象限
                return new Point(node.Bound.X, node.Bound.Bottom);
        }
    }
}
