/*
 * The constructor only loads the markup; there is no other code-behind logic.
 */
using Avalonia.Controls;

namespace GARVELIO.MelveRel.Property.PropertyGroups.PropertyViews;

/// <summary>
/// 自定义属性分组页：按分组列出该分组属性的编辑器（DataContext 为 UcPartialPropertyViewModel）
/// </summary>
public partial class UcPartialPropertyView : UserControl
{
    public UcPartialPropertyView()
    {
        InitializeComponent();
    }
}
