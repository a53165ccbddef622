/*
 * Collects a server address and a connection password for the model library and checks both before
 * saving the remember flags. Login first validates and probes the address with CanConnect, then
 * stores the address and the encrypted password in LocalConfiger. Only after that does it call
 * ConnectModelibServer, which reads the password back from that configuration for its access
 * request. InitData, called after construction, refills the fields from configuration and decrypts
 * the saved password. The window closes with true only after both the socket probe and the access
 * request pass, and Cancel closes it with false.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.Modelib.Common;
using Avalonia.Controls;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Reactive;
using System.Threading;
using System.Threading.Tasks;
using GARVELIO.MelveRel.ConfigurationCache;
using GARVELIO.MelveRel.PubControl.ViewModels;

namespace GARVELIO.MelveRel.Modelib.ViewModels
{
    public class ModelibConfigViewModel : SysWindow
    {
        private string addr;
        private string psw;
        public ReactiveCommand<Unit, Unit> OkCommand { get; }
        public ReactiveCommand<Unit, Unit> CancelCommand { get; }

        public string Address
        {
            get => addr;
            set => this.RaiseAndSetIfChanged(ref addr, value);
        }

        public string Password
        {
            get => psw;
            set => this.RaiseAndSetIfChanged(ref psw, value);
        }

        private bool rememberAddr = true;
        public bool RememberAddr
        {
            get => rememberAddr;
            set => this.RaiseAndSetIfChanged(ref rememberAddr, value);
        }

        private bool rememberPsw = true;
        public bool RememberPsw
        {
            get => rememberPsw;
            set => this.RaiseAndSetIfChanged(ref rememberPsw, value);
        }

        public TitleViewModel TitleViewModel { get; set; } = new TitleViewModel()
        {
            Title = "模型库配置",
            Description = "输入服务器地址和相应连接密码，确认连接完成模型库配置。",
            Image = new Bitmap(AssetLoader.Open(new Uri("avares://GARVELIO.MelveRel.Modelib/Assets/Modelib配置.png")))
        };

        public ModelibConfigViewModel()
        {
            // OK is enabled only while both Address and Password are non-empty, which also keeps
            // CanConnect from splitting a null string.
            IObservable<bool> canOk = this.WhenAnyValue(o => o.Address,o=>o.Password , (a,b)=>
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
            if (LocalConfiger.Instance().ModelibServerConfig.RememberIP)
            {
                RememberAddr = true;
                Address = LocalConfiger.Instance().ModelibServerConfig.IPAddress;
            }
            if (LocalConfiger.Instance().ModelibServerConfig.RememberPassword)
            {
                RememberPsw = true;
                // The stored password is encrypted, so it is decrypted here before it reaches the
                // bound field.
                Password = StringUtils.Decrypting(LocalConfiger.Instance().ModelibServerConfig.Password);
            }
        }

        private async void Login() 
        {
            // A failed probe shows a warning and keeps the dialog open so the address can be
            // corrected.
            if (!CanConnect(Address, out string errorMsg))
            {
                await SysMessageBox.Show(errorMsg ?? "", "提示", SysMessageBoxButtons.OK, SysMessageBoxIcon.Warning);

                return;
            }

            // These writes must come before ConnectModelibServer, because that method takes the
            // password from configuration, not from the Password property.
            LocalConfiger.Instance().ModelibServerConfig.IPAddress = Address;
            LocalConfiger.Instance().ModelibServerConfig.Password = StringUtils.Encryting(Password);

            // A failed access request has already shown its own message, so here the dialog simply
            // stays open.
            if (await ConnectModelibServer())
            {
                if (RememberAddr)
                {
                    LocalConfiger.Instance().ModelibServerConfig.RememberIP = true;
                }
                else
                {
                    LocalConfiger.Instance().ModelibServerConfig.RememberIP = false;
                }
                if (RememberPsw)
                {
                    LocalConfiger.Instance().ModelibServerConfig.RememberPassword = true;
                }
                else
                {
                    LocalConfiger.Instance().ModelibServerConfig.RememberPassword = false;
                }

                this.CloseWindow(true);
            }
        }

        private bool CanConnect(string url,out  string errorMsg) 
        {
            errorMsg = "服务器地址格式不正确";
            string[] addr = url.Split(':');
            if (addr.Length == 2 && IPAddress.TryParse(addr[0], out var ip) && int.TryParse(addr[1], out var port))
            {
                // The probe socket is IPv4 TCP and is disposed when the block ends, so it only
                // tests reachability and is never reused for the real connection.
                using (var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
                {
                    try
                    {
                        ManualResetEvent TimeoutObject = new ManualResetEvent(false);
                        IPEndPoint endPoint = new IPEndPoint(ip, port);
                        TimeoutObject.Reset();
                        socket.BeginConnect(endPoint,new AsyncCallback((x) => { TimeoutObject.Set(); }),socket);
                        // The callback sets the event when the connect attempt finishes. Waiting
                        // at most 1000 ms and then checking Connected treats both a timeout and a
                        // refused connection as failure.
                        if (TimeoutObject.WaitOne(1000, false) && socket.Connected)
                        {
                            errorMsg = string.Empty;
                            return true;
                        }
                        errorMsg = "服务器地址连接不成功";
                    }
                    catch 
                    {
                        errorMsg = "服务器地址连接不成功";
                    }

                }
            }
            return false;
        }

        private async Task<bool> ConnectModelibServer() 
        {
            bool res = false;
            try
            {
                ICommunicationService client =  CommonCommunicationService.GetClient();
                if (client == null) return res;

                CooperationResult cooperationResult = await client.TryAccess(LocalConfiger.Instance().ModelibServerConfig.Password, new List<string> { StringUtils.GetLocalMachineMac() });

                // Only ResultFlag.NotAllowed counts as a refusal, and every other flag is treated
                // as success.
                if (cooperationResult.Flag == ResultFlag.NotAllowed)
                {
                    await SysMessageBox.Show($"不能访问模型库数据：\r\n{ cooperationResult.MsgValue}");
                }
                else
                {
                    res = true;
                }
            }
            catch(Exception ex) 
            {
                // The exception detail is discarded, and the message names only the configured
                // server address.
                _ = ex;
                await SysMessageBox.Show($"连接服务器失败。\r\n服务器地址：{LocalConfiger.Instance().ModelibServerConfig.IPAddress}");
            }
            return res;
        }
    }
}
