/*
 * Tests DependencyCriteriaManagerViewModel, which turns a list of callExpressionSpecification
 * records into tree roots in TreeModelDataSource and keeps CallExpressionDatas in step with edits.
 * Even an empty list yields a root for each operation kind plus a metachain call with a blank
 * sequence expression on THIS. Simple navigations are split into an ungrouped root and grouped
 * ones by a tagged group index. Removing or renaming through the tree writes back to the stored
 * records. The last test checks that interrupting SingleSelectionViewModelOld's load still leaves
 * its list filled.
 */
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.PubControl.DependencyCriteria.CriteriaViewModel;
using GARVELIO.MelveRel.PubControl.ViewModels;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.ResourceService;
using MelveRel.AppFrame.Interface;
using Xunit;

namespace GARVELIO.MelveRel.PubControl.Tests;

public class DependencyCriteriaTests
{
    [AvaloniaFact]
    public void EmptyCriteriaGetOneRootPerOperationWithCreateOperationLast()
    {
        var vm = new DependencyCriteriaManagerViewModel();
        // An empty input still gives the fixed roots, with DependencyCriteria_DC first,
        // CreateOperation_DC last and the three operation kinds in between.
        vm.InitData(new List<callExpressionSpecification>());
        var kinds = vm.TreeModelDataSource.Select(o => o.KindID).ToList();
        Assert.Equal(NodeKind.DependencyCriteria_DC.ToString(), kinds.First());
        Assert.Equal(NodeKind.CreateOperation_DC.ToString(), kinds.Last());
        Assert.Contains(NodeKind.SimpleNavigation_DC.ToString(), kinds);
        Assert.Contains(NodeKind.MetachainNavigation_DC.ToString(), kinds);
        Assert.Contains(NodeKind.ImpliedRelation_DC.ToString(), kinds);
    }

    [AvaloniaFact]
    public void MetachainStepBuildsABlankSequenceExpressionOnThis()
    {
        var vm = new DependencyCriteriaManagerViewModel();
        var calls = new List<callExpressionSpecification>();
        vm.InitData(calls);
        // InitData adds the metachain call to CallExpressionDatas by itself, and it is found here
        // by its sequence expression type.
        var metachain = vm.CallExpressionDatas.Single(o => o.expression?.xsitype == ExpressionType.SequenceExpressionSpecification);
        // The blank sequence is ordered and unique with no chain steps, and its single argument
        // uses the expression on "THIS".
        Assert.True(metachain.expression.ordered && metachain.expression.unique);
        Assert.Empty(metachain.expression.chain);
        var arg = Assert.Single(metachain.argument);
        Assert.Equal(ArgumentType.UsingExpression, arg.xsitype);
        Assert.Equal("THIS", arg.symbol);
    }

    // A stored simple navigation; a grouped one carries its group index as the first tagged value.
    private static callExpressionSpecification Navigation(string name, string? group = null) => new()
    {
        taggedValues = new TaggedValues { entry = (group == null ? new List<Entry>() : new List<Entry> { new() { key = "SIMPLE_GROUP_INDEX", value = group } })
            .Append(new Entry { key = "name", value = name }).ToList() },
        argument = new List<Argument> { new() { xsitype = ArgumentType.UsingExpression, symbol = "THIS" } },
        expression = new Expression_ { xsitype = ExpressionType.elementExpressionSpecification, metaclass = name },
    };

    /// <summary>
    /// The ungrouped simple-navigation root is the one with an empty Tag, and Single requires
    /// exactly one such root.
    /// </summary>
    private static MTreeNodeEntity UngroupedRoot(DependencyCriteriaManagerViewModel vm) =>
        vm.TreeModelDataSource.Single(o => o.KindID == NodeKind.SimpleNavigation_DC.ToString() && string.IsNullOrEmpty(o.Tag));

    [AvaloniaFact]
    public void RemovingTheUngroupedSimpleNavigationKeepsTheGroupedOnes()
    {
        var grouped = Navigation("Block", "1");
        var calls = new List<callExpressionSpecification> { Navigation("Usage"), grouped };
        var vm = new DependencyCriteriaManagerViewModel();
        vm.InitData(calls);
        // Only "Usage" is under the ungrouped root, because "Block" has the group index "1".
        Assert.Equal(new[] { "Usage" }, UngroupedRoot(vm).SubNodes.Select(o => o.Name));

        vm.SelectedModelData = UngroupedRoot(vm);
        // Removing the ungrouped root drops its navigations from CallExpressionDatas, while the
        // grouped record, checked by reference, stays.
        vm.RemoveSelectedNodeCommand.Execute().Subscribe();
        Assert.Contains(grouped, vm.CallExpressionDatas);
        Assert.DoesNotContain(vm.CallExpressionDatas, o => o.expression?.metaclass == "Usage");
    }

    [AvaloniaFact]
    public void RenamingASimpleNavigationRowRenamesItsExpression()
    {
        var usage = Navigation("Usage");
        var vm = new DependencyCriteriaManagerViewModel();
        vm.InitData(new List<callExpressionSpecification> { usage, Navigation("Block", "1") });
        var row = UngroupedRoot(vm).SubNodes.Single();
        vm.SelectedModelData = row;
        // The row's edit panel is built for the selected row, and its DataContext is the
        // name-and-style view model.
        var panel = vm.GetContentUIByTreeNodeData(row);
        ((UcOperationNameAndStyleViewModel)panel.DataContext!).OperationName = "Uses";
        // Setting OperationName renames both the tree row and the "name" tagged value of the same
        // stored record.
        Assert.Equal("Uses", row.Name);
        Assert.Equal("Uses", usage.taggedValues.entry.Single(o => o.key == "name").value);
    }

    [AvaloniaFact]
    public void InterruptingTheSelectionTreeLoadEndsWithoutAnError()
    {
        // The current work gets empty schema, customization and diagram modes and a project named
        // "工程", and the full tree cache is generated before the selection model loads.
        var work = (CurrentService)SingleApp.Instance().CurrentWork;
        work.ChangeSchema(new SchemaModelItem());
        work.ChangeCustomization(new CustomizationMode());
        work.ChangeDiagram(new DiagramMode());
        work.ChangeProject(new ProjectInstance { ProjectService = new ProjectServiceNode { Key = "project", ProjectName = "工程" } });
        TreeListDataCacheService.Instance().GenerateFullTreeDataSource(out _);
        var vm = new SingleSelectionViewModelOld();

        vm.LoadData();
        // Interrupt is called right after LoadData starts, while loading may still be running.
        vm.Interrupt();
        // The list is loaded before the tree, which the interrupt stops.
        for (int i = 0; i < 500 && !vm.ListDataSource.Any(o => o.Name == "工程"); i++)
        {
            // Runs UI jobs up to 500 times, 10 ms apart, until the project row appears in the
            // list.
            Dispatcher.UIThread.RunJobs();
            Thread.Sleep(10);
        }
        // A further 20 rounds give any work queued after the interrupt a chance to run before the
        // final check.
        for (int i = 0; i < 20; i++)
        {
            Dispatcher.UIThread.RunJobs();
            Thread.Sleep(10);
        }
        Assert.Contains(vm.ListDataSource, o => o.Name == "工程");
    }
}
