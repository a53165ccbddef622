using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Threading;
using Avalonia.VisualTree;
using GARVELIO.MelveRel.App.ViewModels;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Property.Editors;
using GARVELIO.MelveRel.Property.PropertyGroups.PropertyViews;
using GARVELIO.MelveRel.Property.ViewModels;
using GARVELIO.MelveRel.Property.Views;
using GARVELIO.MelveRel.UI.DiagramModeling;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Model.Shape;
using Xunit;
using T = GARVELIO.MelveRel.App.Tests.TreeTablesAndChartsTests;

namespace GARVELIO.MelveRel.App.Tests;

/// <summary>A typed 默认值 shows at once in the property's tree label and its line on the owner's shape, and is saved with the shape.</summary>
public class DefaultValueDisplayTests
{
    private const string SysmlReal = "5eca90b6-09a5-0d98-49fe-b11656942fe2";
    private static MainViewModel Main => (MainViewModel)GlobalInterfaceController.Instance().MainViewOperate;
    private static PropertyContainerViewModel Panel => (PropertyContainerViewModel)GlobalInterfaceController.Instance().PropertyOperate;
    private static GridEditor Row(string key) => Panel.PropertyTab.DataSource.Cast<GridEditor>().Single(r => r.Key == key);

    private static string Label(DataItem item) => ProductTreeServiceProxyer.Instance().GetTreeListAllDataSource("Central").Single(o => o.DataId == item.Id).Name;

    /// <summary>The item's line in the compartment of its owner's shape on the open diagram.</summary>
    private static string Line(DataItem diagram, string shapeId, DataItem item)
    {
        var shape = (ShapeMeta)((ModelingDesignViewModel)Main.FindCanvasFormBy(diagram.Id)).CurrentCanvas.GetAllElement().Single(e => e.ID == shapeId);
        return TextParser.ToBody(shape.GetAllTextMeta().Single(t => t.BusinessID == item.Id).FormatDescribe).Text;
    }

    /// <summary>
    /// Lens drawn on a 模块定义图, focal : Real; 2.75 typed as its 默认值 in Lens's 属性 › 特性 tab, then 9 in the docked
    /// grid: the tree label and the shape's line follow each, the first marks the project; 保存, 打开: the shape keeps = 9.
    /// </summary>
    [AvaloniaFact]
    public async Task A_typed_default_value_shows_in_the_tree_label_and_on_the_shape_and_is_saved()
    {
        Application.Current!.Styles.Add(new Dock.Avalonia.Themes.Fluent.DockFluentTheme());
        // The studio's DataGrid theme, which the test app leaves out.
        Application.Current!.Styles.Add(new StyleInclude(new Uri("avares://GARVELIO.MelveRel.App.Tests/")) { Source = new Uri("avares://Avalonia.Controls.DataGrid/Themes/Fluent.xaml") });
        var root = await T.Start();
        var diagram = T.NewView(root, DiagramKindsTests.Bdd);
        Main.OpenForm(diagram);
        Dispatcher.UIThread.RunJobs();
        var vm = (ModelingDesignViewModel)Main.FindCanvasFormBy(diagram.Id);
        DiagramKindsTests.Draw(vm, "模块", _ => Array.Empty<IElement>());
        var at = vm.CurrentCanvas.TranslatePoint(new Point(300, 200), T.window)!.Value;
        T.window.MouseMove(at);
        AvaloniaHeadlessPlatform.ForceRenderTimerTick();
        Dispatcher.UIThread.RunJobs();
        T.window.MouseDown(at, MouseButton.Left);
        T.window.MouseUp(at, MouseButton.Left);
        Dispatcher.UIThread.RunJobs();
        var shape = vm.CurrentCanvas.GetAllElement().Single(e => e.TypeID == "Block");
        Assert.True(shape.TryGetDataItem(out DataItem lens));
        var focal = T.Create(lens, "值属性");
        focal.Value = "focal";
        Row("type").Value = SysmlReal;
        Assert.Equal("focal : Real[1]", Line(diagram, shape.ID, focal));
        new MenuViewModel().SaveCommand.Execute().Subscribe();

        // 属性 on Lens, its 特性 tab: focal's 默认值 cell edited, 2.75 typed and Enter.
        T.MenuOf(lens, "属性").Command!.Execute(null);
        var form = await DependencyMatrixTests.Dialog<PropertyGroupView>();
        Dispatcher.UIThread.RunJobs();
        form.ViewModel!.CurrentViewModel.SelectedPropertyItem = form.ViewModel.CurrentViewModel.PropertyGroups.Single(g => g.Caption == PropertyGroupConst.Attributes);
        Dispatcher.UIThread.RunJobs();
        var grid = form.GetVisualDescendants().OfType<UcAttributesView>().Single().FindControl<DataGrid>("dataGrid_Attribute")!;
        grid.SelectedIndex = 0;
        grid.CurrentColumn = grid.Columns.Single(c => (string)c.Header! == "默认值");
        Assert.True(grid.BeginEdit());
        Dispatcher.UIThread.RunJobs();
        var box = grid.GetVisualDescendants().OfType<TextBox>().Single(b => b.Parent is Grid);
        box.Text = "2.75";
        box.RaiseEvent(new KeyEventArgs { RoutedEvent = InputElement.KeyDownEvent, Key = Key.Enter });
        Dispatcher.UIThread.RunJobs();
        Assert.Equal("focal : Real[1] = 2.75", Label(focal));
        Assert.Equal("focal : Real[1] = 2.75", Line(diagram, shape.ID, focal));
        Assert.EndsWith(" *", Main.Title);
        form.Close();

        // The docked grid's 默认值 row changed to 9.
        ((IPropertyOperate)Panel).ShowProperty(focal);
        Dispatcher.UIThread.RunJobs();
        Row("defaultValue").Value = "9";
        Assert.Equal("focal : Real[1] = 9", Label(focal));
        Assert.Equal("focal : Real[1] = 9", Line(diagram, shape.ID, focal));

        // 保存, 关闭, 打开 of the file, and the diagram opened again.
        new MenuViewModel().SaveCommand.Execute().Subscribe();
        string path = DataStorageService.Instance().ModzipPath;
        Assert.True(await GlobalInterfaceController.Instance().MainFuncOperate.CloseProject(true));
        ProductTreeServiceProxyer.Instance().ClearTreeNode();
        Assert.True(DataStorageService.Instance().OpenProject(path));
        ProductTreeServiceProxyer.Instance().LoadTreeData(new List<MTreeNodeEntity>(), "");
        Main.OpenForm(diagram);
        Dispatcher.UIThread.RunJobs();
        Assert.Equal("focal : Real[1] = 9", Line(diagram, shape.ID, focal));
        await GlobalInterfaceController.Instance().MainFuncOperate.CloseProject(true);
    }
}
