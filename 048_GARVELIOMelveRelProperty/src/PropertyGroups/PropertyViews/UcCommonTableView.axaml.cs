/*
 * Avalonia user control code-behind whose constructor only loads its XAML-defined layout.
 */
using Avalonia.Controls;

namespace GARVELIO.MelveRel.Property.PropertyGroups.PropertyViews;

public partial class UcCommonTableView : UserControl
{
    public UcCommonTableView()
    {
        InitializeComponent();
    }
}
