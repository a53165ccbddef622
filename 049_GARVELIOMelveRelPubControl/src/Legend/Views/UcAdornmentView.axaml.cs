/*
 * Code-behind for the legend property view whose two toggle-button click handlers ask the view
 * model to reload its data-grid rows, either in default order or sorted.
 */
using Ursa.Controls;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using GARVELIO.MelveRel.PubControl.Legend.ViewModels;

namespace GARVELIO.MelveRel.PubControl.Legend.Views
{
    /// <summary>
    /// 图例属性View
    /// </summary>
    public partial class UcAdornmentView : UserControl
    {
        /// <summary>
        /// 图例属性View
        /// </summary>
        public UcAdornmentView()
        {
            InitializeComponent();
        }

        private void ToggleButton_Click_Default(object? sender, RoutedEventArgs e)
        {
            // When the DataContext is not a UcAdornmentViewModel, the click does nothing.
            if (this.DataContext is UcAdornmentViewModel svm)
            {
                // Passing false requests the default, unsorted order.
                svm?.RefreshDataGridDatasBySortType(false);
            }
        }

        private void ToggleButton_Click_Sort(object? sender, RoutedEventArgs e)
        {
            if (this.DataContext is UcAdornmentViewModel svm)
            {
                // Passing true requests the sorted order.
                svm?.RefreshDataGridDatasBySortType(true);
            }
        }
    }
}
