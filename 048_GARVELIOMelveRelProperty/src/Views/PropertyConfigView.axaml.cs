/*
 * Dialog window that passes its button presses to the view model: OK calls BtnOkClick and closes
 * with DialogResult.OK, while Cancel calls BtnCancelClick and closes with DialogResult.Cancel. The
 * closing handler also calls BtnCancelClick.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using Ursa.Controls;
using GARVELIO.MelveRel.Property.ViewModels;
using Window = Avalonia.Controls.Window;

namespace GARVELIO.MelveRel.Property.Views
{
   public partial class PropertyConfigView : ReactiveWindow<PropertyConfigViewModel>
    {
        /// <summary>
        /// Leaves ViewModel unset, so each handler skips its view model call and only closes.
        /// </summary>
        public PropertyConfigView()
        {
            InitializeComponent();
        }
        public PropertyConfigView(PropertyConfigViewModel vm)
        {
            InitializeComponent();
            this.ViewModel = vm;
        }

        private void Button_Click_OK(object? sender, RoutedEventArgs e)
        {
            if (this.ViewModel != null)
            {
                this.ViewModel.BtnOkClick();
      
            }
            // Closes even when no view model is set.
            this.Close(DialogResult.OK);
        }
        private void Button_Click_Canel(object? sender, RoutedEventArgs e)
        {
            if (this.ViewModel != null)
            {
                this.ViewModel.BtnCancelClick();
            }
            this.Close(DialogResult.Cancel);
        }

        private void Window_Closing(object? sender, WindowClosingEventArgs e)
        {
            if (this.ViewModel != null)
            {
                this.ViewModel.BtnCancelClick();
            }
        }



    }
}
