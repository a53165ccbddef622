/*
 * Avalonia user control whose constructor just loads the layout from its paired XAML markup.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using GARVELIO.MelveRel.CommonClass;
using MelveRel.AppFrame.UI;

namespace GARVELIO.MelveRel.Property.PropertyGroups.PropertyViews;

public partial class UcDeployedArtifactsView : UserControl
{
    public UcDeployedArtifactsView()
    {
        // Child controls declared in the markup exist only after this call.
        InitializeComponent();
    }
}
