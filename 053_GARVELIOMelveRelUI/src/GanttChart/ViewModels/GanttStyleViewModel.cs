/*
 * Backs a Gantt chart style dialog: it pairs a title view model with a style view model, fills the
 * title texts when constructed, and forwards style values into the style view model. InitData
 * copies the four given settings before calling BindData with the schema id, and SureClick hands
 * off to the style view model's GetData.
 */
using GARVELIO.MelveRel.PubControl.CreateWizard.CreateViewModel;
using Avalonia.Media;
using GARVELIO.MelveRel.PubControl.ViewModels;
using ReactiveUI;
using GARVELIO.MelveRel.Interface;

namespace GARVELIO.MelveRel.UI.GanttChart.ViewModels
{
   public class GanttStyleViewModel:ViewModelBase
    {
        private TitleViewModel titleViewModel =new TitleViewModel();
        /// <summary>
        /// 标题view
        /// </summary>
        public TitleViewModel TitleViewModel
        {
            get { return titleViewModel; }
            // Replacing the instance raises change notification, but the new instance does not get
            // the title texts that InitUI set on the first one.
            set { this.RaiseAndSetIfChanged(ref titleViewModel, value); }
        }

        private UcGanttStyleViewModel _UcStyleViewModel = new UcGanttStyleViewModel();
        /// <summary>
        /// 甘特图样式
        /// </summary>
        public UcGanttStyleViewModel UcStyleViewModel
        {
            get { return _UcStyleViewModel; }
            set { this.RaiseAndSetIfChanged(ref _UcStyleViewModel, value); }
        }

        public GanttStyleViewModel()
        {
            InitUI();
        }

        private void InitUI()
        {
            TitleViewModel.Title = "设置图属性";
          
            TitleViewModel.Description = "详细描述图的显示样式";
        }

        /// <summary>
        /// 初始化样式
        /// </summary>
        public void InitData(Color color, bool isShowLine, string labeling, bool showIcon, string schemaId)
        {
            UcStyleViewModel.BarColor = color;
            UcStyleViewModel.ShowHGridLine = isShowLine;
            UcStyleViewModel.BarsLabeling = labeling;
            UcStyleViewModel.ShowIcons = showIcon;
          
            // BindData runs only after the color, grid line, labeling and icon values are
            // assigned.
            UcStyleViewModel.BindData(schemaId);
        }

        /// <summary>
        /// 确定属性
        /// </summary>
        public void SureClick()
        {
            // Returns nothing here; whatever GetData produces stays inside UcStyleViewModel.
            UcStyleViewModel.GetData();
        }
    }
}
