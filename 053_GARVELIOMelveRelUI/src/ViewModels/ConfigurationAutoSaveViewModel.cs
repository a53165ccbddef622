/*
 * Edits the auto-save backup settings kept in the LocalConfiger singleton and starts or stops the
 * AutorunService timer to match. InitData copies the current flag, cycle and directory into
 * bindable properties. SelectPathCommand fills SavePath from a folder dialog. OkCommand validates
 * the values and writes them back, and CancelCommand closes with false. A validation failure sets
 * ErrorInfo and leaves the window open.
 */
using MelveRel.AppFrame.UI.ViewModels;
using ReactiveUI;
using System;
using System.IO;
using System.Reactive;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.ConfigurationCache;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Language;
using GARVELIO.MelveRel.PubControl.ViewModels;
using Global = GARVELIO.MelveRel.CommonClass.Global;

namespace GARVELIO.MelveRel.UI.ViewModels
{
    public class ConfigurationAutoSaveViewModel : SysWindow
    {

        private bool isAutoSave;
        private string cycle;
        private string savePath;
        private string errInfo;
        public bool IsAutoSave
        {
            get
            {
                return isAutoSave;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref isAutoSave, value);
            }
        }

        public string Cycle
        {
            get
            {
                return cycle;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref cycle, value);
            }
        }
        public string SavePath
        {
            get
            {
                return savePath;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref savePath, value);
            }
        }
        public string ErrorInfo
        {
            get
            {
                return errInfo;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref errInfo, value);
            }
        }
        public ReactiveCommand<Unit, Unit> SelectPathCommand { get; }
        public ReactiveCommand<Unit, Unit> OkCommand { get; }
        public ReactiveCommand<Unit, Unit> CancelCommand { get; }


        public ConfigurationAutoSaveViewModel():base()
        {
            this.OkCommand = ReactiveCommand.Create(OnSave);
            this.CancelCommand = ReactiveCommand.Create(()=> { CloseWindow(false); });
            this.SelectPathCommand = ReactiveCommand.Create(SelectPath);
        }

        /// <summary>
        /// A cancelled dialog yields null or empty, which keeps the previous SavePath.
        /// </summary>
        private async void SelectPath()
        {
            string path= await CommonServiceProvider.GetService<IFileOperateService>().OpenFolderDialogAsync();
            if (!string.IsNullOrEmpty(path))
            {
                SavePath = path;
            }
        }

        public void InitData()
        {
            //获取自动保存内容
            IsAutoSave = LocalConfiger.Instance().AutoSaveConfig.IsAutoSaveBackup;
            // The integer cycle is shown as text so the view can edit it freely, and OnSave parses
            // it back.
            Cycle = LocalConfiger.Instance().AutoSaveConfig.AutoSaveCycle.ToString();
            SavePath = LocalConfiger.Instance().AutoSaveConfig.AutoBackupDir;
        }


        /// <summary>
        /// The cycle is validated before the auto-save flag is checked. So text such as "abc" or
        /// "0" blocks saving even when auto save is being switched off.
        /// </summary>
        private void OnSave()
        {
            if (!int.TryParse(Cycle, out int cycle))
            {
                // Example: "10" parses to 10 and passes both checks, while "1.5" fails TryParse
                // and shows this message.
                ErrorInfo = "请输入正确的自动保存间隔时间.";
                return;
            }
            // The interval must be greater than 0.
            if (cycle <= 0)
            {
                ErrorInfo = "自动保存间隔时间必须大于0.";
                return;
            }
            // When enabling, the path must be non-empty and name an existing directory. Only then
            // are the flag, cycle and directory written, in that order, and the timer restarted so
            // the new cycle is used.
            if (this.IsAutoSave)
            {
                if (string.IsNullOrEmpty(this.SavePath))
                {
                    ErrorInfo = "请选择保存路径";return;
                }
                else if (!Directory.Exists(this.SavePath))
                {
                    ErrorInfo = "请选择有效的保存路径";return;
                }
                // The flag is set only after the path checks pass.
                LocalConfiger.Instance().AutoSaveConfig.IsAutoSaveBackup = true;

                if (cycle >= 0)
                {
                    LocalConfiger.Instance().AutoSaveConfig.AutoSaveCycle = cycle;
                }
                else
                {
                    LocalConfiger.Instance().AutoSaveConfig.AutoSaveCycle = Global.AutoSaveCycle;
                }

                LocalConfiger.Instance().AutoSaveConfig.AutoBackupDir = this.SavePath;

                //如果自动保存，打开定时刷新
                if (LocalConfiger.Instance().AutoSaveConfig.IsAutoSaveBackup)
                {
                    AutorunService.Instance().ReStartTimer();
                }
            }
            else
            {
                // Switching off stores only the flag; the stored cycle and directory keep their
                // earlier values.
                LocalConfiger.Instance().AutoSaveConfig.IsAutoSaveBackup = false;
                //如果非自动保存，关闭定时刷新
                AutorunService.Instance().StopTimer();
            }

            // This line is reached only after a successful save, so true tells the caller the
            // settings changed.
            CloseWindow(true);
        }  
    }
}
