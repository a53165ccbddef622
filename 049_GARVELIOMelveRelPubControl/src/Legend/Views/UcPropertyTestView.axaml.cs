/*
 * Forwards the two toggle buttons to the view model's RefreshDataGridDatasBySortType, passing
 * false for the default button and true for the sort button. With any DataContext other than
 * UcPropertyTestViewModel the clicks do nothing.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using GARVELIO.MelveRel.PubControl.Legend.ViewModels;

namespace GARVELIO.MelveRel.PubControl.Legend.Views
{
    /// <summary>
    /// 属性实验View：列出所选元素类型的属性，勾选并填写要检验的属性值
    /// </summary>
    public partial class UcPropertyTestView : UserControl
    {
        public UcPropertyTestView()
        {
            InitializeComponent();
        }

        private void ToggleButton_Click_Default(object? sender, RoutedEventArgs e)
        {
            if (this.DataContext is UcPropertyTestViewModel svm)
            {
                svm.RefreshDataGridDatasBySortType(false);
            }
        }

        private void ToggleButton_Click_Sort(object? sender, RoutedEventArgs e)
        {
            if (this.DataContext is UcPropertyTestViewModel svm)
            {
                svm.RefreshDataGridDatasBySortType(true);
            }
        }
    }
}
