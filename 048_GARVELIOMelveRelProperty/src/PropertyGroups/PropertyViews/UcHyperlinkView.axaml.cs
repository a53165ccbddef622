/*
 * Avalonia user control that adds no behavior beyond loading its markup-defined layout.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;

namespace GARVELIO.MelveRel.Property.PropertyGroups.PropertyViews;

public partial class UcHyperlinkView : UserControl
{
    public UcHyperlinkView()
    {
        // Builds the content from the XAML markup; without this call the control stays empty.
        InitializeComponent();
    }
}
