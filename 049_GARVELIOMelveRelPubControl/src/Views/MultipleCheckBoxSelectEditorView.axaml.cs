/*
 * Multi-select checkbox dialog window whose selection state lives in its view model. Apply and
 * Cancel close it with an OK or Cancel result, and callers read the chosen ids through
 * SelectedDataIds. Pressing anywhere drags the window. Losing focus hides it rather than closing
 * it. On load, focus moves to the search box.
 */
using System;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Core;
using Avalonia.Threading;
using Avalonia.ReactiveUI;
using Ursa.Controls;
using GARVELIO.MelveRel.PubControl.ViewModels;
using GARVELIO.MelveRel.DataService.Converters;

namespace GARVELIO.MelveRel.PubControl.Views;

public partial class MultipleCheckBoxSelectEditorView : ReactiveWindow<MultipleCheckBoxSelectEditorViewModel>
{
    /// <summary>
    /// Empty string when no view model is attached; otherwise the view model's value.
    /// </summary>
    public string SelectedDataIds => GetSelectDataIds();

    /// <summary>
    /// Instantiates the component.
    /// </summary>
    public MultipleCheckBoxSelectEditorView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// 构造方法
    /// </summary>
    /// <param name="vm"></param>
    public MultipleCheckBoxSelectEditorView( MultipleCheckBoxSelectEditorViewModel vm)
    {
        InitializeComponent();
        // Bubbling handler without handled-events opt-in, so only presses that child controls
        // leave unhandled start a window drag.
        this.AddHandler(PointerPressedEvent, this.Window_PointerPressed, RoutingStrategies.Bubble);
        ViewModel = vm;   
    }

    void Border_PointerEntered(object? sender, PointerEventArgs e)
    {
        // Only StackPanel senders whose data is a NodeItemData update the tooltip; any other
        // sender is ignored.
        if (sender is StackPanel img)
        {
            if (img.DataContext is CommonClass.NodeItemData nodeItemData)
            {
                if (DataContext is MultipleCheckBoxSelectEditorViewModel vm)
                {
                    vm.CurrentToolTip = global::MelveRel.AppFrame.Core.SingleApp.Instance().CurrentWork.QualifiedName(nodeItemData.DataId);
                }
            }
        }
    }

    private void Window_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        this.BeginMoveDrag(e);
    }

    private void Apply_Click(object? sender, RoutedEventArgs e) {
        // The result is returned to whoever awaits the dialog.
        this.Close(DialogResult.OK);
    }

    private void Cancel_Click(object? sender, RoutedEventArgs e) {
        this.Close(DialogResult.Cancel);
    }

    private void Clear_Click(object? sender, RoutedEventArgs e)
    {
        if (this.ViewModel != null) {
            this.ViewModel?.ClearSelectDataItems();
        }
    }
    private void Window_Deactivated(object? sender, EventArgs e)
    {
        // Hiding keeps the window instance and its view model alive, unlike Close.
        this.Hide();
        this.Topmost = false;
    }
    
    private string GetSelectDataIds()
    {
        string selectDataIDs = string.Empty;
        if (this.ViewModel!=null)
        {
            selectDataIDs = ViewModel.SelectDataIds;
        }
        return selectDataIDs;
    }

    void Control_OnLoaded(object? sender, RoutedEventArgs e)
    {
        // Deferred to Render priority so focus is set after layout; the caret then sits at the
        // text end, e.g. "abc" gives start and end 3.
        Dispatcher.UIThread.Post(() =>
        {
            TxtSearch.Focus();
            TxtSearch.SelectionStart = TxtSearch.Text?.Length ?? 0;
            TxtSearch.SelectionEnd = TxtSearch.SelectionStart;
        }, DispatcherPriority.Render);
    }
}
