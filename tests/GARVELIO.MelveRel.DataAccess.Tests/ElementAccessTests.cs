/*
 * Checks element lookups over a project built with ModelFixture: the shapes shown for a model item
 * through its relations, the lines attached to a shape, the shapes at each end of a line, and the
 * shapes attached to a shape. An empty ElementType marks a text shape; any other type is a main
 * shape.
 */
using GARVELIO.MelveRel.Interface.DataAccess;
using Xunit;
using static GARVELIO.MelveRel.DataAccess.Tests.ModelFixture;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GARVELIO.MelveRel.DataAccess.Tests;

public class ElementAccessTests
{
    private readonly IElementAccess access = new ElementAccess();

    [Fact]
    public void Shapes_of_an_item_split_into_main_and_text_by_element_type()
    {
        // The relation to "gone" names no element, so it is expected to be skipped rather than
        // fail the lookup.
        Load(Diagram("d1", Shape("s1", "Class"), Shape("t1", ""), Shape("s2", "Class")),
             Shows("item", "s1"), Shows("item", "t1"), Shows("item", "s2"), Shows("item", "gone"));

        Assert.Equal(new[] { "s1", "t1", "s2" }, access.GetAllElementItems("item").Select(e => e.Id));
        Assert.Equal(new[] { "s1", "s2" }, access.GetMainElementItems("item").Select(e => e.Id));
        Assert.Equal(new[] { "t1" }, access.GetTextElementItems("item").Select(e => e.Id));
        // GetSpecialElementItems is expected to give s1 and t1 here, leaving out the second main
        // shape s2.
        Assert.Equal(new[] { "s1", "t1" }, access.GetSpecialElementItems("item").Select(e => e.Id));
        Assert.Empty(access.GetAllElementItems("other"));
    }

    [Theory]
    [InlineData(0, new[] { "out" })]
    [InlineData(1, new[] { "in" })]
    [InlineData(2, new[] { "out", "in" })]
    public void Lines_of_a_shape_are_chosen_by_direction(int direction, string[] expected)
    {
        var shape = Shape("a", "Block");
        Load(Diagram("d1", shape, Shape("b", "Block"), Line("out", "a", "b"), Line("in", "b", "a"), Line("other", "b", "b")));

        // Direction 0 gives lines leaving the shape, 1 lines arriving at it, and 2 both. The
        // b-to-b loop touches neither case.
        Assert.Equal(expected, access.GetAllLineByElement(shape, direction).Select(e => e.Id));
    }

    [Fact]
    public void End_of_a_line_is_the_shape_its_marker_attaches_to()
    {
        var line = Line("l", "a", "b");
        Load(Diagram("d1", Shape("a", "Block"), Shape("b", "Block"), line));

        // Line ends come from the attachID attributes in the line's ElementInfo XML: true gives
        // the sEndPoint shape, false the eEndPoint shape. A shape whose info has no end points
        // gives null.
        Assert.Equal("a", access.GetEndElementByLine(line, true)?.Id);
        Assert.Equal("b", access.GetEndElementByLine(line, false)?.Id);
        Assert.Null(access.GetEndElementByLine(Shape("x", "Block", "<Shape />"), true));
    }

    [Fact]
    public void Adhering_shapes_come_from_the_owning_diagram_and_text_only_when_asked()
    {
        var shape = Shape("a", "Block");
        Load(Diagram("d1", shape, Shape("label", "", attachId: "a"), Shape("port", "Port", attachId: "a"), Shape("free", "")));

        // Shapes in a's diagram whose AttachId is "a" are returned. Passing true keeps only the
        // text one. A shape in no loaded diagram gives null rather than an empty list.
        Assert.Equal(new[] { "label", "port" }, access.GetAdhereElementItems(shape, false)!.Select(e => e.Id));
        Assert.Equal(new[] { "label" }, access.GetAdhereElementItems(shape, true)!.Select(e => e.Id));
        Assert.Null(access.GetAdhereElementItems(Shape("lost", "Block"), false));
    }

}
