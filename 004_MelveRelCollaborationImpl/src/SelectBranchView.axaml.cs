/*
 * Avalonia window for a branch-selection view model that closes itself when the view model raises
 * RequestClose, passing along the event's value.
 */
using MelveRel.Collaboration.Impl.BranchViewModels;
using ReactiveUI;
using Avalonia.ReactiveUI;

namespace MelveRel.Collaboration.Impl;

public partial class SelectBranchView : ReactiveWindow<SelectBranchViewModel>
{
    public SelectBranchView()
    {
        InitializeComponent();

        this.WhenActivated(disposables =>
        {
            ViewModel!.RequestClose += (obj) =>
            {
                // The event argument becomes the window's dialog result, returned to whoever
                // awaited ShowDialog.
                Close(obj);
            };
        });
    }
}
