/*
 * Avalonia user control whose constructor only loads its paired XAML layout.
 */
using Avalonia.Controls;

namespace MelveRel.AppFrame.UI.Views;

public partial class SysMessageBoxView : UserControl
{
    public SysMessageBoxView()
    {
        InitializeComponent();
    }
}
