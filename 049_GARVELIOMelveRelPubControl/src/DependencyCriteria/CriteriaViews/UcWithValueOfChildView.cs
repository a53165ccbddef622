/*
 * Avalonia user control that loads its XAML layout and, when built with a
 * UcWithValueOfChildViewModel, uses that view model as the binding source for its XAML.
 */
using System.Diagnostics.CodeAnalysis;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;

using GARVELIO.MelveRel.PubControl.DependencyCriteria.CriteriaViewModel;
using Avalonia.Controls.Primitives;
using DynamicData;

namespace GARVELIO.MelveRel.PubControl.DependencyCriteria.CriteriaViews;

public partial class UcWithValueOfChildView : UserControl
{
    /// <summary>
    /// Leaves DataContext unset, so bindings resolve against whatever DataContext the control
    /// inherits from its parent or is given later.
    /// </summary>
    public UcWithValueOfChildView()
    {
        InitializeComponent();
    }

    public UcWithValueOfChildView(UcWithValueOfChildViewModel vm)
    {
        InitializeComponent();
        // Set after InitializeComponent, so the controls it created bind to vm.
        DataContext = vm;
    }

    private async void Button_Click(object? sender, RoutedEventArgs e)
    {
    }
}
