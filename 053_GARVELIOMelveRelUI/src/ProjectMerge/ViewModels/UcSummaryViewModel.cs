/*
 * Supplies the texts and brushes for a single-column summary of one DifferenceView.
 * UcProjectMergeViewModel fills it when at most one side of the merge has changes. The labels
 * start as bare captions, and InitData replaces all four with counts through notifying setters.
 */
using Avalonia.Media;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.UI.CompareProjects;
using ReactiveUI;

namespace GARVELIO.MelveRel.UI.ProjectMerge.ViewModels
{
    public class UcSummaryViewModel : ViewModelBase
    {
        /// <summary>
        /// Captions shown without counts until InitData runs.
        /// </summary>
        private string _summaryText = "差异";
        private string _summaryAddText = "新增";
        private string _summaryDeleteText = "删除";
        private string _summaryModifyText = "修改";

        /// <summary>
        /// Same RGB values as the two-column summary so both panels colour changes alike; each
        /// instance creates its own brushes.
        /// </summary>
        private IBrush _addColor = new SolidColorBrush(Color.FromRgb(197, 225, 165));
        private IBrush _deleteColor = new SolidColorBrush(Color.FromRgb(255, 205, 210));
        private IBrush _modifyColor = new SolidColorBrush(Color.FromRgb(187, 222, 251));


        public string SummaryText
        {
            get => _summaryText;
            set => this.RaiseAndSetIfChanged(ref _summaryText, value);
        }

        public string SummaryAddText
        {
            get => _summaryAddText;
            set => this.RaiseAndSetIfChanged(ref _summaryAddText, value);
        }

        public string SummaryDeleteText
        {
            get => _summaryDeleteText;
            set => this.RaiseAndSetIfChanged(ref _summaryDeleteText, value);
        }

        public string SummaryModifyText
        {
            get => _summaryModifyText;
            set => this.RaiseAndSetIfChanged(ref _summaryModifyText, value);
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

        public UcSummaryViewModel()
        {
        }

        public void InitData(DifferenceView differenceView)
        {
            // The heading is the sum of the three list counts, e.g. 0 adds, 4 deletes and 1 modify
            // give "差异(5)", "新增(0)", "删除(4)" and "修改(1)". A view with no changes shows zero in all
            // four labels; the view and its lists must be non-null.
            SummaryText = $"差异({differenceView.AddItems.Count + differenceView.DeleteItems.Count + differenceView.ModifyItems.Count})";
            SummaryAddText = $"新增({differenceView.AddItems.Count})";
            SummaryDeleteText = $"删除({differenceView.DeleteItems.Count})";
            SummaryModifyText = $"修改({differenceView.ModifyItems.Count})";
        }
    }
}
