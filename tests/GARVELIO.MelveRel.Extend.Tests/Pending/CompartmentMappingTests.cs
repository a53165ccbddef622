/*
 * Checks that converting a schema's customization to MapRefreshSecondType gives Operation for a
 * schema registered with the Operation kind and None for one registered as Class.
 */
using MelveRel.AppFrame.Interface;
using Xunit;
using static GARVELIO.MelveRel.Extend.Tests.ModelFixture;

namespace GARVELIO.MelveRel.Extend.Tests;

public class CompartmentMappingTests
{
    [Fact]
    public void A_schema_maps_to_the_compartment_that_lists_it()
    {
        Schemas(("map-Class", "Class", []), ("map-Operation", "Operation", []));

        Assert.Equal(MapRefreshSecondType.Operation, Customization("map-Operation").ToMapRefreshSecondType());
        Assert.Equal(MapRefreshSecondType.None, Customization("map-Class").ToMapRefreshSecondType());
    }
}
