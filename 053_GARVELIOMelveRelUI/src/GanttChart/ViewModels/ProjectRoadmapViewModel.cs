/*
 * Adds a milestone entry to the base chart's new-item menu. The entry opens the milestone wizard
 * as a modal dialog for the selected row, and the chart reloads only when the dialog returns OK.
 */
using GARVELIO.MelveRel.UI;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using ReactiveUI;
using Ursa.Controls;

namespace GARVELIO.MelveRel.UI.GanttChart.ViewModels;

/// <summary>
/// 项目路线图：每行是一个实际项目（开始、结束日期同基类），新建菜单另有“里程碑”，
/// 在选中的项目下按里程碑向导创建实际项目里程碑
/// </summary>
public class ProjectRoadmapViewModel : BaseGanttChartViewModel
{
    public override void AddNew(ContextMenu newContextMenu)
    {
        base.AddNew(newContextMenu);

        // 里程碑挂在选中的项目下，未选中行时不可用
        var milestoneItem = new MenuItem
        {
            Header = "里程碑",
            Command = ReactiveCommand.Create(AddMilestone),
            IsEnabled = !string.IsNullOrEmpty(SelectedId)
        };
        // IsEnabled is evaluated once, when the menu is built; selection changes after that do not
        // update it.
        newContextMenu.Items.Add(milestoneItem);
    }

    private async void AddMilestone()
    {
        // SelectedId is read again at click time and passed to the wizard as the owner id.
        var vm = new CreateMilestoneWizardViewModel(SelectedId, "里程碑");
        var view = new CreateMilestoneWizardView(vm);
        // The dialog owner is the desktop main window; without a classic desktop lifetime this
        // resolves to null.
        var mainWindow = (Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
        var result = await view.ShowDialog<DialogResult>(mainWindow);
        if (result == DialogResult.OK)
        {
            RefreshDataSource();
        }
    }
}
