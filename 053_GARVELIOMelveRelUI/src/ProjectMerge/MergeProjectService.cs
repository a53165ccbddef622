using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.ResourceService;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.UI.CompareProjects;
using GARVELIO.MelveRel.UI.ProjectMerge.ViewModels;
using GARVELIO.MelveRel.UI.ProjectMerge.Views;
using Ursa.Controls;

namespace GARVELIO.MelveRel.DataService;

/// <summary>
/// 模型合并：源工程与目标工程各自对祖先工程对比（两路合并时祖先即目标工程），在合并窗口中显示两边的差异。
/// (Written from the menu's calls and the merge windows; the merge window shows and selects the
/// differences, writing the chosen ones into the target is not in this build.)
/// </summary>
public class MergeProjectService
{
    private static MergeProjectService instance;

    public static MergeProjectService Instance()
    {
        return instance ??= new MergeProjectService();
    }

    /// <summary>
    /// 选择源工程（和祖先工程）后与当前工程合并
    /// </summary>
    public async Task ProjectMergeAsync()
    {
        var current = SingleApp.Instance().CurrentWork?.ProjectMode;
        if (current?.ProjectService == null)
        {
            return;
        }
        var vm = new ProjectMergeViewModel();
        vm.InitData();
        var view = new ProjectMergeView(vm);
        if (await view.ShowDialog<DialogResult>(MainWindow()) != DialogResult.OK)
        {
            return;
        }
        var source = DataStorageService.Instance().ExtractOnlyProjectInstance(vm.SourcePath);
        var ancestor = vm.IsTwoWay || string.IsNullOrEmpty(vm.AncestorPath) || vm.AncestorPath == vm.TargetPath
            ? current : DataStorageService.Instance().ExtractOnlyProjectInstance(vm.AncestorPath);
        if (source?.ProjectService == null || ancestor?.ProjectService == null)
        {
            await SysMessageBox.Show("无法打开所选工程。", "提示");
            return;
        }
        await ProjectMergeAsync(source, current, ancestor);
    }

    /// <summary>
    /// source 合并到 target；isThreeWay 为 false 时以 target 为祖先（两路合并），isBranch 为 true 时源是协同服务器上的分支
    /// </summary>
    public Task ProjectMergeAsync(ProjectInstance source, ProjectInstance target, bool isThreeWay, bool isBranch)
    {
        return ProjectMergeAsync(source, target, target);
    }

    private async Task ProjectMergeAsync(ProjectInstance source, ProjectInstance target, ProjectInstance ancestor)
    {
        if (source?.ProjectService == null || target?.ProjectService == null)
        {
            return;
        }
        var compare = CompareProjectService.Instance();
        var sourceView = compare.Compare(ancestor, source, out var sourceProperties);
        var targetView = compare.Compare(ancestor, target, out var targetProperties);
        if (sourceView.AddItems.Count + sourceView.DeleteItems.Count + sourceView.ModifyItems.Count == 0
            && targetView.AddItems.Count + targetView.DeleteItems.Count + targetView.ModifyItems.Count == 0)
        {
            await SysMessageBox.Show("两个工程没有差异。", "提示");
            return;
        }
        var dataSource = compare.GenerateDifferenceNodes(ancestor, source, sourceView);
        // 目标工程自己的差异也进树：只在目标中新增的加节点，目标中删除、变更而源未变的标出
        foreach (var node in compare.GenerateDifferenceNodes(ancestor, target, targetView).Where(o => o.DifferentType != DifferentType.Normal))
        {
            var same = dataSource.Find(o => o.Id == node.Id);
            if (same == null)
            {
                node.Pid = node.Pid == target.ProjectService.Key ? dataSource[0].Id : node.Pid;
                dataSource.Add(node);
            }
            else if (same.DifferentType == DifferentType.Normal)
            {
                same.DifferentType = node.DifferentType;
            }
        }
        var viewModel = new ProjectMergeViewerViewModel
        {
            DataSource = dataSource,
            Entities = compare.GenerateTreeDataSource(dataSource.ToList()),
            SourceView = sourceView,
            TargetView = targetView,
            Properties = ToMergeProperties(sourceProperties, targetProperties),
            SourceService = ServiceOf(source),
            TargetService = ServiceOf(target),
            AncestorService = ServiceOf(ancestor)
        };
        await new ProjectMergeViewerView(viewModel).ShowDialog<DialogResult>(MainWindow());
    }

    /// <summary>
    /// 每个数据项的变更属性：祖先值取对比的基线值，源/目标各自变更的值取对比值；合并值先取目标值，只有源变更时取源值
    /// </summary>
    private static List<DataMergeProperty> ToMergeProperties(List<DataDifferenceProperty> source, List<DataDifferenceProperty> target)
    {
        var result = new Dictionary<string, DataMergeProperty>();
        MergeProperty Get(string id, DifferenceProperty p)
        {
            if (!result.TryGetValue(id, out var data))
            {
                result[id] = data = new DataMergeProperty(id);
            }
            var merge = data.Properties.Find(o => o.SchemaId == p.SchemaId);
            if (merge == null)
            {
                // 两侧先取祖先值，变更的一侧再覆盖（两方合并时目标即祖先，不变更也显示其值）
                var realValue = p.BaseValue?.ToString();
                merge = new MergeProperty
                {
                    SchemaId = p.SchemaId, AncestorValue = p.BaseValue, AncestorRealValue = realValue, SourceValue = p.BaseValue, SourceRealValue = realValue,
                    TargetValue = p.BaseValue, TargetRealValue = realValue, MergeValue = p.BaseValue, MergeRealValue = realValue
                };
                data.Properties.Add(merge);
            }
            return merge;
        }
        foreach (var data in source)
        {
            foreach (var p in data.Properties)
            {
                var merge = Get(data.Id, p);
                merge.SourceValue = p.Value;
                merge.SourceRealValue = p.Value?.ToString();
                merge.IsSourceChange = true;
                merge.MergeValue = p.Value;
                merge.MergeRealValue = p.Value?.ToString();
            }
        }
        foreach (var data in target)
        {
            foreach (var p in data.Properties)
            {
                var merge = Get(data.Id, p);
                merge.TargetValue = p.Value;
                merge.TargetRealValue = p.Value?.ToString();
                merge.IsTargetChange = true;
                merge.MergeValue = p.Value;
                merge.MergeRealValue = p.Value?.ToString();
            }
        }
        return result.Values.ToList();
    }

    /// <summary>
    /// 读取工程数据的服务：当前工程即当前服务，其他工程放在一个独立的服务里，用当前服务的元模型（语义、元素类型）
    /// </summary>
    internal static ICurrentService ServiceOf(ProjectInstance project)
    {
        var work = SingleApp.Instance().CurrentWork;
        if (project == work?.ProjectMode)
        {
            return work;
        }
        var service = new CurrentService();
        service.ChangeSchema(work?.SchemaMode);
        service.ChangeCustomization(work?.CustomizationMode);
        service.ChangeProject(project);
        return service;
    }

    private static Avalonia.Controls.Window MainWindow()
    {
        return (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
    }
}
