/*
 * Opens the property form from a tree node's 属性 menu and drives its 槽 tab. Form runs the menu
 * command, waits for the dialog and drains the dispatcher, so the groups exist before a test reads
 * them. The slot test builds a car block with a part typed by an engine block, plus one instance
 * for each block. It then creates a slot on the car instance through the tab and the instance
 * picker, and follows the chain from instance to slot to value to that value's instance property.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.Property.PropertyGroups.PropertyViews;
using GARVELIO.MelveRel.Property.Views;
using GARVELIO.MelveRel.PubControl.Views;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Xunit;
using T = GARVELIO.MelveRel.App.Tests.TreeTablesAndChartsTests;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>The tree's 属性 opens the property form; its 槽 tab gives a block-typed slot an instance value.</summary>
public class PropertyFormAndSlotTabTests
{
    /// <summary>属性 on the element's tree node; the form it opens, owned by the main window.</summary>
    private static async Task<PropertyGroupView> Form(DataItem item)
    {
        T.MenuOf(item, "属性").Command!.Execute(null);
        var form = await DependencyMatrixTests.Dialog<PropertyGroupView>();
        Dispatcher.UIThread.RunJobs();
        return form;
    }

    [AvaloniaFact]
    public async Task Property_on_a_tree_node_opens_the_form_titled_by_the_element_with_its_groups()
    {
        var root = await T.Start();
        var block = T.Create(root, "模块");
        var form = await Form(block);
        // The form's title is the element's value followed by 属性.
        Assert.Equal(block.Value + "属性", form.Title);
        Assert.Contains(form.ViewModel!.CurrentViewModel.PropertyGroups, g => g.Caption == PropertyGroupConst.Attributes);
    }

    [AvaloniaFact]
    public async Task The_slot_tab_gives_a_slot_typed_by_a_block_the_instance_picked()
    {
        var root = await T.Start();
        var car = T.Create(root, "模块");
        var engine = T.Create(root, "模块");
        var part = T.Create(car, "部件属性");
        // The part is typed by the engine block, so its slot takes an engine instance.
        ValidationRunTests.SetProperty(part, "type", engine.Id);
        var instances = new[] { car, engine }.Select(c =>
        {
            // Instances are made through the creation service under root, and each is classified
            // by one block: instances[0] by the car, instances[1] by the engine.
            var i = DataCreationService.GetService<INonRelationalDataCreation>("c.InstanceSpecification").CreateNew(root.Id);
            ValidationRunTests.SetProperty(i, "classifier", c.Id);
            return i;
        }).ToArray();

        // The car instance's form, 槽, the part picked, 创建槽, the engine instance picked, 确定.
        var form = await Form(instances[0]);
        var groups = form.ViewModel!.CurrentViewModel;
        // Selecting the 槽 group swaps the form's page, and RunJobs lets UcSlotTabView appear
        // before it is looked up.
        groups.SelectedPropertyItem = groups.PropertyGroups.Single(g => g.Caption == PropertyGroupConst.Slot);
        Dispatcher.UIThread.RunJobs();
        var tab = form.GetVisualDescendants().OfType<UcSlotTabView>().Single();
        // The part's row is taken from the list's own ItemsSource, so the selected item is an
        // object the list holds.
        tab.FindControl<ListBox>("ListBox_PropertyData")!.SelectedItem = ((IEnumerable<MTreeNodeEntity>)tab.FindControl<ListBox>("ListBox_PropertyData")!.ItemsSource!).Single(n => n.DataId == part.Id);
        tab.FindControl<Button>("btn_CreateSlot")!.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        var pick = await DependencyMatrixTests.Dialog<ProjectTreeSingleSelectionView>();
        await SimulationMenusTests.Until(() => pick.ViewModel!.TreeDataSource.Any());
        // Instances sit one level below the picker's top nodes.
        pick.ViewModel!.SelectedEntity = pick.ViewModel.TreeDataSource.SelectMany(n => n.SubNodes).Single(n => n.DataId == instances[1].Id);
        DependencyMatrixTests.Click(pick, "确定");

        // The slot is written after the dialog closes, so the test waits until the car instance
        // owns a child.
        await SimulationMenusTests.Until(() => SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(instances[0].Id, out List<DataItem>? s) && s!.Count > 0);
        Assert.True(SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(instances[0].Id, out List<DataItem>? slots));
        // There must be exactly one slot with exactly one value under it, and that value's
        // instance property must hold the engine instance's id.
        Assert.True(SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(Assert.Single(slots!).Id, out List<DataItem>? values));
        Assert.True(SingleApp.Instance().CurrentWork.TryGetDataProperty(Assert.Single(values!), "instance", out var picked) && picked.Value == instances[1].Id);
    }
}
