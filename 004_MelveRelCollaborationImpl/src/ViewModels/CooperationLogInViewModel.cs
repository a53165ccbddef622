/*
 * Drives the collaboration login dialog. The constructor loads the configured server addresses,
 * preselects the first one and restores a remembered account and password. OKCommand runs LogIn,
 * which validates the input, uses CheckOnline to ask the server whether the account is already
 * online, and logs in. It then resolves the user record, stores the current user and server
 * address on the shared CooperationProxy instance, registers an online-user entry for this
 * machine, saves the remember-me choice and closes with true. A failure at any step is shown
 * through ErrorInfo and leaves the window open.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.Collaboration.Interface;
using MelveRel.Collaboration.Model;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reactive;
using System.Threading.Tasks;
using GARVELIO.MelveRel.ConfigurationCache;

namespace MelveRel.Collaboration.Impl.ViewModels
{
    public class CooperationLogInViewModel : SysWindow
    {
        private bool isAgain;
        public bool IsAgain
        {
            get { return isAgain; }
            set
            {
                this.RaiseAndSetIfChanged(ref isAgain, value, nameof(IsAgain));
            }
        }
        private string account;
        public string Account
        {
            get { return account; }
            set
            {
                this.RaiseAndSetIfChanged(ref account, value, nameof(Account));
            }
        }
        private string password;
        public string Password
        {
            get { return password; }
            set
            {
                this.RaiseAndSetIfChanged(ref password, value, nameof(Password));
            }
        }
        private bool isSave;
        public bool IsSave
        {
            get { return isSave; }
            set
            {
                this.RaiseAndSetIfChanged(ref isSave, value, nameof(IsSave));
            }
        }

        private string errorInfo;
        public string ErrorInfo
        {
            get { return errorInfo; }
            set
            {
                this.RaiseAndSetIfChanged(ref errorInfo, value, nameof(ErrorInfo));
            }
        }

        private string selectedAddress;
        public string SelectedAddress
        {
            get { return selectedAddress; }
            set
            {
                this.RaiseAndSetIfChanged(ref selectedAddress, value, nameof(SelectedAddress));
            }
        }

        private ObservableCollection<string> serverAddress;
        public ObservableCollection<string> ServerAddresses
        {
            get { return serverAddress; }
            set
            {
                this.RaiseAndSetIfChanged(ref serverAddress, value, nameof(ServerAddresses));
            }
        }

        /// <summary>
        /// 登录命令
        /// </summary>
        public ReactiveCommand<Unit, Unit> OKCommand { get; }
        /// <summary>
        /// 标签属性界面取消命令
        /// </summary>
        public ReactiveCommand<Unit, Unit> CancelCommand { get; }

        public CooperationLogInViewModel()
        {
            this.OKCommand = ReactiveCommand.CreateFromTask(LogIn);
            this.CancelCommand = ReactiveCommand.Create(() =>
            {
                CloseWindow(false);
            });
            // The collection is a copy of the configured list, so later changes to the config are
            // not reflected here.
            this.ServerAddresses = new ObservableCollection<string>(LocalConfiger.Instance().CooperationServerConfig.ServerAddresses);
            if (ServerAddresses.Count > 0)
            {
                SelectedAddress = ServerAddresses[0];
            }
            // This runs after the address setup, and it fills Account, Password and IsSave only
            // when remember-me is on.
            InitData();
        }

        private async Task LogIn()
        {
            // Checks run in this order and stop at the first failure: address, then account, then
            // password. A whitespace-only account counts as empty because it is trimmed; the
            // password is not trimmed.
            if (string.IsNullOrEmpty(SelectedAddress))
            {
                ErrorInfo = "请配置服务地址";
                return;
            }
            if(string.IsNullOrEmpty(account?.Trim()))
            {
                ErrorInfo = "请输入账号";
                return;
            }
            if (string.IsNullOrEmpty(password))
            {
                ErrorInfo = "请输入密码";
                return;
            }
            // CheckOnline returns 0 when the account is already online from this machine, meaning
            // the same MAC and IP. It returns 1 when the account is online elsewhere, and -1 when
            // it is not found or the lookup failed. A result of -1 lets login continue.
            int checkResult = await this.CheckOnline();
            // The comparison trims and lowercases, so " Admin " becomes "admin" and skips both
            // online checks. Any other account already online on this machine must confirm before
            // overwriting the session.
            if (account.Trim().ToLower() != "admin" && checkResult == 0)
            {
                SysDialogResult result = await SysMessageBox.Show("该账户已在本机登录，是否覆盖登录？", "提示", SysMessageBoxButtons.YesNo);
                if (result == SysDialogResult.No)
                {
                    this.ErrorInfo = "该账户已登录，请退出已登录账户或联系管理员后继续登录。";
                    return;
                }
            }
            // If the account is online from another client, login is blocked outright with no
            // option to override.
            if (account.Trim().ToLower() != "admin" && checkResult == 1)
            {
                ErrorInfo = "该账户已在其它客户端登录，请退出已登录账户或联系管理员后继续登录。";
                return;
            }
            try
            {
                ICollaborationService ser = CooperationProxy.GetClientService(SelectedAddress);
                // On success, TryLogIn's MsgValue is reused as the argument to TryGetAllUsers, as
                // the CurrentUser Id and as the online entry's ID. On failure, it is the text
                // shown in ErrorInfo.
                var result = await CooperationProxy.GetClientService(selectedAddress).TryLogIn("MelveRel", account, password);
                if (result != null && result.Flag == ResultFlag.Ok)
                {
                    CooperationResult<List<CooperationUserModel>>? users = null;
                    users = await ser.TryGetAllUsers(result.MsgValue);
                    // A failed user query stops here, before CurrentUser is set, even though the
                    // server login itself already succeeded.
                    if (users.Flag != ResultFlag.Ok)
                    {
                        this.ErrorInfo = users.MsgValue;
                        return;
                    }
                    // Matches on the trimmed account name. If no record matches, user is null:
                    // Name and RealId stay null and CreateProjectFlag falls back to its default.
                    CooperationUserModel? user = users?.Target.Find(a => { return a.AccName == account.Trim(); });
                    CooperationProxy.GetInstance().CurrentUser = new UserModel
                    {
                        Id = result.MsgValue,
                        Account = account.Trim(),
                        Name = user?.Name,
                        CreateProjectFlag = user?.CreateProjectFlag ?? default,
                        RealId = user?.ID
                    };
                    // Points the shared proxy at the address used for this login, replacing any
                    // address set earlier on that instance.
                    CooperationProxy.GetInstance().ServerAddress = selectedAddress;
                    // The online entry records this machine's IP and MAC from the same GetLocalIP
                    // and GetLocalMachineMac calls that CheckOnline compares against. That is what
                    // lets a later login from this machine return 0 instead of 1.
                    ser.TryCreateOnlineUser(result.MsgValue,
                        new CooperationUserOnlineModel
                        {
                            ID = result.MsgValue,
                            Account = user?.AccName ?? account.Trim(),
                            Name = user?.Name,
                            IP = GetLocalIP(),
                            MAC = StringUtils.GetLocalMachineMac(),
                            ConnectTime = DateTime.Now
                        });

                    // Both branches write the config file. Unchecking remember-me clears any
                    // previously stored account and password.
                    if (isSave)
                    {
                        LocalConfiger.Instance().CooperationServerConfig.RememberAccountAndPassword = true;
                        LocalConfiger.Instance().CooperationServerConfig.Account = account.Trim();
                        LocalConfiger.Instance().CooperationServerConfig.Password = StringUtils.Encryting(password, string.Empty);
                        LocalConfiger.Instance().WriteConfig();
                    }
                    else
                    {
                        LocalConfiger.Instance().CooperationServerConfig.RememberAccountAndPassword = false;
                        LocalConfiger.Instance().CooperationServerConfig.Account = string.Empty;
                        LocalConfiger.Instance().CooperationServerConfig.Password = string.Empty;
                        LocalConfiger.Instance().WriteConfig();
                    }

                    CloseWindow(true);
                }
                else
                {
                    this.ErrorInfo = result.MsgValue;
                }
            }
            catch (Exception)
            {
                // Any exception in the login sequence, including network failures, is reported
                // with this single connection-timeout message.
                this.ErrorInfo = $"主机连接失败,超时。";
            }
        }

        /// <summary>
        /// Returns one IP address string for this machine, or an empty string if none can be found.
        /// </summary>
        private string GetLocalIP()
        {
            List<string> GetLocalIP()
            {
                List<string> ip = new List<string>();
                List<string> IPAddresses = new List<string>();
                try
                {
                    System.Net.IPHostEntry IpEntry = System.Net.Dns.Resolve(System.Net.Dns.GetHostName());
                    foreach (IPAddress address in IpEntry.AddressList)
                    {
                        IPAddresses.Add(address.ToString());
                    }
                    if (IPAddresses.Count() == 1)
                    {
                        ip.Add(IPAddresses[0].ToString());
                        return ip;
                    }
                    else if (IPAddresses.Count() == 0)
                    {
                        return ip;
                    }
                    else
                    {
                        System.Management.ManagementClass mc = new System.Management.ManagementClass("Win32_NetworkAdapterConfiguration");
                        var adapterConfigs = mc.GetInstances();
                        foreach (var item in adapterConfigs)
                        {
                            if (Convert.ToBoolean(item["ipEnabled"]) == true)
                            {
                                foreach (string ipa in (string[])item["IPAddress"])
                                {
                                    if (IPAddresses.Contains(ipa))
                                    {
                                        if (((string[])item["DefaultIPGateway"]).Length > 0)
                                        {
                                            // Separators are stripped first, so a MAC such as
                                            // 00:1A:2B:3C:4D:5E becomes 12 characters and passes
                                            // the length check.
                                            string mas = item["MacAddress"].ToString().Replace(":", "").Replace("-", "");
                                            if ((!string.IsNullOrEmpty(mas)) && mas.Length > 6)
                                            {
                                                mas = mas.Substring(0, 6);
                                                ip.Add(ipa);
                                                return ip;
                                            }
                                        }

                                    }
                                }
                            }
                        }
                    }
                }
                catch
                {
                    return ip;
                }
                return ip;
            }

            // If the local function finds nothing, this falls back to the first IPv4 address from
            // GetHostEntry, skipping IPv6 addresses.
            var localIP = GetLocalIP();
            if (localIP.Count > 0)
                return localIP[0];
            IPHostEntry hostEntry = Dns.GetHostEntry(Dns.GetHostName());
            foreach (IPAddress hostAddress in hostEntry.AddressList)
            {
                if (hostAddress.AddressFamily == AddressFamily.InterNetwork)
                {
                    return hostAddress.ToString();
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// A null result, a non-Ok flag or any exception all give -1, so a failed lookup never
        /// blocks login.
        /// </summary>
        private async Task<int> CheckOnline()
        {
            try
            {
                CooperationResult<List<CooperationUserOnlineModel>>? userOnline = null;
                userOnline = await CooperationProxy.GetClientService(selectedAddress).TryGetAllOnlineUsers(string.Empty);
                if (userOnline != null && userOnline.Flag == ResultFlag.Ok)
                {
                    var user = userOnline.Target.Find(a => { return a.Account == account.Trim(); });
                    if (user != null)
                    {
                        // Both values must match what this machine reports right now. If the IP
                        // changed after the entry was written, the same machine counts as another
                        // client and gets 1.
                        if (user.MAC == StringUtils.GetLocalMachineMac() && user.IP == GetLocalIP())
                        {
                            return 0;
                        }
                        else
                            return 1;
                    }
                    else
                        return -1;
                }
            }
            catch (Exception)
            {

            }
            return -1;
        }

        /// <summary>
        /// Decrypting is called with the same second argument that LogIn passes to Encryting when
        /// it saves the password, so the stored value is restored into the password box.
        /// </summary>
        public void InitData()
        {
            if (LocalConfiger.Instance().CooperationServerConfig.RememberAccountAndPassword)
            {
                IsSave = true;
                Account = LocalConfiger.Instance().CooperationServerConfig.Account;
                Password = StringUtils.Decrypting(LocalConfiger.Instance().CooperationServerConfig.Password, string.Empty);
            }
        }
    }
}
