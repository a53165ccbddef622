/*
 * Code-behind for the property page. Two toggle buttons act as a pair: each handler clears the
 * other flag, sets its own, and then has the view model reload its grid rows in sorted or default
 * order.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using GARVELIO.MelveRel.UI.CustomDiagram.ViewModels;

namespace GARVELIO.MelveRel.UI.CustomDiagram.Views
{
    /// <summary>
    /// 自定义表格/矩阵/关系图向导的属性页
    /// </summary>
    public partial class UcCustomPropertyView : UserControl
    {
        public UcCustomPropertyView()
        {
            InitializeComponent();
        }

        private void ToggleButton_Click_Default(object sender, RoutedEventArgs e)
        {
            if (DataContext is UcCustomPropertyViewModel viewModel)
            {
                // The other flag is cleared before this one is set, so after either handler
                // exactly one flag is true. Passing false here asks for the default, unsorted
                // order.
                viewModel.IsCheckedSort = false;
                viewModel.IsCheckedDefault = true;
                viewModel.RefreshDataGridDatasBySortType(false);
            }
        }

        private void ToggleButton_Click_Sort(object sender, RoutedEventArgs e)
        {
            if (DataContext is UcCustomPropertyViewModel viewModel)
            {
                viewModel.IsCheckedDefault = false;
                viewModel.IsCheckedSort = true;
                viewModel.RefreshDataGridDatasBySortType(true);
            }
        }
    }
}
