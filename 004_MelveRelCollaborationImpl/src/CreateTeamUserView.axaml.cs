/*
 * Window that closes itself whenever its view model raises RequestClose, with the subscription
 * made on activation.
 */
using MelveRel.Collaboration.Impl.ViewModels;
using Avalonia.ReactiveUI;
using ReactiveUI;
namespace MelveRel.Collaboration.Impl;

public partial class CreateTeamUserView : ReactiveWindow<CreateTeamUserViewModel>
{
    public CreateTeamUserView()
    {
        InitializeComponent();
        this.WhenActivated(disposables =>
        {
             ViewModel.RequestClose += (obj) =>
            {
                 // The event argument becomes the window's close result, which an awaited
                 // ShowDialog call returns.
                 this.Close(obj);
            };
        });
    }
}
