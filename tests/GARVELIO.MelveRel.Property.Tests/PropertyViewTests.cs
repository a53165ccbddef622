/*
 * Tests the property panel view models under the headless Avalonia platform, using a Block schema
 * whose properties carry a Visblity level of 1 or 2 and a display name in NameAs. A
 * PropertyViewModel shown with an item fills DataSource with one GridEditor per property that the
 * current Visibility level and SearchText allow. Editing an editor writes to the item and runs
 * registered triggers. Other tests cover the tags panel regrouping after being hidden, the
 * standard/expert setting dialog and the form view's DataGrid.
 */
using GARVELIO.MelveRel.Property.Editors;
using GARVELIO.MelveRel.Property.ViewModels;
using Avalonia.Headless.XUnit;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Interface;
using Avalonia.Controls;
using Avalonia.Threading;
using Avalonia.VisualTree;
using GARVELIO.MelveRel.Property.Views;
using Xunit;
using static GARVELIO.MelveRel.Extend.Tests.ModelFixture;

namespace GARVELIO.MelveRel.Property.Tests;

public class PropertyViewTests
{
    /// <summary>
    /// Builds a StringEdit property; in these tests level 1 is listed at the default level and
    /// level 2 only at "专家" or "所有".
    /// </summary>
    private static SchemaPropertyItem Property(string id, string name, string nameAs, int visibility) =>
        new SchemaPropertyItem { Id = id, Name = name, NameAs = nameAs, Control = new SchemaControl { ControlType = "StringEdit", Visblity = visibility, DataSourceType = "" } };

    /// <summary>
    /// Registers the Block schema with two properties, then loads one item that stores a value only
    /// for "pv-name"; rows come from the schema, so documentation is still listed at the expert
    /// level.
    /// </summary>
    private static DataItem Block()
    {
        Schemas(("pv-Block", "Block", []));
        var block = SingleApp.Instance().CurrentWork.SchemaMode.SchemaDatas.Find(o => o.Id == "pv-Block")!;
        block.Properties.Add(Property("pv-name", "name", "名称", 1));
        block.Properties.Add(Property("pv-doc", "documentation", "文档", 2));
        var item = Item("pv-1", "pv-Block", "Pump", properties: ("pv-name", "Pump"));
        Load(item);
        return item;
    }

    [AvaloniaFact]
    public void ShowingAnElementListsItsStandardProperties()
    {
        var item = Block();
        var vm = new PropertyViewModel();
        // The second argument is the read-only flag; false leaves the editors editable.
        vm.Show(item, false);

        // Only the level-1 property is listed at the default level, and it is named by its NameAs
        // text rather than its Name.
        Assert.True(vm.IsVisible);
        Assert.Equal("Pump", vm.Caption);
        var editor = Assert.Single(vm.DataSource.SourceCollection.Cast<GridEditor>());
        Assert.IsType<StringEditor>(editor);
        Assert.Equal("名称", editor.Name);
    }

    [AvaloniaFact]
    public void TheExpertLevelAlsoListsExpertProperties()
    {
        var item = Block();
        var vm = new PropertyViewModel();
        vm.Show(item, false);
        // Changing Visibility after Show rebuilds DataSource, so the level-2 documentation row
        // appears too.
        vm.Visibility = "专家";

        var names = vm.DataSource.SourceCollection.Cast<GridEditor>().Select(o => o.Name).OrderBy(o => o).ToList();
        Assert.Equal(new[] { "名称", "文档" }.OrderBy(o => o), names);
    }

    [AvaloniaFact]
    public void SearchKeepsOnlyEditorsWhoseNameContainsTheText()
    {
        var item = Block();
        var vm = new PropertyViewModel();
        vm.Show(item, false);
        vm.Visibility = "所有";

        // The search filters the view over the editors, so these checks enumerate DataSource
        // rather than SourceCollection; "文" matches only "文档", and an empty text shows both rows
        // again.
        vm.SearchText = "文";
        Assert.Equal("文档", Assert.Single(vm.DataSource.Cast<GridEditor>()).Name);
        vm.SearchText = "";
        Assert.Equal(2, vm.DataSource.Cast<GridEditor>().Count());
    }

    [AvaloniaFact]
    public void TheTagsPanelKeepsItsElementWhileHiddenSoItCanRegroupItsTags()
    {
        var item = Block();
        var vm = new TagsViewModel();
        vm.Show(item, false);
        // Showing null hides the panel but keeps the item shown before, which the sort below needs
        // in order to rebuild DataSource.
        vm.Show(null, false);
        var shown = vm.DataSource;
        Exception thrown = null;
        vm.SortCommand.ThrownExceptions.Subscribe(e => thrown = e);

        vm.SortCommand.Execute().Subscribe(_ => { }, _ => { });
        // Queued UI-thread jobs are run so the command's work completes before the checks.
        Dispatcher.UIThread.RunJobs();

        Assert.Null(thrown);
        Assert.NotSame(shown, vm.DataSource);
    }

    [AvaloniaFact]
    public void AReadOnlyPanelMakesEveryEditorReadOnly()
    {
        var item = Block();
        var vm = new PropertyViewModel();
        vm.Show(item, true);

        Assert.All(vm.DataSource.SourceCollection.Cast<GridEditor>(), o => Assert.True(o.ReadOnly));
    }

    [AvaloniaFact]
    public void TheStandardExpertSettingSavesEveryPropertyWhileASearchFiltersTheGrid()
    {
        Schemas(("pv-Setting", "Block", []));
        var schema = SingleApp.Instance().CurrentWork.SchemaMode.SchemaDatas.Find(o => o.Id == "pv-Setting")!;
        schema.Properties.Add(Property("pv-s-name", "name", "名称", 1));
        schema.Properties.Add(Property("pv-s-doc", "documentation", "文档", 2));
        Load();
        var vm = new StandardExpertConfigViewModel();
        // The stored setting is given as id:level pairs joined by ";".
        vm.InitData(Customization("pv-Setting"), "pv-s-name:1;pv-s-doc:2");

        vm.SearchText = "文";
        // The search narrows the grid to the documentation row, yet BtnOkClick still writes both
        // pairs, so a filter must not drop hidden rows from the saved setting.
        Assert.Single(vm.DataGridPropertyDataSource);
        vm.BtnOkClick();

        Assert.Equal("pv-s-name:1;pv-s-doc:2", vm.PorpertyDataConfigJson);
    }

    [AvaloniaFact]
    public void EditingAValueInTheGridStoresItAndRunsThePropertyTriggers()
    {
        Schemas(("pv-Property", "Property", []));
        var schema = SingleApp.Instance().CurrentWork.SchemaMode.SchemaDatas.Find(o => o.Id == "pv-Property")!;
        schema.Properties.Add(Property("isComposite", "isComposite", "组合", 1));
        schema.Properties.Add(Property("aggregation", "aggregation", "聚合", 1));
        var part = Item("pv-p1", "pv-Property", "wheel", properties: [("isComposite", "False"), ("aggregation", "none")]);
        Load(part);
        // Registering the aggregation trigger with the service proxy is what lets an edit made in
        // the grid reach it.
        GARVELIO.MelveRel.DataService.PropertyTriggerServiceProxyer.AddSubscriber(new GARVELIO.MelveRel.Property.PropertyValueTrigger.HToNStartPorpertyTrigger());
        var vm = new PropertyViewModel();
        vm.Show(part, false);

        var editor = vm.DataSource.SourceCollection.Cast<GridEditor>().Single(o => o.Key == "isComposite");
        // Setting Value stores "True" on the item and, through the registered trigger, changes
        // aggregation to "composite".
        editor.Value = "True";

        Assert.Equal("True", part.DataProperties.Find(o => o.SchemaId == "isComposite")!.Value);
        Assert.Equal("composite", part.DataProperties.Find(o => o.SchemaId == "aggregation")!.Value);
    }

    [AvaloniaFact]
    public void ThePropertyFormListsTheShownElementsPropertiesInItsGrid()
    {
        var item = Block();
        var vm = new PropertyContainerFormViewModel();
        var view = new PropertyContainerFormView { DataContext = vm };
        var window = new Window { Content = view };
        // The window is shown so the view builds the visual tree that the DataGrid lookup below
        // searches.
        window.Show();

        vm.Show(item, false);
        // Runs queued UI jobs so the grid reflects the item shown just before.
        Dispatcher.UIThread.RunJobs();

        var grid = view.GetVisualDescendants().OfType<DataGrid>().First();
        Assert.Equal("名称", Assert.Single(grid.ItemsSource!.Cast<GridEditor>()).Name);
        window.Close();
    }
}
