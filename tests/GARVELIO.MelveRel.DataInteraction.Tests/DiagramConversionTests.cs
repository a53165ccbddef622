/*
 * Tests SyntaxCreationService.ConvertToDiagram, which turns a MapSetModel into a Diagram whose
 * mdOwnedViews are the views the XMI export writes. Each test registers a schema, loads the shared
 * fixture model and builds a map set whose ElementModels carry XML in ElementInfo. That XML holds
 * typeID, baseTypeID, geometry and the attachment of line ends. The assertions check the order of
 * the views, their classes and ids, and the geometry strings after reversal and rounding.
 */
using GARVELIO.MelveRel.DataInteraction.SyntaxCreation;
using GARVELIO.MelveRel.Extend.Tests;
using GARVELIO.MelveRel.UMLParser.MDElement;
using MelveRel.AppFrame.Interface;
using Xunit;

namespace GARVELIO.MelveRel.DataInteraction.Tests;

/// <summary>
/// A diagram of the project becomes the MagicDraw diagram views that the XMI export writes.
/// </summary>
public class DiagramConversionTests
{
    /// <summary>
    /// Builds one map element. The caption is the id, and AttachId defaults to empty; it names the
    /// element this one is attached to.
    /// </summary>
    private static ElementItem Map(string id, string elementType, string baseType, string info, string attachId = "") =>
        new ElementItem { Id = id, ElementType = elementType, BaseType = baseType, ElementInfo = info, AttachId = attachId, Caption = id };

    [Fact]
    public void Shapes_lines_and_notes_become_views_with_each_line_after_its_source()
    {
        // A schema is registered and the fixture model is loaded with no items, so the conversion
        // runs against a current work.
        ModelFixture.Schemas(("dc-Class", "Class", new string[0]));
        ModelFixture.Load();
        var mapSet = new MapSetModel { Id = "map1", Value = "Structure", SchemaId = "none", OwnerId = "business" };
        foreach (var map in new[]
        {
            Map("A", "x1", "2", "<element typeID=\"x1\" baseTypeID=\"2\" rect=\"10,20,100,50\"/>"),
            Map("B", "x1", "2", "<element typeID=\"x1\" baseTypeID=\"2\" rect=\"200,20,100,50\"/>"),
            Map("L", "l1", "3", "<element typeID=\"l1\" baseTypeID=\"3\" start=\"110,45\" end=\"200,45\" points=\"150,45;160,60.4\"><sEndPoint attachID=\"A\"/><eEndPoint attachID=\"B\"/></element>"),
            Map("N", "10620", "10", "<element typeID=\"10620\" baseTypeID=\"10\" rect=\"5,5,80,30\"/>"),
        })
        {
            mapSet.ElementModels[map.Id] = map;
        }

        // The map set's Id and Value become the diagram's XMI id and name, as checked below.
        Diagram diagram = SyntaxCreationService.Instance().ConvertToDiagram(mapSet);

        Assert.Equal(("map1", "Structure"), (diagram.getXmiId(), diagram.name));
        var views = diagram.mdOwnedViews.mdElement;
        // The frame and the note come before the shapes and lines, whatever their order in the map
        // set.
        Assert.Equal(new[] { "DiagramFrame", "Note" }, views.Take(2).Select(o => o.elementClass));
        // The line L is written right after its source A and before its target B.
        Assert.Equal(new[] { "A", "L", "B" }, views.Skip(2).Select(o => o.id));
        var line = Assert.IsType<MDLineElement>(views[3]);
        // The ends are reversed: the source is the second end, and the points run from the end.
        Assert.Equal(("A", "B"), (line.linkSecondEndID, line.linkFirstEndID));
        // The start 110,45, the points 150,45 and 160,60.4, and the end 200,45 are written from
        // the end back to the start. Each point is followed by ";", and 60.4 comes out as 60.
        Assert.Equal("200,45;160,60;150,45;110,45;", line.geometry);
        // A shape's rect is passed through unchanged as its geometry.
        Assert.Equal("10,20,100,50", views[2].geometry);
    }

    [Fact]
    public void A_shape_holding_regions_is_written_once_as_a_state_and_a_line_from_off_the_diagram_goes_last()
    {
        ModelFixture.Schemas(("dc2-Class", "Class", new string[0]));
        ModelFixture.Load();
        var mapSet = new MapSetModel { Id = "map2", Value = "Machine", SchemaId = "none", OwnerId = "business" };
        foreach (var map in new[]
        {
            Map("S", "s1", "150", "<element typeID=\"s1\" baseTypeID=\"150\" rect=\"10,10,200,120\"/>"),
            Map("R", "r1", "200", "<element typeID=\"r1\" baseTypeID=\"200\" rect=\"10,30,200,100\"/>", "S"),
            Map("T", "l1", "3", "<element typeID=\"l1\" baseTypeID=\"3\" start=\"0,0\" end=\"10,50\"><sEndPoint attachID=\"gone\"/><eEndPoint attachID=\"S\"/></element>"),
        })
        {
            mapSet.ElementModels[map.Id] = map;
        }

        // R is attached to S. The expected views show S written once, with no separate view for R.
        var views = SyntaxCreationService.Instance().ConvertToDiagram(mapSet).mdOwnedViews.mdElement;

        // The line T starts at "gone", which is not in the map set. It ends up last, with a null
        // element class.
        Assert.Equal(new[] { "DiagramFrame", "State", null }, views.Select(o => o.elementClass));
        Assert.Equal(new[] { "S", "T" }, views.Skip(1).Select(o => o.id));
    }

    [Fact]
    public void A_label_without_a_y_offset_sits_five_above_its_shape_with_its_size_after_it()
    {
        ModelFixture.Schemas(("dc3-Class", "Class", new string[0]));
        ModelFixture.Load();
        var mapSet = new MapSetModel { Id = "map3", Value = "Labels", SchemaId = "none", OwnerId = "business" };
        foreach (var map in new[]
        {
            Map("A", "x1", "2", "<element typeID=\"x1\" baseTypeID=\"2\" rect=\"10,20,100,50\"/>"),
            Map("T", "", "", "<element text=\"Start\" fontSize=\"12\" LenX=\"10\"/>", "A"),
        })
        {
            mapSet.ElementModels[map.Id] = map;
        }

        // T is attached to A, so the label is expected as a child view of shape A rather than at
        // top level.
        var shape = SyntaxCreationService.Instance().ConvertToDiagram(mapSet).mdOwnedViews.mdElement.Single(o => o.id == "A");

        var label = Assert.IsType<MDTextElement>(Assert.Single(shape.mdOwnedViews.mdElement));
        // The label's y of 15 is five above the shape's top of 20, as the test name says.
        Assert.Equal(("Start", "20,15,60,15"), (label.text, label.geometry));
    }

    [Fact]
    public void A_lifeline_at_fractional_coordinates_keeps_its_box_and_its_line()
    {
        ModelFixture.Schemas(("dc4-Class", "Class", new string[0]));
        ModelFixture.Load();
        var mapSet = new MapSetModel { Id = "map4", Value = "Sequence", SchemaId = "none", OwnerId = "business" };
        // The rect is a list of points rather than x,y,w,h. The first four points outline the box,
        // and the last two are the line.
        var lifeline = Map("L", "x203", "203", "<element typeID=\"x203\" baseTypeID=\"203\" rect=\"10.5 20,110.5 20,110.5 60,10.5 60,60.5 60,60.5 300.25\"/>");
        mapSet.ElementModels[lifeline.Id] = lifeline;

        var view = SyntaxCreationService.Instance().ConvertToDiagram(mapSet).mdOwnedViews.mdElement.Single(o => o.id == "L");

        // From 10.5 to 110.5 gives a width of 100, and from 20 to 60 a height of 40. The left edge
        // 10.5 is written as 11.
        Assert.Equal("11,20,100,40", view.geometry);
        var line = Assert.Single(view.mdOwnedViews.mdElement);
        // The line runs from 60.5,60 to 60.5,300.25. This is written as x 61 and y 60, with width
        // 0 and height 240.25 rounded to 240.
        Assert.Equal(("LifeLineLine", "61,60,0,240"), (line.elementClass, line.geometry));
    }
}
