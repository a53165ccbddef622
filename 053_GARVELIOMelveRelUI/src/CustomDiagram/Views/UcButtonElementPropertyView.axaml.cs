/*
 * Avalonia user control code-behind whose constructor only builds its markup-defined layout.
 */
using Avalonia.Controls;
using GARVELIO.MelveRel.UI.Views;

namespace GARVELIO.MelveRel.UI.CustomDiagram.Views
{
    public partial class UcButtonElementPropertyView : UserControl
    {
        public UcButtonElementPropertyView()
        {
            // Creates the child controls declared in the paired AXAML file.
            InitializeComponent();
        }
    }
}
