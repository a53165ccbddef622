using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Threading;
using GARVELIO.MelveRel.App.ViewModels;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.Property.Editors;
using GARVELIO.MelveRel.PubControl.Views;
using GARVELIO.MelveRel.UI.ViewModels;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Xunit;
using T = GARVELIO.MelveRel.App.Tests.TreeTablesAndChartsTests;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>新建视图 > 定制表格 > 实例表, with a row type picked, lists its instances; its slot cells create the values.</summary>
public class InstanceTableTests
{
    private const string InstanceTable = "08d914e5-1bd4-4fe7-8849-bbdd91c6b700";
    private const string Integer = "f9739d2e-8103-52ef-ac5f-de7689090328";
    private static MainViewModel Main => (MainViewModel)GlobalInterfaceController.Instance().MainViewOperate;

    /// <summary>Block Car (doors : Integer, color : Color (Red, Blue), engine : Engine), two instances of Car and one of Engine, and an 实例表 of the root open with Car picked as its row type and 刷新 clicked.</summary>
    internal static async Task<(TableViewModel Vm, DataItem Table, DataItem[] Cars, DataItem Doors, DataItem Color, DataItem Engine, DataItem E1)> Studio()
    {
        var root = await T.Start();
        var car = T.Create(root, "模块");
        var doors = T.Create(car, "值属性");
        ValidationRunTests.SetProperty(doors, "type", Integer);
        var color = T.Create(car, "值属性");
        var colors = T.Create(root, "枚举");
        T.Create(colors, "枚举文字");
        T.Create(colors, "枚举文字").Value = "Blue";
        ValidationRunTests.SetProperty(color, "type", colors.Id);
        var engine = T.Create(car, "部件属性");
        var engineBlock = T.Create(root, "模块");
        ValidationRunTests.SetProperty(engine, "type", engineBlock.Id);
        var instances = new[] { car, car, engineBlock }.Select(c =>
        {
            var i = DataCreationService.GetService<INonRelationalDataCreation>("c.InstanceSpecification").CreateNew(root.Id);
            ValidationRunTests.SetProperty(i, "classifier", c.Id);
            return i;
        }).ToArray();
        var cars = instances[..2];
        var table = T.NewView(root, InstanceTable);
        Main.OpenForm(table);
        Dispatcher.UIThread.RunJobs();
        var vm = Assert.IsType<TableViewModel>(Main.TabContainer.FindBaseChildForm(table.Id));

        // 分类器 "...": Car added, 确定.
        vm.ElementTypeCommand.Execute().Subscribe();
        var pick = await DependencyMatrixTests.Dialog<ProjectTreeMultiSelectionView>();
        var tree = pick.ViewModel!.SingleSelectionVM;
        await SimulationMenusTests.Until(() => tree.TreeDataSource.Count > 0);
        tree.SelectedEntity = TreeListDataCacheService.Instance().TreeListAllDataSource.Single(n => n.DataId == car.Id);
        pick.ViewModel.AddCommand.Execute().Subscribe();
        DependencyMatrixTests.Click(pick, "确定");
        // 刷新: the table is regenerated for the row type (the load begun as it opened may have run before the pick).
        vm.RefreshCommand.Execute().Subscribe();
        await SimulationMenusTests.Until(() => vm.BaseTable.GetAllRows().Count == 2);
        return (vm, table, cars, doors, color, engine, instances[2]);
    }

    /// <summary>The instance's cell of the feature, begun editing (SysTreeTableView fills the editor as a cell is edited).</summary>
    internal static TableSlotValueEditor Cell(TableViewModel vm, DataItem instance, DataItem feature)
    {
        var editor = (TableSlotValueEditor)vm.BaseTable.GetAllTableRows().Single(r => r.DataId == instance.Id).SysCells
            .Single(c => c.Editor is TableSlotValueEditor e && (e.MainData.Id == feature.Id || SingleApp.Instance().CurrentWork.TryGetDataProperty(e.MainData, "definingFeature", out var f) && f.Value == feature.Id)).Editor!;
        editor.FillEditorContent(editor.Value);
        return editor;
    }

    [AvaloniaFact]
    public async Task An_instance_table_lists_the_instances_of_its_row_type_with_a_column_per_feature()
    {
        var (vm, table, cars, doors, color, _, _) = await Studio();
        Assert.Equal(cars.Select(c => c.Id).OrderBy(o => o), vm.BaseTable.GetAllRows().OrderBy(o => o));
        Assert.Contains(vm.BaseTable.Columns, c => c.Caption.StartsWith(doors.Value));
        Assert.Contains(vm.BaseTable.Columns, c => c.Caption.StartsWith(color.Value));
        // The row type picked is kept on the table (its 'classifier', read again as it opens).
        Assert.True(SingleApp.Instance().CurrentWork.TryGetDataProperty(table, "classifier", out var rowType)
            && SingleApp.Instance().CurrentWork.TryGetDataProperty(cars[0], "classifier", out var car) && rowType.Value == car.Value);
    }

    /// <summary>The second car given a slot that no feature links to (no createRef): its row is still built, a cell per column.</summary>
    [AvaloniaFact]
    public async Task A_slot_without_its_feature_leaves_the_instance_row_whole()
    {
        var (vm, _, cars, _, _, _, _) = await Studio();
        var slot = SingleApp.Instance().CurrentWork.CreateInstance("Slot".ToSchemaId(), cars[1].Id);
        Assert.True(SingleApp.Instance().CurrentWork.TryGetPackageOwner(cars[1].Id, out BusinessModel package));
        SingleApp.Instance().CurrentWork.AddNew(package.Id, slot);

        Assert.Equal(vm.BaseTable.Columns.Count, vm.BaseTable.GetSysRowByData(cars[1]).SysCells.Count);
    }

    [AvaloniaFact]
    public async Task Typing_a_number_and_picking_a_literal_in_the_slot_cells_create_the_slot_values()
    {
        var (vm, _, cars, doors, color, engine, e1) = await Studio();
        ((TextBox)Cell(vm, cars[0], doors).EditControl).Text = "4";
        var literals = (ComboBox)Cell(vm, cars[0], color).EditControl;
        literals.SelectedItem = literals.Items.OfType<CboItemEntity>().Single(i => i.Text == "Blue");
        Dispatcher.UIThread.RunJobs();
        // The engine cell's "...": the Engine instance picked, 确定.
        ((Grid)Cell(vm, cars[0], engine).EditControl).Children.OfType<Button>().Single().RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        var pick = await DependencyMatrixTests.Dialog<ProjectTreeSingleSelectionView>();
        await SimulationMenusTests.Until(() => pick.ViewModel!.TreeDataSource.Any());
        pick.ViewModel!.SelectedEntity = pick.ViewModel.TreeDataSource.SelectMany(n => n.SubNodes).Single(n => n.DataId == e1.Id);
        DependencyMatrixTests.Click(pick, "确定");
        await SimulationMenusTests.Until(() => SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(cars[0].Id, out List<DataItem>? s) && s!.Count == 3);

        Assert.True(SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(cars[0].Id, out List<DataItem>? slots));
        var values = slots!.Select(slot => SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(slot.Id, out List<DataItem>? v) ? Assert.Single(v!) : null).ToList();
        Assert.Equal(3, values.Count);
        Assert.Contains(values, v => SingleApp.Instance().CurrentWork.TryGetDataProperty(v!, "instance", out var picked) && picked.Value == e1.Id);
        Assert.Contains(values, v => SingleApp.Instance().CurrentWork.TryGetDataProperty(v!, "value", out var number) && number.Value == "4");
        Assert.Contains(values, v => SingleApp.Instance().CurrentWork.TryGetDataProperty(v!, "instance", out var blue)
            && SingleApp.Instance().CurrentWork.TryGetDataItem(blue.Value, out var literal) && literal!.Value == "Blue");
    }
}
