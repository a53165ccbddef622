/*
 * Builds and shows a right-click menu for an ItemsControl whose DataContext is a GridEditor. Each
 * menu item calls FixPositionTreeNode with an entry's DataId and "Central". One shared ContextMenu
 * is cleared and refilled on every right press, then reopened at the pointer.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data.Converters;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Threading;
using ReactiveUI;
using System;
using System.Data;
using System.Linq;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Property.Editors;

namespace GARVELIO.MelveRel.Property.Views;

public partial class TagsView : UserControl
{
    /// <summary>
    /// One menu instance serves all presses, and its items are rebuilt each time, so entries from
    /// an earlier press never linger.
    /// </summary>
    private ContextMenu contextMenu = new ContextMenu();

    public TagsView()
    {
        this.InitializeComponent();
    }

    private void ItemsControl_PointerPressed(object sender, Avalonia.Input.PointerPressedEventArgs e)
    {
        //判断是否为右键
        if (e.GetCurrentPoint(null).Properties.PointerUpdateKind == Avalonia.Input.PointerUpdateKind.RightButtonPressed)
        {
            if (sender is ItemsControl itemsControl)
            {
                // Because items are cleared first, a DataContext that is not a GridEditor still
                // reaches the code below and opens an empty menu.
                contextMenu.Items.Clear();
                //获取菜单项
                if (itemsControl.DataContext is GridEditor ge)
                {
                    // If no entry has a DataId, the handler returns before any menu handling, so a
                    // menu left open from before stays open.
                    if (ge.DisplayValue.Where(o => !string.IsNullOrEmpty(o.DataId)).Count() == 0)
                        return;
                    // With exactly one entry that has a DataId, a single direct item is added. For
                    // example, entries [A without id, B with id] give one item that locates B.
                    if (ge.DisplayValue.Where(o => !string.IsNullOrEmpty(o.DataId)).Count() == 1)
                    {
                        contextMenu.Items.Add(new MenuItem
                        {
                            Header = "在工程模型中定位",
                            Command = ReactiveCommand.Create(() => ProductTreeServiceProxyer.Instance().FixPositionTreeNode(ge.DisplayValue.Where(o => !string.IsNullOrEmpty(o.DataId)).First().DataId, "Central"))
                        });
                    }
                    else
                    {
                        // With two or more such entries, a submenu is built. The loop lists every
                        // entry, including those without a DataId.
                        var pa = new MenuItem { Header = "在工程模型中定位" };
                        foreach (var item in ge.DisplayValue)
                        {
                            // The foreach variable is a fresh copy on each pass, so each command
                            // keeps its own item's DataId.
                            pa.Items.Add(new MenuItem()
                            {
                                Header = item.Text,
                                Icon = ImageProvider.Instance().GetImageBy(item.Icon),
                                Command = ReactiveCommand.Create(() => ProductTreeServiceProxyer.Instance().FixPositionTreeNode(item.DataId, "Central"))
                            });
                        }
                        contextMenu.Items.Add(pa);
                    }

                }

                // 关闭之前打开的上下文菜单
                if (contextMenu is not null && contextMenu.IsOpen)
                {
                    contextMenu.Close();
                }
                // 设置上下文菜单目标为当前可视化容器  
                contextMenu.PlacementTarget = itemsControl;
                // Pointer placement opens the menu at the cursor rather than at an edge of the
                // control.
                contextMenu.Placement = PlacementMode.Pointer;

                contextMenu.Open(itemsControl);

            }
        }

    }

}
