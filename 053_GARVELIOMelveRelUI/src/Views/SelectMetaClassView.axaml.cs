/*
 * Selection window that is dragged by pressing anywhere in it, placed near the main window by
 * OnShow, and closed either by a button or by Escape. A button closes it with that button's Name
 * as the result, and Escape closes it with an empty string.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.LogicalTree;
using Avalonia.Media;
using Avalonia.ReactiveUI;
using System;
using GARVELIO.MelveRel.UI.ViewModels;
using System.Data.Common;
using System.Linq;
using Avalonia.Markup.Xaml;

using Avalonia.Interactivity;
namespace GARVELIO.MelveRel.UI.Views;

/// <summary>
/// 选择元类型窗口
/// </summary>
public partial class SelectMetaClassView : ReactiveWindow<SelectMetaClassViewModel>
{
    /// <summary>
    /// 窗口选择类型事件
    /// </summary>
    public event EventHandler<ParameterPassedEventArgs>? OnSelectMetaClass;

    public class ParameterPassedEventArgs : EventArgs
    {
        public string SelectedId { get; set; }
    }

    public SelectMetaClassView() { InitializeComponent(); }

    public SelectMetaClassView(SelectMetaClassViewModel viewModel) 
    {
        InitializeComponent();
        // Handled-events flag is false, so presses already handled by child controls such as
        // buttons do not start a drag.
        AddHandler(PointerPressedEvent, Window_PointerPressed, RoutingStrategies.Bubble, false);
        ViewModel = viewModel;
    }

    public void OnShow(Window mainWindow)
    {
        Topmost = true;
        // Finds the screen by probing 15 px inside the main window's top-left corner, e.g. main at
        // (100,100) probes (115,115).
        var screen = Screens.All.FirstOrDefault(s => s.Bounds.Contains(new PixelPoint(mainWindow.Position.X + 15, mainWindow.Position.Y + 15)));
        if (screen != null)
        {
            var position = new PixelPoint(mainWindow.Position.X + 200, mainWindow.Position.Y + 200);
            if (screen.Bounds.Contains(position))
            {
                Position = position;
            }
            else
            {
                // Falls back to centring on that screen when the 200 px offset lands off it.
                Position = new PixelPoint((int)(screen.Bounds.Center.X - base.Bounds.Width / 2), (int)(screen.Bounds.Center.Y - base.Bounds.Height / 2));
            }
        }
        if (screen != null && Position.Y + Height + 400 > screen.Bounds.Height)
        {
            // Moves the window up so its bottom plus 400 px fits, e.g. Y 600, Height 400, screen
            // height 1080 gives 1400 and a new Y of 280.
            Position = new PixelPoint(Position.X, (int)(Position.Y - (Position.Y + Height + 400 - screen.Bounds.Height)));
        }
        Show();
    }

    private void StackPanel_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        // Keeps the scroll viewer as tall as the panel whenever the panel resizes.
        scrollView.Height = e.NewSize.Height;
    }

    private void Window_PointerPressed(object sender, PointerPressedEventArgs e)
    {
        BeginMoveDrag(e);
    }

    private void Window_PointerMoved(object sender, PointerEventArgs e)
    {

    }

    private void Button_Click(object sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        if(sender is Button btn)
        {
            Close(btn.Name);
        }
    }

    private void Window_Opened(object sender, EventArgs e)
    {
    }

    private void Window_OnKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Escape)
        {
            Close(string.Empty);
        }
    }
}
