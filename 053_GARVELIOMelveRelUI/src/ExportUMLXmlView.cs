/*
 * Dialog window for an export view model. The OK and Cancel handlers close it and hand
 * DialogResult.OK or DialogResult.Cancel back to the code that opened it.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using Ursa.Controls;
using GARVELIO.MelveRel.UI.ViewModels;

namespace GARVELIO.MelveRel.UI
{
    public partial class ExportUMLXmlView : ReactiveWindow<ExportUMLXmlViewModel>
    {
        public ExportUMLXmlView()
        {
            InitializeComponent();
        }
        public ExportUMLXmlView(ExportUMLXmlViewModel vm)
        {
            InitializeComponent();
            // ReactiveWindow keeps ViewModel and DataContext in step, so this makes vm the source
            // for the window's bindings.
            this.ViewModel = vm;
        }
        /// <summary>
        /// 确认导出范围并关闭窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click_OK(object sender, RoutedEventArgs e)
        {
            this.Close(DialogResult.OK);
        }

        private void Button_Click_Canel(object sender, RoutedEventArgs e)
        {
            this.Close(DialogResult.Cancel);
        }
    }
}
