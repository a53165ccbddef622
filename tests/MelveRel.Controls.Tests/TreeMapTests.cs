/*
 * Tests for TreeMapViewModel and TreeMapService with no UI. The view model starts with sample
 * source and target trees. Mappings are created and deleted by running reactive commands against
 * the selected nodes, and a counter on MappingUpdated shows when a command really changed
 * something. The service tests cover cloning, node counting and path text.
 */
using MelveRel.Controls.TreeMap.Models;
using MelveRel.Controls.TreeMap.Services;
using MelveRel.Controls.TreeMap.ViewModels;
using System.Reactive.Linq;
using Xunit;

namespace MelveRel.Controls.Tests;

public class TreeMapTests
{
    [Fact]
    public async Task Mappings_are_created_once_per_pair_and_deleted_by_either_end()
    {
        var vm = new TreeMapViewModel();
        var source = vm.SourceNodes[0];
        var target = vm.TargetNodes[0];
        int updates = 0;
        vm.MappingUpdated += () => updates++;

        vm.SelectedSourceNode = source;
        vm.SelectedTargetNode = target;
        // Running the command a second time for the same pair adds nothing and raises no event, so
        // the counts stay at one mapping and one update.
        await vm.CreateMappingCommand.Execute();
        await vm.CreateMappingCommand.Execute();
        Assert.Single(vm.Mappings);
        Assert.Equal(1, updates);

        // With only the source selected, delete still removes that source's mapping and raises one
        // more update.
        vm.SelectedTargetNode = null;
        await vm.DeleteMappingCommand.Execute();
        Assert.Empty(vm.Mappings);
        Assert.Equal(2, updates);
    }

    [Fact]
    public async Task Deleting_with_both_ends_selected_keeps_their_other_links()
    {
        var vm = new TreeMapViewModel();
        var source = vm.SourceNodes[0].Children[0];
        var target = vm.TargetNodes[0].Children[0];
        var otherTarget = vm.TargetNodes[0].Children[1];
        vm.SelectedSourceNode = source;
        vm.SelectedTargetNode = target;
        await vm.CreateMappingCommand.Execute();
        vm.SelectedTargetNode = otherTarget;
        await vm.CreateMappingCommand.Execute();

        // With both ends selected, only the mapping between those two nodes is removed, and the
        // source's link to otherTarget stays.
        vm.SelectedTargetNode = target;
        await vm.DeleteMappingCommand.Execute();

        var left = Assert.Single(vm.Mappings);
        Assert.Same(otherTarget, left.TargetNode);
    }

    [Fact]
    public void Cloned_trees_are_separate_and_paths_run_from_the_root()
    {
        // Depth 3 with two children per node gives 1 + 2 + 4 = 7 nodes, which the count of the
        // clone checks.
        var root = TreeMapService.CreateSampleTree("R", depth: 3, childrenPerNode: 2);
        var clone = TreeMapService.CloneNode(root);

        Assert.Equal(7, TreeMapService.GetAllNodes(clone).Count);
        Assert.NotSame(root.Children[0], clone.Children[0]);
        Assert.Same(clone, clone.Children[0].Parent);
        // The path lists names from the root down, joined by " > ". Each child name here starts
        // with its parent's name.
        Assert.Equal("R > R子节点1 > R子节点1子节点2", TreeMapService.GetNodePath(clone.Children[0].Children[1]));
    }
}
