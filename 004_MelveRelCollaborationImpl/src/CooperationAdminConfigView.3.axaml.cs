/*
 * Code-behind for a reactive window whose text boxes edit DisplayItemModel items. Losing focus
 * commits the edit and keeps focus if it is rejected, Escape cancels it, and a tunnelling pointer
 * handler consumes presses on each box.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.ReactiveUI;
using Sydevik.Qualera.Collaboration.Client.ViewModels;
using GARVELIO.MelveRel.ConfigurationCache;
using Sydevik.Qualera.Collaboration.Model;
using Avalonia.Interactivity;
using GARVELIO.MelveRel.Extend;

namespace MelveRel.Collaboration.Impl;

public partial class CooperationAdminConfigView : ReactiveWindow<CooperationAdminConfigViewModel>
{
    public CooperationAdminConfigView()
    {

        InitializeComponent();
    }

    /// <summary>
    /// The sender's DataContext must be a DisplayItemModel; any other sender is ignored.
    /// </summary>
    private void TextBox_LostFocus(object? sender, RoutedEventArgs e)
    {
        if (sender is TextBox textBox && textBox.DataContext is DisplayItemModel item)
        {
            // 先验证，如果验证不通过则阻止 LostFocus 导致属性回滚
            if (!item.TryApplyEdit())
            {
                // 阻止默认处理：重新聚焦文本以便用户继续编辑
                e.Handled = true;
                // Returning focus keeps the rejected text in place so it can be corrected.
                textBox.Focus();
            }
        }
    }

    private void TextBox_KeyDown(object? sender, KeyEventArgs e)
    {
        if (sender is TextBox textBox && textBox.DataContext is DisplayItemModel item)
        {
            if (e.Key == Key.Escape)
            {
                // Cancelling is paired with clearing IsEditing so the item leaves edit state too.
                item.CancelEdit();
                item.IsEditing = false;
                e.Handled = true;
            }
        }
    }

    private void TextBox_AttachedToVisualTree(object? sender, VisualTreeAttachmentEventArgs e)
    {
        if (sender is TextBox textBox)
        {
            // 捕获鼠标点击，阻止事件到达 TreeView
            textBox.AddHandler(PointerPressedEvent, TextBox_PreviewMouseDown, RoutingStrategies.Tunnel);
        }
    }

    private void TextBox_PreviewMouseDown(object? sender, PointerPressedEventArgs e)
    {
        // 阻止事件继续传递，防止 TreeView 折叠节点
        e.Handled = true;
    }
}
