/*
 * Window that shows related elements for a DisplayRelateElementViewModel; the OK button closes it
 * with Ursa's DialogResult.OK, and Cancel closes it with no result.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using ReactiveUI;
using Avalonia.ReactiveUI;
using GARVELIO.MelveRel.UI.ViewModels;

namespace GARVELIO.MelveRel.UI
{
    /// <summary>
    /// 显示相关元素
    /// </summary>
    public partial class DisplayRelateElementView : ReactiveWindow<DisplayRelateElementViewModel>
    {

        /// <summary>
        /// Leaves ViewModel unset, so any bindings have no data until one is assigned.
        /// </summary>
        public DisplayRelateElementView()
        {

            this.InitializeComponent();
        }

        public DisplayRelateElementView(DisplayRelateElementViewModel vm)
        {

            this.InitializeComponent();
            // ReactiveWindow keeps ViewModel and DataContext in step, so this assignment supplies
            // the bindings.
            ViewModel = vm;
        }

        /// <summary>
        /// 确定按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click_OK(object? sender, RoutedEventArgs e)
        {
            // A caller awaiting this window as a dialog receives this result.
            Close(Ursa.Controls.DialogResult.OK);
        }


        /// <summary>
        /// Canel按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click_Canel(object? sender, RoutedEventArgs e)
        {
            // With no result, the caller receives the default value instead of OK.
            Close();
        }

    }
}
