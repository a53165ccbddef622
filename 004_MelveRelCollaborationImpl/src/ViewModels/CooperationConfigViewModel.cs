/*
 * Manages the list of collaboration server addresses. InitDatas copies the configured addresses
 * into ServerDatas. ConnectCommand tests the typed Url through the shared CooperationProxy
 * instance and adds the address on success, while RemoveServerCommand drops the selected entry.
 * Both changes are mirrored into LocalConfiger's CooperationServerConfig.ServerAddresses.
 * InitDatas should run first, because a removal replaces the stored list with whatever ServerDatas
 * holds at that moment.
 */
using System.Reactive.Linq;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.Collaboration.Model;
using ReactiveUI;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reactive;
using GARVELIO.MelveRel.ConfigurationCache;

namespace MelveRel.Collaboration.Impl.ViewModels
{
    public class CooperationConfigViewModel : SysWindow
    {
        private ObservableCollection<string> serverDatas = new ObservableCollection<string>();
        public ObservableCollection<string> ServerDatas
        {
            set => this.RaiseAndSetIfChanged(ref serverDatas, value, nameof(ServerDatas));
            get => serverDatas;
        }

        private string selectServer;
        public string SelectServer
        {
            set => this.RaiseAndSetIfChanged(ref selectServer, value, nameof(SelectServer));
            get => selectServer;
        }

        private string url;
        public string Url
        {
            set => this.RaiseAndSetIfChanged(ref url, value, nameof(Url));
            get => url;
        }

        private string errInfo;
        public string ErrorInfo
        {
            set => this.RaiseAndSetIfChanged(ref errInfo, value, nameof(ErrorInfo));
            get => errInfo;
        }

        /// <summary>
        /// 移除服务器地址
        /// </summary>
        public ReactiveCommand<Unit, Unit> RemoveServerCommand { get; }
        /// <summary>
        /// 连接服务器
        /// </summary>
        public ReactiveCommand<Unit, Unit> ConnectCommand { get; }

        public CooperationConfigViewModel()
        {
            this.ConnectCommand = ReactiveCommand.Create(DoConnect);
            // Remove is enabled only while a server is selected, because the WhenAnyValue stream
            // re-evaluates the condition on every SelectServer change.
            this.RemoveServerCommand = ReactiveCommand.Create(RemoveServer, this.WhenAnyValue(a => a.SelectServer).Select(sel => sel != null));
        }

        private async void DoConnect()
        {
            var client = CooperationProxy.GetInstance();
            // The address is set on the shared proxy instance before the test, so after either
            // outcome that instance points at this url.
            client.ServerAddress = url;
            if (client.CheckServerConnect())
            {
                // There is no duplicate check: connecting the same url twice adds it twice to both
                // the bound list and the config list.
                ServerDatas.Add(url);
                //写入配置
                LocalConfiger.Instance().CooperationServerConfig.ServerAddresses.Add(url);

                // Url is cleared only on success, ready for the next address; on failure it is
                // kept so it can be corrected.
                Url = string.Empty;
                ErrorInfo = "正常连接该URL";
            }
            else
            {
                ErrorInfo = client.ErrInfo;
            }
        }

        private void RemoveServer()
        {
            ServerDatas.Remove(SelectServer);
            //写入配置
            LocalConfiger.Instance().CooperationServerConfig.ServerAddresses = new List<string>(ServerDatas);
        }

        public void InitDatas()
        {
            // Clearing first stops repeated calls from appending the configured entries a second
            // time.
            ServerDatas.Clear();
            foreach (var item in LocalConfiger.Instance().CooperationServerConfig.ServerAddresses)
            {
                ServerDatas.Add(item);
            }
        }
    }
}
