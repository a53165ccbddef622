/*
 * Drives the dependency matrix's criteria dialog through its 元链导航 page. Metachain opens the dialog
 * from the matrix and selects that page. Edit starts a cell edit on the page's grid and returns
 * the combo box the cell shows. Chain builds a whole criterion, a block in a package with the
 * chain Block › owner, then confirms it and refreshes the matrix. The tests check the two combo
 * boxes' lists, the relation the chain adds to the matrix, and that 取消 after removing the row
 * still leaves the saved chain in force.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Threading;
using Avalonia.VisualTree;
using GARVELIO.MelveRel.PubControl.DependencyCriteria.CriteriaViewModel;
using GARVELIO.MelveRel.PubControl.DependencyCriteria.CriteriaViews;
using GARVELIO.MelveRel.UI.ViewModels;
using Avalonia.Headless.XUnit;
using Xunit;
using M = GARVELIO.MelveRel.App.Tests.DependencyMatrixTests;
using T = GARVELIO.MelveRel.App.Tests.TreeTablesAndChartsTests;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>
/// The matrix's criteria editor's 元链导航 page lists the element kinds and a picked kind's properties, a
/// chain picked there marks the matrix, and 取消 leaves the criterion as it was.
/// </summary>
public class MetachainTests
{
    /// <summary>关系 "...": the editor open on its 元链导航 page.</summary>
    private static async Task<(DependencyCriteriaManagerView Dialog, UcMetachainNavigationEditView Page)> Metachain(MatrixViewModel vm)
    {
        // The studio's DataGrid theme, which the test app leaves out.
        if (!Application.Current!.Styles.OfType<StyleInclude>().Any())
            Application.Current.Styles.Add(new StyleInclude(new Uri("avares://GARVELIO.MelveRel.App.Tests/")) { Source = new Uri("avares://Avalonia.Controls.DataGrid/Themes/Fluent.xaml") });
        M.Press(vm, "关系");
        var dialog = await M.Dialog<DependencyCriteriaManagerView>();
        // The page is only built once its node is selected, and RunJobs lets it enter the visual
        // tree; without that the Single lookup below finds nothing and throws.
        dialog.FindControl<TreeView>("Tree_Model")!.SelectedItem = dialog.ViewModel!.TreeModelDataSource.Single(n => n.Name == "元链导航");
        Dispatcher.UIThread.RunJobs();
        return (dialog, dialog.GetVisualDescendants().OfType<UcMetachainNavigationEditView>().Single());
    }

    /// <summary>The first row's cell of the column begins its edit, as a click on it does; the box it shows.</summary>
    private static ComboBox Edit(UcMetachainNavigationEditView page, int column)
    {
        var grid = page.FindControl<DataGrid>("dg_Table")!;
        // Row 0 has to exist, so callers run AddMetachainCommand first; the current column has to
        // be set before BeginEdit, which edits the current cell.
        grid.SelectedIndex = 0;
        grid.CurrentColumn = grid.Columns[column];
        grid.BeginEdit();
        // The editing template's ComboBox only appears after the queued layout runs.
        Dispatcher.UIThread.RunJobs();
        // Column 0 maps to box_MetaClass and any other index to box_Property; Single expects
        // exactly one cell in edit.
        return grid.GetVisualDescendants().OfType<ComboBox>().Single(b => b.Name == (column == 0 ? "box_MetaClass" : "box_Property"));
    }

    /// <summary>A block in the package; the columns requirements and packages; the chain Block › owner, 确定, 刷新.</summary>
    private static async Task<(MatrixViewModel Vm, string Block, string Package)> Chain()
    {
        var (vm, _, package, _, _) = await M.Studio();
        var block = T.Create(package, "模块");
        // The columns get the requirement and package kinds, so the block's owning package can
        // show up as a column.
        await M.PickType(vm, "列元素类型", "sysml.Requirement", "uml.Package");
        var (dialog, page) = await Metachain(vm);
        var chain = (UcMetachainNavigationEditViewModel)page.DataContext!;
        chain.AddMetachainCommand.Execute().Subscribe();
        // The new row is the only one, and selecting it makes the two value changes below apply to
        // it.
        chain.SelectedPropertyDataEntity = chain.DataGridPropertyDataSource.Single();
        // The values are set on the view model under the columns' captions, not through the grid's
        // boxes.
        chain.MetachainPropertyValueChanged("元类或构造型", "Block");
        chain.MetachainPropertyValueChanged("属性", "owner");
        M.Click(dialog, "确定");
        // The test waits for the dialog to hide, so the criterion is applied before 刷新 recomputes
        // the matrix.
        await SimulationMenusTests.Until(() => !dialog.IsVisible);
        M.Press(vm, "刷新");
        return (vm, block.Id, package.Id);
    }

    [AvaloniaFact]
    public async Task The_metachain_page_s_kind_box_lists_the_element_kinds()
    {
        var (vm, _, _, _, _) = await M.Studio();
        var (_, page) = await Metachain(vm);
        ((UcMetachainNavigationEditViewModel)page.DataContext!).AddMetachainCommand.Execute().Subscribe();

        Assert.Contains("Block", Edit(page, 0).Items.Cast<string>());
    }

    [AvaloniaFact]
    public async Task After_block_is_picked_the_property_cell_s_edit_shows_block_s_properties()
    {
        var (vm, _, _, _, _) = await M.Studio();
        var (_, page) = await Metachain(vm);
        ((UcMetachainNavigationEditViewModel)page.DataContext!).AddMetachainCommand.Execute().Subscribe();
        // RunJobs lets the property list follow the chosen kind before column 1 is opened for
        // editing.
        Edit(page, 0).SelectedItem = "Block";
        Dispatcher.UIThread.RunJobs();

        Assert.Contains("owner", Edit(page, 1).Items.Cast<string>());
    }

    [AvaloniaFact]
    public async Task The_chain_block_owner_marks_the_block_by_its_package_under_the_chain_s_name()
    {
        var (vm, block, package) = await Chain();

        // The relation is typed with the page's name, 元链导航.
        Assert.Contains(vm.MelveRelMatrix.GetAllDataRelation(), o => (o.SrcID, o.TrgID, o.RelationType) == (block, package, "元链导航"));
    }

    [AvaloniaFact]
    public async Task Cancel_after_removing_the_chain_s_row_leaves_the_chain()
    {
        var (vm, block, package) = await Chain();
        var (dialog, page) = await Metachain(vm);
        var chain = (UcMetachainNavigationEditViewModel)page.DataContext!;
        // The reopened dialog shows the saved row, and it must be selected for
        // RemoveMetachainCommand to remove it.
        chain.SelectedPropertyDataEntity = chain.DataGridPropertyDataSource.Single();
        chain.RemoveMetachainCommand.Execute().Subscribe();
        M.Click(dialog, "取消");
        await SimulationMenusTests.Until(() => !dialog.IsVisible);
        M.Press(vm, "刷新");

        // Only source and target are compared here, so the relation counts as kept whatever its
        // type.
        Assert.Contains(vm.MelveRelMatrix.GetAllDataRelation(), o => (o.SrcID, o.TrgID) == (block, package));
    }
}
