/*
 * Runs the central tree panel. It connects pointer, drag-and-drop, rename and context-menu
 * handling on the tree's items to a CentralTreeViewModel and to several service singletons. A left
 * press on a node arms a pending drag and subscribes move and release handlers. Once the pointer
 * travels 5 pixels, every selected entity is serialized to JSON text and a move drag starts. Drop
 * handling deserializes that text, picks Above, Below or In from the pointer height and the move
 * rules, and moves each node inside one command transaction. Rename commits on Enter, Escape or
 * lost focus, and a double click opens a form, file or hyperlink by data type.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System;
using System.Reactive.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.VisualTree;
using System.Threading.Tasks;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.Tree.ViewModels;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.ShortcutService;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.AppFrame.Core.Extends;

using MelveRel.AppFrame.Core;

using GARVELIO.MelveRel.Command.WholeCommand;

using GARVELIO.MelveRel.Extend;
using MelveRel.DiagramMap.Core.Views;

using static MelveRel.AppFrame.Core.Extends.CustomizationExtend;



using GARVELIO.MelveRel.DataService;

namespace GARVELIO.MelveRel.Tree.Views
{
    public partial class CentralTreeView : UserControl
    {

        private Border? _draggingBorder; // 当前拖拽中的Border
        private Canvas _overlayCanvas;   // 覆盖层Canvas
        /// <summary>
        /// Holds the menu built on the last right press, so a menu that is still open can be closed
        /// before the next one is built.
        /// </summary>
        private ContextMenu contextMenu;

        /// <summary>
        /// Tree-relative position of the last left press on a node. OnPointerMoved measures pointer
        /// travel from it.
        /// </summary>
        Point _dragStartPoint;
        /// <summary>
        /// Set by a left press on a node. It is cleared on release, on a move without the left
        /// button, and after a drag finishes. It only gates OnPointerMoved: the dragged payload
        /// always comes from SelectedItems.
        /// </summary>
        MTreeNodeEntity? _draggedNode; // 当前拖拽的节点
        /// <summary>
        /// True while TextBox_KeyDown awaits a rename. A LostFocus raised during that await then
        /// returns instead of committing the same edit a second time.
        /// </summary>
        bool isRenaming = false;
        /// <summary>
        /// The one TreeViewItem whose border and background currently carry insert-indicator
        /// styling. ShowInsertIndicator resets it before styling another item.
        /// </summary>
        private TreeViewItem? _previousNode = null;

        /// <summary>
        /// In this class it only receives the "isDraging" key: false at start, true when a drag
        /// begins, and false again after a drop on this view.
        /// </summary>
        Diagram _dgm;
        public CentralTreeView()
        {
            InitializeComponent();
            // DataContext must be set first, because the subscriber registration and the expand
            // handler below read the view model back from it.
            DataContext = new CentralTreeViewModel();
            //注入树节点服务
            ProductTreeServiceProxyer.AddSubscriber(DataContext as CentralTreeViewModel);
            // The drag events are handled on the whole control, so a drag that starts in another
            // view can also be dropped here.
            this.AddHandler(DragDrop.DragOverEvent, OnDragOver);
            this.AddHandler(DragDrop.DragLeaveEvent, OnDragLeave);
            this.AddHandler(DragDrop.DropEvent, OnDrop);
            centralTree.AddHandler(TreeViewItem.ExpandedEvent, (DataContext as CentralTreeViewModel).TreeNodeExpandedEvent);
            // Registered for both tunnel and bubble phases, so the handler can see a press before
            // the item's own selection handling. Setting e.Handled in it can keep a
            // multi-selection intact.
            centralTree.AddHandler(TreeViewItem.PointerPressedEvent, CentralTree_OnPointerPressed, RoutingStrategies.Tunnel | RoutingStrategies.Bubble);



            _dgm = new Diagram();
            _dgm.AddKeyValue("isDraging", false);


            // Keeps the view model's MultipleEntities in step with the tree's selection on every
            // change.
            centralTree.SelectionChanged += (e, s) =>
            {
                (DataContext as CentralTreeViewModel).MultipleEntities = centralTree.SelectedItems.Cast<MTreeNodeEntity>().ToList();
            };


        }




        /// <summary>
        /// 鼠标按下事件.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CentralTree_OnPointerPressed(object? sender, PointerPressedEventArgs e)
        {
            // Recorded for every press. Border_PointerReleased reads it to skip the click-again
            // rename check after a double click.
            doubleTapped = e.ClickCount == 2;//判断是否是双击

            // Any press in the tree, whatever the button, makes this tree the active shortcut
            // region and the activated tree before anything else runs.
            KeyBindingLibraryInitializer.RegionManager.CurrentRegion = ShortcutService.Models.RegionType.CentralTreeRegion;
            ProductTreeServiceProxyer.Instance().ActivatedTree("Central");

            if (e.GetCurrentPoint(centralTree).Properties.IsLeftButtonPressed)
            {

                // Walks up from the pressed element to its TreeViewItem. A press on empty tree
                // space finds none, and no drag is armed.
                TreeViewItem? treeItem = (e.Source as Control)?.FindAncestorOfType<TreeViewItem>();
                MTreeNodeEntity? value = treeItem?.DataContext as MTreeNodeEntity;
                if (value != null)
                {
                    // 记录拖拽节点，这里初始化，但不立即执行拖拽操作
                    _draggedNode = value;
                    //如果多个选中且点到已选项的，阻止选中动作
                    if (treeItem.IsSelected)
                    {
                        // Pressing one item of a multi-selection would normally collapse the
                        // selection to that item. Handling the press keeps all selected nodes, so
                        // they can be dragged together.
                        if (centralTree.SelectedItems.Count > 1)
                        {
                            if (!value.IsEditing)
                            {
                                // An item in rename mode is left unhandled, so its text box still
                                // receives the press.
                                e.Handled = true;
                            }
                        }
                    }
                    // Stored before any move arrives, so the 5-pixel threshold in OnPointerMoved
                    // is measured from this exact point.
                    _dragStartPoint = e.GetPosition(centralTree);//获得位置
                    //触发双击事件
                    if (e.ClickCount == 2)
                    {
                        // The second press of a double click opens the node straight away through
                        // the shared double-click routine.
                        DoubleClickedMTreeNodeEntity(value);
                    }

                    //先清理可能存在的事件订阅，防止重复
                    centralTree.PointerMoved -= OnPointerMoved;
                    // Removing the handler before adding it keeps exactly one subscription,
                    // however many presses occur before a release.
                    centralTree.PointerMoved += OnPointerMoved;

                    // 添加释放时清理事件的处理，避免拖拽后继续移动不拖拽
                    centralTree.PointerReleased -= OnPointerReleased_Cleanup;
                    centralTree.PointerReleased += OnPointerReleased_Cleanup;
                }
            }

        }


        //取消拖拽事件
        private void UnregisterDragEvents()
        {
            // Also called just before a drag starts, so pointer moves during the drag cannot start
            // a second drag.
            centralTree.PointerMoved -= OnPointerMoved;
            centralTree.PointerReleased -= OnPointerReleased_Cleanup;
        }

        //清理拖拽
        private void CleanupDragState()
        {
            // Used on release and whenever a move arrives without the left button, so a later move
            // never starts a drag from a stale press.
            _draggedNode = null; // 完全重置拖拽状态
            UnregisterDragEvents();
        }

        /// <summary>
        /// Release clears the armed drag, so moving the pointer with no button held does nothing.
        /// </summary>
        private void OnPointerReleased_Cleanup(object? sender, PointerReleasedEventArgs e)
        {
             //在释放时严格清理拖拽状态和事件
             CleanupDragState();
        }

        /// <summary>
        /// Re-evaluated on every drag-over event. The payload is re-read and the insert position
        /// recomputed for the item under the pointer. Over space without a node item, neither the
        /// effects nor the indicator are changed.
        /// </summary>
        private void OnDragOver(object? sender, DragEventArgs e)
        {

            // 从拖拽数据中取出节点信息（JSON 序列化传递）
            var draggedNodes = ExtractDraggedNodes(e);
            // Missing or unreadable payload, such as text from another source that is not a node
            // list, shows no indicator and refuses the drop.
            if (draggedNodes == null || draggedNodes.Count==0)
            {
                HideInsertIndicator();
                e.DragEffects = DragDropEffects.None;
                return; // 没有拖拽数据
            }

            // 找到目标项

            TreeViewItem? treeItem = (e.Source as Control)?.FindAncestorOfType<TreeViewItem>();
            if (treeItem?.DataContext is MTreeNodeEntity)
            {
                // Maps the computed position to the indicator: a line above, a line below, or a
                // tinted background for dropping inside.
                var direction = AjustDirection(e, draggedNodes);
                switch (direction)
                {
                    case DragInsertPosition.Above:
                        ShowInsertIndicator(treeItem, true);
                        break;
                    case DragInsertPosition.Below:
                        ShowInsertIndicator(treeItem, false);
                        break;

                    case DragInsertPosition.In:
                        ShowInsertIndicator(treeItem, null);
                        break;
                    default:
                        HideInsertIndicator();
                        e.DragEffects = DragDropEffects.None;
                        return;
                }
                // Move is shown only when a valid position was found; the None case has already
                // returned.
                e.DragEffects = DragDropEffects.Move;
            }

        }


        private void OnDragLeave(object? sender, DragEventArgs e)
        {

            // DragLeave also fires when the pointer crosses between child elements. The indicator
            // is hidden only when the point lies outside the tree. For example, with a tree width
            // of 300, X = 310 hides it and X = 150 keeps it.
            var p = e.GetPosition(centralTree);
            var bound = centralTree.Bounds;
            if (p.X < 0 || p.Y < 0 || p.X > bound.Width || p.Y > bound.Height)
            {
                HideInsertIndicator();
            }

        }

        /// <summary>
        /// 开始拖拽操作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void OnPointerMoved(object? sender, PointerEventArgs e)
        {
            // Only acts while a left press on a node is armed.
            if (_draggedNode != null)
            {
                var pointerPoint = e.GetCurrentPoint(centralTree);
                // Catches a button release that never reached the tree as PointerReleased, and
                // disarms the drag.
                if (!pointerPoint.Properties.IsLeftButtonPressed)
                {
                    // 左键未按下则停止并清理
                    CleanupDragState();
                    return;
                }

                // With nothing selected, the drag stays armed and waits for a later move.
                if (centralTree.SelectedItems.Count <= 0)
                {
                    return;
                }
                //判断是否重命名中，重名中不拖拽
                TreeViewItem? treeItem = (e.Source as Control)?.FindAncestorOfType<TreeViewItem>();
                MTreeNodeEntity? targetNode = treeItem?.DataContext as MTreeNodeEntity;

                // A node in rename mode is not dragged, so text selection inside its box still
                // works.
                if (targetNode != null && targetNode.IsEditing)
                {
                    return;
                }

                var currentPosition = e.GetPosition(centralTree);
                // 计算两点实际距离（同时判断水平和垂直方向偏移）
                var distanceOfManhattan = _dragStartPoint - currentPosition;
                // Uses the larger of the two axis offsets. For example, a move of (3, 4) gives 4,
                // so no drag yet; a move of (6, 1) gives 6, so the drag starts.
                if (Math.Max(Math.Abs(distanceOfManhattan.X), Math.Abs(distanceOfManhattan.Y)) < 5)
                {
                    return;
                }

                //检查事件是否触发自滚动条
                if (IsScrollBarClick(e.Source as Visual))
                {
                    return;
                }


                // 收集所有选中的节点数据
                var draggedNodes = (centralTree.SelectedItems).Cast<MTreeNodeEntity>().ToList();


                //解绑事件
                UnregisterDragEvents();
                var data = new DataTransfer();

                // 将数据序列化为 JSON 字符串
                var dragData = JsonSerializer.Serialize(draggedNodes);
                var dataItem = DataTransferItem.Create(DataFormat.Text, dragData);
                data.Add(dataItem);
                _dgm.AddKeyValue("isDraging", true);

                // 开始拖拽操作
                await DragDrop.DoDragDropAsync(e, data, DragDropEffects.Move);

                _draggedNode = null;
            }
        }

        // 添加设置判断方法
        private bool IsScrollBarClick(Visual? element)
        {
            // Checks the element itself and each visual parent up to the root. For example, a
            // press on a thumb inside a ScrollBar returns true.
            while (element != null)
            {
                if (element is ScrollBar)
                {
                    return true;
                }
                element = element.GetVisualParent();
            }
            return false;
        }

        /// <summary>
        /// 拖拽结束事件.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>

        private void OnDrop(object? sender, DragEventArgs e)
        {
            // The indicator is cleared first, so it never stays visible after any drop, valid or
            // not.
            HideInsertIndicator();
            TreeViewItem? treeItem = (e.Source as Control)?.FindAncestorOfType<TreeViewItem>();
            MTreeNodeEntity? targetNode = treeItem?.DataContext as MTreeNodeEntity;
            if (targetNode != null)
            {

                var draggedNodes = ExtractDraggedNodes(e);
                // A payload that cannot be read ends the drop without marking it handled.
                if (draggedNodes == null || draggedNodes.Count <= 0)
                {
                    return;
                }

                // Uses the same rules as drag-over, so a drop where no indicator was shown does
                // nothing.
                DragInsertPosition direction = AjustDirection(e, draggedNodes);
                if (direction == DragInsertPosition.None)
                {
                    //  有目标，但位置无效，且没有被其他地方处理 → 也 Handled
                    e.Handled = true;

                    return;
                }


                // All moves of one drop are grouped into a single named command set.
                WholeCommandService.Instance().BeginTransactionCommandSet("拖拽模型位置");
                // 同时处理多个选中的节点
                foreach (var draggedNode in draggedNodes)
                {
                    // Each node is rechecked on its own before moving. Only those that pass are
                    // moved.
                    var actual = GetDragDropEffectsInMulti(draggedNode, targetNode, direction);
                    if (actual != DragDropEffects.None)
                        MoveTreeNode(draggedNode, targetNode, direction);
                }
                WholeCommandService.Instance().EndTransactionCommandSet();


            }
            // Reached for both node and non-node targets. The drag flag is reset either way.
            e.Handled = true;

            _dgm.AddKeyValue("isDraging", false);

        }

        // 具体的移动树节点的逻辑
        private void MoveTreeNode(MTreeNodeEntity draggedNode, MTreeNodeEntity targetNode, DragInsertPosition insertPosition)
        {
            // Both entities are converted to data items, and the service performs the move.
            var draggedItem = draggedNode.TransfromDataItem();
            var targetItem = targetNode.TransfromDataItem();
            // The enum is cast to its underlying int, so the service depends on
            // DragInsertPosition's numbering.
            ProductTreeServiceProxyer.Instance().DragTreeNode(draggedItem, targetItem, (int)insertPosition);

        }

        private void ShowInsertIndicator(TreeViewItem? item, bool? before)
        {
            // Only one item is styled at a time: the last styled item is reset to a zero border
            // and transparent brushes before the new one is styled.
            if (item == null) return;
            // 解绑之前节点的样式
            if (_previousNode != null)
            {
                _previousNode.BorderThickness = new Thickness(0);
                _previousNode.BorderBrush = Brushes.Transparent;
                _previousNode.Background = Brushes.Transparent;
            }

            var lineBrush = new SolidColorBrush(Color.FromRgb(0, 120, 215)); // 蓝色线条
            var bgBrush = new SolidColorBrush(Color.FromArgb(40, 0, 120, 215)); // 半透明蓝背景

            // null means drop inside, shown as background only. true draws a 2-pixel top line, and
            // false draws a 2-pixel bottom line.
            if (before == null)
            {
                item.Background = bgBrush;


            }
            else if (before == true)
            {
                item.BorderThickness = new Thickness(0, 2, 0, 0);
                item.BorderBrush = lineBrush;
                item.Background = bgBrush;
            }
            else
            {
                item.BorderThickness = new Thickness(0, 0, 0, 2);
                item.BorderBrush = lineBrush;
                item.Background = bgBrush;
            }

            // 记录当前节点，供下一次解绑
            _previousNode = item;
        }

        private void HideInsertIndicator()
        {
            // Resets the remembered item to a zero border and transparent brushes, the same reset
            // ShowInsertIndicator applies.
            if (_previousNode != null)
            {
                _previousNode.BorderThickness = new Thickness(0);
                _previousNode.BorderBrush = Brushes.Transparent;
                _previousNode.Background = Brushes.Transparent;
            }
        }

        /// <summary>
        /// Returns Above, Below or In only if every dragged node may move there, otherwise None.
        /// Above is tried first, then Below, then In.
        /// </summary>
        private DragInsertPosition AjustDirection(DragEventArgs e, List<MTreeNodeEntity>? draggedNodes)
        {
            var source = e.Source as Visual;
            // Uses the nearest Border ancestor, whose DataContext must be the node entity, and its
            // height as the item height.
            var treeItem = source?.GetVisualAncestors().OfType<Border>().FirstOrDefault();
            if (treeItem?.DataContext is MTreeNodeEntity targetNode && draggedNodes != null && draggedNodes.Count() > 0)
            {
                var itemPoint = e.GetPosition(centralTree);
                // TranslatePoint gives null when the Border cannot be mapped into the tree's
                // coordinates. That case counts as no valid position.
                var borderPoint = treeItem.TranslatePoint(new Point(0, 0), centralTree);
                if (!borderPoint.HasValue)
                {
                    return DragInsertPosition.None;
                }

                // Despite its name, this is the pointer's offset from the Border's top edge.
                double itemCenterY = itemPoint.Y - borderPoint.Value.Y; // 指针相对目标项顶部的偏移
                double dropIndicatorMargin = treeItem.Bounds.Height;

                // For example, with a Border 24 high, an offset of 5 lies in the top 8-pixel band
                // and gives Above if all nodes allow it. An offset of 18 (at least 24 − 8) gives
                // Below. An offset of 12 falls through to In. A top-band offset whose Above check
                // fails also falls through to In.
                if (itemCenterY <= 8.0 && draggedNodes.All(node => GetDragDropEffectsInMulti(node, targetNode, DragInsertPosition.Above) != DragDropEffects.None))
                {
                    return DragInsertPosition.Above;
                }

                if (itemCenterY >= dropIndicatorMargin - 8.0 && draggedNodes.All(node => GetDragDropEffectsInMulti(node, targetNode, DragInsertPosition.Below) != DragDropEffects.None))
                {
                    return DragInsertPosition.Below;
                }

                // 如果不在边际范围内，设置为允许放入
                if (draggedNodes.All(node => GetDragDropEffectsInMulti(node, targetNode, DragInsertPosition.In) != DragDropEffects.None))
                {
                    return DragInsertPosition.In;
                }
            }
            return DragInsertPosition.None;
        }

        /// <summary>
        /// Rules for a single node. A node can move only while its State is Normal or Modified, and
        /// never onto itself. Above or Below also requires the same KindID and the same Pid as the
        /// target, so reordering stays among siblings of one kind. In requires IsAllowAsChild. Any
        /// other position gives None.
        /// </summary>
        private DragDropEffects GetDragDropEffectsInMulti(MTreeNodeEntity dragEntity, MTreeNodeEntity targetEntity, DragInsertPosition insertPosition)
        {
            if (dragEntity is null || targetEntity is null)
            {
                return DragDropEffects.None;
            }

            if (dragEntity.State != (int)DataItemState.Normal && dragEntity.State != (int)DataItemState.Modified)
            {
                return DragDropEffects.None;
            }

            // 不允许将模型拖到自己身上
            if (dragEntity.Id == targetEntity.Id)
            {
                return DragDropEffects.None;
            }


            // 如果插入在目标项上面或下面（作为兄弟节点）
            if (insertPosition == DragInsertPosition.Below || insertPosition == DragInsertPosition.Above)
            {
                // 兄弟节点必须有相同的父节点
                if (dragEntity.KindID == targetEntity.KindID && dragEntity.Pid == targetEntity.Pid)
                {
                    return DragDropEffects.Move;
                }
                else
                {
                    return DragDropEffects.None;
                }
            }
            else if (insertPosition == DragInsertPosition.In) // 如果插入到目标项内部（作为子节点）
            {
                // 需要检查层级关系是否允许作为子节点
                if (IsAllowAsChild(dragEntity, targetEntity))
                {
                    return DragDropEffects.Move;
                }
                else
                {
                    return DragDropEffects.None;
                }
            }
            return DragDropEffects.None;
        }

        private bool IsAllowAsChild(MTreeNodeEntity source, MTreeNodeEntity target)
        {
            // Dropping a node into its current parent is refused, since it would not change
            // anything.
            if (source.Pid == target.Id)
            {
                return false;
            }
            // The target's state is read from the tree service by DataId rather than from the
            // entity. It must be Normal.
            if (ProductTreeServiceProxyer.Instance().GetTreeNodeStateBy(target.DataId) != DataItemState.Normal)
            {
                return false;
            }
            // Collects the schema ids a new parent may derive from. An empty list rejects the
            // move.
            List<string> owners = new List<string>();


            //从中心数和属性窗体拖动时，table的Owner身份
            if (CustomizationExtend.TryGetPossibleOwners(SingleApp.Instance().CurrentWork, source.KindID, out List<string> strings))
            {
                owners.AddRange(strings);
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, source.OwnerId, out DataItem tableItem))
                {
                    owners.Add(tableItem.SchemaId);
                }
            }
            //从图形窗体拖动时，同时具有图元独有的Owner身份和图形Owner身份
            else if (source.KindID.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Diagram")))
            {
                // Diagram kinds replace the list with exactly Package and Class.
                owners = new List<string> { CustomizationExtend.ToSchemaId("Package"), CustomizationExtend.ToSchemaId("Class") };
            }
            //正常情况下
            else
            {
                // For other kinds, only the current owner's schema is allowed. For example, a node
                // now owned by a Package may move into any target whose KindID derives from
                // Package.
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, source.OwnerId, out var item))
                {
                    owners.Add(item.SchemaId);
                }
            }

            bool possible = false;
            foreach (var owner in owners)
            {
                // One matching owner is enough to allow the move.
                if (target.KindID.IsGeneralizationFrom(owner))
                {
                    possible = true;
                    break;
                }
            }

            return possible;
        }


        private List<MTreeNodeEntity>? ExtractDraggedNodes(DragEventArgs e)
        {
            // The first item with non-empty text decides the result. Text that is not valid JSON
            // gives null instead of throwing.
            foreach (var item in e.DataTransfer.Items)
            {
                string value = item.TryGetText();
                if (!string.IsNullOrEmpty(value))
                {
                    try
                    {
                        return JsonSerializer.Deserialize<List<MTreeNodeEntity>>(value);
                    }
                    catch (JsonException)
                    {
                        return default;
                    }
                }
            }
            return default;

        }


        /// <summary>
        /// 点击事件.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Border_PointerPressed(object? sender, PointerPressedEventArgs e)
        {

            var source = sender as Border;
            // Handles presses on the node Border itself. The right button opens a context menu,
            // and the left button shows properties.
            MTreeNodeEntity? value = source.DataContext as MTreeNodeEntity;
            //必须值不为null
            if (value != null)
            {
                // The menu is built with the pointer's screen position, converted from tree
                // coordinates.
                PixelPoint screenPoint = centralTree.PointToScreen(e.GetPosition(centralTree));

                var pointerPoint = e.GetCurrentPoint(null);
                var properties = pointerPoint.Properties;

                if (properties.PointerUpdateKind == PointerUpdateKind.RightButtonPressed)
                {
                    if (contextMenu != null && contextMenu.IsOpen)
                    {
                        // A menu left open from an earlier press is closed before a new one
                        // replaces the field.
                        contextMenu.Close();
                    }
                    // A node not selected becomes the focused one before its menu is built (the
                    // tree moves its selection only after this press), so 上移/下移 are its own.
                    if (!centralTree.SelectedItems.Contains(value))
                    {
                        (DataContext as CentralTreeViewModel).FocusedNodeEntity = value;
                    }
                    // With exactly one selected item, a menu for the pressed node is built, even
                    // when the pressed node is not the selected one.
                    if (centralTree.SelectedItems.Count == 1)
                    {
                        //树形菜单
                        contextMenu = (DataContext as CentralTreeViewModel).CreateMenuForSingleNode(value, screenPoint);
                    }
                    else
                    {
                        List<MTreeNodeEntity> optionNodes = new List<MTreeNodeEntity>();
                        //如果右键的是已经选中的,则是多选模式,否则是单选模式
                        if (centralTree.SelectedItems.Contains(value))
                        {
                            // 安全地遍历SelectedItems
                            foreach (var item in centralTree.SelectedItems)
                            {
                                if (item is MTreeNodeEntity entity)
                                {
                                    optionNodes.Add(entity);

                                }
                            }
                            if (optionNodes.Count > 1)
                            {
                                contextMenu = (DataContext as CentralTreeViewModel).FillMenuItemForMultiNode(optionNodes, screenPoint);
                            }
                            else if (optionNodes.Count == 1 || value != null)
                            {
                                contextMenu = (DataContext as CentralTreeViewModel).CreateMenuForSingleNode(value, screenPoint);
                            }
                        }
                        else
                        {
                            contextMenu = (DataContext as CentralTreeViewModel).CreateMenuForSingleNode(value, screenPoint);
                        }

                    }

                    // Anchored to the pressed Border and placed at the pointer.
                    contextMenu.PlacementTarget = source;
                    contextMenu.Placement = PlacementMode.Pointer;
                    contextMenu.Open(source);

                }
                else if (properties.PointerUpdateKind == PointerUpdateKind.LeftButtonPressed)
                {
                    (DataContext as CentralTreeViewModel).AutoAddChildNodes(value);
                    DataItem? data = value.TransfromDataItem();
                    GlobalInterfaceController.Instance().PropertyOperate.ShowProperty(data);
                    GlobalInterfaceController.Instance().PropertyOperate.TabStylePageVisible = false;
                }
            }
        }

        private void BtnOption_Click(object sender, RoutedEventArgs e)
        {
            // Builds a fresh two-item menu on each click, so its headers and checks reflect the
            // state at that moment.
            var dc = DataContext as CentralTreeViewModel;

            bool isVisible = dc.IsVisibleOfProfile();

            var contextMenu = new ContextMenu();

            contextMenu.Items.Add(new MenuItem() { Header = isVisible ? "隐藏辅助资源" : "显示辅助资源" ,
                IsChecked = isVisible,
                Command = dc.ShowAuxiliaryCommand,
                CommandParameter = !isVisible
            });

            contextMenu.Items.Add(new MenuItem() { Header = dc.IsShowStereotype ? "隐藏构造型" : "显示构造型",
                IsChecked = dc.IsShowStereotype,
                Command = dc.ShowStereotypeCommand,
                CommandParameter = !dc.IsShowStereotype
            });

            contextMenu.Open(sender as Button);
        }

        /// <summary>
        /// 双击事件.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Border_DoubleTapped(object? sender, TappedEventArgs e)
        {
            // Uses the same routine as the second press in CentralTree_OnPointerPressed.
            var source = sender as Border;
            var nodeValue = source.DataContext as MTreeNodeEntity;
            DoubleClickedMTreeNodeEntity(nodeValue);

        }

        private void Popup_Opened(object? sender, System.EventArgs e)
        {
            if (sender is Popup popup)
            {
                //弹出的框的宽度随搜索框宽度变化
                popup.Width = searchTxt.Bounds.Width;
            }

        }

        private void UserControl_SizeChanged(object? sender, SizeChangedEventArgs e)
        {
            // Keeps the panel as wide as the toolbar whenever the control is resized.
            pnl.Width = toolBar.Bounds.Width;
        }

        private void TreeView_GotFocus(object? sender, GotFocusEventArgs e)
        {
            (DataContext as CentralTreeViewModel).IsHaveResult = false;
        }

        private async void TextBox_KeyDown(object? sender, KeyEventArgs e)
        {
            try
            {
                // Other keys keep editing. Enter and Escape both commit the typed name through
                // RenameTreeNode.
                if (e.Key != Key.Enter && e.Key != Key.Escape)
                {
                    return;
                }

                //按照事件触发源寻找对应文字框
                var textBox = sender as TextBox;

                if (textBox != null && textBox.DataContext is MTreeNodeEntity node)
                {
                    isRenaming = true;
                    bool isDone = await RenameTreeNode(node);
                    node.IsEditing = false;

                    // A rejected name leaves the key unhandled. Editing ends either way, because
                    // IsEditing was already set to false.
                    e.Handled = isDone;
                }

            }
            catch (Exception exception)
            {
                throw new Exception(exception.Message);
            }
            finally
            {
                // Reset in finally, so a failed rename cannot leave LostFocus disabled.
                isRenaming = false;
            }
        }

        private async void TextBox_LostFocus(object? sender, RoutedEventArgs e)
        {

            // Skips the commit while the keyboard path is still committing the same edit.
            if (isRenaming)
            {
                //当键盘处理命名后，不再继续处理
                return;
            }

            try
            {
                //按照事件触发源寻找对应文字框
                var textBox = sender as TextBox;
                if (textBox != null && textBox.DataContext is MTreeNodeEntity node)
                {
                    // The focus-loss path commits without checking the result, and always ends
                    // editing.
                    await RenameTreeNode(node);
                    node.IsEditing = false;

                    e.Handled = true;
                }
            }
            catch (Exception exception)
            {

                throw new Exception(exception.Message);
            }
        }

        /// <summary>
        /// Returns false when the node has no data item or the name is a refused duplicate.
        /// Otherwise it returns true, whether the name changed or not.
        /// </summary>
        private async Task<bool> RenameTreeNode(MTreeNodeEntity node)
        {
            var domainItem = node.TransfromDataItem();
            if (domainItem == null)
            {
                return false;
            }
            // An unchanged name only restores the displayed caption, because a caption can differ
            // from the stored Value. Relation nodes use their relation caption, and cooperative
            // projects first try a refreshed name from the cooperation service.
            if (domainItem.Value == node.Name)
            {
                //名称未变化时恢复显示名称
                if (domainItem.GetDataType() == EnumDataType.Relation)
                {
                    //独立关系的值和显示名称不同
                    node.Name = domainItem.GetRelationNodeCaption();
                }
                else
                {
                    if (DataStorageService.Instance().ProjectMode == ProjectMode.Coop)
                    {
                        string value = null;
                        if (CooperatingServiceProxyer.Instance().TryRefreshTreeNode(node, ref value))
                        {
                            node.Name = value;
                        }
                        else
                        {
                            node.Name = domainItem.GetCaptionOfNode();
                        }

                    }
                    else
                    {
                        //通过数据项得到名称
                        node.Name = domainItem.GetCaptionOfNode();
                    }

                }
                return true;
            }

            // A name is accepted when the schema allows duplicate names, or when no other item
            // already has this name.
            bool isAcceptable = NameCheckService.Instance().IsAllowWithSameName(domainItem.SchemaId) || !NameCheckService.Instance().IsExistSameName(domainItem, node.Name);

            if (!isAcceptable)
            {
                var msg = await SysMessageBox.Show("已存在同名的模型数据,请重新命名", "提示", SysMessageBoxButtons.Ok);

                // After the warning, the edit box text is reverted to the stored Value.
                node.Name = domainItem.Value;
                node.IsEditing = false;
                return false;
            }
            // All edits of one rename form a single named command set, closed below.
            WholeCommandService.Instance().BeginTransactionCommandSet("修改名称");

            //工程名
            if (node.OwnerId == "SYDEVIK-20150326-QUALERA30-PROJECT")
            {
                DataExtends.TrySetProjectName(SingleApp.Instance().CurrentWork, node.Name);
            }
            else
            {
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, node.DataId, out DataItem nodeItem))
                {
                    //注释的名称保存在属性"body"中
                    if (nodeItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Comment")))
                    {
                        // Comments keep their text in "body", so the item's Value is left
                        // unchanged.
                        nodeItem.TrySetDataPropertyValue("body", node.Name);
                    }
                    else
                    {
                        //自己相关属性名称改变
                        nodeItem.Value = node.Name;
                    }

                    // The tree node and any open form title are refreshed from the updated item.
                    ProductTreeServiceProxyer.Instance().ModifyTreeNode(nodeItem);
                    GlobalInterfaceController.Instance().MainViewOperate.ChangeFormText(nodeItem);
                }
            }

            WholeCommandService.Instance().EndTransactionCommandSet();

            return true; //完成 

        }

        private void Grid_LostFocus_2(object? sender, RoutedEventArgs e)
        {
            (DataContext as CentralTreeViewModel).IsHaveResult = false;
        }

        /// <summary>
        /// Set by the pointer-press handler from ClickCount and consumed by Border_PointerReleased.
        /// </summary>
        private bool doubleTapped = false;
        /// <summary>
        /// Holds the subscription from the text box attached most recently. A new attachment
        /// overwrites it.
        /// </summary>
        private IDisposable _visibilitySubscription;


        private void TextBox_AttachedToVisualTree(object sender, VisualTreeAttachmentEventArgs e)
        {
            if (sender is TextBox textBox)
            {
                // The observable reports the current visibility first and then each change. Every
                // time the box becomes visible, its text is focused and fully selected.
                _visibilitySubscription = textBox
                    .GetObservable(IsVisibleProperty)
                    .Where(isVisible => isVisible) // 仅在可见时处理
                    .Subscribe(_ =>
                    {
                        // 确保在 UI 线程执行
                        Dispatcher.UIThread.Post(() =>
                        {
                            // Posted to the UI thread, so focusing happens after the current
                            // visibility change has been processed.
                            textBox.Focus();
                            textBox.SelectAll();
                        });
                    });

            }
        }

        /// <summary>
        /// Click-again rename: a left release on the only selected node renames it if the same node
        /// was the last one released on. For example, releasing on A records A, and releasing on A
        /// again starts a rename; releasing on B after A only records B.
        /// </summary>
        private void Border_PointerReleased(object? sender, PointerReleasedEventArgs e)
        {
            var source = sender as Border;
            MTreeNodeEntity? value = source.DataContext as MTreeNodeEntity;
            if (value != null)
            {
                //双击后拖拽触发了事件，故屏蔽
                if (doubleTapped)
                {
                    doubleTapped = false;
                    value.IsEditing = false;
                    return;
                }




                // 获取 centralTree 的屏幕坐标原点
                // 取出的相对于树的坐标
                PixelPoint screenPoint = centralTree.PointToScreen(e.GetPosition(centralTree));

                var type = e.GetCurrentPoint(null).Properties.PointerUpdateKind;
                if (type == PointerUpdateKind.LeftButtonReleased)
                {
                    if (centralTree.SelectedItems.Count == 1)
                    {
                        //只有选项一个，当前加载模型Id和选项pre模型Id相同时才判断为重命名
                        if (value.Id == previousSelectNode?.Id)
                        {
                            DataItem? entity = value.TransfromDataItem();

                            // Rename starts only if the view model allows it for this data item.
                            if (entity != null && (DataContext as CentralTreeViewModel).IsAllowRename(entity))
                            {
                                (DataContext as CentralTreeViewModel).RenameTreeNode(entity);
                            }
                        }
                    }

                }
                // Updated after every release on a node, whatever the button.
                previousSelectNode = value;

            }
        }

        /// <summary>
        /// 双击后弹出树形菜单
        /// </summary>
        /// <param name="nodeValue"></param>
        private void DoubleClickedMTreeNodeEntity(MTreeNodeEntity? nodeValue)
        {
            // Tried in order: a hyperlink item opens its Value, an attached file opens, and a
            // successfully opened "Active Hyperlink" property ends the routine. Virtual nodes stop
            // there. Otherwise the data type picks which form to open.
            if (nodeValue != null)
            {
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, nodeValue.DataId, out DataItem dataItem))
                {
                    if (dataItem.GetDataType() == EnumDataType.Hyperlink)
                    {
                        _ = HyperlinkService.TryOpenHyperlinkBy(dataItem.Value);
                        return;
                    }
                    if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("AttachedFile")))
                    {
                        _ = AttachedFileService.TryOpenFile(dataItem);
                        return;
                    }

                    bool isReallyOpen = false;
                    if (dataItem.TryGetDataProperty("Active Hyperlink", out DataProperty hyperLink))
                    {
                        isReallyOpen = HyperlinkService.TryOpenHyperlinkBy(hyperLink.Value);
                    }

                    if (isReallyOpen)
                    {
                        return;
                    }
                    if (nodeValue.State == (int)DataItemState.Virtual)
                    {
                        //虚模型双击不触发树形菜单
                        return;
                    }

                    switch (dataItem.GetDataType())
                    {
                        // Folders are ignored on double click.
                        case EnumDataType.Folder:
                            return;

                        case EnumDataType.Grid:
                        case EnumDataType.Table:
                        case EnumDataType.Matrix:
                        case EnumDataType.RelationMap:
                        case EnumDataType.Gantt:
                        case EnumDataType.Usecase:
                        case EnumDataType.Match:
                        case EnumDataType.呈现:
                        case EnumDataType.接口:
                            // These data types are forms in their own right and open directly.
                            GlobalInterfaceController.Instance().MainViewOperate.OpenForm(dataItem);
                            break;

                        default:
                            // A Behavior opens its first child Grid. Without one, it falls through
                            // to the property form below.
                            if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Behavior")))
                            {
                                if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, dataItem.Id, out List<DataItem>? items))
                                {
                                    var gridItem = items.FirstOrDefault(o => o.GetDataType() == EnumDataType.Grid);
                                    if (gridItem != null)
                                    {
                                        GlobalInterfaceController.Instance().MainViewOperate.OpenForm(gridItem);
                                        break;
                                    }
                                }
                            }
                            else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("BehavioredClassifier")))
                            {
                                // A BehavioredClassifier follows its classifierBehavior property
                                // to the behavior item and opens that item's first child Grid.
                                // Otherwise it falls through to the property form.
                                if (dataItem.TryGetDataProperty("classifierBehavior", out DataProperty property) &&
                                    DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, property.Value, out DataItem pItem))
                                {
                                    if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, pItem.Id, out List<DataItem>? items))
                                    {
                                        var grid = items.FirstOrDefault(o => o.GetDataType() == EnumDataType.Grid);
                                        if (grid != null)
                                        {
                                            GlobalInterfaceController.Instance().MainViewOperate.OpenForm(grid);
                                            break;
                                        }
                                    }
                                }
                            }

                            // Default for every other type, and for the Behavior cases above that
                            // found no grid.
                            GlobalInterfaceController.Instance().MainViewOperate.OpenPropertyForm(dataItem);
                            break;
                    }
                }
                else
                { //针对中介树矩阵节点的额外处理，直接打开模型
                    // Only nodes with no data item reach here. Of those, only these two KindIDs
                    // open a form, built from the node entity itself.
                    if (nodeValue.KindID== "UAF_GRID-CF96-A0CB-9423-9E372B29C2C0" || nodeValue.KindID == "UAF_BHGUIDER-F39D-9805-623F-83ED7AB892CF")
                    { GlobalInterfaceController.Instance().MainViewOperate.OpenForm(nodeValue.TransfromDataItem()); }
                }
            }

        }


        /// <summary>
        /// The node of the last release on a node Border. Border_PointerReleased compares it to
        /// detect a second click on the same node.
        /// </summary>
        MTreeNodeEntity? previousSelectNode = null;
    }

    }
