using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Dock.Model.Core;
using GARVELIO.MelveRel.App.ViewModels;
using GARVELIO.MelveRel.App.Views;
using GARVELIO.MelveRel.Command.WholeCommand;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.UI;
using GARVELIO.MelveRel.UI.DiagramModeling;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using Xunit;
using T = GARVELIO.MelveRel.App.Tests.TreeTablesAndChartsTests;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>Delete on the canvas as an undo step, tree steps named by caption, the bottom bar after a tab closes, 演示模式 again.</summary>
public class UndoStepNamesAndBottomBarTests
{
    private static MainViewModel Main => (MainViewModel)GlobalInterfaceController.Instance().MainViewOperate;

    private static string Tip(string button) => (string)ToolTip.GetTip(((MenuView)GlobalInterfaceController.Instance().MenuViewOperate).FindControl<Control>(button)!)!;

    private static ModelingDesignViewModel Editor(string kind, DataItem root)
    {
        var diagram = T.NewView(root, kind);
        Main.OpenForm(diagram);
        Dispatcher.UIThread.RunJobs();
        return Assert.IsType<ModelingDesignViewModel>(Main.FindCanvasFormBy(diagram.Id));
    }

    /// <summary>A left click on the canvas at the point (with the mouse over it first, as the canvas tracks it).</summary>
    private static void Click(Control canvas, Point point)
    {
        var at = canvas.TranslatePoint(point, T.window)!.Value;
        T.window.MouseMove(at);
        AvaloniaHeadlessPlatform.ForceRenderTimerTick();
        Dispatcher.UIThread.RunJobs();
        T.window.MouseDown(at, MouseButton.Left);
        T.window.MouseUp(at, MouseButton.Left);
        Dispatcher.UIThread.RunJobs();
    }

    /// <summary>Block B drawn on a 模块定义图 with the mouse, clicked and Delete pressed: one step 删除图元; 撤销 brings B back, 恢复 removes it again.</summary>
    [AvaloniaFact]
    public async Task Delete_on_a_selected_shape_is_one_undo_step_named_delete_shape()
    {
        Application.Current!.Styles.Add(new Dock.Avalonia.Themes.Fluent.DockFluentTheme());
        var vm = Editor(DiagramKindsTests.Bdd, await T.Start());
        var canvas = vm.CurrentCanvas;
        DiagramKindsTests.Draw(vm, "模块", _ => Array.Empty<IElement>());
        Click(canvas, new Point(500, 150));
        var b = Assert.Single(canvas.GetAllElement(), e => e.TypeID == "Block");
        Assert.Equal("撤销创建模块", Tip("BtnUndo"));

        Click(canvas, canvas.GetDiagramPtByScenePt(b.GetSceneRectangle().Center));
        T.window.KeyPressQwerty(PhysicalKey.Delete, RawInputModifiers.None);
        Dispatcher.UIThread.RunJobs();

        Assert.DoesNotContain(canvas.GetAllElement(), e => e.ID == b.ID);
        Assert.Equal("撤销删除图元", Tip("BtnUndo"));
        WholeCommandService.Instance().Undo();
        Assert.Contains(canvas.GetAllElement(), e => e.ID == b.ID);
        Assert.Equal("撤销创建模块", Tip("BtnUndo"));
        WholeCommandService.Instance().Redo();
        Assert.DoesNotContain(canvas.GetAllElement(), e => e.ID == b.ID);
    }

    [AvaloniaFact]
    public async Task The_tree_s_new_element_step_is_named_by_the_kind_s_caption()
    {
        T.Create(await T.Start(), "需求");

        Assert.Equal("撤销创建需求", Tip("BtnUndo"));
    }

    /// <summary>Two 模块定义图 open, the second closed by its tab's close (the dock's CloseDockable): the bar stays enabled on the first.</summary>
    [AvaloniaFact]
    public async Task Closing_a_second_diagram_leaves_the_bottom_bar_enabled_on_the_first()
    {
        var root = await T.Start();
        var first = Editor(DiagramKindsTests.Bdd, root);
        var second = Editor(DiagramKindsTests.Bdd, root);
        var bar = (BottomMenuViewModel)GlobalInterfaceController.Instance().BottomMenuOperate;

        ((IDockable)second).Owner!.Factory!.CloseDockable((IDockable)second);
        Dispatcher.UIThread.RunJobs();

        Assert.Same(first, Main.TabContainer.GetActivatedForm());
        Assert.True(bar.CanvasBtnEnable && bar.CanPresentation);
    }

    /// <summary>演示模式 on a 需求表 opens, is closed with Esc, and opens again.</summary>
    [AvaloniaFact]
    public async Task A_requirement_table_s_presentation_opens_again_after_it_closes()
    {
        Main.OpenForm(T.NewView(await T.Start(), T.RequirementTable));
        Dispatcher.UIThread.RunJobs();
        var bar = (BottomMenuViewModel)GlobalInterfaceController.Instance().BottomMenuOperate;
        PresentationView? Shown() => T.window.OwnedWindows.OfType<PresentationView>().SingleOrDefault(w => w.IsVisible);

        bar.PresentationModeCommand.Execute().Subscribe();
        Dispatcher.UIThread.RunJobs();
        Shown()!.KeyPressQwerty(PhysicalKey.Escape, RawInputModifiers.None);
        Dispatcher.UIThread.RunJobs();
        Assert.Null(Shown());

        bar.PresentationModeCommand.Execute().Subscribe();
        Dispatcher.UIThread.RunJobs();
        Assert.NotNull(Shown());
    }
}
