/*
 * Avalonia user control whose constructor only loads its XAML-defined layout.
 */
using Avalonia.Controls;

namespace GARVELIO.MelveRel.UI.CustomDiagram.Views;

public partial class UcButtonStereotypesView : UserControl
{
    public UcButtonStereotypesView()
    {
        InitializeComponent();
    }
}
