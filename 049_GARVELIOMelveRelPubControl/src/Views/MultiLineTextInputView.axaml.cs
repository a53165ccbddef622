/*
 * Avalonia dialog window for a multi-line text input view model; its button handlers close it and
 * hand an OK or Cancel result back to the caller.
 */
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using Ursa.Controls;
using GARVELIO.MelveRel.PubControl.ViewModels;

namespace GARVELIO.MelveRel.PubControl.Views
{
    public partial class MultiLineTextInputView : ReactiveWindow<MultiLineTextInputViewModel>
    {
        public MultiLineTextInputView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Assigns the given view model only after InitializeComponent has loaded the markup.
        /// </summary>
        public MultiLineTextInputView(MultiLineTextInputViewModel vm)
        {
            InitializeComponent();
            ViewModel = vm;
        }

        private void Button_Click_OK(object sender, RoutedEventArgs e)
        {
            // The value passed to Close becomes the result of the awaited ShowDialog call.
            this.Close(DialogResult.OK);
        }

        private void Button_Click_Canel(object sender, RoutedEventArgs e)
        {
            this.Close(DialogResult.Cancel);
        }
    }
}
