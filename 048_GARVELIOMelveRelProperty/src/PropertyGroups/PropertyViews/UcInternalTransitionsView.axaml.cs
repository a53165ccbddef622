/*
 * Avalonia user control code-behind whose constructor only loads the layout defined in its paired
 * XAML file.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace GARVELIO.MelveRel.Property.PropertyGroups.PropertyViews;

public partial class UcInternalTransitionsView : UserControl
{
    public UcInternalTransitionsView()
    {
        InitializeComponent();
    }
}
