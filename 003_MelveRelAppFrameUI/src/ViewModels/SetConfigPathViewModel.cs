/*
 * Backs a folder-choice dialog by closing the hosting window with the chosen path as its dialog
 * result. The Documents folder is offered as the default, the folder picker fills SaveLocation,
 * and OK returns whatever SaveLocation holds at that moment.
 */
using MelveRel.AppFrame.UI.Views;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Platform.Storage;
using ReactiveUI;
using System;
using System.Linq;
using System.Reactive;

namespace MelveRel.AppFrame.UI.ViewModels
{
    public class SetConfigPathViewModel : ViewModelBase
    {
        private string defaultPath;
        private string saveLocation;
        private Window hostWindow;

        public string DefaultPath { get => defaultPath; set => this.RaiseAndSetIfChanged(ref defaultPath, value); }
        public string SaveLocation { get => saveLocation; set => this.RaiseAndSetIfChanged(ref saveLocation, value); }

        public ReactiveCommand<Unit, Unit> OkCommand { get; set; }
        public ReactiveCommand<Unit, Unit> SelectPathCommand { get; }
        public ReactiveCommand<Unit, Unit> DefaultCommand { get; }
        public SetConfigPathViewModel(Window window)
        {
            hostWindow = window;
            OkCommand = ReactiveCommand.Create(OnSave);
            SelectPathCommand = ReactiveCommand.Create(SelectPath);
            DefaultCommand = ReactiveCommand.Create(SaveDefault);

            DefaultPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        }
        async void OnSave()
        {
            // SaveLocation may still be null or empty if nothing valid was picked, and the
            // awaiting caller receives that value as it is.
            hostWindow.Close(SaveLocation);
        }
        async void SelectPath()
        {
            // 打开文件夹选择器
            var currentWindow = (Application.Current.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime).MainWindow;
            var storageProvider = currentWindow.StorageProvider;
            // The picker opens on the main window's StorageProvider, not on hostWindow.
            var selectedPath = await storageProvider.OpenFolderPickerAsync(new FolderPickerOpenOptions
            {
                Title = "请选择文件夹",
                AllowMultiple = false
            });

            // Cancelling returns here and leaves the previous SaveLocation untouched.
            if (selectedPath == null || !selectedPath.Any())
                return;

            IStorageFolder folder = selectedPath?.FirstOrDefault();
            var resultPath = string.Empty;
            if (folder != null)
            {
                // 获取当前硬盘路径
                resultPath = folder.TryGetLocalPath();
                // A folder without a local file-system path yields null; the user is told, and
                // SaveLocation becomes empty.
                if (string.IsNullOrEmpty(resultPath))
                {
                    await SysMessageBox.Show("请选择保存位置！", "提示");
                }
            }
            SaveLocation = resultPath;
        }
        async void SaveDefault()
        {
            // GetFolderPath returns an empty string when the Documents folder does not exist,
            // which leads to the message instead of closing.
            if (!string.IsNullOrEmpty(defaultPath))
            {
                hostWindow.Close(defaultPath);
            }
            else
            {
                await SysMessageBox.Show("默认路径不存在，请选择保存位置！", "提示");
            }
        }
    }
}
