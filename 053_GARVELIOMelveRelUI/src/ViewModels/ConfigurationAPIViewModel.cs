/*
 * Edits the API settings kept in the application's app settings: whether the API is enabled, its
 * port and a web URL. The constructor loads nothing, so InitData must run first or the bound
 * fields stay null. OkCommand validates the port and writes all three values back, and
 * CancelCommand closes the window with false.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.UI.ViewModels;
using ReactiveUI;
using System;
using System.Reactive;
using GARVELIO.MelveRel.PubControl.ViewModels;

namespace GARVELIO.MelveRel.UI.ViewModels
{
    public class ConfigurationAPIViewModel : SysWindow
    {
        private bool enableAPI;
        private string port;
        private string webURL;
        private string errInfo;
        public bool EnableAPI
        {
            get
            {
                return enableAPI;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref enableAPI, value);
            }
        }

        public  string Port
        {
            get
            {
                return port;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref port, value);
            }
        }
        public string WebURL
        {
            get
            {
                return webURL;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref webURL, value);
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

        public ReactiveCommand<Unit, Unit> OkCommand { get; }
        public ReactiveCommand<Unit, Unit> CancelCommand { get; }


        public ConfigurationAPIViewModel() : base()
        {
            this.OkCommand = ReactiveCommand.Create(OnSave);
            this.CancelCommand = ReactiveCommand.Create(()=> { CloseWindow(false);});
        }

        public void InitData()
        {
            // bool.Parse accepts only True or False, ignoring case, so any other stored text
            // throws here.
            EnableAPI =bool.Parse(Configuration.AppSettings["EnableAPI"]);
            Port = Configuration.AppSettings["APIPort"];
            WebURL = Configuration.AppSettings["WebURL"];
        }

        private async void OnSave()
        {
            // This only checks that Port parses as an int. The parsed number is not used and the
            // text is saved as typed, so "-5" passes. "80a" is rejected: ErrorInfo is set and the
            // window stays open.
            if(!int.TryParse(Port,out int port))
            {
                ErrorInfo = "请输入正确的端口号";
                return;
            }
            Configuration.UpdateAppSettings("EnableAPI", EnableAPI.ToString());
            Configuration.UpdateAppSettings("APIPort", Port);
            Configuration.UpdateAppSettings("WebURL", WebURL);
            // The notice says the settings are saved but take effect only after a restart. The
            // window closes with true once the notice is dismissed.
            await SysMessageBox.Show("配置已保存成功，但不会立即生效，需要重启MelveRel", "提示");
            CloseWindow(true);
        }

    }
}
