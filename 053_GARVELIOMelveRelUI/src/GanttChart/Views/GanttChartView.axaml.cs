/*
 * Connects a Gantt chart view to its view model and shows the view model's context menus from
 * toolbar buttons. InitUI reads the view model from DataContext, passes it the GanttControl, then
 * calls Load. The click handlers use that stored view model. Each handler closes the menu it last
 * opened, asks the view model for a new one, and opens it on the clicked button only if it has
 * items.
 */
using System;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Interactivity;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.Views;
using GARVELIO.MelveRel.UI.GanttChart.ViewModels;


namespace GARVELIO.MelveRel.UI.GanttChart.Views
{
    public partial class GanttChartView : BaseChildView
    {
       
        private ContextMenu contextCreateMenu;
        private ContextMenu contextColMenu;
        private ContextMenu contextAddMenu;
        /// <summary>
        /// Set only in InitUI; until then every click handler skips its menu work.
        /// </summary>
        private GanttChartViewModel viewModel;

        public GanttChartView()
        {
            this.InitializeComponent();
        }

        public override void InitUI()
        {
            viewModel = this.DataContext as GanttChartViewModel;
            // The control is handed over before Load is called.
            viewModel.MelveRelGanttPliot = GanttControl;
            viewModel.Load();
        }

        private void Button_NewClick(object sender, RoutedEventArgs e)
        {
            if (sender is Button button)
            {
                // The field is about to be replaced with a new menu, so the old one is closed
                // first rather than left open and unreachable.
                if (contextCreateMenu != null && contextCreateMenu.IsOpen == true)
                {
                    contextCreateMenu.Close();
                }

                if (viewModel!=null)
                {
                    contextCreateMenu = viewModel.GetCreateContextMenu();
                    
                    // A menu with no items is not opened, so the click has no visible effect.
                    if (contextCreateMenu.Items.Count() > 0)
                    {
                        contextCreateMenu.Open(button);
                    }
                }
            }
        }


        private void Button_ColClick(object sender, RoutedEventArgs e)
        {
            if (sender is Button button)
            {
                if (contextColMenu != null && contextColMenu.IsOpen == true)
                {
                    contextColMenu.Close();
                }

                if (viewModel != null)
                {
                    contextColMenu = viewModel.GetColContextMenu();
                    // Same empty-menu rule as the create button.
                    if (contextColMenu.Items.Count()>0)
                    {
                        contextColMenu.Open(button);
                    }
                   
                }
            }
        }
        private void Button_AddClick(object sender, RoutedEventArgs e)
        {
            if (sender is Button button)
            {
                if (contextAddMenu != null && contextAddMenu.IsOpen == true)
                {
                    contextAddMenu.Close();
                }

                if (viewModel != null)
                {
                    contextAddMenu = viewModel.GetAddContextMenu();

                    // Unlike the other two buttons, an empty add menu does not end the click.
                    if (contextAddMenu.Items.Count() > 0)
                    {
                        contextAddMenu.Open(button);
                    }
                    else
                    {
                        // With no menu choices, an existing data item is added directly.
                        viewModel.AddExistDataItem();
                    }
                }
            }
        }
    }
}
