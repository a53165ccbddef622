/*
 * Avalonia user control code-behind whose constructor just loads the control's paired AXAML
 * layout.
 */
using Avalonia.Controls;
using TheArtOfDev.HtmlRenderer.Avalonia;

namespace GARVELIO.MelveRel.Property.Views;

public partial class AnnotateView : UserControl
{
    public AnnotateView()
    {
        InitializeComponent();
    }
}
