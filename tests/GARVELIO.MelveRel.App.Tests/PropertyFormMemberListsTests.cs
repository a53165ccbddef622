using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using GARVELIO.MelveRel.App.ViewModels;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Property.PropertyGroups.PropertyViewModels;
using GARVELIO.MelveRel.Property.PropertyGroups.PropertyViews;
using GARVELIO.MelveRel.Property.ViewModels;
using GARVELIO.MelveRel.Property.Views;
using GARVELIO.MelveRel.Property;
using GARVELIO.MelveRel.PubControl.Views;
using GARVELIO.MelveRel.UI.DiagramModeling;
using GARVELIO.MelveRel.UI.ViewModels;
using GARVELIO.MelveRel.UI.Views;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using Xunit;
using T = GARVELIO.MelveRel.App.Tests.TreeTablesAndChartsTests;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>The 属性 form lists a block's 模板参数 again, offers a 节点 its 部署制品, and lists a part's 连接器.</summary>
public class PropertyFormMemberListsTests
{
    private const string Ibd = "59bad1d0-8b27-4b15-bd9e-2104e6183179";
    private const string SysmlReal = "5eca90b6-09a5-0d98-49fe-b11656942fe2";

    /// <summary>属性 on the element's tree node, then the group of this caption picked: the form and the group's view model.</summary>
    private static async Task<(PropertyGroupView Form, VM Group)> Open<VM>(DataItem item, string caption) where VM : BasePropertyItemViewModel
    {
        T.MenuOf(item, "属性").Command!.Execute(null);
        var form = await DependencyMatrixTests.Dialog<PropertyGroupView>();
        Dispatcher.UIThread.RunJobs();
        var groups = form.ViewModel!.CurrentViewModel;
        groups.SelectedPropertyItem = groups.PropertyGroups.Single(g => g.Caption == caption);
        Dispatcher.UIThread.RunJobs();
        return (form, (VM)groups.SelectedPropertyItem.BandingViewModel);
    }

    /// <summary>The form's button of this text, clicked.</summary>
    private static void Click(Window form, string text)
    {
        var button = form.GetVisualDescendants().OfType<Button>().Single(b => b.Content as string == text);
        Assert.NotNull(button.Command);
        button.Command!.Execute(null);
        Dispatcher.UIThread.RunJobs();
    }

    private static IEnumerable<MTreeNodeEntity> Flatten(IEnumerable<MTreeNodeEntity> nodes) => nodes.SelectMany(n => new[] { n }.Concat(Flatten(n.SubNodes)));

    /// <summary>Pump's 模板参数 › 创建 with Real (of the shipped SysML profile, not yet used by the project), then a block: both rows are listed again after the form is reopened and after
    /// 保存/打开; 删除 with no row selected keeps both, with one selected removes it.</summary>
    [AvaloniaFact]
    public async Task A_blocks_template_parameters_are_listed_again_and_one_is_deleted()
    {
        var root = await T.Start();
        var pump = T.Create(root, "模块");
        var (form, group) = await Open<UcTemplateParameterViewModel>(pump, PropertyGroupConst.TemplateParameter);
        foreach (var pick in new[] { SysmlReal, T.Create(root, "模块").Id })
        {
            var count = group.BaseTable.GetAllRows().Count;
            Click(form, "创建");
            var dialog = await DependencyMatrixTests.Dialog<ProjectTreeSingleSelectionView>();
            await SimulationMenusTests.Until(() => dialog.ViewModel!.ListDataSource.Any(n => n.DataId == pick));
            dialog.ViewModel!.SelectedEntity = dialog.ViewModel.ListDataSource.First(n => n.DataId == pick);
            DependencyMatrixTests.Click(dialog, "确定");
            await SimulationMenusTests.Until(() => group.BaseTable.GetAllRows().Count > count);
        }
        var rows = group.BaseTable.GetAllRows();
        Assert.Equal(2, rows.Count);
        form.Close();
        (form, group) = await Open<UcTemplateParameterViewModel>(pump, PropertyGroupConst.TemplateParameter);
        Assert.Equal(rows, group.BaseTable.GetAllRows());
        form.Close();

        new MenuViewModel().SaveCommand.Execute().Subscribe();
        string path = DataStorageService.Instance().ModzipPath;
        Assert.True(await GlobalInterfaceController.Instance().MainFuncOperate.CloseProject(true));
        ProductTreeServiceProxyer.Instance().ClearTreeNode();
        Assert.True(DataStorageService.Instance().OpenProject(path));
        ProductTreeServiceProxyer.Instance().LoadTreeData(new List<MTreeNodeEntity>(), "");
        (form, group) = await Open<UcTemplateParameterViewModel>(pump, PropertyGroupConst.TemplateParameter);
        Assert.Equal(rows, group.BaseTable.GetAllRows());
        // 类型 (after the row number and 名称) of the first row.
        Assert.Equal("Real", Assert.Single(group.BaseTable.GetAllTableRows()[0].SysCells[2].Editor!.DisplayValue).Text);

        Click(form, "删除");
        Assert.Equal(rows, group.BaseTable.GetAllRows());
        group.BaseTable.SelectedRow = group.BaseTable.GetAllTableRows()[0];
        Click(form, "删除");
        Assert.Equal(rows[1..], group.BaseTable.GetAllRows());
        Assert.False(SingleApp.Instance().CurrentWork.TryGetDataItem(rows[0], out _));
        form.Close();
    }

    /// <summary>A 节点's 部署制品 › 创建 with two 制品: a row and a Deployment from the node for each, listed again after the form is
    /// reopened; 删除 with no row selected keeps both, with one selected removes it and its Deployment.</summary>
    [AvaloniaFact]
    public async Task A_nodes_deployed_artifacts_are_made_listed_again_and_one_is_deleted()
    {
        var root = await T.Start();
        var node = T.Create(root, "节点");
        var artifacts = new[] { T.Create(root, "制品"), T.Create(root, "制品") };
        var (form, group) = await Open<UcDeployedArtifactsViewModel>(node, PropertyGroupConst.DeployedArtifacts);
        Click(form, "创建");
        var pick = await DependencyMatrixTests.Dialog<ProjectTreeMultiSelectionView>();
        var tree = pick.ViewModel!.SingleSelectionVM;
        await SimulationMenusTests.Until(() => tree.TreeDataSource.Count > 0);
        foreach (var artifact in artifacts)
        {
            tree.SelectedEntity = Flatten(tree.TreeDataSource).First(n => n.DataId == artifact.Id);
            pick.ViewModel.AddCommand.Execute().Subscribe();
        }
        DependencyMatrixTests.Click(pick, "确定");
        await SimulationMenusTests.Until(() => group.BaseTable.GetAllRows().Count == 2);
        Assert.Equal(artifacts.Select(a => a.Id).Order(), Deployments().Order());
        form.Close();

        (form, group) = await Open<UcDeployedArtifactsViewModel>(node, PropertyGroupConst.DeployedArtifacts);
        Assert.Equal(artifacts.Select(a => a.Id).Order(), group.BaseTable.GetAllRows().Order());
        Click(form, "删除");
        Assert.Equal(2, group.BaseTable.GetAllRows().Count);
        group.BaseTable.SelectedRow = group.BaseTable.GetAllTableRows().Single(r => r.DataId == artifacts[0].Id);
        Click(form, "删除");
        Assert.Equal(new[] { artifacts[1].Id }, group.BaseTable.GetAllRows());
        Assert.Equal(new[] { artifacts[1].Id }, Deployments());
        form.Close();

        // The Deployments from the node, each to an artifact; their targets.
        string[] Deployments()
        {
            Assert.True(SingleApp.Instance().CurrentWork.TryGetDataItemBySource(node.Id, out List<DataItem>? relations));
            var deployments = relations!.Where(r => r.SchemaId == "c.Deployment").ToList();
            return deployments.Select(d => d.TargetId).ToArray();
        }
    }

    /// <summary>An 内部模块图 of Pump with two 部件属性 joined by a 连接器: each part's 连接器 lists it with its name, its context
    /// (Pump) and both ends.</summary>
    [AvaloniaFact]
    public async Task Each_of_two_connected_parts_lists_the_connector()
    {
        var root = await T.Start();
        var pump = T.Create(root, "模块");
        var vm = new ModelingDesignViewModel();
        vm.InitData(T.NewView(pump, Ibd), false);
        var view = new ModelingDesignView { DataContext = vm };
        new Window { Content = view, Width = 1000, Height = 700 }.Show();
        view.InitUI();
        Dispatcher.UIThread.RunJobs();
        var shapes = new[] { 200, 600 }.Select(x => DiagramKindsTests.Draw(vm, "部件属性", t => vm.CurrentCanvas.CreateShapeElement(new ShapeCreatingParam(Guid.NewGuid().ToString(), "", "", t, new Point(x, 200))))[0]).ToArray();
        Assert.True(DiagramKindsTests.Connect(vm, "连接器", shapes[0], shapes[1]).TryGetDataItem(out DataItem connector));
        connector.Value = "c1";
        var parts = shapes.Select(s => s.TryGetDataItem(out DataItem part) ? part : null!).ToArray();
        foreach (var part in parts)
        {
            var (form, group) = await Open<UcConnectorsViewModel>(part, PropertyGroupConst.Connectors);
            var row = Assert.Single(group.BaseTable.GetAllTableRows());
            Assert.Equal(connector.Id, row.DataId);
            // 名称, 上下文, 端A, 端A的端口, 端B, 端B的端口 after the row number.
            Assert.Equal(new[] { "c1", pump.Value, parts[0].Value + "[1]", "", parts[1].Value + "[1]", "" },
                row.SysCells.Skip(1).Select(c => string.Join(",", c.Editor!.DisplayValue.Select(v => v.Text))));
            form.Close();
        }
    }
}
