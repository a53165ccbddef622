/*
 * Checks captions built from item properties and references. A constraint reads the body of the
 * expression its specification property points at, and a relationship names the values of its
 * source and target.
 */
using MelveRel.AppFrame.Interface;
using Xunit;
using static GARVELIO.MelveRel.Extend.Tests.ModelFixture;

namespace GARVELIO.MelveRel.Extend.Tests;

public class CaptionTests
{
    [Fact]
    public void A_constraint_node_reads_name_equals_specification_and_its_shape_only_the_specification()
    {
        Schemas(("cap-Constraint", "Constraint", []), ("cap-Opaque", "OpaqueExpression", []));
        // Fixture property schema ids equal their names, so this item's body property holds the
        // text.
        var spec = Item("cap-spec", "cap-Opaque", properties: ("body", "v < 10"));
        var named = Item("cap-c1", "cap-Constraint", "limit", properties: ("specification", "cap-spec"));
        var nameless = Item("cap-c2", "cap-Constraint", "", properties: ("specification", "cap-spec"));
        Load(spec, named, nameless);

        // The node shows name, "=" and the body; the map element shows the body alone.
        Assert.Equal("limit=v < 10", named.GetCaptionOfNode());
        Assert.Equal("v < 10", named.GetCaptionOfMapElement());
        // An empty name drops the "name=" part.
        Assert.Equal("v < 10", nameless.GetCaptionOfNode());
    }

    [Fact]
    public void A_relationship_node_names_its_source_and_target()
    {
        Schemas(("rel-Class", "Class", []), ("rel-Dependency", "Dependency", []));
        var a = Item("rel-a", "rel-Class", "A");
        var b = Item("rel-b", "rel-Class", "B");
        var uses = Item("rel-d", "rel-Dependency", "uses");
        uses.SourceId = "rel-a";
        uses.TargetId = "rel-b";
        var dangling = Item("rel-x", "rel-Dependency", "calls");
        dangling.SourceId = "rel-a";
        dangling.TargetId = "rel-gone";
        Load(a, b, uses, dangling);

        // The source and target values go inside parentheses, joined by an arrow.
        Assert.Equal("uses(A → B)", uses.GetRelationNodeCaption());
        // The target id matches no loaded item, so only the item's own value shows.
        Assert.Equal("calls", dangling.GetRelationNodeCaption());
    }
}
