/*
 * A preview window that shows the view model's diagram canvas. It is dragged by its surface, and
 * it is kept on top once loaded. Closing it by the OK, Cancel or CloseView paths hides it rather
 * than disposing it, so the same instance can be shown again.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using GARVELIO.MelveRel.UI.CustomDiagram.ViewModels;

namespace GARVELIO.MelveRel.UI;
public partial class PreViewMapView : ReactiveWindow<PreViewMapViewModel>
{
    public PreViewMapView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// 预览窗口显示视图模型的画布
    /// </summary>
    public PreViewMapView(PreViewMapViewModel vm)
    {
        InitializeComponent();
        ViewModel = vm;
        DataContext = vm;
        // The canvas object itself becomes the window content.
        DiagramView.Content = vm.Canvas;
    }

    /// <summary>
    /// 鼠标按下移动窗口
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void MainWindow_PointerPressed(object sender, Avalonia.Input.PointerPressedEventArgs e)
    {
        // Only a left-button press starts the drag, so other buttons leave the window still.
        if (e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
        {
            this.BeginMoveDrag(e);
        }
    }
    
    
    /// <summary>
    /// 关闭窗口预览
    /// </summary>
    public void CloseView()
    {
        // Hiding rather than closing keeps the window reusable. Clearing Topmost stops it from
        // staying above other windows while hidden.
        this.Hide();
        this.Topmost = false;
    }
    
    
    private void Button_Click_OK(object sender, RoutedEventArgs e)
    {

        this.Hide();
        this.Topmost = false;
    }
    
    private void Button_Click_Canel(object sender, RoutedEventArgs e)
    {
        this.Hide();
        this.Topmost = false;
    }

    private void Control_OnLoaded(object sender, RoutedEventArgs e)
    {
        // Topmost is set only once the window has loaded, and the hide paths clear it again.
        this.Topmost = true;
    }
}
