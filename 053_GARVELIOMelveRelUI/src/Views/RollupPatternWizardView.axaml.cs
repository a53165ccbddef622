/*
 * Avalonia reactive window for RollupPatternWizardViewModel whose two button handlers close it,
 * returning OK or Cancel as the dialog result.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using Ursa.Controls;
using GARVELIO.MelveRel.UI.ViewModels;

namespace GARVELIO.MelveRel.UI.Views
{
    public partial class RollupPatternWizardView :
        ReactiveWindow<RollupPatternWizardViewModel>
    {
        public RollupPatternWizardView()
        {
            InitializeComponent();
        }

        public RollupPatternWizardView(RollupPatternWizardViewModel vm)
        {
            InitializeComponent();

            // Setting ViewModel after InitializeComponent also makes it the data context for the
            // markup's bindings.
            ViewModel = vm;
        }

        private void Button_Click_OK(object sender, RoutedEventArgs e)
        {
            // Closes only when a Button raised the event; any other sender leaves the window open.
            if (sender is Button btn)
                this.Close(DialogResult.OK);
        }

        private void Button_Click_Cancel(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn)
                this.Close(DialogResult.Cancel);
        }
    }
}
