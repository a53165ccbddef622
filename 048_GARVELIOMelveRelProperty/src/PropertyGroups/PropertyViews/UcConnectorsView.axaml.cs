/*
 * Avalonia user control whose constructor does nothing beyond loading its markup-defined layout.
 */
using Avalonia.Controls;

namespace GARVELIO.MelveRel.Property.PropertyGroups.PropertyViews;

public partial class UcConnectorsView : UserControl
{
    public UcConnectorsView()
    {
        InitializeComponent();
    }
}
