/*
 * Dialog that copies the Global.MelveRelWebUrl text to the clipboard and closes with true, or
 * closes with false on cancel.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using GARVELIO.MelveRel.CommonClass;

namespace GARVELIO.MelveRel.UI
{
    public partial class ModelBrowseView : Window
    {
        public ModelBrowseView()
        {
            InitializeComponent();
        }

        private async void Copy_OnClick(object sender, RoutedEventArgs e)
        {
            await Clipboard?.SetTextAsync(Global.MelveRelWebUrl);
            // Close's argument becomes the result a ShowDialog caller awaits.
            Close(true);
        }
        
        private void Cancel_OnClick(object sender, RoutedEventArgs e)
        {
            Close(false);
        }
    }
}
