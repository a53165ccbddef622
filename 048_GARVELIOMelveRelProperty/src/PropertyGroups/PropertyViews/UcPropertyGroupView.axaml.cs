/*
 * Avalonia user control whose visual layout is defined in its paired XAML markup.
 */
using Avalonia.Controls;
using GARVELIO.MelveRel.Property.PropertyGroups.PropertyViewModels;

namespace GARVELIO.MelveRel.Property.PropertyGroups.PropertyViews;

public partial class UcPropertyGroupView : UserControl
{
    public UcPropertyGroupView()
    {
        // Builds the control tree from the XAML markup.
        InitializeComponent();
    }
}
