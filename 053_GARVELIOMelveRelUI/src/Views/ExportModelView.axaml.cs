/*
 * Collects export settings (a tool version from a fixed list, a file name and a target folder) and
 * hands the export to its view model. Both constructors build the controls and fill the version
 * list, but only the second attaches a view model. The folder button writes the chosen path into
 * the save-path box. The OK button checks both text boxes before closing the window and starting
 * the export.
 */
using MelveRel.AppFrame.UI.ViewModels;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.ReactiveUI;
using GARVELIO.MelveRel.UI.ViewModels;

namespace GARVELIO.MelveRel.UI.Views
{
    public partial class ExportModelView : ReactiveWindow<ExportModelViewModel>
    {
        /// <summary>
        /// 初始化 ExportModelView 类的新实例。
        /// </summary>
        public ExportModelView()
        {
            InitializeComponent();
            this.InitImageTypeList();
        }
        public ExportModelView(ExportModelViewModel vm)
        {
            InitializeComponent();
            this.ViewModel = vm;
            this.InitImageTypeList();
        }
        private void InitImageTypeList()
        {
            // The list has five entries, and setting index 1 makes the second one the default, so
            // the list must keep at least two items.
            string[] itemList = new string[] {"Cameo Systems Modeler 19.0", "Cameo Enterprise Architecture 2021x", "Cameo Systems Modeler 2022x", "Cameo Enterprise Architecture 2024x", "Cameo Enterprise Architecture 2026x" };

            Combox_Version.ItemsSource = itemList;
            Combox_Version.SelectedIndex = 1;
        }
        private async void Button_Click(object? sender, RoutedEventArgs e)
        {
            OpenFolderDialog openFileDialog = new OpenFolderDialog();
            openFileDialog.Title = "选择文件夹";
            // ShowAsync returns null when the dialog is cancelled, and in that case the existing
            // save path is left unchanged.
            var result = await openFileDialog.ShowAsync(this);

            if (result != null)
                await Dispatcher.UIThread.InvokeAsync(() =>
                {
                    txt_SavePath.Text = result;
                });
        }
        private void Button_Click_OK(object? sender, RoutedEventArgs e)
        {
            if (sender is Button button)
                if (button is not null)
                {
                    // The file name is checked before the save path, so each click reports only
                    // the first empty field.
                    if (string.IsNullOrEmpty(txt_FileName.Text))
                    {
                        Dispatcher.UIThread.InvokeAsync(async () =>
                        {
                            await SysMessageBox.Show($"文件名称不能为空！", "提示", null);
                        });
                        return;
                    }
                    if (string.IsNullOrEmpty(txt_SavePath.Text))
                    {
                        Dispatcher.UIThread.InvokeAsync(async () =>
                        {
                            await SysMessageBox.Show($"保存位置不能为空！", "提示", null);
                        });
                        return;
                    }
                    // The parameterless constructor never sets a view model, so a window built
                    // with it stays open here and exports nothing.
                    if (ViewModel != null)
                    {
                        this.Close();
                        ViewModel.ExportModeDataAsync();
                    }
                }
        }
        private void Button_Click_Canel(object? sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
