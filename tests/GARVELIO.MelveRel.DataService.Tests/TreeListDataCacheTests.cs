/*
 * Puts a referenced project with four items into the current work and checks the tree the cache
 * service builds from it. The tree has one root for the project. Children are ordered by SortIndex
 * and nested under their owner, invisible items are dropped, and every node carries the requested
 * state.
 */
using GARVELIO.MelveRel.DataService;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.ResourceService;
using MelveRel.AppFrame.Interface;
using Xunit;

namespace GARVELIO.MelveRel.DataService.Tests;

[Collection("Singletons")]
public class TreeListDataCacheTests
{
    [Fact]
    public void A_referenced_project_becomes_one_root_with_items_nested_by_owner_and_invisible_items_left_out()
    {
        // Node kinds are looked up in the metamodel, which is empty here.
        var work = (CurrentService)SingleApp.Instance().CurrentWork;
        work.ChangeSchema(new SchemaModelItem());
        work.ChangeCustomization(new CustomizationMode());
        work.ChangeDiagram(new DiagramMode());
        // The project key and the service key are both p1, the OwnerId the top-level items use, so
        // pkg and top hang directly under the project root.
        var project = new ProjectInstance { Key = "p1", ProjectService = new ProjectServiceNode { Key = "p1", ProjectName = "ref" } };
        var business = new BusinessModel { Id = "b1", OwnerId = "p1" };
        business.DataModels["pkg"] = new DataItem { Id = "pkg", OwnerId = "p1", SchemaId = "s", Value = "Pkg", SortIndex = 2 };
        business.DataModels["a"] = new DataItem { Id = "a", OwnerId = "pkg", SchemaId = "s", Value = "A", SortIndex = 5 };
        // C has the lowest SortIndex under pkg but is Invisible, so it is left out and pkg keeps a
        // single child.
        business.DataModels["c"] = new DataItem { Id = "c", OwnerId = "pkg", SchemaId = "s", Value = "C", SortIndex = 1, State = (int)DataItemState.Invisible };
        // Top's SortIndex 1 is below pkg's 2, so top comes first among the root's children.
        business.DataModels["top"] = new DataItem { Id = "top", OwnerId = "p1", SchemaId = "s", Value = "Top", SortIndex = 1 };
        project.ProjectBusiness[business.Id] = business;

        var roots = TreeListDataCacheService.Instance().GenerateTreeDataSourceBy(project, DataItemState.Referenced);

        var root = Assert.Single(roots);
        Assert.Equal("p1", root.DataId);
        Assert.Equal(new[] { "top", "pkg" }, root.SubNodes.Select(o => o.DataId));
        var pkg = root.SubNodes[1];
        var a = Assert.Single(pkg.SubNodes);
        // The child's Pid is the tree node id of pkg, not pkg's DataId, and its state is the
        // Referenced value passed to the service.
        Assert.Equal(("a", pkg.Id, (int)DataItemState.Referenced), (a.DataId, a.Pid, a.State));
    }
}
