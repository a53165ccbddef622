/*
 * Checks NavigationService through its _viewModelStack field: NavigateTo pushes an instance of the
 * type, and GoBack pops but never below one entry.
 */
using License.Services;
using Xunit;

namespace License.Tests;

public class NavigationServiceTests
{
    private class PageA { }
    private class PageB { }

    [Fact]
    public void Navigating_pushes_a_new_page_and_going_back_stops_at_the_first()
    {
        var nav = new NavigationService();
        nav.NavigateTo<PageA>();
        nav.NavigateTo<PageB>();
        Assert.IsType<PageB>(nav._viewModelStack.Peek());

        nav.GoBack();
        Assert.IsType<PageA>(nav._viewModelStack.Peek());

        nav.GoBack();
        Assert.IsType<PageA>(Assert.Single(nav._viewModelStack));
    }
}
