using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Threading;
using GARVELIO.MelveRel.App.Views;
using GARVELIO.MelveRel.Command.WholeCommand;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.UI.DiagramModeling;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using Xunit;
using T = GARVELIO.MelveRel.App.Tests.TreeTablesAndChartsTests;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>A name typed on a diagram shape (F2, then its in-place box) renames the element, as the tree's F2 does.</summary>
public class ShapeInPlaceRenameTests
{
    /// <summary>
    /// Blocks 模块 and 模块1 on a 模块定义图, the first clicked, F2, Hub typed, Enter: its shape, its tree node and the block read Hub,
    /// one step 名称修改 that 撤销 takes back; the second renamed Hub the same way is refused and keeps 模块1.
    /// </summary>
    [AvaloniaFact]
    public async Task A_name_typed_on_a_shape_renames_its_element()
    {
        Application.Current!.Styles.Add(new Dock.Avalonia.Themes.Fluent.DockFluentTheme());
        Application.Current.Styles.Add(new StyleInclude(new Uri("avares://GARVELIO.MelveRel.App.Tests/")) { Source = new Uri("avares://AvaloniaEdit/Themes/Fluent/AvaloniaEdit.xaml") });
        var diagram = T.NewView(await T.Start(), DiagramKindsTests.Bdd);
        var main = GlobalInterfaceController.Instance().MainViewOperate;
        main.OpenForm(diagram);
        Dispatcher.UIThread.RunJobs();
        var vm = (ModelingDesignViewModel)main.FindCanvasFormBy(diagram.Id);
        IShape Draw(double x) => (IShape)DiagramKindsTests.Draw(vm, "模块", t => vm.CurrentCanvas.CreateShapeElement(new ShapeCreatingParam(Guid.NewGuid().ToString(), "", "", t, new Point(x, 150))))[0];
        var (a, b) = (Draw(150), Draw(450));
        void Rename(IShape shape)
        {
            F2(vm, shape);
            T.window.KeyTextInput("Hub");
            T.window.KeyPressQwerty(PhysicalKey.Enter, RawInputModifiers.None);
            Dispatcher.UIThread.RunJobs();
        }
        string Tree(DataItem item) => ProductTreeServiceProxyer.Instance().GetTreeListAllDataSource("Central").Single(o => o.DataId == item.Id).Name;
        Assert.True(a.TryGetDataItem(out DataItem block));

        Rename(a);
        Assert.Equal(("Hub", "Hub", "Hub"), (((ITextOper)a).TextMeta.Text, Tree(block), block.Value));
        Assert.Equal("撤销名称修改", ToolTip.GetTip(((MenuView)GlobalInterfaceController.Instance().MenuViewOperate).FindControl<Control>("BtnUndo")!));
        WholeCommandService.Instance().Undo();
        Assert.Equal(("模块", "模块", "模块"), (((ITextOper)a).TextMeta.Text, Tree(block), block.Value));
        WholeCommandService.Instance().Redo();

        Rename(b);
        Assert.Equal("模块1", ((ITextOper)b).TextMeta.Text);
    }

    /// <summary>The shape clicked and F2 pressed: its in-place box open.</summary>
    internal static void F2(ModelingDesignViewModel vm, IElement shape)
    {
        var at = vm.CurrentCanvas.TranslatePoint(vm.CurrentCanvas.GetDiagramPtByScenePt(((IShape)shape).GetSceneRectangle().Center), T.window)!.Value;
        T.window.MouseMove(at);
        T.window.MouseDown(at, MouseButton.Left);
        T.window.MouseUp(at, MouseButton.Left);
        T.window.KeyPressQwerty(PhysicalKey.F2, RawInputModifiers.None);
        AvaloniaHeadlessPlatform.ForceRenderTimerTick();
        Dispatcher.UIThread.RunJobs();
    }
}
