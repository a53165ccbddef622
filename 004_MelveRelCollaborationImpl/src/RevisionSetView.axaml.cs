/*
 * Avalonia window for a RevisionSetViewModel that closes itself when the view model raises
 * RequestClose, once the window is activated.
 */
using Avalonia;
using Avalonia.Controls;
using MelveRel.Collaboration.Impl.BranchViewModels;
using Avalonia.ReactiveUI;
using Avalonia.Input;
using Avalonia.Interactivity;
using ReactiveUI;

namespace MelveRel.Collaboration.Impl
{
    public partial class RevisionSetView : ReactiveWindow<RevisionSetViewModel>
    {
        public RevisionSetView()
        {
            InitializeComponent();
            this.WhenActivated(disposables =>
            {
                // The object raised with RequestClose is passed to Close as the dialog result for
                // whoever showed this window.
                ViewModel.RequestClose += obj => Close(obj);
            });
        }

    }
}
