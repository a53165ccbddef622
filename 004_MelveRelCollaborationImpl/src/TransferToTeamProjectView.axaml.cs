/*
 * Avalonia window that closes itself when its view model raises RequestClose after activation,
 * handing the raised object back as the window's dialog result.
 */
using Avalonia.Markup.Xaml;
using ReactiveUI;
using Avalonia.ReactiveUI;
using MelveRel.Collaboration.Impl.ViewModels;

namespace MelveRel.Collaboration.Impl;

public partial class TransferToTeamProjectView : ReactiveWindow<TransferToTeamProjectViewModel>
{
    public TransferToTeamProjectView()
    {
        InitializeComponent();

        this.WhenActivated(disposables =>
        {
            ViewModel!.RequestClose += obj =>
            {
                // The object becomes the result of any awaiting ShowDialog call.
                Close(obj);
            };
        });
    }
}
