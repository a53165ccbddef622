using System.Reflection;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.UI.DiagramModeling;
using GARVELIO.MelveRel.UI.ViewModels;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using Xunit;
using D = GARVELIO.MelveRel.App.Tests.DiagramKindsTests;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>A 模块定义图's context menu, drops from the tree, pasted parts and the shown relations and related elements.</summary>
public class BddDiagramDisplayTests
{
    private static DataItem Root()
    {
        var work = SingleApp.Instance().CurrentWork;
        Assert.True(work.TryGetDataItem(work.ProjectMode.ProjectService.Key, out var root));
        return root!;
    }

    private static DataItem New(DataItem owner, string kind, string name)
    {
        var item = DataCreationService.GetService<INonRelationalDataCreation>(kind).CreateNew(owner.Id);
        item.Value = name;
        return item;
    }

    private static DataItem Relate(string kind, DataItem source, DataItem target) =>
        DataCreationService.GetService<IRelationalDataCreation>(kind).CreateNew(Root().Id, source.Id, target.Id);

    private static IElement Block(ModelingDesignViewModel vm, double x) =>
        D.Draw(vm, "模块", t => vm.CurrentCanvas.CreateShapeElement(new ShapeCreatingParam(Guid.NewGuid().ToString(), "", "", t, new Point(x, 150))))[0];

    private static string[] Shown(ModelingDesignViewModel vm) =>
        vm.CurrentCanvas.GetAllElement().OfType<IShape>().Select(e => e.TryGetDataItem(out DataItem d) ? d.Value : null).OfType<string>().ToArray();

    /// <summary>Stereotype S dragged from the tree onto the shape of customization C: C's target becomes S, and no shape of S is drawn.</summary>
    [AvaloniaFact]
    public async Task A_stereotype_dropped_on_a_customization_becomes_its_target()
    {
        var vm = await D.OpenNewDiagram(D.Bdd);
        var profile = New(Root(), "c.Profile", "P");
        var stereotype = New(profile, "bc203a52-f47b-915c-8fbe-fd54b8c59a71", "S");
        var customization = New(profile, "901fa0de-ef9b-bdde-a9c4-e4f6ec28d91a", "C");
        var shape = ConnectorItemFlowTests.Drop(vm, customization, new Point(300, 300));

        var data = new DataObject();
        data.Set(DataFormats.Text, System.Text.Json.JsonSerializer.Serialize(new List<MTreeNodeEntity> { new() { DataId = stereotype.Id, KindID = stereotype.SchemaId, Name = stereotype.Value } }));
        var canvas = vm.CurrentCanvas;
        var at = canvas.GetDiagramPtByScenePt(shape.GetSceneRectangle().Center);
        canvas.OnDragOver(canvas, new DragEventArgs(DragDrop.DragOverEvent, data, canvas, at, KeyModifiers.None));
        canvas.OnDrop(canvas, new DragEventArgs(DragDrop.DropEvent, data, canvas, at, KeyModifiers.None));
        Dispatcher.UIThread.RunJobs();

        Assert.True(SingleApp.Instance().CurrentWork.TryGetDataProperty(customization, "CustomizationTarget", out var target));
        Assert.Equal(stereotype.Id, target.Value);
        Assert.Equal(new[] { "C" }, Shown(vm));
    }

    /// <summary>Part head of Holder, typed by Node, whose part next is typed by Node again, put on the diagram: head is shown.</summary>
    [AvaloniaFact]
    public async Task A_part_whose_type_holds_a_part_of_the_same_type_is_shown()
    {
        var vm = await D.OpenNewDiagram(D.Bdd);
        var node = New(Root(), "c.Block", "Node");
        Assert.True(New(node, "c.PartProperty", "next").TrySetDataPropertyValue("type", node.Id));
        var head = New(New(Root(), "c.Block", "Holder"), "c.PartProperty", "head");
        Assert.True(head.TrySetDataPropertyValue("type", node.Id));

        ((IDiagramOperate)vm).DisplayElements(new List<DataItem> { head }, new List<DataItem>());
        Dispatcher.UIThread.RunJobs();

        Assert.Contains("head", Shown(vm));
    }

    /// <summary>
    /// E on the diagram, with dependencies E1→E, E2→E, X→E1, X→E2 and Y→X: 显示相关元素, incoming, three levels deep, draws X once
    /// and goes on to Y.
    /// </summary>
    [AvaloniaFact]
    public async Task Incoming_related_elements_reached_twice_in_one_level_are_followed_on()
    {
        var vm = await D.OpenNewDiagram(D.Bdd);
        var b = new[] { "E", "E1", "E2", "X", "Y" }.ToDictionary(n => n, n => New(Root(), "c.Block", n));
        foreach (var (s, t) in new[] { ("E1", "E"), ("E2", "E"), ("X", "E1"), ("X", "E2"), ("Y", "X") }) Relate("c.Dependency", b[s], b[t]);
        var e = ConnectorItemFlowTests.Drop(vm, b["E"], new Point(300, 300));

        // The 显示相关元素 dialog's choices, confirmed with OK.
        typeof(ModelingDesignViewModel).GetMethod("CreateRelateElement", BindingFlags.NonPublic | BindingFlags.Instance)!
            .Invoke(vm, new object[] { e, b["E"], ExpandRelation.Incoming, FindScope.WholeProject, FindDepth.Definite, 3, new List<string> { "c.Dependency" } });
        Dispatcher.UIThread.RunJobs();

        Assert.Equal(new[] { "E", "E1", "E2", "X", "Y" }, Shown(vm).Order());
    }

    /// <summary>The names of two blocks selected and right-clicked: no menu is left to open, and the click does not throw.</summary>
    [AvaloniaFact]
    public async Task Right_clicking_the_names_of_two_blocks_does_not_throw()
    {
        var vm = await D.OpenNewDiagram(D.Bdd);
        var names = new[] { Block(vm, 150), Block(vm, 500) }.Select(s => (IElement)((ITextOper)s).GetAllTextMeta().First(t => t.IsMainText)).ToArray();

        vm.CurrentCanvas.SetElementSelected(names, false, false);
    }

    /// <summary>A with a dependency to B (both shown) and a directed association to C: after 显示 › 显示关系 on A, a block drawn from the toolbox still gets its model element.</summary>
    [AvaloniaFact]
    public async Task A_block_drawn_after_showing_relations_that_include_a_directed_association_gets_its_element()
    {
        var vm = await D.OpenNewDiagram(D.Bdd);
        var a = New(Root(), "c.Block", "A");
        var bBlock = New(Root(), "c.Block", "B");
        Relate("c.Dependency", a, bBlock);
        Relate("c.DirectAssociation", a, New(Root(), "c.Block", "C"));
        var shape = ConnectorItemFlowTests.Drop(vm, a, new Point(200, 200));
        ConnectorItemFlowTests.Drop(vm, bBlock, new Point(500, 200));

        var display = vm.CreateMenuForSingleElement(shape).Items.OfType<MenuItem>().Single(m => (string?)m.Header == "显示");
        display.Items.OfType<MenuItem>().Single(m => (string?)m.Header == "显示关系").Command!.Execute(null);
        Dispatcher.UIThread.RunJobs();

        Assert.True(Block(vm, 300).TryGetDataItem(out DataItem drawn));
        Assert.Equal("c.Block", drawn.SchemaId);
    }
}
