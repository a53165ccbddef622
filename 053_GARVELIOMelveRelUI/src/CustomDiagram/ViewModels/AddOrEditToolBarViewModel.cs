/*
 * Backs the dialog that edits a custom toolbar group's name and its two icons. Each icon is held
 * as a file name whose setter enables the matching delete button and loads a preview bitmap, after
 * any "svg" in the name is swapped for "png". The pick commands copy a chosen PNG into local
 * storage under the toolbar name, register it with the image resource service, store its file name
 * and raise ChangedImageEvent with the full copied path; the delete commands only clear the name.
 * InitDefaultData fills everything from an existing ToolBarGroup.
 */
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls;
using Avalonia.Media.Imaging;
using ReactiveUI;
using System;
using System.IO;
using System.Reactive;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.PubControl.ViewModels;
using System.Linq;
using GARVELIO.MelveRel.DataService;
using System.Collections.Generic;
using Avalonia;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.ResourceService;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.CommonClass;
namespace GARVELIO.MelveRel.UI.CustomDiagram.ViewModels
{
    /// <summary>
    /// Receives the full path of a newly copied icon; both pickers pass true for isImageAddlocal.
    /// </summary>
    public delegate void ChangedImageEventHandler(string images, bool isImageAddlocal);
    /// <summary>
    /// Ribbon 编辑码表类。
    /// </summary>
    public class AddOrEditToolBarViewModel : ViewModelBase
    {
        #region "绑定句柄"
        /// <summary>
        /// Raised only after a picked file exists and was copied. It is not raised on cancel, on a
        /// failed copy or on delete.
        /// </summary>
        public event ChangedImageEventHandler ChangedImageEvent;
        private TitleViewModel titleViewModel = new TitleViewModel();
        #endregion

        /// <summary>
        /// Ribbon 编辑码表类。
        /// </summary>
        public AddOrEditToolBarViewModel()
        {
            //初始化标题
            InitTitle();
            //初始化命令
            InitCommand();
        }
        /// <summary>
        /// 图标路径
        /// </summary>
        private string? lowerPicURL;
        public string? LowerPicURL
        {
            get { return this.lowerPicURL; }
            set
            {
                // The URL field itself raises no change notification; the view is refreshed
                // through IsLowerPicDelete and PngBitmap.
                this.lowerPicURL = value;
                this.IsLowerPicDelete = !string.IsNullOrEmpty(value);
                //替换上次格式svg文件路径为png路径
                string? pngurl = value?.Replace("svg", "png");
                Bitmap? bitmap = ProductImageService.Instance().GetImageByUrl(pngurl);
                this.PngBitmap = bitmap;
            }
        }

        private string? highPicURL;
        public string? HighPicURL
        {
            get { return this.highPicURL; }
            set
            {
                // Works like LowerPicURL, but the preview goes to SvgBitMap and the flag to
                // IsHighPicDelete.
                this.highPicURL = value;
                this.IsHighPicDelete = !string.IsNullOrEmpty(value);
                //替换上次格式svg文件路径为png路径
                string? pngurl = value?.Replace("svg", "png");
                Bitmap? bitmap = ProductImageService.Instance().GetImageByUrl(pngurl);
                this.SvgBitMap = bitmap;
            }
        }
        public TitleViewModel TitleViewModel
        {
            get { return this.titleViewModel; }
            set { this.RaiseAndSetIfChanged(ref this.titleViewModel, value); }
        }

        private string _ToolbarName;
        /// <summary>
        /// 控件栏名
        /// </summary>
        public string ToolbarName
        {
            get { return this._ToolbarName; }
            set { this.RaiseAndSetIfChanged(ref this._ToolbarName, value); }
        }

        private Bitmap _PngBitmap;
        /// <summary>
        /// png图片
        /// </summary>
        public Bitmap PngBitmap
        {
            get { return this._PngBitmap; }
            set { this.RaiseAndSetIfChanged(ref this._PngBitmap, value); }
        }

        private Bitmap _SvgBitMap;
        /// <summary>
        /// svg图片
        /// </summary>
        public Bitmap SvgBitMap
        {
            get { return this._SvgBitMap; }
            set { this.RaiseAndSetIfChanged(ref this._SvgBitMap, value); }
        }

        private bool _IsLowerPicDelete;
        /// <summary>
        /// 是否可以删除优化Png图片
        /// </summary>
        public bool IsLowerPicDelete
        {
            get { return this._IsLowerPicDelete; }
            set { this.RaiseAndSetIfChanged(ref this._IsLowerPicDelete, value); }
        }

        private bool _IsHighPicDelete;
        /// <summary>
        /// 是否可以删除高亮svg图片
        /// </summary>
        public bool IsHighPicDelete
        {
            get { return this._IsHighPicDelete; }
            set { this.RaiseAndSetIfChanged(ref this._IsHighPicDelete, value); }
        }

        /// <summary>
        /// Assigned once by InitCommand during construction.
        /// </summary>
        public ReactiveCommand<Unit, Unit> LowerPicDeleteCommand { get; set; }
        public ReactiveCommand<Unit, Unit> HighPicDeleteCommand { get; set; }


        public ReactiveCommand<Unit, Unit> LowerPicFileCommand { get; set; }
        public ReactiveCommand<Unit, Unit> HighPicFileCommand { get; set; }

        /// <summary>
        /// 初始化标题
        /// </summary>
        private void InitTitle()
        {
            try
            {
                this.TitleViewModel.Title = "编辑工具栏";
                this.TitleViewModel.Description = "编辑自定义工具栏名称、图标。";
                // If the bitmap can't be loaded, the title and description set above remain and
                // the error is only written to the console.
                this.TitleViewModel.Image = new Bitmap("Images/Assets/L_编辑控件栏.png");
            }
            catch (Exception ex)
            {
                Console.WriteLine("InitTitle()异常:" + ex.Message);
            }
        }
        /// <summary>
        /// 初始化command
        /// </summary>
        private void InitCommand()
        {
            LowerPicFileCommand = ReactiveCommand.Create(LowerPicFileSelect);
            HighPicFileCommand = ReactiveCommand.Create(HighPicFileSelect);
            LowerPicDeleteCommand = ReactiveCommand.Create(LowerPicDeleteData);
            HighPicDeleteCommand = ReactiveCommand.Create(HighPicDeleteData);
        }
        /// <summary>
        /// 初始化与'默认'数据
        /// </summary>
        public void InitDefaultData(ToolBarGroup group)
        {
            // A null group leaves the name and icons unset. ToolbarName is also the name the
            // pickers later pass to CopyImageToLocal.
            if (group != null)
            {
                this.ToolbarName = group?.Name;
                this.LowerPicURL = group?.Icon;
                this.HighPicURL = group?.SVGIcon;
            }
        }
        /// <summary>
        /// 优化png图标路径选取
        /// </summary>
        private async void LowerPicFileSelect()
        {
            // The method is async void, so the try wraps the awaited dialog too. Any exception,
            // including one after the await, is logged instead of escaping.
            try
            {
                var dialog = new OpenFileDialog();
                dialog.Title = "选择图标";
                dialog.Filters = new List<FileDialogFilter>()
                {
                     new FileDialogFilter()
                    {
                        Name =  "Image Files",
                        Extensions =  { "png" }
                    }
                };
                dialog.AllowMultiple = false;
                // The dialog's owner is the desktop main window; under any other application
                // lifetime, window is null.
                var window = (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
                var result = await dialog.ShowAsync(window);
                // A cancelled dialog yields no path, and File.Exists below also returns false for
                // a null path.
                if (result != null)
                {
                    string? path = result.FirstOrDefault();
                    // Only an existing file that CopyImageToLocal reports as copied goes on. The
                    // full copied path is registered with the image service and sent with
                    // ChangedImageEvent, while LowerPicURL gets just the file name.
                    if (File.Exists(path) && ProductImageService.Instance().CopyImageToLocal(path, this._ToolbarName, out string newpath))
                    {
                        //获得加载成功的文件名
                        var temp = newpath;
                        // Keeps only the part after the last backslash, so C:\icons\tb\a.png
                        // becomes a.png; a path without a backslash is used whole.
                        var index = newpath.LastIndexOf('\\');
                        if (index >= 0)
                        {
                            temp = temp.Substring(index + 1);
                        }
                        //添加文件到内存图片路径id缓存里面。
                        ((SingleApp.Instance().ResourceManager.ImageService as ImageFileResourceService))?.TryAddImage(newpath);
                        //更新版样式图片地址
                        this.LowerPicURL = temp;
                        //调用更新方法
                        ChangedImageEvent?.Invoke(newpath, true);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("ButtonLower_Click异常:" + ex.Message);
            }
        }
        /// <summary>
        /// 删除优化png图标地址
        /// </summary>
        private void LowerPicDeleteData()
        {
            //地址缓存字段里面清除缓存字段值就行，等点击确定的时候删除物理图片
            this.LowerPicURL = string.Empty;
        }
        /// <summary>
        /// 优化png图标选取高亮图标
        /// </summary>
        private async void HighPicFileSelect()
        {
            // Same flow as LowerPicFileSelect, but the file name goes to HighPicURL, which shows
            // it in SvgBitMap; the filter still accepts only PNG.
            try
            {
                var dialog = new OpenFileDialog();
                dialog.Title = "选择图标";
                dialog.Filters = new List<FileDialogFilter>()
                {
                     new FileDialogFilter()
                    {
                        Name =  "Image Files",
                        Extensions =  { "png" }
                    }
                };
                dialog.AllowMultiple = false;
                var window = (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
                var result = await dialog.ShowAsync(window);
                if (result != null)
                {
                    string? path = result.FirstOrDefault();
                    if (File.Exists(path) && ProductImageService.Instance().CopyImageToLocal(path, this._ToolbarName, out string newpath))
                    {
                        //获得加载成功的文件名
                        var temp = newpath;
                        var index = newpath.LastIndexOf('\\');
                        if (index >= 0)
                        {
                            temp = temp.Substring(index + 1);
                        }
                        //添加文件到内存图片路径id缓存里面。
                        ((SingleApp.Instance().ResourceManager.ImageService as ImageFileResourceService))?.TryAddImage(newpath);
                        //更新版样式图片地址
                        this.HighPicURL = temp;
                        //调用更新方法
                        ChangedImageEvent?.Invoke(newpath, true);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("ButtonLower_Click异常:" + ex.Message);
            }
        }
        /// <summary>
        /// 删除高亮png图标地址
        /// </summary>
        private void HighPicDeleteData()
        {
            //地址缓存字段里面清除缓存字段值就行，等点击确定的时候删除物理图片
            this.HighPicURL = string.Empty;
        }
    }
}
