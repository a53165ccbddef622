using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using GARVELIO.MelveRel.App.ViewModels;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Property.StyleEditors;
using GARVELIO.MelveRel.Property.ViewModels;
using GARVELIO.MelveRel.PubControl.Views;
using GARVELIO.MelveRel.UI.DiagramModeling;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using Xunit;
using T = GARVELIO.MelveRel.App.Tests.TreeTablesAndChartsTests;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>A stereotype ticked in the tree's 构造型 menu is drawn on the shape at once (and 撤销 takes it off); VerdictKind's literals crowd no picker.</summary>
public class TreeStereotypeMenuTests
{
    /// <summary>Block A (ShowStereotypes 文本) on a 模块定义图, tree A › 构造型 › Modelica: the shape draws «Modelica» beside «block»; 撤销 takes it off the shape.</summary>
    [AvaloniaFact]
    public async Task A_stereotype_ticked_in_the_trees_menu_is_drawn_on_the_shape_at_once()
    {
        Application.Current!.Styles.Add(new Dock.Avalonia.Themes.Fluent.DockFluentTheme());
        var diagram = T.NewView(await T.Start(), DiagramKindsTests.Bdd);
        var main = (MainViewModel)GlobalInterfaceController.Instance().MainViewOperate;
        main.OpenForm(diagram);
        Dispatcher.UIThread.RunJobs();
        var vm = (ModelingDesignViewModel)main.FindCanvasFormBy(diagram.Id);
        var a = (IShape)DiagramKindsTests.Draw(vm, "模块", t => vm.CurrentCanvas.CreateShapeElement(new ShapeCreatingParam(Guid.NewGuid().ToString(), "", "", t, new Point(150, 150))))[0];
        var panel = (PropertyContainerViewModel)GlobalInterfaceController.Instance().PropertyOperate;
        ((IPropertyOperate)panel).ShowStyleProperty(vm.CurrentCanvas, a, false);
        panel.StyleTab.DataSource.Cast<StyleEditor>().Single(r => r.Name == "ShowStereotypes").Value = "文本";
        Assert.True(a.TryGetDataItem(out DataItem block));
        T.MenuOf(block, "构造型").Items.OfType<MenuItem>().Single(m => (string?)m.Header == "Modelica").Command!.Execute(null);
        Assert.Contains("«Modelica»", a.Stereotype.FriendName);
        Assert.Contains("«block»", a.Stereotype.FriendName);
        new MenuViewModel().UndoCommand.Execute().Subscribe();
        Dispatcher.UIThread.RunJobs();
        Assert.DoesNotContain("«Modelica»", a.Stereotype.FriendName);
    }

    /// <summary>工具 › 编译仿真 with a 模块定义图 and a block made: its picker lists the block and none of VerdictKind's literals.</summary>
    [AvaloniaFact]
    public async Task The_compile_simulation_picker_lists_no_VerdictKind_literal()
    {
        var root = await T.Start();
        T.NewView(root, DiagramKindsTests.Bdd);
        var block = T.Create(root, "模块");
        new MenuViewModel().BuildSimCommand.Execute().Subscribe();
        var dialog = await DependencyMatrixTests.Dialog<ProjectTreeSingleSelectionView>();
        await SimulationMenusTests.Until(() => dialog.ViewModel!.ListDataSource.Any(n => n.DataId == block.Id));
        Assert.Contains(dialog.ViewModel!.ListDataSource, n => n.DataId == block.Id);
        Assert.DoesNotContain(dialog.ViewModel.ListDataSource, n => new[] { "pass", "fail", "inconclusive", "error" }.Contains(n.Name));
        DependencyMatrixTests.Click(dialog, "取消");
    }
}
