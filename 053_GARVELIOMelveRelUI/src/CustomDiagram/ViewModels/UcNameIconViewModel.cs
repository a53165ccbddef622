/*
 * Backs the name-and-icon step of the custom diagram wizard. The file commands ask the file
 * service for a png or svg path, store a non-empty path in the matching URL property and report it
 * through ChangedImageEvent, whose flag is true for the low-resolution png. Setting either URL
 * reloads its preview bitmap and refreshes the matching delete flag, and the delete commands clear
 * the preview the same way by setting the URL to empty. Delete buttons show only when icon changes
 * are allowed and a path is present.
 */
using System;
using System.IO;
using System.Reactive;
using Avalonia.Media.Imaging;
using ReactiveUI;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface;
using ViewModelBase = MelveRel.AppFrame.UI.ViewModels.ViewModelBase;

namespace GARVELIO.MelveRel.UI.CustomDiagram.ViewModels
{
    /// <summary>
    /// 自定义图表向导“名称和图标”一步：名称、基本图类型、缩写、类别、低/高分辨率图标
    /// </summary>
    public class UcNameIconViewModel : ViewModelBase
    {
        /// <summary>
        /// 选了新图标文件：文件路径，是否低分辨率（png）
        /// </summary>
        public event Action<string, bool> ChangedImageEvent;

        public UcNameIconViewModel()
        {
            // A null or empty path from the file dialog leaves the current icon alone and raises
            // no event.
            LowerPicFileCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                string path = await CommonServiceProvider.GetService<IFileOperateService>().OpenFileAsync("选择低分辨率图标", "png|*.png");
                if (!string.IsNullOrEmpty(path))
                {
                    LowerPicURL = path;
                    // The event fires after the URL setter has run, so listeners already see the
                    // new path and the refreshed preview.
                    ChangedImageEvent?.Invoke(path, true);
                }
            });
            HighPicFileCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                string path = await CommonServiceProvider.GetService<IFileOperateService>().OpenFileAsync("选择高分辨率图标", "svg|*.svg");
                if (!string.IsNullOrEmpty(path))
                {
                    HighPicURL = path;
                    ChangedImageEvent?.Invoke(path, false);
                }
            });
            // Deleting raises no ChangedImageEvent; listeners learn of it only through property
            // change notices.
            LowerPicDeleteCommand = ReactiveCommand.Create(() => { LowerPicURL = string.Empty; });
            HighPicDeleteCommand = ReactiveCommand.Create(() => { HighPicURL = string.Empty; });
        }

        public ReactiveCommand<Unit, Unit> LowerPicFileCommand { get; }
        public ReactiveCommand<Unit, Unit> LowerPicDeleteCommand { get; }
        public ReactiveCommand<Unit, Unit> HighPicFileCommand { get; }
        public ReactiveCommand<Unit, Unit> HighPicDeleteCommand { get; }

        private string _customName = string.Empty;
        public string CustomName
        {
            get => _customName;
            set => this.RaiseAndSetIfChanged(ref _customName, value);
        }

        private string _baseDiagramType;
        /// <summary>
        /// UMLDiagramType 的名称
        /// </summary>
        public string BaseDiagramType
        {
            get => _baseDiagramType;
            set => this.RaiseAndSetIfChanged(ref _baseDiagramType, value);
        }

        private string _abbreviation = string.Empty;
        public string Abbreviation
        {
            get => _abbreviation;
            set => this.RaiseAndSetIfChanged(ref _abbreviation, value);
        }

        private string _category = string.Empty;
        public string Category
        {
            get => _category;
            set => this.RaiseAndSetIfChanged(ref _category, value);
        }

        private bool _isVisibleBaseType = true;
        public bool IsVisibleBaseType
        {
            get => _isVisibleBaseType;
            set => this.RaiseAndSetIfChanged(ref _isVisibleBaseType, value);
        }

        private bool _isChangeDiagramPic = true;
        /// <summary>
        /// 能否更换图标（编辑已有图表时不能）
        /// </summary>
        public bool IsChangeDiagramPic
        {
            get => _isChangeDiagramPic;
            set
            {
                this.RaiseAndSetIfChanged(ref _isChangeDiagramPic, value);
                // Both delete flags are computed from this value, so their notices have to be
                // raised here by hand.
                this.RaisePropertyChanged(nameof(IsLowerPicDelete));
                this.RaisePropertyChanged(nameof(IsHighPicDelete));
            }
        }

        private string _lowerPicURL = string.Empty;
        /// <summary>
        /// 低分辨率图标（png）
        /// </summary>
        public string LowerPicURL
        {
            get => _lowerPicURL;
            set
            {
                this.RaiseAndSetIfChanged(ref _lowerPicURL, value);
                // Runs after RaiseAndSetIfChanged whatever its outcome, so the preview is reloaded
                // from disk even when the same path is set again.
                PngBitmap = LoadBitmap(value);
                this.RaisePropertyChanged(nameof(IsLowerPicDelete));
            }
        }

        private string _highPicURL = string.Empty;
        /// <summary>
        /// 高分辨率图标（svg）
        /// </summary>
        public string HighPicURL
        {
            get => _highPicURL;
            set
            {
                this.RaiseAndSetIfChanged(ref _highPicURL, value);
                // LoadBitmap skips .svg files, so a chosen svg always leaves SvgBitMap null; only
                // an existing non-svg file gives a preview here.
                SvgBitMap = LoadBitmap(value);
                this.RaisePropertyChanged(nameof(IsHighPicDelete));
            }
        }

        public bool IsLowerPicDelete => IsChangeDiagramPic && !string.IsNullOrEmpty(LowerPicURL);

        public bool IsHighPicDelete => IsChangeDiagramPic && !string.IsNullOrEmpty(HighPicURL);

        private Bitmap _pngBitmap;
        public Bitmap PngBitmap
        {
            get => _pngBitmap;
            set => this.RaiseAndSetIfChanged(ref _pngBitmap, value);
        }

        private Bitmap _svgBitMap;
        public Bitmap SvgBitMap
        {
            get => _svgBitMap;
            set => this.RaiseAndSetIfChanged(ref _svgBitMap, value);
        }

        /// <summary>
        /// 按图表种类填入默认类别
        /// </summary>
        public void InitData(CustomDiagramType diagramType)
        {
            // Matrix and RelationMap get their own categories, and Table or any other value falls
            // to the table category.
            Category = diagramType switch
            {
                CustomDiagramType.Matrix => "自定义矩阵",
                CustomDiagramType.RelationMap => "自定义关系图",
                _ => "自定义表格"
            };
        }

        /// <summary>
        /// 只有位图文件能直接显示；svg 或资源名不在磁盘上时不显示预览
        /// </summary>
        private static Bitmap LoadBitmap(string path)
        {
            // Checks run in order (empty path, missing file, then the .svg extension in any letter
            // case), so a path ending in ".SVG" gives null even when the file exists.
            if (string.IsNullOrEmpty(path) || !File.Exists(path) || path.EndsWith(".svg", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            try
            {
                // A file that exists but can't be read as a bitmap is caught and gives null, so
                // the URL setter does not throw.
                return new Bitmap(path);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
