/*
 * Prepares the view model of a dialog for choosing which models to export to an xml file. The
 * constructor sets the title text and builds a MultiSelectionViewModel, switching off unspecified
 * entries before loading its data. IsExportRelationModel holds the relation-model export option
 * and starts as true.
 */
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.Modelib.Common;
using Newtonsoft.Json;
using ReactiveUI;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface;
using ViewModelBase = GARVELIO.MelveRel.Interface.ViewModelBase;
using GARVELIO.MelveRel.PubControl.ViewModels;

namespace GARVELIO.MelveRel.UI.ViewModels
{
    public class ExportSelectPartialModelViewModel : ViewModelBase
    {
        /// <summary>
        /// 多选viewmodel
        /// </summary>
        private MultiSelectionViewModel _MultiSelectedViewModel;
        private TitleViewModel _TitleViewModel = new TitleViewModel();
        /// <summary>
        /// The relation-model option starts as true and changes only through the
        /// IsExportRelationModel setter.
        /// </summary>
        private bool _isExportRelationModel = true;

        public ExportSelectPartialModelViewModel()
        {
            InitData();
        }

        public TitleViewModel TitleViewModel
        {
            get => _TitleViewModel;
            set => this.RaiseAndSetIfChanged(ref _TitleViewModel, value);
        }

        /// <summary>
        /// 多选viewmodel
        /// </summary>
        public MultiSelectionViewModel MultiSelectedViewModel
        {
            get => _MultiSelectedViewModel;
            set => this.RaiseAndSetIfChanged(ref _MultiSelectedViewModel, value);
        }

        /// <summary>
        /// 同步关系模型
        /// </summary>
        public bool IsExportRelationModel
        {
            get => _isExportRelationModel;
            set => this.RaiseAndSetIfChanged(ref _isExportRelationModel, value);
        }

        /// <summary>
        /// 初始化数据
        /// </summary>
        private void InitData()
        {
            // Runs once from the constructor; the title is set before the selection list is built.
            InitTitleInfo();
            InitMultiSelectedViewModel();
        }

        /// <summary>
        /// 初始化标题信息
        /// </summary>
        private void InitTitleInfo()
        {
            TitleViewModel.Title = "选择导出模型";
            TitleViewModel.Description = "在模型数据列表中，选择需要导出的模型添加到右侧列表，设置导出选项后点击确定按钮可以导出选择模型到xml文件中。";
        }

        /// <summary>
        /// 初始化模型数据源
        /// </summary>
        private void InitMultiSelectedViewModel()
        {
            // Assigns the field directly, so no change notification is raised; this happens during
            // construction, before any view can bind.
            _MultiSelectedViewModel = new MultiSelectionViewModel();
            // IncludeUnspecified is set before LoadData so the flag is already in place when the
            // data is loaded.
            _MultiSelectedViewModel.SingleSelectionVM.IncludeUnspecified = false;
            _MultiSelectedViewModel.LoadData();
        }
    }
}
