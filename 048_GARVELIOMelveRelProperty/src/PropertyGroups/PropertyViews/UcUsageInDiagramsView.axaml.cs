/*
 * Code-behind for an Avalonia user control with no logic of its own; its constructor only calls
 * InitializeComponent to build the view.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using GARVELIO.MelveRel.Language;
using Avalonia.Controls.Primitives;
namespace GARVELIO.MelveRel.Property.PropertyGroups.PropertyViews
{
    public partial class UcUsageInDiagramsView :UserControl
    {



        public UcUsageInDiagramsView()
        {
            this.InitializeComponent();
        }
    }
}
