/*
 * Opens the 属性 form's table-backed groups and drives their buttons. Page opens the form, picks a
 * group, fails if any TextBlock starts with Not Found, and returns the UcCommonTableView's table
 * model. Ids, Select and Children read the rows, select a row through the view and list an owner's
 * children, so each step is checked in both the table and the model. Create presses 创建 and runs a
 * kind from the menu that press opens. The constraint test also saves, closes and reopens the
 * project.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using GARVELIO.MelveRel.App.ViewModels;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataCreation;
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

/// <summary>The 属性 form's 内部元素, 约束, 实例 and 信息传输 groups show their pages, whose buttons work.</summary>
public class PropertyFormGroupPagesTests
{
    /// <summary>属性 on the element's tree node, the group picked; the form and the group's table.</summary>
    private static async Task<(PropertyGroupView Form, BaseTableViewModel Table)> Page(DataItem item, string group)
    {
        T.MenuOf(item, "属性").Command!.Execute(null);
        var form = await DependencyMatrixTests.Dialog<PropertyGroupView>();
        Dispatcher.UIThread.RunJobs();
        form.ViewModel!.CurrentViewModel.SelectedPropertyItem = form.ViewModel.CurrentViewModel.PropertyGroups.Single(g => g.Caption == group);
        Dispatcher.UIThread.RunJobs();
        Assert.Empty(form.GetVisualDescendants().OfType<TextBlock>().Select(t => t.Text).Where(t => t?.StartsWith("Not Found") == true));
        return (form, (BaseTableViewModel)form.GetVisualDescendants().OfType<UcCommonTableView>().Single().DataContext!);
    }

    /// <summary>
    /// Row ids in table order.
    /// </summary>
    private static string[] Ids(BaseTableViewModel table) => table.GetAllRows().ToArray();

    /// <summary>The button clicked as the user does: its bound command run with its bound parameter.</summary>
    private static void Press(Window form, string text)
    {
        // Single throws if no button on the form, or more than one, carries the text.
        var button = form.GetVisualDescendants().OfType<Button>().Single(b => b.Content as string == text);
        Assert.True(button.Command!.CanExecute(button.CommandParameter), text);
        button.Command.Execute(button.CommandParameter);
        Dispatcher.UIThread.RunJobs();
    }

    /// <summary>创建, then the kind picked in the menu it opens under the button.</summary>
    private static void Create(Window form, string kind)
    {
        ContextMenu? menu = null;
        // The handler is registered only while the button is pressed, because the using disposes
        // it, so menus opened later don't overwrite the one caught here.
        using (ContextMenu.OpenedEvent.AddClassHandler<ContextMenu>((m, _) => menu = m))
            Press(form, "创建");
        menu!.Items.OfType<MenuItem>().Single(m => (string?)m.Header == kind).Command!.Execute(null);
        // The menu is closed after its item runs, so it is not left open for the next press.
        menu.Close();
        Dispatcher.UIThread.RunJobs();
    }

    /// <summary>
    /// Selects through the tree-table view, as a click would, using the row the table model finds
    /// for the id.
    /// </summary>
    private static void Select(Window form, BaseTableViewModel table, string id) =>
        form.GetVisualDescendants().OfType<SysTreeTableView>().Single().SelectedRow = table.FindSysRowById(id);

    /// <summary>
    /// Returns an empty array when the owner has no children.
    /// </summary>
    private static string[] Children(DataItem owner) =>
        SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(owner.Id, out List<DataItem> items) ? items.Select(i => i.Id).ToArray() : [];

    [AvaloniaFact]
    public async Task Inner_elements_lists_creates_and_deletes_instances_lists_the_classifier_s_and_conveyed_information_opens()
    {
        var root = await T.Start();
        var p1 = T.Create(root, "包");
        var pump = T.Create(p1, "模块");
        var motor = T.Create(p1, "模块");
        var instances = Enumerable.Range(0, 2).Select(_ =>
        {
            // Both instances are owned by p1 and classified by pump, so they are listed under p1
            // and on pump's 实例 page.
            var i = DataCreationService.GetService<INonRelationalDataCreation>("c.InstanceSpecification").CreateNew(p1.Id);
            ValidationRunTests.SetProperty(i, "classifier", pump.Id);
            return i;
        }).ToArray();

        // P1 › 内部元素: its elements; 删除 with no row selected removes nothing; 创建 › 类 and › 信号 add a row and
        // a child each; each selected and 删除 removes both.
        var (form, table) = await Page(p1, PropertyGroupConst.InnerElements);
        var listed = new[] { pump.Id, motor.Id, instances[0].Id, instances[1].Id };
        // The rows come in the order the elements were made.
        Assert.Equal(listed, Ids(table));
        Press(form, "删除");
        // 删除 with no row selected leaves all four rows.
        Assert.Equal(listed, Ids(table));
        Create(form, "类");
        Create(form, "信号");
        // The new rows are the table ids beyond the four listed, so their order comes from the
        // table.
        var made = Ids(table).Except(listed).ToArray();
        Assert.Equal(2, made.Length);
        // Compared sorted, so the model's child order doesn't matter, only that each new row is
        // also a child.
        Assert.Equal(Children(p1).Order(), listed.Concat(made).Order());
        foreach (var id in made)
        {
            Select(form, table, id);
            Press(form, "删除");
        }
        Assert.Equal(listed, Ids(table));
        Assert.Equal(listed.Order(), Children(p1).Order());
        form.Close();

        // Pump › 实例: both instances, classified by Pump.
        (form, table) = await Page(pump, PropertyGroupConst.Instances);
        Assert.Equal(instances.Select(i => i.Id), Ids(table));
        // The 分类器 column's key is found by its caption; each row's cell text, joined from its
        // display pieces, must equal pump's name.
        var classifier = table.Columns.Single(c => c.Caption == "分类器").Key;
        Assert.All(table.GetAllTableRows(), r => Assert.Equal(pump.Value, string.Concat(r.SysCells.Single(c => c.ColumnId == classifier).Editor.DisplayValue.Select(d => d.Text))));
        form.Close();

        // An information flow from Pump to Motor › 信息传输: its table with 创建 and 删除.
        var flow = DataCreationService.GetService<IRelationalDataCreation>("InformationFlow".ToSchemaId()).CreateNew(p1.Id, pump.Id, motor.Id);
        (form, _) = await Page(flow, PropertyGroupConst.ConveyedInformation);
        var buttons = form.GetVisualDescendants().OfType<Button>().Select(b => b.Content as string).ToList();
        Assert.Contains("创建", buttons);
        Assert.Contains("删除", buttons);
        form.Close();
    }

    [AvaloniaFact]
    public async Task Constraints_created_applied_and_unapplied_are_kept_after_reopening_the_form_and_the_project()
    {
        var root = await T.Start();
        var p1 = T.Create(root, "包");
        var pump = T.Create(p1, "模块");
        var motor = T.Create(p1, "模块");
        // Two constraints in p1 that constrain motor, not pump, so pump's 约束 page starts empty.
        var others = Enumerable.Range(0, 2).Select(_ =>
        {
            var c = ValidationRunTests.Create("Constraint", p1.Id);
            ValidationRunTests.SetProperty(c, "constrainedElement", motor.Id);
            return c.Id;
        }).ToArray();

        // Pump › 约束 › 创建 › 约束: a constraint of Pump's owner that constrains Pump.
        var (form, table) = await Page(pump, PropertyGroupConst.Constraints);
        Assert.Empty(Ids(table));
        Create(form, "约束");
        var made = Assert.Single(Ids(table));
        // The new constraint is owned by pump's owner, p1.
        Assert.Contains(made, Children(p1));
        // Its constrainedElement property must hold pump's id.
        Assert.True(SingleApp.Instance().CurrentWork.TryGetDataItem(made, out var constraint) && SingleApp.Instance().CurrentWork.TryGetDataProperty(constraint, "constrainedElement", out var constrained) && constrained.Value == pump.Id);

        // 应用: Motor's two constraints picked; 解除应用 with no row selected changes nothing, with the second selected
        // removes it.
        Press(form, "应用");
        var pick = await DependencyMatrixTests.Dialog<ProjectTreeMultiSelectionView>();
        var tree = pick.ViewModel!.SingleSelectionVM;
        // The picker tree fills later, so the test waits for it to have nodes.
        await SimulationMenusTests.Until(() => tree.TreeDataSource.Count > 0);
        foreach (var id in others)
        {
            // Each of motor's constraints is taken from the cache's full list, set as the picker's
            // selection and added with AddCommand before 确定.
            tree.SelectedEntity = TreeListDataCacheService.Instance().TreeListAllDataSource.Single(n => n.DataId == id);
            pick.ViewModel.AddCommand.Execute().Subscribe();
        }
        DependencyMatrixTests.Click(pick, "确定");
        // The applied rows appear after the dialog closes, so the test waits for three: the
        // created one and both others.
        await SimulationMenusTests.Until(() => Ids(table).Length == 3);
        Press(form, "解除应用");
        // 解除应用 with nothing selected leaves all three rows.
        Assert.Equal(3, Ids(table).Length);
        Select(form, table, others[1]);
        Press(form, "解除应用");
        var kept = new[] { made, others[0] };
        // Only others[1] is gone, and the remaining rows keep their order.
        Assert.Equal(kept, Ids(table));
        form.Close();

        // The form opened again; 保存, 关闭, 打开 and the form opened again.
        (form, table) = await Page(pump, PropertyGroupConst.Constraints);
        Assert.Equal(kept.Order(), Ids(table).Order());
        form.Close();
        // 保存 runs through the menu command, as the user would.
        new MenuViewModel().SaveCommand.Execute().Subscribe();
        string path = DataStorageService.Instance().ModzipPath;
        Assert.True(await GlobalInterfaceController.Instance().MainFuncOperate.CloseProject(true));
        // The tree is cleared before the reopen and reloaded after it, so T.MenuOf can find pump's
        // node in the reopened project.
        ProductTreeServiceProxyer.Instance().ClearTreeNode();
        Assert.True(DataStorageService.Instance().OpenProject(path));
        ProductTreeServiceProxyer.Instance().LoadTreeData(new List<MTreeNodeEntity>(), "");
        (form, table) = await Page(pump, PropertyGroupConst.Constraints);
        // The rows are compared sorted, so only which constraints remain is checked after the
        // reopen.
        Assert.Equal(kept.Order(), Ids(table).Order());
        form.Close();
        // The project was just saved and is unchanged, so this close needs no answer.
        await GlobalInterfaceController.Instance().MainFuncOperate.CloseProject(true);
    }
}
