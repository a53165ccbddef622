/*
 * Sets up a child view that colours its Add, Modify and Delete controls and, in InitUI, gives the
 * comparer control to the view model before asking it to show the diagram.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using MelveRel.AppFrame.UI.Views;
using Avalonia.Data;
using Avalonia.Media;
using Avalonia.Input;
using Avalonia.Layout;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Views;
using GARVELIO.MelveRel.UI.CompareProjects.ViewModels;

namespace GARVELIO.MelveRel.UI.CompareProjects.Views
{
    public partial class UcDifferenceMapView : BaseChildView
	{
        public UcDifferenceMapView()
        {
            InitializeComponent();
            // Fixed RGB colours give each kind of change a different background.
            Add.Background = new SolidColorBrush( Color.FromRgb( 197, 225, 165 ) );
            Modify.Background = new SolidColorBrush( Color.FromRgb( 187, 222, 251 ) );
            Delete.Background = new SolidColorBrush( Color.FromRgb( 255, 205, 210 ) );
        }
        public override void InitUI( )
        {
            // If DataContext is unset or another type, InitUI does nothing.
            if ( DataContext is UcDifferenceMapViewModel vm )
            {
                // Assigned first, so the view model already holds the comparer when ShowDiagram
                // runs.
                vm.CurrentCanvas = dgmComparer;
                vm.ShowDiagram();
            }
        }
    }
}
