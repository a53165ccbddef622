/*
 * Holds the state for the dialog that imports a MagicDraw model file: the title area, the model
 * file path and a flag for binding the save event, which starts on. The constructor fills the
 * title area once; any failure there is written to the console.
 */
using System;
using Avalonia;
using Avalonia.Media.Imaging;
using ReactiveUI;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.Interface;

namespace GARVELIO.MelveRel.PubControl.ViewModels
{
    /// <summary>
    /// MagicDraw工程导入VM
    /// </summary>
    public class ImportModelViewModel : ViewModelBase
    {
        #region Attribute Fields

        private string _MdzipFilePath;

        TitleViewModel titleViewModel = new TitleViewModel();

        #endregion


        #region Life Cycle

        public ImportModelViewModel()
        {
            InitUIData();

        }

        #endregion



        #region Auxiliary Properties

        /// <summary>
        /// 标题区VM
        /// </summary>
        public TitleViewModel TitleViewModel
        {
            get => titleViewModel;
            set => this.RaiseAndSetIfChanged(ref titleViewModel, value);
        }

        /// <summary>
        /// MagicDraw模型文件全路径
        /// </summary>
        public string MdzipFilePath
        {
            get => _MdzipFilePath;
            set => this.RaiseAndSetIfChanged(ref _MdzipFilePath, value);
        }

        /// <summary>
        /// Set to true both here and again in InitUIData, so a new instance always starts with the
        /// flag on.
        /// </summary>
        private bool _IsSaveQualera = true;
        /// <summary>
        /// 是否绑定保存该工程的事件
        /// </summary>
        public bool IsSaveQualera
        {
            get => _IsSaveQualera;
            set => this.RaiseAndSetIfChanged(ref _IsSaveQualera, value);
        }

        #endregion


        #region Work Methods
        private void InitUIData()
        {
            try
            {
                // The flag is set before the title so that it stays on even if loading the icon
                // below throws.
                IsSaveQualera = true;
                TitleViewModel.Title = "导入MagicDraw模型";
                TitleViewModel.Description = "将MagicDraw模型文件导入WRP MelveRel中打开，可保存为WRP MelveRel工程。";
                // If the icon file cannot be loaded, the title and description are already set and
                // only the image is missing.
                TitleViewModel.Image = new Avalonia.Media.Imaging.Bitmap("Images/Assets/L_导出Magicdraw.png");
            }
            catch (Exception exc)
            {
                Console.WriteLine("ImportModelViewModel.InitUIData()异常:" + exc.Message);
            }
        }
        #endregion

    }
}
