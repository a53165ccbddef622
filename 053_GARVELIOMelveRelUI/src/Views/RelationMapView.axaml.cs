/*
 * Connects a relation diagram and a depth spinner to a RelationMapViewModel, and accepts tree
 * nodes dragged onto four buttons: context, relation, element type and range. InitUI must run
 * after DataContext is assigned. It casts the context, subscribes to DepthChanged, hands the
 * diagram control to the view model and then calls Load. Each drop target decodes the drag payload
 * with ExtractDraggedNodes and, during DragEnter, looks each node up in the current work's data
 * items to choose a drag effect. On drop it passes the nodes to a view model setter. Size changes
 * are copied to the scroll viewer and to the view model, and focusing the diagram sets the
 * shortcut region.
 */
using GARVELIO.MelveRel.UI.ViewModels;
using System;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Input;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Presenters;
using System.Linq;
using System.Text.Json;
using System.Collections.Generic;
using MelveRel.AppFrame.UI.Views;
using GARVELIO.MelveRel.CommonClass;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.ShortcutService.Models;
using GARVELIO.MelveRel.ShortcutService;
using GARVELIO.MelveRel.Interface;

namespace GARVELIO.MelveRel.UI.Views;

public partial class RelationMapView : BaseChildView
{
    /// <summary>
    /// Assigned only in InitUI, so the handlers below that test it for null can run safely before
    /// InitUI.
    /// </summary>
    private RelationMapViewModel viewModel = null!;

    public RelationMapView()
    {
        InitializeComponent(true);
    }

    public override void InitUI()
    {
        // The cast throws if DataContext is not a RelationMapViewModel, so InitUI cannot run
        // before the view's data context is set.
        viewModel = (RelationMapViewModel)DataContext!;
        viewModel.DepthChanged += ViewModel_DepthChanged;

        // The diagram control is handed to the view model before Load is called.
        viewModel.relationDiagram = diagram;
        viewModel.Load();
    }

    private void ViewModel_DepthChanged(decimal obj)
    {
        // Copies a depth chosen inside the view model back into the spinner so the two stay in
        // step.
        depth.Value = obj;
    }

    private void DiagramPanel_SizeChanged(object? sender, SizeChangedEventArgs e)
    {
        // The scroll viewer is resized to the panel's full new height and width.
        scrollDiagram.Height = e.NewSize.Height;
        scrollDiagram.Width = e.NewSize.Width;
    }

    private void NumericUpDown_ValueChanged(object? sender, NumericUpDownValueChangedEventArgs e)
    {
        // A depth of 0 is not accepted. If the spinner reaches 0, it is reset to 1 and the view
        // model receives 1. Any other value, for example 3, passes through unchanged.
        var d = 1;
        var val = e.NewValue;
        if (e.NewValue == 0)
        {
            val = d;
            depth.Value = d;
        }
        viewModel.Depth = val;
        // The depth is also reported to the view model as the named property "depth", with the
        // value formatted by ToString.
        viewModel.RefreshProperty("depth", val.ToString());
    }

    private void btnOption_Click(object? sender, RoutedEventArgs e)
    {
        // The options menu is built by the view model and opened anchored to the clicked button.
        if (sender is Button button)
        {
            (DataContext as RelationMapViewModel)!.GetoptionContextMenu().Open(button);
        }
    }
    /// <summary>
    /// Only the first item with non-empty text is read, as a JSON list of tree nodes. The result is
    /// null when no item has text or that text is not valid JSON.
    /// </summary>
    private List<MTreeNodeEntity> ExtractDraggedNodes(DragEventArgs e)
    {
        // Items are checked in order, and items with no text are skipped.
        foreach (var item in e.DataTransfer.Items)
        {
            var text = item.TryGetText();
            if (!string.IsNullOrEmpty(text))
            {
                List<MTreeNodeEntity>? nodeEntities;
                try
                {
                    nodeEntities = JsonSerializer.Deserialize<List<MTreeNodeEntity>>(text);
                }
                catch (JsonException)
                {
                    // Malformed JSON ends the search at once; later items are not tried.
                    return null!;
                }
                // This can still be null when the text is the JSON literal null, which callers
                // treat the same as an empty list.
                return nodeEntities!;

            }
        }
        return null!;
    }

    private void btnContext_DragEnter(object? sender, DragEventArgs e)
    {
        var nodes = ExtractDraggedNodes(e);

        // An empty or undecodable payload refuses the drop.
        if (nodes == null || nodes.Count <= 0)
        {
            e.DragEffects = DragDropEffects.None;
            return;
        }

        foreach (var node in nodes)
        {
            // The first node found in the current work decides the effect. Nodes that are not
            // found are skipped, and if none is found, DragEffects is left unchanged.
            if (SingleApp.Instance().CurrentWork!.TryGetDataItem(node.DataId, out DataItem? tDataItem) && viewModel != null)
            {
                // 检查是否已处于拖拽上下文中
                if (viewModel._contextValue == tDataItem!.Id)
                {
                    e.DragEffects = DragDropEffects.None;
                    return;
                }

                // Copy is offered when the node is not already the current context value.
                e.DragEffects = DragDropEffects.Copy;
                return;
            }
        }


    }

    private void btnContext_DragDrop(object? sender, DragEventArgs e)
    {
        var nodes = ExtractDraggedNodes(e);

        if (nodes == null || nodes.Count <= 0)
        {
            return;
        }

        foreach (var node in nodes)
        {
            // Drop repeats no DragEnter check; every decoded node is passed to the view model in
            // list order.
            viewModel?.SetRelationMapContextByNodeData(node);
        }
    }

    private void btnRelation_DragEnter(object? sender, DragEventArgs e)
    {
        var nodes = ExtractDraggedNodes(e);

        if (nodes == null || nodes.Count <= 0)
        {
            e.DragEffects = DragDropEffects.None;
            return;
        }

        // Move is offered when at least one node is a FILE data item. Otherwise DragEffects is not
        // assigned here.
        if (nodes.Any(x => GetDragDropEffectsOnRelation(x) == DragDropEffects.Move))
        {
            e.DragEffects = DragDropEffects.Move;
            return;
        }
    }
    private void btnRelation_DragDrop(object? sender, DragEventArgs e)
    {
        var nodes = ExtractDraggedNodes(e);

        if (nodes != null && nodes.Count > 0)
        {
            // The whole list is passed, including nodes that did not qualify in DragEnter.
            DragNodeOnRelation(nodes);
        }
    }

    private void btnElementType_DragEnter(object? sender, DragEventArgs e)
    {
        var nodes = ExtractDraggedNodes(e);

        if (nodes == null || nodes.Count <= 0)
        {
            e.DragEffects = DragDropEffects.None;
            return;
        }

        // At least one node must pass GetDragDropEffectsOnEleType for Move to be offered.
        if (nodes.Any(x => GetDragDropEffectsOnEleType(x) == DragDropEffects.Move))
        {
            e.DragEffects = DragDropEffects.Move;
            return;
        }
    }
    private void btnElementType_DragDrop(object? sender, DragEventArgs e)
    {
        var nodes = ExtractDraggedNodes(e);

        if (nodes != null && nodes.Count > 0)
        {
            DragNodeOnElementType(nodes);
        }
    }

    private void btnRange_DragEnter(object? sender, DragEventArgs e)
    {
        var nodes = ExtractDraggedNodes(e);

        if (nodes == null || nodes.Count <= 0)
        {
            e.DragEffects = DragDropEffects.None;
            return;
        }

        // The first node that resolves sets the effect, which is always Move, and the loop stops
        // after it.
        foreach (var node in nodes.Where(item => GetDragDropEffectsOnRange(item) == DragDropEffects.Move))
        {
            e.DragEffects = GetDragDropEffectsOnRange(node);
            break;
        }
    }
    private void btnRange_DragDrop(object? sender, DragEventArgs e)
    {
        var nodes = ExtractDraggedNodes(e);

        if (nodes != null && nodes.Count > 0)
        {
            DragNodeOnRange(nodes);
        }
    }

    /// <summary>
    /// 判断是否关系拖拽。
    /// </summary>
    /// <param name="node"></param>
    /// <returns></returns>
    private DragDropEffects GetDragDropEffectsOnRelation(MTreeNodeEntity node)
    {
        // The && short-circuits, so the FILE check only runs when the lookup succeeded and item is
        // set.
        var tDataItem = SingleApp.Instance().CurrentWork!.TryGetDataItem(node.DataId, out DataItem? item);
        if (tDataItem && ExtendMethodService.GetDataType(item!) == EnumDataType.FILE)
        {
            return DragDropEffects.Move;
        }

        return DragDropEffects.None;
    }

    /// <summary>
    /// 处理关系拖拽。
    /// </summary>
    /// <param name="nodes"></param>
    private void DragNodeOnRelation(List<MTreeNodeEntity> nodes)
    {
        if (viewModel != null)
        {
            viewModel.SetRelationByNodeData(nodes);
        }
    }

    /// <summary>
    /// 判断元素类型拖拽。
    /// </summary>
    /// <param name="node"></param>
    /// <returns></returns>
    private DragDropEffects GetDragDropEffectsOnEleType(MTreeNodeEntity node)
    {
        if (SingleApp.Instance().CurrentWork!.TryGetDataItem(node.DataId, out DataItem? item))
        {
            // The item's schema must exist as a customization item in the current work, or the
            // drag is refused.
            if (!SingleApp.Instance().CurrentWork!.TryGetCustomizationItem(item!.SchemaId, out CustomizationItem? schemaItem))
            {
                return DragDropEffects.None;
            }
            // An item with this one fixed schema id is refused even when its customization item
            // exists.
            if (item!.SchemaId == "SYDEVIK-20150326-QUALERA30-PROJECT")
            {
                return DragDropEffects.None;
            }

            // Project data items are also refused. Any other type that passed the checks above
            // gets Move.
            if (ExtendMethodService.GetDataType(item!) == EnumDataType.Project)
            {
                return DragDropEffects.None;
            }

            return DragDropEffects.Move;
        }

        return DragDropEffects.None;
    }

    /// <summary>
    /// 处理元素类型拖拽。
    /// </summary>
    /// <param name="nodes"></param>
    private void DragNodeOnElementType(List<MTreeNodeEntity> nodes)
    {
        if (viewModel != null)
        {
            viewModel.SetElementTypeByNodeData(nodes);
        }
    }

    /// <summary>
    /// 判断子范围拖拽。
    /// </summary>
    /// <param name="node"></param>
    /// <returns></returns>
    private DragDropEffects GetDragDropEffectsOnRange(MTreeNodeEntity node)
    {
        if (SingleApp.Instance().CurrentWork!.TryGetDataItem(node.DataId, out DataItem? item))
        {
            // Any node found in the current work qualifies, whatever its data type.
            return DragDropEffects.Move;
        }

        return DragDropEffects.None;
    }

    /// <summary>
    /// 处理子范围拖拽。
    /// </summary>
    /// <param name="nodes"></param>
    private void DragNodeOnRange(List<MTreeNodeEntity> nodes)
    {
        if (viewModel != null)
        {
            viewModel.SetRangeByNodeData(nodes);
        }
    }

    private void ScrollDiagram_OnSizeChanged(object? sender, SizeChangedEventArgs e)
    {
        if (viewModel != null)
        {
            // The viewport is the visible area of the scroll viewer, not the full content size.
            viewModel.ScrollViewHeight = scrollDiagram!.Viewport.Height;
            viewModel.ScrollViewWidth = scrollDiagram.Viewport.Width;
        }
    }

    private void Diagram_OnGotFocus(object? sender, GotFocusEventArgs e)
    {
        // Whenever the diagram gains focus, the diagram map becomes the current shortcut region.
        KeyBindingLibraryInitializer.RegionManager.CurrentRegion = RegionType.DiagramMap;
    }
}
