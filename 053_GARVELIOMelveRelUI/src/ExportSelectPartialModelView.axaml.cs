/*
 * Avalonia dialog window for ExportSelectPartialModelViewModel whose OK and Cancel buttons close
 * it, returning an Ursa DialogResult to the code awaiting the dialog.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using GARVELIO.MelveRel.UI.ViewModels;

namespace GARVELIO.MelveRel.UI
{
    public partial class ExportSelectPartialModelView : ReactiveWindow<ExportSelectPartialModelViewModel>
    {
        public ExportSelectPartialModelView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// ViewModel is assigned only after InitializeComponent, so the view model is attached once
        /// the XAML controls exist.
        /// </summary>
        public ExportSelectPartialModelView(ExportSelectPartialModelViewModel vm)
        {
            InitializeComponent();
            ViewModel = vm;
        }

        private void Button_Click_OK(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            // The value passed to Close becomes the result of the awaited ShowDialog call.
            this.Close(Ursa.Controls.DialogResult.OK);
        }
        private void Button_Click_Canel(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            this.Close(Ursa.Controls.DialogResult.Cancel);
        }
    }
}
