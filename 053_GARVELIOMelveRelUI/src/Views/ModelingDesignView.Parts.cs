/*
 * Keeps references to the modeling design view's named controls and builds the sidebar's
 * converter, items panel and per-item template in code. SidebarPopup is looked up by name on every
 * read rather than stored. Each sidebar item becomes a button whose icon, title and command are
 * bound to the item. Its pointer enter and exit handlers are the view's own Btn_OnPointerEntered
 * and Btn_OnPointerExited.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using GARVELIO.MelveRel.DataService.Converters;
using GARVELIO.MelveRel.UI.Models;
using BaseChildView = MelveRel.AppFrame.UI.Views.BaseChildView;
using Diagram = MelveRel.DiagramMap.Core.Views.Diagram;
using LifeHeader = MelveRel.DiagramMap.Core.Controls.LifeHeader;

namespace GARVELIO.MelveRel.UI.Views;

/// <summary>
/// 建模设计画布视图中由 InitializeComponent 建出、其它部分按名使用的控件与侧边栏模板。
/// </summary>
public partial class ModelingDesignView : BaseChildView
{
    private ScrollViewer scrollView;
    private GridSplitter splitter;
    private LifeHeader lifeHeader;
    private Diagram diagram;
    private ScrollViewer scrollDiagram;
    private ScrollViewer diagramView;
    /// <summary>
    /// FindControl searches the view's name scope on each access and yields null when no control is
    /// named "SidebarPopup".
    /// </summary>
    private Avalonia.Controls.Primitives.Popup SidebarPopup => this.FindControl<Avalonia.Controls.Primitives.Popup>("SidebarPopup");

    private static IValueConverter CreateIconToImageConverter() => new IconToImageConverter();

    /// <summary>
    /// The template creates a new StackPanel each time it is applied, so items stack in
    /// StackPanel's default vertical orientation.
    /// </summary>
    private static ITemplate<Panel?> CreateSidebarItemsPanel() => new FuncTemplate<Panel?>(() => new StackPanel());

    /// <summary>
    /// 侧边栏项：图标加标题的按钮，点击时以项自身为参数执行它的 ClickCommand；指针在按钮上时画布失去焦点不收起侧边栏。
    /// </summary>
    private IDataTemplate CreateSidebarItemTemplate() => new FuncDataTemplate<SidebarItem>((item, _) =>
    {
        var panel = new StackPanel { Orientation = Orientation.Horizontal };
        var icon = new Image { Width = 16, Height = 16, Margin = new Thickness(0, 0, 4, 0) };
        // These bindings name no source, so they resolve against the DataContext of the built
        // controls, which the items host sets to the SidebarItem.
        icon.Bind(Image.SourceProperty, new Binding(nameof(SidebarItem.Icon)));
        var title = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        title.Bind(TextBlock.TextProperty, new Binding(nameof(SidebarItem.Title)));
        panel.Children.Add(icon);
        panel.Children.Add(title);
        // CommandParameter holds the item passed to the template as a fixed value, not a binding,
        // so the command receives that item.
        var button = new Button { Content = panel, HorizontalAlignment = HorizontalAlignment.Stretch, CommandParameter = item };
        // Direct plus Bubble means the handlers run both for the button's own pointer events and
        // for events that bubble up from its icon and text.
        button.AddHandler(InputElement.PointerEnteredEvent, Btn_OnPointerEntered, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        button.AddHandler(InputElement.PointerExitedEvent, Btn_OnPointerExited, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        button.Bind(Button.CommandProperty, new Binding(nameof(SidebarItem.ClickCommand)));
        return button;
    }, true);
}
