/*
 * Hosts the export-to-project-template view model and closes when it raises RequestClose, handing
 * the event's value back as the window result; Cancel closes with none.
 */
using Avalonia.Controls;
using ReactiveUI;
using Avalonia.ReactiveUI;
using GARVELIO.MelveRel.PubControl.ViewModels;

namespace GARVELIO.MelveRel.PubControl;

public partial class ExportToProjectTemplateView : ReactiveWindow<ExportToProjectTemplateViewModel>
{
    public ExportToProjectTemplateView(ExportToProjectTemplateViewModel model)
    {
        InitializeComponent();
        // Setting DataContext also fills ViewModel, which the activation handler below reads.
        DataContext = model;
        this.WhenActivated(disposables =>
        {
            ViewModel.RequestClose += (obj) => { Close(obj); };
        });
    }

    private void CancelButton_OnClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        // Closes without a result, so a caller awaiting the dialog gets the default value.
        Close();;
    }
}
