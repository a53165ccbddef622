/*
 * Four headless UI tests on options and diagrams. An edited default property from 工程选项 is applied
 * and read back from a newly created block. The custom button dialog is stepped through every
 * element type and left on Class. The Profiles folder is removed and must be remade by project
 * loading. A click on a canvas must close an open tooltip. Each test starts from a new project or
 * diagram made by DiagramKindsTests helpers.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using GARVELIO.MelveRel.App.ViewModels;
using GARVELIO.MelveRel.ConfigurationCache;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.UI.CustomDiagram.ViewModels;
using GARVELIO.MelveRel.UI.DiagramModeling;
using GARVELIO.MelveRel.UI.ViewModels;
using GARVELIO.MelveRel.UI.Views;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Model.Shape;
using Xunit;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>
/// 设置 > 工程选项 and 自定义图's button dialog on the shipped ProjectOptions.xml, the Profiles folder that closing the
/// main window empties, and a click on a diagram canvas that closes its tooltip.
/// </summary>
public class OptionsProfilesAndTooltipTests
{
    [AvaloniaFact]
    public async Task Project_options_list_the_default_properties_and_an_applied_edit_is_given_to_a_new_block()
    {
        var root = await DiagramKindsTests.NewProject();
        var vm = new ProjectOptionViewModel();
        vm.InitUIData();

        // The options tree must have exactly one root. Its child named 模块 is selected, and Apply
        // must then be enabled.
        vm.SelectedModelData = Assert.Single(vm.TreeModelDataSource).SubNodes.Single(n => n.Name == "模块");
        Assert.True(vm.IsEnableApply);
        var row = vm.DefaultPropertyViewModel.DataGridPropertyDataSource!.Cast<PropertyDataEntity>().Single(r => r.PropertyName == "是否封装");
        row.PropertyValue = "true";
        // The values are applied before the block is created. The assertions below expect the new
        // Block to carry the edited value as its isEncapsulated property.
        ProjectOptionView.ApplyDefaultValues(vm.DefaultPropertyViewModel);

        var block = DataCreationService.GetService<INonRelationalDataCreation>("c.Block").CreateNew(root.Id);
        Assert.True(SingleApp.Instance().CurrentWork.TryGetDataProperty(block, "isEncapsulated", out var value));
        Assert.Equal("true", value.Value);
    }

    [AvaloniaFact]
    public async Task Every_element_type_of_the_custom_button_dialog_has_its_symbol_and_a_class_is_drawn_in_its_preview()
    {
        await DiagramKindsTests.NewProject();
        var work = SingleApp.Instance().CurrentWork;
        var styles = ProjectOptionsCacheService.Instance().ProjectOptions.SymbolStylesItems;
        // The kinds that 新建元素 offers under their owners have a style too.
        Assert.All(work.CustomizationMode.Customizations.Where(c => c.PossibleOwners?.Length > 0),
            c => Assert.Contains(styles, s => s.Id == c.CustomizationTarget[0]));

        // 设置 > 自定义图 > 新建按钮: each 模型元素类型 picked (UcButtonSymbolPropertyViewModel.InitMapStyleProperty reads its style).
        var dialog = new AddOrEditButtonViewModel();
        // Selecting each type in turn runs the dialog's reaction for that type. The loop only
        // requires that none of them throws.
        foreach (var type in dialog.BtnGeneralViewModel.ButtonModelDataSource)
        {
            dialog.BtnGeneralViewModel.SelectedButtonModelData = type;
        }
        // Class is selected last so that the metaclass, map type and preview shape checked below
        // all belong to it.
        dialog.BtnGeneralViewModel.SelectedButtonModelData = "Class";

        Assert.Equal("uml.Class", dialog.BtnMetaClass);
        Assert.Equal("Class", dialog.BtnMapType);
        var shape = Assert.IsAssignableFrom<ShapeMeta>(dialog.BtnSymbolPropertyViewModel.MapStyleConfigViewModel.FormMapVM.Element);
        Assert.Equal("Class", shape.TypeID);
    }

    [AvaloniaFact]
    public async Task The_loading_steps_make_the_profiles_folder_that_closing_the_main_window_lists()
    {
        var profiles = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Profiles");
        // The shipped profiles are set aside while the folder is gone, then put back.
        var shipped = profiles + ".shipped";
        // Directory.Move throws if Profiles does not exist, so the test needs the shipped folder
        // beside the test binaries.
        Directory.Move(profiles, shipped);

        await DiagramKindsTests.NewProject();

        Assert.True(Directory.Exists(profiles));
        // The folder made during loading is deleted first, because Directory.Move fails when the
        // destination directory already exists.
        Directory.Delete(profiles, true);
        Directory.Move(shipped, profiles);
    }

    [AvaloniaFact]
    public async Task A_click_on_the_canvas_closes_the_open_tooltip()
    {
        var vm = await DiagramKindsTests.OpenNewDiagram("8ae70f22-58f5-41b8-baa8-f21e09c39781");
        var canvas = vm.CurrentCanvas;
        // A term's description shown on hover (ModelingDesignViewModel.OpenToolTipInfoAsync).
        new TooltipWindow { Content = "术语：卫星\r描述：" }.HoverHandled(canvas);
        Assert.True(ToolTip.GetIsOpen(canvas));

        var window = (Window)canvas.GetVisualRoot()!;
        // The point (300, 300) on the canvas is translated into window coordinates, because
        // headless mouse events take window positions.
        var at = canvas.TranslatePoint(new Point(300, 300), window)!.Value;
        window.MouseDown(at, MouseButton.Left);
        window.MouseUp(at, MouseButton.Left);
        // The tooltip may close later on the dispatcher. The loop polls up to 100 times at 10 ms,
        // about one second, and runs pending UI jobs each time.
        for (var i = 0; i < 100 && ToolTip.GetIsOpen(canvas); i++)
        {
            Thread.Sleep(10);
            Dispatcher.UIThread.RunJobs();
        }

        Assert.False(ToolTip.GetIsOpen(canvas));
    }
}
