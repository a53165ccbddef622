/*
 * Shows the export dialog, closing it with the result that the view model supplies when it asks to
 * close.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using ReactiveUI;
using GARVELIO.MelveRel.UI.ViewModels;

namespace GARVELIO.MelveRel.UI.Views;

public partial class ExportModelicaView : ReactiveWindow<ExportModelicaViewModel>
{
    public ExportModelicaView()
    {
        InitializeComponent();
        this.WhenActivated(disposables =>
        {
            // The value passed to Close becomes the dialog's result for whoever awaited
            // ShowDialog.
            ViewModel.RequestClose += obj=> { this.Close(obj); };
        });
    }



}
