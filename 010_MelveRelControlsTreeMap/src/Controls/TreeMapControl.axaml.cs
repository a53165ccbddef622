/*
 * Shows a source tree and a target tree with a canvas between them, and lets the user link nodes
 * across the two trees. Pressing a leaf node and moving the pointer more than 5 pixels starts a
 * drag. Dropping it on a node of the target tree adds a MappingConnection to the TreeMapViewModel,
 * unless that pair is already linked. Each mapping is drawn on the canvas as a straight line or a
 * Bezier curve with an arrow head and a source dot. Every change is sent through the view model's
 * MappingUpdated event, and each one posts a full redraw to the UI dispatcher. Clicking a
 * connection selects it and its two nodes, Delete removes the selected mapping, and clicking empty
 * canvas clears all selection.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.VisualTree;
using MelveRel.Controls.TreeMap.ViewModels;
using MelveRel.Controls.TreeMap.Models;
using System.Linq;
using System.Threading;
using System;

namespace MelveRel.Controls.TreeMap.Controls;

public partial class TreeMapControl : UserControl
{
    /// <summary>
    /// The canvas and the two trees are looked up by name in OnLoaded. Until then these fields are
    /// null despite the initializer, so every method that uses them checks for null first.
    /// </summary>
    private Canvas _mappingCanvas = null!;
    private TreeView _sourceTreeView = null!;
    private TreeView _targetTreeView = null!;
    /// <summary>
    /// Becomes true once DoDragDrop has been started for the current press, so that further pointer
    /// moves do not start a second drag. It is reset on press and on release.
    /// </summary>
    private bool _isDragging = false;
    /// <summary>
    /// Holds the leaf node picked up on pointer press. While it is null, pointer moves are ignored.
    /// </summary>
    private TreeNode? _draggedNode;
    /// <summary>
    /// Pointer position at press time, in this control's coordinates, used to measure the drag
    /// threshold.
    /// </summary>
    private Point _dragStartPoint;

    public TreeMapControl()
    {
        // Loads the markup, which creates the named elements that SetCaption and the canvas key
        // handler use directly.
        InitializeComponent();
        // The handler is attached before DataContext is assigned, so setting the default view
        // model on the next line already runs it and hooks MappingUpdated and
        // TreeExpansionRequested.
        this.DataContextChanged += OnDataContextChanged;
        DataContext = new TreeMapViewModel();

        // Subscribe to Loaded event to access controls via FindControl
        this.Loaded += OnLoaded;
    }

    /// <summary>
    /// Runs once the visual tree exists, because FindControl cannot find the named trees and canvas
    /// earlier. It wires the selection, drag, keyboard and canvas handlers, then posts a first
    /// redraw at Loaded priority.
    /// </summary>
    private void OnLoaded(object? sender, RoutedEventArgs e)
    {
        _mappingCanvas = this.FindControl<Canvas>("MappingCanvas")!;
        _sourceTreeView = this.FindControl<TreeView>("SourceTreeView")!;
        _targetTreeView = this.FindControl<TreeView>("TargetTreeView")!;

        if (_sourceTreeView != null)
        {
            // Both trees redraw the connections on selection change, because selecting or
            // expanding a row can move the rows that the lines point to.
            _sourceTreeView.SelectionChanged += OnTreeSelectionChanged;
            SetupDragAndDrop(_sourceTreeView, true); // true = 左侧树（源）
        }
        if (_targetTreeView != null)
        {
            _targetTreeView.SelectionChanged += OnTreeSelectionChanged;
            SetupDragAndDrop(_targetTreeView, false); // false = 右侧树（目标）
        }

        // Delete handling is attached to this control and, through the forwarding handler below,
        // also to the canvas.
        KeyDown += OnKeyDown;

        // 添加Canvas键盘事件处理（Delete键删除选中映射）
        MappingCanvas.KeyDown += MappingCanvas_KeyDown;

        // Add canvas click event handler
        if (_mappingCanvas != null)
        {
            // Clicks on empty canvas clear every selection. Clicks on connection shapes are
            // filtered out inside the handler.
            _mappingCanvas.PointerPressed += OnCanvasPointerPressed;
        }

        // 添加事件监听器以追踪所有拖拽进入事件
        this.AddHandler(DragDrop.DragEnterEvent, (m, s) =>
        {
            // This control-level handler sees drag events bubbling up from either tree. Here the
            // sender is this control rather than a TreeView, so the TreeView-specific branches
            // inside OnDragEnter and OnDrop do not run on this path. Only the data-format check
            // takes effect.
            if (s.Source is Visual visual)
            {
                var treeView = visual.FindAncestorOfType<TreeView>();
                if (treeView != null)
                {
                    bool isSourceTree = treeView == _sourceTreeView;
                    OnDragEnter(m, s, isSourceTree);
                }
            }
        }, RoutingStrategies.Bubble, false);

        // Called with this control as sender, so OnDragLeave's TreeView branch does nothing on
        // this path.
        this.AddHandler(DragDrop.DragLeaveEvent, (dm, dn) =>
        {
            OnDragLeave(dm, dn);
        }, RoutingStrategies.Bubble, false);

        // A drop bubbles to this handler after the tree's own handler. Because OnDrop needs a
        // TreeView sender, this path creates no mapping.
        this.AddHandler(DragDrop.DropEvent, (@do, dp) =>
        {
            if (dp.Source is Visual visual)
            {
                var treeView = visual.FindAncestorOfType<TreeView>();
                if (treeView != null)
                {
                    bool isSourceTree = treeView == _sourceTreeView;
                    OnDrop(@do, dp, isSourceTree);
                }
            }
        }, RoutingStrategies.Bubble, false);

        // Initial rendering
        Dispatcher.UIThread.Post(UpdateMappingVisual, DispatcherPriority.Loaded);
    }

    /// <summary>
    /// Forwards keys pressed while the canvas has focus, so Delete also removes the selected
    /// mapping from there.
    /// </summary>
    private void MappingCanvas_KeyDown(object? sender, KeyEventArgs e)
    {
        // 将事件转发到主控件处理
        OnKeyDown(sender, e);
    }

    /// <summary>
    /// Clears all mapping and node selection when the press lands on something other than a
    /// connection shape. Line, Path, Polygon and Ellipse are excluded because connections are drawn
    /// only with those types. Their own handler selects a mapping, and this handler must not undo
    /// that when the press bubbles up to the canvas.
    /// </summary>
    private void OnCanvasPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        var source = e.Source as Visual;
        // Only deselect if not clicking on a path/line (path/line has its own handler)
        if (source != null && !(source is Avalonia.Controls.Shapes.Line) &&
            !(source is Avalonia.Controls.Shapes.Path) &&
            !(source is Avalonia.Controls.Shapes.Polygon) &&
            !(source is Avalonia.Controls.Shapes.Ellipse))
        {
            // The order is: mapping flags, then node flags, then tree selection.
            // RaiseMappingUpdated comes last, so the posted redraw sees the cleared state and
            // draws every connection in black.
            var viewModel = DataContext as TreeMapViewModel;
            if (viewModel != null)
            {
                // 先清除所有映射的选中状态
                foreach (var mapping in viewModel.Mappings)
                {
                    mapping.IsSelected = false;
                    mapping.IsHighlighted = false;
                }

                // 再清除所有节点的选中状态（递归遍历）
                ClearAllNodeSelection(viewModel);

                // 清除树的选中状态
                if (_sourceTreeView != null)
                {
                    _sourceTreeView.SelectedItem = null;
                }
                if (_targetTreeView != null)
                {
                    _targetTreeView.SelectedItem = null;
                }

                // 通知所有映射重新绘制
                viewModel.RaiseMappingUpdated();
            }
        }
    }

    /// <summary>
    /// Enables dropping on the tree and wires pointer and drag handlers, capturing isSourceTree in
    /// each lambda. PointerPressed is attached both as a CLR event and as a tunnel handler, so
    /// OnPointerPressed can run twice for one press. The second run only stores the same node and
    /// start point again.
    /// </summary>
    private void SetupDragAndDrop(TreeView treeView, bool isSourceTree)
    {
        DragDrop.SetAllowDrop(treeView, true);

        // 处理指针按下事件（两种方式以确保兼容性）
        treeView.PointerPressed += (sender, e) => OnPointerPressed(sender, e, isSourceTree);
        // Move and release do not need the tree side. OnPointerMoved works out the side from the
        // sender when it builds the drag data.
        treeView.PointerMoved += (sender, e) => OnPointerMoved(sender, e);
        treeView.PointerReleased += (sender, e) => OnPointerReleased(sender, e);

        // 手动处理隧道和冒泡以确保兼容性
        treeView.AddHandler(InputElement.PointerPressedEvent, (sender, e) => OnPointerPressed(sender, e, isSourceTree), RoutingStrategies.Tunnel, false);
        treeView.AddHandler(DragDrop.DragEnterEvent, (sender, e) => OnDragEnter(sender, e, isSourceTree), RoutingStrategies.Bubble, false);
        treeView.AddHandler(DragDrop.DragLeaveEvent, (sender, e) => OnDragLeave(sender, e), RoutingStrategies.Bubble, false);
        treeView.AddHandler(DragDrop.DragOverEvent, (sender, e) => OnDragOver(sender, e), RoutingStrategies.Bubble, false);
        treeView.AddHandler(DragDrop.DropEvent, (sender, e) => OnDrop(sender, e, isSourceTree), RoutingStrategies.Bubble, false);
    }

    /// <summary>
    /// Records a possible drag start on left-button press, but only over a leaf (a node with zero
    /// children). Pressing on a parent or on empty space leaves any earlier _draggedNode untouched,
    /// since nothing is assigned in that case.
    /// </summary>
    private void OnPointerPressed(object? sender, PointerPressedEventArgs e, bool isSourceTree)
    {
        // The button state is read relative to this control, while the hit test below uses tree
        // coordinates, because GetItemAtPoint expects a point in the tree's own space.
        if (e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
        {
            if (sender is TreeView treeView)
            {
                // Find the item at the click point using visual tree hit test
                var point = e.GetPosition(treeView);
                var item = GetItemAtPoint(treeView, point);

                // Only leaf nodes can be dragged
                if (item != null && item.Children.Count == 0)
                {
                    _draggedNode = item;
                    _dragStartPoint = e.GetPosition(this);
                    _isDragging = false;
                }
            }
        }
    }

    /// <summary>
    /// Starts the system drag once the pointer has moved more than 5 pixels from the press point
    /// with the left button still down. The distance is Euclidean. A move of (3, 4) gives exactly
    /// 5, which does not start a drag, while a move of (4, 4) gives about 5.66, which does.
    /// </summary>
    private void OnPointerMoved(object? sender, PointerEventArgs e)
    {
        if (_draggedNode != null && e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
        {
            var currentPoint = e.GetPosition(this);
            var distance = Math.Sqrt(
                Math.Pow(currentPoint.X - _dragStartPoint.X, 2) +
                Math.Pow(currentPoint.Y - _dragStartPoint.Y, 2));

            // Threshold to start drag
            if (distance > 5 && !_isDragging)
            {
                _isDragging = true;

                // The payload carries three entries: the node name as text, the node object under
                // "TreeNode", and a flag saying whether the drag began in the source tree. OnDrop
                // reads the flag to accept only source-to-target drags.
                var data = new DataObject();
                data.Set(DataFormats.Text, _draggedNode.Name);
                data.Set("TreeNode", _draggedNode);
                data.Set("IsSourceTree", sender == _sourceTreeView);
                DragDrop.DoDragDrop(e, data, DragDropEffects.Copy);
            }
        }
    }

    /// <summary>
    /// Clears the drag state on any release, so the next press must pick up a leaf again before a
    /// move can start a drag.
    /// </summary>
    private void OnPointerReleased(object? sender, PointerReleasedEventArgs e)
    {
        // Reset
        _draggedNode = null;
        _isDragging = false;
    }

    /// <summary>
    /// Sets the cursor feedback when a drag enters a tree. Text or TreeNode data gives Copy. On the
    /// target tree, a node with children under the pointer gives None instead. A null hit (empty
    /// space) still gives Copy.
    /// </summary>
    private void OnDragEnter(object? sender, DragEventArgs e, bool isSourceTree)
    {
        if (e.Data.Contains(DataFormats.Text) || e.Data.Contains("TreeNode"))
        {
            // 只允许拖拽到目标树（右侧）
            if (sender is TreeView treeView && treeView == _targetTreeView)
            {
                // 获取鼠标位置
                var point = e.GetPosition(treeView!);
                // 使用 GetItemAtPoint 来获取节点（它会使用传统的索引方法）
                var targetNode = GetItemAtPoint(treeView, point);

                // 不允许拖拽到父节点
                if (targetNode != null && targetNode.Children.Count > 0)
                {
                    // Parent nodes of the target tree cannot take a mapping, so the drag shows
                    // no-drop over them.
                    e.DragEffects = DragDropEffects.None;
                    return;
                }
            }

            e.DragEffects = DragDropEffects.Copy;
        }
        else
        {
            e.DragEffects = DragDropEffects.None;
        }
    }

    /// <summary>
    /// Restores the tree background when a drag leaves. A brush stored in Tag is put back and Tag
    /// is cleared. Without one, a fixed light grey (245, 245, 245) is applied.
    /// </summary>
    private void OnDragLeave(object? sender, DragEventArgs e)
    {
        if (sender is TreeView treeView)
        {
            // Restore original background
            if (treeView.Tag is IBrush originalBrush)
            {
                treeView.Background = originalBrush;
                treeView.Tag = null;
            }
            else
            {
                treeView.Background = new SolidColorBrush(Color.FromArgb(255, 245, 245, 245));
            }
        }
    }

    /// <summary>
    /// Updates feedback while a drag moves over a tree. Unlike OnDragEnter, both "TreeNode" and
    /// "IsSourceTree" must be present, so plain text dragged in from outside shows no-drop once the
    /// pointer moves.
    /// </summary>
    private void OnDragOver(object? sender, DragEventArgs e)
    {
        // 只允许拖拽到目标树
        if (e.Data.Contains("TreeNode") && e.Data.Contains("IsSourceTree"))
        {
            // 检查是否在目标树上
            if (sender is TreeView treeView && treeView == _targetTreeView)
            {
                // Uses the same parent-node rule as OnDragEnter, checked again on each move
                // because the row under the pointer changes.
                var point = e.GetPosition(treeView);
                    // 使用 GetItemAtPoint 来获取节点
                    var targetNode = GetItemAtPoint(treeView, point);

                // 不允许拖拽到父节点
                if (targetNode != null && targetNode.Children.Count > 0)
                {
                    e.DragEffects = DragDropEffects.None;
                    return;
                }
            }

            e.DragEffects = DragDropEffects.Copy;
        }
        else
        {
            e.DragEffects = DragDropEffects.None;
        }
    }

    /// <summary>
    /// Creates a mapping only when the drop lands on the target tree and the payload is flagged as
    /// coming from the source tree. Dragging within the target tree, or into the source tree, does
    /// nothing.
    /// </summary>
    private void OnDrop(object? sender, DragEventArgs e, bool isSourceTree)
    {
        if (e.Data.Contains("TreeNode"))
        {
            // Get the dragged node from the data object
            var sourceNode = e.Data.Get("TreeNode") as TreeNode;

            // The "is true" pattern is false when the flag is missing, null or false, so no cast
            // of the boxed value can throw.
            if (!isSourceTree && sourceNode != null && e.Data.Get("IsSourceTree") is true) // 目标树（右侧）
            {
                if (sender is TreeView targetTreeView)
                {
                    var point = e.GetPosition(targetTreeView);
                    // Whatever node the hit test returns is mapped here; the check for children is
                    // done only in the enter and over handlers. If nothing is hit, no mapping is
                    // made.
                    var targetNode = GetItemAtPoint(targetTreeView, point);

                    if (targetNode != null)
                    {
                        // Create mapping
                        CreateMapping(sourceNode, targetNode);

                        // Keep target node selected
                        targetTreeView.SelectedItem = targetNode;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Finds the TreeNode under a point given in tree coordinates. It hit-tests the visual tree and
    /// reads the DataContext of the enclosing TreeViewItem. If the hit lands inside an item whose
    /// DataContext is not a TreeNode, it returns null without trying the fallback.
    /// </summary>
    private TreeNode? GetItemAtPoint(TreeView treeView, Point point)
    {
        // Use visual tree hit test to find the actual TreeViewItem at the point
        var hitTest = treeView.InputHitTest(point);
        if (hitTest is Visual visual)
        {
            var treeViewItem = visual.FindAncestorOfType<TreeViewItem>();
            if (treeViewItem != null)
            {
                var node = treeViewItem.DataContext as TreeNode;
                return node;
            }
        }

        // Fallback to coordinate calculation if visual tree hit test fails
        return GetItemAtPointFallback(treeView, point);
    }

    /// <summary>
    /// Estimates the row from its position, assuming every row is 25 pixels high. It adds the
    /// vertical offset of the nearest enclosing ScrollViewer, or 0 when there is none. For example,
    /// Y = 60 with offset 40 gives 100 / 25 = index 4, the fifth entry in the flattened list.
    /// </summary>
    private TreeNode? GetItemAtPointFallback(TreeView treeView, Point point)
    {
        var viewModel = DataContext as TreeMapViewModel;
        if (viewModel == null) return null;

        // Determine which tree we're dealing with
        var isSourceTree = treeView == _sourceTreeView;
        var nodes = isSourceTree ? viewModel.SourceNodes : viewModel.TargetNodes;

        // Get ScrollViewer offset to calculate absolute position
        var scrollViewer = treeView.FindAncestorOfType<ScrollViewer>();
        var scrollOffset = scrollViewer?.Offset.Y ?? 0;

        // Calculate absolute Y position (include scroll offset)
        var absoluteY = point.Y + scrollOffset;

        // Simple estimation: each item is about 25 pixels high
        const double defaultItemHeight = 25;
        // The int cast truncates toward zero, so a Y between -25 and 0 still maps to index 0. Only
        // values at or below -25 give a negative index, and those return null.
        var estimatedIndex = (int)(absoluteY / defaultItemHeight);

        // Get all expanded nodes recursively in order (must match visual order)
        var flatList = new System.Collections.Generic.List<TreeNode>();
        foreach (var node in nodes)
        {
            // The index counts every node that GetAllNodes returns for each root, in that order.
            // The estimate only matches the screen when that list lines up with the visible rows.
            flatList.AddRange(TreeMap.Services.TreeMapService.GetAllNodes(node));
        }

        // Return the node at estimated index if within bounds
        if (estimatedIndex >= 0 && estimatedIndex < flatList.Count)
        {
            var result = flatList[estimatedIndex];
            return result;
        }

        return null;
    }

    /// <summary>
    /// Adds a mapping between two nodes, unless a mapping with the same pair (compared with ==)
    /// already exists. A repeated drop on the same pair therefore changes nothing, not even the
    /// highlight.
    /// </summary>
    private void CreateMapping(TreeNode sourceNode, TreeNode targetNode)
    {
        var viewModel = DataContext as TreeMapViewModel;

        if (viewModel != null)
        {
            // Check if mapping already exists
            var existingMapping = viewModel.Mappings.FirstOrDefault(m => m.SourceNode == sourceNode && m.TargetNode == targetNode);
            if (existingMapping == null)
            {
                // Create new mapping
                var newMapping = new MappingConnection(sourceNode, targetNode);
                // The redraw is raised before IsHighlighted is set, so the property change comes
                // after the new shapes exist.
                viewModel.Mappings.Add(newMapping);

                // Notify mapping updated
                viewModel.RaiseMappingUpdated();

                // Set highlight at the end to trigger the property changed notification
                // This ensures the UI updates the mapping color to red immediately
                newMapping.IsHighlighted = true;

                // Reset highlight after 2 seconds
                var timer = new System.Threading.Timer(_ =>
                {
                    // The timer callback runs off the UI thread, so clearing the flag and the
                    // redraw are posted back to the dispatcher. The timer fires once after 2000
                    // ms, because its period is Timeout.Infinite.
                    Dispatcher.UIThread.Post(() =>
                    {
                        newMapping.IsHighlighted = false;
                        viewModel.RaiseMappingUpdated();
                    });
                }, null, 2000, Timeout.Infinite);
            }
        }
    }

    /// <summary>
    /// Hooks the view model's events whenever the data context becomes a TreeMapViewModel. A
    /// context of any other type is left unhooked.
    /// </summary>
    private void OnDataContextChanged(object? sender, EventArgs e)
    {
        if (DataContext is TreeMapViewModel viewModel)
        {
            viewModel.MappingUpdated += OnMappingUpdated;
            viewModel.TreeExpansionRequested += OnTreeExpansionRequested;
        }
    }

    /// <summary>
    /// Expands every node of the requested tree on the view model's request. It does the same work
    /// as the public ExpandTreeNode(bool).
    /// </summary>
    private void OnTreeExpansionRequested(bool isLeftTree)
    {
        if (DataContext is TreeMapViewModel viewModel)
        {
            var treeView = isLeftTree ? _sourceTreeView : _targetTreeView;
            var nodes = isLeftTree ? viewModel.SourceNodes : viewModel.TargetNodes;

            if (treeView != null)
            {
                foreach (var node in nodes)
                {
                    ExpandNodeRecursive(treeView, node);
                }
            }
        }
    }

            /// <summary>
            /// Selection can change row layout, so the redraw is posted at Background priority to
            /// run after layout has placed the items.
            /// </summary>
            private void OnTreeSelectionChanged(object? sender, SelectionChangedEventArgs e)
            {
                // Trigger redraw after tree selection changes
                // Use Post to ensure items are fully rendered before updating visual positions
                Dispatcher.UIThread.Post(UpdateMappingVisual, DispatcherPriority.Background);
            }

            /// <summary>
            /// Every MappingUpdated raise, from clicks, keys, drops or the highlight timer, ends in
            /// a full canvas rebuild through this handler.
            /// </summary>
            private void OnMappingUpdated()
            {
                // Trigger redraw when mappings are updated (click selection or keyboard)
                // Use Post to ensure visual state is updated after property change propagates
                Dispatcher.UIThread.Post(UpdateMappingVisual, DispatcherPriority.Background);
            }

    /// <summary>
    /// Rebuilds the canvas from scratch. It clears every shape and draws one connection per mapping
    /// that has both ends. Hover colours applied to old shapes are lost, and handlers are attached
    /// again to the new shapes.
    /// </summary>
    private void UpdateMappingVisual()
    {
        if (_mappingCanvas == null || DataContext is not TreeMapViewModel viewModel)
            return;

            _mappingCanvas.Children.Clear();

        // Draw all mappings
        foreach (var mapping in viewModel.Mappings)
        {
            if (mapping.SourceNode != null && mapping.TargetNode != null)
            {
                DrawConnection(mapping);
            }
        }
    }

    /// <summary>
    /// Draws one mapping if both nodes have a position. A node whose container cannot be found,
    /// such as one under a collapsed parent, yields null, and that mapping is left undrawn.
    /// </summary>
    private void DrawConnection(MappingConnection mapping)
    {
        if (_mappingCanvas == null || _sourceTreeView == null || _targetTreeView == null || mapping.SourceNode == null || mapping.TargetNode == null)
            return;

            var sourcePos = GetNodePosition(_sourceTreeView, mapping.SourceNode!);
            var targetPos = GetNodePosition(_targetTreeView, mapping.TargetNode!);

            if (sourcePos != null && targetPos != null)
            {
                // Convert to canvas coordinates
                var sourcePoint = ConvertToCanvasPoint(sourcePos.Value, _sourceTreeView, true);
                var targetPoint = ConvertToCanvasPoint(targetPos.Value, _targetTreeView, false);

                // Check Y coordinate difference: if nodes are at different levels, use bezier curve to include vertical segment
                var yDifference = Math.Abs(sourcePoint.Y - targetPoint.Y);
                // Ends within 10 pixels of each other vertically get a straight line, and larger
                // gaps get a curve. For example, source Y 40 with target Y 45 draws a line, while
                // 40 with 80 draws a Bezier.
                var useBezier = yDifference > 10; // Use bezier if Y difference is more than 10 pixels

                if (useBezier)
                {
                    // Draw bezier curve for nodes at different levels - includes vertical segment
                    DrawBezierConnection(sourcePoint, targetPoint, mapping);
                }
                else
                {
                    // Draw straight line for nodes at same level
                    DrawLineConnection(sourcePoint, targetPoint, mapping);
                }
            }
        }

    /// <summary>
    /// Adds three shapes for a straight connection: the line, an arrow head at the target end and
    /// an 8×8 dot at the source end. Each shape carries the mapping in Tag and has the same hover
    /// and click handlers. Selected mappings are blue with thickness 3, and others are black with
    /// thickness 2.
    /// </summary>
    private void DrawLineConnection(Point sourcePoint, Point targetPoint, MappingConnection mapping)
    {
        // Create connecting line
        var line = new Avalonia.Controls.Shapes.Line
        {
            StartPoint = sourcePoint,
            EndPoint = targetPoint,
            Stroke = mapping.IsSelected ? Brushes.Blue : Brushes.Black,
            StrokeThickness = mapping.IsSelected ? 3 : 2,
            Opacity = 0.8,
            Cursor = new Avalonia.Input.Cursor(StandardCursorType.Hand),
            Tag = mapping
        };

        // Add hover and click event handlers
        line.PointerEntered += (sender, e) => OnLinePointerEntered(sender, e, mapping);
        // Each shape captures its own mapping in the lambda, so the handlers need no lookup
        // through Tag.
        line.PointerExited += (sender, e) => OnLinePointerExited(sender, e, mapping);
        line.PointerPressed += (sender, e) => OnLinePointerPressed(sender, e, mapping);

        _mappingCanvas.Children.Add(line);

        // Add arrow head
        var arrowHead = CreateArrowHead(targetPoint, mapping.IsSelected ? Brushes.Blue : Brushes.Black);
        arrowHead.Cursor = new Avalonia.Input.Cursor(StandardCursorType.Hand);
        arrowHead.Tag = mapping;

        // Add event handlers to arrow head
        arrowHead.PointerEntered += (sender, e) => OnLinePointerEntered(sender, e, mapping);
        arrowHead.PointerExited += (sender, e) => OnLinePointerExited(sender, e, mapping);
        arrowHead.PointerPressed += (sender, e) => OnLinePointerPressed(sender, e, mapping);
        _mappingCanvas.Children.Add(arrowHead);

        // Add endpoint indicators (thicker circles to ensure clickability)
        var sourceIndicator = new Avalonia.Controls.Shapes.Ellipse
        {
            Width = 8,
            Height = 8,
            Fill = mapping.IsSelected ? Brushes.Blue : Brushes.Black,
            Cursor = new Avalonia.Input.Cursor(StandardCursorType.Hand),
            Tag = mapping
        };
        // Subtracting half the 8-pixel size centres the dot on the source point.
        Canvas.SetLeft(sourceIndicator, sourcePoint.X - 4);
        Canvas.SetTop(sourceIndicator, sourcePoint.Y - 4);
        sourceIndicator.PointerEntered += (sender, e) => OnLinePointerEntered(sender, e, mapping);
        sourceIndicator.PointerExited += (sender, e) => OnLinePointerExited(sender, e, mapping);
        sourceIndicator.PointerPressed += (sender, e) => OnLinePointerPressed(sender, e, mapping);
        _mappingCanvas.Children.Add(sourceIndicator);
    }

    /// <summary>
    /// Draws a connection between rows at different heights as a cubic Bezier, with the same arrow
    /// head and source dot as the straight version. The two control points sit at 30% and 70% of
    /// the horizontal span, level with the source and target. The curve therefore leaves and enters
    /// horizontally. For example, source (0, 40) and target (200, 100) give control points (60, 40)
    /// and (140, 100).
    /// </summary>
    private void DrawBezierConnection(Point sourcePoint, Point targetPoint, MappingConnection mapping)
    {
        // Calculate control points for bezier curve - creates S-curve that includes vertical segments
        var controlPoint1 = new Point(sourcePoint.X + (targetPoint.X - sourcePoint.X) * 0.3, sourcePoint.Y);
        var controlPoint2 = new Point(sourcePoint.X + (targetPoint.X - sourcePoint.X) * 0.7, targetPoint.Y);

        // Create path figure
        var pathFigure = new PathFigure
        {
            StartPoint = sourcePoint,
            IsClosed = false
        };

        // Add bezier segment
        var bezierSegment = new BezierSegment
        {
            Point1 = controlPoint1,
            Point2 = controlPoint2,
            Point3 = targetPoint
        };
        pathFigure.Segments.Add(bezierSegment);

        // Create path geometry
        var pathGeometry = new PathGeometry();
        pathGeometry.Figures.Add(pathFigure);

        // Create path for the connection line
        var path = new Avalonia.Controls.Shapes.Path
        {
            Data = pathGeometry,
            Stroke = mapping.IsSelected ? Brushes.Blue : Brushes.Black,
            StrokeThickness = mapping.IsSelected ? 3 : 2,
            Opacity = 0.8,
            Cursor = new Avalonia.Input.Cursor(StandardCursorType.Hand),
            Tag = mapping
        };

        // Add event handlers
        path.PointerEntered += (sender, e) => OnLinePointerEntered(sender, e, mapping);
        path.PointerExited += (sender, e) => OnLinePointerExited(sender, e, mapping);
        path.PointerPressed += (sender, e) => OnLinePointerPressed(sender, e, mapping);

        _mappingCanvas.Children.Add(path);

        // Add arrow head
        var arrowHead = CreateArrowHead(targetPoint, mapping.IsSelected ? Brushes.Blue : Brushes.Black);
        arrowHead.Cursor = new Avalonia.Input.Cursor(StandardCursorType.Hand);
        arrowHead.Tag = mapping;

        // Add event handlers to arrow head
        arrowHead.PointerEntered += (sender, e) => OnLinePointerEntered(sender, e, mapping);
        arrowHead.PointerExited += (sender, e) => OnLinePointerExited(sender, e, mapping);
        arrowHead.PointerPressed += (sender, e) => OnLinePointerPressed(sender, e, mapping);
        _mappingCanvas.Children.Add(arrowHead);

        // Add endpoint indicators (thicker circles to ensure clickability)
        var sourceIndicator = new Avalonia.Controls.Shapes.Ellipse
        {
            Width = 8,
            Height = 8,
            Fill = mapping.IsHighlighted ? Brushes.Red : Brushes.Blue,
            Cursor = new Avalonia.Input.Cursor(StandardCursorType.Hand),
            Tag = mapping
        };
        Canvas.SetLeft(sourceIndicator, sourcePoint.X - 4);
        Canvas.SetTop(sourceIndicator, sourcePoint.Y - 4);
        sourceIndicator.PointerEntered += (sender, e) => OnLinePointerEntered(sender, e, mapping);
        sourceIndicator.PointerExited += (sender, e) => OnLinePointerExited(sender, e, mapping);
        sourceIndicator.PointerPressed += (sender, e) => OnLinePointerPressed(sender, e, mapping);
        _mappingCanvas.Children.Add(sourceIndicator);
    }

        /// <summary>
        /// Returns the right-middle point of a node's row in tree coordinates. An item at (20, 50)
        /// with width 150 and height 24 gives (170, 62). The index-based fallback is used only when
        /// the container is found but TranslatePoint fails. With no container at all, it returns
        /// null.
        /// </summary>
        private Point? GetNodePosition(TreeView treeView, TreeNode targetNode)
        {
            // Find the TreeViewItem for the node
            var treeViewItem = FindTreeViewItem(treeView, targetNode);

            if (treeViewItem != null)
            {
                // Get the item's bounds in TreeView coordinate system
                var itemBounds = treeViewItem.Bounds;
                var itemOffset = treeViewItem.TranslatePoint(new Point(0, 0), treeView);

                if (itemOffset.HasValue)
                {
                    // Calculate points at the right middle of the node
                    var y = itemOffset.Value.Y + itemBounds.Height / 2;
                    var rightBoundary = itemOffset.Value.X + itemBounds.Width; // Right edge of the node
                    return new Point(rightBoundary, y);
                }
                return GetNodePositionFallback(treeView, targetNode);
            }
            else
            {
                return null;
            }
        }

    /// <summary>
    /// Estimates a node's point from its index in the flattened list, with 25-pixel rows, minus the
    /// scroll offset. For example, index 3 with offset 10 gives Y = 75 - 10 + 12.5 = 77.5. X is the
    /// tree's width, or 200 when the width is not yet positive.
    /// </summary>
    private Point? GetNodePositionFallback(TreeView treeView, TreeNode targetNode)
    {
        // Fallback method using index-based estimation
        var viewModel = DataContext as TreeMapViewModel;

        if (viewModel == null)
        {
            return null;
        }

        // Determine if this is source or target tree
        var nodes = treeView == _sourceTreeView ? viewModel.SourceNodes : viewModel.TargetNodes;

        // Get ScrollViewer offset to account for scrolling
        var scrollViewer = treeView.FindAncestorOfType<ScrollViewer>();
        var scrollOffset = scrollViewer?.Offset.Y ?? 0;

        // Estimate position based on node index (simplified)
        var allNodes = new System.Collections.Generic.List<TreeNode>();
        foreach (var node in nodes)
        {
            allNodes.AddRange(TreeMap.Services.TreeMapService.GetAllNodes(node));
        }

        // IndexOf returns -1 when the node is not in the list, and then no position is returned.
        var nodeIndex = allNodes.IndexOf(targetNode);
        if (nodeIndex >= 0)
        {
            const double itemHeight = 25;
            // Subtract scroll offset to get actual visible Y position
            var y = nodeIndex * itemHeight - scrollOffset;
            // Use the tree view's right edge for positioning
            var xPosition = treeView.Bounds.Width;

            // If bounds are zero, use a reasonable default
            if (xPosition <= 0)
            {
                xPosition = 200; // Reasonable default for tree view width
            }

            return new Point(xPosition, y + itemHeight / 2);
        }

        return null;
    }

    private TreeViewItem? FindTreeViewItem(TreeView treeView, TreeNode targetNode)
    {
        return FindTreeViewItemRecursive(treeView, targetNode);
    }

    /// <summary>
    /// Searches the visual tree depth-first and returns the first TreeViewItem whose DataContext
    /// equals the node. Only containers that currently exist in the visual tree can be found. Each
    /// call walks the tree from the root, and a redraw makes one call per mapping end.
    /// </summary>
    private TreeViewItem? FindTreeViewItemRecursive(Visual visual, TreeNode targetNode)
    {
        if (visual is TreeViewItem item && item.DataContext == targetNode)
        {
            return item;
        }

        foreach (var child in visual.GetVisualChildren())
        {
            var result = FindTreeViewItemRecursive(child, targetNode);
            if (result != null)
            {
                return result;
            }
        }

        return null;
    }

    /// <summary>
    /// Maps a node point into canvas coordinates and keeps only its Y. Source points are pinned to
    /// X = 0 and target points to the canvas's right edge, so connections always span the full
    /// canvas width. Y is shifted by the tree origin's position in canvas space. For example, node
    /// Y 62 with the tree origin at canvas Y -30 gives 32. If the translation fails, the offset
    /// defaults to (0, 0).
    /// </summary>
    private Point ConvertToCanvasPoint(Point treeViewPoint, TreeView treeView, bool isSourceTree)
    {
        var treeViewBounds = treeView.Bounds;
        var canvasBounds = _mappingCanvas.Bounds;

        // Simplified: Get relative position between canvas and tree view
        var offset = treeView.TranslatePoint(new Point(0, 0), _mappingCanvas).GetValueOrDefault();

        if (isSourceTree)
        {
            // Source tree points: draw from left edge of canvas
            return new Point(0, treeViewPoint.Y + offset.Y);
        }
        else
        {
            // Target tree points: draw to right edge of canvas
            return new Point(canvasBounds.Width, treeViewPoint.Y + offset.Y);
        }
    }

    /// <summary>
    /// Builds a right-pointing triangle with its tip at the given point, 8 pixels long and 8 pixels
    /// tall. The points are already in canvas coordinates, so the polygon is placed at canvas (0,
    /// 0).
    /// </summary>
    private Avalonia.Controls.Shapes.Polygon CreateArrowHead(Point position, IBrush brush)
    {
        var arrowHead = new Avalonia.Controls.Shapes.Polygon
        {
            Fill = brush,
            Points =
            [
                new Point(position.X, position.Y),
                new Point(position.X - 8, position.Y - 4),
                new Point(position.X - 8, position.Y + 4)
            ]
        };

        // Position arrow head at target
        Canvas.SetLeft(arrowHead, 0);
        Canvas.SetTop(arrowHead, 0);

        return arrowHead;
    }

    /// <summary>
    /// Turns only the hovered shape red. The other shapes of the same connection keep their
    /// colours. The line and path also get thickness 3 and full opacity.
    /// </summary>
    private void OnLinePointerEntered(object? sender, Avalonia.Input.PointerEventArgs e, MappingConnection mapping)
    {
        if (sender is Avalonia.Controls.Shapes.Line line)
        {
            // Highlight on hover
            line.Stroke = Brushes.Red;
            line.StrokeThickness = 3;
            line.Opacity = 1.0;
        }
        else if (sender is Avalonia.Controls.Shapes.Path path)
        {
            // Highlight on hover (for bezier curves)
            path.Stroke = Brushes.Red;
            path.StrokeThickness = 3;
            path.Opacity = 1.0;
        }
        else if (sender is Avalonia.Controls.Shapes.Polygon arrow)
        {
            // Highlight arrow head on hover
            arrow.Fill = Brushes.Red;
        }
        else if (sender is Avalonia.Controls.Shapes.Ellipse indicator)
        {
            // Highlight indicator on hover
            indicator.Fill = Brushes.Red;
        }
    }

    /// <summary>
    /// Restores the hovered shape from IsSelected: blue and thickness 3 when selected, otherwise
    /// black and thickness 2. Line and path go back to 0.8 opacity.
    /// </summary>
    private void OnLinePointerExited(object? sender, Avalonia.Input.PointerEventArgs e, MappingConnection mapping)
    {
        if (sender is Avalonia.Controls.Shapes.Line line)
        {
            // Restore original color
            line.Stroke = mapping.IsSelected ? Brushes.Blue : Brushes.Black;
            line.StrokeThickness = mapping.IsSelected ? 3 : 2;
            line.Opacity = 0.8;
        }
        else if (sender is Avalonia.Controls.Shapes.Path path)
        {
            // Restore original color
            path.Stroke = mapping.IsSelected ? Brushes.Blue : Brushes.Black;
            path.StrokeThickness = mapping.IsSelected ? 3 : 2;
            path.Opacity = 0.8;
        }
        else if (sender is Avalonia.Controls.Shapes.Polygon arrow)
        {
            // Restore arrow head color
            arrow.Fill = mapping.IsSelected ? Brushes.Blue : Brushes.Black;
        }
        else if (sender is Avalonia.Controls.Shapes.Ellipse indicator)
        {
            // Restore indicator color
            indicator.Fill = mapping.IsSelected ? Brushes.Blue : Brushes.Black;
        }
    }

    /// <summary>
    /// Makes the clicked connection the only selected mapping, clears all highlights and all node
    /// selection, and then selects its source and target nodes in both the data and the trees. The
    /// redraw raised at the end recreates every shape, so the new colours appear only after the
    /// posted rebuild.
    /// </summary>
    private void OnLinePointerPressed(object? sender, Avalonia.Input.PointerPressedEventArgs e, MappingConnection mapping)
    {
        // Handle left mouse button click
        if (e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
        {
            var viewModel = DataContext as TreeMapViewModel;
            if (viewModel != null)
            {
                // Deselect all other mappings
                foreach (var otherMapping in viewModel.Mappings)
                {
                    otherMapping.IsSelected = false;
                    otherMapping.IsHighlighted = false;
                }

                // Clear selection state for all nodes first, including the source/target nodes of the mappings
                ClearAllNodeSelection(viewModel);

                // Select current mapping
                mapping.IsSelected = true;
                mapping.IsHighlighted = false;

                // Also select the corresponding nodes
                if (mapping.SourceNode != null)
                {
                    mapping.SourceNode.IsSelected = true;
                    if (_sourceTreeView != null) _sourceTreeView.SelectedItem = mapping.SourceNode;
                }
                if (mapping.TargetNode != null)
                {
                    mapping.TargetNode.IsSelected = true;
                    if (_targetTreeView != null) _targetTreeView.SelectedItem = mapping.TargetNode;
                }

                // Trigger mapping update event to notify UI to update connections
                viewModel.RaiseMappingUpdated();
            }
        }
    }

    /// <summary>
    /// Clears IsSelected on every node of both trees, at any depth, before a new selection is
    /// applied.
    /// </summary>
    private void ClearAllNodeSelection(TreeMapViewModel viewModel)
    {
        foreach (var node in viewModel.SourceNodes)
        {
            ClearNodeSelectionRecursive(node);
        }

        foreach (var node in viewModel.TargetNodes)
        {
            ClearNodeSelectionRecursive(node);
        }
    }

    /// <summary>
    /// Recursion depth equals the depth of the tree.
    /// </summary>
    private void ClearNodeSelectionRecursive(TreeNode node)
    {
        node.IsSelected = false;
        foreach (var child in node.Children)
        {
            ClearNodeSelectionRecursive(child);
        }
    }

    /// <summary>
    /// On Delete, removes the first selected mapping, clears the selection of its two nodes and of
    /// both trees, and redraws. The click logic selects at most one mapping at a time. The key is
    /// marked handled only when a mapping was actually removed, so other keys and a Delete with
    /// nothing selected pass through.
    /// </summary>
    private void OnKeyDown(object? sender, KeyEventArgs e)
    {
        var viewModel = DataContext as TreeMapViewModel;
        if (viewModel != null)
        {
            // Press Delete to delete selected mapping
            if (e.Key == Key.Delete)
            {
                var selectedMapping = viewModel.Mappings.FirstOrDefault(m => m.IsSelected);
                if (selectedMapping != null)
                {
                    viewModel.Mappings.Remove(selectedMapping);

                    // Also clear the selection states of the related nodes
                    if (selectedMapping.SourceNode != null)
                    {
                        selectedMapping.SourceNode.IsSelected = false;
                    }
                    if (selectedMapping.TargetNode != null)
                    {
                        selectedMapping.TargetNode.IsSelected = false;
                    }

                    // Clear tree view selection
                    if (_sourceTreeView != null)
                    {
                        _sourceTreeView.SelectedItem = null;
                    }
                    if (_targetTreeView != null)
                    {
                        _targetTreeView.SelectedItem = null;
                    }

                    // Trigger mapping update event to notify UI to redraw
                    viewModel.RaiseMappingUpdated();
                    e.Handled = true;
                }
            }
        }
    }

    /// <summary>
    /// Expands every node of both trees, source first.
    /// </summary>
    public void ExpandTreeNode()
    {
        ExpandTreeNode(true); // 展开左侧树
        ExpandTreeNode(false); // 展开右侧树
    }

    /// <summary>
    /// Expands every node of one tree. Before OnLoaded the tree fields are still null, so calling
    /// it then does nothing.
    /// </summary>
    public void ExpandTreeNode(bool isLeftTree)
    {
        if (DataContext is TreeMapViewModel viewModel)
        {
            var treeView = isLeftTree ? _sourceTreeView : _targetTreeView;
            var nodes = isLeftTree ? viewModel.SourceNodes : viewModel.TargetNodes;

            if (treeView != null)
            {
                foreach (var node in nodes)
                {
                    ExpandNodeRecursive(treeView, node);
                }
            }
        }
    }

    /// <summary>
    /// Expands the container of a node and then recurses into its children. A child's container may
    /// not exist until the parent's expansion has been laid out, and then it is not found in this
    /// pass. The posted callback sets IsExpanded again only on the container found for this node.
    /// </summary>
    private void ExpandNodeRecursive(TreeView? treeView, TreeNode? node)
    {
        if (treeView == null || node == null)
            return;

        // Try to find the TreeViewItem for this node
        // Prefer searching from the tree root to get reliable containers in templated trees
        var foundInRoot = FindTreeViewItem(treeView, node);
        if (foundInRoot != null)
        {
            foundInRoot.IsExpanded = true;
        }

        // Process all children recursively
        foreach (var child in node.Children)
        {
            ExpandNodeRecursive(treeView, child);
        }

        // Post a delayed update to keep the item expanded
        Dispatcher.UIThread.Post(() =>
        {
            if (foundInRoot != null)
            {
                foundInRoot.IsExpanded = true;
            }
        });
    }

    /// <summary>
    /// Sets the texts of the three named label elements from the markup: left, middle and right.
    /// </summary>
    public void SetCaption(string leftCaption, string middleCaption, string rightCaption)
    {
        SourceLabel.Text = leftCaption;
        MiddleLabel.Text = middleCaption;
        TargetLabel.Text = rightCaption;
    }
}
