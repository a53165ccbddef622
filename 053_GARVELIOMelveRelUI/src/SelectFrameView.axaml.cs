/*
 * A ReactiveUI window that closes itself when its view model raises RequestClose, and passes
 * checkbox toggles on tree nodes to the view model.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using ReactiveUI;
using Avalonia.ReactiveUI;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.UI.ViewModels;

namespace GARVELIO.MelveRel.UI;

public partial class SelectFrameView : ReactiveWindow<SelectFrameViewModel>
{
    public SelectFrameView()
    {
        InitializeComponent();
        this.WhenActivated(disposables =>
        {
            ViewModel!.RequestClose += (obj) =>
            {
                // The event payload becomes the window's dialog result for whoever awaits it.
                Close(obj);
            };
        });
    }

    public SelectFrameView(SelectFrameViewModel vm)
    {
        InitializeComponent();
        this.WhenActivated(disposables =>
        {
            ViewModel!.RequestClose += (obj) =>
            {
                Close(obj);
            };
        });
        // The activation block runs only once the window is shown, so this view model is already
        // set by then.
        ViewModel = vm;
    }

    private void CheckBox_CheckedChanged(object? sender, RoutedEventArgs e)
    {
        if (sender is CheckBox checkBox)
        {
            // This is nullable, so an indeterminate state is passed on as null.
            var bChecked = checkBox.IsChecked;
            if (ViewModel != null)
            {
                // Checkboxes whose data context is not an MTreeNodeEntity are ignored.
                if (checkBox.DataContext is MTreeNodeEntity nd && nd != null)
                {
                    ViewModel.ModeTreeNodeCheckedChanged(bChecked, nd);
                }
            }
        }
    }
}
