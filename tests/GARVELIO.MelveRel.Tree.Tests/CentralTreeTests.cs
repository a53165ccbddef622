/*
 * Drives the model tree view model headlessly against a small in-memory project. Each test calls
 * OpenProject, which puts the project into the process-wide current work and loads the tree
 * through the tree service proxy. The test then acts on the returned view model and checks node
 * order, state and style flags, search results or return values. The current work and the proxy's
 * subscribers are shared across tests, so the setup resets both before subscribing a fresh tree.
 */
using Avalonia.Headless.XUnit;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Tree.ViewModels;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Core.ResourceService;
using MelveRel.AppFrame.Interface;
using Xunit;

namespace GARVELIO.MelveRel.Tree.Tests;

public class CentralTreeTests
{
    /// <summary>
    /// Opens a project with a package "Pkg" holding "Block1" and "Block2", and loads the model tree
    /// through the tree service proxy, as the application does after opening a project.
    /// </summary>
    private static CentralTreeViewModel OpenProject()
    {
        // The cast exposes the Change methods; fresh empty schema, customization and diagram modes
        // replace whatever an earlier test left in the shared current work.
        var work = (CurrentService)SingleApp.Instance().CurrentWork;
        work.ChangeSchema(new SchemaModelItem());
        work.ChangeCustomization(new CustomizationMode());
        work.ChangeDiagram(new DiagramMode());
        // The project and its service node both carry key p1, which becomes the root node's
        // DataId. Pkg is owned by the project, and both blocks are owned by Pkg with SortIndex 1
        // and 2.
        var project = new ProjectInstance { Key = "p1", ProjectService = new ProjectServiceNode { Key = "p1", ProjectName = "Demo" } };
        var business = new BusinessModel { Id = "b1", OwnerId = "p1" };
        business.DataModels["pkg"] = new DataItem { Id = "pkg", OwnerId = "p1", SchemaId = "s", Value = "Pkg" };
        business.DataModels["b1"] = new DataItem { Id = "b1", OwnerId = "pkg", SchemaId = "s", Value = "Block1", SortIndex = 1 };
        business.DataModels["b2"] = new DataItem { Id = "b2", OwnerId = "pkg", SchemaId = "s", Value = "Block2", SortIndex = 2 };
        project.ProjectBusiness[business.Id] = business;
        work.ChangeProject(project);

        // Drops any tree still subscribed under Central from an earlier test, so the load below is
        // not also delivered to a stale view model.
        ProductTreeServiceProxyer.RemoveSubscriber("Central");
        var tree = new CentralTreeViewModel();
        ProductTreeServiceProxyer.AddSubscriber(tree);
        // The list passed in is empty, yet the tests find the project's nodes afterwards, so the
        // tree comes from the current project and not from this argument.
        ProductTreeServiceProxyer.Instance().LoadTreeData(new List<MTreeNodeEntity>());
        return tree;
    }

    /// <summary>
    /// The validation panel as the tree asks it; it reports the given severity for every element.
    /// </summary>
    private class ValidationView : IValidationResultOperate
    {
        public SeverityKind? Severity;
        public void InitDataSource() { }
        public void UpdateValidationResults(List<ValidationResult> failedResults, List<ValidationResult> successedResults) { }
        public void Refresh(string dataId, DataOperate oper) { }
        /// <summary>
        /// When Severity is null the out value is the default severity and the return value is
        /// false, so the tree sees no result for any element.
        /// </summary>
        public bool IsExistValidationResult(string dataId, out SeverityKind severity) { severity = Severity ?? default; return Severity != null; }
        public void IgnoreValidationResult(DataItem data) { }
        public void SaveValidationResult() { }
        public void ClearValidationResult() { }
    }

    [AvaloniaFact]
    public void The_model_tree_shows_the_opened_projects_packages_and_elements()
    {
        var tree = OpenProject();

        var root = Assert.Single(tree.DataSource);
        Assert.Equal("p1", root.DataId);
        Assert.True(root.IsExpanded);
        var pkg = Assert.Single(root.SubNodes);
        Assert.Equal("pkg", pkg.DataId);
        Assert.Equal(new[] { "b1", "b2" }, pkg.SubNodes.Select(o => o.DataId));
        Assert.True(tree.IsExistTreeNode("b2", "Central"));
    }

    [AvaloniaFact]
    public void Searching_lists_the_matching_nodes_and_blank_text_hides_the_list()
    {
        var tree = OpenProject();

        // Setting SearchText runs the search. "block" matches Block1 and Block2 despite the case
        // difference, and the ids are sorted here because result order is not asserted.
        tree.SearchText = "block";
        Assert.True(tree.IsHaveResult);
        Assert.Equal(new[] { "b1", "b2" }, tree.SearchResults.Select(o => o.DataId).OrderBy(o => o));

        tree.SearchText = "nothing";
        Assert.False(tree.IsHaveResult);

        // Whitespace-only text counts as blank: the result flag goes false and the result list is
        // emptied.
        tree.SearchText = "  ";
        Assert.False(tree.IsHaveResult);
        Assert.Empty(tree.SearchResults);
    }

    [AvaloniaFact]
    public void Unlocking_a_node_marks_it_and_its_children_unlocked_but_skips_profile_children()
    {
        var tree = OpenProject();
        var pkg = tree.DataSource[0].SubNodes[0];
        pkg.SubNodes[1].State = 1; // a profile node

        // With isUnlockChild set, the unlock reaches Pkg's children. Block1 is expected to take
        // state 32 and the unlocked style, while Block2, whose state is 1, keeps its state and
        // gets no unlocked style.
        tree.UnlockTreeNode("pkg", isUnlockChild: true);

        Assert.Equal((int)DataLockKind.UnLock, pkg.State);
        Assert.True(pkg.Style.HasFlag(TreeNodeStyle.IsUnLocked));
        Assert.Equal(32, pkg.SubNodes[0].State);
        Assert.Equal(1, pkg.SubNodes[1].State);
        Assert.False(pkg.SubNodes[1].Style.HasFlag(TreeNodeStyle.IsUnLocked));
        Assert.Equal(DataItemState.Unlocked, tree.GetTreeNodeStateBy("pkg"));
    }

    [AvaloniaFact]
    public void A_used_local_project_is_hung_in_the_tree_as_a_referenced_root_under_the_project()
    {
        var tree = OpenProject();
        // The library gets a real WorkDir, the temp folder, and its one element x is owned
        // directly by the library project.
        var library = new ProjectInstance { Key = "lib", ProjectService = new ProjectServiceNode { Key = "lib", ProjectName = "Lib", WorkDir = Path.GetTempPath() } };
        var business = new BusinessModel { Id = "lb", OwnerId = "lib" };
        business.DataModels["x"] = new DataItem { Id = "x", OwnerId = "lib", SchemaId = "s", Value = "X" };
        library.ProjectBusiness[business.Id] = business;

        // The library does not become a second root. It hangs under p1 as the first child, in
        // Referenced state and bold, and its element also appears in AllDataSource.
        tree.UseLocalProject(new List<ProjectInstance> { library }, false);

        Assert.Equal(new[] { "p1" }, tree.DataSource.Select(o => o.DataId));
        var libRoot = tree.DataSource[0].SubNodes[0];
        Assert.Equal((int)DataItemState.Referenced, libRoot.State);
        Assert.True(libRoot.Style.HasFlag(TreeNodeStyle.Bold));
        Assert.Equal("x", Assert.Single(libRoot.SubNodes).DataId);
        Assert.Contains(tree.AllDataSource, o => o.DataId == "x");
    }

    [AvaloniaFact]
    public void Dragging_a_node_above_the_first_child_moves_it_there()
    {
        var tree = OpenProject();
        var work = SingleApp.Instance().CurrentWork;
        Assert.True(work.TryGetDataItem("b1", out var block1));
        Assert.True(work.TryGetDataItem("b2", out var block2));

        // Position 2 is the drop case this test calls above. Block2 then comes first among Pkg's
        // children, and its SortIndex, which started at 2 against Block1's 1, ends lower.
        tree.DragTreeNode(block2, block1, 2);

        Assert.Equal(new[] { "b2", "b1" }, tree.DataSource[0].SubNodes[0].SubNodes.Select(o => o.DataId));
        Assert.True(block2.SortIndex < block1.SortIndex);
    }

    [AvaloniaFact]
    public void Locating_elements_whose_owner_is_not_in_the_tree_finishes()
    {
        var tree = OpenProject();
        // The owner id of this node matches nothing in the tree; the call only has to return true
        // rather than fail to finish.
        tree.AllDataSource.Add(new MTreeNodeEntity { Id = "n-x", DataId = "x", OwnerId = "elsewhere" });

        Assert.True(tree.FixPositionTreeNode("x", "Central"));
        // The string holds two ids separated by a semicolon, the orphan x and the loaded b1, and
        // this form also has to return true.
        Assert.True(tree.FixPositionTreeNode("x;b1", "Central"));
    }

    [AvaloniaFact]
    public void A_node_whose_validation_error_becomes_a_warning_shows_only_the_warning()
    {
        var tree = OpenProject();
        var validation = new ValidationView { Severity = SeverityKind.Error };
        // The tree asks the validation panel through the global interface controller, so the fake
        // is registered there before any refresh.
        GlobalInterfaceController.Instance().ValidationResultOperate = validation;
        Assert.True(SingleApp.Instance().CurrentWork.TryGetDataItem("b1", out var block1));
        block1.State = (int)DataItemState.New;
        // The first refresh runs while the fake reports an error. The second runs after it
        // switches to a warning, and it has to clear the error flag, not just add the warning.
        tree.RefreshTreeNodeStyle(block1);

        validation.Severity = SeverityKind.Warning;
        tree.RefreshTreeNodeStyle(block1);

        var style = tree.DataSource[0].SubNodes[0].SubNodes[0].Style;
        Assert.False(style.HasFlag(TreeNodeStyle.ValidaError));
        Assert.True(style.HasFlag(TreeNodeStyle.ValidaWarning));
    }
}
