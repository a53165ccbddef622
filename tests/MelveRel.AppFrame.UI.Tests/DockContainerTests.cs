/*
 * Runs the Avalonia dock container view model in the headless test host, opening TestDocument
 * instances through IDockContainer. Each test checks the resulting tabs, groups, active document,
 * close steps or view templates. TestDocument counts OnClosed calls and can refuse to close
 * through AllowClose, and TestDocumentView counts InitUI calls. Together these counters show how
 * often each close step and each view build happened.
 */
using System.ComponentModel;
using Avalonia.Controls.Templates;
using Avalonia.Headless.XUnit;
using Dock.Model.Avalonia.Controls;
using Dock.Model.Controls;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.Interface;
using MelveRel.AppFrame.UI.UniDock;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.AppFrame.UI.Views;
using ReactiveUI;
using Xunit;

namespace MelveRel.AppFrame.UI.Tests;

public class TestDocument : BaseChildViewModel
{
    /// <summary>
    /// Returned by OnClosing; false keeps the document open when a remove is requested.
    /// </summary>
    public bool AllowClose = true;
    /// <summary>
    /// Incremented by OnClosed, so tests can check that closing ran exactly once.
    /// </summary>
    public int ClosedCount;

    public override void InitData(DataItem dataItem, bool readOnly) { }

    public override bool OnClosing() => AllowClose;

    public override void OnClosed() => ClosedCount++;
}

public class TestDocumentView : BaseChildView
{
    /// <summary>
    /// Incremented by InitUI, which shows whether a cached view was reused.
    /// </summary>
    public int InitCount;

    public override void InitUI() => InitCount++;
}

public class DockContainerTests
{
    /// <summary>
    /// The view model and its IDockContainer side are the same object, returned under both types.
    /// </summary>
    private static (AvaDockContainerViewModel Vm, IDockContainer Container) NewContainer()
    {
        var vm = new AvaDockContainerViewModel();
        return (vm, vm);
    }

    /// <summary>
    /// Creates the document through the container rather than with new, then shows it; an empty
    /// group puts it among the main tabs.
    /// </summary>
    private static TestDocument Open(IDockContainer container, string caption, string group = "")
    {
        var doc = (TestDocument)container.CreateNew(typeof(TestDocument))!;
        doc.Caption = caption;
        doc.ShowMe(group);
        return doc;
    }

    [AvaloniaFact]
    public void ShowMe_adds_the_document_once_as_the_active_tab()
    {
        var (vm, container) = NewContainer();
        var doc = Open(container, "一个很长很长很长很长很长很长很长很长的模型图名称");

        // A second ShowMe of a document that is already open adds no tab.
        doc.ShowMe();

        Assert.Same(doc, Assert.Single(vm.Tabs!));
        Assert.Same(doc, vm.DocumentDock!.ActiveDockable);
        Assert.Same(doc, container.GetActivatedForm());
        Assert.Same(doc, container.FindBaseChildForm(doc.ID));
        Assert.Equal(doc.ID, doc.Id);
        // A caption longer than 20 characters is cut to its first 20 plus an ellipsis to form the
        // title.
        Assert.Equal(doc.Caption![..20] + "…", doc.Title);
    }

    [AvaloniaFact]
    public void A_group_id_opens_the_document_in_a_right_hand_group_that_is_reused()
    {
        var (vm, container) = NewContainer();
        var first = Open(container, "a", "right");
        var second = Open(container, "b", "right");

        // Documents opened in a group are not among the main tabs.
        Assert.Empty(vm.Tabs!);
        Assert.Equal(new Document[] { first, second }, vm.GetDocumentsInGroup("right"));
        // Both documents share one owner dock, whose proportion is 0.25.
        var group = Assert.Single(vm.GetAllDocuments().Select(d => d.Owner).Distinct());
        Assert.Equal(0.25, ((IDocumentDock)group!).Proportion);
        Assert.True(container.IsExist(second.ID));
    }

    [AvaloniaFact]
    public void Remove_respects_OnClosing_and_calls_OnClosed()
    {
        var (vm, container) = NewContainer();
        var kept = Open(container, "kept");
        var closed = Open(container, "closed");
        kept.AllowClose = false;

        // OnClosing returns false for kept, so it stays open and OnClosed is not called.
        container.RemoveBaseChildForm(kept);
        closed.Close();

        Assert.Same(kept, Assert.Single(vm.Tabs!));
        Assert.Equal(0, kept.ClosedCount);
        Assert.Equal(1, closed.ClosedCount);
        Assert.False(container.IsExist(closed.ID));
    }

    [AvaloniaFact]
    public void RemoveAllExcept_keeps_the_given_document()
    {
        var (vm, container) = NewContainer();
        var a = Open(container, "a");
        var b = Open(container, "b");
        var c = Open(container, "c");

        // a and c each go through OnClosed once; b is left untouched.
        container.RemoveAllExcept(b);

        Assert.Same(b, Assert.Single(vm.Tabs!));
        Assert.Equal((1, 1), (a.ClosedCount, c.ClosedCount));
    }

    [AvaloniaFact]
    public void Closing_a_tab_in_the_dock_runs_the_document_close_steps()
    {
        var (vm, container) = NewContainer();
        var doc = Open(container, "doc");

        // Closing through the dock factory instead of the container still calls OnClosed and drops
        // the tab.
        vm.Layout!.Factory!.CloseDockable(doc);

        Assert.Empty(vm.Tabs!);
        Assert.Equal(1, doc.ClosedCount);
    }

    [AvaloniaFact]
    public void A_document_shows_one_cached_view_of_its_registered_type()
    {
        var containerView = new AvaDockContainerView();
        var vm = (AvaDockContainerViewModel)containerView.DataContext!;
        IDockContainer container = vm;
        var templates = containerView.DataTemplates;
        vm.ViewTemplates.Add(typeof(TestDocument), typeof(TestDocumentView));
        // Turns the registered document-to-view type pair into the single data template asserted
        // below.
        vm.InitDataTemplates();
        var doc = Open(container, "doc");

        var template = Assert.Single(templates);
        Assert.True(template.Match(doc));
        var view = Assert.IsType<TestDocumentView>(template.Build(doc));

        // A second Build for the same document returns the cached view, so InitUI ran only once.
        Assert.Same(view, template.Build(doc));
        Assert.Same(doc, view.DataContext);
        Assert.Equal(1, view.InitCount);
    }

    [AvaloniaFact]
    public void Document_property_changes_reach_property_changed_listeners()
    {
        var doc = new TestDocument();
        var changed = new List<string?>();
        ((INotifyPropertyChanged)doc).PropertyChanged += (_, e) => changed.Add(e.PropertyName);
        var readOnly = new List<bool>();
        doc.WhenAnyValue(d => d.IsReadOnly).Subscribe(readOnly.Add);

        doc.IsReadOnly = true;
        doc.Title = "t";

        Assert.Equal(new[] { nameof(BaseChildViewModel.IsReadOnly), nameof(BaseChildViewModel.Title) }, changed);
        // WhenAnyValue emits the current value false first, then true after the change.
        Assert.Equal(new[] { false, true }, readOnly);
    }
}
