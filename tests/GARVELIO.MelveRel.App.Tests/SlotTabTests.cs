/*
 * Each test drives a headless studio. A project root comes from T.Start, elements are created
 * under it, and an instance's 属性 form is opened on its 插槽 tab, where setting selections and
 * raising Click events stand in for the user. SlotOf builds the shared car1 scene and returns the
 * tab with its new slot, and SlotTabAndTeamProjectTests reuses it. Results are read back from the
 * store through Work. RunJobs after UI steps lets bound updates land, and Until polls for changes
 * that finish later.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Threading;
using Avalonia.VisualTree;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.Property.Editors;
using GARVELIO.MelveRel.Property.PropertyGroups.PropertyViewModels;
using GARVELIO.MelveRel.Property.PropertyGroups.PropertyViews;
using GARVELIO.MelveRel.Property.Views;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Xunit;
using T = GARVELIO.MelveRel.App.Tests.TreeTablesAndChartsTests;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>The 插槽 tab writes the slot's value and an enumeration value's name; a row made by the 实例表's 新建 has its cell editors at once.</summary>
public class SlotTabTests
{
    private const string Integer = "f9739d2e-8103-52ef-ac5f-de7689090328";
    private static ICurrentService Work => SingleApp.Instance().CurrentWork;
    /// <summary>
    /// Yields null when the item has no property of that name, so a missing property fails an Equal
    /// against an id instead of throwing.
    /// </summary>
    private static string? Prop(DataItem item, string name) => Work.TryGetDataProperty(item, name, out var p) ? p.Value : null;
    /// <summary>
    /// An owner with no children gives an empty list, so Count checks read zero; indexing [0] on it
    /// would throw.
    /// </summary>
    private static List<DataItem> Children(DataItem owner) => Work.TryGetChildDataItemsByOwner(owner.Id, out List<DataItem>? c) ? c! : new();

    /// <summary>属性 on the instance: its form's 插槽 tab.</summary>
    private static async Task<UcSlotTabView> SlotTab(DataItem instance)
    {
        // The 属性 menu opens the property form as a dialog, which DependencyMatrixTests.Dialog
        // waits for.
        T.MenuOf(instance, "属性").Command!.Execute(null);
        var form = await DependencyMatrixTests.Dialog<PropertyGroupView>();
        Dispatcher.UIThread.RunJobs();
        // Choosing the group captioned PropertyGroupConst.Slot swaps the form's content; the
        // RunJobs before and after let the view model fill its groups and then render the tab, so
        // the Single search below finds exactly one UcSlotTabView.
        form.ViewModel!.CurrentViewModel.SelectedPropertyItem = form.ViewModel.CurrentViewModel.PropertyGroups.Single(g => g.Caption == PropertyGroupConst.Slot);
        Dispatcher.UIThread.RunJobs();
        return form.GetVisualDescendants().OfType<UcSlotTabView>().Single();
    }

    /// <summary>car1 : Car (doors : Integer, color : Color (Red, Blue)); car1's form on its 插槽 tab, the feature picked and 创建槽 pressed; the new slot.</summary>
    internal static async Task<(UcSlotTabView Tab, DataItem Slot)> SlotOf(bool color)
    {
        var root = await T.Start();
        var car = T.Create(root, "模块");
        var doors = T.Create(car, "值属性");
        // doors is typed by the Integer id, so its slot values are edited through the Integer key
        // filter's text box.
        ValidationRunTests.SetProperty(doors, "type", Integer);
        var feature = T.Create(car, "值属性");
        // color's type is an enumeration with two literals, Red then Blue; the first literal
        // becomes a new value's default.
        var colors = T.Create(root, "枚举");
        T.Create(colors, "枚举文字").Value = "Red";
        T.Create(colors, "枚举文字").Value = "Blue";
        ValidationRunTests.SetProperty(feature, "type", colors.Id);
        // car1 is made by the InstanceSpecification creation service and classified by car, so the
        // tab's list offers car's two features.
        var car1 = DataCreationService.GetService<INonRelationalDataCreation>("c.InstanceSpecification").CreateNew(root.Id);
        ValidationRunTests.SetProperty(car1, "classifier", car.Id);
        var tab = await SlotTab(car1);
        var list = tab.FindControl<ListBox>("ListBox_PropertyData")!;
        // color picks the enumeration-typed feature; otherwise doors is picked.
        list.SelectedItem = ((IEnumerable<MTreeNodeEntity>)list.ItemsSource!).Single(n => n.DataId == (color ? feature : doors).Id);
        tab.FindControl<Button>("btn_CreateSlot")!.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        // 创建槽 completes asynchronously; the wait ends once car1 holds one slot and that slot holds
        // its first value.
        await SimulationMenusTests.Until(() => Children(car1).Count == 1 && Children(Children(car1)[0]).Count == 1);
        return (tab, Children(car1)[0]);
    }

    [AvaloniaFact]
    public async Task Values_made_in_the_slot_tab_are_the_slot_s_value()
    {
        var (tab, slot) = await SlotOf(false);
        // With one value, the slot's value property is that value's id alone.
        Assert.Equal(Children(slot)[0].Id, Prop(slot, "value"));
        // 新增值 appends the second value's id.
        tab.FindControl<Button>("btn_AddSlotValue")!.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        await SimulationMenusTests.Until(() => Children(slot).Count == 2);
        // With two values the ids are joined by ";" in child order, for example "a;b".
        Assert.Equal(string.Join(";", Children(slot).Select(v => v.Id)), Prop(slot, "value"));
    }

    [AvaloniaFact]
    public async Task An_enumeration_value_picked_in_the_slot_tab_takes_the_literal_s_name()
    {
        // The studio's DataGrid theme, which the test app leaves out.
        Application.Current!.Styles.Add(new StyleInclude(new Uri("avares://GARVELIO.MelveRel.App.Tests/")) { Source = new Uri("avares://Avalonia.Controls.DataGrid/Themes/Fluent.xaml") });
        var (tab, slot) = await SlotOf(true);
        var value = Children(slot)[0];
        // The new value takes the first literal's name.
        Assert.Equal("Red", value.Value);
        // The value's cell edited: Blue picked in its box, the edit ended.
        var grid = tab.FindControl<DataGrid>("SlotValueDataGrid")!;
        grid.SelectedIndex = 0;
        // Row 0 and column 1, the value column, must be current before BeginEdit so that cell is
        // the one put in edit mode; RunJobs then lets its ComboBox template enter the visual tree.
        grid.CurrentColumn = grid.Columns[1];
        Assert.True(grid.BeginEdit());
        Dispatcher.UIThread.RunJobs();
        var box = grid.GetVisualDescendants().OfType<ComboBox>().Single();
        box.SelectedItem = "Blue";
        grid.CommitEdit();
        // No RunJobs follows the commit: the value's name is written within CommitEdit.
        Assert.Equal("Blue", value.Value);
    }

    [AvaloniaFact]
    public async Task A_row_made_by_New_in_the_instance_table_edits_its_slots_at_once()
    {
        var (vm, _, cars, doors, color, _, _) = await InstanceTableTests.Studio();
        // 新建 (TableView.btnCreate_Click): with one classifier the instance is made at once.
        vm.GetCreateContextMenu();
        // The new row is the only one whose DataId is not among the studio's cars.
        var row = vm.BaseTable.GetAllTableRows().Single(r => !cars.Any(c => c.Id == r.DataId));
        Assert.True(Work.TryGetDataItem(row.DataId, out var car3));
        ((TextBox)InstanceTableTests.Cell(vm, car3!, doors).EditControl).Text = "7";
        var literals = (ComboBox)InstanceTableTests.Cell(vm, car3!, color).EditControl;
        literals.SelectedItem = literals.Items.OfType<CboItemEntity>().Single(i => i.Text == "Blue");
        Dispatcher.UIThread.RunJobs();
        // Grandchildren: each slot of car3, then each slot's values.
        var values = Children(car3!).SelectMany(Children).ToList();
        Assert.Contains(values, v => Prop(v, "value") == "7");
        // An enumeration value refers to its literal by id in its instance property; the assertion
        // resolves it and checks the literal is Blue.
        Assert.Contains(values, v => Work.TryGetDataItem(Prop(v, "instance"), out var blue) && blue!.Value == "Blue");
    }

    [AvaloniaFact]
    public async Task A_value_typed_in_the_instance_table_shows_in_the_slot_tab()
    {
        var (vm, _, cars, doors, _, _, _) = await InstanceTableTests.Studio();
        ((TextBox)InstanceTableTests.Cell(vm, cars[0], doors).EditControl).Text = "4";
        var tab = await SlotTab(cars[0]);
        var list = tab.FindControl<ListBox>("ListBox_PropertyData")!;
        var slot = ((IEnumerable<MTreeNodeEntity>)list.ItemsSource!).Single(n => n.DataId == Children(cars[0])[0].Id);
        // The slot picked (again) in the tab's list, as its 值 list is read.
        string Shown() { list.SelectedItem = null; list.SelectedItem = slot; return Assert.Single((IEnumerable<SlotValueEntity>)tab.FindControl<DataGrid>("SlotValueDataGrid")!.ItemsSource!).DisplayValue; }
        Assert.Equal("4", Shown());
        ((TextBox)InstanceTableTests.Cell(vm, cars[0], doors).EditControl).Text = "7";
        Dispatcher.UIThread.RunJobs();
        Assert.Equal("7", Shown());
    }

    /// <summary>Two links' slots refer (SlotRef) to one instance's slot; deleting that slot deletes it and both links' slots.</summary>
    [AvaloniaFact]
    public async Task Deleting_a_slot_that_two_link_slots_refer_to_deletes_all_three()
    {
        var root = await T.Start();
        DataItem NewSlot()
        {
            // Each call makes an instance under root and a Slot owned by it, added under root.
            var instance = DataCreationService.GetService<INonRelationalDataCreation>("c.InstanceSpecification").CreateNew(root.Id);
            var slot = Work.CreateInstance("Slot".ToSchemaId(), instance.Id);
            Work.AddNew(root.Id, slot);
            return slot;
        }
        var slots = new[] { NewSlot(), NewSlot(), NewSlot() };
        foreach (var linkSlot in slots.Skip(1))
        {
            // Slots 1 and 2 each get a SlotRef relation whose target is slot 0.
            Work.AddNew(root.Id, new DataRelation { SourceId = linkSlot.Id, TargetId = slots[0].Id, RelationType = "SlotRef" });
        }

        // Only slot 0 is deleted; the two referring slots must go with it through their SlotRef
        // relations.
        ProductTreeServiceProxyer.Instance().DeleteTreeNode(slots[0]);

        Assert.All(slots, slot => Assert.False(Work.TryGetDataItem(slot.Id, out _)));
    }
}
