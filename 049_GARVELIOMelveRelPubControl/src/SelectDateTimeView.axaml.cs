/*
 * Avalonia user control whose constructor only builds its layout from markup via
 * InitializeComponent.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace GARVELIO.MelveRel.PubControl;

public partial class SelectDateTimeView : UserControl
{
    public SelectDateTimeView()
    {
        InitializeComponent();
    }
}
