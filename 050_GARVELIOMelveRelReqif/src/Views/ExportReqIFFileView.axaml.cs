/*
 * Dialog window that asks the user for a path to save a .reqif file and hands that path back to
 * its caller as the dialog result. The browse button opens a save picker and writes the chosen
 * local path into the text box. OK closes the window with whatever the text box holds, and Cancel
 * closes it with no result.
 */
using MelveRel.AppFrame;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Platform.Storage;
using Avalonia;
using System;
using GARVELIO.MelveRel.Reqif.ViewModels;
using Avalonia.ReactiveUI;

namespace GARVELIO.MelveRel.Reqif.Views;

public partial class ExportReqIFFileView : ReactiveWindow<ExportReqIFFileViewModels>
{
    public ExportReqIFFileView()
    {
        InitializeComponent();
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
    }

    private  async void Button_Click(object? sender, RoutedEventArgs e)
    {
        FilePickerFileType[] fileTypeChoices =
        [
           new FilePickerFileType("Text files (*.reqif)")
            {
                Patterns = new string[] { "*.reqif" }
            }
        ];
        // The picker is hosted by the application's main window, reached through the classic
        // desktop lifetime, rather than by this dialog.
        IStorageProvider storageProvider = (((Application.Current!.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)!.MainWindow) as TopLevel)!.StorageProvider;
        var file = await storageProvider.SaveFilePickerAsync(new FilePickerSaveOptions()
        {
            DefaultExtension = "reqif",
            Title = "请选择保存的文件路径",
            ShowOverwritePrompt = true,
            FileTypeChoices = fileTypeChoices
        });
        // A cancelled picker yields null, which leaves any earlier path in the text box unchanged.
        if (file != null)
        {
            TextBoxPart.Text = file?.Path.LocalPath;
        }
    }

    private async void Button_OK_Click(object? sender, RoutedEventArgs e)
    {
        // The text box may have been edited by hand or left empty, and its content becomes the
        // dialog result as it stands.
        this.Close(TextBoxPart.Text);
    }

    private async void Button_Cancle_Click(object? sender, RoutedEventArgs e)
    {
        this.Close(); 
    }
}
