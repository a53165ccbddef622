/*
 * Renders diagram and element XML fragments to SVG with SvgCreator, parses the output, and checks
 * the SVG elements and attributes it produces. Render passes an empty user name, optional diagram
 * XML and element marks, while All and ById look up nodes by SVG-namespace tag or by id. The
 * constructor points CommonFun.ImageSavePath at a temp folder before each test. The tests cover
 * shape outlines, fills and gradients, attached and hidden texts, line points, dashes and end-cap
 * markers, culture-independent numbers, legend colours, draw order by size, the diagram frame and
 * caption, nested overview images, and rejected user names.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using MelveRel.DiagramMap.Svg;
using MelveRel.DiagramMap.Svg.Common;
using Xunit;

namespace MelveRel.DiagramMap.Svg.Tests
{
    public class SvgCreatorTests
    {
        private const string SvgNs = "http://www.w3.org/2000/svg";

        public SvgCreatorTests()
        {
            // ImageSavePath is static and shared, so each test instance sets it to a temp
            // subfolder, ending in a separator, before rendering.
            CommonFun.ImageSavePath = Path.Combine(Path.GetTempPath(), "MelveRelSvgTests") + Path.DirectorySeparatorChar;
        }

        private static XmlDocument Render(string dgm, params string[] marks)
        {
            // The first argument is the user name, then the diagram XML, then the element XML
            // fragments.
            string svg = new SvgCreator().CreateSvgFormatText("", dgm, marks);
            var doc = new XmlDocument();
            doc.LoadXml(svg);
            return doc;
        }

        private static XmlElement[] All(XmlDocument doc, string name)
        {
            return doc.GetElementsByTagName(name, SvgNs).Cast<XmlElement>().ToArray();
        }

        private static XmlElement ById(XmlDocument doc, string id)
        {
            // Single throws if no element, or more than one, carries the id, so every ById call
            // also checks that the id is unique.
            return doc.SelectNodes("//*").Cast<XmlElement>().Single(e => e.GetAttribute("id") == id);
        }

        [Fact]
        public void ShapeIsRenderedWithItsAttachedTextAndGradientFill()
        {
            // The border colour 4294901760 is 0xFFFF0000, so the stroke is expected as
            // rgb(255,0,0), and the two differing fill colours call for a gradient.
            string shape = "<element id=\"s1\" mapType=\"1\" baseTypeID=\"2\" rect=\"10,20,100,50\">" +
                "<borderPattern isDraw=\"True\" lineWidth=\"2\" lineColor=\"4294901760\" />" +
                "<fillPattern isFill=\"True\" fillColor1=\"4294967295\" fillColor2=\"4278190335\" fillMode=\"1\" /></element>";
            string text = "<element id=\"t1\" mapType=\"3\" attachID=\"s1\" rect=\"10,20,100,20\" text=\"List&lt;T&gt;\" fontName=\"Arial\" fontSize=\"12\" />";
            // The text marked visible="False" must not be rendered, which Assert.Single on the
            // text elements confirms.
            string hidden = "<element id=\"t2\" mapType=\"3\" attachID=\"s1\" rect=\"10,40,100,20\" text=\"hidden\" visible=\"False\" />";

            var doc = Render((string)null, shape, text, hidden);

            var rect = ById(doc, "s1");
            Assert.Equal("rect", rect.LocalName);
            Assert.Equal(("10", "20", "100", "50"), (rect.GetAttribute("x"), rect.GetAttribute("y"), rect.GetAttribute("width"), rect.GetAttribute("height")));
            Assert.Equal("rgb(255,0,0)", rect.GetAttribute("stroke"));

            // Different fill colours give a vertical gradient declared in defs.
            var gradient = Assert.Single(All(doc, "linearGradient"));
            Assert.Equal("url(#" + gradient.GetAttribute("id") + ")", rect.GetAttribute("fill"));
            Assert.Equal("100%", gradient.GetAttribute("y2"));

            var texts = All(doc, "text");
            var label = Assert.Single(texts);
            // The escaped &lt;T&gt; in the source attribute must come out as the literal text
            // List<T>.
            Assert.Equal("List<T>", label.InnerText);
            // Centred in its 100x20 box.
            Assert.Equal(("60", "30"), (label.GetAttribute("x"), label.GetAttribute("y")));
        }

        [Fact]
        public void LineIsRenderedThroughItsBendsWithEndCapMarker()
        {
            // The polyline must run start, then each bend in order, then end: 0,0 → 50,0 → 50,100
            // → 100,100.
            string line = "<element id=\"l1\" mapType=\"2\" baseTypeID=\"1\" start=\"0,0\" end=\"100,100\" points=\"50,0;50,100\">" +
                "<linePattern lineWidth=\"3\" lineColor=\"4278190335\" dashStyle=\"5\" dashLength=\"4,2\" />" +
                "<endCap capType=\"2\" width=\"10\" height=\"8\" isFill=\"True\" /></element>";

            var doc = Render((string)null, line);

            var polyline = ById(doc, "l1");
            Assert.Equal("0,0 50,0 50,100 100,100", polyline.GetAttribute("points"));
            Assert.Equal("3", polyline.GetAttribute("stroke-width"));
            Assert.Equal("rgb(0,0,255)", polyline.GetAttribute("stroke"));
            Assert.Equal("4 2", polyline.GetAttribute("stroke-dasharray"));
            // The line defines no start cap, so there is no marker-start, and the one marker is
            // the end cap.
            Assert.False(polyline.HasAttribute("marker-start"));

            var marker = Assert.Single(All(doc, "marker"));
            Assert.Equal("url(#" + marker.GetAttribute("id") + ")", polyline.GetAttribute("marker-end"));
            // The tip of the end cap sits on the line's end point.
            Assert.Equal(("10", "4"), (marker.GetAttribute("refX"), marker.GetAttribute("refY")));
            // With isFill True the cap shape is filled in the line's own colour.
            Assert.Equal("rgb(0,0,255)", ((XmlElement)marker.FirstChild).GetAttribute("fill"));
        }

        [Theory]
        [InlineData("3", "circle")]
        [InlineData("4", "ellipse")]
        [InlineData("5", "polygon")]
        [InlineData("2", "rect")]
        public void ShapeOutlineFollowsBaseTypeID(string baseTypeID, string svgElement)
        {
            string shape = "<element id=\"s1\" mapType=\"1\" baseTypeID=\"" + baseTypeID + "\" rect=\"0,0,40,40\" />";

            var doc = Render((string)null, shape);

            Assert.Equal(svgElement, ById(doc, "s1").LocalName);
        }

        [Fact]
        public void DiamondPointsUseDecimalPointsWhateverTheCulture()
        {
            // A clone of the invariant culture with a comma decimal separator makes any
            // culture-dependent number formatting show up as "50,5".
            var culture = (System.Globalization.CultureInfo)System.Globalization.CultureInfo.InvariantCulture.Clone();
            culture.NumberFormat.NumberDecimalSeparator = ",";
            var saved = System.Globalization.CultureInfo.CurrentCulture;
            System.Globalization.CultureInfo.CurrentCulture = culture;
            try
            {
                var diamond = ById(Render((string)null, "<element id=\"d1\" mapType=\"1\" baseTypeID=\"5\" rect=\"0,0,101,61\" />"), "d1");

                // The diamond joins the side midpoints of its 101×61 box: 101/2 = 50.5 and 61/2 =
                // 30.5.
                Assert.Equal("50.5,0 101,30.5 50.5,61 0,30.5", diamond.GetAttribute("points"));
            }
            finally
            {
                // The previous culture is restored in finally so that later tests on this thread
                // format numbers as before.
                System.Globalization.CultureInfo.CurrentCulture = saved;
            }
        }

        [Fact]
        public void UnfilledShapeIsTransparentAndDashedBorderIsWritten()
        {
            string shape = "<element id=\"s1\" mapType=\"1\" baseTypeID=\"2\" rect=\"0,0,40,40\">" +
                "<borderPattern isDraw=\"True\" lineWidth=\"1\" lineColor=\"4278190080\" dashStyle=\"1\" />" +
                "<fillPattern isFill=\"False\" /></element>";

            var rect = ById(Render((string)null, shape), "s1");

            // isFill False must give an explicitly transparent fill, and dashStyle 1 on the border
            // must give "9 3".
            Assert.Equal("transparent", rect.GetAttribute("fill"));
            Assert.Equal("9 3", rect.GetAttribute("stroke-dasharray"));
        }

        [Fact]
        public void TextUsingALegendIsWrittenInTheLegendColour()
        {
            string shape = "<element id=\"s1\" mapType=\"1\" baseTypeID=\"2\" rect=\"10,20,100,50\" />";
            // The font colour is opaque black but the legend colour is 0xFFFF0000, and with
            // UsingLegend True the text must be drawn in the legend's red.
            string text = "<element id=\"t1\" mapType=\"3\" attachID=\"s1\" rect=\"10,20,100,20\" text=\"a\" fontColor=\"4278190080\" UsingLegend=\"True\" legdColor=\"4294901760\" />";

            var label = Assert.Single(All(Render((string)null, shape, text), "text"));

            Assert.Equal("rgb(255,0,0)", label.GetAttribute("fill"));
        }

        [Fact]
        public void LegendItemLineKeepsItsDashStyle()
        {
            var doc = new XmlDocument();
            doc.LoadXml("<root><element id=\"g1\" mapType=\"1\" rect=\"0,0,200,100\"><items>" +
                "<item relationgName=\"trace\" rect=\"60,40,100,20\" start=\"10,50\" end=\"50,50\" dashStyle=\"1\" /></items></element>" +
                "<element id=\"t1\" mapType=\"3\" attachID=\"g1\" rect=\"0,0,200,20\" text=\"g\" /></root>");
            var legend = new MelveRel.DiagramMap.Svg.Shape.RelatonLegendSvgElem();
            // The legend element is built and initialised straight from the first root element
            // with id "g1", bypassing SvgCreator.
            legend.InitParam((XmlElement)doc.DocumentElement.FirstChild, "g1", "2");

            var svg = new XmlDocument();
            // Its output is only a fragment, so it is wrapped in an svg root with the SVG
            // namespace, which lets All find the line element.
            svg.LoadXml("<svg xmlns=\"" + SvgNs + "\">" + legend.GetSvgForamtString(out _) + "</svg>");

            // The legend item's dashStyle 1 must give the same "9 3" dash array as a shape border.
            Assert.Equal("9 3", Assert.Single(All(svg, "line")).GetAttribute("stroke-dasharray"));
        }

        [Fact]
        public void LargerShapesAreDrawnBeforeSmallerOnes()
        {
            string small = "<element id=\"small\" mapType=\"1\" baseTypeID=\"2\" rect=\"10,10,20,20\" />";
            string big = "<element id=\"big\" mapType=\"1\" baseTypeID=\"2\" rect=\"0,0,200,200\" />";

            // small comes before big in the input, so a big-before-small order in the output shows
            // the renderer sorts by size.
            var doc = Render((string)null, small, big);

            var ids = All(doc, "rect").Select(r => r.GetAttribute("id")).ToList();
            Assert.True(ids.IndexOf("big") < ids.IndexOf("small"));
        }

        [Fact]
        public void DiagramFrameShowsJsonCaptionAndGrowsToItsDisplaySize()
        {
            string dgm = "<diagram location=\"0,0\" displayWidth=\"300\" displayHeight=\"200\" showBorder=\"true\" lineWidth=\"1\" isJson=\"true\" " +
                "caption=\"{&quot;Areas&quot;:[{&quot;Text&quot;:&quot;bdd Engine&quot;,&quot;IsMain&quot;:true,&quot;ToLeft&quot;:4,&quot;Width&quot;:60}],&quot;FontSize&quot;:9}\" captionSize=\"70,20\" />";

            var doc = Render(dgm, "<element id=\"s1\" mapType=\"1\" baseTypeID=\"2\" rect=\"10,10,20,20\" />");

            var root = doc.DocumentElement;
            // The root svg must be 10 larger in each direction than the 300×200 frame.
            Assert.Equal(("310", "210"), (root.GetAttribute("width"), root.GetAttribute("height")));
            var frame = ById(doc, "dgm");
            Assert.Equal(("300", "200"), (frame.GetAttribute("width"), frame.GetAttribute("height")));
            // The JSON caption is decoded, and its main area's text "bdd Engine" is written as a
            // text element.
            Assert.Contains(All(doc, "text"), t => t.InnerText == "bdd Engine");
        }

        [Fact]
        public void OverviewImageNestsTheBoundDiagramSvg()
        {
            var creator = new SvgCreator();
            string requested = null;
            // The handler records which diagram id was asked for and returns a fixed SVG holding
            // one 50×40 rect, with width and height attributes of 1.
            creator.GetDiagramSvgFormat += (user, dgmID) =>
            {
                requested = dgmID;
                return "<?xml version=\"1.0\"?><svg xmlns=\"http://www.w3.org/2000/svg\" width=\"1\" height=\"1\"><rect x=\"0\" y=\"0\" width=\"50\" height=\"40\" /></svg>";
            };
            string image = "<element id=\"img\" mapType=\"1\" baseTypeID=\"16\" rect=\"5,6,120,80\" imgType=\"1\" bindingDgmID=\"d2\" />";

            // clientRun is passed as false, and the bound diagram's SVG is then fetched through
            // GetDiagramSvgFormat.
            string svg = creator.CreateSvgFormatText("", null, new[] { image }, clientRun: false);
            var doc = new XmlDocument();
            doc.LoadXml(svg);

            Assert.Equal("d2", requested);
            // The nested svg takes the image's rect 5,6,120,80 as its position and size.
            var nested = All(doc, "svg").Single(s => s != doc.DocumentElement);
            Assert.Equal(("5", "6", "120", "80"), (nested.GetAttribute("x"), nested.GetAttribute("y"), nested.GetAttribute("width"), nested.GetAttribute("height")));
            // The viewBox is 70×60, 20 larger in each direction than the 50×40 rect, so it follows
            // the nested content and not the returned width and height of 1.
            Assert.Equal("0 0 70 60", nested.GetAttribute("viewBox"));
        }

        [Theory]
        [InlineData("..")]
        [InlineData("a/b")]
        public void UserNameOutsideTheImageFolderIsRejected(string userName)
        {
            // A parent-directory reference or a name containing a path separator must make
            // rendering throw ArgumentException.
            Assert.Throws<ArgumentException>(() => new SvgCreator().CreateSvgFormatText(userName, null, null));
        }
    }
}
