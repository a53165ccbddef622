/*
 * Tests the style panel, diagram style triggers, property groups and two table views under the
 * headless platform. OpenDiagram shows a window holding a Diagram and creates one rectangle.
 * ShowStyle then loads an empty project, reads the element style configuration and registers the
 * shape style trigger before showing the shape's styles at a given level. Editing a StyleEditor's
 * Value reaches the shape through that trigger. The group tests check which property groups an
 * item receives from its schema and customization, and the table tests fill a measurement table
 * and a tree table.
 */
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Media;
using Avalonia.Threading;
using GARVELIO.MelveRel.ConfigurationCache;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Property.PropertyGroups;
using GARVELIO.MelveRel.Property.StyleAreaTrigger;
using GARVELIO.MelveRel.Property.StyleEditors;
using GARVELIO.MelveRel.Property.ViewModels;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Views;
using Xunit;
using static GARVELIO.MelveRel.Extend.Tests.ModelFixture;

namespace GARVELIO.MelveRel.Property.Tests;

public class StyleAndGroupTests
{
    private static (Window window, Diagram dgm, IShape rect) OpenDiagram()
    {
        var dgm = new Diagram { PermissionType = PermissionType.Read | PermissionType.Create | PermissionType.Update | PermissionType.Delete };
        var window = new Window { Width = 800, Height = 600, Content = dgm };
        window.Show();
        // Creates a Rectangle at (200, 150) with no model element and returns the first created
        // element as the shape, after the queued UI jobs have run.
        var created = dgm.CreateShapeElement(new ShapeCreatingParam(null, "r", "r", typeof(global::MelveRel.DiagramMap.Core.Model.Shape.Rectangle), new Point(200, 150)));
        Dispatcher.UIThread.RunJobs();
        return (window, dgm, (IShape)created[0]);
    }

    private static StyleViewModel ShowStyle(Diagram dgm, IShape shape, string level)
    {
        // A diagram is shown only with a project open; the shape here has no model element.
        Schemas(("st-Class", "Class", []));
        Load();
        // The style configuration and the shape trigger are set up before the panel is shown; the
        // trigger is what carries an edited value to the shape.
        ElementStyleConfigCacheService.Instance().ReadConfig();
        StyleTriggerServiceProxyer.AddSubscriber(new ShapeStyleTrigger());
        var vm = new StyleViewModel();
        vm.ShowProperty(dgm, shape, false);
        // Setting Visibility after ShowProperty chooses which style rows are listed; for example
        // "标准" hides FillColor2 and "专家" shows it.
        vm.Visibility = level;
        return vm;
    }

    [AvaloniaFact]
    public void EditingAShapeFillColourInTheStylePanelRepaintsTheShape()
    {
        var (_, dgm, rect) = OpenDiagram();
        var vm = ShowStyle(dgm, rect, "标准");

        Assert.True(vm.StyleTabIsVisible);
        var fill = vm.DataSource.SourceCollection.Cast<StyleEditor>().Single(o => o.Name == "FillColor1");
        Assert.Equal("基础（面）", fill.Group);

        // Assigning Value runs the registered style trigger, which sets the rectangle's first fill
        // colour.
        fill.Value = Colors.Red;

        Assert.Equal(Colors.Red, rect.GetFillColor1());
        // Reading the row again shows the shape's new colour.
        fill.InitDefaultValue();
        Assert.Equal(Colors.Red.ToString(), fill.DisplayValue.Single().Text);
    }

    [AvaloniaFact]
    public void ABackgroundColourThatIsNotAColourLeavesTheDiagramAsItWas()
    {
        var (_, dgm, _) = OpenDiagram();
        var before = dgm.CanvasBackColor;

        // The trigger gets the diagram twice, the style definition, the text "light blue" and the
        // previous colour's text; it still returns true, but the canvas colour keeps its prior
        // value because the text is not a colour.
        Assert.True(new DiagramStyleTrigger().RefreshMapByStyleValueChanged(dgm, dgm, new GARVELIO.MelveRel.CommonClass.ElementStyleDefinition { Name = "BackgroundColor" }, "light blue", before.ToString()));
        Assert.Equal(before, dgm.CanvasBackColor);
    }

    [AvaloniaFact]
    public void TheStandardLevelHidesExpertStylesThatTheExpertLevelShows()
    {
        var (_, dgm, rect) = OpenDiagram();
        var vm = ShowStyle(dgm, rect, "标准");
        Assert.DoesNotContain(vm.DataSource.SourceCollection.Cast<StyleEditor>(), o => o.Name == "FillColor2");

        vm.Visibility = "专家";
        Assert.Contains(vm.DataSource.SourceCollection.Cast<StyleEditor>(), o => o.Name == "FillColor2");
    }

    [AvaloniaFact]
    public void ThePropertyPanelRegistersItselfAndShowsTheStylesOfTheSelectedShape()
    {
        var (_, dgm, rect) = OpenDiagram();
        Schemas(("st-Class", "Class", []));
        Load();
        ElementStyleConfigCacheService.Instance().ReadConfig();
        StyleTriggerServiceProxyer.AddSubscriber(new ShapeStyleTrigger());
        var vm = new PropertyContainerViewModel();
        // Constructing the container registers it as the global PropertyOperate, so the call below
        // goes through the global controller to this same instance.
        Assert.Same(vm, GlobalInterfaceController.Instance().PropertyOperate);

        GlobalInterfaceController.Instance().PropertyOperate.ShowStyleProperty(dgm, rect, false);

        Assert.True(vm.StyleIsVisible);
        Assert.Contains(vm.StyleTab.DataSource.SourceCollection.Cast<StyleEditor>(), o => o.Name == "FillColor1");
    }

    [AvaloniaFact]
    public void AClassGetsTheClassifierGroupsAndItsCustomGroupsButNotThoseOfOtherKinds()
    {
        // pg-Class names pg-Classifier in its third tuple element, which links it to the
        // classifier kind; pg-State has no such link.
        Schemas(("pg-Classifier", "Classifier", []), ("pg-Class", "Class", ["pg-Classifier"]), ("pg-State", "State", []));
        SingleApp.Instance().CurrentWork.TryGetCustomizationItem(Customization("pg-Class"), out CustomizationItem custom);
        // Of the two custom groups, only the one with ShowGroupInElementSpecification set is
        // expected in the results, and its empty Properties array still yields a group.
        custom!.PropertyGroups = new List<PropertyGroup>
        {
            new PropertyGroup { Id = "设计参数", TitleBarName = "设计", ShowGroupInElementSpecification = true, Properties = new string[0] },
            new PropertyGroup { Id = "快速", ShowGroupInElementSpecification = false },
        };
        var item = Item("pg-1", "pg-Class", "Pump");
        Load(item);

        var groups = PropertyGroupManager.Instance().GetPropertyGroupItems(item);
        var captions = groups.Select(o => o.Caption).ToList();

        // The custom group marked for the specification window comes first, with its title bar name.
        Assert.Equal("设计参数", captions[0]);
        Assert.Equal("设计", groups[0].Title);
        Assert.DoesNotContain("快速", captions);
        Assert.Contains("特性", captions);
        Assert.Contains("文档/注释", captions);
        // "内部转换" is absent, in line with the rule that groups of other kinds are left out.
        Assert.DoesNotContain("内部转换", captions);
        // Every group gets a view model for its page.
        Assert.All(groups, o => Assert.NotNull(o.BandingViewModel));
        // The custom group's page is the partial property grid.
        Assert.IsType<global::GARVELIO.MelveRel.Property.PropertyGroups.PropertyViews.UcPartialPropertyView>(new ViewLocator().Build(groups[0].BandingViewModel));
    }

    [AvaloniaFact]
    public void AMeasurementTableOverTwoRangesShowsEachMeasuredSlotOnce()
    {
        Schemas(("am-Package", "Package", []), ("am-Class", "Class", []), ("am-Measurement", "Measurement", []),
            ("am-Instance", "InstanceSpecification", []), ("am-Slot", "Slot", []));
        // Load returns the business model, whose Relations and DataModels are used directly below;
        // the slot sits under instance am-is1 in am-p1, while the class sits in am-p2.
        var business = Load(Item("am-p1", "am-Package", "Tests"), Item("am-p2", "am-Package", "Design"),
            Item("am-cls", "am-Class", "Pump", "am-p2"), Item("am-m1", "am-Measurement", "Flow", "am-cls"),
            Item("am-is1", "am-Instance", "Run 1", "am-p1", ("classifier", "am-cls")), Item("am-s1", "am-Slot", "", "am-is1"));
        // A createRef relation from measurement am-m1 to slot am-s1 is what ties the slot to the
        // class's measurement.
        business.Relations["am-r1"] = new DataRelation { Id = "am-r1", SourceId = "am-m1", TargetId = "am-s1", RelationType = "createRef" };
        var vm = new global::GARVELIO.MelveRel.Property.TableViewModels.ActualMeasurementsViewModel();
        // Two ranges, one per package: the instance and the class fall in different ranges, yet
        // the slot must appear in only one row.
        vm.RangeDataDic.Add("am-p1", "Tests");
        vm.RangeDataDic.Add("am-p2", "Design");

        vm.TableAddRows(new List<DataItem> { business.DataModels["am-cls"] });

        // The single row's Tag is a list of ids that ends with the slot id.
        Assert.Equal("am-s1", ((List<string>)Assert.Single(vm.DataTable.SysRows).Tag).Last());
    }

    [AvaloniaFact]
    public void TheGroupTableShowsItsColumnsAndReportsTheSelectedRow()
    {
        // Builds a two-row tree table whose first row has one child, then gives it to the view
        // with two columns.
        var table = new global::GARVELIO.MelveRel.Property.Models.SysDataTable();
        var first = new global::GARVELIO.MelveRel.Property.Models.SysRow { DataId = "r1" };
        first.Children.Add(new global::GARVELIO.MelveRel.Property.Models.SysRow { DataId = "r1.1" });
        table.SysRows.Add(first);
        table.SysRows.Add(new global::GARVELIO.MelveRel.Property.Models.SysRow { DataId = "r2" });
        var view = new global::GARVELIO.MelveRel.Property.Views.SysTreeTableView
        {
            Columns = new System.Collections.ObjectModel.ObservableCollection<global::GARVELIO.MelveRel.Property.Models.SysColumn>
            {
                new() { Key = "name", Caption = "名称" },
                new() { Key = "type", Caption = "类型" },
            },
            DataTable = table,
        };
        global::GARVELIO.MelveRel.Property.Models.SysRow reported = null;
        view.DataGridSelectedItemChanged += row => reported = row;

        // The view's inner grid source carries one column per SysColumn, headed by its Caption.
        var source = (Avalonia.Controls.HierarchicalTreeDataGridSource<global::GARVELIO.MelveRel.Property.Models.SysRow>)view.dataGrid.Source!;
        Assert.Equal(new object[] { "名称", "类型" }, ((System.Collections.Generic.IEnumerable<Avalonia.Controls.Models.TreeDataGrid.IColumn>)source.Columns).Select(o => o.Header).ToArray());
        // Index 1 is the second top-level row, "r2", because r1's child is not counted at that
        // level; the view then sets SelectedRow and raises DataGridSelectedItemChanged with that
        // same row.
        source.RowSelection!.SelectedIndex = new Avalonia.Controls.IndexPath(1);

        Assert.Equal("r2", view.SelectedRow.DataId);
        Assert.Same(view.SelectedRow, reported);
    }
}
