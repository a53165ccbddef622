/*
 * Sets up a window whose comparer control's left diagram, cast to Diagram, reports double-clicked
 * elements to a handler with an empty body.
 */
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Media;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Views;
using GARVELIO.MelveRel.UI.CompareProjects.ViewModels;

namespace GARVELIO.MelveRel.UI.CompareProjects.Views
{
    public partial class DifferenceMapView : Window
    {
        public DifferenceMapView()
        {
            // Runs first so that dgmComparer exists before its left diagram is subscribed to.
            InitializeComponent();
            ( dgmComparer.LeftDgm as Diagram ).DoubleClickedElement += DifferenceMapView_DoubleClickedElement;
        }

        private void DifferenceMapView_DoubleClickedElement( IElement obj )
        {
        }
    }
}
