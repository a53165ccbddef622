/*
 * Once loaded, the view answers the row-selection request from its base table's view model with
 * that same view model's currently selected row.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using GARVELIO.MelveRel.Property.PropertyGroups.PropertyViewModels;

namespace GARVELIO.MelveRel.Property.PropertyGroups.PropertyViews
{
    public partial class UcAddCommonView : UserControl
    {
        public UcAddCommonView()
        {
            InitializeComponent();
        }
        
        /// <summary>
        /// The handler is hooked on Loaded, so it uses whatever DataContext baseTable holds at that
        /// point.
        /// </summary>
        private void UserControl_Loaded(object? sender, RoutedEventArgs e)
        {
            ((this.baseTable.DataContext) as UcCommonTableViewModel).RowSelected += UcAddCommonView_RowSelected;
        }

        /// <summary>
        /// Reads SelectedRow fresh at each call rather than caching it.
        /// </summary>
        private Models.SysRow UcAddCommonView_RowSelected()
        {
            return ((this.baseTable.DataContext) as UcCommonTableViewModel).SelectedRow;
        }
    }
}
