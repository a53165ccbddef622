/*
 * Avalonia window for a TeamAuthorityModel that closes itself when the view model raises
 * RequestClose.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using MelveRel.Collaboration.Impl.ViewModels;
using ReactiveUI;
using Avalonia;

namespace MelveRel.Collaboration.Impl;

public partial class TeamAuthority : ReactiveWindow<TeamAuthorityModel>
{
    public TeamAuthority()
    {
        InitializeComponent();
        this.WhenActivated(disposables =>
        {
            // Runs at activation, so ViewModel must be set by then; the raised object is passed to
            // Close as the window's result.
            ViewModel.RequestClose += obj => { Close(obj); };
        });
    }
}
