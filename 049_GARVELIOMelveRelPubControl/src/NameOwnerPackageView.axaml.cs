/*
 * Avalonia user control whose constructor builds its visual tree from markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace GARVELIO.MelveRel.PubControl;

public partial class NameOwnerPackageView : UserControl
{
    public NameOwnerPackageView()
    {
        // Named child controls from the markup are available only after this call.
        InitializeComponent();
    }
}
