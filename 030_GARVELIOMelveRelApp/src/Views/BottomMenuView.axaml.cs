/*
 * Avalonia user control whose constructor builds its layout from paired XAML markup.
 */
using Avalonia.Controls;

namespace GARVELIO.MelveRel.App.Views
{
    public partial class BottomMenuView : UserControl
    {
        public BottomMenuView()
        {
            InitializeComponent();
        }
    }
}
