/*
 * Login window that closes itself, passing the view model's argument as its result, whenever the
 * view model raises RequestClose. Its config button opens a modal settings dialog and copies that
 * dialog's server list back into the view model.
 */
using MelveRel.Collaboration.Impl.ViewModels;
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using ReactiveUI;

namespace MelveRel.Collaboration.Impl;

public partial class CooperationLogInView : ReactiveWindow<CooperationLogInViewModel>
{
    public CooperationLogInView()
    {
        InitializeComponent();

        this.WhenActivated(disposables =>
        {
            ViewModel.RequestClose += obj =>
            {
                Close(obj);
            };
        });
    }

    private void ConfigButton_Click(object? sender, RoutedEventArgs e)
    {
        CooperationConfigView mainWindow = new CooperationConfigView();
        CooperationConfigViewModel viewModel = new CooperationConfigViewModel();
        mainWindow.DataContext = viewModel;
        // The copy runs on Closed, so the list is taken however the dialog is dismissed.
        mainWindow.Closed += (a, i) =>
        {
            ViewModel.ServerAddresses = viewModel.ServerDatas;
        };
        // Data is loaded before the dialog is shown modally over this window.
        viewModel.InitDatas();
        mainWindow.ShowDialog(this);
    }
}
