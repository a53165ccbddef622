/*
 * Avalonia user control whose constructor only loads the layout declared in its paired AXAML
 * markup.
 */
using Avalonia.Controls;
using GARVELIO.MelveRel.UI.CustomDiagram.Views;

namespace GARVELIO.MelveRel.UI.CustomDiagram.Views;

public partial class UcButtonGeneralView : UserControl
{
    public UcButtonGeneralView()
    {
        // This call builds the control tree, so it must run before any child controls are used.
        InitializeComponent();
    }
}
