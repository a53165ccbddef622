using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using MelveRel.Collaboration.Impl.BranchViewModels;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using ReactiveUI;
using Avalonia.ReactiveUI;

namespace MelveRel.Collaboration.Impl;

public partial class HistoricalTracingView : ReactiveWindow<HistoricalTracingViewModel>
{
    public HistoricalTracingView()
    {
        InitializeComponent();
        this.WhenActivated(disposables =>
        {
            ViewModel.RequestClose += (obj) =>
            {
                Close(obj);
            };
        });
    }

}
