/*
 * Runs a dialog that collects a category name, a template name and an existing folder for
 * exporting the project as a template. The template name is prefilled from the data item keyed by
 * the project key. SelectPathCommand fills SaveLocation from a folder dialog. OkCommand checks the
 * fields in order and closes the window with true only when all checks pass.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using Avalonia.Media.Imaging;
using Ursa.Controls;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface;

namespace GARVELIO.MelveRel.PubControl.ViewModels
{
    public class ExportToProjectTemplateViewModel: SysWindow
    {
        public ExportToProjectTemplateViewModel()
        {
  
                OkCommand = ReactiveCommand.Create(OkClick);
            SelectPathCommand = ReactiveCommand.Create(SelectPath);
            // The backing field is set directly, so no change notification fires, which is enough
            // during construction. If the lookup fails, the name stays null until the user types
            // one.
            if (SingleApp.Instance().CurrentWork.TryGetDataItem(SingleApp.Instance().CurrentWork.ProjectMode.Key,
                 out DataItem nameData))
            {
                _TemplateName = nameData.Value;
            }
        }
        private string _CategoryName;
        private string _TemplateName;
        private string _SaveLocation;
        public string CategoryName
        {
            get => _CategoryName;
            set { this.RaiseAndSetIfChanged(ref _CategoryName, value); }
        }

        public string TemplateName
        {
            get => _TemplateName;
            set { this.RaiseAndSetIfChanged(ref _TemplateName, value); }
        }

        public string SaveLocation
        {
            get => _SaveLocation;
            set { this.RaiseAndSetIfChanged(ref _SaveLocation, value); }
        }

        public ReactiveCommand<Unit, Unit> SelectPathCommand { set; get; }
        public ReactiveCommand<Unit, Unit> OkCommand { set; get; }

        /// <summary>
        /// The image is loaded from a relative file path when the view model is constructed, so the
        /// path is resolved against the process working directory.
        /// </summary>
        public TitleViewModel TitleViewModel { set; get; } = new TitleViewModel()
        {
            Title = "导出为工程模版",
            Description = "将当前工程作为模版导出到文件，此文件可导入创建对应模版工程。",
            Image = new Bitmap("Images/Assets/L_导出Magicdraw.png")
        };
        /// <summary>
        /// Checks run in a fixed order, and each failure shows a message and stops, so at most one
        /// message appears per click.
        /// </summary>
        private async void OkClick()
        {
            if (!IsValid(CategoryName))
            {
                await MessageBox.ShowAsync("分类名称无效，请重新输入", "提示", MessageBoxIcon.Information, MessageBoxButton.OK);
                return;
            }
            if (!IsValid(TemplateName))
            {
                await MessageBox.ShowAsync("模板名称无效，请重新输入", "提示", MessageBoxIcon.Information, MessageBoxButton.OK);
                return;
            }
            // Directory.Exists returns false for a null or empty path, so an unchosen location is
            // caught here.
            if (!Directory.Exists(SaveLocation))
            {
                await MessageBox.ShowAsync("保存位置路径不存在，请重新选择", "提示", MessageBoxIcon.Information, MessageBoxButton.OK);
                return;
            }
            CloseWindow(true);
        }

        /// <summary>
        /// An empty or null dialog result keeps the previous SaveLocation.
        /// </summary>
        private async void SelectPath()
        {
            var result = await CommonServiceProvider.GetService<IFileOperateService>().OpenFolderDialogAsync();
            if (!string.IsNullOrEmpty(result))
            {
                SaveLocation = result.ToString();
            }

        }

        /// <summary>
        /// Rejects null or empty names and any name containing a backslash or a dot. For example,
        /// "v1.0" fails, while "Basic" passes.
        /// </summary>
        private bool IsValid(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }
            List<string> validNames = new List<string>();
            validNames.Add(@"\");
            validNames.Add(@".");
            foreach (string validName in validNames)
            {
                if (name.Contains(validName))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
