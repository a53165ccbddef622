/*
 * Dialog window for Simulink import options, bound to the model passed in; Cancel closes it
 * without a result, while the model's RequestClose event closes it with one.
 */
using System.Reactive.Disposables;
using Avalonia.Interactivity;
using ReactiveUI;
using Avalonia.ReactiveUI;

namespace GARVELIO.MelveRel.Matlab;

public partial class SimulinkImportOptions : ReactiveWindow<SimulinkImportOptionsModel>
{
    public SimulinkImportOptions(SimulinkImportOptionsModel model)
    {
        InitializeComponent();

        // ReactiveWindow keeps ViewModel in step with DataContext, so ViewModel is already set
        // when the activation handler below reads it.
        DataContext = model;

        this.WhenActivated(disposables =>
        {
            ViewModel.RequestClose += obj => Close(obj);
        });
    }

    private void CancelButton_OnClick(object? sender, RoutedEventArgs e)
    {
        Close();
    }
}
