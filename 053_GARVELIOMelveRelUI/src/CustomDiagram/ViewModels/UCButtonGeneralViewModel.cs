/*
 * Backs a diagram-button editor panel in Avalonia with ReactiveUI: the user picks a model element
 * type and two icon images, a lower and a high one. InitComboBoxData loads a map from display key
 * to meta class id, and its sorted keys fill the combo box. Choosing a key through
 * SelectedButtonModelData or ButtonModelElementType looks up the meta class and applies its
 * default icons unless a custom icon was chosen. It then raises ModelElementTypeSeleced. Each icon
 * URL setter loads a bitmap through ProductImageService and toggles the matching delete flag. The
 * file commands copy a chosen PNG into local storage and register it before setting the URL.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Media.Imaging;
using ReactiveUI;
using System.Reactive;
using System.Reactive.Linq;
using System.Collections.Generic;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.DataService;
using MelveRel.AppFrame.Interface;
using System;
using GARVELIO.MelveRel.DataAccess;
using MelveRel.AppFrame.Core;
using System.IO;
using System.Linq;
using MelveRel.AppFrame.Core.ResourceService;

namespace GARVELIO.MelveRel.UI.CustomDiagram.ViewModels
{
    public class UcButtonGeneralViewModel : ViewModelBase
    {
        /// <summary>
        /// Set to true once the user has picked either icon from a file, so later type selections
        /// stop replacing icons with defaults; the delete commands in this class do not reset it,
        /// and as a plain field it raises no change notification.
        /// </summary>
        public bool IsCustomIcon = false;

        public string SelectedMetaClass { get; set; }

        private string _ButtonModelElementType;
        /// <summary>
        /// The setter raises no notification of its own; it forwards the value to
        /// SelectedButtonModelData only when it is a key of the current map, so an unknown or null
        /// type is stored but triggers nothing.
        /// </summary>
        public string ButtonModelElementType 
        { get { return _ButtonModelElementType; } 
          set 
            { 
              _ButtonModelElementType = value;
              if (value != null && dic.Count > 0 && dic.ContainsKey(value)) 
              { 
                  SelectedButtonModelData = value;
              }
             } 
        }

        private string _ButtonLowerURL;
        public string ButtonLowerURL
        {
            get
            {
                return _ButtonLowerURL;
            }
            set
            {
                // The stored URL has ".svg" rewritten to ".png", while the bitmap path below
                // replaces every "svg" substring, not just the extension; for example "a.svg"
                // becomes "a.png" for both.
                _ButtonLowerURL = value?.Replace(".svg", ".png");
                // The delete flag follows the raw value, so assigning string.Empty, as
                // LowerPicDeleteData does, turns it off.
                IsLowerPicDelete = !string.IsNullOrEmpty(value);
                var path = value?.Replace("svg","png");
                var bitmap = ProductImageService.Instance().GetImageByUrl(path);
                PngBitmap = bitmap;
            }
        }


        private string _ButtonHighURL;
        public string ButtonHighURL
        {
            get
            {
                return _ButtonHighURL;
            }
            set
            {
                // Unlike the lower URL, the value is stored as given; only the path used to load
                // SvgBitMap is rewritten from "svg" to "png".
                _ButtonHighURL = value;
                IsHighPicDelete = !string.IsNullOrEmpty(value);
                var path = value?.Replace("svg", "png");
                var bitmap = ProductImageService.Instance().GetImageByUrl(path);
                SvgBitMap = bitmap;
            }
        }

        private List<string> _ButtonModelDataSource;
        public List<string> ButtonModelDataSource
        {
            get
            {
                return _ButtonModelDataSource;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _ButtonModelDataSource, value);
            }
        }

        private string _SelectedButtonModelData;

        public string SelectedButtonModelData
        {
            get
            {
                return _SelectedButtonModelData;
            }
            set
            {
                // The selection handler runs after the raise even when the value did not change,
                // so reassigning the same key reapplies the default icon and raises the event
                // again.
                this.RaiseAndSetIfChanged(ref _SelectedButtonModelData, value);
                ModelElementTypeSelectedChanged();
            }
        }

        private string _ButtonDescription;
        public string ButtonDescription
        {
            get
            {
                return _ButtonDescription;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _ButtonDescription, value);
            }
        }

        private Bitmap? _PngBitmap;
        public Bitmap PngBitmap
        {
            get
            {
                return _PngBitmap;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _PngBitmap, value);
            }
        }
        private Bitmap? _SvgBitMap;

        public Bitmap SvgBitMap
        {
            get
            {
                return _SvgBitMap;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _SvgBitMap, value);
            }
        }

        private bool _IsLowerPicDelete;
        public bool IsLowerPicDelete
        {
            get
            {
                return _IsLowerPicDelete;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _IsLowerPicDelete, value);
            }
        }
        private bool _IsHighPicDelete;
        public bool IsHighPicDelete
        {
            get
            {
                return _IsHighPicDelete;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _IsHighPicDelete, value);
            }
        }
        private bool _ButtonListasElement;
        public bool ButtonListasElement
        {
            get
            {
                return _ButtonListasElement;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _ButtonListasElement, value);
            }
        }

        private bool _ButtonOpposite;
        public bool ButtonOpposite
        {
            get
            {
                return _ButtonOpposite;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _ButtonOpposite, value);
            }
        }
        

        /// <summary>
        /// Raised with the meta class id, not the display key, after each selection handled by
        /// ModelElementTypeSelectedChanged.
        /// </summary>
        public event ModelElementTypeSelecedChanged? ModelElementTypeSeleced;



        public UcButtonGeneralViewModel()
        {

            // Starts with an empty list so the combo box has a source before InitComboBoxData
            // supplies keys.
            ButtonModelDataSource = new List<string>();
            InitCommand();
        }

        public ReactiveCommand<Unit, Unit> LowerPicDeleteCommand { get; set; }
        public ReactiveCommand<Unit, Unit> HighPicDeleteCommand { get; set; }

        public ReactiveCommand<Unit, Unit> LowerPicFileCommand { get; set; }
        public ReactiveCommand<Unit, Unit> HighPicFileCommand { get; set; }

        private void InitCommand()
        {
            LowerPicFileCommand = ReactiveCommand.Create(LowerPicFileSelect);
            HighPicFileCommand = ReactiveCommand.Create(HighPicFileSelect);
            LowerPicDeleteCommand = ReactiveCommand.Create(LowerPicDeleteData);
            HighPicDeleteCommand = ReactiveCommand.Create(HighPicDeleteData);
        }

        /// <summary>
        /// Maps display key to meta class id; ModelElementTypeSelectedChanged indexes it with the
        /// selected key, so a selection is expected to be one of its keys.
        /// </summary>
        private Dictionary<string, string> dic = new Dictionary<string, string>();
        public void InitComboBoxData(Dictionary<string, string> dic)
        {
            // Keeps the caller's dictionary instance rather than a copy, so later changes the
            // caller makes to it affect lookups here.
            this.dic = dic;
            // Keys are sorted with the default string comparer; assigning a new list raises a
            // change so the combo box reloads.
            var keys = dic.Keys.ToList().OrderBy(x => x).ToList();
            ButtonModelDataSource = keys;
        }

        private async void LowerPicFileSelect()
        {
            try
            {
                var dialog = new OpenFileDialog()
                {
                    Title = "选择图标",
                    Filters = new List<FileDialogFilter>()
                    {
                        new FileDialogFilter()
                        {
                            Name = "Image Files",
                            Extensions = {"png"}
                        }
                    },
                    AllowMultiple = false
                };
                // The dialog gets the main window as owner only under a classic desktop lifetime;
                // otherwise it receives null.
                var results = await dialog.ShowAsync((Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow);
                if (results != null)
                {
                    string fileName = results.FirstOrDefault();
                    // File.Exists returns false for null, which covers a cancelled or empty
                    // selection.
                    if (File.Exists(fileName))
                    {
                        // The button description is passed to the copy, and only the returned
                        // local path is used from here on.
                        if (ProductImageService.Instance().CopyImageToLocal(fileName, _ButtonDescription, out string retFilePath))
                        {
                            string retFileName = retFilePath;
                            // Only backslash is treated as a separator, so "C:\icons\a.png" yields
                            // "a.png", while a path using forward slashes is kept whole.
                            int lastIndex = retFilePath.LastIndexOf('\\');
                            if (lastIndex >= 0)
                            {
                                retFileName = retFileName.Substring(lastIndex + 1);
                            }

                            (SingleApp.Instance().ResourceManager.ImageService as ImageFileResourceService)!.TryAddImage(retFilePath);

                            // Setting the URL also loads PngBitmap and turns on the delete flag;
                            // the full path was registered first so the image service can resolve
                            // the short name.
                            ButtonLowerURL = retFileName;
                            IsCustomIcon = true;
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Any failure in the dialog, copy or registration, including a failed cast of the
                // image service, is only written to the console and leaves the current icon
                // unchanged.
                Console.WriteLine("ButtonLower_Click异常:" + ex.Message);
            }

        }

        private void LowerPicDeleteData()
        {
            // Clearing the URL turns off IsLowerPicDelete, but IsCustomIcon stays true.
            ButtonLowerURL = string.Empty;
        }
        /// <summary>
        /// Same flow as LowerPicFileSelect, but the result goes to ButtonHighURL and SvgBitMap.
        /// </summary>
        private async void HighPicFileSelect()
        {
            try
            {
                var dialog = new OpenFileDialog()
                {
                    Title = "选择图标",
                    Filters = new List<FileDialogFilter>()
                    {
                        new FileDialogFilter()
                        {
                            Name = "Image Files",
                            Extensions = {"png"}
                        }
                    },
                    AllowMultiple = false
                };
                var results = await dialog.ShowAsync((Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow);
                if (results != null)
                {
                    string fileName = results.FirstOrDefault();
                    if (File.Exists(fileName))
                    {
                        if (ProductImageService.Instance().CopyImageToLocal(fileName, _ButtonDescription, out string retFilePath))
                        {
                            string retFileName = retFilePath;
                            int lastIndex = retFilePath.LastIndexOf('\\');
                            if (lastIndex >= 0)
                            {
                                retFileName = retFileName.Substring(lastIndex + 1);
                            }

                            (SingleApp.Instance().ResourceManager.ImageService as ImageFileResourceService)!.TryAddImage(retFilePath);

                            ButtonHighURL = retFileName;
                            IsCustomIcon = true;
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Console.WriteLine("ButtonLower_Click异常:" + ex.Message);
            }
        }

        /// <summary>
        /// As with the lower icon, clearing leaves IsCustomIcon set.
        /// </summary>
        private void HighPicDeleteData()
        {
            ButtonHighURL = string.Empty;
        }

        private void ModelElementTypeSelectedChanged()
        {
            if (this._SelectedButtonModelData != null)
            {
                // The indexer throws KeyNotFoundException if the selected key is absent from the
                // map.
                string metaClass = dic[_SelectedButtonModelData];
                // SelectedMetaClass is a plain auto-property, so this assignment raises no change
                // notification.
                SelectedMetaClass = metaClass;
                if (this.IsCustomIcon == false)
                {
                    // Passing null skips the data-item branch in SetButtonDefaultIcon, so only the
                    // meta class lookup applies here.
                    SetButtonDefaultIcon(null, metaClass);
                }
               
                // Listeners are notified even when a custom icon suppressed the default.
                ModelElementTypeSeleced?.Invoke(metaClass);
            }
        }

        public void SetButtonDefaultIcon(List<DataItem>? selectedData, string metaClassId)
        {
            // The data-item branch needs at least one item, and the first item must be a
            // DataProperty or the cast throws.
            if (selectedData?.Count > 0)
            {
                var dataId = ((DataProperty)selectedData[0]).Id;

                // The second lookup runs only if the first succeeds, because && short-circuits.
                if (
                       ProductImageService.Instance().GetImageByMetaClass(metaClassId, out Bitmap? lowerBitmap, out string lowerUrl) &&
                       ProductImageService.Instance().GetImageByMetaClass(dataId, out Bitmap? highBitmap, out string highUrl)
                   )
                {
                    // If the meta class default equals the current high URL, both icons switch to
                    // the data item's image; for example a lowerUrl "x.png" matching ButtonHighURL
                    // "x.png" with highUrl "y.png" sets both to "y.png". The method then returns
                    // even when highUrl is empty.
                    if (lowerUrl.Equals(ButtonHighURL))
                    {
                        if (!string.IsNullOrEmpty(highUrl))
                        {
                            ButtonLowerURL = highUrl;
                            ButtonHighURL = highUrl;
                        }
                        return;
                    }
                }
            }
            // This fallback sets both URLs to the meta class image, and an empty URL leaves both
            // icons as they were.
            if (ProductImageService.Instance().GetImageByMetaClass(metaClassId, out Bitmap? bitmap, out string url))
            {
                if (!string.IsNullOrEmpty(url))
                {
                    ButtonLowerURL = url;
                    ButtonHighURL = url;
                }
            }
        }
    }
}
