/*
 * Passes a text box's text to the UcDocumentationViewModel held as DataContext whenever that box
 * loses focus.
 */
using Avalonia.Controls;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using GARVELIO.MelveRel.Property.PropertyGroups.PropertyViewModels;

namespace GARVELIO.MelveRel.Property.PropertyGroups.PropertyViews
{
    public partial class UcDocumentationView : UserControl
    {
        public UcDocumentationView()
        {
            this.InitializeComponent();
        }

        private void TextBox_LostFocus(object? sender, RoutedEventArgs e)
        {
            if (sender is TextBox txb)
            {
                // If DataContext is unset or of another type, the cast gives null and the refresh
                // below is skipped without error.
                var model = this.DataContext as UcDocumentationViewModel;
                model?.RefreshDocumentation(txb.Text);
            }
        }
    }
}
