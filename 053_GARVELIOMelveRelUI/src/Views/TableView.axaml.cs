/*
 * Code-behind for a table view. A right button press on the embedded table builds and opens a new
 * context menu from the TableViewModel, and toolbar buttons open the column, classifier and create
 * menus. Tree nodes can be dragged onto the element-type box, the range box and table rows.
 * Dragged data arrives as text that ExtractDraggedNodes parses as a JSON list of MTreeNodeEntity;
 * DragEnter handlers test the nodes against the current work to pick the effect, and DragDrop
 * handlers pass the whole list to the view model. InitUI does nothing until the inner table has a
 * DataContext.
 */
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.Views;
using Avalonia.Controls;
using Avalonia.Input;
using System;
using System.Collections.Generic;
using System.Linq;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Property.ViewModels;
using GARVELIO.MelveRel.Property.Views;
using GARVELIO.MelveRel.UI.ViewModels;
using Avalonia.Interactivity;
using System.Text.Json;
using Avalonia.VisualTree;
using Avalonia.Controls.Primitives;


namespace GARVELIO.MelveRel.UI.Views
{
    public partial class TableView : BaseChildView
    {
        /// <summary>
        /// Holds the last menu opened by a right click; both pointer handlers close it if it is
        /// still open before replacing it, so this view shows at most one such menu at a time.
        /// </summary>
        private ContextMenu contextMenu;
        public TableView()
        {
            InitializeComponent();
            baseTable.SetTableBorderThickness(new Avalonia.Thickness(0));
            // Only PointerPressed is subscribed here; the handler depends on the sender being the
            // inner BaseTableView and returns at once otherwise.
            baseTable.PointerPressed += BaseTable_PointerPressed;

        }
        /// <summary>
        /// 当鼠标按下时触发
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BaseTable_PointerPressed(object? sender, PointerPressedEventArgs e)
        {
            // 3 判断sender是不是BaseTableView
            if (sender is not BaseTableView table) return;

            // 4 获取鼠标按键状态
            var pointerPoint = e.GetCurrentPoint(table);
            // Both flags come from the press point relative to the table; if both buttons are
            // down, the log below reports the left button while the right-button branch still
            // opens the menu.
            var isLeft = pointerPoint.Properties.IsLeftButtonPressed;
            var isRight = pointerPoint.Properties.IsRightButtonPressed;

            // 5 打印当前点击的是左键还是右键
            if (isLeft)
            {
                Console.WriteLine("点击了鼠标左键");
            }
            else if (isRight)
            {
                Console.WriteLine("点击了鼠标右键");
            }

            // 6 命中测试：当前鼠标在BaseTableView中是否点击数据，若不是数据控件
            var clickedVisual = table.GetVisualAt(pointerPoint.Position);

            // Stays false when nothing is under the pointer; otherwise it is true when the hit
            // visual sits anywhere inside a TreeDataGridRow, for example a cell's text.
            bool isDataItemClicked = false;
            if (clickedVisual != null)
            {
                // 判断是否点击在数据行上
                isDataItemClicked = clickedVisual.FindAncestorOfType<TreeDataGridRow>() != null;
            }


            // 是右键
            if (isRight)
            {
                // 先判断DataContext是不是TableViewModel
                if (this.DataContext is not TableViewModel tableViewModel) return;
                if (tableViewModel == null) return;

                // The selection state, not the hit test, decides what FillDataItemMenu receives: a
                // right click on empty space while a row is still selected passes false.
                var isRowNull = tableViewModel.BaseTable.CurrentSelectedRow == null;


                // On the first right click the field is null and this step is skipped.
                if (this.contextMenu != null && this.contextMenu.IsOpen)
                {
                    this.contextMenu.Close();
                }

                // A new menu is built on every click so its items match the current selection;
                // Pointer placement anchors it at the pointer with baseTable as its target.
                this.contextMenu = new ContextMenu();
                tableViewModel.FillDataItemMenu(this.contextMenu, isRowNull);
                this.contextMenu.PlacementTarget = baseTable;
                this.contextMenu.Placement = PlacementMode.Pointer;
                this.contextMenu.Open(baseTable);

            }
        }

        /// <summary>
        /// Builds the same menu as the right-button branch of BaseTable_PointerPressed, keyed on
        /// the button whose press began this release; if both handlers fire for one click, the
        /// second closes the first menu and opens another.
        /// </summary>
        private void BaseTable_PointerReleased(object? sender, PointerReleasedEventArgs e)
        {
            // 检查是哪个按键被释放前是按下的
            if (e.InitialPressMouseButton == MouseButton.Right)
            {
                // 先判断DataContext是不是TableViewModel
                if (this.DataContext is not TableViewModel tableViewModel) return;
                if (tableViewModel == null) return;

                var isRowNull = tableViewModel.BaseTable.CurrentSelectedRow == null;


                if (this.contextMenu != null && this.contextMenu.IsOpen)
                {
                    this.contextMenu.Close();
                }

                this.contextMenu = new ContextMenu();
                tableViewModel.FillDataItemMenu(this.contextMenu, isRowNull);
                this.contextMenu.PlacementTarget = baseTable;
                this.contextMenu.Placement = PlacementMode.Pointer;
                this.contextMenu.Open(baseTable);

            }
        }

        public override void InitUI()
        {
            // The inner view model is copied into TableViewModel.BaseTable before Load, so Load
            // already sees it.
            if (this.baseTable.DataContext != null)
            {
                (this.DataContext as TableViewModel).BaseTable = this.baseTable.DataContext as BaseTableViewModel;
                (this.DataContext as TableViewModel).Load();

                // 为了选择元素类型或范围时，能选中数据
                var bt = (this.DataContext as TableViewModel).BaseTable;
                // BaseTable is null when the inner DataContext is not a BaseTableViewModel,
                // because the as cast yields null.
                if (bt != null)
                    bt.CurrentTreeDataGrid = this.baseTable.DisplayTreeDataGrid;
            }
        }

        private void btnCol_Click(object? sender, RoutedEventArgs e)
        {
            if (sender is Button btn)
            {
                // The column menu opens even when it has no items, unlike the classifier and
                // create menus.
                var menu = (this.DataContext as TableViewModel).GetColContextMenu();
                menu.Open(btn);

            }
        }
        // 菜单有内容时才呈现
        private void btnDisplayClassifer_Click(object? sender, RoutedEventArgs e)
        {
            if (sender is Button btn)
            {
                var menu = (this.DataContext as TableViewModel).GetDisplayClassiferContextMenu();
                if (menu.Items.Any())
                {
                    menu.Open(btn);
                }


            }
        }

        private void btnCreate_Click(object? sender, RoutedEventArgs e)
        {
            if (sender is Button btn)
            {
                var menu = (this.DataContext as TableViewModel).GetCreateContextMenu();
                // Same rule as the classifier button, checked with Count instead of Any.
                if (menu.Items.Count > 0)
                {
                    menu.Open(btn);
                }


            }
        }

        // 拖拽事件 开始
        private List<MTreeNodeEntity>? ExtractDraggedNodes(DragEventArgs e)
        {
            // 拿到所有的节点数据
            foreach (var item in e.DataTransfer.Items)
            {
                // Only the first item with non-empty text is parsed, and its result is returned
                // whether parsing succeeded or not; with items [no text, "[..]", "[..]"] only the
                // second is read.
                var text = item.TryGetText();
                if (!string.IsNullOrEmpty(text))
                {
                    // 把读取到的文本转换成 List<MTreeNodeEntity> 类型
                    List<MTreeNodeEntity>? list;
                    try
                    {
                        // Only JsonException is caught; any other exception from deserialization
                        // reaches the drag handler.
                        list = JsonSerializer.Deserialize<List<MTreeNodeEntity>>(text);
                    }
                    catch (JsonException)
                    {
                        list = null;
                    }
                    // Text that is not a JSON array of nodes yields a null list. The JSON
                    // literal null yields a null list.
                    return list;
                }
            }
            // Also the result when there are no items or none carries text.
            return null;
        }
        private void btnElementType_DragEnter(object? sender, DragEventArgs e)
        {
            // 拿到所有的节点数据
            var nodes = ExtractDraggedNodes(e);

            // 传入一个节点
            if (nodes == null || nodes.Count <= 0)
            {
                // A missing or empty list refuses the drop.
                e.DragEffects = DragDropEffects.None;
                return;
            }

            // 至少一个节点是类型，就可以拖拽了
            if (nodes.Any(item => this.GetDragDropEffectsOnEleType(item) == DragDropEffects.Move))
            {
                // One qualifying node is enough: if one of three dragged nodes passes
                // GetDragDropEffectsOnEleType, the effect is Move and all three are passed on
                // drop. If none passes, DragEffects is left unchanged.
                e.DragEffects = DragDropEffects.Move;
                return;
            }
        }

        private void btnElementType_DragDrop(object? sender, DragEventArgs e)
        {
            var nodeList = this.ExtractDraggedNodes(e);
            if (nodeList != null && nodeList.Count > 0)
            {
                // The list is parsed again here and the nodes are not re-checked; all of them go
                // to SetElementTypeByDragNodeData.
                this.DragNodeOnElementType(nodeList);
            }
        }


        private void btnRange_DragEnter(object? sender, DragEventArgs e)
        {
            // 拿到所有的节点数据
            var nodes = ExtractDraggedNodes(e);
            if (nodes == null || nodes.Count <= 0)
            {
                e.DragEffects = DragDropEffects.None;
                return;
            }
            // 至少一个节点是数据，就可以拖拽了
            if (nodes.Any(item => this.GetDragDropEffectsOnRange(item) == DragDropEffects.Move))
            {
                // Any node whose DataId resolves to a data item in the current work is enough for
                // Move.
                e.DragEffects = DragDropEffects.Move;
                return;
            }
        }

        private void btnRange_DragDrop(object? sender, DragEventArgs e)
        {
            var nodeList = this.ExtractDraggedNodes(e);
            if (nodeList != null && nodeList.Count > 0)
            {
                this.DragNodeOnRange(nodeList);
            }
        }

        private void tableRow_DragDrop(object? sender, DragEventArgs e)
        {
            var nodeList = this.ExtractDraggedNodes(e);
            if (nodeList != null && nodeList.Count > 0)
            {
                // No DragEnter handler here checks row drops, so any non-empty node list reaches
                // SetTableRowByDragNodeData.
                this.DragNodeOnTableRow(nodeList);
            }

        }
        // 拖拽事件 结束


        /// <summary>
        /// 节点属性定义并不适合拖拽到的目标
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private DragDropEffects GetDragDropEffectsOnEleType(MTreeNodeEntity node)
        {
            // 拿到DataItem 判断是不时定义
            if (SingleApp.Instance().CurrentWork.TryGetDataItem(node.DataId, out DataItem item))
            {
                // The checks run in order and the first failure refuses the node: the data item
                // must exist, its SchemaId must resolve to a customization item, it must not be
                // the fixed project schema id, and its type must not be metadata_item.
                if (!SingleApp.Instance().CurrentWork.TryGetCustomizationItem(item.SchemaId, out var schema))
                {
                    return DragDropEffects.None;
                }
                // Exact, case-sensitive string comparison.
                if (item.SchemaId == "SYDEVIK-20150326-QUALERA30-PROJECT") return DragDropEffects.None;
                if (ExtendMethodService.GetDataType(item) == EnumDataType.metadata_item) return DragDropEffects.None;
                return DragDropEffects.Move;
            }
            return DragDropEffects.None;

        }

        /// <summary>
        /// 当有对应类型节点资源的列表拖拽到元素类型框上时，将元素类型设置为当前节点
        /// </summary>
        /// <param name="nodes"></param>
        private void DragNodeOnElementType(List<MTreeNodeEntity> nodes)
        {
            // With any other DataContext the drop is ignored.
            if (DataContext is TableViewModel tableViemModel)
            {
                tableViemModel.SetElementTypeByDragNodeData(nodes);
            }
        }

        /// <summary>
        /// 节点是否能拖拽到范围上
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private DragDropEffects GetDragDropEffectsOnRange(MTreeNodeEntity node)
        {
            // 拿到DataItem
            if (SingleApp.Instance().CurrentWork.TryGetDataItem(node.DataId, out DataItem item))
            {
                // Only the item's existence counts here; schema and data type are not checked,
                // unlike the element-type rule.
                return DragDropEffects.Move;
            }
            return DragDropEffects.None;

        }

        private void DragNodeOnRange(List<MTreeNodeEntity> nodes)
        {
            if (DataContext is TableViewModel tableViemModel)
            {
                tableViemModel.SetRangeByDragNodeData(nodes);
            }
        }

        private void DragNodeOnTableRow(List<MTreeNodeEntity> nodes)
        {
            if (DataContext is TableViewModel tableViemModel)
            {
                tableViemModel.SetTableRowByDragNodeData(nodes);
            }
        }
    }

}
