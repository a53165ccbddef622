/*
 * Bridges an inner table control, SysTable, to a BaseTableViewModel. The constructor exposes
 * SysTable's TreeDataGrid and subscribes to its selection and column-width events, which are then
 * forwarded to the view model. The Loaded handler passes the same grid to the view model once it
 * is found on SysTable's DataContext.
 */
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Controls.Models.TreeDataGrid;
using GARVELIO.MelveRel.Property.Models;
using  GARVELIO.MelveRel.Property.ViewModels;
    
namespace GARVELIO.MelveRel.Property.Views
{
    public partial class BaseTableView : UserControl
    {
        public TreeDataGrid DisplayTreeDataGrid;
        public BaseTableView()
        {
            InitializeComponent();

            // 关键：把内层 UserControl 的 TreeDataGrid 暴露到外层变量（绑定的是它）
            DisplayTreeDataGrid = SysTable.dataGrid;

            // Removing the handler before adding it keeps it attached only once, so each selection
            // is forwarded a single time.
            SysTable.DataGridSelectedItemChanged -= SetSelectedRowItem;
            SysTable.DataGridSelectedItemChanged += SetSelectedRowItem;

            SysTable.DataGridColumnWidthChanged -= SaveColumnWidth;
            SysTable.DataGridColumnWidthChanged += SaveColumnWidth;
 
        }
        private void BaseTableView_Loaded(object? sender, RoutedEventArgs e)
        {
            // This runs only when SysTable's DataContext is a BaseTableViewModel; otherwise the
            // view model never receives the grid.
            if (SysTable.DataContext is BaseTableViewModel viewModel)
            {
                viewModel.CurrentTreeDataGrid = SysTable.dataGrid;
            }

        }
        private void SetSelectedRowItem(SysRow row)
        {
            if (this.SysTable.DataContext is BaseTableViewModel viewModel)
            {
                viewModel.SelectedRow = row;
            }
        }
        private void SaveColumnWidth(Dictionary<IColumn, double> dicColWidth)
        {
            // This reads this control's own DataContext, whereas the selection handler reads
            // SysTable's.
            if (this.DataContext is BaseTableViewModel viewModel)
            {
                viewModel.PropertyTable_ColumnWidthChanged(dicColWidth);

            }
        }
        private SysRow Model_RowSelected()
        {
            return SysTable.SelectedRow;
        }
        public void SetTableBorderThickness(Thickness thickness)
        {
            SysTable.BorderThickness = thickness;
        }
        private void Control_OnLoaded(object sender, RoutedEventArgs e)
        {

        }
    }
}
