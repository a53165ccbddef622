/*
 * Avalonia user control whose constructor only builds the layout declared in its paired markup
 * file.
 */
using Avalonia.Controls;

namespace GARVELIO.MelveRel.PubControl.Views;

public partial class MultiSelectionView : UserControl
{
    public MultiSelectionView()
    {
        InitializeComponent();
    }
}
