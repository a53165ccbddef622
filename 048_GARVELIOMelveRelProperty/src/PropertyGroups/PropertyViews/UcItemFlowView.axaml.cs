/*
 * Avalonia user control code-behind; its constructor loads the XAML-defined layout and adds no
 * behavior.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace GARVELIO.MelveRel.Property.PropertyGroups.PropertyViews;
public partial class UcItemFlowView : UserControl
{
    public UcItemFlowView()
    {
        InitializeComponent();
    }
}
