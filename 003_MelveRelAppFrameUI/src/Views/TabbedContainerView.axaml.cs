/*
 * Code-behind for a tabbed container view that creates its own TabbedContainerViewModel. It hands
 * that view model the control's DataTemplates. It handles pointer events on tab header StackPanels
 * whose DataContext is a BaseChildViewModel. A right-click builds a context menu for that tab.
 * Hovering shows the header's "closeBtn", and leaving hides it unless the tab is selected.
 */
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Platform;
using MelveRel.AppFrame.UI.ViewModels;

namespace MelveRel.AppFrame.UI.Views;

public partial class TabbedContainerView : UserControl
{
    ContextMenu? contextMenu;
    public TabbedContainerView()
    {
        InitializeComponent();

        var vm = new TabbedContainerViewModel();
        // This assignment comes after InitializeComponent, so the templates loaded from XAML are
        // already present.
        vm.ViewTemplates = DataTemplates;
        DataContext = vm;
    }

    private void InitializeComponent()
    {
        AvaloniaXamlLoader.Load(this);
    }

    private void StackPanel_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        var ele = sender as StackPanel;

        if (ele != null)
        {
            var vm = ele.DataContext as BaseChildViewModel;
            if (vm != null)
            {
                if (e.GetCurrentPoint(null).Properties.PointerUpdateKind == PointerUpdateKind.RightButtonPressed)
                {
                    // Keeps only one context menu open by closing the previous one before it is
                    // replaced.
                    if (contextMenu != null && contextMenu.IsOpen)
                    {
                        contextMenu.Close();
                    }
                    // The menu is rebuilt from the view model on every right-click, so it reflects
                    // the clicked tab.
                    contextMenu = (DataContext as TabbedContainerViewModel)?.CreateMenu(vm);

                    contextMenu.PlacementTarget = ele;
                    // Opens the menu at the cursor position instead of at an edge of the header.
                    contextMenu.Placement = PlacementMode.Pointer;
                    contextMenu.Open(ele);
                }
            }
        }
    }

    private void StackPanel_PointerEntered(object? sender, PointerEventArgs e)
    {
        var ele = sender as StackPanel;

        if (ele != null)
        {
            // OfType searches only the panel's direct children.
            Button? btnClose = ele.Children.OfType<Button>()?.FirstOrDefault(b => b.Name == "closeBtn");
            if (btnClose != null)
            {
                btnClose.IsVisible = true;
            }
        }
    }

    private void StackPanel_PointerExited(object? sender, PointerEventArgs e)
    {
        var ele = sender as StackPanel;

        if (ele != null)
        {
            Button? btnClose = ele.Children.OfType<Button>()?.FirstOrDefault(b => b.Name == "closeBtn");
            // A selected tab keeps its close button visible.
            if (btnClose != null && ele.DataContext != null && !(ele.DataContext as BaseChildViewModel).IsSelected)
            {
                btnClose.IsVisible = false;
            }
        }
    }
}
