/*
 * Checks which operation choices UcCreateOperationViewModel offers for each FunctionType and how a
 * choice is reported. Dependency criteria offer three navigation or relation operations, and a
 * legend offers type and property tests. Setting SelectedGroupItemId to a known item id calls
 * OperationGroupItemSelected with that item's operation type.
 */
using GARVELIO.MelveRel.PubControl.DependencyCriteria.CriteriaViewModel;
using Xunit;

namespace GARVELIO.MelveRel.PubControl.Tests;

public class CreateOperationTests
{
    [Fact]
    public void DependencyCriteriaOffersNavigationAndImpliedRelation()
    {
        var vm = new UcCreateOperationViewModel(FunctionType.DependencyCriteria);
        Assert.Equal(new[] { OperationsOfType.SimpleNavigation, OperationsOfType.MetachainNavigation, OperationsOfType.ImpliedRelation },
            vm.GroupItems.Select(o => o.OperateType));
        Assert.Equal("元链导航", vm.GroupItems[1].ItemName);
    }

    [Fact]
    public void LegendOffersTypeAndPropertyTests()
    {
        var vm = new UcCreateOperationViewModel(FunctionType.Legend);
        Assert.Equal(new[] { "TypeTest_OP", "PropertyTest_OP" }, vm.GroupItems.Select(o => o.IconSchemaId));
    }

    [Fact]
    public void SelectingAnItemReportsItsOperationTypeAndUnknownIdsAreIgnored()
    {
        var vm = new UcCreateOperationViewModel(FunctionType.Legend);
        var picked = new List<OperationsOfType>();
        vm.OperationGroupItemSelected = picked.Add;
        // An id that matches no item calls nothing, so only the PropertyTest choice is recorded.
        vm.SelectedGroupItemId = "no such id";
        vm.SelectedGroupItemId = vm.GroupItems[1].ItemId;
        Assert.Equal(new[] { OperationsOfType.PropertyTest }, picked);
    }
}
