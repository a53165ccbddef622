/*
 * Dialog window that forwards its button clicks to the view model and closes with an OK or Cancel
 * result for the caller to read.
 */
using System.Diagnostics.CodeAnalysis;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using Ursa.Controls;
using GARVELIO.MelveRel.PubControl.ViewModels;

namespace GARVELIO.MelveRel.PubControl
{
    public partial class CreateMetricTableView : ReactiveWindow<CreateMetricTableViewModel>
    {
        public CreateMetricTableView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Sets the view model after InitializeComponent so the loaded controls bind to it.
        /// </summary>
        public CreateMetricTableView(CreateMetricTableViewModel vm)
        {
            InitializeComponent();
            ViewModel = vm;
        }

        private void Button_Click_OK(object? sender, RoutedEventArgs e)
        {
            // Runs before Close so the selection is gathered before the caller sees OK; with no
            // view model the window still closes with OK.
            ViewModel?.GetSelectedDataIds();
            this.Close(DialogResult.OK);
        }
        
        // 点击取消按钮
        private void Button_Click_Canel(object? sender, RoutedEventArgs e)
        {
            this.Close(DialogResult.Cancel);
        }

        private void ButtonClear_OnClick(object? sender, RoutedEventArgs e)
        {
            ViewModel?.btn_ClearAll_Click();
        }
        
        /// <summary>
        /// Async void event handler: the owner action is awaited only when a view model is set.
        /// </summary>
        private async void ButtonOwner_OnClick(object? sender, RoutedEventArgs e)
        {
            if (ViewModel != null)
            {
                await ViewModel.btn_Owner_ButtonClick();
            }
           
        }
    }
}
