/*
 * Backs the merge result page. The caller first fills the source, target and ancestor inputs, then
 * InitUI hands them to the child tree and property view models, registers those two with the
 * CompareController singleton and fills one of two summary panels. MergeResult exposes the tree
 * view model's MergeList. InitCaption, InitUI and InitData all set the same page ID, caption and
 * icon.
 */
using System.Collections.Generic;
using Avalonia.Media;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;

using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface.ProjectMerge;
using GARVELIO.MelveRel.UI.CompareProjects;
using Avalonia.Media.Imaging;
using ReactiveUI;

namespace GARVELIO.MelveRel.UI.ProjectMerge.ViewModels
{
    public class UcProjectMergeViewModel : BaseChildViewModel
    {
        private UcProjectMergeTreeViewModel _projectMergeTreeViewModel;
        private UcProjectMergePropertyViewModel _projectMergePropertyViewModel;

        private UcSummaryViewModel _ucSummaryViewModel;
        private UcSummaryTwoViewModel _ucSummaryTwoViewModel;

        private bool _isVisible;
        private bool _isVisibleTwo;

        public List<DifferentNodeEntity> DataSource { get; set; }

        public List<DifferentNodeEntity> Entities { get; set; }

        public DifferenceView SourceView { get; set; }

        public DifferenceView TargetView { get; set; }

        public List<DataMergeProperty> Properties { get; set; }

        public ICurrentService SourceService { get; set; }

        public ICurrentService TargetService { get; set; }

        public ICurrentService AncestorService { get; set; }

        /// <summary>
        /// Read live from the tree view model, so it reflects the tree's merge list at the moment
        /// of reading and follows a reassigned ProjectMergeTreeViewModel.
        /// </summary>
        public List<DifferentNodeEntity> MergeResult => ProjectMergeTreeViewModel.MergeList;

        public UcProjectMergeTreeViewModel ProjectMergeTreeViewModel
        {
            get => _projectMergeTreeViewModel;
            set => this.RaiseAndSetIfChanged(ref _projectMergeTreeViewModel, value);
        }

        public UcProjectMergePropertyViewModel ProjectMergePropertyViewModel
        {
            get => _projectMergePropertyViewModel;
            set => this.RaiseAndSetIfChanged(ref _projectMergePropertyViewModel, value);
        }


        public UcSummaryViewModel UcSummaryViewModel
        {
            get => _ucSummaryViewModel;
            set => this.RaiseAndSetIfChanged(ref _ucSummaryViewModel, value);
        }

        public UcSummaryTwoViewModel UcSummaryTwoViewModel
        {
            get => _ucSummaryTwoViewModel;
            set => this.RaiseAndSetIfChanged(ref _ucSummaryTwoViewModel, value);
        }

        public bool IsVisible
        {
            get => _isVisible;
            set => this.RaiseAndSetIfChanged(ref _isVisible, value);
        }

        public bool IsVisibleTwo
        {
            get => _isVisibleTwo;
            set => this.RaiseAndSetIfChanged(ref _isVisibleTwo, value);
        }

        public UcProjectMergeViewModel()
        {
            // The children are created here so InitUI can assign into them without null checks.
            _projectMergeTreeViewModel = new UcProjectMergeTreeViewModel();
            _projectMergePropertyViewModel = new UcProjectMergePropertyViewModel();
            _ucSummaryViewModel = new UcSummaryViewModel();
            _ucSummaryTwoViewModel = new UcSummaryTwoViewModel();
        }

        /// <summary>
        /// 显示文本定义
        /// </summary>
        public void InitCaption()
        {
            ID = "UcProjectMerge";
            Caption = "合并结果";
            Image = new Bitmap("Images/Assets/初始页.png");
        }

        public void InitUI()
        {
            ID = "UcProjectMerge";
            Caption = "合并结果";
            Image = new Bitmap("Images/Assets/初始页.png");

            // Makes these two instances the ones held by the CompareController singleton; a later
            // InitUI on another instance replaces them.
            CompareController.Instance().MergePropertyOperate = ProjectMergePropertyViewModel;
            CompareController.Instance().CompareTreeOperate = ProjectMergeTreeViewModel;

            ProjectMergePropertyViewModel.SourceService = SourceService;
            ProjectMergePropertyViewModel.TargetService = TargetService;
            ProjectMergePropertyViewModel.AncestorService = AncestorService;

            // Every input must be assigned before InitData is called on the tree, which is why
            // InitData comes last in this block.
            ProjectMergeTreeViewModel.DataSource = DataSource;
            ProjectMergeTreeViewModel.Entities = Entities;
            ProjectMergeTreeViewModel.SourceView = SourceView;
            ProjectMergeTreeViewModel.TargetView = TargetView;
            ProjectMergeTreeViewModel.Properties = Properties;

            ProjectMergeTreeViewModel.AncestorService = AncestorService;

            ProjectMergeTreeViewModel.InitData();

            // Counts the changes on each side, e.g. a source with 2 adds, 0 deletes and 1 modify
            // gives 3. SourceView and TargetView and their three lists must be non-null before
            // InitUI.
            var source = SourceView.AddItems.Count + SourceView.DeleteItems.Count + SourceView.ModifyItems.Count;
            var target = TargetView.AddItems.Count + TargetView.DeleteItems.Count + TargetView.ModifyItems.Count;
            // Both sides changed selects the two-column summary. Otherwise the single summary is
            // used: source 3 and target 0 shows SourceView, and when both are 0 it shows
            // TargetView with all counts zero.
            if (source > 0 && target > 0)
            {
                IsVisibleTwo = true;
                UcSummaryTwoViewModel.InitData(SourceView, TargetView);
            }
            else
            {
                // Neither branch clears the other flag, so calling InitUI again with different
                // counts can leave both flags true.
                IsVisible = true;
                if (source == 0)
                    UcSummaryViewModel.InitData(TargetView);
                else
                    UcSummaryViewModel.InitData(SourceView);
            }
        }

        /// <summary>
        /// Ignores dataItem and readOnly; it only resets the page's ID, caption and icon.
        /// </summary>
        public override void InitData(DataItem dataItem, bool readOnly)
        {
            ID = "UcProjectMerge";
            Caption = "合并结果";
            Image = new Bitmap("Images/Assets/初始页.png");
        }
    }
}
