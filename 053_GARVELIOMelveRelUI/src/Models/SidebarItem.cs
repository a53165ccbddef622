/*
 * Describes one sidebar entry: title, map type, icon, and a click command that takes the item
 * itself as its parameter. The empty constructor leaves everything null for initializer syntax,
 * and Tag carries any extra object.
 */
using Avalonia.Media.Imaging;
using ReactiveUI;
using System.Reactive;

namespace GARVELIO.MelveRel.UI.Models;

public class SidebarItem
{
    public SidebarItem() { }
    public SidebarItem(string title, string mapType, Bitmap icon, ReactiveCommand<SidebarItem, Unit> clickCommand)
    {
        Title = title;
        MapType = mapType;
        Icon = icon;
        ClickCommand = clickCommand;
    }

    /// <summary>
    /// 标题。
    /// </summary>
    public string Title { get; set; }

    public string MapType { get; set; }

    /// <summary>
    /// 图标。
    /// </summary>
    public Bitmap Icon { get; set; }

    /// <summary>
    /// 点击事件。
    /// </summary>
    public ReactiveCommand<SidebarItem, Unit> ClickCommand { get; set; }

    public object Tag { get; set; }
}
