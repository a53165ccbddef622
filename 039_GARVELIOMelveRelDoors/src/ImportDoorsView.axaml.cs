/*
 * Avalonia window for an ImportDoorsViewModel where OK runs the import and closes only on success,
 * while Cancel closes without importing.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using GARVELIO.MelveRel.Doors.ViewModels;

namespace GARVELIO.MelveRel.Doors
{
    public partial class ImportDoorsView : ReactiveWindow<ImportDoorsViewModel>
    {
        public ImportDoorsView()
        {
            InitializeComponent();
        }

        private void ButtonOK_OnClick(object sender, RoutedEventArgs e)
        {
            // DoImport's boolean decides closing: true closes the window, false leaves it open.
            var r = ViewModel?.DoImport();
            if (r.Value)
            {
                this.Close();
            }
        }

        private void ButtonCancel_OnClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
