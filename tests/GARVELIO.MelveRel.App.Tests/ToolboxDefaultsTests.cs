/*
 * Checks that default property values set in the project options reach elements drawn from
 * toolboxes. SetDefault drives the options view model the way its window does: it picks a kind
 * under the tree's single root, edits one property row and applies the defaults. Drawn draws one
 * toolbox item at a fixed point on a diagram and reads one property from the element created for
 * it. The test sets two defaults, draws a block on a block definition diagram, and then draws a
 * requirement on a second diagram opened the way the main view opens one.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.UI.DiagramModeling;
using GARVELIO.MelveRel.UI.ViewModels;
using GARVELIO.MelveRel.UI.Views;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Common;
using Xunit;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>
/// 设置 > 工程选项's default property values given to the elements drawn with the shipped diagram kinds' toolbox buttons.
/// </summary>
public class ToolboxDefaultsTests
{
    /// <summary>工程选项: the kind picked in its tree, the property's value edited, then 应用.</summary>
    internal static void SetDefault(string kind, string property, string value)
    {
        var vm = new ProjectOptionViewModel();
        vm.InitUIData();
        // Assert.Single requires the options tree to have exactly one root; the kind is then
        // matched by its display name among that root's children.
        vm.SelectedModelData = Assert.Single(vm.TreeModelDataSource).SubNodes.Single(n => n.Name == kind);
        vm.DefaultPropertyViewModel.DataGridPropertyDataSource!.Cast<PropertyDataEntity>().Single(r => r.PropertyName == property).PropertyValue = value;
        ProjectOptionView.ApplyDefaultValues(vm.DefaultPropertyViewModel);
    }

    private static string? Drawn(ModelingDesignViewModel vm, string caption, string property)
    {
        // Each shape gets a new GUID as its id and is placed at (200, 200); the element behind the
        // first returned shape is read back.
        var shape = DiagramKindsTests.Draw(vm, caption, t => vm.CurrentCanvas.CreateShapeElement(new ShapeCreatingParam(Guid.NewGuid().ToString(), "", "", t, new Point(200, 200))));
        Assert.True(shape[0].TryGetDataItem(out DataItem data));
        // Gives null when the element has no such property, so a missing default shows up as an
        // unequal value instead of an exception.
        return SingleApp.Instance().CurrentWork.TryGetDataProperty(data, property, out var value) ? value.Value : null;
    }

    [AvaloniaFact]
    public async Task A_block_and_a_requirement_drawn_from_the_shipped_toolboxes_take_the_project_options_defaults()
    {
        var bdd = await DiagramKindsTests.OpenNewDiagram(DiagramKindsTests.Bdd);
        SetDefault("模块", "是否抽象", "true");
        SetDefault("需求", "文本", "由工程选项给出");

        // Defaults are set by display names in the options but read back by property keys, such as
        // isAbstract here.
        Assert.Equal("true", Drawn(bdd, "模块", "isAbstract"));

        // A 需求图 in the same project, opened as the main view opens it.
        var root = SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.Key;
        var diagram = DataCreationService.GetService<IDiagramingDataCreation>("dbda92be-f397-4832-938c-a076cfa242f9").CreateNew(root, "");
        var req = new ModelingDesignViewModel();
        req.InitData(diagram, false);
        var view = new ModelingDesignView { DataContext = req };
        new Window { Content = view, Width = 1000, Height = 700 }.Show();
        view.InitUI();
        Dispatcher.UIThread.RunJobs();
        Assert.Equal("由工程选项给出", Drawn(req, "需求", "text"));
    }
}
