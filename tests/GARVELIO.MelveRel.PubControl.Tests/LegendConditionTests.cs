/*
 * Checks the condition dialog's view model. After InitData, a new condition is a root union
 * holding one type test and one create operation. Saving while the type test has no types leaves
 * it out of the stored union. Each test builds its own view model, so the tests share no state.
 */
using Avalonia.Headless.XUnit;
using GARVELIO.MelveRel.PubControl.DependencyCriteria.CriteriaViewModel;
using GARVELIO.MelveRel.PubControl.Legend.ViewModels;
using Xunit;

namespace GARVELIO.MelveRel.PubControl.Tests;

public class LegendConditionTests
{
    [AvaloniaFact]
    public void ANewConditionIsARootUnionWithOneTypeTest()
    {
        var vm = new ElementsByConditionViewModel();
        vm.InitData();
        var union = vm.UnionExpressionSpecificationData;
        Assert.True(union.ordered && union.unique);
        Assert.Contains(union.taggedValues.entry, e => e.key == "ROOT_UNION" && e.value == "true");
        Assert.Equal(new[] { NodeKind.Union_DC, NodeKind.TypeTest_DC, NodeKind.CreateOperation_DC }.Select(k => k.ToString()),
            vm.TreeModelDataSource.Select(n => n.KindID));
        // Index 1 is the type test node, so the type test starts out selected rather than the
        // union above it.
        Assert.Same(vm.TreeModelDataSource[1], vm.SelectedModelData);
    }

    [AvaloniaFact]
    public void TestsWithoutDataAreLeftOutOfTheSavedCondition()
    {
        var vm = new ElementsByConditionViewModel();
        vm.InitData();
        // The dialog's view shows the panel of the selected test; its type test has no types.
        vm.ContentUI = vm.GetContentUIByTreeNodeData(vm.SelectedModelData);
        // Execute returns an observable, and it is the Subscribe call that runs the save.
        vm.OKCommand.Execute().Subscribe();
        Assert.Empty(vm.UnionExpressionSpecificationData.value);
    }
}
