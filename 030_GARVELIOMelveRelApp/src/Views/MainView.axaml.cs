/*
 * Creates the main view's view model, gives it the dock containers held in two child controls'
 * data contexts, initializes it and shows a welcome page. When the ORM proxy singleton holds a
 * token and queued uuids, it starts the ORM service and then empties that queue.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using GARVELIO.MelveRel.App.ViewModels;
using MelveRel.AppFrame.UI.UniDock;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.ORM;
using GARVELIO.MelveRel.Property.Views;
using GARVELIO.MelveRel.Tree.Views;

namespace GARVELIO.MelveRel.App.Views;

public partial class MainView : UserControl
{
    public MainView()
    {
        // Must run first so tabContainer and bottomTabbedContainer exist.
        InitializeComponent();
        MainViewModel viewModel = new MainViewModel();
        // The "as" cast leaves null if the data context is not an IDockContainer.
        viewModel.TabContainer = this.tabContainer.DataContext as IDockContainer;
        viewModel.BottomTabContainer = this.bottomTabbedContainer.DataContext as IDockContainer;
        // Init runs only after both containers are assigned.
        viewModel.Init();
        this.DataContext = viewModel;
        ((IMainViewOperate)viewModel).ShowWelcomePage();
        viewModel.LoginORMSuccess(false);
        
        // Both a non-empty token and at least one uuid are required.
        if (!string.IsNullOrEmpty(ORMProxy.Instance()._token)
            && ORMProxy.Instance()._uuids.Count > 0)
        {
            ORMService.Start();
            ORMProxy.Instance()._uuids.Clear();
        }
    }
}
