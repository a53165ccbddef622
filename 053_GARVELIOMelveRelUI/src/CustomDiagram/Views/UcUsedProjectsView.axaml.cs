/*
 * Avalonia user control whose constructor only loads its paired XAML layout.
 */
using Avalonia;
using Avalonia.Controls;

namespace GARVELIO.MelveRel.UI.CustomDiagram.Views;

public partial class UcUsedProjectsView : UserControl
{
    public UcUsedProjectsView()
    {
        InitializeComponent();
    }
}
