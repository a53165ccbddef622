/*
 * Closes the window with the view model's close request argument as the dialog result whenever the
 * view model raises RequestClose.
 */
using System.Diagnostics.CodeAnalysis;
using Avalonia.Markup.Xaml;
using Avalonia.Controls;
using MelveRel.Collaboration.Impl.BranchViewModels;
using Avalonia.ReactiveUI;
using ReactiveUI;

namespace MelveRel.Collaboration.Impl;

public partial class BranchMergeView : ReactiveWindow<BranchMergeViewModel>
{
    public BranchMergeView()
    {
        InitializeComponent();

        // Subscribing on activation relies on ViewModel already being assigned; the null-forgiving
        // operator assumes it.
        this.WhenActivated(disposables =>
        {
            ViewModel!.RequestClose += (obj) => 
            {
                Close(obj);
            };
        });
    }
}
