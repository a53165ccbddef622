/*
 * Drives the export of the current project either as a MagicDraw .mdzip archive or as a UML .xml
 * file. The export file name starts from a data item of the current work looked up by the project
 * key. Setting IsExportMdzip picks the mode and rewrites the title text, and setting
 * SelectedVersion forwards the version to UMLFileParserService straight away. ExportModeDataAsync
 * then writes the file through UMLFileParserService, zipping a freshly recreated XMI folder in the
 * mdzip case, and reports success as a bool.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using System;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using GARVELIO.MelveRel.DataInteraction.ExportXmi;
using GARVELIO.MelveRel.PubControl.ViewModels;
using GARVELIO.MelveRel.Interface;
using ViewModelBase = GARVELIO.MelveRel.Interface.ViewModelBase;
using Avalonia.Media.Imaging;
using System.ComponentModel;
using GARVELIO.MelveRel.DataService;
using System.IO;
using ReactiveUI;
using Serilog;

namespace GARVELIO.MelveRel.UI.ViewModels
{
    public class ExportModelViewModel : ViewModelBase
    {
        public ExportModelViewModel()
        {
            // When no data item exists for the project key, ExportFileName stays null and
            // ExportModeDataAsync returns false until a name is set.
            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.Key, out DataItem dataItem))
            {
                ExportFileName = dataItem.Value;
            }
        }
        private string _SelectedVersion;
        private string _ExportFileName;
        private string _SavePath;
        private bool _IsExportMdzip;
        private TitleViewModel titleViewModel = new TitleViewModel();

        /// <summary>
        /// 标题描述
        /// </summary>
        public TitleViewModel TitleViewModel
        {
            get => titleViewModel;
            set => this.RaiseAndSetIfChanged(ref titleViewModel, value);
        }

        /// <summary>
        /// 选中版本
        /// </summary>
        public string SelectedVersion
        {
            get => _SelectedVersion;
            set
            {
                this.RaiseAndSetIfChanged(ref _SelectedVersion, value);
                // Runs on every assignment, even when RaiseAndSetIfChanged finds the value
                // unchanged, so the parser service holds the last version set here.
                UMLFileParserService.Instance().SetExportMagicDrawVersion(value);
            }
        }

        /// <summary>
        /// 导出文件名称
        /// </summary>
        public string ExportFileName
        {
            get => _ExportFileName;
            set => this.RaiseAndSetIfChanged(ref _ExportFileName, value);
        }

        /// <summary>
        /// 保存路径
        /// </summary>
        public string SavePath
        {
            get => _SavePath;
            set => this.RaiseAndSetIfChanged(ref _SavePath, value);
        }

        /// <summary>
        /// Write-only: the mode is kept in _IsExportMdzip for ExportModeDataAsync and also decides
        /// the title text; no change notification is raised.
        /// </summary>
        public bool IsExportMdzip
        {
            set
            {
                _IsExportMdzip = value;
                InitTitleDescriptionInfo(value);
            }
        }

        /// <summary>
        /// 初始化标题描述信息
        /// </summary>
        private void InitTitleDescriptionInfo(bool isExportMdzip)
        {
            try
            {   
                if (isExportMdzip)
                {
                    TitleViewModel.Title = "导出MagicDraw模型";
                    TitleViewModel.Description = "将工程导出为MagicDraw模型文件，可在MagicDraw中打开查看。";
                }
                else
                {
                    TitleViewModel.Title = "导出xmi文件";
                    TitleViewModel.Description = "将工程导出为UML的xmi文件，可在其他建模工具打开xmi文件查看模型。";
                }
                // Both modes show the same image; an exception here, such as the image file
                // failing to load, is caught and only written to the console, leaving the title
                // and description already set.
                TitleViewModel.Image = new Bitmap("Images/Assets/L_导出Magicdraw.png");
            }
            catch (Exception ex)
            {
                Console.WriteLine("InitTitleDescriptionInfo()异常:" + ex.Message);
            }
        }

        /// <summary>
        /// 导出模型数据
        /// </summary>
        /// <returns></returns>
        public async System.Threading.Tasks.Task<bool> ExportModeDataAsync()
        {
            bool isExported = false;
            try
            {
                // An empty name or save path skips the export and returns false, while the finally
                // block still closes the progress display.
                if (!string.IsNullOrEmpty(ExportFileName) && !string.IsNullOrEmpty(SavePath))
                {
                    // Reads the backing field, so the version is whatever SelectedVersion was last
                    // set to, or null if it was never set.
                    string version = _SelectedVersion;
                    if (_IsExportMdzip)
                    {
                        // For example, SavePath D:\out and ExportFileName Plant give
                        // D:\out\Plant.mdzip.
                        string zipFilePath = Path.Combine(SavePath, ExportFileName) + ".mdzip";
                        string workDir = DataStorageService.Instance().ProjectInstance.ProjectService.WorkDir;
                        string projectKey = SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.Key;
                        string xmiDir = Path.Combine(workDir, "XMI");
                        // The XMI folder under the project work directory is deleted and created
                        // again so the archive holds only the files written by this export.
                        if (Directory.Exists(xmiDir))
                        {
                            Directory.Delete(xmiDir, true);
                        }
                        DirectoryInfo newDirctory = Directory.CreateDirectory(xmiDir);
                        // The model file is named after the project key, e.g. key P1 gives
                        // <workDir>\XMI\P1.model; this branch passes "0" as the third argument,
                        // the xml branch passes "1".
                        string modelFileName = Path.Combine(newDirctory.FullName, projectKey) + ".model";
                        bool isCorrect = await UMLFileParserService.Instance().ExportUMLFileAsync(modelFileName, version, "0");
                        if (isCorrect)
                        {
                            // The archive is built only after the model file is written
                            // successfully; a zip failure falls into the catch and returns false.
                            ZipHelper.CompressFileDirectory(newDirctory.FullName, zipFilePath);
                            isExported = isCorrect;
                            NotificationService.Instance().Show(Avalonia.Controls.Notifications.NotificationType.Information, "导出MagicDraw模型完成！");
                        }
                    }
                    else
                    {
                        //需要导出的xml文件最终路径
                        string exportFileName = Path.Combine(SavePath, ExportFileName) + ".xml";
                        // Writes straight to SavePath\ExportFileName.xml with no working folder; a
                        // false result returns false and shows no notification.
                        bool isCorrect = await UMLFileParserService.Instance().ExportUMLFileAsync(exportFileName, version, "1");
                        if (isCorrect)
                        {
                            isExported = isCorrect;
                            NotificationService.Instance().Show(Avalonia.Controls.Notifications.NotificationType.Information, "导出xml文件完成！");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from deleting or creating the XMI folder or from
                // zipping, is logged and the method returns false.
                Log.Error(ex, "导出模型ExportModeData()异常");
            }
            finally
            {
                // Closes the progress display on every outcome, including the early return for
                // empty inputs and a caught exception.
                ProgressService.Instance().Close();
            }
            return isExported;
        }
    }
}
