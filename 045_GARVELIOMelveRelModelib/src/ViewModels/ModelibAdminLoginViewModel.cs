/*
 * Drives an administrator login dialog for the model library. Account and Password gate OkCommand,
 * which sends them through the shared communication client and closes the window with true only
 * when the server reports success. InitData, called after construction, refills the account from
 * LocalConfiger when it was remembered before. A successful login writes the remember choice and
 * account back to that same configuration object. Cancel and a refused login close with false,
 * while a missing client or a thrown exception leaves the dialog open.
 */
using MelveRel.Modelib.Common;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using ReactiveUI;
using System;
using System.Reactive;
using GARVELIO.MelveRel.ConfigurationCache;
using GARVELIO.MelveRel.PubControl.ViewModels;

namespace GARVELIO.MelveRel.Modelib.ViewModels
{
    public class ModelibAdminLoginViewModel : SysWindow
    {
        private string account;
        private string psw;
        public ReactiveCommand<Unit, Unit> OkCommand { get; }
        public ReactiveCommand<Unit, Unit> CancelCommand { get; }

        public string Account
        {
            get => account;
            set => this.RaiseAndSetIfChanged(ref account, value);
        }

        public string Password
        {
            get => psw;
            set => this.RaiseAndSetIfChanged(ref psw, value);
        }

        private bool rememberAccount = true;
        public bool RememberAccount
        {
            get => rememberAccount;
            set => this.RaiseAndSetIfChanged( ref rememberAccount,value);
        }
 
        public TitleViewModel TitleViewModel { get; set; } = new TitleViewModel()
        {
            Title = "模型库管理",
            Description = "模型库管理员登录",
            Image = new Bitmap(AssetLoader.Open(new Uri("avares://GARVELIO.MelveRel.Modelib/Assets/Modelib配置.png")))
        };

        public ModelibAdminLoginViewModel()
        {
            // OK stays disabled until both Account and Password are non-empty, so Login never
            // sends a null or empty pair; account "a" with an empty password keeps the button off.
            IObservable<bool> canOk = this.WhenAnyValue(o => o.Account, o => o.Password, (a, b) =>
            {
                return !string.IsNullOrEmpty(a) && !string.IsNullOrEmpty(b);
            });

            OkCommand = ReactiveCommand.Create(Login, canOk);

            CancelCommand = ReactiveCommand.Create(() =>
            {
                this.CloseWindow(false);
            });
        }

        public void InitData()
        {
            // When nothing was remembered, the fields stay as they are and RememberAccount keeps
            // its default of true.
            if (LocalConfiger.Instance().ModelibAdminConfig.RememberAccount)
            {
                RememberAccount = true;
                Account = LocalConfiger.Instance().ModelibAdminConfig.Account;
            }
        }

        /// <summary>
        /// This is async void, so each failure must be handled inside it; the catch shows the error
        /// with the configured server address and keeps the window open for another try.
        /// </summary>
        private async void Login()
        {
            try
            {
                ICommunicationService client = CommonCommunicationService.GetClient();
                // Without a client the method returns silently and the dialog stays open.
                if (client == null) return;

                CooperationResult cooperationResult = await client.TryLogIn(Account, Password);
                if (cooperationResult.Flag == ResultFlag.Success)
                {
                    if (RememberAccount)
                    {
                        LocalConfiger.Instance().ModelibAdminConfig.RememberAccount = true;
                        LocalConfiger.Instance().ModelibAdminConfig.Account = Account;
                    }
                    else
                    {
                        LocalConfiger.Instance().ModelibAdminConfig.RememberAccount = false;
                        // Unticking the option clears the stored account, so InitData will not
                        // refill it next time.
                        LocalConfiger.Instance().ModelibAdminConfig.Account = string.Empty;
                    }

                    this.CloseWindow(true);
                }
                else
                {
                    global::MelveRel.AppFrame.UI.ViewModels.SysMessageBox.Show(cooperationResult.MsgValue);

                    this.CloseWindow(false);
                }
            }
            catch (Exception ex)
            {
                global::MelveRel.AppFrame.UI.ViewModels.SysMessageBox.Show($"连接服务器失败。\r\n服务器地址：{LocalConfiger.Instance().ModelibServerConfig.IPAddress}\r\n{ex.Message}");
            }
        }
    }
}
