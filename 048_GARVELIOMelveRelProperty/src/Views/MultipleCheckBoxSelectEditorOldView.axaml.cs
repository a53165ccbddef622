/*
 * A dialog window for picking data items by checkbox that reports the chosen IDs through
 * SelectedDataIds, which simply reads the view model's SelectDataIds string. Hovering an item
 * shows its qualified name as a tooltip. Apply and Cancel close the window with an OK or Cancel
 * dialog result. Clear delegates to the view model. Losing focus hides the window instead of
 * closing it.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.ReactiveUI;
using System;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Property.ViewModels;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Core;

namespace GARVELIO.MelveRel.Property.Views;

public partial class MultipleCheckBoxSelectEditorOldView : ReactiveWindow<MultipleCheckBoxSelectEditorOldViewModel>
{
    public string SelectedDataIds
    {
        get { return GetSelectDataIds(); }
    }
    public MultipleCheckBoxSelectEditorOldView()
    {
        InitializeComponent();
    }

    public MultipleCheckBoxSelectEditorOldView(MultipleCheckBoxSelectEditorOldViewModel vm)
    {
        InitializeComponent();
        // Tunnel routing makes this handler run before child controls see the press, so pressing
        // anywhere starts a window drag. Only this constructor registers it; the parameterless one
        // does not.
        AddHandler(PointerPressedEvent, Window_PointerPressed, RoutingStrategies.Tunnel);
        ViewModel = vm;
    }

    private void Border_PointerEntered(object? sender, PointerEventArgs e)
    {
        if (sender is StackPanel stackPanel && stackPanel.DataContext is NodeItemData nodeItemData && DataContext is MultipleCheckBoxSelectEditorOldViewModel vm)
        {
            // The tooltip is resolved from the hovered item's DataId through the current work's
            // qualified-name lookup.
            vm.CurrentToolTip = SingleApp.Instance().CurrentWork!.QualifiedName(nodeItemData.DataId);
        }
    }

    private void Window_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        BeginMoveDrag(e);
    }

    /// <summary>
    /// 应用
    /// </summary>
    private void Apply_Click(object? sender, RoutedEventArgs e)
    {
        Close(Ursa.Controls.DialogResult.OK);
    }
    /// <summary>
    /// 取消
    /// </summary>
    private void Cancel_Click(object? sender, RoutedEventArgs e)
    {
        Close(Ursa.Controls.DialogResult.Cancel);
    }
    /// <summary>
    /// 清除
    /// </summary>
    private void Clear_Click(object? sender, RoutedEventArgs e)
    {
        if (ViewModel != null)
        {
            ViewModel?.ClearSelectDataItems();

        }
    }
    private void Window_Deactivated(object? sender, EventArgs e)
    {
        // Hiding rather than closing keeps the window instance, and clearing Topmost stops the
        // hidden window from staying above others.
        Hide();
        Topmost = false;
    }

    private string GetSelectDataIds()
    {
        string strDataIds = string.Empty;
        if (ViewModel != null)
        {
            strDataIds = ViewModel?.SelectDataIds;
        }
        return strDataIds;
    }

    /// <summary>
    /// 页面加载光标自动停留在文本框
    /// </summary>
    private void Control_OnLoaded(object sender, RoutedEventArgs e)
    {
        // Posting at Render priority defers the focus until after this Loaded handler returns.
        Dispatcher.UIThread.Post(new Action(() =>
        {
            TxtSearch.Focus();
            // Puts the caret at the end with nothing selected. With text "abc", start and end are
            // both 3; with null text, both are 0.
            TxtSearch.SelectionStart = TxtSearch.Text?.Length ?? 0;
            TxtSearch.SelectionEnd = TxtSearch.SelectionStart;
        }), DispatcherPriority.Render);
    }
}
