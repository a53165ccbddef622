using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Threading;
using GARVELIO.MelveRel.App.ViewModels;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.ConfigurationCache;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Property.Editors;
using GARVELIO.MelveRel.Property.PropertyGroups.PropertyViewModels;
using GARVELIO.MelveRel.Property.ViewModels;
using GARVELIO.MelveRel.UI.ViewModels;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Xunit;
using T = GARVELIO.MelveRel.App.Tests.TreeTablesAndChartsTests;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>
/// The 类型 picker names the built-in types after 打开; a template exported by an install in another folder keeps
/// them; 删除值 takes the value out of the slot's value.
/// </summary>
public class BuiltInTypesKeptTests
{
    private const string SysmlReal = "5eca90b6-09a5-0d98-49fe-b11656942fe2";
    private static ICurrentService Work => SingleApp.Instance().CurrentWork;
    private static PropertyContainerViewModel Panel => (PropertyContainerViewModel)GlobalInterfaceController.Instance().PropertyOperate;
    private static GridEditor TypeRow => Panel.PropertyTab.DataSource.Cast<GridEditor>().Single(r => r.Key == "type");

    /// <summary>A SysML project with a 模块定义图 and a block's 值属性, 保存, 关闭, 打开: "Integer" typed in its 类型 picker's search.</summary>
    [AvaloniaFact]
    public async Task The_type_picker_names_the_built_in_types_in_a_reopened_project()
    {
        var root = await T.Start();
        T.NewView(root, DiagramKindsTests.Bdd);
        var property = T.Create(T.Create(root, "模块"), "值属性");
        new MenuViewModel().SaveCommand.Execute().Subscribe();
        string path = DataStorageService.Instance().ModzipPath;
        Assert.True(await GlobalInterfaceController.Instance().MainFuncOperate.CloseProject(true));
        await GlobalInterfaceController.Instance().MainFuncOperate.OpenProject(path);

        Assert.True(Work.TryGetDataItem(property.Id, out var reopened));
        ((IPropertyOperate)Panel).ShowProperty(reopened!);
        Dispatcher.UIThread.RunJobs();
        var picker = new ListyleSingleSelectEditorViewModel();
        picker.InitData(TypeRow.MainData, TypeRow.Key, TypeRow.SchemaProperty.Control);
        picker.SearchText = "Integer";
        Assert.Contains("Integer[SysML_Profile::Libraries::PrimitiveValueTypes]", picker.ListDataSource.Select(n => n.Name));
        Assert.Contains("Integer[UML_Standard_Profile::PrimitiveTypes]", picker.ListDataSource.Select(n => n.Name));
    }

    /// <summary>A template whose project recorded the profiles under another install's folder, 导入工程模版, 关闭, 新建 from it: 类型 shows Real.</summary>
    [AvaloniaFact]
    public async Task A_project_made_from_a_template_of_another_install_folder_keeps_its_built_in_type()
    {
        var root = await T.Start();
        T.NewView(root, DiagramKindsTests.Bdd);
        T.Create(T.Create(root, "模块"), "值属性");
        TypeRow.Value = SysmlReal;
        // The profiles' paths as an install in another folder records them.
        Work.ProjectMode.ProjectService.ReferFiles.ForEach(o => o.FullPath = Path.Combine("/elsewhere", "Profiles", Path.GetFileName(o.FullPath)));
        new MenuViewModel().SaveCommand.Execute().Subscribe();
        var dir = Directory.CreateTempSubdirectory("other-install-template-").FullName;
        try
        {
            var menu = new MenuViewModel();
            menu.ExportProjectTemplate("自定义", "模板98", dir);
            _ = menu.ImportProjectTemplate(Path.Combine(dir, "模板98.tpzip"));
            // 关闭 first: as on the welcome page, no tree is loaded when the template's project is made.
            Assert.True(await GlobalInterfaceController.Instance().MainFuncOperate.CloseProject(true));
            var dialog = new CreateNewProjectViewModel();
            dialog.InitProjectModels();
            dialog.ProjectModelGroups.SelectMany(g => g.ProjectItems).Single(i => i.Name == "模板98").IsSelected = true;
            dialog.PrjName = "新";
            dialog.PrjPath = dir;
            dialog.OKCommand.Execute().Subscribe();
            Dispatcher.UIThread.RunJobs();

            ((IPropertyOperate)Panel).ShowProperty(Work.ProjectMode.ProjectBusiness.Values.SelectMany(b => b.DataModels.Values)
                .Single(o => o.TryGetDataProperty("type", out var type) && type.Value == SysmlReal));
            Dispatcher.UIThread.RunJobs();
            Assert.Equal("Real", Assert.Single(TypeRow.DisplayValue).Text);
        }
        finally
        {
            ResourceViewCacheService.Instance().ResourceView.TemplateDescriptors.RemoveAll(o => o.Name == "模板98");
            Directory.Delete(Path.Combine(ResourceViewCacheService.TemplatesDirectory, "模板98"), true);
        }
    }

    /// <summary>car1's 插槽 tab: 创建槽 on doors, 新增值, the new value picked and 删除值: the slot's value holds the first value only.</summary>
    [AvaloniaFact]
    public async Task A_value_removed_in_the_slot_tab_leaves_the_slot_s_value()
    {
        List<DataItem> Values(DataItem slot) => Work.TryGetChildDataItemsByOwner(slot.Id, out List<DataItem>? c) ? c! : new();
        var (tab, slot) = await SlotTabTests.SlotOf(false);
        tab.FindControl<Button>("btn_AddSlotValue")!.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        await SimulationMenusTests.Until(() => Values(slot).Count == 2);
        var (kept, removed) = (Values(slot)[0], Values(slot)[1]);
        var grid = tab.FindControl<DataGrid>("SlotValueDataGrid")!;
        grid.SelectedItem = ((IEnumerable<SlotValueEntity>)grid.ItemsSource!).Single(v => v.ID == removed.Id);
        tab.FindControl<Button>("btn_RemoveSlotValue")!.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        await SimulationMenusTests.Until(() => Values(slot).Count == 1);
        Assert.Equal(kept.Id, Work.TryGetDataProperty(slot, "value", out var value) ? value.Value : null);
    }
}
