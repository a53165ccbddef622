/*
 * Compares two in-memory versions of one project, p, and checks how the comparison service
 * classifies each difference. Projects builds both versions with four items in package p.pkg. The
 * item same is identical, renamed changes its name, changed changes mass from 1 to 2, gone exists
 * only in the base and added only in the current version. The tests read the add, delete and
 * modify lists, the per-item property changes and the difference tree built from them.
 */
using System.Linq;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using MelveRel.AppFrame.Interface;
using Xunit;

namespace GARVELIO.MelveRel.UI.Tests;

public class CompareProjectTests
{
    private static (ProjectInstance Base, ProjectInstance Current) Projects()
    {
        var baseProject = ProjectFiles.Project("p",
            ProjectFiles.Item("same", "Same", "p.pkg", ("mass", "1")),
            ProjectFiles.Item("renamed", "Old", "p.pkg"),
            ProjectFiles.Item("changed", "Changed", "p.pkg", ("mass", "1")),
            ProjectFiles.Item("gone", "Gone", "p.pkg"));
        var current = ProjectFiles.Project("p",
            ProjectFiles.Item("same", "Same", "p.pkg", ("mass", "1")),
            ProjectFiles.Item("renamed", "New", "p.pkg"),
            ProjectFiles.Item("changed", "Changed", "p.pkg", ("mass", "2")),
            ProjectFiles.Item("added", "Added", "p.pkg"));
        return (baseProject, current);
    }

    [Fact]
    public void Items_only_in_one_project_are_added_or_deleted_and_changed_values_are_modifications()
    {
        var (baseProject, current) = Projects();

        var view = CompareProjectService.Instance().Compare(baseProject, current, out var properties);

        Assert.Equal(new[] { "added" }, view.AddItems.Select(o => o.Id));
        Assert.Equal(new[] { "gone" }, view.DeleteItems.Select(o => o.Id));
        // Sorted because the order of modifications is not asserted; a rename and a value change
        // are both data modifications.
        Assert.Equal(new[] { "changed", "renamed" }, view.ModifyItems.Select(o => o.Id).OrderBy(o => o));
        Assert.All(view.ModifyItems, o => Assert.Equal(ModifyType.DataModify, o.ModifyState));
        var mass = properties.Single(o => o.Id == "changed").Properties.Single();
        Assert.Equal(("mass", "1", "2"), (mass.SchemaId, (string)mass.BaseValue, (string)mass.Value));
        // The rename surfaces as one property change under this fixed schema id rather than under
        // mass.
        Assert.Equal("230275e5-7f36-2ebe-20a2-10747643f786", properties.Single(o => o.Id == "renamed").Properties.Single().SchemaId);
    }

    [Fact]
    public void A_diagram_whose_elements_differ_is_a_diagram_modification()
    {
        var (baseProject, current) = Projects();
        var baseMap = new MapSetModel { Id = "map", OwnerId = "p.pkg", Value = "Diagram" };
        baseMap.ElementModels["el"] = new ElementItem { Id = "el", BusinessId = "same" };
        var map = new MapSetModel { Id = "map", OwnerId = "p.pkg", Value = "Diagram" };
        // The diagram has the same id and value in both versions, but its one element points at a
        // different business item: same in the base, changed in the current.
        map.ElementModels["el"] = new ElementItem { Id = "el", BusinessId = "changed" };
        baseProject.ProjectBusiness["p.pkg"].MapModels["map"] = baseMap;
        current.ProjectBusiness["p.pkg"].MapModels["map"] = map;

        var view = CompareProjectService.Instance().Compare(baseProject, current, out _);

        Assert.Equal(ModifyType.MapModify, view.ModifyItems.Single(o => o.Id == "map").ModifyState);
    }

    [Fact]
    public void The_tree_hangs_every_item_under_the_current_project_and_marks_its_difference()
    {
        var (baseProject, current) = Projects();
        var service = CompareProjectService.Instance();
        var view = service.Compare(baseProject, current, out _);

        // Difference nodes are built from the comparison result and then arranged into a tree. The
        // single root is owned by the project kind marker and holds the package, whose children
        // each carry their difference type.
        var roots = service.GenerateTreeDataSource(service.GenerateDifferenceNodes(baseProject, current, view));

        var root = Assert.Single(roots);
        Assert.Equal(AppConsts.ProjectKind, root.OwnerId);
        var package = Assert.Single(root.SubNodes);
        var types = package.SubNodes.ToDictionary(o => o.DataId, o => o.DifferentType);
        Assert.Equal(DifferentType.Add, types["added"]);
        Assert.Equal(DifferentType.Delete, types["gone"]);
        Assert.Equal(DifferentType.Modify, types["changed"]);
        Assert.Equal(DifferentType.Normal, types["same"]);
    }
}
