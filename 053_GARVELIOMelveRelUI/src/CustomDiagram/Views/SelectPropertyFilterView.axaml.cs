/*
 * Dialog window that hands the view model's selected property item back to its caller when OK is
 * clicked, and closes with no result on cancel.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using GARVELIO.MelveRel.UI.CustomDiagram.ViewModels;

namespace GARVELIO.MelveRel.UI.CustomDiagram.Views
{
    public partial class SelectPropertyFilterView : ReactiveWindow<SelectPropertyFilterViewModel>
    {
        public SelectPropertyFilterView()
        {
            this.InitializeComponent();
        }
        public SelectPropertyFilterView(SelectPropertyFilterViewModel vm)
        {
            this.InitializeComponent();
            ViewModel = vm;
        }
        private void Button_Click_OK(object? sender, RoutedEventArgs e)
        {
            // With no view model attached, OK does nothing and the window stays open.
            if (ViewModel != null)
            {
                Close(ViewModel.SelectedPropertyItem);
            }
        }
        private void Button_Click_Canel(object? sender, RoutedEventArgs e)
        {
            // Closing without an argument returns no result to whoever awaits the dialog.
            Close();
        }
    }
}
