using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Styling;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.VisualTree;
using GARVELIO.MelveRel.App.ViewModels;
using GARVELIO.MelveRel.Command.WholeCommand;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Property.StyleEditors;
using GARVELIO.MelveRel.Property.ViewModels;
using GARVELIO.MelveRel.PubControl;
using GARVELIO.MelveRel.UI.DiagramModeling;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using Xunit;
using T = GARVELIO.MelveRel.App.Tests.TreeTablesAndChartsTests;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>The 样式 tab's colour window, undo of a style edit, ShowStereotypes and the diagram header rows.</summary>
public class StyleTabTests
{
    private static MainViewModel Main => (MainViewModel)GlobalInterfaceController.Instance().MainViewOperate;
    private static PropertyContainerViewModel Panel => (PropertyContainerViewModel)GlobalInterfaceController.Instance().PropertyOperate;

    /// <summary>The 样式 tab's row of the selected shape or, for the canvas, of the diagram.</summary>
    private static StyleEditor Row(ModelingDesignViewModel vm, object selected, string name)
    {
        ((IPropertyOperate)Panel).ShowStyleProperty(vm.CurrentCanvas, selected, false);
        return Panel.StyleTab.DataSource.Cast<StyleEditor>().Single(r => r.Name == name);
    }

    private static ModelingDesignViewModel Open(DataItem diagram)
    {
        Main.OpenForm(diagram);
        Dispatcher.UIThread.RunJobs();
        return (ModelingDesignViewModel)Main.FindCanvasFormBy(diagram.Id);
    }

    /// <summary>A 模块定义图 with blocks A and B joined by an association, opened in the studio's main view.</summary>
    private static async Task<(ModelingDesignViewModel Vm, IShape A, ILine Line)> Studio()
    {
        Application.Current!.Styles.Add(new Dock.Avalonia.Themes.Fluent.DockFluentTheme());
        var vm = Open(T.NewView(await T.Start(), DiagramKindsTests.Bdd));
        IShape Block(double x) => (IShape)DiagramKindsTests.Draw(vm, "模块", t => vm.CurrentCanvas.CreateShapeElement(new ShapeCreatingParam(Guid.NewGuid().ToString(), "", "", t, new Point(x, 150))))[0];
        var a = Block(150);
        var line = (ILine)DiagramKindsTests.Connect(vm, "关联", a, Block(500));
        return (vm, a, line);
    }

    private static string Header(ModelingDesignViewModel vm) => TextParser.ToBody(vm.CurrentCanvas.Canvas.TextMeta.FormatDescribe).Text;

    /// <summary>
    /// With the studio's App.axaml themes, A's FillColor1 "..." opens 选择颜色 showing a colour view; a colour picked and
    /// 确定 fills A. UseFillColor unticked, 撤销 undoes that edit only (the association stays), 恢复 redoes it.
    /// </summary>
    [AvaloniaFact]
    public async Task A_colour_is_picked_in_the_colour_window_and_a_style_edit_is_its_own_undo_step()
    {
        var (vm, a, line) = await Studio();
        var studio = new GARVELIO.MelveRel.App.App();
        studio.Initialize();
        // The themes App.axaml includes by file (StyleInclude), which the test app leaves out.
        foreach (var theme in studio.Styles.Where(s => s.GetType() == typeof(Styles)).ToList())
        {
            studio.Styles.Remove(theme);
            Application.Current!.Styles.Add(theme);
        }

        var fill = Row(vm, a, "FillColor1");
        ((Grid)fill.EditControl).Children.OfType<Button>().Single().RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        var dialog = await DependencyMatrixTests.Dialog<ColorSelectEditorView>();
        Dispatcher.UIThread.RunJobs();
        var colorView = dialog.GetVisualDescendants().OfType<ColorView>().Single();
        Assert.NotEmpty(colorView.GetVisualChildren());
        colorView.Color = Color.Parse("#FF3366CC");
        dialog.GetVisualDescendants().OfType<Button>().Single(b => (string?)b.Content == "确定").RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        Dispatcher.UIThread.RunJobs();
        Assert.Equal(Color.Parse("#FF3366CC"), a.GetFillColor1());

        Row(vm, a, "UseFillColor").Value = false;
        Assert.False(a.GetIsFillColor());
        WholeCommandService.Instance().Undo();
        Assert.True(a.GetIsFillColor());
        Assert.Contains(line, vm.CurrentCanvas.GetAllElement());
        WholeCommandService.Instance().Redo();
        Assert.False(a.GetIsFillColor());
    }

    /// <summary>
    /// A's ShowStereotypes 文本 shows its stereotype as text, and the row reads 文本 when A is selected again, 不显示 hides it; the canvas's
    /// ShowDiagramName and ShowDiagramType read as the header shows, unticked they take the name and type off the header,
    /// ticked the type comes back; 保存, 打开: the header and the rows stay so.
    /// </summary>
    [AvaloniaFact]
    public async Task ShowStereotypes_and_the_diagram_header_rows_change_the_shape_and_the_header()
    {
        var (vm, a, _) = await Studio();
        Row(vm, a, "ShowStereotypes").Value = "文本";
        Assert.Equal(StereotypeVisibleStyle.TextOnly, a.Stereotype.VisibleStyle);
        Assert.Equal("文本", Row(vm, a, "ShowStereotypes").Value);
        Row(vm, a, "ShowStereotypes").Value = "不显示";
        Assert.Equal(StereotypeVisibleStyle.HideAll, a.Stereotype.VisibleStyle);

        var diagram = vm.CurrentMapsetModel;
        Assert.EndsWith($" {diagram.Value}]", Header(vm));
        Assert.Equal("True", Row(vm, diagram, "ShowDiagramName").Value?.ToString());
        Assert.Equal("True", Row(vm, diagram, "ShowDiagramType").Value?.ToString());
        Row(vm, diagram, "ShowDiagramName").Value = false;
        Row(vm, diagram, "ShowDiagramType").Value = false;
        Assert.EndsWith("[ ]", Header(vm));
        Assert.DoesNotContain("bdd", Header(vm));
        Row(vm, diagram, "ShowDiagramType").Value = true;
        Assert.Contains("bdd", Header(vm));

        new MenuViewModel().SaveCommand.Execute().Subscribe();
        string path = DataStorageService.Instance().ModzipPath;
        Assert.True(await GlobalInterfaceController.Instance().MainFuncOperate.CloseProject(true));
        ProductTreeServiceProxyer.Instance().ClearTreeNode();
        Assert.True(DataStorageService.Instance().OpenProject(path));
        ProductTreeServiceProxyer.Instance().LoadTreeData(new List<MTreeNodeEntity>(), "");
        vm = Open(diagram);
        Assert.EndsWith("[ ]", Header(vm));
        Assert.Contains("bdd", Header(vm));
        Assert.Equal("False", Row(vm, vm.CurrentMapsetModel, "ShowDiagramName").Value?.ToString());
        await GlobalInterfaceController.Instance().MainFuncOperate.CloseProject(true);
    }

    /// <summary>A's ShowStereotypes 文本 draws «block» (the Block template's stereotype), 不显示 hides it; 保存, 打开: 文本 is kept.</summary>
    [AvaloniaFact]
    public async Task ShowStereotypes_text_shows_block_on_a_block_and_hide_takes_it_off()
    {
        var (vm, a, _) = await Studio();
        Row(vm, a, "ShowStereotypes").Value = "文本";
        Assert.Equal("«block»", a.Stereotype.FriendName);
        Assert.NotEqual(ExtendClass.EmptySize, a.Stereotype.GetSize());
        Row(vm, a, "ShowStereotypes").Value = "不显示";
        Assert.Equal(ExtendClass.EmptySize, a.Stereotype.GetSize());
        Row(vm, a, "ShowStereotypes").Value = "文本";

        var diagram = vm.CurrentMapsetModel;
        new MenuViewModel().SaveCommand.Execute().Subscribe();
        string path = DataStorageService.Instance().ModzipPath;
        Assert.True(await GlobalInterfaceController.Instance().MainFuncOperate.CloseProject(true));
        ProductTreeServiceProxyer.Instance().ClearTreeNode();
        Assert.True(DataStorageService.Instance().OpenProject(path));
        ProductTreeServiceProxyer.Instance().LoadTreeData(new List<MTreeNodeEntity>(), "");
        a = (IShape)Open(diagram).CurrentCanvas.GetElement(a.ID);
        Assert.Equal("«block»", a.Stereotype.FriendName);
        Assert.NotEqual(ExtendClass.EmptySize, a.Stereotype.GetSize());
        await GlobalInterfaceController.Instance().MainFuncOperate.CloseProject(true);
    }
}
