/*
 * Three headless tests on the sequence diagram kind. One checks the diagram's three mode-button
 * flags. One checks the creation dialog reached from a call behavior action's diagram menu. One
 * checks the undo and redo tooltips after a message is drawn. Diagrams are opened and shapes drawn
 * through the DiagramKindsTests helpers, and dialogs are awaited and clicked through the
 * DependencyMatrixTests helpers.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using GARVELIO.MelveRel.App.Views;
using GARVELIO.MelveRel.Command.WholeCommand;
using GARVELIO.MelveRel.UI.ViewModels;
using GARVELIO.MelveRel.UI.Views;
using GARVELIO.MelveRel.DataService;
using MelveRel.DiagramMap.Core.Common;
using Xunit;
using D = GARVELIO.MelveRel.App.Tests.DiagramKindsTests;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>
/// A 序列图's mode buttons, a 调用行为动作's 新建视图 offering 序列图, and the undo step names of canvas gestures.
/// </summary>
public class SequenceModesAndUndoNamesTests
{
    /// <summary>
    /// Kind id that OpenNewDiagram uses to make a new 序列图.
    /// </summary>
    private const string Sequence = "dd088e22-e419-49b2-876d-3cee0eb4a2e3";

    [AvaloniaFact]
    public async Task A_sequence_diagram_shows_its_three_mode_buttons()
    {
        var vm = await D.OpenNewDiagram(Sequence);

        Assert.True(vm.MessageMoveVisible && vm.MessageBarNestedVisible && vm.ExecutionSpecificationVisible);
    }

    [AvaloniaFact]
    public async Task A_call_behavior_actions_new_view_offers_the_sequence_diagram_and_opens_its_dialog()
    {
        var root = await TreeTablesAndChartsTests.Start();
        var action = ValidationRunTests.Create("CallBehaviorAction", ValidationRunTests.Create("Activity", root.Id).Id);

        // 新建视图 of the action's diagram menu (ModelingDesignViewModel.GenerateMenu), then 序列图 picked.
        var menu = new SpecialDiagramMenuViewModel { MainData = action };
        menu.InitToolBar();
        // Single fails the test unless exactly one button across all filter groups is named 序列图;
        // its id picks the diagram kind to create.
        menu.CreateDiagram(menu.FilterGroups.SelectMany(g => g.ToolBarButtonExts).Single(b => b.Btn.Name == "序列图").Btn.Id);
        var dialog = await DependencyMatrixTests.Dialog<CreateSpecialDiagramView>();
        Assert.Equal("创建序列图", ((CreateSpecialDiagramViewModel)dialog.DataContext!).TitleViewModel.Title);
        DependencyMatrixTests.Click(dialog, "取消");
    }

    [AvaloniaFact]
    public async Task Drawing_a_message_names_the_undo_step_and_undo_offers_its_redo()
    {
        var vm = await D.OpenNewDiagram(Sequence);
        // Two lifelines at x 150 and 500 on the same y give the message two separate ends; [0]
        // takes the first element Draw returns.
        var a = D.Draw(vm, "生命线", t => vm.CurrentCanvas.CreateShapeElement(new ShapeCreatingParam(Guid.NewGuid().ToString(), "", "", t, new Point(150, 100))))[0];
        var b = D.Draw(vm, "生命线", t => vm.CurrentCanvas.CreateShapeElement(new ShapeCreatingParam(Guid.NewGuid().ToString(), "", "", t, new Point(500, 100))))[0];
        var message = D.Connect(vm, "消息", a, b);
        var bar = (MenuView)GlobalInterfaceController.Instance().MenuViewOperate;

        // The undo button's tooltip names the last recorded step, here the message creation.
        Assert.Equal("撤销创建消息", ToolTip.GetTip(bar.FindControl<Control>("BtnUndo")!));
        WholeCommandService.Instance().Undo();
        Assert.Equal("恢复创建消息", ToolTip.GetTip(bar.FindControl<Control>("BtnRedo")!));
        // The undo took the message off the canvas, not just out of the history.
        Assert.DoesNotContain(vm.CurrentCanvas.GetAllElement(), e => e.ID == message.ID);
    }
}
