/*
 * Loads small models through the fixture and checks three item queries. They cover the category
 * taken from an item's schema, inheritance through generalization items, and the ends of a message
 * flow. Schema ids carry a per-test prefix because generalization verdicts are cached
 * process-wide.
 */
using GARVELIO.MelveRel.CommonClass;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Interface;
using Xunit;
using static GARVELIO.MelveRel.Extend.Tests.ModelFixture;

namespace GARVELIO.MelveRel.Extend.Tests;

public class DataTypeTests
{
    [Fact]
    public void An_item_is_typed_by_its_schema_category_packages_relations_and_diagrams_apart()
    {
        // ClassDiagram lists Diagram among its parents, which is what makes its items diagrams.
        Schemas(("dt-Element", "Element", []), ("dt-Package", "Package", ["dt-Element"]),
                ("dt-Class", "Class", ["dt-Element"]), ("dt-Dependency", "Dependency", ["dt-Element"]),
                ("dt-Diagram", "Diagram", ["dt-Element"]), ("dt-ClassDiagram", "ClassDiagram", ["dt-Diagram", "dt-Element"]));
        // The fixture sets no relation flags, so Dependency is marked as a relation here, after
        // the schemas are installed.
        SingleApp.Instance().CurrentWork.SchemaMode.SchemaDatas.Find(o => o.Id == "dt-Dependency")!.IsRelation = true;
        var package = Item("dt-p", "dt-Package", "P");
        var block = Item("dt-c", "dt-Class", "C");
        var uses = Item("dt-d", "dt-Dependency", "uses");
        var diagram = Item("dt-g", "dt-ClassDiagram", "D");
        Load(package, block, uses, diagram);

        Assert.Equal(EnumDataType.Package, package.GetDataType());
        Assert.Equal(EnumDataType.Node, block.GetDataType());
        Assert.Equal(EnumDataType.Relationship, uses.GetDataType());
        Assert.Equal(EnumDataType.Diagram, diagram.GetDataType());
        // An extension call on a null item gives Unkown instead of throwing.
        Assert.Equal(EnumDataType.Unkown, ((DataItem)null!).GetDataType());
    }

    [Fact]
    public void A_cyclic_generalization_chain_that_misses_the_target_ends_the_inheritance_walk()
    {
        Schemas(("cy-Class", "Class", []), ("cy-Generalization", "Generalization", []));
        var a = Item("cy-a", "cy-Class", "A");
        var b = Item("cy-b", "cy-Class", "B");
        var other = Item("cy-x", "cy-Class", "X");
        var ab = Item("cy-ab", "cy-Generalization");
        ab.SourceId = "cy-a";
        ab.TargetId = "cy-b";
        // With ba the two generalizations form a cycle a → b → a.
        var ba = Item("cy-ba", "cy-Generalization");
        ba.SourceId = "cy-b";
        ba.TargetId = "cy-a";
        Load(a, b, other, ab, ba);

        Assert.True(a.IsInheritedFrom(b));
        // X is reachable from neither a nor b, so the walk round the cycle has to end with false.
        Assert.False(a.IsInheritedFrom(other));
        // The overload on ids gives the same verdicts as the one on items.
        Assert.True("cy-a".IsInheritedFrom("cy-b"));
        Assert.False("cy-a".IsInheritedFrom("cy-x"));
    }

    [Fact]
    public void A_message_shown_on_no_diagram_has_no_lifeline_ends()
    {
        Schemas(("msg-Message", "Message", []));
        var message = Item("msg-1", "msg-Message", "ping");
        Load(message);

        // The call still succeeds; with no diagram showing the message, both ends are null.
        Assert.True(message.GetItemFlowEndsBy(out var sourceId, out var targetId));
        Assert.Equal(((string)null, (string)null), (sourceId, targetId));
    }
}
