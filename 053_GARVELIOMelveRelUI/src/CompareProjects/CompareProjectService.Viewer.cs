/*
 * Opens the comparison window for a finished comparison. The view model gets the flat node list
 * for the difference list and a hierarchy built from it by GenerateTreeDataSource. It also gets
 * the current work and a separate service for the baseline project. The window is owned by the
 * main window when the app runs with a classic desktop lifetime that has one; otherwise it is
 * shown without an owner.
 */
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.ResourceService;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.UI.CompareProjects;
using GARVELIO.MelveRel.UI.CompareProjects.ViewModels;
using GARVELIO.MelveRel.UI.CompareProjects.Views;

namespace GARVELIO.MelveRel.DataService;

public partial class CompareProjectService
{
    /// <summary>
    /// 打开对比窗口：差异列表与对比树取平铺数据源，树另挂成层级；基线工程放在一个独立的当前服务里（用当前工程的元模型），供属性对比和图对比读取
    /// </summary>
    partial void ShowDifference(ProjectInstance baseProject, DifferenceView view, List<DifferentNodeEntity> dataSource, List<DataDifferenceProperty> properties)
    {
        var baseService = MergeProjectService.ServiceOf(baseProject);
        // ToList copies only the list, not the nodes, so the tree holds the same node objects as
        // DataSource, with their SubNodes rebuilt.
        var viewModel = new CompareDifferenceViewerViewModel
        {
            DataSource = dataSource,
            Entities = GenerateTreeDataSource(dataSource.ToList()),
            DifferenceView = view,
            Properties = properties,
            CurrentService = SingleApp.Instance().CurrentWork,
            BaseService = baseService
        };
        var window = new CompareDifferenceViewerView(viewModel);
        var owner = (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
        if (owner != null)
        {
            window.Show(owner);
        }
        else
        {
            window.Show();
        }
    }
}
