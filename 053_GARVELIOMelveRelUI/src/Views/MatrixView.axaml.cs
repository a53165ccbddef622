/*
 * Handles drag-and-drop of tree nodes onto the matrix view's row and column element-type targets,
 * row and column range targets, and relation target, and passes accepted nodes to the
 * MatrixViewModel. Each drag handler first decodes the drag payload as a JSON list of
 * MTreeNodeEntity via ExtractDraggedNodes. DragEnter handlers then check each node against the
 * current work to choose Move or None, and DragDrop handlers forward the list to the view model.
 * InitUI must run before any drop has an effect, because it is what sets viewModel.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI;
using MelveRel.AppFrame.UI.Views;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using System.Text.Json;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.UI.ViewModels;

namespace GARVELIO.MelveRel.UI.Views;

/// <summary>
/// 矩阵视图
/// </summary>
public partial class MatrixView : BaseChildView
{
    /// <summary>
    /// 矩阵视图模型
    /// </summary>
    private MatrixViewModel viewModel;

    /// <summary>
    /// 构造函数
    /// </summary>
    public MatrixView()
    {
        // Builds the controls from the XAML; viewModel stays null until InitUI runs.
        InitializeComponent();
    }

    /// <summary>
    /// 初始化UI
    /// </summary>
    public override void InitUI()
    {
        // DataContext has to be assigned before this call, since the view model is read from it
        // rather than created here.
        viewModel = DataContext as MatrixViewModel;
        // The matrix control is handed to the view model before Load is called.
        viewModel.MelveRelMatrix = melveRelMatrix;
        viewModel.Load();
    }
    /// <summary>
    /// 提取拖拽项
    /// </summary>
    /// <param name="e"></param>
    /// <returns></returns>
    private List<MTreeNodeEntity> ExtractDraggedNodes(DragEventArgs e)
    {
        // Only the first item that carries non-empty text is used; the items after it are never
        // looked at.
        foreach (var item in e.DataTransfer.Items)
        {
            var text = item.TryGetText();
            if (!string.IsNullOrEmpty(text))
            {
                try
                {
                    // The first text found decides the result: if it is not a valid node list, the
                    // method returns null straight away even when a later item holds valid JSON.
                    return JsonSerializer.Deserialize<List<MTreeNodeEntity>>(text);
                }
                catch (JsonException)
                {
                    return null;
                }
            }
        }
        // Null means no item carried text, or the text was not a node list. Callers treat null and an empty list alike as nothing
        // dragged.
        return null;
    }
    /// <summary>
    /// 行元素类型拖拽放下事件
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void btnRowElementType_DragDrop(object sender, DragEventArgs e)
    {
        // Drops are filtered only for an empty or unreadable payload; the whole list goes to the
        // view model, including nodes that DragEnter would have refused.
        var nodes = ExtractDraggedNodes(e);
        if (nodes != null && nodes.Count > 0)
            DragNodeOnElementType(true, nodes);
    }
    /// <summary>
    /// 行元素类型拖拽进入事件
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void btnRowElementType_DragEnter(object sender, DragEventArgs e)
    {
        // Decoding happens again on every enter, because no state is kept between DragEnter and
        // DragDrop.
        var nodes = ExtractDraggedNodes(e);
        if (nodes == null || nodes.Count <= 0)
        {
            e.DragEffects = DragDropEffects.None;
            return;
        }

        // One qualifying node is enough. If two nodes are dragged and only one is a chart, Move is
        // still shown because the other node passes.
        if (nodes.Any(node => GetDragDropEffectsOnEleType(node) == DragDropEffects.Move))
            e.DragEffects = DragDropEffects.Move;
        else
            e.DragEffects = DragDropEffects.None;
    }
    /// <summary>
    /// 列元素类型类型放下事件
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void btnColElementType_DragDrop(object sender, DragEventArgs e)
    {
        // Column version of the element-type drop, so it passes false for isRow.
        var nodes = ExtractDraggedNodes(e);
        if (nodes != null && nodes.Count > 0)
            DragNodeOnElementType(false, nodes);
    }
    /// <summary>
    /// 列元素类型拖拽进入事件
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void btnColElementType_DragEnter(object sender, DragEventArgs e)
    {
        // Uses the same element-type rule as the row target, so row and column accept the same
        // nodes.
        var nodes = ExtractDraggedNodes(e);
        if (nodes == null || nodes.Count <= 0)
        {
            e.DragEffects = DragDropEffects.None;
            return;
        }

        if (nodes.Any(node => GetDragDropEffectsOnEleType(node) == DragDropEffects.Move))
            e.DragEffects = DragDropEffects.Move;
        else
            e.DragEffects = DragDropEffects.None;
    }
    /// <summary>
    /// 行筛选拖拽放下事件
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void btnRowRange_DragDrop(object sender, DragEventArgs e)
    {
        // Range drops pass isRow=true; the column range handler passes false.
        var nodes = ExtractDraggedNodes(e);
        if (nodes != null && nodes.Count > 0)
            DragNodeOnRange(true, nodes);
    }
    /// <summary>
    /// 行筛选拖拽进入
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void btnRowRange_DragEnter(object sender, DragEventArgs e)
    {
        var nodes = ExtractDraggedNodes(e);
        if (nodes == null || nodes.Count <= 0)
        {
            e.DragEffects = DragDropEffects.None;
            return;
        }

        // Range targets accept any node whose data item exists in the current work, with no type
        // or schema check.
        if (nodes.Any(node => GetDragDropEffectsOnRange(node) == DragDropEffects.Move))
            e.DragEffects = DragDropEffects.Move;
        else
            e.DragEffects = DragDropEffects.None;
    }
    /// <summary>
    /// 列筛选拖拽放下事件
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void btnColRange_DragDrop(object sender, DragEventArgs e)
    {
        var nodes = ExtractDraggedNodes(e);
        if (nodes != null && nodes.Count > 0)
            DragNodeOnRange(false, nodes);
    }
    /// <summary>
    /// 列筛选拖拽进入
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void btnColRange_DragEnter(object sender, DragEventArgs e)
    {
        var nodes = ExtractDraggedNodes(e);
        if (nodes == null || nodes.Count <= 0)
        {
            e.DragEffects = DragDropEffects.None;
            return;
        }

        if (nodes.Any(node => GetDragDropEffectsOnRange(node) == DragDropEffects.Move))
            e.DragEffects = DragDropEffects.Move;
        else
            e.DragEffects = DragDropEffects.None;
    }
    /// <summary>
    /// 关系筛选拖拽放下事件
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void btnRelationData_DragDrop(object sender, DragEventArgs e)
    {
        // Relation drops carry no row or column flag; the full list goes to SetRelationByNodeData.
        var nodes = ExtractDraggedNodes(e);
        if (nodes != null && nodes.Count > 0)
            DragNodeOnRelation(nodes);
    }
    /// <summary>
    /// 关系筛选拖拽进入
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void btnRelationData_DragEnter(object sender, DragEventArgs e)
    {
        var nodes = ExtractDraggedNodes(e);
        if (nodes == null || nodes.Count <= 0)
        {
            e.DragEffects = DragDropEffects.None;
            return;
        }

        // Move is shown when at least one node resolves to data of type 关系.
        if (nodes.Any(node => GetDragDropEffectsOnRelation(node) == DragDropEffects.Move))
            e.DragEffects = DragDropEffects.Move;
        else
            e.DragEffects = DragDropEffects.None;
    }
    /// <summary>
    /// 拖拽进入
    /// </summary>
    /// <param name="node"></param>
    /// <returns></returns>
    private DragDropEffects GetDragDropEffectsOnEleType(MTreeNodeEntity node)
    {
        // Nodes whose DataId cannot be found in the current work are refused with None.
        if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, node.DataId, out var data))
        {
            // The data's schema must have a customization entry in the current work; without one
            // the node is refused.
            if (!CustomizationExtend.TryGetCustomizationItem(SingleApp.Instance().CurrentWork, data!.SchemaId, out var custom))
            {
                return DragDropEffects.None;
            }
            // Data of type 图表 cannot be used as an element type.
            if (data!.GetDataType() == EnumDataType.图表)
            {
                return DragDropEffects.None;
            }
            // This one schema id is refused explicitly, even when it passes the checks above.
            if (data!.SchemaId == "SYDEVIK-20150326-QUALERA30-PROJECT")
            {
                return DragDropEffects.None;
            }
            // Move is returned only after all three exclusions have been passed.
            return DragDropEffects.Move;
        }
        return DragDropEffects.None;
    }

    /// <summary>
    /// / 拖拽放下
    /// </summary>
    /// <param name="isRow"></param>
    /// <param name="nodes"></param>
    private void DragNodeOnElementType(bool isRow, List<MTreeNodeEntity> nodes)
    {
        // The null-conditional means a drop before InitUI does nothing.
        viewModel?.SetElementTypeByNodeData(isRow, nodes);
    }

    /// <summary>
    /// 拖拽进入
    /// </summary>
    /// <param name="node"></param>
    /// <returns></returns>
    private DragDropEffects GetDragDropEffectsOnRange(MTreeNodeEntity node)
    {
        // The found data item is not inspected; success of the lookup alone decides the effect.
        if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, node.DataId, out var data))
        {
            return DragDropEffects.Move;
        }
        return DragDropEffects.None;
    }

    /// <summary>
    /// / 拖拽放下
    /// </summary>
    /// <param name="nodes"></param>
    private void DragNodeOnRange(bool isRow, List<MTreeNodeEntity> nodes)
    {
        viewModel?.SetRangeByNodeData(isRow, nodes);
    }

    /// <summary>
    /// 拖拽进入
    /// </summary>
    /// <param name="node"></param>
    /// <returns></returns>
    private DragDropEffects GetDragDropEffectsOnRelation(MTreeNodeEntity node)
    {
        // The short-circuit && means GetDataType is called only when the lookup succeeded, so data
        // is set.
        if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, node.DataId, out var data) && data!.GetDataType() == EnumDataType.关系)
        {
            return DragDropEffects.Move;
        }
        return DragDropEffects.None;
    }

    /// <summary>
    /// / 拖拽放下
    /// </summary>
    /// <param name="nodes"></param>
    private void DragNodeOnRelation(List<MTreeNodeEntity> nodes)
    {
        // As with the other drop targets, nothing happens here if InitUI has not yet set
        // viewModel.
        viewModel?.SetRelationByNodeData(nodes);
    }
}
