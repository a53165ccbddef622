/*
 * Child view that draws the merge difference diagram. It colours the Add, Modify and Delete
 * elements, and on InitUI gives its canvas to the view model and asks it to draw the diagram.
 */
using Avalonia.Media;
using MelveRel.AppFrame.UI.Views;
using System.Reflection.Emit;
using System.Security.Cryptography;
using GARVELIO.MelveRel.UI.ProjectMerge.ViewModels;

namespace GARVELIO.MelveRel.UI.ProjectMerge.Views
{
    /// <summary>
    /// 合并差异图视图
    /// </summary>
    public partial class UcMergeDifferenceMapView : BaseChildView
    {
        public UcMergeDifferenceMapView()
        {
            InitializeComponent();

            // Light green, light blue and light pink, each at full opacity (1), mark added,
            // modified and deleted items.
            Add.Background = new SolidColorBrush(Color.FromRgb(197, 225, 165), 1);
            Modify.Background = new SolidColorBrush(Color.FromRgb(187, 222, 251), 1);
            Delete.Background = new SolidColorBrush(Color.FromRgb(255, 205, 210), 1);
        }

        /// <summary>
        /// If the DataContext is not an UcMergeDifferenceMapViewModel, nothing happens.
        /// </summary>
        public override void InitUI()
        {
            var vm = this.DataContext as UcMergeDifferenceMapViewModel;
            if (vm != null)
            {
                // The canvas is assigned before ShowDiagram is called.
                vm.CurrentCanvas = this.dgmComparer;
                //加载差异图
                vm.ShowDiagram();
            }
        }

    }

}
