/*
 * Checks that a communication message imported through DCommuMessageParam is attached to a
 * connector between two rectangles. The message is stored as a fraction along the connector, a
 * distance from it and a direction. When a shape moves, the message must be placed again from
 * those values. The expected position after the move is computed here from the connector's new end
 * points, which assumes a straight, two-point connector.
 */
using System;
using System.Linq;
using Avalonia;
using Avalonia.Headless.XUnit;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Core;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Line;
using MelveRel.DiagramMap.Core.Model.Shape;
using MelveRel.DiagramMap.GarleRen.Business.Import;
using MelveRel.DiagramMap.GarleRen.Element.Communication;
using Xunit;

namespace MelveRel.DiagramMap.GarleRen.Tests
{
    public class CommunicationTests
    {
        [AvaloniaFact]
        public void ImportedMessageSitsBesideItsConnectorAndFollowsItWhenAShapeMoves()
        {
            var dgm = SequenceTests.OpenDiagram();
            var types = CustomizationCache.ElementTypeSet;
            // CustomizationCache.ElementTypeSet is shared by every test, so the message type is
            // registered only when it is absent, which avoids adding it twice.
            if (types.GetElementType("test.commMsg") == null)
                types.AddElement(new ElementType("Communication", "Message", "test.commMsg", typeof(CommunicationMsg)));
            var a = (IShape)dgm.CreateShapeElement(new ShapeCreatingParam(null, "a", "a", typeof(Rectangle), new Point(100, 200)))[0];
            var b = (IShape)dgm.CreateShapeElement(new ShapeCreatingParam(null, "b", "b", typeof(Rectangle), new Point(500, 200)))[0];
            var conn = (ILine)dgm.CreateLineElement(new LineCreatingParam(null, "c", "c", typeof(LineMeta), a.ID, b.ID))[0];
            Point[] cps = conn.GetScenePos();
            // Both rectangles sit at y = 200, so the connector is horizontal; mid takes the
            // average X of its ends and the Y of its start.
            var mid = new Point((cps[0].X + cps[^1].X) / 2, cps[0].Y);

            // An arrow 40 long, 20 above the connector's middle, running the connector's way.
            var msg = new DCommuMessageParam
            {
                TypeID = "test.commMsg",
                AttachID = conn.ID,
                Points = new[] { new Point(mid.X - 20, mid.Y - 20), new Point(mid.X + 20, mid.Y - 20) },
            }.CreateElement(dgm);

            Assert.NotNull(msg);
            // Placed 20 above the middle of the connector and pointing the same way, the message
            // should read Percent 0.5, ToLineDis 20 and IsReverse false.
            Assert.Equal(0.5, msg.Percent, 2);
            Assert.Equal(20, msg.ToLineDis, 3);
            Assert.False(msg.IsReverse);
            Point[] ps = msg.GetScenePos();
            Assert.Equal(mid.X - 20, ps[0].X, 1);
            Assert.Equal(mid.Y - 20, ps[0].Y, 1);
            Assert.Equal(mid.X + 20, ps[1].X, 1);

            // Moving b down turns the connector; the message keeps its place relative to it.
            dgm.UpdateBorderPoints(b, b.GetScenePos().Select(p => p + new Point(0, 200)).ToArray());
            cps = conn.GetScenePos();
            Vector dir = cps[^1] - cps[0];
            // Normalises the connector's direction to unit length, so the offsets that follow are
            // in scene units.
            dir /= Math.Sqrt(dir.X * dir.X + dir.Y * dir.Y);
            // A Y component above 0.3 confirms that moving b really turned the connector, so the
            // checks below are not made on the unchanged layout.
            Assert.True(dir.Y > 0.3);
            // The foot is the point halfway along the connector, found by walking half its length
            // along dir from its start.
            Point foot = cps[0] + dir * (GeoToolkit.GetDistance(cps) / 2);
            ps = msg.GetScenePos();
            Point center = new Point((ps[0].X + ps[1].X) / 2, (ps[0].Y + ps[1].Y) / 2);
            // The offset (dir.Y, −dir.X)·20 lies on the same side as the original placement: for
            // dir = (1,0) it is (0,−20), that is 20 above, as when the message was imported.
            Assert.Equal(foot.X + dir.Y * 20, center.X, 1);
            Assert.Equal(foot.Y - dir.X * 20, center.Y, 1);
            Vector arrow = ps[1] - ps[0];
            // The arrow's projection onto the connector direction must still be 40, so the message
            // keeps its length and turns with the connector.
            Assert.Equal(40, dir.X * arrow.X + dir.Y * arrow.Y, 1);
        }
    }
}
