/*
 * Avalonia user control whose code-behind only builds its XAML-declared content when constructed.
 */
using Avalonia.Controls;

namespace GARVELIO.MelveRel.Property.PropertyGroups.PropertyViews
{
    public partial class UcUsageInDiagramsTableView : UserControl
    {
        public UcUsageInDiagramsTableView()
        {
            InitializeComponent();
        }
    }
}
