/*
 * Checks that GetBelongDiagram lists each diagram holding one of the item's shapes once. The order
 * follows the item's relations: s1 comes first, so d1 precedes d2 even though d2 was loaded first.
 */
using GARVELIO.MelveRel.Interface.DataAccess;
using Xunit;
using static GARVELIO.MelveRel.DataAccess.Tests.ModelFixture;

namespace GARVELIO.MelveRel.DataAccess.Tests;

public class MapSetAccessTests
{
    [Fact]
    public void Diagrams_showing_an_item_are_listed_once_in_order_of_first_shape()
    {
        Load(Diagram("d2", Shape("s3", "Class")),
             Diagram("d1", Shape("s1", "Class"), Shape("s2", "Class")),
             Shows("item", "s1"), Shows("item", "s3"), Shows("item", "s2"));

        Assert.Equal(new[] { "d1", "d2" }, ((IMapSetAccess)new MapSetAccess()).GetBelongDiagram("item").Select(o => o.Id));
        Assert.Empty(((IMapSetAccess)new MapSetAccess()).GetBelongDiagram("nothing"));
    }
}
