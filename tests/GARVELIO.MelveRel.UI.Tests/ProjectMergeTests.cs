/*
 * Tests for the project merge service and the merge grid editor. Each test first puts a project
 * into the process-wide work of SingleApp with ChangeProject, and the service then works on that
 * project. The import test packs a small source project into an archive with ProjectFiles and
 * imports it into the open project "target". The removal test needs the referenced project and its
 * reference file entry under the same key. The last test runs on the Avalonia UI thread because it
 * builds controls.
 */
using System.Collections.Generic;
using System.IO;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.UI.ProjectMerge.Editor;
using GARVELIO.MelveRel.UI.ProjectMerge.ViewModels;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Interface;
using Xunit;

namespace GARVELIO.MelveRel.UI.Tests;

public class ProjectMergeTests
{
    [Fact]
    public void Importing_without_new_ids_keeps_the_ids_and_hangs_the_root_items_under_the_target()
    {
        var dir = ProjectFiles.NewDirectory();
        var source = ProjectFiles.Project("src", ProjectFiles.Item("x", "Pump", "src.pkg"));
        var file = ProjectFiles.Archive(source, dir, "source");
        SingleApp.Instance().CurrentWork.ChangeProject(ProjectFiles.Project("target"));

        // The third argument is false here, the "without new ids" case of the test name. The
        // imported package therefore keeps its id "src.pkg", which the lookup below relies on.
        var imported = ProjectMergeService.Instance().ImportProjectWithNewIds(file, "target", false, true);

        Assert.NotNull(imported);
        var package = SingleApp.Instance().CurrentWork.ProjectMode.ProjectBusiness["src.pkg"];
        Assert.Equal("target", package.OwnerId);
        // State is used as an int of bit flags. Masking it with Referenced checks that bit alone,
        // so other flags set on the item do not break the comparison.
        Assert.Equal((int)DataItemState.Referenced, package.DataModels["x"].State & (int)DataItemState.Referenced);
    }

    [Fact]
    public void A_missing_file_imports_nothing()
    {
        SingleApp.Instance().CurrentWork.ChangeProject(ProjectFiles.Project("target"));

        // The path points into a freshly created, empty directory, so no such archive exists and
        // the call returns null.
        Assert.Null(ProjectMergeService.Instance().ImportProjectWithNewIds(Path.Combine(ProjectFiles.NewDirectory(), "none.garvelio"), "target", true, false));
        // ProjectFiles.Project("target") creates exactly one package, "target.pkg". A failed
        // import must leave only that one.
        Assert.Single(SingleApp.Instance().CurrentWork.ProjectMode.ProjectBusiness);
    }

    [Fact]
    public void Removing_a_referenced_project_drops_it_once()
    {
        var project = ProjectFiles.Project("target");
        project.ReferencedProject.Add(ProjectFiles.Project("lib"));
        // The reference file entry shares the key "lib" with the referenced project. One removal
        // must clear both lists.
        project.ProjectService.ReferFiles.Add(new ReferenceFile { Key = "lib", FullPath = "lib.garvelio", IsPreset = true });
        SingleApp.Instance().CurrentWork.ChangeProject(project);

        Assert.True(ProjectMergeService.Instance().RemoveRefProject("lib"));
        Assert.Empty(project.ReferencedProject);
        Assert.Empty(project.ProjectService.ReferFiles);
        // After the first removal nothing is stored under "lib", so a second call reports false
        // instead of removing again.
        Assert.False(ProjectMergeService.Instance().RemoveRefProject("lib"));
    }

    [AvaloniaFact]
    public void Accepting_the_target_side_merges_the_target_value()
    {
        var item = ProjectFiles.Item("x", "Pump", "p.pkg");
        // Source and target disagree ("Pump" against "Valve"), and the target side starts
        // unselected. Accepting it therefore has a visible effect.
        var property = new MergeProperty { SchemaId = "name", SourceRealValue = "Pump", SourceValue = "Pump", TargetRealValue = "Valve", TargetValue = "Valve", TargetSelectionState = ChangeSelectionState.NotSelected };
        var editor = new MergeGridEditor();
        editor.Init(item, new SchemaPropertyItem { Id = "name", Name = "name" }, property);
        var grid = new UcProjectMergePropertyViewModel();
        // The grid gets the same item with an empty property list. Only its context menu for the
        // editor is used below.
        grid.ShowProperty(item, new List<MergeProperty>(), false);

        ((MenuItem)grid.GetContextMenu(editor, false).Items[0]!).Command!.Execute(null);

        // The first item of the context menu built for the editor (with false) accepts the target
        // side. Both the property's merged real value and the editor's single merge value become
        // "Valve".
        Assert.Equal("Valve", property.MergeRealValue);
        Assert.Equal("Valve", Assert.Single(editor.MergeValue).Text);
    }
}
