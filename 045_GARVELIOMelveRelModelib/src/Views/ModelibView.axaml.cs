/*
 * Lets models in the list be dragged out. A left press on a list entry remembers its
 * ModelibEntity, and the first move with the button still held starts a copy drag. The drag
 * carries that entity under the Text format.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using MelveRel.Modelib.Common;

namespace GARVELIO.MelveRel.Modelib.Views;

/// <summary>
/// 模型库页：分组树、所选分组的模型列表和搜索框（DataContext 为 ModelibViewModel）；
/// 列表中的模型可拖到图上使用
/// </summary>
public partial class ModelibView : UserControl
{
    private ModelibEntity? pressedItem;

    public ModelibView()
    {
        AvaloniaXamlLoader.Load(this);
        var list = this.FindControl<ListBox>("ModelibList")!;
        // Both handlers are added for the tunnel phase, so they see pointer events before the
        // ListBox and its items handle them.
        list.AddHandler(PointerPressedEvent, ModelibList_PointerPressed, RoutingStrategies.Tunnel);
        list.AddHandler(PointerMovedEvent, ModelibList_PointerMoved, RoutingStrategies.Tunnel);
    }

    /// <summary>
    /// 拖动模型库原件的数据：文本格式下的 ModelibEntity，图的放置按此格式读取
    /// </summary>
    public static DataObject CreateDragData(ModelibEntity entity)
    {
        var data = new DataObject();
        data.Set(DataFormats.Text, entity);
        return data;
    }

    private void ModelibList_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        // A press with another button, or on an element whose DataContext is not a ModelibEntity,
        // clears the remembered item.
        pressedItem = e.GetCurrentPoint(this).Properties.IsLeftButtonPressed ? (e.Source as Control)?.DataContext as ModelibEntity : null;
    }

    private async void ModelibList_PointerMoved(object? sender, PointerEventArgs e)
    {
        if (pressedItem == null || !e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
        {
            return;
        }
        var entity = pressedItem;
        // Cleared before the drag starts, so moves that arrive while the drag is running return
        // early and start no second drag.
        pressedItem = null;
        await DragDrop.DoDragDrop(e, CreateDragData(entity), DragDropEffects.Copy);
    }
}
