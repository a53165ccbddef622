/*
 * Tests three helpers of the SVG project directly, with no Avalonia UI. ColorConverter parses
 * several stored colour formats and returns the fallback for anything it cannot read.
 * IntersectEllipseLine returns where a line or segment crosses an ellipse. SvgSizeCalculator
 * computes the bounds of drawn SVG content while leaving out defs.
 */
using System.Linq;
using Avalonia;
using Avalonia.Media;
using MelveRel.DiagramMap.Svg.Common;
using Xunit;

namespace MelveRel.DiagramMap.Svg.Tests
{
    public class CommonFunTests
    {
        /// <summary>
        /// Three parts give an opaque colour, while four are read as A,R,G,B; 4278190335 is
        /// 0xFF0000FF and −16776961 is the same bits as a signed int, both giving opaque blue. A
        /// component of 300, or text that does not parse, yields the fallback (255,1,2,3).
        /// </summary>
        [Theory]
        [InlineData("255,0,0", 255, 255, 0, 0)]
        [InlineData("128,0,255,0", 128, 0, 255, 0)]
        [InlineData("4278190335", 255, 0, 0, 255)]
        [InlineData("-16776961", 255, 0, 0, 255)]
        [InlineData("#00FF00", 255, 0, 255, 0)]
        [InlineData("300,0,0", 255, 1, 2, 3)]
        [InlineData("not a colour", 255, 1, 2, 3)]
        public void ColorConverterReadsStoredColourFormats(string text, byte a, byte r, byte g, byte b)
        {
            var fallback = Color.FromArgb(255, 1, 2, 3);

            Assert.Equal(Color.FromArgb(a, r, g, b), CommonFun.ColorConverter(text, fallback));
        }

        [Fact]
        public void IntersectEllipseLineKeepsOnlySegmentPointsWhenAsked()
        {
            var center = new Point(0, 0);

            var line = CommonFun.IntersectEllipseLine(center, 10, 4, new Point(-10, 0), new Point(10, 0), false).ToArray();
            // With true only the segment from (0,0) to (10,0) counts, so (−5,0) is dropped
            // although it lies on the infinite line.
            var segment = CommonFun.IntersectEllipseLine(center, 10, 4, new Point(0, 0), new Point(10, 0), true).ToArray();
            // The horizontal line at y = 5 does not meet the ellipse, so the result must be empty.
            var miss = CommonFun.IntersectEllipseLine(center, 10, 4, new Point(-10, 5), new Point(10, 5), false);

            Assert.Equal(new[] { new Point(-5, 0), new Point(5, 0) }, line);
            Assert.Equal(new[] { new Point(5, 0) }, segment);
            Assert.Empty(miss);
        }

        [Fact]
        public void SvgSizeCalculatorSpansAllDrawnContentButNotDefs()
        {
            // The rect inside defs at (−500,−500) must not widen the box.
            string svg = "<svg xmlns=\"http://www.w3.org/2000/svg\"><defs><rect x=\"-500\" y=\"-500\" width=\"1\" height=\"1\" /></defs>" +
                "<rect x=\"10\" y=\"20\" width=\"30\" height=\"40\" /><circle cx=\"100\" cy=\"5\" r=\"10\" />" +
                "<path d=\"M0,0 l-5,70 H200\" /></svg>";

            var box = new SvgSizeCalculator().CalculateBoundingBox(svg);

            // The rect spans x 10–40 and y 20–60, and the circle spans x 90–110 and y −5–15. The
            // path goes from (0,0) to (−5,70) and then to (200,70). That gives minX −5 from the
            // path, minY −5 from the circle, maxX 200 and maxY 70.
            Assert.Equal((-5d, -5d, 200d, 70d), (box.MinX, box.MinY, box.MaxX, box.MaxY));
        }
    }
}
