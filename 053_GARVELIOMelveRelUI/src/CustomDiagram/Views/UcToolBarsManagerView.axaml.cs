/*
 * Avalonia user control whose constructor just builds its component tree from the paired markup.
 */
using Avalonia.Controls;

namespace GARVELIO.MelveRel.UI.CustomDiagram.Views;

public partial class UcToolBarsManagerView : UserControl
{
    public UcToolBarsManagerView()
    {
        InitializeComponent();
    }
}
