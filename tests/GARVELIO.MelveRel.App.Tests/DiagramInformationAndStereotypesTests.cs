/*
 * Drives the studio headless through its main window to check the diagram information table, the
 * stereotype popup on shapes and lines, and the new-view flow from a shape's menu. Each test
 * starts a project with Start, opens a diagram with Open, and draws blocks with Block by choosing
 * the toolbox button and then clicking the canvas with the mouse. Menu entries are found by their
 * header text with Item, then clicked by raising their click event or by running their command.
 * After each step, Dispatcher.UIThread.RunJobs runs the queued UI work before anything is
 * asserted.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using GARVELIO.MelveRel.App.ViewModels;
using GARVELIO.MelveRel.Command.WholeCommand;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.PubControl.Views;
using GARVELIO.MelveRel.UI.DiagramModeling;
using GARVELIO.MelveRel.UI.Views;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Shape;
using Xunit;
using T = GARVELIO.MelveRel.App.Tests.TreeTablesAndChartsTests;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>显示图信息 draws the information table, a shape's and a line's 构造型 list the applicable stereotypes,
/// and 新建视图 from a shape's menu hides its popup before the 显示元素 dialog opens.</summary>
public class DiagramInformationAndStereotypesTests
{
    /// <summary>
    /// The kind id for an internal block diagram; the new-view test also finds its radio button by
    /// this id as the control's name.
    /// </summary>
    private const string Ibd = "59bad1d0-8b27-4b15-bd9e-2104e6183179";
    private static MainViewModel Main => (MainViewModel)GlobalInterfaceController.Instance().MainViewOperate;

    /// <summary>A new SysML project in the main window, its dock themed so that an opened diagram is shown.</summary>
    private static Task<DataItem> Start()
    {
        Application.Current!.Styles.Add(new Dock.Avalonia.Themes.Fluent.DockFluentTheme());
        return T.Start();
    }

    private static ModelingDesignViewModel Open(DataItem diagram)
    {
        Main.OpenForm(diagram);
        // Runs the UI work queued by the opening before the form is looked up by the diagram's id;
        // the cast throws if the form found is of another kind.
        Dispatcher.UIThread.RunJobs();
        return (ModelingDesignViewModel)Main.FindCanvasFormBy(diagram.Id);
    }

    /// <summary>A block drawn with the toolbox's 模块 at the point of the canvas, clicked with the mouse.</summary>
    private static IElement Block(ModelingDesignViewModel vm, double x, double y)
    {
        // The ids present before drawing, so that the new block is told apart from earlier shapes,
        // including other blocks.
        var before = vm.CurrentCanvas.GetAllElement().Select(e => e.ID).ToHashSet();
        // This only selects the 模块 button: the create callback makes nothing, because the mouse
        // click below makes the shape.
        DiagramKindsTests.Draw(vm, "模块", _ => Array.Empty<IElement>());
        // Headless mouse input takes window coordinates, so the canvas point is translated; Value
        // throws if the canvas has no common ancestor with the window.
        var at = vm.CurrentCanvas.TranslatePoint(new Point(x, y), T.window)!.Value;
        T.window.MouseMove(at);
        AvaloniaHeadlessPlatform.ForceRenderTimerTick();
        Dispatcher.UIThread.RunJobs();
        T.window.MouseDown(at, MouseButton.Left);
        T.window.MouseUp(at, MouseButton.Left);
        Dispatcher.UIThread.RunJobs();
        // Single fails unless exactly one new Block element appeared from the click.
        return vm.CurrentCanvas.GetAllElement().Single(e => e.TypeID == "Block" && !before.Contains(e.ID));
    }

    /// <summary>
    /// Entries that are not menu items, such as separators, are skipped; a missing or duplicated
    /// header throws.
    /// </summary>
    private static MenuItem Item(ContextMenu menu, string header) => menu.Items.OfType<MenuItem>().Single(m => (string?)m.Header == header);

    /// <summary>显示图信息 on a 模块定义图 and an 内部模块图: each draws the table (kept after 保存/打开); a block drawn next is undone by one 撤销.</summary>
    [AvaloniaFact]
    public async Task Show_diagram_information_draws_the_table_on_two_diagrams_and_closes_its_step()
    {
        var root = await Start();
        // One 模块定义图 and one 内部模块图 are made under the root, so the table is checked on both kinds.
        var diagrams = new[] { T.NewView(root, DiagramKindsTests.Bdd), T.NewView(root, Ibd) };
        foreach (var diagram in diagrams)
        {
            var vm = Open(diagram);
            Item(vm.CreateMenuForCancans(), "显示图信息").RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
            Dispatcher.UIThread.RunJobs();
            // Single also checks that the click made exactly one table.
            var table = Assert.Single(vm.CurrentCanvas.GetAllElement().OfType<DgmTable>());
            Assert.True(table.Visible);
            // The table's DiagramName field must hold the diagram's caption, its Value.
            Assert.Contains(table.MapTable.Fields, f => f.Name == "DiagramName" && f.Value == diagram.Value);
        }
        var bdd = Open(diagrams[0]);
        var block = Block(bdd, 300, 200);
        // One undo removes the block, and the table must remain, so drawing the table and drawing
        // the block are separate undo steps.
        WholeCommandService.Instance().Undo();
        Dispatcher.UIThread.RunJobs();
        Assert.DoesNotContain(bdd.CurrentCanvas.GetAllElement(), e => e.ID == block.ID);
        Assert.Single(bdd.CurrentCanvas.GetAllElement().OfType<DgmTable>());

        // Subscribe runs the reactive command; the file path is read after saving.
        new MenuViewModel().SaveCommand.Execute().Subscribe();
        string path = DataStorageService.Instance().ModzipPath;
        Assert.True(await GlobalInterfaceController.Instance().MainFuncOperate.CloseProject(true));
        // The trees are cleared and reloaded after opening, as they are for a new project.
        ProductTreeServiceProxyer.Instance().ClearTreeNode();
        Assert.True(DataStorageService.Instance().OpenProject(path));
        ProductTreeServiceProxyer.Instance().LoadTreeData(new List<GARVELIO.MelveRel.CommonClass.MTreeNodeEntity>(), "");
        foreach (var diagram in diagrams)
        {
            // After reopening, each diagram again holds exactly one table, and it is visible.
            Assert.True(Assert.Single(Open(diagram).CurrentCanvas.GetAllElement().OfType<DgmTable>()).Visible);
        }
        await GlobalInterfaceController.Instance().MainFuncOperate.CloseProject(true);
    }

    /// <summary>显示/隐藏图信息 on the canvas menu: the first click shows the table, a second click hides it.</summary>
    [AvaloniaFact]
    public async Task A_second_show_or_hide_diagram_information_click_hides_the_table()
    {
        var root = await Start();
        var vm = Open(T.NewView(root, DiagramKindsTests.Bdd));
        vm.AddContentCanvasContextMenu();
        var item = Item(vm.CurrentCanvas.DefContextMenu, "显示/隐藏图信息");
        // The expected visibility after each click: shown after the first and hidden after the
        // second, with the same single table each time.
        foreach (var visible in new[] { true, false })
        {
            item.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
            Dispatcher.UIThread.RunJobs();
            Assert.Equal(visible, Assert.Single(vm.CurrentCanvas.GetAllElement().OfType<DgmTable>()).Visible);
        }
    }

    /// <summary>构造型 on a block's shape lists what the tree's 构造型 lists; ticking one applies it (the tree's menu ticks it too),
    /// unticking removes it; the same on a dependency's line.</summary>
    [AvaloniaFact]
    public async Task A_shape_s_and_a_line_s_stereotype_popup_lists_the_applicable_stereotypes_and_applies_them()
    {
        var root = await Start();
        var vm = Open(T.NewView(root, DiagramKindsTests.Bdd));
        var a = Block(vm, 200, 200);
        var line = DiagramKindsTests.Connect(vm, "依赖", a, Block(vm, 500, 200));
        foreach (var element in new[] { a, line })
        {
            Assert.True(element.TryGetDataItem(out DataItem data));
            // Rebuilt on every call, so its ticks show the stereotypes that are applied at that
            // moment.
            List<MenuItem> Tree() => T.MenuOf(data, "构造型").Items.OfType<MenuItem>().ToList();
            var offered = Tree().Select(m => (string)m.Header!).ToList();
            // The first unticked entry is picked, so that ticking it changes something; First
            // throws if every entry is already ticked.
            var pick = (string)Tree().First(m => !m.IsChecked).Header!;
            foreach (var tick in new[] { true, false })
            {
                Item(vm.CreateMenuForSingleElement(element), "构造型").Command!.Execute(null);
                var popup = await DependencyMatrixTests.Dialog<MultipleCheckBoxSelectEditorView>();
                var rows = popup.ViewModel!.NodeItemDatas!.ToList();
                // Popup row names are cut at the first '[' before they are compared with the
                // tree's headers, and order is ignored.
                Assert.Equal(offered.OrderBy(n => n), rows.Select(r => r.Name.Split('[')[0]).OrderBy(n => n));
                var row = rows.Single(r => r.Name.Split('[')[0] == pick);
                row.IsChecked = tick;
                DependencyMatrixTests.Click(popup, "应用");
                Dispatcher.UIThread.RunJobs();
                // Applied Stereotype holds ids separated by ';'; the row's id must be among them
                // after ticking and absent after unticking.
                Assert.Equal(tick, data.TryGetDataProperty("Applied Stereotype", out DataProperty applied) && applied.Value.Split(';').Contains(row.DataId));
                Assert.Equal(tick, Tree().Single(m => (string)m.Header! == pick).IsChecked);
            }
        }
    }

    /// <summary>新建视图 › 内部模块图 from a block's shape menu: the popup is hidden when the 显示元素 dialog opens, and 确定 makes the diagram.</summary>
    [AvaloniaFact]
    public async Task New_view_from_a_shape_hides_its_popup_before_the_display_elements_dialog()
    {
        var root = await Start();
        var vm = Open(T.NewView(root, DiagramKindsTests.Bdd));
        var shape = Block(vm, 300, 200);
        Assert.True(shape.TryGetDataItem(out DataItem block));
        T.Create(block, "部件属性");
        var windows = new List<Window>();
        bool? popupShown = null;
        // Records every window as it opens; the using removes the handler at the end of the test.
        using var opened = Window.WindowOpenedEvent.AddClassHandler<Window>((w, _) =>
        {
            windows.Add(w);
            if (w is DisplayMapElementView dialog)
            {
                // Read while the 显示元素 dialog is opening; Single requires the diagram menu window
                // to have opened before it.
                popupShown = windows.OfType<SpecialDiagramMenuView>().Single().IsVisible;
                // OK is posted rather than run inside the handler, so it runs during a later
                // RunJobs, after the opening finishes.
                Dispatcher.UIThread.Post(() => dialog.ViewModel!.OKCommand.Execute().Subscribe());
            }
        });
        Item(vm.CreateMenuForSingleElement(shape), "新建视图").Command!.Execute(null);
        Dispatcher.UIThread.RunJobs();
        var menu = windows.OfType<SpecialDiagramMenuView>().Single();
        menu.GetVisualDescendants().OfType<RadioButton>().Single(r => r.Name == Ibd).RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        Dispatcher.UIThread.RunJobs();
        // popupShown stays null if the dialog never opened, and Assert.False fails on null too.
        Assert.False(popupShown);
        Assert.True(SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(block.Id, out List<DataItem>? children));
        // The new view is found among the block's children as one whose map set has the 内部模块图
        // kind.
        Assert.Contains(children!, c => SingleApp.Instance().CurrentWork.TryGetMapSet(c.Id, out var map) && map.SchemaId == Ibd);
    }
}
