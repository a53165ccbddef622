using Avalonia;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using GARVELIO.MelveRel.App.ViewModels;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Property.StyleEditors;
using GARVELIO.MelveRel.Property.ViewModels;
using GARVELIO.MelveRel.UI.DiagramModeling;
using GARVELIO.MelveRel.UI.ViewModels;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using Xunit;
using T = GARVELIO.MelveRel.App.Tests.TreeTablesAndChartsTests;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>A shape's 构造型 draws the ticked stereotypes, an action under 显示名称 follows a rename, and a 测试用例's
/// return parameter is typed by VerdictKind.</summary>
public class ShapeStereotypesAndVerdictKindTests
{
    private static MainViewModel Main => (MainViewModel)GlobalInterfaceController.Instance().MainViewOperate;
    private static PropertyContainerViewModel Panel => (PropertyContainerViewModel)GlobalInterfaceController.Instance().PropertyOperate;

    /// <summary>A new diagram of the kind under the project's root, opened in the studio's main view.</summary>
    private static async Task<ModelingDesignViewModel> Studio(string kindId)
    {
        Application.Current!.Styles.Add(new Dock.Avalonia.Themes.Fluent.DockFluentTheme());
        var diagram = T.NewView(await T.Start(), kindId);
        Main.OpenForm(diagram);
        Dispatcher.UIThread.RunJobs();
        return (ModelingDesignViewModel)Main.FindCanvasFormBy(diagram.Id);
    }

    private static IShape Draw(ModelingDesignViewModel vm, string caption, double x) =>
        (IShape)DiagramKindsTests.Draw(vm, caption, t => vm.CurrentCanvas.CreateShapeElement(new ShapeCreatingParam(Guid.NewGuid().ToString(), "", "", t, new Point(x, 150))))[0];

    private static StyleEditor Row(ModelingDesignViewModel vm, IShape shape, string name)
    {
        ((IPropertyOperate)Panel).ShowStyleProperty(vm.CurrentCanvas, shape, false);
        return Panel.StyleTab.DataSource.Cast<StyleEditor>().Single(r => r.Name == name);
    }

    /// <summary>
    /// Block A (ShowStereotypes 文本), its shape's 构造型 with Modelica ticked and 应用: the shape draws «Modelica» beside its
    /// «block»; Modelica unticked: the shape no longer draws it.
    /// </summary>
    [AvaloniaFact]
    public async Task A_stereotype_ticked_in_a_shapes_stereotype_window_is_drawn_on_it_and_taken_off_when_unticked()
    {
        var vm = await Studio(DiagramKindsTests.Bdd);
        var a = Draw(vm, "模块", 150);
        Row(vm, a, "ShowStereotypes").Value = "文本";
        Assert.True(a.TryGetDataItem(out DataItem block));
        Assert.True(SchemaExtends.TryGetSchemaPropertyBy(SingleApp.Instance().CurrentWork, "Applied Stereotype", out SchemaPropertyItem applied));
        void Apply(params string[] names)
        {
            // As the 构造型 window's 确定 writes the ticked stereotypes (ModelingDesignViewModel.AppliedStereotype).
            string old = block.TryGetDataProperty("Applied Stereotype", out var p) ? p.Value : "";
            PropertyTriggerServiceProxyer.Instance().RefreshDataByPropertyValueChanged(block, applied, string.Join(";", names.Select(n => n.ToStereotypeId())), old);
        }
        Apply("Block", "Modelica");
        Assert.Contains("«Modelica»", a.Stereotype.FriendName);
        Assert.Contains("«block»", a.Stereotype.FriendName);
        Apply("Block");
        Assert.DoesNotContain("Modelica", a.Stereotype.FriendName);
    }

    /// <summary>An 动作 named Pump under 样式 NameDisplayMode 显示名称: renamed PumpA in the tree (F2), its shape shows PumpA at once.</summary>
    [AvaloniaFact]
    public async Task An_action_shown_by_its_name_shows_a_tree_rename_at_once()
    {
        var vm = await Studio("f63310fe-6e01-4095-8e30-d8af644ba312");
        var pump = Draw(vm, "动作", 150);
        Assert.True(pump.TryGetDataItem(out DataItem action));
        action.Value = "Pump";
        Row(vm, pump, "NameDisplayMode").Value = "显示名称";
        // Renamed as the tree's F2 renames it.
        action.Value = "PumpA";
        ProductTreeServiceProxyer.Instance().ModifyTreeNode(action);
        Assert.Equal("PumpA", ((ITextOper)pump).GetAllTextMeta().Single(t => !t.IsMainText).Text);
    }

    /// <summary>
    /// A 测试用例 drawn on a 需求图: its return parameter shows `return 参数:VerdictKind[1]` in the tree, being typed by the SysML
    /// profile's VerdictKind, and 校验 lists no error for the test case.
    /// </summary>
    [AvaloniaFact]
    public async Task A_test_cases_return_parameter_is_typed_by_VerdictKind_and_the_test_case_passes_validation()
    {
        var vm = await Studio("dbda92be-f397-4832-938c-a076cfa242f9");
        Main.ShowOperateArea(OperateAreaType.AppResult);
        var results = (ModelValidationViewModel)Main.BottomTabContainer.FindAllBaseChildForm(typeof(ModelValidationViewModel))[0];
        Assert.True(Draw(vm, "测试用例", 150).TryGetDataItem(out DataItem testCase));
        Dispatcher.UIThread.RunJobs();
        Assert.True(SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(testCase.Id, out List<DataItem>? owned));
        Assert.Equal("return 参数:VerdictKind[1]", owned!.Single(p => p.SchemaId == "c.Parameter").GetCaptionOfNode());
        Assert.DoesNotContain(results.ValidationSource.Items.SelectMany(g => g.Children), r => r.DataId == testCase.Id);
    }
}
