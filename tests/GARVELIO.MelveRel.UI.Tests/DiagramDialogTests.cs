/*
 * Checks that the related-elements dialog's view model turns the chosen display strings into
 * direction, scope and depth enums. Also checks that the create menu for more than one selected
 * node has its header but no items. Each test builds a fresh view model or calls the generator
 * instance directly, so none of them needs a project or window setup.
 */
using Avalonia.Headless.XUnit;
using GARVELIO.MelveRel.UI.MenuGenerator;
using GARVELIO.MelveRel.UI.ViewModels;
using MelveRel.AppFrame.Interface;
using Xunit;

namespace GARVELIO.MelveRel.UI.Tests;

public class DiagramDialogTests
{
    [AvaloniaTheory]
    [InlineData("入向", ExpandRelation.Incoming)]
    [InlineData("出向", ExpandRelation.Outgoing)]
    [InlineData("双向", ExpandRelation.Both)]
    public void Related_elements_dialog_maps_the_chosen_direction(string text, ExpandRelation expected)
    {
        // The text is set through the object initializer and the mapped enum is read straight
        // back, so the mapping is done when the value is set or when it is read.
        var vm = new DisplayRelateElementViewModel { SelectedRelation = text };
        Assert.Equal(expected, vm.ExpandRelationItem);
    }

    [AvaloniaFact]
    public void Related_elements_dialog_searches_a_package_only_when_chosen()
    {
        var vm = new DisplayRelateElementViewModel();
        // Before any choice is made the scope is the whole project; setting the string "包"
        // switches it to Package.
        Assert.Equal(FindScope.WholeProject, vm.Scope);
        vm.SelectedScope = "包";
        Assert.Equal(FindScope.Package, vm.Scope);
    }

    [AvaloniaFact]
    public void Indefinite_depth_disables_the_depth_number()
    {
        var vm = new DisplayRelateElementViewModel();
        Assert.Equal(FindDepth.Definite, vm.Depth);
        Assert.True(vm.IsNumUpDownEnable);

        // Choosing the string "不确定" changes the depth and also turns off the number input.
        vm.SelectedDepth = "不确定";

        Assert.Equal(FindDepth.Indefinite, vm.Depth);
        Assert.False(vm.IsNumUpDownEnable);
    }

    [AvaloniaFact]
    public void Menu_for_several_nodes_offers_no_creation_entries()
    {
        // Two items with the same SchemaId. With more than one node the create menu keeps its
        // header "新建元素" but gets no entries.
        var datas = new[] { new DataItem { Id = "a", SchemaId = "Class" }, new DataItem { Id = "b", SchemaId = "Class" } };

        var menu = MenuGenerator.MenuGenerator.Instance().GetMenuItemBy(MenuType.Create, datas);

        Assert.Equal("新建元素", menu.Header);
        Assert.Empty(menu.Items);
    }
}
