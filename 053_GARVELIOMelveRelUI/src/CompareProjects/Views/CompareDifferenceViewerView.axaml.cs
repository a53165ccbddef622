/*
 * Window that gives its view model the dock container behind the tab area, starts it, and closes
 * on a button click.
 */
using MelveRel.AppFrame.UI;
using MelveRel.AppFrame.UI.UniDock;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using GARVELIO.MelveRel.UI.CompareProjects.ViewModels;

namespace GARVELIO.MelveRel.UI.CompareProjects.Views
{
    public partial class CompareDifferenceViewerView : ReactiveWindow<CompareDifferenceViewerViewModel>
    {
        public CompareDifferenceViewerView()
        {
            InitializeComponent();
        }

        public CompareDifferenceViewerView(CompareDifferenceViewerViewModel vm) : this()
        {
            this.ViewModel = vm;
            // The as cast sets TabContainer to null when the tab container's DataContext is not an
            // IDockContainer.
            vm.TabContainer = this.tabContainer.DataContext as IDockContainer;

            // Init runs only after ViewModel and TabContainer are assigned.
            vm.Init();

        }

        private void Button_Click(object? sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
