using Avalonia.Headless.XUnit;
using Avalonia.Input;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Property.Editors;
using GARVELIO.MelveRel.Property.ViewModels;
using MelveRel.AppFrame.Interface;
using Xunit;
using T = GARVELIO.MelveRel.App.Tests.TreeTablesAndChartsTests;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>A 默认值 typed in the docked 属性 grid and committed with Tab is written before the grid's own commit.</summary>
public class DefaultValueTabCommitTests
{
    private const string SysmlReal = "5eca90b6-09a5-0d98-49fe-b11656942fe2";
    private static PropertyContainerViewModel Panel => (PropertyContainerViewModel)GlobalInterfaceController.Instance().PropertyOperate;

    /// <summary>
    /// A block's value property flow : Real, its 默认值 6.5 typed in the docked grid and Tab: the grid commits without an
    /// exception, and the tree label and the block's line read flow : Real[1] = 6.5.
    /// </summary>
    [AvaloniaFact]
    public async Task A_default_value_committed_with_Tab_in_the_docked_grid_shows_on_tree_and_shape()
    {
        var (diagram, shape, block) = await DockedPropertyGridTests.Studio();
        var flow = T.Create(block, "值属性");
        DockedPropertyGridTests.Enter(flow, "name", "flow");
        Panel.PropertyTab.DataSource.Cast<GridEditor>().Single(r => r.Key == "type").Value = SysmlReal;
        DockedPropertyGridTests.Enter(flow, "defaultValue", "6.5", Key.Tab);
        Assert.Equal("flow : Real[1] = 6.5", ProductTreeServiceProxyer.Instance().GetTreeListAllDataSource("Central").Single(o => o.DataId == flow.Id).Name);
        Assert.Equal("flow : Real[1] = 6.5", DockedPropertyGridTests.Line(diagram, shape.ID, flow));
    }
}
