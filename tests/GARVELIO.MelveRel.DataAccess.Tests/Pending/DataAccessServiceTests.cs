/*
 * Checks that DataAccessService.GetProxy returns one shared proxy. The proxy hands out access
 * services by interface type and returns the same instance each time one is asked for again.
 * Asking for a concrete class returns false with a null service.
 */
using GARVELIO.MelveRel.Interface.DataAccess;
using Xunit;

namespace GARVELIO.MelveRel.DataAccess.Tests;

public class DataAccessServiceTests
{
    [Fact]
    public void Services_are_handed_out_by_interface_and_kept_for_later_calls()
    {
        var proxy = DataAccessService.GetProxy();

        Assert.True(proxy.GetService<IDataItemAccess>(out var first));
        Assert.True(proxy.GetService<IDataItemAccess>(out var second));
        Assert.Same(first, second);
        Assert.IsType<DataItemAccess>(first);
        Assert.True(proxy.GetService<IDataPropertyAccess>(out var properties));
        Assert.IsType<DataPropertyAccess>(properties);
        Assert.True(proxy.GetService<ICustomizationAccess>(out _));
        Assert.True(proxy.GetService<IElementAccess>(out _));
        Assert.True(proxy.GetService<IMapSetAccess>(out _));
        Assert.Same(proxy, DataAccessService.GetProxy());
    }

    [Fact]
    public void A_concrete_class_is_not_a_service()
    {
        Assert.False(DataAccessService.GetProxy().GetService<DataItemAccess>(out var service));
        Assert.Null(service);
    }
}
