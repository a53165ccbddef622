using Avalonia.Controls;
using Avalonia.Interactivity;
using GARVELIO.MelveRel.ExportHtml.ViewModels;

namespace GARVELIO.MelveRel.ExportHtml.Views
{
    /// <summary>
    /// 导出网页窗口；导出成功后以 true 关闭。
    /// (The first commit opens this window from the menu but ships no markup for it.)
    /// </summary>
    public partial class ExportToHtmlView : Window
    {
        private readonly ExportToHtmlViewModel viewModel;

        public ExportToHtmlView()
        {
            InitializeComponent();
        }

        public ExportToHtmlView(ExportToHtmlViewModel vm)
        {
            InitializeComponent();
            this.viewModel = vm;
            this.DataContext = vm;
        }

        private void Button_Click_OK(object sender, RoutedEventArgs e)
        {
            if (viewModel != null && viewModel.Export())
            {
                this.Close(true);
                return;
            }
            errorText.IsVisible = true;
        }

        private void Button_Click_Cancel(object sender, RoutedEventArgs e)
        {
            this.Close(false);
        }
    }
}
