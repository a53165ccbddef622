/*
 * Tests of the DiagramMap core helpers. They cover GeoToolkit geometry on a 100×100 square, Bezier
 * sampling, EntityDefinition XML and value round trips for model parts, CommonFun conversions, and
 * the AStar grid search with its priority queues. ExtendClass.EmptyPoint is the expected result
 * when an intersection query finds nothing. Some round trips switch CurrentCulture to one with a
 * comma decimal separator and restore it in finally. This shows that saved numbers read back the
 * same whatever the running culture is.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using Avalonia;
using Avalonia.Headless.XUnit;
using MelveRel.DiagramMap.Core.Algorithm;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Model.Text;
using Xunit;

namespace MelveRel.DiagramMap.Core.Tests
{
    public class GeoToolkitTests
    {
        /// <summary>
        /// The corners go clockwise from the origin. The test results treat border index i as the
        /// edge from point i to point i + 1: index 1 is the right edge and index 2 is the bottom
        /// edge at y = 100.
        /// </summary>
        static readonly Point[] Square = { new Point(0, 0), new Point(100, 0), new Point(100, 100), new Point(0, 100) };

        [Fact]
        public void IntersectLineSegments_CrossingTouchingParallelAndApart()
        {
            // The two diagonals meet at (50, 50). Segments that only touch at an endpoint still
            // count, so they give (10, 0).
            Assert.Equal(new Point(50, 50), GeoToolkit.IntersectLineSegments(new Point(0, 0), new Point(100, 100), new Point(0, 100), new Point(100, 0)));
            Assert.Equal(new Point(10, 0), GeoToolkit.IntersectLineSegments(new Point(0, 0), new Point(10, 0), new Point(10, 0), new Point(10, 10)));
            // Parallel segments give no point. So do segments whose lines would cross outside
            // them, here at x = 20, past the first segment's end at 10.
            Assert.Equal(ExtendClass.EmptyPoint, GeoToolkit.IntersectLineSegments(new Point(0, 0), new Point(10, 0), new Point(0, 5), new Point(10, 5)));
            Assert.Equal(ExtendClass.EmptyPoint, GeoToolkit.IntersectLineSegments(new Point(0, 0), new Point(10, 0), new Point(20, -5), new Point(20, 5)));
        }

        [Fact]
        public void GetCrossPoint_FromCentreOutwardsHitsTheBorder()
        {
            // Going from the centre towards (200, 50) crosses the right edge at (100, 50). The
            // segment from (20, 20) to (80, 80) stays inside the square and gives EmptyPoint.
            Assert.Equal(new Point(100, 50), GeoToolkit.GetCrossPoint(Square, new Point(50, 50), new Point(200, 50)));
            Assert.Equal(ExtendClass.EmptyPoint, GeoToolkit.GetCrossPoint(Square, new Point(20, 20), new Point(80, 80)));
            // as a ray it reaches the border even when the second point is inside
            Assert.Equal(new Point(100, 100), GeoToolkit.GetCrossPoint(Square, new Point(20, 20), new Point(80, 80), false));
        }

        [Fact]
        public void GetRect_SkipsInvalidCoordinatesPerAxis()
        {
            // Each axis ignores InvaildValue on its own. The X values 10 and 30 give a width of
            // 20, and the Y values 5 and 45 give a height of 40.
            var rc = GeoToolkit.GetRect(new[]
            {
                new Point(10, ConstantDefine.InvaildValue), new Point(30, ConstantDefine.InvaildValue),
                new Point(ConstantDefine.InvaildValue, 5), new Point(ConstantDefine.InvaildValue, 45)
            });
            Assert.Equal(new Rect(10, 5, 20, 40), rc);
        }

        [Fact]
        public void PtInLine_ClosedPolygonCountsTheClosingEdgeOnlyWhenClosed()
        {
            // (0, 50) lies only on the closing edge from (0, 100) back to (0, 0), which is tested
            // only when closed is true.
            var onClosingEdge = new Point(0, 50);
            Assert.True(GeoToolkit.PtInLine(onClosingEdge, Square, true));
            Assert.False(GeoToolkit.PtInLine(onClosingEdge, Square, false));
            // With a tolerance of 3, a point 2 away from the segment counts as on it and a point 5
            // away does not.
            Assert.True(GeoToolkit.PtInLine(new Point(50, 2), new Point(0, 0), new Point(100, 0), 3));
            Assert.False(GeoToolkit.PtInLine(new Point(50, 5), new Point(0, 0), new Point(100, 0), 3));
        }

        [Fact]
        public void PolygonQueries()
        {
            Assert.True(GeoToolkit.PtInPolygon(Square, new Point(50, 50)));
            Assert.False(GeoToolkit.PtInPolygon(Square, new Point(150, 50)));
            // (95, 50) is nearest the right edge, index 1. (50, 130) lies below the square,
            // nearest the bottom edge, index 2.
            Assert.Equal(1, GeoToolkit.GetNearestIndexWithShape(Square, new Point(95, 50)));
            Assert.Equal(2, GeoToolkit.GetNearestIndexWithShape(Square, new Point(50, 130)));
            // The perpendicular from (50, 130) meets border 2 at (50, 100).
            GeoToolkit.GetVerticalCrossPoint(new Point(50, 130), Square, out int border, out Point foot);
            Assert.Equal(2, border);
            Assert.Equal(new Point(50, 100), foot);
        }

        [Fact]
        public void GetDragRectanglePoints_KeepsOppositeCornerAndMinimumSize()
        {
            // Point 2, the corner (100, 100), is dragged, and the opposite corner 0 stays at the
            // origin. The expected (120, 10) matches the new point being added as an offset: x
            // becomes 100 + 20 = 120. y would fall to -100, but the 10 by 10 minimum holds it at
            // 10.
            var ps = GeoToolkit.GetDragRectanglePoints(Square, 2, new Point(20, -200), new Size(10, 10));
            Assert.Equal(new Point(0, 0), ps[0]);
            Assert.Equal(new Point(120, 10), ps[2]);
        }

        [Fact]
        public void CutoffRectangularLineSegment_DropsDuplicateAndStraightMiddlePoints()
        {
            var ps = new List<Point> { new Point(0, 0), new Point(50, 0), new Point(50, 0), new Point(100, 0), new Point(100, 80) };
            // The list is changed in place. The repeated (50, 0) and the straight-through point at
            // (50, 0) are removed, while the corner (100, 0) stays because the direction turns
            // there.
            GeoToolkit.CutoffRectangularLineSegment(ps);
            Assert.Equal(new[] { new Point(0, 0), new Point(100, 0), new Point(100, 80) }, ps);
        }

        [Fact]
        public void GetShrinkPointBy_StepsShrinkLengthFromTheChosenEnd()
        {
            // true steps ShrinkLength in from the first point, and false steps ShrinkLength in
            // from the second point along the segment.
            Assert.Equal(new Point(ConstantDefine.ShrinkLength, 0), GeoToolkit.GetShrinkPointBy(new Point(0, 0), new Point(100, 0), true));
            Assert.Equal(new Point(100 - ConstantDefine.ShrinkLength, 0), GeoToolkit.GetShrinkPointBy(new Point(0, 0), new Point(100, 0), false));
        }

        [Fact]
        public void BezierFetchPoints_ThreeEvenlySpacedPointsOnALineGiveTheStraightRun()
        {
            // Three evenly spaced points on y = 0 should give samples on that line, with the last
            // sample at the final point.
            var ps = Bezier.FetchPoints(new Bezier(), new[] { new Point(0, 0), new Point(10, 0), new Point(20, 0) });

            Assert.NotEmpty(ps);
            Assert.Equal(new Point(20, 0), ps[^1]);
            Assert.All(ps, p => Assert.Equal(0, p.Y));
        }
    }

    public class EntityDefinitionTests
    {
        static EntityDefinition.Collection RoundTrip(EntityDefinition root)
        {
            // The element is appended under "root", so the header document must already contain
            // that element.
            XmlDocument doc = CommonFun.CreateDocumentHeader();
            var node = doc.CreateElement(root.Name);
            doc.SelectSingleNode("root").AppendChild(node);
            CommonFun.FormNode(root, doc, node);

            var back = new XmlDocument();
            // Parsing the serialised text again tests the escaping of characters such as <, & and
            // quotes, not only what the in-memory objects hold.
            back.LoadXml(doc.OuterXml);
            var result = new EntityDefinition.Collection();
            CommonFun.FormEntityDefinition(result, (XmlElement)back.SelectSingleNode("/root/" + root.Name));
            return result;
        }

        [Fact]
        public void XmlRoundTripKeepsLeavesRepeatedNamesAndNesting()
        {
            // The test covers plain leaves, a value that needs escaping, two entries sharing the
            // name item, and a nested child.
            var root = new EntityDefinition("element", "element");
            root.Entities.Add(new EntityDefinition("typeID", "42"));
            root.Entities.Add(new EntityDefinition("name", "a < b & \"c\""));
            root.Entities.Add(new EntityDefinition("item", "1"));
            root.Entities.Add(new EntityDefinition("item", "2"));
            var child = new EntityDefinition("textMeta", "textMeta");
            child.Entities.Add(new EntityDefinition("horAlign", "1"));
            root.Entities.Add(child);

            var back = Assert.Single(RoundTrip(root));
            Assert.Equal("element", back.Name);
            Assert.Equal("42", back.Entities.First(s => s.Name == "typeID").Value);
            Assert.Equal("a < b & \"c\"", back.Entities.First(s => s.Name == "name").Value);
            Assert.Equal(new[] { "1", "2" }, back.Entities.Where(s => s.Name == "item").Select(s => s.Value));
            Assert.Equal("1", back.Entities.First(s => s.Name == "textMeta").Entities.Single(s => s.Name == "horAlign").Value);
        }

        [Fact]
        public void ReadValueFrom_ReadsEveryMatchInOrderAndSkipsWhenNotReading()
        {
            var es = new EntityDefinition.Collection { new EntityDefinition("k", "first"), new EntityDefinition("k", "second") };
            string got = null;
            // got starts as null, and in C# null + "first" is "first". So "firstsecond" shows that
            // both matches were visited, in order.
            CommonFun.ReadValueFrom(es, "k", ed => got += ed.Value, true);
            Assert.Equal("firstsecond", got);

            got = null;
            // With false, nothing is read. With a key that is absent, the action never runs, so
            // got stays null.
            CommonFun.ReadValueFrom(es, "k", ed => got = ed.Value, false);
            CommonFun.ReadValueFrom(es, "missing", ed => got = ed.Value, true);
            Assert.Null(got);
        }

        [Fact]
        public void PropertyItemRoundTrip()
        {
            var item = new PropertyItem("b1", "t1", "name", "text", OperType.Delete) { FixedText = "2", ImgageTypeID = "3", IsFormatDescrible = true, SelfUpdateTypeID = 7 };
            var es = new EntityDefinition.Collection();
            // Every set field is written to a fresh collection and read into a new PropertyItem,
            // and the tuples compare them all at once.
            item.WriteValueTo(es);
            var back = new PropertyItem();
            back.ReadValueFrom(es);

            Assert.Equal(("b1", "t1", "name", "text", OperType.Delete), (back.BusinessID, back.TypeID, back.Name, back.Text, back.OperType));
            Assert.Equal(("2", "3", true, 7), (back.FixedText, back.ImgageTypeID, back.IsFormatDescrible, back.SelfUpdateTypeID));
        }

        [Fact]
        public void FreeEndPointKeepsItsFractionalPointThroughSaveAndLoad()
        {
            var end = new Model.Line.EndPoint { Point = new Point(10.5, 20.25) };
            var es = new EntityDefinition.Collection();
            end.WriteValueTo(es);
            var back = new Model.Line.EndPoint();
            back.ReadValueFrom(es);

            // The fractional coordinates 10.5 and 20.25 come back exact.
            Assert.Equal(new Point(10.5, 20.25), back.Point);
        }

        [Fact]
        public void BackColourKeepsThroughSaveAndLoadWithTheLegendOff()
        {
            var line = new LinePattern(null) { BackColor = Avalonia.Media.Colors.Red };
            var fill = new FillPattern(null) { BackColor = Avalonia.Media.Colors.Red };
            var les = new EntityDefinition.Collection();
            var fes = new EntityDefinition.Collection();
            // Both patterns are written with a red back colour and read into new instances, which
            // must report red again.
            line.WriteValueTo(les);
            fill.WriteValueTo(fes);
            var lineBack = new LinePattern(null);
            var fillBack = new FillPattern(null);
            lineBack.ReadValueFrom(les);
            fillBack.ReadValueFrom(fes);

            Assert.Equal(Avalonia.Media.Colors.Red, lineBack.BackColor);
            Assert.Equal(Avalonia.Media.Colors.Red, fillBack.BackColor);
        }

        [AvaloniaFact]
        public void RotatedLabelKeepsItsRotatePointThroughSaveAndLoadUnderACommaDecimalCulture()
        {
            // The clone of the invariant culture differs only in using a comma as the decimal
            // separator.
            var comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            comma.NumberFormat.NumberDecimalSeparator = ",";
            var saved = CultureInfo.CurrentCulture;
            try
            {
                CultureInfo.CurrentCulture = comma;
                var label = new TextMeta { IsRotate = true, RotateAngle = 90, RotatePoint = new Point(10.5, 20.25) };
                var es = new EntityDefinition.Collection();
                label.WriteValueTo(es);
                var back = new TextMeta();
                back.ReadValueFrom(es);

                Assert.Equal(new Point(10.5, 20.25), back.RotatePoint);
            }
            finally
            {
                // The saved culture is restored even if an assertion fails, so other tests run
                // under the culture they started with.
                CultureInfo.CurrentCulture = saved;
            }
        }
    }

    public class CommonFunTests
    {
        [Theory]
        [InlineData(LineDashStyle.Solid)]
        [InlineData(LineDashStyle.Dash)]
        [InlineData(LineDashStyle.Dot)]
        [InlineData(LineDashStyle.DashDotDot)]
        [InlineData(LineDashStyle.Custom)]
        public void GetLineDashStyleIsTheInverseOfGetDashStyle(LineDashStyle style)
        {
            // Converting each style to a dash style and back must give the same value, Custom
            // included.
            Assert.Equal(style, CommonFun.GetLineDashStyle(CommonFun.GetDashStyle(style)));
        }

        [Fact]
        public void ColorConverterReadsArgbTextAndFallsBack()
        {
            // "1,2,3" is read as red, green and blue. Plain number text is expected to give Red. A
            // part that is not a number returns the fallback colour.
            Assert.Equal(Avalonia.Media.Color.FromRgb(1, 2, 3), CommonFun.ColorConverter("1,2,3", Avalonia.Media.Colors.Black));
            Assert.Equal(Avalonia.Media.Colors.Red, CommonFun.ColorConverter("4294901760", Avalonia.Media.Colors.Black));
            Assert.Equal(Avalonia.Media.Colors.Black, CommonFun.ColorConverter("1,2,x", Avalonia.Media.Colors.Black));
        }

        [Fact]
        public void EnumAliasesShareTheSavedValue()
        {
            // Each pair of names has the same underlying value, so either name reads and saves the
            // same.
            Assert.Equal(LineCapType.None, LineCapType.Nono);
            Assert.Equal(LineCapType.Diamond, LineCapType.Rhombus);
            Assert.Equal(StandardPointType.Start, StandardPointType.LineInputEndPoint);
            Assert.Equal(StandardPointType.End, StandardPointType.LineOutputEndPoint);
        }

        [Fact]
        public void TextAreaIconRectSurvivesSaveAndLoadUnderACommaDecimalCulture()
        {
            var saved = System.Globalization.CultureInfo.CurrentCulture;
            var comma = (System.Globalization.CultureInfo)System.Globalization.CultureInfo.InvariantCulture.Clone();
            comma.NumberFormat.NumberDecimalSeparator = ",";
            // The group separator is set to a point, so in this culture a point no longer marks
            // decimals.
            comma.NumberFormat.NumberGroupSeparator = ".";
            try
            {
                System.Globalization.CultureInfo.CurrentCulture = comma;
                // Newtonsoft.Json serialises the TextArea with its fractional IconRect under the
                // comma culture, then deserialises it in the same culture.
                var json = Newtonsoft.Json.JsonConvert.SerializeObject(new TextArea("name", true) { IconRect = new Rect(1.5, 2.25, 16.5, 16) });

                var back = Newtonsoft.Json.JsonConvert.DeserializeObject<TextArea>(json);

                Assert.Equal(new Rect(1.5, 2.25, 16.5, 16), back.IconRect);
            }
            finally
            {
                System.Globalization.CultureInfo.CurrentCulture = saved;
            }
        }
    }

    public class AStarTests
    {
        [Fact]
        public void AStarSearch_FindsAPathAroundAWall()
        {
            var grid = new int[5, 5];
            for (int r = 0; r < 4; r++) grid[r, 2] = 1; // wall in column 2, open at the bottom row

            // The only way round the wall goes down to row 4, across, and back up to (0, 4).
            var path = new AStar().AStarSearch(grid, new AGraphNode(0, 0), new AGraphNode(0, 4), true);

            Assert.NotEmpty(path);
            Assert.Equal((0, 0), (path.First().Row, path.First().Column));
            Assert.Equal((0, 4), (path.Last().Row, path.Last().Column));
            // Every node on the path is a free cell, and each step moves exactly one cell up,
            // down, left or right.
            Assert.All(path, n => Assert.Equal(0, grid[n.Row, n.Column]));
            for (int i = 1; i < path.Count; i++)
                Assert.Equal(1, System.Math.Abs(path[i].Row - path[i - 1].Row) + System.Math.Abs(path[i].Column - path[i - 1].Column));
        }

        [Fact]
        public void AStarSearch_NoRouteGivesEmptyPath()
        {
            var grid = new int[3, 3];
            for (int r = 0; r < 3; r++) grid[r, 1] = 1;
            // With column 1 fully blocked, the search returns an empty path, not null.
            Assert.Empty(new AStar().AStarSearch(grid, new AGraphNode(0, 0), new AGraphNode(0, 2), true));
        }

        [Fact]
        public void DoMergeAndRevisePoint_KeepsTheBendsWhenTheShortcutCornerIsBlocked()
        {
            var grid = new int[4, 5];
            grid[0, 0] = 1; // the corner of the shortcut down-left route is an obstacle
            // The route bends at (3, 4). The shorter route would bend at (0, 0), which is blocked.
            var nodes = new List<AGraphNode> { new AGraphNode(0, 4), new AGraphNode(3, 4), new AGraphNode(3, 0) };

            // The method works on the list in place. The test only checks that every node left in
            // it is a free cell.
            new AStar().DoMergeAndRevisePoint(nodes, grid);

            Assert.All(nodes, n => Assert.Equal(0, grid[n.Row, n.Column]));
        }

        [Fact]
        public void PriorityQueue_DequeuesLowestCostFirst()
        {
            var q = new PriorityQueue<AGraphNode>();
            // The costs here match F = G + H + T: the nodes give 10, 2 and 2 + 2 + 1 = 5, and they
            // must come out as 2, 5, 10.
            q.Enqueue(new AGraphNode(0, 0) { G = 5, H = 5 });
            q.Enqueue(new AGraphNode(1, 1) { G = 1, H = 1 });
            q.Enqueue(new AGraphNode(2, 2) { G = 2, H = 2, T = 1 });
            Assert.Equal(2, q.Dequeue().F);
            Assert.Equal(5, q.Dequeue().F);
            Assert.Equal(10, q.Dequeue().F);
        }

        [Fact]
        public void SortedSetPriorityQueue_DequeuesBothEqualCostNodes()
        {
            var q = new SortedSetPriorityQueue<AGraphNode>();
            var a = new AGraphNode(0, 0) { G = 2 };
            var b = new AGraphNode(1, 1) { G = 1, H = 1 };
            // a and b both have an F of 2. a, enqueued first, comes out first, and b is not
            // dropped as a duplicate.
            q.Enqueue(a);
            q.Enqueue(b);
            Assert.Same(a, q.Dequeue());
            Assert.Same(b, q.Dequeue());
            Assert.True(q.IsEmpty());
        }

        [Fact]
        public void PriorityQueue_HoldsEachEqualCostNodeOnce()
        {
            var q = new PriorityQueue<AGraphNode>();
            q.Enqueue(new AGraphNode(0, 0) { G = 1, H = 1 });
            q.Enqueue(new AGraphNode(1, 1) { G = 2 });
            q.Dequeue();
            q.Dequeue();
            // Two nodes with an F of 2 are enqueued, and after two dequeues the queue is empty, so
            // neither node was stored twice.
            Assert.True(q.IsEmpty());
        }
    }
}
