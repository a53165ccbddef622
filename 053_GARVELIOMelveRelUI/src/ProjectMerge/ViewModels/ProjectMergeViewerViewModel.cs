/*
 * Hosts a project merge session inside a dock container. Init registers view templates, copies the
 * comparison inputs into one UcProjectMergeViewModel, registers this instance with the compare
 * controller, and opens the merge view as a tab. DataSource, Entities, both difference views,
 * Properties and the services must be set before Init is called. Afterwards the controller calls
 * back through ICompareOperate to open difference map tabs for single items, or to focus merge
 * tabs.
 */
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI;
using MelveRel.AppFrame.UI.UniDock;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.UI.CompareProjects;
using GARVELIO.MelveRel.UI.DiagramModeling;
using GARVELIO.MelveRel.UI.ProjectMerge.Views;
using GARVELIO.MelveRel.UI.ViewModels;
using GARVELIO.MelveRel.UI.Views;
using ReactiveUI;
using System.Collections.Generic;
using System.Linq;
using GARVELIO.MelveRel.Interface.Compare;

namespace GARVELIO.MelveRel.UI.ProjectMerge.ViewModels;

public class ProjectMergeViewerViewModel : ViewModelBase, ICompareOperate
{
    /// <summary>
    /// Ids of the source side's added, modified and deleted items, gathered in Init. The same list
    /// instance is handed to every difference map tab opened later.
    /// </summary>
    private List<string> _ids;
    private UcProjectMergeViewModel _ucProjectMergeViewModel;
    public IDockContainer TabContainer { get; set; }
    public List<DifferentNodeEntity> DataSource { get; set; }
    public List<DifferentNodeEntity> Entities { get; set; }
    public DifferenceView SourceView { get; set; }

    public DifferenceView TargetView { get; set; }


    public List<DataMergeProperty> Properties { get; set; }

    public ICurrentService SourceService { get; set; }

    public ICurrentService TargetService { get; set; }

    public ICurrentService AncestorService { get; set; }

    /// <summary>
    /// Read live from the child view model, so it reflects the current merge state rather than a
    /// snapshot.
    /// </summary>
    public List<DifferentNodeEntity> TreeResult => UcProjectMergeViewModel.MergeResult;

    public UcProjectMergeViewModel UcProjectMergeViewModel
    {
        get => _ucProjectMergeViewModel;
        set => this.RaiseAndSetIfChanged(ref _ucProjectMergeViewModel, value);
    }

    public ProjectMergeViewerViewModel()
    {
        UcProjectMergeViewModel = new UcProjectMergeViewModel();
    }

    public void Init()
    {
        // Templates are registered only when the container is an AvaDockContainerViewModel; other
        // container types get none here.
        if (TabContainer is AvaDockContainerViewModel containerViewModel)
        {
            containerViewModel.ViewTemplates.Add(typeof(ModelingDesignViewModel), typeof(ModelingDesignView));
            containerViewModel.ViewTemplates.Add(typeof(WelcomeViewModel), typeof(WelcomeView));
            containerViewModel.ViewTemplates.Add(typeof(UcProjectMergeViewModel), typeof(UcProjectMergeView));
            containerViewModel.ViewTemplates.Add(typeof(UcMergeDifferenceMapViewModel), typeof(UcMergeDifferenceMapView));
            containerViewModel.InitDataTemplates();
        }

        // Routes the controller's OpenForm and FindForm callbacks to this instance, replacing any
        // operator registered before.
        DataService.CompareController.Instance().CompareOperate = this;
        UcProjectMergeViewModel.DataSource = DataSource;
        UcProjectMergeViewModel.Entities = Entities;
        UcProjectMergeViewModel.SourceView = SourceView;
        UcProjectMergeViewModel.TargetView = TargetView;
        UcProjectMergeViewModel.Properties = Properties;
        UcProjectMergeViewModel.SourceService = SourceService;
        UcProjectMergeViewModel.TargetService = TargetService;
        UcProjectMergeViewModel.AncestorService = AncestorService;
        UcProjectMergeViewModel.InitCaption();

        _ids = new List<string>();

        // SourceView and its three item lists must be non-null here. An id that appears in more
        // than one list is added once per list.
        _ids.AddRange(SourceView.AddItems.Select(o => o.Id));
        _ids.AddRange(SourceView.ModifyItems.Select(o => o.Id));
        _ids.AddRange(SourceView.DeleteItems.Select(o => o.Id));
        

        TabContainer.AddBaseChildForm(UcProjectMergeViewModel, "", true);
    }

    void ICompareOperate.OpenForm(DataItem dataItem, List<ElementItem> baseItems, List<ElementItem> currentItems)
    {
        // A difference map tab whose ID equals the item's id is reused, so repeated requests focus
        // that tab instead of opening a duplicate.
        var tempForm =
            (UcMergeDifferenceMapViewModel)
            TabContainer.FindAllBaseChildForm(typeof(UcMergeDifferenceMapViewModel))
                .Find(o => o.ID == dataItem.Id);
        if (tempForm == null)
        {
            // CreateNew may return null, in which case nothing is shown.
            tempForm = (UcMergeDifferenceMapViewModel)TabContainer.CreateNew(typeof(UcMergeDifferenceMapViewModel));
            if (tempForm != null)
            {
                tempForm.CurrentItems = currentItems;
                tempForm.BaseItems = baseItems;
                // The target is the base side and the source is the current side, matching the
                // baseItems and currentItems arguments.
                tempForm.BaseService = TargetService;
                tempForm.CurrentService = SourceService;
                tempForm.DataIDs = _ids;
                tempForm.InitData(dataItem, false);
                tempForm.ShowMe("", true);
            }
        }
        else
        {
            tempForm.ShowMe("", true);
        }
    }

    void ICompareOperate.FindForm(string id)
    {
        // Only merge-view tabs are searched, not difference map tabs. The first tab whose ID
        // matches is activated; with no match, focus stays unchanged.
        var forms = TabContainer.FindAllBaseChildForm(typeof(UcProjectMergeViewModel));
        if (forms != null)
        {
            var tempForm = forms.Find(o => o.ID == id);
            if (tempForm != null)
            {
                TabContainer.ActivatedChildForm(tempForm, false);
            }
        }
    }
}
