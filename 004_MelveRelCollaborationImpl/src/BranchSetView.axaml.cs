/*
 * Shows a BranchSetViewModel in a window and closes the window when the view model raises
 * RequestClose.
 */
using MelveRel.Collaboration.Impl.BranchViewModels;
using Avalonia.Controls;
using ReactiveUI;
using Avalonia.ReactiveUI;

namespace MelveRel.Collaboration.Impl;

public partial class BranchSetView : ReactiveWindow<BranchSetViewModel>
{
    public BranchSetView()
    {
        InitializeComponent();

        this.WhenActivated(disposables =>
        {
            ViewModel.RequestClose += (obj) =>
            {
                // The raised value becomes the dialog result returned to whoever awaited
                // ShowDialog on this window.
                this.Close(obj);
            };
        });
    }
}
