/*
 * Reactive loading window that, on activation, hooks the view model's load-failure event, starts
 * the view model, and closes itself when loading fails.
 */
using System.Reactive.Linq;
using Avalonia.Controls;
using Avalonia.Input;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.UI.ViewModels;
using ReactiveUI;
using Avalonia.ReactiveUI;

namespace MelveRel.AppFrame.UI.Views;

public partial class LoadingView : ReactiveWindow<LoadingViewModel>
{
    public LoadingView()
    {
        InitializeComponent();

        this.WhenActivated(d =>
        {
            // Hooked before Init so that a failure raised during Init still reaches the handler.
            ViewModel.LoadFailedEvent += ViewModel_LoadFailedEvent;
            ViewModel.Init();
        });
    }

    private void ViewModel_LoadFailedEvent()
    {
        Close();
    }
}
