using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using GARVELIO.MelveRel.App.ViewModels;
using GARVELIO.MelveRel.Command.WholeCommand;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Property.Editors;
using GARVELIO.MelveRel.Property.StyleEditors;
using GARVELIO.MelveRel.Property.ViewModels;
using GARVELIO.MelveRel.UI.DiagramModeling;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Controls;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.GarleRen.Element.StateMachine;
using Xunit;
using T = GARVELIO.MelveRel.App.Tests.TreeTablesAndChartsTests;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>A 动作's shape shows its 正文 (or, by its 样式, its name), and 新增区域/删除区域 on a state's shape draw and remove its regions.</summary>
public class ActionBodyAndStateRegionsTests
{
    private static MainViewModel Main => (MainViewModel)GlobalInterfaceController.Instance().MainViewOperate;
    private static PropertyContainerViewModel Panel => (PropertyContainerViewModel)GlobalInterfaceController.Instance().PropertyOperate;

    /// <summary>A new diagram of the kind under the project's root, opened in the studio's main view.</summary>
    private static async Task<ModelingDesignViewModel> Studio(string kindId)
    {
        Application.Current!.Styles.Add(new Dock.Avalonia.Themes.Fluent.DockFluentTheme());
        var diagram = T.NewView(await T.Start(), kindId);
        return Open(diagram);
    }

    private static ModelingDesignViewModel Open(DataItem diagram)
    {
        Main.OpenForm(diagram);
        Dispatcher.UIThread.RunJobs();
        return (ModelingDesignViewModel)Main.FindCanvasFormBy(diagram.Id);
    }

    private static IShape Draw(ModelingDesignViewModel vm, string caption, double x) =>
        (IShape)DiagramKindsTests.Draw(vm, caption, t => vm.CurrentCanvas.CreateShapeElement(new ShapeCreatingParam(Guid.NewGuid().ToString(), "", "", t, new Point(x, 150))))[0];

    /// <summary>保存, 关闭, 打开 of the file, and the diagram opened again.</summary>
    private static async Task<ModelingDesignViewModel> Reopen(ModelingDesignViewModel vm)
    {
        var diagram = vm.CurrentMapsetModel;
        new MenuViewModel().SaveCommand.Execute().Subscribe();
        string path = DataStorageService.Instance().ModzipPath;
        Assert.True(await GlobalInterfaceController.Instance().MainFuncOperate.CloseProject(true));
        ProductTreeServiceProxyer.Instance().ClearTreeNode();
        Assert.True(DataStorageService.Instance().OpenProject(path));
        ProductTreeServiceProxyer.Instance().LoadTreeData(new List<MTreeNodeEntity>(), "");
        return Open(diagram);
    }

    /// <summary>The text the action's shape shows: its body text (the main text is never drawn).</summary>
    private static string Shown(ModelingDesignViewModel vm, string shapeId) =>
        ((ITextOper)vm.CurrentCanvas.GetElement(shapeId)).GetAllTextMeta().Single(t => !t.IsMainText).Text;

    /// <summary>
    /// Two 动作 on an 活动图: 正文 "run pump" set in the docked panel shows on the first at once, "fill tank" typed on the
    /// second (F2's box) on it and in its 正文; a tree rename changes neither; the first's 样式 NameDisplayMode 显示名称 shows its name;
    /// 保存, 打开: both shapes keep what they showed.
    /// </summary>
    [AvaloniaFact]
    public async Task An_actions_shape_shows_its_body_or_by_its_style_its_name()
    {
        var vm = await Studio("f63310fe-6e01-4095-8e30-d8af644ba312");
        var pump = Draw(vm, "动作", 150);
        var fill = Draw(vm, "动作", 450);
        Assert.True(pump.TryGetDataItem(out DataItem action));

        ((IPropertyOperate)Panel).ShowProperty(action);
        Panel.PropertyTab.DataSource.Cast<GridEditor>().Single(r => r.Key == "body").Value = "run pump";
        Assert.Equal("run pump", Shown(vm, pump.ID));

        var body = ((ITextOper)fill).GetAllTextMeta().Single(t => !t.IsMainText);
        vm.CurrentCanvas.TextEditor.AddTextEditorToDgm(body, "");
        vm.CurrentCanvas.ParentCanvas.Children.OfType<EditableTextBox>().Single().Text = "fill tank";
        vm.CurrentCanvas.TextEditor.Close(true);
        Assert.Equal("fill tank", Shown(vm, fill.ID));
        Assert.True(fill.TryGetDataItem(out DataItem filled));
        Assert.Equal("fill tank", filled.TryGetDataProperty("body", out var typed) ? typed.Value : null);

        action.Value = "Pump";
        Dispatcher.UIThread.RunJobs();
        Assert.Equal("run pump", Shown(vm, pump.ID));

        ((IPropertyOperate)Panel).ShowStyleProperty(vm.CurrentCanvas, pump, false);
        Panel.StyleTab.DataSource.Cast<StyleEditor>().Single(r => r.Name == "NameDisplayMode").Value = "显示名称";
        Assert.Equal("Pump", Shown(vm, pump.ID));

        vm = await Reopen(vm);
        Assert.Equal("Pump", Shown(vm, pump.ID));
        Assert.Equal("fill tank", Shown(vm, fill.ID));
        ((IPropertyOperate)Panel).ShowStyleProperty(vm.CurrentCanvas, vm.CurrentCanvas.GetElement(pump.ID), false);
        Assert.Equal("显示名称", Panel.StyleTab.DataSource.Cast<StyleEditor>().Single(r => r.Name == "NameDisplayMode").Value);
        await GlobalInterfaceController.Instance().MainFuncOperate.CloseProject(true);
    }

    /// <summary>
    /// A 状态 on a 状态机图, its shape's menu: 新增区域 twice draws two regions, 撤销 takes the last back (shape and model),
    /// 新增区域 again; 删除区域 lists both and its first item removes that region from the shape and the model;
    /// 保存, 打开: the shape keeps the other.
    /// </summary>
    [AvaloniaFact]
    public async Task New_region_and_delete_region_change_the_states_shape()
    {
        var vm = await Studio("d42ba338-6d4d-47e3-a2ae-5bd41e039d86");
        var shape = (State)Draw(vm, "状态", 250);
        Assert.True(shape.TryGetDataItem(out DataItem state));
        MenuItem Item(string header) => vm.CreateMenuForSingleElement(vm.CurrentCanvas.GetElement(shape.ID)).Items.OfType<MenuItem>().Single(m => (string?)m.Header == header);
        string[] Model() => SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(state.Id, out List<DataItem>? kids) ? kids!.Select(k => k.Id).ToArray() : [];
        string[] Drawn() => ((State)vm.CurrentCanvas.GetElement(shape.ID)).Regions.Select(r => r!.BusinessID).ToArray();

        Item("新增区域").Command!.Execute(null);
        Item("新增区域").Command!.Execute(null);
        Assert.Equal(2, Drawn().Length);
        Assert.Equal(Model(), Drawn());
        WholeCommandService.Instance().Undo();
        Assert.Single(Drawn());
        Assert.Equal(Model(), Drawn());

        Item("新增区域").Command!.Execute(null);
        var kept = Drawn()[1];
        var delete = Item("删除区域").Items.OfType<MenuItem>().ToList();
        Assert.Equal(2, delete.Count);
        delete[0].Command!.Execute(null);
        Assert.Equal(new[] { kept }, Drawn());
        Assert.Equal(new[] { kept }, Model());

        vm = await Reopen(vm);
        Assert.Equal(new[] { kept }, Drawn());
        await GlobalInterfaceController.Instance().MainFuncOperate.CloseProject(true);
    }
}
