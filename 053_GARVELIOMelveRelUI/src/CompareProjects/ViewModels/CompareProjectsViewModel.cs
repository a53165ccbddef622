/*
 * Holds the state behind the project comparison page: a title panel model and the path of the
 * project to compare. The constructor creates the title model. InitData, which must be called
 * afterwards, fills in its text and image and preloads ComparePath from the data storage service.
 */
using System.Resources;

using Avalonia.Media.Imaging;
using Avalonia.Platform;

using MelveRel.AppFrame.Interface;

using ReactiveUI;

using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Language;
using GARVELIO.MelveRel.PubControl;
using GARVELIO.MelveRel.PubControl.ViewModels;

namespace GARVELIO.MelveRel.UI.CompareProjects.ViewModels
{
    public class CompareProjectsViewModel : ViewModelBase
    {
        #region 构造函数
        /// <summary>
        /// 构造函数
        /// </summary>
        public CompareProjectsViewModel()
        {
            
            titleViewModel = new TitleViewModel();
        }
        #endregion

        #region 绑定属性
       
        private TitleViewModel titleViewModel;
        public TitleViewModel TitleViewModel
        {
            get => titleViewModel;
            set => this.RaiseAndSetIfChanged(ref titleViewModel, value);
        }

        /// <summary>
        /// 工程路径
        /// </summary>
        public string BathPath { get; set; }


        /// <summary>
        /// Backing field for ComparePath; the setter raises change notification only when the value
        /// actually differs.
        /// </summary>
        private string _comparePath;

        /// <summary>
        /// 对比工程路径
        /// </summary>
        public string ComparePath
        {
            get => _comparePath;
            set => this.RaiseAndSetIfChanged(ref _comparePath, value);
        }

       
        #endregion

        #region 方法
        public void InitData()
        {
            InitTitleViewModel();
            // Because ComparePath notifies on change, bound views update once the stored path is
            // loaded here.
            ComparePath = DataStorageService.Instance().ModzipPath;
        }

        private void InitTitleViewModel()
        {
            // The title and description are fixed literal strings written onto the title model
            // that the constructor created.
            titleViewModel.Title = "工程对比";
            titleViewModel.Description = "选择两个工程文件，进行模型元素对比，生成对比结果和对比报告。";
            // The bitmap is loaded from a relative file path, so the image file must be reachable
            // from the process's working directory.
            titleViewModel.Image = new Bitmap("Images/Assets/L_工程对比.png");
        }
        #endregion


    }
}
