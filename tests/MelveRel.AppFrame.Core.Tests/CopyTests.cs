/*
 * Tests the copy helpers. CopyNew on a data item gives new ids, sets the given owner and points
 * the copied properties at the new id. CopyNew on a map set fills an old-to-new id map and
 * rewrites those ids inside the info strings. Replace on a relation swaps only the ids found in a
 * map.
 */
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Xunit;

namespace MelveRel.AppFrame.Core.Tests;

public class CopyTests
{
    [Fact]
    public void Copy_of_a_data_item_gets_new_ids_and_owns_its_copied_properties()
    {
        var item = new DataItem { Id = "i", OwnerId = "o", SchemaId = "s", Value = "v", SourceId = "x", TargetId = "y" };
        item.DataProperties.Add(new DataProperty { Id = "p", OwnerId = "i", SchemaId = "ps", Value = "pv" });

        var copy = item.CopyNew("n");

        Assert.NotEqual("i", copy.Id);
        Assert.Equal(("n", "s", "v", "x", "y"), (copy.OwnerId, copy.SchemaId, copy.Value, copy.SourceId, copy.TargetId));
        var p = Assert.Single(copy.DataProperties);
        Assert.NotEqual("p", p.Id);
        Assert.Equal((copy.Id, "ps", "pv"), (p.OwnerId, p.SchemaId, p.Value));
        // Without a new owner the copy keeps the old one.
        Assert.Equal("o", item.CopyNew().OwnerId);
    }

    [Fact]
    public void Copy_of_a_map_rewrites_element_and_map_ids_inside_element_info()
    {
        var map = new MapSetModel { Id = "map1", OwnerId = "pkg", MapSetInfo = "<map id=\"map1\"/>" };
        map.ElementModels["ele1"] = new ElementItem
        {
            Id = "ele1",
            OwnerId = "map1",
            ElementInfo = "<e id=\"ele1\" diagramID=\"map1\"/>"
        };
        // Passed as null by ref; CopyNew is expected to create the map and fill it with the new
        // ids for map1 and ele1.
        Dictionary<string, string> ids = null;

        var copy = map.CopyNew("pkg2", ref ids);

        var ele = Assert.Single(copy.ElementModels.Values);
        Assert.Equal(copy.Id, ids["map1"]);
        Assert.Equal(ele.Id, ids["ele1"]);
        // Ids inside the info text are rewritten from the map: ele1 and map1 in the attribute
        // values become the new element and map ids.
        Assert.Equal($"<e id=\"{ele.Id}\" diagramID=\"{copy.Id}\"/>", ele.ElementInfo);
        Assert.Equal($"<map id=\"{copy.Id}\"/>", copy.MapSetInfo);
        Assert.Equal("pkg2", copy.OwnerId);
    }

    [Fact]
    public void Replace_rewrites_only_ends_found_in_the_id_map()
    {
        var relation = new DataRelation { OwnerId = "o", SourceId = "a", TargetId = "b" };
        // TargetId "b" has no entry and stays; OwnerId is rewritten too, not only the ends.
        relation.Replace(new Dictionary<string, string> { ["a"] = "a2", ["o"] = "o2" });
        Assert.Equal(("o2", "a2", "b"), (relation.OwnerId, relation.SourceId, relation.TargetId));
    }
}
