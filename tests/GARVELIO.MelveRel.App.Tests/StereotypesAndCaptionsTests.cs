using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using GARVELIO.MelveRel.App.ViewModels;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.Tree.ViewModels;
using GARVELIO.MelveRel.Tree.Views;
using GARVELIO.MelveRel.UI.ProjectMerge.ViewModels;
using GARVELIO.MelveRel.UI.ViewModels;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Xunit;
using T = GARVELIO.MelveRel.App.Tests.TreeTablesAndChartsTests;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>Stereotypes and relation captions in the model tree, the relation map's 范围 and the 工程合并 tree.</summary>
public class StereotypesAndCaptionsTests
{
    private static CentralTreeViewModel Tree => (CentralTreeViewModel)T.window.GetVisualDescendants().OfType<CentralTreeView>().Single().DataContext!;

    private static string Name(string dataId) => Tree.AllDataSource.First(n => n.DataId == dataId).Name;

    /// <summary>A block and a package with «Specification» (its 构造型 menu): 显示构造型 shows theirs, also after a rename; off hides them.</summary>
    [AvaloniaFact]
    public async Task Show_stereotypes_marks_a_block_and_a_package_also_after_a_rename_and_hides_them_again()
    {
        var root = await T.Start();
        var pump = T.Create(root, "模块");
        var package = T.Create(root, "包");
        Tree.CreateMenuForSingleNode(Tree.AllDataSource.First(n => n.DataId == package.Id))!.Items.OfType<MenuItem>().Single(m => (string?)m.Header == "构造型")
            .Items.OfType<MenuItem>().Single(m => (string?)m.Header == "Specification").Command!.Execute(null);

        Tree.ShowStereotypeCommand.Execute(true).Subscribe();
        Assert.Equal(pump.Value + " «Block»", Name(pump.Id));
        Assert.EndsWith("«Specification»", Name(package.Id));
        // Renamed as the tree's F2 renames it.
        pump.Value = "PumpR";
        ProductTreeServiceProxyer.Instance().ModifyTreeNode(pump);
        Assert.Equal("PumpR «Block»", Name(pump.Id));
        Tree.ShowStereotypeCommand.Execute(false).Subscribe();
        Assert.Equal("PumpR", Name(pump.Id));
    }

    /// <summary>A 满足's node keeps "(PumpR → ReqFlow)" after F2 and Enter with no change.</summary>
    [AvaloniaFact]
    public async Task A_satisfy_s_tree_caption_keeps_its_ends_after_an_unchanged_F2()
    {
        var root = await T.Start();
        var satisfy = DataCreationService.GetService<IRelationalDataCreation>("c.Satisfy").CreateNew(root.Id, T.Create(root, "模块").Id, T.Create(root, "需求").Id);
        string caption = Name(satisfy.Id);
        Assert.Contains(" → ", caption);

        for (var level = Tree.DataSource.ToList(); level.Count > 0; level = level.SelectMany(n => n.SubNodes).ToList()) level.ForEach(n => n.IsExpanded = true);
        T.Click(satisfy.Id);
        T.window.KeyPressQwerty(PhysicalKey.F2, RawInputModifiers.None);
        Dispatcher.UIThread.RunJobs();
        T.window.KeyPressQwerty(PhysicalKey.Enter, RawInputModifiers.None);
        Dispatcher.UIThread.RunJobs();

        Assert.Equal(caption, Name(satisfy.Id));
    }

    /// <summary>A 满足 dropped on a 关系图's 范围: the 范围 box shows its caption, also when the relation map is opened again.</summary>
    [AvaloniaFact]
    public async Task A_satisfy_dropped_on_a_relation_map_s_scope_shows_in_the_scope_box()
    {
        var root = await T.Start();
        var satisfy = DataCreationService.GetService<IRelationalDataCreation>("c.Satisfy").CreateNew(root.Id, T.Create(root, "模块").Id, T.Create(root, "需求").Id);
        var map = T.NewView(root, T.RelationMap);
        var main = (MainViewModel)GlobalInterfaceController.Instance().MainViewOperate;
        RelationMapViewModel Opened()
        {
            main.OpenForm(map);
            Dispatcher.UIThread.RunJobs();
            return Assert.IsType<RelationMapViewModel>(main.TabContainer.FindBaseChildForm(map.Id));
        }

        // What the 范围 box's drop hands on (RelationMapView.btnRange_DragDrop).
        Opened().SetRangeByNodeData(new List<MTreeNodeEntity> { Tree.AllDataSource.First(n => n.DataId == satisfy.Id) });
        Assert.Equal(Name(satisfy.Id), Opened().Range);
        main.CloseAllView();

        Assert.Equal(Name(satisfy.Id) + ";", Opened().Range);
    }

    /// <summary>
    /// A two-way 工程合并 with a diagram only in the source (新增) and one only in the open project (删除): double-clicking
    /// each in the merge tree opens it, and the tree names a 满足 by its caption.
    /// </summary>
    [AvaloniaFact]
    public async Task Added_and_deleted_diagrams_open_from_the_merge_tree_which_names_a_relation_by_its_caption()
    {
        var (root, _, main) = await MergeViewerTests.Studio("MergeTree");
        using var _main = main;
        // The dock's look, which the studio's App.axaml holds: without it the viewer's tabs show nothing.
        if (!Application.Current!.Styles.OfType<Dock.Avalonia.Themes.Fluent.DockFluentTheme>().Any()) Application.Current.Styles.Add(new Dock.Avalonia.Themes.Fluent.DockFluentTheme());
        var satisfy = DataCreationService.GetService<IRelationalDataCreation>("c.Satisfy").CreateNew(root.Id, ValidationRunTests.Create("Block", root.Id).Id, ValidationRunTests.Create("Requirement", root.Id).Id);
        var added = DataCreationService.GetService<IDiagramingDataCreation>(SysMLDiagramingConst.SysMLBDDDiagram).CreateNew(root.Id, "");
        var source = MergeViewerTests.SaveCopy("Source");
        Assert.True(SingleApp.Instance().CurrentWork.TryGetMapSet(added.Id, out MapSetModel addedMap));
        MergeViewerTests.Delete(addedMap);
        var deleted = DataCreationService.GetService<IDiagramingDataCreation>(SysMLDiagramingConst.SysMLBDDDiagram).CreateNew(root.Id, "");

        var (viewer, window) = await MergeViewerTests.OpenViewer(source, null);
        window.UpdateLayout();
        Dispatcher.UIThread.RunJobs();
        TextBlock Row(string id) => window.GetVisualDescendants().OfType<TextBlock>().First(b => b.DataContext is DifferentNodeEntity n && n.DataId == id);
        Assert.Equal(satisfy.GetRelationNodeCaption(), ((DifferentNodeEntity)Row(satisfy.Id).DataContext!).Name);
        foreach (var row in new[] { Row(added.Id), Row(deleted.Id) })
        {
            row.RaiseEvent(new TappedEventArgs(InputElement.DoubleTappedEvent, null!));
            Dispatcher.UIThread.RunJobs();
        }

        var opened = viewer.TabContainer.FindAllBaseChildForm(typeof(UcMergeDifferenceMapViewModel)).Select(f => f.ID);
        Assert.Equal(new[] { added.Id, deleted.Id }.Order(), opened.Order());
        window.Close();
    }
}
