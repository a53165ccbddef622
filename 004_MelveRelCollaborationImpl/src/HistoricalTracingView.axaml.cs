using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using MelveRel.Collaboration.Impl.BranchViewModels;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using ReactiveUI;
using Avalonia.ReactiveUI;

namespace MelveRel.Collaboration.Impl;

public class HistoricalTracingView : ReactiveWindow<HistoricalTracingViewModel>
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

    [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.7.0")]
    [ExcludeFromCodeCoverage]
    public void InitializeComponent([global::Avalonia.Controls.Primitives.ParameterlessConstructorAttribute]bool loadXaml = true)
    {
        if (loadXaml)
            global::Avalonia.Markup.Xaml.AvaloniaXamlLoader.Load(this);
    }
}
