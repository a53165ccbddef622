/*
 * Checks relation-based lookups on data items over a ModelFixture project. From a source, targets
 * are filtered by relation type and then by the relation's Value as mark, where an empty string
 * means no filter. From a target, only the type filter applies. Children by schema look one level
 * down and need an exact SchemaId.
 */
using GARVELIO.MelveRel.Interface.DataAccess;
using MelveRel.AppFrame.Interface;
using Xunit;
using static GARVELIO.MelveRel.DataAccess.Tests.ModelFixture;

namespace GARVELIO.MelveRel.DataAccess.Tests;

public class DataItemAccessTests
{
    private readonly IDataItemAccess access = new DataItemAccess();

    private static DataRelation Relation(string id, string source, string target, string type, string mark = null)
        => new DataRelation { Id = id, SourceId = source, TargetId = target, RelationType = type, Value = mark };

    /// <summary>
    /// r4 points at an item that is not loaded, and no expected list contains it, so targets that
    /// do not exist are skipped.
    /// </summary>
    private static void LoadRelations()
        => Load(new DataItem { Id = "a" }, new DataItem { Id = "b" }, new DataItem { Id = "c" }, new DataItem { Id = "d" },
                Relation("r1", "a", "b", "typeRef"),
                Relation("r2", "a", "c", "typeRef", "mark"),
                Relation("r3", "a", "d", "createRef"),
                Relation("r4", "a", "gone", "typeRef"));

    [Theory]
    [InlineData("", "", new[] { "b", "c", "d" })]
    [InlineData("typeRef", "", new[] { "b", "c" })]
    [InlineData("typeRef", "mark", new[] { "c" })]
    [InlineData("other", "", new string[0])]
    public void Targets_of_an_item_are_filtered_by_relation_type_then_mark(string type, string mark, string[] expected)
    {
        LoadRelations();

        // Example: type "typeRef" with mark "mark" keeps only r2, giving c; an unknown type gives
        // an empty list.
        Assert.Equal(expected, access.GetAssociatedDataItemBySource("a", type, mark).Select(o => o.Id));
    }

    [Fact]
    public void Sources_pointing_at_an_item_are_filtered_by_relation_type_only()
    {
        LoadRelations();

        Assert.Equal(new[] { "a" }, access.GetAssociatedDataItemByTarget("c", "typeRef").Select(o => o.Id));
        Assert.Equal(new[] { "a" }, access.GetAssociatedDataItemByTarget("d", "").Select(o => o.Id));
        // d is linked only by a createRef relation, so filtering by typeRef leaves nothing.
        Assert.Empty(access.GetAssociatedDataItemByTarget("d", "typeRef"));
    }

    [Fact]
    public void Children_by_schema_match_the_exact_schema_of_direct_children()
    {
        Load(new DataItem { Id = "p" },
             new DataItem { Id = "c1", OwnerId = "p", SchemaId = "S" },
             new DataItem { Id = "c2", OwnerId = "p", SchemaId = "T" },
             new DataItem { Id = "g1", OwnerId = "c1", SchemaId = "S" });

        // g1 has the schema but is a grandchild, and c2 is a direct child with another schema, so
        // only c1 qualifies.
        Assert.Equal(new[] { "c1" }, access.GetChildDataBySchemaId("p", "S").Select(o => o.Id));
        Assert.Empty(access.GetChildDataBySchemaId("nobody", "S"));
    }
}
