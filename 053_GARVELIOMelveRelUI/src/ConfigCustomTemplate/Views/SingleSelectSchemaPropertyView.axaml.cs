/*
 * A dialog for picking one schema property. OK hands the view model's Selection string back as the
 * window's close result, or keeps the window open and shows a message box if nothing is chosen.
 * Cancel closes with no result.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using MelveRel.AppFrame.UI.ViewModels;
using Avalonia.ReactiveUI;
using GARVELIO.MelveRel.UI.ConfigCustomTemplate.ViewModels;

namespace GARVELIO.MelveRel.UI.ConfigCustomTemplate.Views
{
    public partial class SingleSelectSchemaPropertyView : ReactiveWindow<SingleSelectSchemaPropertyViewModel>
    {
        public SingleSelectSchemaPropertyView()
        {
            InitializeComponent();
        }
        public SingleSelectSchemaPropertyView(SingleSelectSchemaPropertyViewModel vm)
        {
            InitializeComponent();
            this.ViewModel = vm;
        }
        private void Button_Click_OK(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn)
            {
                if (btn != null)
                {
                        // With no view model attached, OK does nothing and the window stays open.
                        if (this.ViewModel != null)
                        {
                            string selection = this.ViewModel.Selection;
                            // Null and empty selections are both refused.
                            if (string.IsNullOrEmpty(selection))
                            {
                                SysMessageBox.Show("请选择属性!", "提示");
                                return;
                            }
                            // The selection becomes the dialog result for the caller.
                            this.Close(selection);
                        }
                }
            }
        }

        private void Button_Click_Canel(object sender, RoutedEventArgs e)
        {
            // Closing without a result leaves the caller's result at its default value.
            this.Close();
        }
    }
}
