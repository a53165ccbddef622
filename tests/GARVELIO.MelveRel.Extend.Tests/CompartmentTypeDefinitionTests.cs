/*
 * Installs six schemas and their generalizations through the fixture and queries the singleton
 * compartment definition. The queries cover lookup by type number, the compartments shown for an
 * owner metaclass, and the second-level compartments under property. An unknown type number yields
 * an entry whose Type is 0 rather than null.
 */
using MelveRel.AppFrame.Interface;
using Xunit;
using static GARVELIO.MelveRel.Extend.Tests.ModelFixture;

namespace GARVELIO.MelveRel.Extend.Tests;

public class CompartmentTypeDefinitionTests
{
    [Fact]
    public void Compartments_follow_the_owner_kind_and_special_entry_kinds_form_the_second_level()
    {
        // Block derives from Class; PartProperty and ValueProperty derive from Property. Port and
        // Property have no parents.
        Schemas(("cmp-Class", "Class", []), ("cmp-Block", "Block", ["cmp-Class"]),
                ("cmp-Property", "Property", []), ("cmp-PartProperty", "PartProperty", ["cmp-Property"]),
                ("cmp-ValueProperty", "ValueProperty", ["cmp-Property"]), ("cmp-Port", "Port", []));
        var definition = CompartmentTypeDefinition.Instance();

        var property = definition.GetCompartmentType((int)MapRefreshSecondType.Property);
        // SchemaId and Belong hold customization ids, so the expected values are "c:cmp-Property"
        // and "c:cmp-Class".
        Assert.Equal(("属性", Customization("cmp-Property"), Customization("cmp-Class")), (property.Name, property.SchemaId, property.Belong));
        Assert.Equal(0, definition.GetCompartmentType(12345).Type);

        // A class shows the class compartments; a block, derived from class, also the block ones.
        var ofClass = definition.GetIteratorBy("cmp-Class").Select(o => (MapRefreshSecondType)o.Type).ToList();
        Assert.Contains(MapRefreshSecondType.Property, ofClass);
        Assert.DoesNotContain(MapRefreshSecondType.PartProeprty, ofClass);
        var ofBlock = definition.GetIteratorBy("cmp-Block").Select(o => (MapRefreshSecondType)o.Type).ToList();
        Assert.Contains(MapRefreshSecondType.Property, ofBlock);
        Assert.Contains(MapRefreshSecondType.PartProeprty, ofBlock);
        // An empty owner id returns more compartments than a block gets.
        Assert.True(definition.GetIteratorBy("").Count > ofBlock.Count);

        // Part and value properties are special properties, so they sit under the property compartment.
        var second = definition.GetSecondLevelCompartmentBy((int)MapRefreshSecondType.Property).Select(o => (MapRefreshSecondType)o.Type);
        // Sorting the enum values makes the check independent of the order the service returns.
        Assert.Equal(new[] { MapRefreshSecondType.PartProeprty, MapRefreshSecondType.ValueProperty }, second.OrderBy(o => o));
        // Port has no special entry kinds, so nothing sits under it.
        Assert.Empty(definition.GetSecondLevelCompartmentBy((int)MapRefreshSecondType.Port));
    }
}
