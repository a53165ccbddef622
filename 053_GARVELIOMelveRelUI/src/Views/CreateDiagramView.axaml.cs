/*
 * A popup for picking a diagram item: OnShow binds the view model, keeps the window on top and
 * centres it on the main window's screen. Choosing a radio button or losing focus hides it, and it
 * can be reused. Pressing anywhere drags it.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using System.Linq;
using GARVELIO.MelveRel.UI.ViewModels;

namespace GARVELIO.MelveRel.UI.Views;

public partial class CreateDiagramView : ReactiveWindow<CreateDiagramViewModel>
{
    public CreateDiagramView()
    {
        InitializeComponent();
        // Added through AddHandler so that presses bubbling up from child controls also start a
        // window drag.
        this.AddHandler(PointerPressedEvent, Window_PointerPressed, Avalonia.Interactivity.RoutingStrategies.Bubble);
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
    }

    /// <summary>
    /// Hidden rather than closed, so OnShow can show this instance again.
    /// </summary>
    private void Window_Deactivated(object sender, System.EventArgs e)
    {
        Hide();
        Topmost = false;
    }

    public void OnShow(CreateDiagramViewModel viewModel, Window mainWindow)
    {
        ViewModel = viewModel;
        Topmost = true;

        // 根据 mainWindow 的位置确定窗口显示的目标屏幕
        var targetScreen = Screens.All.FirstOrDefault(s => s.Bounds.Contains(new PixelPoint(mainWindow.Position.X + 15, mainWindow.Position.Y + 15)));

        // 如果找到目标屏幕，则在该屏幕中央显示对话框，否则使用原有的 CenterOwner 定位（例如 Owner 居中）
        if (targetScreen != null)
        {
            var center = targetScreen.Bounds.Center;
            Position = new PixelPoint((int)(center.X - this.Width / 2), (int)(center.Y - this.Height / 2));
        }
        lblTitle.Width = 532;
        Show();
    }



    private void RadioButton_Click(object sender, RoutedEventArgs e)
    {
        if (sender is RadioButton rb)
        {
            // The button's Name is the id handed to the view model.
            ViewModel.SelectItemId = rb.Name;
            Hide();
            Topmost = false;
        }
    }

    private void StackPanel_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        // 当外层 StackPanel 大小发生变化时，同步更新 ScrollViewer 的高度
        scrollView.Height = e.NewSize.Height;
    }

    private void Window_PointerPressed(object sender, PointerPressedEventArgs e)
    {
        BeginMoveDrag(e);
    }
}
