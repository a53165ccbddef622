/*
 * Builds the compare result page. InitUI copies the compare inputs into the tree child view model
 * and the two project services into the property child view model. It registers both children with
 * the controller returned by CompareController.Instance(), starts the tree's data load and formats
 * the summary counts. Callers must set DataSource, Entities, DifferenceView, Properties,
 * CurrentService and BaseService before InitUI, because the values are copied once and not tracked
 * afterwards.
 */
using System.Collections.Generic;
using Avalonia.Media;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface.Compare;
using ReactiveUI;

namespace GARVELIO.MelveRel.UI.CompareProjects.ViewModels
{
    /// <summary>
    /// 对比结果页：左侧对比树与差异统计，右侧选中数据项的属性对比；树和属性表登记为对比控制器的当前处理者。
    /// </summary>
    public class UcDifferenceViewModel : BaseChildViewModel
    {
        private string _summaryText;
        private string _summaryAddText;
        private string _summaryDeleteText;
        private string _summaryModifyText;

        public List<DifferentNodeEntity> DataSource { get; set; }

        public List<DifferentNodeEntity> Entities { get; set; }

        public DifferenceView DifferenceView { get; set; }

        public List<DataDifferenceProperty> Properties { get; set; }

        public ICurrentService CurrentService { get; set; }

        public ICurrentService BaseService { get; set; }

        public UcDifferenceTreeViewModel UcDifferenceTreeViewModel { get; } = new UcDifferenceTreeViewModel();

        public UcDifferencePropertyViewModel UcDifferencePropertyViewModel { get; } = new UcDifferencePropertyViewModel();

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

        /// <summary>
        /// 统计栏的底色与对比树节点的底色一致
        /// </summary>
        public IBrush AddColor => Brushes.LightGreen;

        public IBrush DeleteColor => Brushes.LightPink;

        public IBrush ModifyColor => Brushes.LightYellow;

        /// <summary>
        /// 数据源、差异、变更属性和两个服务都赋值后调用
        /// </summary>
        public void InitUI()
        {
            ID = "UcDifference";
            Caption = "对比结果";

            // These assignments overwrite whatever handlers the controller held before, so the
            // most recent page to run InitUI receives the tree and property operations.
            CompareController.Instance().ComparePropertyOperate = UcDifferencePropertyViewModel;
            CompareController.Instance().CompareTreeOperate = UcDifferenceTreeViewModel;

            UcDifferencePropertyViewModel.CurrentService = CurrentService;
            UcDifferencePropertyViewModel.BaseService = BaseService;

            UcDifferenceTreeViewModel.DataSource = DataSource;
            UcDifferenceTreeViewModel.Entities = Entities;
            UcDifferenceTreeViewModel.DifferenceView = DifferenceView;
            UcDifferenceTreeViewModel.Properties = Properties;
            UcDifferenceTreeViewModel.InitData();

            // DifferenceView must be set here or this line throws. The total adds the three lists:
            // for example 2 added, 1 deleted and 3 modified give 差异(6).
            SummaryText = $"差异({DifferenceView.AddItems.Count + DifferenceView.DeleteItems.Count + DifferenceView.ModifyItems.Count})";
            SummaryAddText = $"新增({DifferenceView.AddItems.Count})";
            SummaryDeleteText = $"删除({DifferenceView.DeleteItems.Count})";
            SummaryModifyText = $"修改({DifferenceView.ModifyItems.Count})";
        }

        /// <summary>
        /// Only sets the page identity. The dataItem and readOnly arguments are ignored, and this
        /// page gets its data through InitUI.
        /// </summary>
        public override void InitData(DataItem dataItem, bool readOnly)
        {
            ID = "UcDifference";
            Caption = "对比结果";
        }
    }
}
