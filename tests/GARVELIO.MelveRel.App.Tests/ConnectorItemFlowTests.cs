using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using GARVELIO.MelveRel.App.ViewModels;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Property.Editors;
using GARVELIO.MelveRel.Property.PropertyGroups.PropertyViewModels;
using GARVELIO.MelveRel.Property.PropertyGroups.PropertyViews;
using GARVELIO.MelveRel.Property.ViewModels;
using GARVELIO.MelveRel.Property.Views;
using GARVELIO.MelveRel.PubControl.Views;
using GARVELIO.MelveRel.UI.DiagramModeling;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using Xunit;
using T = GARVELIO.MelveRel.App.Tests.TreeTablesAndChartsTests;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>A connector's 属性 › 传输对象流 enables 创建 between block-typed parts, and its 创建/删除 show on the line at once.</summary>
public class ConnectorItemFlowTests
{
    private static MainViewModel Main => (MainViewModel)GlobalInterfaceController.Instance().MainViewOperate;
    private static PropertyContainerViewModel Panel => (PropertyContainerViewModel)GlobalInterfaceController.Instance().PropertyOperate;

    /// <summary>The part dragged from the model tree onto the open diagram at the point.</summary>
    internal static IElement Drop(ModelingDesignViewModel vm, DataItem part, Point at)
    {
        var data = new DataObject();
        data.Set(DataFormats.Text, System.Text.Json.JsonSerializer.Serialize(new List<MTreeNodeEntity> { new() { DataId = part.Id, KindID = part.SchemaId, Name = part.Value } }));
        var canvas = vm.CurrentCanvas;
        canvas.OnDragOver(canvas, new DragEventArgs(DragDrop.DragOverEvent, data, canvas, at, KeyModifiers.None));
        canvas.OnDrop(canvas, new DragEventArgs(DragDrop.DropEvent, data, canvas, at, KeyModifiers.None));
        Dispatcher.UIThread.RunJobs();
        return vm.CurrentCanvas.GetAllElement().Single(e => e.TryGetDataItem(out DataItem d) && d.Id == part.Id);
    }

    /// <summary>The connector's 属性 form at 传输对象流, its 创建 and 删除 buttons.</summary>
    private static async Task<(PropertyGroupView Form, Button Create, Button Delete)> Flows(DataItem connector)
    {
        Main.OpenPropertyForm(connector);
        var form = await DependencyMatrixTests.Dialog<PropertyGroupView>();
        Dispatcher.UIThread.RunJobs();
        form.ViewModel!.CurrentViewModel.SelectedPropertyItem = form.ViewModel.CurrentViewModel.PropertyGroups.Single(g => g.Caption == PropertyGroupConst.ItemFlow);
        Dispatcher.UIThread.RunJobs();
        var buttons = form.GetVisualDescendants().OfType<UcItemFlowView>().Single().GetVisualDescendants().OfType<Button>().ToList();
        return (form, buttons.Single(b => b.Content as string == "创建"), buttons.Single(b => b.Content as string == "删除"));
    }

    private static string Texts(IElement line) => string.Join("|", ((ITextOper)line).GetAllTextMeta().Select(t => t.FullText));

    /// <summary>
    /// Car's 内部模块图 with its parts engine and wheel, each typed by a block, dragged from the tree and joined by a 连接器: 传输对象流 › 创建 is enabled; Fuel, then Air,
    /// made from it are both listed and shown on the line; 删除 of Fuel's row takes Fuel off the line and leaves Air.
    /// A connector from wheel to the untyped part spare keeps 创建 greyed.
    /// </summary>
    [AvaloniaFact]
    public async Task Flows_are_made_between_block_typed_parts_and_deleted_from_the_line()
    {
        Application.Current!.Styles.Add(new Dock.Avalonia.Themes.Fluent.DockFluentTheme());
        var root = await T.Start();
        var signals = new[] { "Fuel", "Air" }.Select(name => { var s = T.Create(root, "信号"); s.Value = name; return s; }).ToArray();
        var car = T.Create(root, "模块");
        var diagram = T.NewView(car, SysMLDiagramingConst.SysMLIBDDiagram);
        var parts = new[] { "engine", "wheel", "spare" }.Select(name =>
        {
            var part = T.Create(car, "部件属性");
            part.Value = name;
            if (name != "spare") Panel.PropertyTab.DataSource.Cast<GridEditor>().Single(r => r.Key == "type").Value = T.Create(root, "模块").Id;
            return part;
        }).ToArray();
        Main.OpenForm(diagram);
        Dispatcher.UIThread.RunJobs();
        var vm = (ModelingDesignViewModel)Main.FindCanvasFormBy(diagram.Id);
        var shapes = parts.Select((p, i) => Drop(vm, p, new Point(150 + 180 * i, 250))).ToArray();
        Assert.True(DiagramKindsTests.Connect(vm, "连接器", shapes[1], shapes[2]).TryGetDataItem(out DataItem untyped));
        var line = DiagramKindsTests.Connect(vm, "连接器", shapes[0], shapes[1]);
        Assert.True(line.TryGetDataItem(out DataItem connector));

        // 创建 › 传送信息 (the dialog's picker result) › 确定, for Fuel and then Air.
        var (form, create, delete) = await Flows(connector);
        foreach (var signal in signals)
        {
            Assert.True(create.Command!.CanExecute(null));
            create.Command.Execute(null);
            var dialog = await DependencyMatrixTests.Dialog<ItemFlowEditView>();
            dialog.ViewModel!.ConveyedInformation = signal.Id;
            DependencyMatrixTests.Click(dialog, "确定");
            Dispatcher.UIThread.RunJobs();
        }
        Assert.Contains("Fuel", Texts(line));
        Assert.Contains("Air", Texts(line));
        form.Close();
        (form, create, delete) = await Flows(connector);
        var table = ((UcItemFlowViewModel)form.GetVisualDescendants().OfType<UcItemFlowView>().Single().DataContext!).BaseTable;
        Assert.Equal(signals.Select(s => s.Id), table.GetAllTableRows().Select(r => r.Tag.ToString()));

        // 删除 with no row selected changes nothing; with Fuel's row selected it takes Fuel off the line.
        delete.Command!.Execute(null);
        Dispatcher.UIThread.RunJobs();
        Assert.Equal(2, table.GetAllTableRows().Count);
        table.SelectedRow = table.GetAllTableRows().Single(r => r.Tag.ToString() == signals[0].Id);
        delete.Command.Execute(null);
        Dispatcher.UIThread.RunJobs();
        Assert.DoesNotContain("Fuel", Texts(line));
        Assert.Contains("Air", Texts(line));
        form.Close();

        // The connector to the untyped spare keeps 创建 greyed.
        Assert.False((await Flows(untyped)).Create.Command!.CanExecute(null));
    }
}
