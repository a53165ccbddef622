/*
 * Exercises the 属性 form's 特性 and 关系 pages and the docked property grid. Form opens the form from
 * the tree menu and selects a group, Press runs a button's bound command as a click would, and
 * Rows reads the attribute grid's ids in order. Two static lists gather the context menus and
 * windows opened after a test adds its class handler, and the tests take the newest match from
 * them. Label reads an element's name as the central tree shows it, and the undo test compares it
 * after each step.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Threading;
using Avalonia.VisualTree;
using GARVELIO.MelveRel.App.ViewModels;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.Property.Editors;
using GARVELIO.MelveRel.Property.PropertyGroups.PropertyViewModels;
using GARVELIO.MelveRel.Property.PropertyGroups.PropertyViews;
using GARVELIO.MelveRel.Property.ViewModels;
using GARVELIO.MelveRel.Property.Views;
using GARVELIO.MelveRel.PubControl.Views;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Xunit;
using T = GARVELIO.MelveRel.App.Tests.TreeTablesAndChartsTests;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>The 属性 form's 特性 › 创建 shows its row at once, 关系's 创建出向/入向关系 make relations of their direction,
/// and 撤销/恢复 of a 默认值 keep the property's tree label in step.</summary>
public class PropertyFormAttributesAndRelationsTests
{
    /// <summary>
    /// Type id given to the focal property's type row in the undo test.
    /// </summary>
    private const string SysmlReal = "5eca90b6-09a5-0d98-49fe-b11656942fe2";
    /// <summary>
    /// Windows opened after the relation test registers its handler; the list is never cleared, so
    /// lookups take the last visible match.
    /// </summary>
    private static readonly List<Window> opened = new();
    /// <summary>
    /// Context menus opened after the attribute test registers its handler; the menu that 创建 pops
    /// up is the last one.
    /// </summary>
    private static readonly List<ContextMenu> menus = new();
    /// <summary>
    /// Casts the frame's property interface to the container view model to reach its docked
    /// property tab.
    /// </summary>
    private static PropertyContainerViewModel Panel => (PropertyContainerViewModel)GlobalInterfaceController.Instance().PropertyOperate;
    /// <summary>
    /// Single over the central tree's list throws if the item has no node or has several.
    /// </summary>
    private static string Label(DataItem item) => ProductTreeServiceProxyer.Instance().GetTreeListAllDataSource("Central").Single(o => o.DataId == item.Id).Name;

    /// <summary>The element's tree menu 属性, the group picked in its form.</summary>
    private static async Task<PropertyGroupView> Form(DataItem item, string group)
    {
        T.MenuOf(item, "属性").Command!.Execute(null);
        var form = await DependencyMatrixTests.Dialog<PropertyGroupView>();
        Dispatcher.UIThread.RunJobs();
        form.ViewModel!.CurrentViewModel.SelectedPropertyItem = form.ViewModel.CurrentViewModel.PropertyGroups.Single(g => g.Caption == group);
        Dispatcher.UIThread.RunJobs();
        return form;
    }

    /// <summary>The button pressed: its bound command run with its parameter.</summary>
    private static void Press(Button button)
    {
        // CanExecute is asserted first, so a disabled button fails the test instead of running
        // anyway.
        Assert.True(button.Command!.CanExecute(button.CommandParameter));
        button.Command.Execute(button.CommandParameter);
        Dispatcher.UIThread.RunJobs();
    }

    /// <summary>
    /// Ids in the grid source's order, which is the order the rows are shown in.
    /// </summary>
    private static string[] Rows(PropertyGroupView form) =>
        ((UcAttributesViewModel)form.GetVisualDescendants().OfType<UcAttributesView>().Single().DataContext!).DataGridDataSource.SourceCollection.Cast<GroupAttributeEntity>().Select(r => r.DataId).ToArray();

    /// <summary>Pump › 属性 › 特性 › 创建 › 值属性, then › 部件属性: each row shows at once, and both after reopening the form.</summary>
    [AvaloniaFact]
    public async Task Attributes_create_shows_each_new_row_at_once()
    {
        // The DataGrid's Fluent theme is added to the app styles, so the attribute grid has its
        // templates under the headless platform.
        Application.Current!.Styles.Add(new StyleInclude(new Uri("avares://GARVELIO.MelveRel.App.Tests/")) { Source = new Uri("avares://Avalonia.Controls.DataGrid/Themes/Fluent.xaml") });
        MenuBase.OpenedEvent.AddClassHandler<ContextMenu>((m, _) => menus.Add(m));
        var pump = T.Create(await T.Start(), "模块");
        var form = await Form(pump, PropertyGroupConst.Attributes);
        var made = new List<string>();
        foreach (var kind in new[] { "值属性", "部件属性" })
        {
            Press(form.GetVisualDescendants().OfType<UcAttributesView>().Single().GetVisualDescendants().OfType<Button>().Single(b => b.Content as string == "创建"));
            // Runs the menu item for this kind of attribute.
            menus.Last().Items.OfType<MenuItem>().Single(m => m.Header as string == kind).Command!.Execute(null);
            Dispatcher.UIThread.RunJobs();
            Assert.True(SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(pump.Id, out List<DataItem> owned));
            // The one child not yet in made is the new attribute; Single fails if 创建 made none or
            // more than one.
            made.Add(Assert.Single(owned, o => !made.Contains(o.Id)).Id);
            // After each create, the open grid must already list every attribute made, in order,
            // without reopening.
            Assert.Equal(made, Rows(form));
        }
        form.Close();
        // The reopened form must list the same attributes in the same order.
        Assert.Equal(made, Rows(await Form(pump, PropertyGroupConst.Attributes)));
    }

    /// <summary>Motor specializes Pump, which owns head: 删除 on head's inherited row in Motor › 属性 › 特性 leaves head in Pump.</summary>
    [AvaloniaFact]
    public async Task Attributes_delete_leaves_an_inherited_attribute_with_its_general_block()
    {
        var root = await T.Start();
        var pump = T.Create(root, "模块");
        var head = T.Create(pump, "值属性");
        var motor = T.Create(root, "模块");
        // A generalization from motor to pump, owned by motor, makes pump the general block, so
        // head appears in motor's 特性 as an inherited row.
        DataCreationService.GetService<IRelationalDataCreation>("Generalization".ToSchemaId()).CreateNew(motor.Id, motor.Id, pump.Id);
        var form = await Form(motor, PropertyGroupConst.Attributes);
        var vm = (UcAttributesViewModel)form.GetVisualDescendants().OfType<UcAttributesView>().Single().DataContext!;
        // The inherited head row is selected, so 删除 acts on it.
        vm.SelectedDataModel = vm.DataGridDataSource.SourceCollection.Cast<GroupAttributeEntity>().Single(r => r.DataId == head.Id);

        Press(form.GetVisualDescendants().OfType<UcAttributesView>().Single().GetVisualDescendants().OfType<Button>().Single(b => b.Content as string == "删除"));

        Assert.True(SingleApp.Instance().CurrentWork.TryGetDataItem(head.Id, out DataItem kept));
        // Head still exists and is still owned by pump.
        Assert.Equal(pump.Id, kept.OwnerId);
    }

    /// <summary>Pump › 属性 › 关系: 创建出向关系 › 依赖 › Motor makes Pump → Motor, 创建入向关系 › 依赖 › Motor makes Motor → Pump.</summary>
    [AvaloniaFact]
    public async Task Relation_buttons_make_relations_of_their_direction()
    {
        Window.WindowOpenedEvent.AddClassHandler<Window>((w, _) => opened.Add(w));
        var root = await T.Start();
        var pump = T.Create(root, "模块");
        var motor = T.Create(root, "模块");
        var view = (await Form(pump, PropertyGroupConst.Relation)).GetVisualDescendants().OfType<UcRelationView>().Single();
        // Each tuple holds a button name, the dialog title and the expected source and target;
        // motor is picked both times, so only the direction differs.
        foreach (var (button, title, source, target) in new[] { ("btn_Out", "新建出向关系", pump, motor), ("btn_In", "新建入向关系", motor, pump) })
        {
            Press(view.FindControl<Button>(button)!);
            // The newest visible CreateMenuView is the one this press opened; earlier ones stay in
            // the list.
            var kinds = opened.OfType<CreateMenuView>().Last(w => w.IsVisible);
            Assert.Equal(title, kinds.ViewModel!.Title);
            // The 依赖 radio button is found through its ToolBarButtonExt data context, and Click is
            // raised on it.
            kinds.GetVisualDescendants().OfType<RadioButton>().Single(r => ((ToolBarButtonExt)r.DataContext!).Btn.Name == "依赖").RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            var pick = await DependencyMatrixTests.Dialog<ProjectTreeSingleSelectionView>();
            await SimulationMenusTests.Until(() => pick.ViewModel!.TreeDataSource.Any());
            pick.ViewModel!.SelectedEntity = pick.ViewModel.TreeDataSource.SelectMany(n => n.SubNodes).Single(n => n.DataId == motor.Id);
            DependencyMatrixTests.Click(pick, "确定");
            Dispatcher.UIThread.RunJobs();
            // Exactly one relation must start at the expected source, and it must end at the
            // expected target.
            Assert.True(SingleApp.Instance().CurrentWork.TryGetDataItemBySource(source.Id, out List<DataItem> made));
            Assert.Equal(target.Id, Assert.Single(made).TargetId);
        }
    }

    /// <summary>Lens › focal : Real, 默认值 9 then 1.25 in the docked grid: 撤销 shows = 9 in its tree label, 恢复 = 1.25.</summary>
    [AvaloniaFact]
    public async Task Undo_and_redo_of_a_default_value_keep_the_tree_label_in_step()
    {
        // A value property inside a fresh block; its Value is set directly so its tree label
        // starts with focal.
        var focal = T.Create(T.Create(await T.Start(), "模块"), "值属性");
        focal.Value = "focal";
        ((IPropertyOperate)Panel).ShowProperty(focal);
        Dispatcher.UIThread.RunJobs();
        // Each call searches the grid's current data source for the row with this key.
        GridEditor Row(string key) => Panel.PropertyTab.DataSource.Cast<GridEditor>().Single(r => r.Key == key);
        // The type is set before the default values, and 9 then 1.25 gives the undo two separate
        // edits to step through.
        Row("type").Value = SysmlReal;
        Row("defaultValue").Value = "9";
        Row("defaultValue").Value = "1.25";
        // The label's tail holds [1] and the latest default value.
        Assert.EndsWith("[1] = 1.25", Label(focal));
        var menu = new MenuViewModel();
        // A single undo steps back only the last edit, from 1.25 to 9.
        menu.UndoCommand.Execute().Subscribe();
        Dispatcher.UIThread.RunJobs();
        Assert.EndsWith("[1] = 9", Label(focal));
        // Redo reapplies 1.25.
        menu.RedoCommand.Execute().Subscribe();
        Dispatcher.UIThread.RunJobs();
        Assert.EndsWith("[1] = 1.25", Label(focal));
    }
}
