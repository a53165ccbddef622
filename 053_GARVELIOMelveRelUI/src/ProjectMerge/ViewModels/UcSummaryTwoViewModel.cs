/*
 * Supplies the texts and brushes for a two-column summary that sets the source's differences from
 * the ancestor beside the target's. Until InitData runs, the labels hold bare captions with no
 * counts. InitData rewrites all eight labels with counts taken from two DifferenceView objects.
 * Each assignment goes through RaiseAndSetIfChanged, so the bound view refreshes only the labels
 * whose text actually changed.
 */
using Avalonia.Media;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.UI.CompareProjects;
using ReactiveUI;

namespace GARVELIO.MelveRel.UI.ProjectMerge.ViewModels
{
    public class UcSummaryTwoViewModel : ViewModelBase
    {
        /// <summary>
        /// Default captions for the source column: the total heading, then the add, delete and
        /// modify labels, shown without counts until InitData runs.
        /// </summary>
        private string _sourceSummaryText = "源与祖先的差异";
        private string _sourceSummaryAddText = "新增";
        private string _sourceSummaryDeleteText = "删除";
        private string _sourceSummaryModifyText = "修改";

        /// <summary>
        /// Same four captions for the target column, again without counts until InitData replaces
        /// them.
        /// </summary>
        private string _targetSummaryText = "目标与祖先的差异";
        private string _targetSummaryAddText = "新增";
        private string _targetSummaryDeleteText = "删除";
        private string _targetSummaryModifyText = "修改";

        /// <summary>
        /// One brush per kind of change. UcSummaryViewModel builds separate brushes with the same
        /// RGB values, so the two panels colour changes alike.
        /// </summary>
        private IBrush _addColor = new SolidColorBrush(Color.FromRgb(197, 225, 165));
        private IBrush _deleteColor = new SolidColorBrush(Color.FromRgb(255, 205, 210));
        private IBrush _modifyColor = new SolidColorBrush(Color.FromRgb(187, 222, 251));


        public string SourceSummaryText
        {
            get => _sourceSummaryText;
            set => this.RaiseAndSetIfChanged(ref _sourceSummaryText, value);
        }

        public string SourceSummaryAddText
        {
            get => _sourceSummaryAddText;
            set => this.RaiseAndSetIfChanged(ref _sourceSummaryAddText, value);
        }

        public string SourceSummaryDeleteText
        {
            get => _sourceSummaryDeleteText;
            set => this.RaiseAndSetIfChanged(ref _sourceSummaryDeleteText, value);
        }

        public string SourceSummaryModifyText
        {
            get => _sourceSummaryModifyText;
            set => this.RaiseAndSetIfChanged(ref _sourceSummaryModifyText, value);
        }

        public string TargetSummaryText
        {
            get => _targetSummaryText;
            set => this.RaiseAndSetIfChanged(ref _targetSummaryText, value);
        }

        public string TargetSummaryAddText
        {
            get => _targetSummaryAddText;
            set => this.RaiseAndSetIfChanged(ref _targetSummaryAddText, value);
        }

        public string TargetSummaryDeleteText
        {
            get => _targetSummaryDeleteText;
            set => this.RaiseAndSetIfChanged(ref _targetSummaryDeleteText, value);
        }

        public string TargetSummaryModifyText
        {
            get => _targetSummaryModifyText;
            set => this.RaiseAndSetIfChanged(ref _targetSummaryModifyText, value);
        }

        public IBrush AddColor
        {
            get => _addColor;
            set => this.RaiseAndSetIfChanged(ref _addColor, value);
        }

        public IBrush DeleteColor
        {
            get => _deleteColor;
            set => this.RaiseAndSetIfChanged(ref _deleteColor, value);
        }

        public IBrush ModifyColor
        {
            get => _modifyColor;
            set => this.RaiseAndSetIfChanged(ref _modifyColor, value);
        }

        public UcSummaryTwoViewModel()
        {

        }

        public void InitData(DifferenceView sourceView, DifferenceView targetView)
        {
            // The heading carries the sum of the three list counts, e.g. 2 adds, 1 delete and 3
            // modifies give "源与祖先的差异(6)", "新增(2)", "删除(1)" and "修改(3)"; both views and their lists
            // must be non-null.
            SourceSummaryText = $"源与祖先的差异({sourceView.AddItems.Count + sourceView.DeleteItems.Count + sourceView.ModifyItems.Count})";
            SourceSummaryAddText = $"新增({sourceView.AddItems.Count})";
            SourceSummaryDeleteText = $"删除({sourceView.DeleteItems.Count})";
            SourceSummaryModifyText = $"修改({sourceView.ModifyItems.Count})";

            // Same formula for the target side. UcProjectMergeViewModel calls InitData when both
            // sides have at least one change, so neither total is zero there.
            TargetSummaryText = $"目标与祖先的差异({targetView.AddItems.Count + targetView.DeleteItems.Count + targetView.ModifyItems.Count})";
            TargetSummaryAddText = $"新增({targetView.AddItems.Count})";
            TargetSummaryDeleteText = $"删除({targetView.DeleteItems.Count})";
            TargetSummaryModifyText = $"修改({targetView.ModifyItems.Count})";
        }
    }
}
