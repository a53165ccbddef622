/*
 * Covers the adornment style editor and the property test editor factory. InitData takes stored
 * adornment XML, where an empty string means none, and fills MainPropertyDic with one row per
 * style key in a fixed order. Values come from the matching child elements.
 * DataGridPropertyDataSource shows those rows, and RefreshDataGridDatasBySortType regroups them.
 * The factory test maps control type names to editor classes.
 */
using Avalonia.Headless.XUnit;
using GARVELIO.MelveRel.PubControl.Legend.PropertyTestEditors;
using GARVELIO.MelveRel.PubControl.Legend.ViewModels;
using Xunit;

namespace GARVELIO.MelveRel.PubControl.Tests;

public class LegendStyleTests
{
    [AvaloniaFact]
    public void AnEmptyAdornmentShowsTheDefaultStyleRows()
    {
        var vm = new UcAdornmentViewModel();
        vm.InitData("");
        Assert.Equal(new[] { "UseFill", "FillColor", "BackgroundColor", "PenColor", "TextColor", "LineWidth", "LineStyleInfo", "RepresentAs" },
            vm.MainPropertyDic.Keys);
        Assert.Equal("Same as Target", vm.MainPropertyDic["UseFill"].PropertyValue);
        // There are eight rows, one per key listed above, so every default row is shown even when
        // nothing is stored.
        Assert.Equal(8, vm.DataGridPropertyDataSource.Count);
    }

    [AvaloniaFact]
    public void AStoredAdornmentFillsTheRowsWithItsValues()
    {
        var vm = new UcAdornmentViewModel();
        vm.InitData("<adornment><FillColor>#FFFF0000</FillColor><LineWidth>3</LineWidth></adornment>");
        Assert.Equal("#FFFF0000", vm.MainPropertyDic["FillColor"].PropertyValue);
        // The stored width comes back as the number 3, not the text "3", so rows hold typed
        // values.
        Assert.Equal(3, vm.MainPropertyDic["LineWidth"].PropertyValue);
    }

    [AvaloniaFact]
    public void AToZOrderPutsAllRowsInOneGroupSortedByName()
    {
        var vm = new UcAdornmentViewModel();
        vm.InitData("");
        // Passing true picks the A-to-Z order, which also switches the two sort toggles checked
        // below.
        vm.RefreshDataGridDatasBySortType(true);
        var names = vm.DataGridPropertyDataSource.Cast<GridBaseEditor>().Select(e => e.NameAs).ToList();
        Assert.Equal(names.OrderBy(n => n).ToList(), names);
        Assert.True(vm.IsCheckedSort);
        Assert.False(vm.IsCheckedDefault);
    }

    [AvaloniaFact]
    public void PropertyTestEditorsFollowTheControlType()
    {
        var manager = PropertyTestManager.Instance();
        // The RealEdit control type maps to the integer editor, so different control types can
        // share one editor class.
        Assert.IsType<PropertyTestIntegerEditor>(manager.GetEditorInstance("Weight", "RealEdit", ""));
        Assert.IsType<PropertyTestMultiElementSelectEditor>(manager.GetEditorInstance("Owned", "TreestyleElementTypeMultiSelectEdit", ""));
        Assert.IsType<PropertyTestTreestyleSingleSelectEditor>(manager.GetEditorInstance("Type", "SingleElementDisplay", ""));
        // TextEdit has no property test editor, so the factory returns null rather than a default
        // editor.
        Assert.Null(manager.GetEditorInstance("Name", "TextEdit", ""));
    }
}
