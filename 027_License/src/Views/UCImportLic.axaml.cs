/*
 * Code-behind for a control that lets the user pick a single .lic license file through the main
 * window's file picker. It then shows that file's local path in the TextBoxPart text box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Platform.Storage;
using License.ViewModels;

namespace License.Views;

public partial class UCImportLic : UserControl
{
    public UCImportLic()
    {
        InitializeComponent();
    }

    private async void Button_Click(object sender, RoutedEventArgs e)
    {
        // 获取视图
        var topLevel = (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
        // 打开文件选择器窗口
        List<FilePickerFileType> filePickerFileType = new List<FilePickerFileType>();
        // The filter shows only files whose names match *.lic, under the label given here.
        filePickerFileType.Add(new FilePickerFileType("授权文件") { Patterns = new[] { "*.lic" } });

        // The picker is taken from the main window of the classic desktop lifetime.
        var files = await topLevel.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = "请选择打开的工程文件",
            AllowMultiple = false,
            FileTypeFilter = filePickerFileType,
        });
        if (files != null)
        {
            // If the result is empty, FirstOrDefault gives null and the text box is cleared.
            TextBoxPart.Text = files.FirstOrDefault()?.Path.LocalPath;
        }
    }
}
