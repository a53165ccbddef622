/*
 * Code-behind for a resource dictionary whose entries InitializeComponent loads from its XAML.
 */
using Avalonia.Controls;

namespace GARVELIO.MelveRel.App.BlueTheme
{
    public partial class Palette : ResourceDictionary
    {
        public Palette()
        {
            InitializeComponent();
        }
    }
}
