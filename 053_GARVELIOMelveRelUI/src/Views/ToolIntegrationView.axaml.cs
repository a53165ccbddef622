/*
 * Shows a window of tool integrations in which each row's button configures its tool. DOORS and
 * REQMANAGER rows open their own modal dialogs, and any other tool asks the user for an executable
 * path, which is saved through the shared integration service. The grid is rebuilt only after a
 * dialog returns true or a path is chosen.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.ConfigurationCache;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Doors.Views;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.UI.ViewModels;

namespace GARVELIO.MelveRel.UI.Views;

public partial class ToolIntegrationView : Window
{
    public ToolIntegrationView(ToolIntegrationViewModel view)
    {
        InitializeComponent();
        DataContext = view;
    }

    private async void Button_Click(object? sender, RoutedEventArgs e)
    {
        // The row entity comes from the clicked button's DataContext, and ToUpper makes the
        // tool-name match case-insensitive.
        var model = (sender as Button)?.DataContext as IntegrationEntity;
        if (model.ToolName.ToUpper() == "DOORS")
        {
            //doors配置
            var identity = new ConfigDoors();
            var result = await identity.ShowDialog<bool>(this);
            if (result)
            {
                RefreshGrid();
            }
        }
        else if (model.ToolName.ToUpper() == "REQMANAGER")
        {
            //reqmanager登录认证
            var identity = new ORM.LogInView();
            var result = await identity.ShowDialog<bool>(this);
            if (result)
            {
                RefreshGrid();
            }
        }
        else
        {
            IFileOperateService filepath = CommonServiceProvider.GetService<IFileOperateService>();
            var reqfileresult = await filepath.OpenFileAsync("请选择应用程序", "可执行程序(*.exe)|*.exe");
            if (!string.IsNullOrEmpty(reqfileresult))
            {
                // Updating the entity and then saving persists all integration data before the
                // grid shows the change.
                model.Path = reqfileresult;
                model.IsIntegration = "已集成";
                ToolIntegrationService.Instance().SaveIntergrationData();
                RefreshGrid();
            }
        }
    }

    private void ButtonCancel_Click(object? sender, RoutedEventArgs e)
    {
        this.Close();
    }
    /// <summary>
    /// 刷新datagrid
    /// </summary>
    private void RefreshGrid()
    {
        // The grid inherits the view model passed to the constructor as its DataContext.
        if (grid.DataContext is ToolIntegrationViewModel viewmodel)
        {
            // Clearing ItemsSource first makes the grid rebuild its rows from the same collection.
            grid.ItemsSource = null;
            grid.ItemsSource = viewmodel.Integrations;
        }
    }
}
