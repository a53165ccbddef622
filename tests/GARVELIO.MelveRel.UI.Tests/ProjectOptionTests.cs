/*
 * Tests for the project options dialog, which edits default property values per toolbar item.
 * Options() seeds the process-wide work with a schema and a customization, and seeds the options
 * cache with the items Block and Actor. The view model reads these in InitUIData to build a tree
 * and, for the selected item, a property grid. Block's list deliberately holds an id the schema
 * lacks and a duplicate id. The tests check the filtering, the sorting and the write-back that
 * follow from that.
 */
using System.Collections.Generic;
using System.Linq;
using Avalonia.Headless.XUnit;
using GARVELIO.MelveRel.ConfigurationCache;
using GARVELIO.MelveRel.UI.ViewModels;
using GARVELIO.MelveRel.UI.Views;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.ResourceService;
using MelveRel.AppFrame.Interface;
using Xunit;

namespace GARVELIO.MelveRel.UI.Tests;

public class ProjectOptionTests
{
    /// <summary>
    /// A work whose schema knows the properties "name" and "visibility" (not "ghost"), and project
    /// options giving default values to Block and Actor.
    /// </summary>
    private static List<ToolBarDefaultValue> Options()
    {
        // ChangeSchema and ChangeCustomization are called on CurrentService, hence the cast of the
        // shared work.
        var work = (CurrentService)SingleApp.Instance().CurrentWork;
        var schemas = new SchemaModelItem();
        schemas.SchemaDatas.Add(new SchemaDataItem
        {
            Id = "po-Class", Name = "Class", NameAs = "Class",
            Properties = new List<SchemaPropertyItem>
            {
                new SchemaPropertyItem { Id = "po-name", Name = "name", NameAs = "Name", Description = "名称" },
                new SchemaPropertyItem { Id = "po-vis", Name = "visibility", NameAs = "Visibility", Description = "可见性" },
            }
        });
        work.ChangeSchema(schemas);
        work.ChangeCustomization(new CustomizationMode());
        // Block's defaults: "ghost" is no schema property, and "po-name" appears twice. The grid
        // shows Visibility=public and Name=Block1 only, while applying writes to both "po-name"
        // entries.
        var blockValues = new List<ToolBarDefaultValue>
        {
            new ToolBarDefaultValue { PropertyId = "po-vis", DefaultValue = "public" },
            new ToolBarDefaultValue { PropertyId = "ghost", DefaultValue = "x" },
            new ToolBarDefaultValue { PropertyId = "po-name", DefaultValue = "Block1" },
            new ToolBarDefaultValue { PropertyId = "po-name", DefaultValue = "again" },
        };
        // Actor has an empty list but still appears in the tree. Items are listed by name, so
        // Actor comes before Block even though it is declared second.
        ProjectOptionsCacheService.Instance().ProjectOptions.DefaultModelPropertiesItems = new List<DefaultModelPropertiesItem>
        {
            new DefaultModelPropertiesItem { Id = "block", Name = "Block", ToolBarDefaultValue = blockValues },
            new DefaultModelPropertiesItem { Id = "actor", Name = "Actor", ToolBarDefaultValue = new List<ToolBarDefaultValue>() },
        };
        // The same list object stored in the cache is returned. The apply test can then check that
        // it is edited in place.
        return blockValues;
    }

    [AvaloniaFact]
    public void The_tree_lists_the_items_with_defaults_by_name_and_filters_by_text()
    {
        Options();
        var vm = new ProjectOptionViewModel();
        vm.InitUIData();

        var root = Assert.Single(vm.TreeModelDataSource);
        // The single root holds the items sorted by name: "Actor" before "Block".
        Assert.Equal(new[] { "Actor", "Block" }, root.SubNodes.Select(o => o.Name));

        // "LO" in upper case still matches "Block", so the filter ignores case. "Actor" contains
        // no "lo" and drops out.
        vm.SearchText = "LO";

        Assert.Equal(new[] { "Block" }, vm.TreeModelDataSource.Single().SubNodes.Select(o => o.Name));
    }

    [AvaloniaFact]
    public void Selecting_an_item_shows_its_known_properties_once_and_enables_apply()
    {
        Options();
        var vm = new ProjectOptionViewModel();
        vm.InitUIData();

        vm.SelectedModelData = vm.TreeModelDataSource.Single().SubNodes.Single(o => o.Name == "Block");

        Assert.True(vm.IsEnableApply);
        var rows = vm.DefaultPropertyViewModel.DataGridPropertyDataSource.Cast<PropertyDataEntity>().ToList();
        // Rows follow the option list order and show each property's NameAs. "ghost" is skipped
        // because the schema lacks it. Only the first "po-name" entry (Block1) is shown, not
        // "again".
        Assert.Equal(new[] { ("Visibility", "public"), ("Name", "Block1") }, rows.Select(o => (o.PropertyName, o.PropertyValue)));

        // Selecting the root instead of a leaf disables apply and empties the grid.
        vm.SelectedModelData = vm.TreeModelDataSource.Single();

        Assert.False(vm.IsEnableApply);
        Assert.Empty(vm.DefaultPropertyViewModel.DataGridPropertyDataSource);
    }

    [AvaloniaFact]
    public void The_grid_sorts_a_to_z_and_back()
    {
        Options();
        var vm = new ProjectOptionViewModel();
        vm.InitUIData();
        vm.SelectedModelData = vm.TreeModelDataSource.Single().SubNodes.Single(o => o.Name == "Block");

        // true sorts by property name, A to Z: Name before Visibility. The sort toggle is set and
        // the default toggle cleared.
        vm.DefaultPropertyViewModel.RefreshDataGridDatasBySortType(true);

        Assert.True(vm.DefaultPropertyViewModel.IsCheckedSort);
        Assert.False(vm.DefaultPropertyViewModel.IsCheckedDefault);
        Assert.Equal(new[] { "Name", "Visibility" }, vm.DefaultPropertyViewModel.DataGridPropertyDataSource.Cast<PropertyDataEntity>().Select(o => o.PropertyName));

        // false returns to the option list order, Visibility then Name.
        vm.DefaultPropertyViewModel.RefreshDataGridDatasBySortType(false);

        Assert.True(vm.DefaultPropertyViewModel.IsCheckedDefault);
        Assert.Equal(new[] { "Visibility", "Name" }, vm.DefaultPropertyViewModel.DataGridPropertyDataSource.Cast<PropertyDataEntity>().Select(o => o.PropertyName));
    }

    [AvaloniaFact]
    public void Applying_writes_the_edited_values_into_the_project_options()
    {
        var blockValues = Options();
        var vm = new ProjectOptionViewModel();
        vm.InitUIData();
        vm.SelectedModelData = vm.TreeModelDataSource.Single().SubNodes.Single(o => o.Name == "Block");
        var view = new ProjectOptionView(vm);

        // The value is edited through the grid row, the way a user would edit it.
        vm.DefaultPropertyViewModel.DataGridPropertyDataSource.Cast<PropertyDataEntity>().Single(o => o.PropertyName == "Name").PropertyValue = "Engine";
        ProjectOptionView.ApplyDefaultValues(vm.DefaultPropertyViewModel);

        // Both "po-name" entries become "Engine", including the hidden duplicate "again". "ghost"
        // keeps "x" and Visibility keeps "public".
        Assert.Equal(new[] { "public", "x", "Engine", "Engine" }, blockValues.Select(o => o.DefaultValue));
        // The cache still holds the very same list, so applying edits the stored options in place.
        Assert.Same(blockValues, ProjectOptionsCacheService.Instance().ProjectOptions.DefaultModelPropertiesItems.Single(o => o.Id == "block").ToolBarDefaultValue);
    }
}
