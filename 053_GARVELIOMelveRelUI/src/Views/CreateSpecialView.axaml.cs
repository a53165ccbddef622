/*
 * Code-behind for a ReactiveUI window that closes itself when its view model raises RequestClose,
 * passing the event's argument to Close as the dialog result.
 */
using System.Runtime.CompilerServices;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Metadata;
using Avalonia.ReactiveUI;
using ReactiveUI;
using GARVELIO.MelveRel.PubControl.Views;
using GARVELIO.MelveRel.UI.ViewModels;

namespace GARVELIO.MelveRel.UI.Views;

public partial class CreateSpecialDiagramView : ReactiveWindow<CreateSpecialDiagramViewModel>
{
    public CreateSpecialDiagramView()
    {
        InitializeComponent();
        // Subscribing inside WhenActivated waits until the window is activated, when ViewModel is
        // expected to be set.
        this.WhenActivated(disposables => { ViewModel.RequestClose += obj => { this.Close(obj); }; });
    }
}
