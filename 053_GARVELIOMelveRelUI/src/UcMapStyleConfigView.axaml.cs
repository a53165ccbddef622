/*
 * Code-behind whose two toggle-button click handlers ask the bound view model to refresh its data
 * grid, passing false for the default order or true for the sorted order.
 */
using Avalonia.Controls;
using GARVELIO.MelveRel.UI.CustomDiagram.ViewModels;
using Avalonia.Interactivity;

namespace GARVELIO.MelveRel.UI
{
    public partial class UcMapStyleConfigView : UserControl
    {
        public UcMapStyleConfigView()
        {
            // Loads the XAML-defined layout and its named controls.
            InitializeComponent();
        }

        private void ToggleButton_Click_Default(object sender, RoutedEventArgs e)
        {
            // The click is ignored when no view model of this type is set as DataContext.
            if (DataContext is UcMapStyleConfigViewModel viewModel)
            {
                if (viewModel != null)
                {
                    viewModel.RefreshDataGridDatasBySortType(false);
                }
            }
        }
        private void ToggleButton_Click_Sort(object sender, RoutedEventArgs e)
        {
            if (DataContext is UcMapStyleConfigViewModel viewModel)
            {
                if (viewModel != null)
                {
                    viewModel.RefreshDataGridDatasBySortType(true);
                }
            }
        }
    }
}
