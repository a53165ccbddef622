/*
 * Lets the user pick a single mdzip model file, shows its path in a text box, stores it on the
 * view model, and closes the window with a dialog result. The browse handler fills both places.
 * The OK handler checks only the text box and closes with OK only when a view model is attached.
 * Cancel always closes with Cancel.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using Avalonia.ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using Ursa.Controls;
using GARVELIO.MelveRel.PubControl.ViewModels;

namespace GARVELIO.MelveRel.PubControl.Views;

public partial class ImportModelView : ReactiveWindow<ImportModelViewModel>
{
    public ImportModelView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The ViewModel must be set for the browse handler to store the chosen path.
    /// </summary>
    public ImportModelView(ImportModelViewModel vm)
    {
        InitializeComponent();
        this.ViewModel = vm;
    }

    private async void Button_Click(object? sender, RoutedEventArgs e)
    {
        OpenFileDialog openFileDig = new OpenFileDialog();
        openFileDig.Title = "选择MagicDraw模型工程文件";
        openFileDig.AllowMultiple = false;
        openFileDig.Filters = new List<FileDialogFilter> { new FileDialogFilter() { Name = "mdzip文件", Extensions = { "mdzip" } } };
        // ShowAsync returns null when the dialog is dismissed, which leaves the text box and path
        // unchanged.
        string[]? result = await openFileDig.ShowAsync(this);

        if (result != null)
        {
            await Dispatcher.UIThread.InvokeAsync(() =>
            {
                // On an empty array, FirstOrDefault gives null, which clears both the text box and
                // the stored path.
                txt_OpenFileName.Text = result.FirstOrDefault();
                if (this.ViewModel != null)
                {
                    this.ViewModel.MdzipFilePath = result.FirstOrDefault();
                }
            });
        }
    }
    private async void Button_Click_OK(object? sender, RoutedEventArgs e)
    {
        Button? s = sender as Button;
        if (s != null && s != null)
        {
            if (string.IsNullOrEmpty(this.txt_OpenFileName.Text))
            {
                // The message box is not awaited, so the handler returns at once and the window
                // stays open.
                _ = Dispatcher.UIThread.InvokeAsync(async () =>
                {
                    await global::MelveRel.AppFrame.UI.ViewModels.SysMessageBox.Show("请选择需要导入的MagicDraw模型！", "提示");
                });
                return;
            }

            if (this.ViewModel != null)
            {
                // Without a view model, clicking OK does nothing.
                Close(DialogResult.OK);
            }
        }
    }

    private void Button_Click_Canel(object? sender, RoutedEventArgs e)
    {
        Close(DialogResult.Cancel);
    }
}
