/*
 * Tests for diagram layout and routing. DiagramEngine.LayoutAndRoute picks a side for each port
 * and routes each line between port anchors. PathInferrer and ObstacleAvoidance build rectilinear
 * paths around obstacles, and Layouter.LayoutSimple places linked models in columns. Module and
 * Port build the fixtures, and Crosses samples a path to check that it never enters a rectangle's
 * interior.
 */
using System.Collections.Generic;
using System.Linq;
using MelveRel.Algorithm;
using MelveRel.DiagramMap.Algorithm;
using Xunit;

namespace MelveRel.DiagramMap.Core.Tests
{
    public class DiagramEngineTests
    {
        /// <summary>
        /// Modules default to 100 by 60.
        /// </summary>
        static WARModule Module(string id, double x, double y, double w = 100, double h = 60, bool fixedPos = false)
            => new WARModule { Id = id, Name = id, X = x, Y = y, Width = w, Height = h, IsFixedPosition = fixedPos };

        static WARPort Port(WARModule m, string id, int borderNo = 0)
        {
            // Each port is 16 by 16 and copies the fixed flag of its module. It sets Parent and
            // also adds itself to the module's Ports, so both links agree.
            var p = new WARPort { Id = id, Name = id, Parent = m, BorderNo = borderNo, Width = 16, Height = 16, IsFixedPosition = m.IsFixedPosition };
            m.Ports.Add(p);
            return p;
        }

        [Fact]
        public void LayoutAndRoute_ConnectsFacingSidesAndRoutesBetweenPortAnchors()
        {
            var a = Module("a", 0, 0);
            var b = Module("b", 400, 0);
            var pa = Port(a, "pa");
            var pb = Port(b, "pb");
            var line = new WARLine { Id = "l", Source = pa, Target = pb };

            // b lies 400 to the right of a, so the facing sides are Right on a and Left on b. The
            // routed path starts and ends at the ports' own Position objects, not at copies.
            var routed = new DiagramEngine().LayoutAndRoute(new List<WARModule> { a, b }, new List<WARLine> { line });

            Assert.Equal(SideType.Right, pa.Side);
            Assert.Equal(SideType.Left, pb.Side);
            var r = Assert.Single(routed);
            Assert.Equal("l", r.Id);
            Assert.Same(pa.Position, r.Path.First());
            Assert.Same(pb.Position, r.Path.Last());
        }

        [Fact]
        public void LayoutAndRoute_FixedModuleKeepsSideFromBorderNo_AndUnconnectedPortsGoToBottom()
        {
            // a is fixed, and pa keeps the Right side from BorderNo 1 even though b lies below.
            // pb, on the movable module, gets Top, which faces a. The unconnected spare port goes
            // to Bottom.
            var a = Module("a", 0, 0, fixedPos: true);
            var b = Module("b", 0, 300);
            var pa = Port(a, "pa", borderNo: 1);
            var pb = Port(b, "pb", borderNo: 0);
            var spare = Port(b, "spare");

            new DiagramEngine().LayoutAndRoute(new List<WARModule> { a, b },
                new List<WARLine> { new WARLine { Id = "l", Source = pa, Target = pb } });

            Assert.Equal(SideType.Right, pa.Side);
            Assert.Equal(SideType.Top, pb.Side);
            Assert.Equal(SideType.Bottom, spare.Side);
        }

        [Fact]
        public void LayoutAndRoute_LineWithAnOpenEndOnAFixedTopPort_LaysOutAndAnchorsAboveThePort()
        {
            var a = Module("a", 0, 0, fixedPos: true);
            var pa = Port(a, "pa", borderNo: 0);
            // The port's left is 42 and its top is -8. The expected anchor is x = 42 + 16 / 2 = 50
            // and y = -8 - 20 = -28, that is, 20 above the port's top edge.
            pa.X = 42;
            pa.Y = -8;

            var routed = new DiagramEngine().LayoutAndRoute(new List<WARModule> { a },
                new List<WARLine> { new WARLine { Id = "open", Source = pa } });

            // A line with no target gives no routed line, but the layout still sets the side and
            // anchor of its source port.
            Assert.Empty(routed);
            Assert.Equal(SideType.Top, pa.Side);
            Assert.Equal((50.0, -28.0), (pa.Position.X, pa.Position.Y));
        }

        [Fact]
        public void ResizeIfNeeded_GrowsToFitPortsOnASideButNeverShrinks()
        {
            var m = Module("m", 0, 0, w: 20, h: 200);
            var ports = Enumerable.Range(0, 3).Select(i => new WARPort { Id = "p" + i }).ToList();
            // Three 16-wide ports on the top side give the expected width 2·5 + 3·16 + 2·10 = 78.
            // That is larger than 20, so the width grows. The height of 200 is kept, because the
            // module only grows and never shrinks.
            m.ResizeIfNeeded(new Dictionary<SideType, List<WARPort>> { { SideType.Top, ports } }, 16, 10, 5);

            Assert.Equal(2 * 5 + 3 * 16 + 2 * 10, m.Width);
            Assert.Equal(200, m.Height);
        }
    }

    public class RouteTests
    {
        static bool Crosses(List<WPoint> path, double left, double top, double right, double bottom)
        {
            // Each segment is sampled at 21 evenly spaced points. The comparisons are strict, so a
            // point on the rectangle's border does not count as a crossing.
            for (int i = 0; i < path.Count - 1; i++)
            {
                var a = path[i]; var b = path[i + 1];
                // sample the axis-aligned segment
                for (int k = 0; k <= 20; k++)
                {
                    double x = a.X + (b.X - a.X) * k / 20.0, y = a.Y + (b.Y - a.Y) * k / 20.0;
                    if (x > left && x < right && y > top && y < bottom) return true;
                }
            }
            return false;
        }

        [Fact]
        public void PathInferrer_GoesAroundABlockInTheWay()
        {
            // The block spans x 80 to 120 and y -40 to 40. A straight run along y = 0 from x 0 to
            // 200 would pass through it, so the route has to go around.
            var block = new WRect(80, -40, 40, 80);
            var path = PathInferrer.Route(new List<WRect> { block }, new WPoint(0, 0), new WPoint(200, 0), SideType.Right, SideType.Left);

            Assert.Equal(0, path.First().X);
            Assert.Equal(200, path.Last().X);
            Assert.False(Crosses(path, 80, -40, 120, 40));
        }

        [Fact]
        public void PathInferrer_OpenRouteIsRectilinear()
        {
            var path = PathInferrer.Route(new List<WRect>(), new WPoint(0, 0), new WPoint(200, 100), SideType.Right, SideType.Left);

            for (int i = 0; i < path.Count - 1; i++)
                Assert.True(path[i].X == path[i + 1].X || path[i].Y == path[i + 1].Y);
            Assert.Equal(200, path.Last().X);
            Assert.Equal(100, path.Last().Y);
        }

        [Fact]
        public void ObstacleAvoidance_OpenRouteEndsAtTargetAndIsRectilinear()
        {
            var path = ObstacleAvoidance.Route(new List<WARModule>(), new WPoint(0, 0), new WPoint(200, 100), SideType.Right, SideType.Left);

            Assert.Equal((200.0, 100.0), (path.Last().X, path.Last().Y));
            for (int i = 0; i < path.Count - 1; i++)
                Assert.True(path[i].X == path[i + 1].X || path[i].Y == path[i + 1].Y);
        }

        [Fact]
        public void ObstacleAvoidance_ShortDetourFromARightPortLeavesThePortHorizontally()
        {
            // The block stops the straight run at once; the search then gives two points that differ on both axes.
            var block = new WARModule { X = 10, Y = -100, Width = 40, Height = 200 };
            var path = ObstacleAvoidance.Route(new List<WARModule> { block }, new WPoint(0, 5), new WPoint(3, 20), SideType.Right);

            // The expected route first runs horizontally to x = 3, in the direction a Right port
            // faces, and then turns down to the target.
            Assert.Equal(new[] { (0.0, 5.0), (3.0, 5.0), (3.0, 20.0) }, path.Select(p => (p.X, p.Y)));
        }
    }

    public class LayouterTests
    {
        static (WModel m, WPort outPort, WPort inPort) Model(string id, double x, double y)
        {
            // Each model gets one out port and one in port. Link puts the same WLine on both ends.
            var o = new WPort { Id = id + ".out" };
            var i = new WPort { Id = id + ".in" };
            var m = new WModel { Id = id, X = x, Y = y, Width = 100, Height = 50, Ports = new List<WPort> { o, i } };
            return (m, o, i);
        }

        static void Link(WPort s, WPort t)
        {
            var l = new WLine { Source = s, Target = t };
            s.wLine = l;
            t.wLine = l;
        }

        [Fact]
        public void LayoutSimple_PutsAChainIntoColumnsAndPortsOnFacingEdges()
        {
            var a = Model("a", 500, 500);
            var b = Model("b", 0, 0);
            var c = Model("c", 200, 300);
            Link(a.outPort, b.inPort);
            Link(b.outPort, c.inPort);

            // The models are passed in reverse order and start out of place. Even so, the chain a
            // → b → c ends up with X increasing along it.
            Layouter.LayoutSimple(new List<WModel> { c.m, b.m, a.m });

            Assert.True(a.m.X < b.m.X && b.m.X < c.m.X);
            Assert.Equal(1, a.outPort.BorderNo);
            Assert.Equal(3, b.inPort.BorderNo);
            // b.inPort is expected at a Distance of 25, half of the model's height of 50.
            Assert.Equal(25, b.inPort.Distance);
            Assert.True(a.outPort.IsLayout && c.inPort.IsLayout);
            // Ports with no line, a.inPort and c.outPort, are left without a layout.
            Assert.False(a.inPort.IsLayout);
            Assert.False(c.outPort.IsLayout);
        }

        [Fact]
        public void LayoutSimple_CycleStillGetsALayout()
        {
            var a = Model("a", 0, 0);
            var b = Model("b", 0, 100);
            Link(a.outPort, b.inPort);
            Link(b.outPort, a.inPort);

            // When the links form a cycle, the two models are still placed at different X, and
            // every linked port gets a layout.
            Layouter.LayoutSimple(new List<WModel> { a.m, b.m });

            Assert.NotEqual(a.m.X, b.m.X);
            Assert.True(a.inPort.IsLayout && b.outPort.IsLayout);
        }
    }
}
