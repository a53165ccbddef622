/*
 * Checks that a data item's property is found by the property's SchemaId, and that an unmatched
 * schema id gives null.
 */
using GARVELIO.MelveRel.Interface.DataAccess;
using MelveRel.AppFrame.Interface;
using Xunit;
using static GARVELIO.MelveRel.DataAccess.Tests.ModelFixture;

namespace GARVELIO.MelveRel.DataAccess.Tests;

public class DataPropertyAccessTests
{
    [Fact]
    public void A_property_is_found_by_its_schema_id_and_a_missing_one_gives_null()
    {
        var item = new DataItem { Id = "a" };
        item.DataProperties.Add(new DataProperty { Id = "p1", SchemaId = "name-schema", OwnerId = "a", Value = "Pump" });
        Load(item);
        IDataPropertyAccess access = new DataPropertyAccess();

        Assert.Equal("Pump", access.GetDataPropertyBy(item, "name-schema")?.Value);
        Assert.Null(access.GetDataPropertyBy(item, "no-such-property"));
    }
}
