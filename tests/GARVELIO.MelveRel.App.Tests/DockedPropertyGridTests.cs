using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Threading;
using Avalonia.VisualTree;
using GARVELIO.MelveRel.App.ViewModels;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Property.Editors;
using GARVELIO.MelveRel.Property.ViewModels;
using GARVELIO.MelveRel.Property.Views;
using GARVELIO.MelveRel.UI.DiagramModeling;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Shape;
using Xunit;
using T = GARVELIO.MelveRel.App.Tests.TreeTablesAndChartsTests;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>
/// The docked 属性 grid's 多重性 writes its bounds and literals where they belong, 是否派生 shows no {联合},
/// a commit with Enter leaves the grid whole, and a parameter's edits show in its operation's tree label and shape line.
/// </summary>
public class DockedPropertyGridTests
{
    private const string SysmlReal = "5eca90b6-09a5-0d98-49fe-b11656942fe2";
    private static MainViewModel Main => (MainViewModel)GlobalInterfaceController.Instance().MainViewOperate;
    private static PropertyContainerViewModel Panel => (PropertyContainerViewModel)GlobalInterfaceController.Instance().PropertyOperate;
    private static GridEditor Row(string key) => Panel.PropertyTab.DataSource.Cast<GridEditor>().Single(r => r.Key == key);
    private static string Label(DataItem item) => ProductTreeServiceProxyer.Instance().GetTreeListAllDataSource("Central").Single(o => o.DataId == item.Id).Name;

    /// <summary>The item's line in the compartment of its owner's shape on the open diagram.</summary>
    internal static string Line(DataItem diagram, string shapeId, DataItem item)
    {
        var shape = (ShapeMeta)((ModelingDesignViewModel)Main.FindCanvasFormBy(diagram.Id)).CurrentCanvas.GetAllElement().Single(e => e.ID == shapeId);
        return TextParser.ToBody(shape.GetAllTextMeta().Single(t => t.BusinessID == item.Id).FormatDescribe).Text;
    }

    /// <summary>The item clicked in the tree; in the docked grid the row's value cell edited, the text typed and Enter (or the key given); the grid.</summary>
    internal static DataGrid Enter(DataItem item, string key, string text, Key press = Key.Enter)
    {
        T.Click(item.Id);
        var grid = T.window.GetVisualDescendants().OfType<PropertyView>().Single().FindControl<DataGrid>("dataGrid")!;
        grid.SelectedItem = Row(key);
        grid.CurrentColumn = grid.Columns[1];
        grid.ScrollIntoView(grid.SelectedItem, grid.CurrentColumn);
        Dispatcher.UIThread.RunJobs();
        Assert.True(grid.BeginEdit());
        Dispatcher.UIThread.RunJobs();
        // The box focused as a click in it does, where its editor does not focus it itself (默认值).
        var box = grid.GetVisualDescendants().OfType<TextBox>().Single();
        box.Focus();
        box.Text = text;
        box.RaiseEvent(new KeyEventArgs { RoutedEvent = InputElement.KeyDownEvent, Key = press });
        Dispatcher.UIThread.RunJobs();
        return grid;
    }

    /// <summary>A new SysML project, a 模块定义图 open with a block drawn on it; the diagram, the shape and its block.</summary>
    internal static async Task<(DataItem Diagram, IElement Shape, DataItem Block)> Studio()
    {
        Application.Current!.Styles.Add(new Dock.Avalonia.Themes.Fluent.DockFluentTheme());
        Application.Current!.Styles.Add(new StyleInclude(new Uri("avares://GARVELIO.MelveRel.App.Tests/")) { Source = new Uri("avares://Avalonia.Controls.DataGrid/Themes/Fluent.xaml") });
        var root = await T.Start();
        var diagram = T.NewView(root, DiagramKindsTests.Bdd);
        Main.OpenForm(diagram);
        Dispatcher.UIThread.RunJobs();
        var vm = (ModelingDesignViewModel)Main.FindCanvasFormBy(diagram.Id);
        DiagramKindsTests.Draw(vm, "模块", _ => Array.Empty<IElement>());
        var at = vm.CurrentCanvas.TranslatePoint(new Point(300, 200), T.window)!.Value;
        T.window.MouseMove(at);
        AvaloniaHeadlessPlatform.ForceRenderTimerTick();
        Dispatcher.UIThread.RunJobs();
        T.window.MouseDown(at, MouseButton.Left);
        T.window.MouseUp(at, MouseButton.Left);
        Dispatcher.UIThread.RunJobs();
        var shape = vm.CurrentCanvas.GetAllElement().Single(e => e.TypeID == "Block");
        Assert.True(shape.TryGetDataItem(out DataItem block));
        return (diagram, shape, block);
    }

    /// <summary>保存, 关闭, 打开 of the file, and the diagram opened again.</summary>
    private static async Task Reopen(DataItem diagram)
    {
        new MenuViewModel().SaveCommand.Execute().Subscribe();
        string path = DataStorageService.Instance().ModzipPath;
        Assert.True(await GlobalInterfaceController.Instance().MainFuncOperate.CloseProject(true));
        ProductTreeServiceProxyer.Instance().ClearTreeNode();
        Assert.True(DataStorageService.Instance().OpenProject(path));
        ProductTreeServiceProxyer.Instance().LoadTreeData(new List<MTreeNodeEntity>(), "");
        Main.OpenForm(diagram);
        Dispatcher.UIThread.RunJobs();
    }

    /// <summary>The value of the literal the item's property (lowerValue, upperValue) names.</summary>
    private static string Literal(DataItem item, string key) =>
        SingleApp.Instance().CurrentWork.TryGetDataItem(Row(key).Value?.ToString(), out var literal) && literal.TryGetDataProperty("value", out DataProperty value) ? value.Value : null!;

    /// <summary>
    /// A block's value v and proxy port p1: v › 多重性 0..* with Enter, then 1..3; p1 › 是否派生 true and 是否服务 false with Enter.
    /// The grid commits each without an exception, lower/upper hold the bounds and lowerValue/upperValue the literals,
    /// no literal is left from the first edit, p1's line shows no {联合}, and the bounds are kept after 保存, 打开.
    /// </summary>
    [AvaloniaFact]
    public async Task Multiplicity_and_flags_committed_with_Enter_in_the_docked_grid_are_stored_where_they_belong()
    {
        var (diagram, shape, block) = await Studio();
        var v = T.Create(block, "值属性");
        var p1 = T.Create(block, "代理端口");
        Enter(v, "multiplicity", "0..*");
        Assert.Equal("值属性[0..*]", Label(v));
        Assert.Equal("值属性[0..*]", Line(diagram, shape.ID, v));
        Assert.Equal(("0", "-1"), (Row("lower").Value, Row("upper").Value));
        Assert.Equal(("0", "*"), (Literal(v, "lowerValue"), Literal(v, "upperValue")));
        Enter(v, "multiplicity", "1..3");
        Assert.Equal("值属性[1..3]", Line(diagram, shape.ID, v));
        Assert.True(SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(v.Id, out List<DataItem>? literals));
        Assert.Equal(new[] { Row("lowerValue").Value, Row("upperValue").Value }.OrderBy(id => id), literals!.Select(l => (object)l.Id).OrderBy(id => id));

        Enter(p1, "isDerived", "true");
        Assert.Equal("/代理端口[1]", Line(diagram, shape.ID, p1));
        Assert.Equal("true", Row("isDerived").DisplayValue.Single().Text);
        var grid = Enter(p1, "isService", "false");
        Assert.Equal("isService", ((GridEditor)grid.SelectedItem).Key);

        await Reopen(diagram);
        Assert.True(SingleApp.Instance().CurrentWork.TryGetDataItem(v.Id, out var saved));
        Assert.True(saved!.TryGetDataProperty("lower", out DataProperty lower));
        Assert.True(saved.TryGetDataProperty("upper", out DataProperty upper));
        Assert.Equal(("0", "-1"), (lower.Value, upper.Value));
        await GlobalInterfaceController.Instance().MainFuncOperate.CloseProject(true);
    }

    /// <summary>
    /// An operation with a parameter: the parameter's 名称 speed with Enter, its 类型 Real, its 方向 return with Enter: the
    /// operation's tree label and its line on the block follow each at once, and the line is kept after 保存, 打开.
    /// </summary>
    [AvaloniaFact]
    public async Task A_parameter_edit_shows_in_its_operation_label_and_line()
    {
        var (diagram, shape, block) = await Studio();
        var operation = T.Create(block, "操作");
        var parameter = T.Create(operation, "参数");
        Enter(parameter, "name", "speed");
        Assert.Equal("操作(speed[1])", Label(operation));
        Assert.Equal("操作(speed[1])", Line(diagram, shape.ID, operation));
        Row("type").Value = SysmlReal;
        Assert.Equal("操作(speed:Real[1])", Label(operation));
        Assert.Equal("操作(speed:Real[1])", Line(diagram, shape.ID, operation));
        var grid = Enter(parameter, "direction", "return");
        Assert.Equal("direction", ((GridEditor)grid.SelectedItem).Key);
        Assert.Equal("操作()", Label(operation));
        Assert.Equal("操作()", Line(diagram, shape.ID, operation));

        await Reopen(diagram);
        Assert.Equal("操作()", Line(diagram, shape.ID, operation));
        await GlobalInterfaceController.Instance().MainFuncOperate.CloseProject(true);
    }
}
