/*
 * Code-behind for the control that shows an item's visuals during a drag; its constructor only
 * loads the control's XAML markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Controls.Primitives;
using GARVELIO.MelveRel.Tree.ViewModels;
using Avalonia.VisualTree;
using Avalonia.LogicalTree;
using Avalonia.Styling;
using Avalonia.Controls.Metadata;


namespace GARVELIO.MelveRel.Tree.Views;


/// <summary>
/// 拖拽时显示的项目视觉内容
/// </summary>
public partial class DragAdorner : UserControl
{
    public DragAdorner()
    {
        InitializeComponent();
    }

    private void InitializeComponent()
    {
            AvaloniaXamlLoader.Load(this);
    }
}
