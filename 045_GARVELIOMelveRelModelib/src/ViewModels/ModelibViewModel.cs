/*
 * Loads a model library through the communication client, builds a group tree from it and fills a
 * filtered item list for binding. InitModelibData requests access with the configured password and
 * the local machine's MAC, then fetches the data; when both succeed it stores the data and
 * rebuilds GroupItems. Setting SearchText or SelectedItem reruns DoSearch over the stored data, so
 * the two filters apply together. The settings and admin commands open dialogs through the window
 * service and then reload the data and rerun the search, because loading alone leaves ModelibItems
 * as it was.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.Modelib.Common;
using ReactiveUI;
using GARVELIO.MelveRel.CommonClass;
using DynamicData;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using GARVELIO.MelveRel.ConfigurationCache;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface;
using ViewModelBase = MelveRel.AppFrame.UI.ViewModels.ViewModelBase;

namespace GARVELIO.MelveRel.Modelib.ViewModels
{
    public class ModelibViewModel : ViewModelBase
    {
        string searchTxt;
        MTreeNodeEntity selectedItem;
        /// <summary>
        /// Null until a load succeeds, and a failed load keeps the previous data; DoSearch and
        /// InitGroupData check it for null.
        /// </summary>
        ModelibDatas ModelibDatas;
        ModelibEntity selectedListItem;
        bool rdoShowMode;

        public ReactiveCommand<Unit, Unit> ModelibSetCommand { get; }
        public ReactiveCommand<Unit, Unit> AdminLoginCommand { get; }
        public ReactiveCommand<Unit, Unit> ChangeShowModeCommand { get; }

        public string SearchText
        {
            get => searchTxt;
            set
            {
                this.RaiseAndSetIfChanged(ref searchTxt, value);
                // DoSearch runs on every set, even when the value is unchanged, and uses the
                // selected group's Id as the owner filter.
                DoSearch(searchTxt, SelectedItem?.Id);
            }
        }

        public ModelibEntity SelectedListItem
        {
            get => selectedListItem;
            set => this.RaiseAndSetIfChanged(ref selectedListItem, value);
        }

        public MTreeNodeEntity SelectedItem
        {
            get => selectedItem;
            set
            {
                this.RaiseAndSetIfChanged(ref selectedItem, value);
                // Tree nodes carry their entity's Id, so selecting a node lists entries whose
                // OwnerId is that Id, which means its direct children and not deeper descendants;
                // clearing the selection drops the owner filter.
                DoSearch(searchTxt, value?.Id);
            }
        }

        public bool RdoShowMode
        {
            get => rdoShowMode;
            set => this.RaiseAndSetIfChanged(ref rdoShowMode, value);
        }

        public ObservableCollection<MTreeNodeEntity> GroupItems { get; set; }
        public ObservableCollection<ModelibEntity> ModelibItems { get; set; }

        public ModelibViewModel()
        {
            GroupItems = new ObservableCollection<MTreeNodeEntity>();
            ModelibItems = new ObservableCollection<ModelibEntity>();
            ModelibSetCommand = ReactiveCommand.Create(ModelibSet);
            AdminLoginCommand = ReactiveCommand.Create(AdminLogin);
            ChangeShowModeCommand = ReactiveCommand.Create(() => { RdoShowMode = !RdoShowMode; });
        }

        #region 数据服务
        public async Task<bool> InitModelibData()
        {
            try
            {
                var client = CommonCommunicationService.GetClient();
                if (client == null)
                    return false;
                // The two requests are awaited in turn, and the data request is sent even if
                // access was refused; success needs both flags. An exception from either call, or
                // from rebuilding the tree, ends in the connection-failure message and false.
                var accessResult = await client.TryAccess(LocalConfiger.Instance().ModelibServerConfig.Password, new List<string>() { StringUtils.GetLocalMachineMac() });
                var getDatasResult = await client.TryGetModelibDatas();
                if (accessResult.Flag == ResultFlag.Success && getDatasResult.Flag == ResultFlag.Success)
                {
                    ModelibDatas = getDatasResult.Target;
                    InitGroupData();
                    return true;
                }
                else
                {
                    SysMessageBox.Show("不能访问模型库数据：\r\n" + accessResult.MsgValue);
                    return false;
                }
            }
            catch (Exception)
            {
                SysMessageBox.Show("连接服务器失败。\r\n服务器地址：" + LocalConfiger.Instance().ModelibServerConfig.IPAddress);
                return false;
            }
        }

        private void InitGroupData()
        {
            if (ModelibDatas == null || ModelibDatas.AccessDatas.Count == 0)
            {
                GroupItems.Clear();
                return;
            }

            var list = new List<MTreeNodeEntity>();
            // Roots are the SoftTextured entries, and AddChildNodes hangs their Sys descendants
            // below them. For example, root "r", Sys "s1" owned by "r" and Sys "s2" owned by "s1"
            // give the chain r > s1 > s2.
            var rootDatas = ModelibDatas.AccessDatas.FindAll(o => o.LibKind == ModelibKind.SoftTextured);
            foreach (var item in rootDatas)
            {
                var node = ConvertTo(item);
                list.Add(node);
                AddChildNodes(node);
            }
            // Refilled, not replaced: the page's tree stays bound to this collection.
            GroupItems.Clear();
            GroupItems.AddRange(list);
         }
        #endregion

        #region 数据查询
        private void DoSearch(string searchName, string ownerId)
        {
            // The list is cleared first, so it ends up empty when no data is loaded.
            ModelibItems.Clear();
            var list = new List<ModelibEntity>();
            if (ModelibDatas != null)
            {
                var matches = ModelibDatas.AccessDatas;
                // The filters combine as AND, and a null or empty value skips its filter, so with
                // both empty every entry is listed. Name matching uses case-sensitive
                // string.Contains. FindAll returns new lists, so AccessDatas itself is not
                // altered.
                if (!string.IsNullOrEmpty(searchName))
                {
                    matches = matches.FindAll(o => o.Name.Contains(searchName));
                }
                if (!string.IsNullOrEmpty(ownerId))
                {
                    matches = matches.FindAll(o => o.OwnerId == ownerId);
                }
                foreach (var item in matches)
                {
                    list.Add(item);
                }
                ModelibItems.AddRange(list);
            }
        }

        void LoadModelibItemsBy(string group)
        {

        }
        #endregion

        #region Tree 相关操作

        /// <summary>
        /// Copies Id, OwnerId and Name and gives every node the same KindID derived from "Package".
        /// The copied Id is what lets SelectedItem filter items by OwnerId.
        /// </summary>
        MTreeNodeEntity ConvertTo(ModelibEntity entity)
        {
            var node = new MTreeNodeEntity()
            {
                Id = entity.Id,
                OwnerId = entity.OwnerId,
                Name = entity.Name,
                KindID = ("Package").ToSchemaId()
            };
            return node;
        }

        /// <summary>
        /// Works depth-first: it attaches the Sys entries owned by curNode and recurses into each
        /// one, scanning all of AccessDatas at every level. A new node's SubNodes must accept Add.
        /// </summary>
        private void AddChildNodes(MTreeNodeEntity curNode)
        {
            var sysDatas = ModelibDatas.AccessDatas.FindAll(o => o.LibKind == ModelibKind.Sys && o.OwnerId == curNode.Id);
            foreach (var item in sysDatas)
            {
                var node = ConvertTo(item);
                curNode.SubNodes.Add(node);
                AddChildNodes(node);
            }
        }
        #endregion

        private async void ModelibSet()
        {
            // InitData prepares the dialog's model before it is shown.
            var windowService = CommonServiceProvider.GetService<IWindowService>();
            var vm = new ModelibConfigViewModel();
            vm.InitData();
            // The library is loaded again from the configured server only when the dialog returns
            // true, and the list is filtered again from the reloaded data.
            if (await windowService.ShowWindow<bool>(vm))
            {
                await InitModelibData();
                DoSearch(searchTxt, SelectedItem?.Id);
            }
        }

        private async void AdminLogin()
        {
            var windowService = CommonServiceProvider.GetService<IWindowService>();
            var loginVM = new ModelibAdminLoginViewModel();
            loginVM.InitData();
            if (await windowService.ShowWindow<bool>(loginVM))
            {
                var client = CommonCommunicationService.GetClient();
                if (client == null) return;
                CooperationResult<ModelibAccessConfig> accessResult;
                CooperationResult<ModelibDatas> dataRes;
                // Only the two client calls are guarded here. A failure shows the server address
                // and leaves the current data as it was.
                try
                {
                    accessResult = await client.TryGetModelibServerAccessConfig();
                    dataRes = await client.TryGetModelibDatas();
                }
                catch (Exception)
                {
                    SysMessageBox.Show("连接服务器失败。\r\n服务器地址：" + LocalConfiger.Instance().ModelibServerConfig.IPAddress);
                    return;
                }
                if (accessResult.Flag == ResultFlag.Success && dataRes.Flag == ResultFlag.Success)
                {
                    // The access config and data are set before InitData is called. The management
                    // window's bool result is ignored, so the reload below runs however the window
                    // closes.
                    var vm = new ModelibManageViewModel();
                    vm.ModelibAccessConfig = accessResult.Target;
                    vm.ModelibDatas = dataRes.Target;
                    vm.InitData();
                    await windowService.ShowWindow<bool>(vm);
                    // After the management window closes, the data and tree are reloaded. The list
                    // is then filtered again, by the selected group's Id if one is selected, because
                    // the old list came from the replaced data.
                    await InitModelibData();
                    DoSearch(searchTxt, SelectedItem?.Id);
                }
            }
        }

        /// <summary>
        /// Searches the given level first and then each node's SubNodes recursively, so a match
        /// nearer the top wins over a deeper node with the same Id. It returns null for a null
        /// collection or when nothing matches.
        /// </summary>
        public MTreeNodeEntity FindItemById(ObservableCollection<MTreeNodeEntity> collection, string id)
        {
            if (collection == null) return null;
            var res = collection.FirstOrDefault(i => i.Id == id);
            if (res != null) return res;

            foreach (var item in collection)
            {
                res = FindItemById(item.SubNodes, id);
                if (res != null)
                    return res;
            }
            return null;
        }
    }
}
