/*
 * Checks that navigation offers each AppPage value exactly once; both sides are sorted, so their
 * order does not matter.
 */
using Netkiton.Models;
using Netkiton.ViewModels;

namespace Netkiton.Tests;

public class MainViewModelTests
{
    [Fact]
    public void NavigationItems_OfferEveryPageExactlyOnce()
    {
        var pages = new MainViewModel().NavigationItems.Select(item => item.Page).ToList();

        Assert.Equal(Enum.GetValues<AppPage>().OrderBy(p => p), pages.OrderBy(p => p));
    }
}
