/*
 * Shows the differences between two projects inside a dock container, and acts as the compare
 * controller's handler for opening and finding tabs. Init registers this instance with
 * CompareController and, for an AvaDockContainerViewModel, adds the view mappings. It then builds
 * the difference list tab from its own data and collects the ids of every changed item. OpenForm
 * reuses or creates a diagram-comparison tab keyed by data item id and gives it the shared id
 * list. FindForm activates a difference tab by ID. Init must run first, because both the
 * controller registration and _ids are set up there.
 */
using System.Collections.Generic;
using System.Linq;

using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI;
using MelveRel.AppFrame.UI.Interface;
using MelveRel.AppFrame.UI.UniDock;
using MelveRel.DiagramMap.Core;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Views;

using ReactiveUI;

using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Interface.Compare;
using GARVELIO.MelveRel.Property;
using GARVELIO.MelveRel.Property.ViewModels;
using GARVELIO.MelveRel.Property.Views;
using GARVELIO.MelveRel.UI.DiagramModeling;
using GARVELIO.MelveRel.UI.ProjectMerge.ViewModels;
using GARVELIO.MelveRel.UI.ViewModels;
using GARVELIO.MelveRel.UI.Views;

namespace GARVELIO.MelveRel.UI.CompareProjects.ViewModels
{
    public class CompareDifferenceViewerViewModel : ViewModelBase,ICompareOperate
    {
        public IDockContainer TabContainer { get; set; }

        public List<DifferentNodeEntity> DataSource { get; set; }

        public List<DifferentNodeEntity> Entities { get; set; }
        public DifferenceView DifferenceView { get; set; }
        public List<DataDifferenceProperty> Properties { get; set; }
        public ICurrentService CurrentService { get; set; }
        public ICurrentService BaseService { get; set; }

        /// <summary>
        /// Reads through UcProjectMergeViewModel, so that property must be set before this is read.
        /// </summary>
        public List<DifferentNodeEntity> TreeResult => UcProjectMergeViewModel.MergeResult;

        private UcProjectMergeViewModel _ucProjectMergeViewModel;
        public UcProjectMergeViewModel UcProjectMergeViewModel
        {
            get => _ucProjectMergeViewModel;
            set => this.RaiseAndSetIfChanged(ref _ucProjectMergeViewModel, value);
        }


        public void Init()
        {
            // Assigning replaces any earlier handler, so controller calls such as FindForm from a
            // map tab's double-click reach the most recently initialized viewer.
            CompareController.Instance().CompareOperate = this;
            // Other container types get no template registration here.
            if(TabContainer is AvaDockContainerViewModel avaDockContainerViewModel)
            {
                avaDockContainerViewModel.ViewTemplates.Add(typeof(ModelingDesignViewModel), typeof(ModelingDesignView));
                avaDockContainerViewModel.ViewTemplates.Add(typeof(WelcomeViewModel), typeof(WelcomeView));
                avaDockContainerViewModel.ViewTemplates.Add(typeof(UcDifferenceViewModel), typeof(Views.UcDifferenceView));
                avaDockContainerViewModel.ViewTemplates.Add(typeof(UcDifferenceMapViewModel), typeof(Views.UcDifferenceMapView));
                
                // Runs after the four mappings are added so the generated data templates include
                // them.
                avaDockContainerViewModel.InitDataTemplates();
            }

            UcDifferenceViewModel ucDifferenceViewModel = new UcDifferenceViewModel();
            ucDifferenceViewModel.DataSource = this.DataSource;
            ucDifferenceViewModel.Entities=this.Entities;
            ucDifferenceViewModel.DifferenceView = this.DifferenceView;
            ucDifferenceViewModel.Properties = this.Properties;
            ucDifferenceViewModel.CurrentService = CurrentService;
            ucDifferenceViewModel.BaseService = BaseService;
            // Called only after every input property is assigned, since InitUI works from them.
            ucDifferenceViewModel.InitUI();
            // Ids from added, modified and deleted items, in that order and with duplicates kept;
            // for example 2 adds, 1 modify and 0 deletes give 3 ids. DifferenceView must be
            // non-null.
            _ids= new List<string>();
            _ids.AddRange(DifferenceView.AddItems.Select(o => o.Id));
            _ids.AddRange(DifferenceView.ModifyItems.Select(o => o.Id));
            _ids.AddRange(DifferenceView.DeleteItems.Select(o => o.Id));
            // Added after _ids is filled, so the list is ready before any tab can call back
            // through OpenForm.
            TabContainer.AddBaseChildForm(ucDifferenceViewModel, "", true);
        }

        List<string> _ids;

        void ICompareOperate.OpenForm(DataItem dataItem, List<ElementItem> baseItems, List<ElementItem> currentItems)
        {
            // List.Find returns null when no open map tab has this id, which selects the create
            // branch; a match is shown again instead of opening a duplicate.
            var child = (UcDifferenceMapViewModel)TabContainer.FindAllBaseChildForm(typeof(UcDifferenceMapViewModel)).Find(o => o.ID==dataItem.Id);
            if(child is null)
            {
                var mapViewmodel = (UcDifferenceMapViewModel)TabContainer.CreateNew( typeof(UcDifferenceMapViewModel));
                
                if (mapViewmodel!=null)
                {
                    mapViewmodel.CurrentItems = currentItems;
                    mapViewmodel.BaseItems = baseItems;
                    
                    mapViewmodel.BaseService = BaseService;
                    mapViewmodel.CurrentService = CurrentService;
                    // Every map tab gets this same list object, which its double-click handler
                    // checks to decide whether an element is a changed item.
                    mapViewmodel.DataIDs = _ids;
                    // Sets the tab's ID to dataItem.Id, which is the key the lookup above matches
                    // on.
                    mapViewmodel.InitData(dataItem, false);
                    mapViewmodel.ShowMe("", true);
                }
                
            }
            else
            {
                child.ShowMe("", true);
            }
        }

        void ICompareOperate.FindForm(string id)
        {
            // The null-conditional skips the search if the container returns no list.
            var child = TabContainer.FindAllBaseChildForm(typeof(UcDifferenceViewModel))?.Find(o => o.ID == id);
            if (child != null)
            {
                TabContainer.ActivatedChildForm(child, false);
            }
        }
    }
}
