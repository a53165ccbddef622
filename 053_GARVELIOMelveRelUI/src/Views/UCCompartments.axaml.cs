/*
 * Avalonia user control code-behind whose constructor only loads its markup-defined content.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace GARVELIO.MelveRel.UI.Views
{
    public partial class UCCompartments : UserControl
    {
        public UCCompartments()
        {
            InitializeComponent();
        }
    }
}
