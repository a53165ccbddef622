/*
 * Backs the model library management window: an access part edits whether a password is required
 * and a list of whitelisted MAC addresses, and a content part shows the library entities as a tree
 * plus a list of the children of one entity. Callers set ModelibAccessConfig and ModelibDatas,
 * then call InitData, which fills the whitelist rows and builds the tree from the flat AccessDatas
 * list linked by OwnerId. Context-menu actions create, rename, delete or import entries, editing
 * AccessDatas and the tree nodes side by side, and then send the whole ModelibDatas to the server
 * through SaveModelibDatas. Apply writes the access settings back into ModelibAccessConfig, sends
 * it to the server, and closes the window with true only when the server accepts it.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.Modelib.Common;
using Avalonia.Controls;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using DynamicData;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Xml.Serialization;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.ConfigurationCache;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Modelib.Models;
using GARVELIO.MelveRel.PubControl.ViewModels;

namespace GARVELIO.MelveRel.Modelib.ViewModels
{
    #region 模型库管理视图模型

    /// <summary>
    /// 模型库管理视图模型
    /// </summary>
    public class ModelibManageViewModel : SysWindow
    {
        #region   ================= 字段 =================

        private bool setPwd = false;

        private string? pwd = null;

        private bool setWhitelist = false;

        /// <summary>
        /// Backing field for SelectedPath, the backslash-separated chain of names from a root
        /// entity down to the entity whose children are listed, for example "\A\B".
        /// </summary>
        private string selectedPath = string.Empty;

        /// <summary>
        /// 当前选中的MAC地址（对应绑定属性：SelectedMac）
        /// </summary>
        private WhiteListItem? selectedMac = null;

        /// <summary>
        /// 当前选中的树节点实体
        /// </summary>
        private MTreeNodeEntity focusedNodeEntity = null;

        #endregion =============================================

        #region   ================= 属性 =================

        #region Bindings

        /// <summary>
        /// 对应【高级】-【访问管理】-【是否设置访问密码】绑定值
        /// </summary>
        public bool IsSetPassword
        {
            get { return setPwd; }
            set { this.RaiseAndSetIfChanged(ref setPwd, value); }
        }

        /// <summary>
        /// 对应【高级】-【访问管理】-【访问密码】绑定值
        /// </summary>
        public string? Password
        {
            get { return pwd; }
            set { this.RaiseAndSetIfChanged(ref pwd, value); }
        }

        public string SelectedPath
        {
            get { return selectedPath; }
            set { this.RaiseAndSetIfChanged(ref selectedPath, value); }
        }
        #endregion

        #region Commanding

        /// <summary>
        /// 【高级】-【访问管理】窗体参数信息
        /// </summary>
        public ModelibAccessConfig? ModelibAccessConfig { get; set; }

        /// <summary>
        /// 传出参数：模型库数据
        /// </summary>
        public ModelibDatas? ReturnModelibDatas { get; private set; }

        /// <summary>
        /// 对应【高级】-【访问管理】-【白名单】绑定集合
        /// </summary>
        public ObservableCollection<WhiteListItem> WhiteListSource { get; set; }

        /// <summary>
        /// Root nodes of the library tree; BindingTreeViewData replaces this instance with a new
        /// collection instead of filling it, while the menu handlers add and remove nodes in place.
        /// </summary>
        public ObservableCollection<MTreeNodeEntity> ModelibGroupSource { get; set; }

        /// <summary>
        /// Entities whose OwnerId equals the owner Id last passed to BindingWinExplorerViewData;
        /// cleared and refilled on every call.
        /// </summary>
        public ObservableCollection<ModelibEntity> ModelibItems { get; set; }

        /// <summary>
        /// 当前选中的树节点实体
        /// </summary>
        public MTreeNodeEntity FocusedNodeEntity
        {
            get { return focusedNodeEntity; }
            set
            {
                // The list is rebound after the field is set and for any non-null node, even the
                // same one again; setting null leaves the list on the previous entity.
                this.RaiseAndSetIfChanged(ref focusedNodeEntity, value);
                if(value != null)
                {
                    BindingWinExplorerViewData(focusedNodeEntity.Id);
                }
            }
        }

        /// <summary>
        /// 当前选中的MAC地址
        /// </summary>
        public WhiteListItem? SelectedMac
        {
            get { return selectedMac; }
            set { this.RaiseAndSetIfChanged(ref selectedMac, value); }
        }

        #endregion

        #endregion ===============================================

        #region   ================= 命令 =================

        /// <summary>
        /// Add and Delete change only the local whitelist rows; nothing reaches the config until
        /// Apply runs.
        /// </summary>
        public ReactiveCommand<Unit, Unit> AddCommand { get; }
        public ReactiveCommand<Unit, Unit> DeleteCommand { get; }
        public ReactiveCommand<Unit, Unit> ApplyCommand { get; }
        public ReactiveCommand<Unit, Unit> CancelCommand { get; }

        #endregion ===============================================

        /// <summary>
        /// Shared suffix for model files: PrepareFile names the local file Id plus this suffix,
        /// which becomes the uploaded file name, and DeleteAccessData asks the server to delete Id
        /// plus the same suffix, so both sides depend on this one value.
        /// </summary>
        private string fileExtension = ".zip";

        /// <summary>
        /// 标题栏视图模型
        /// </summary>
        public TitleViewModel TitleViewModel { get; set; } = new()
        {
            Title = "模型库管理",
            Description = "访问管理可以配置管理员密码、设置登录白名单；内容管理可以导入模型并分组存储。",
            Image = new Bitmap(AssetLoader.Open(new Uri($"avares://GARVELIO.MelveRel.Modelib/Assets/Modelib管理.png"))),
        };

        /// <summary>
        /// Starts as an empty instance, so the null check in BindingModelibDatas only matters if
        /// null is assigned; callers assign the real data before InitData.
        /// </summary>
        public ModelibDatas ModelibDatas { get; set; } = new ModelibDatas();

        public ModelibManageViewModel() : base()
        {
            // The three collections exist from construction, so view bindings can attach to them
            // before InitData fills them.
            WhiteListSource = new();
            ModelibGroupSource = new();
            ModelibItems = new();

            AddCommand = ReactiveCommand.Create(() =>
            {
                AddWhiteListItem();
            });

            DeleteCommand = ReactiveCommand.Create(() =>
            {
                DeleteWhiteListItem();
            });

            // Apply is enabled when no password is required, or when one is required and entered;
            // for example IsSetPassword true with Password null gives (true && false) || false =
            // false, so Apply is disabled.
            var isPwdChanged = this.WhenAnyValue(o => o.IsSetPassword, o => o.Password,
                (a, b) =>
                {
                    return (a && !string.IsNullOrEmpty(b)) || !a;
                });

            ApplyCommand = ReactiveCommand.Create(() =>
            {
                Apply();
            }, isPwdChanged);

            // Cancel closes with false and sends nothing, but menu actions have already saved
            // their changes to the server one by one.
            CancelCommand = ReactiveCommand.Create(() =>
            {
                CloseWindow(false);
            });
        }

        /// <summary>
        /// Precondition: ModelibAccessConfig and ModelibDatas are assigned first; the whitelist is
        /// bound before the library content, and each part skips itself when its source is null.
        /// </summary>
        public void InitData()
        {
            BindingWhiteMacViewData();

            BindingModelibDatas();
        }

        #region   ================= 访问管理绑定视图 =================

        /// <summary>
        /// 将【访问管理】信息绑定到视图项
        /// </summary>
        private void BindingWhiteMacViewData()
        {
            // Without a config the rows and the password switch keep their current values.
            if (ModelibAccessConfig == null)
            {
                return;
            }

            // Only the switch is loaded; Password is not read from the config, so applying with a
            // password needs it entered again.
            IsSetPassword = ModelibAccessConfig.IsPasswordUsed;

            List<WhiteListItem> tempList = new();

            // Rows are numbered from 1 and addresses normalized, for example "aa:bb:cc:dd:ee:ff"
            // becomes "AA-BB-CC-DD-EE-FF", the same form Apply writes back.
            for (int i = 0; i < ModelibAccessConfig.WhiteMacs.Count; i++)
            {
                tempList.Add(new WhiteListItem()
                {
                    Number = i + 1,
                    MacAddress = ModelibAccessConfig.WhiteMacs[i].Replace(':', '-').ToUpper()
                });
            }

            // The rows are built first and swapped in with one Clear plus AddRange, dropping any
            // rows the user added but did not apply.
            WhiteListSource.Clear();
            WhiteListSource.AddRange(tempList);
        }

        #endregion ===============================================

        #region    ================= 内容管理绑定视图 =================

        /// <summary>
        /// 将【模型库】信息绑定到视图项
        /// </summary>
        private void BindingModelibDatas()
        {
            if(ModelibDatas == null)
            {
                return;
            }

            // The tree is built before the list, and the list starts at the first entity with no
            // owner in AccessDatas order; if none exists the Id is null and the list shows
            // entities whose OwnerId is null.
            BindingTreeViewData();

            ModelibEntity? firstEntity = ModelibDatas.AccessDatas.Find(o => string.IsNullOrEmpty(o.OwnerId));
            BindingWinExplorerViewData(firstEntity?.Id);
        }

        #region ===================== 构造Tree =====================

        /// <summary>
        /// 视图树绑定
        /// </summary>
        private void BindingTreeViewData()
        {
            // An empty data set clears the current root collection in place instead of replacing
            // it.
            if (ModelibDatas == null || ModelibDatas.AccessDatas.Count == 0)
            {
                ModelibGroupSource.Clear();
                return;
            }

            ///// Load Data ///////////////////
            List<MTreeNodeEntity> nodeList = new List<MTreeNodeEntity>();
            // Only entities of kind 测试 become roots, whatever their OwnerId; every other entity
            // appears only if reachable through OwnerId links from such a root.
            var nodes = ModelibDatas.AccessDatas.FindAll(o => o.LibKind == ModelibKind.测试);
            foreach (var node in nodes)
            {
                var nodeElementView = ConvertTo(node);
                nodeList.Add(nodeElementView);
                // Each root's whole subtree is built depth-first before the next root is handled.
                AddChildNodes(nodeElementView);
            }

            ModelibGroupSource = new ObservableCollection<MTreeNodeEntity>(nodeList);
        }

        /// <summary>
        /// 窗口浏览器绑定
        /// </summary>
        private void BindingWinExplorerViewData(string? ownerId)
        {
            ModelibItems.Clear();

            // Walks up the OwnerId chain to build the path from the root down; for C owned by B
            // owned by A (A with an empty OwnerId) the path grows "\C", "\B\C", "\A\B\C". An Id
            // that is not found gives "\", and a missing owner ends the walk with an empty name
            // segment.
            ModelibEntity data = ModelibDatas.AccessDatas.Find(o => o.Id == ownerId);
            string strPath = $"\\{data?.Name}";
            while (data != null && !string.IsNullOrEmpty(data.OwnerId))
            {
                data = ModelibDatas.AccessDatas.Find(o => o.Id == data.OwnerId);
                strPath = $"\\{data?.Name}{strPath}";
            }
            SelectedPath = strPath;

            // Only direct children are listed, in AccessDatas order.
            ModelibItems.AddRange(ModelibDatas.AccessDatas.Where(o => o.OwnerId == ownerId));
        }

        private MTreeNodeEntity ConvertTo(ModelibEntity entity)
        {
            // KindID, the node's icon key, is the package schema Id for 库 and 测试, the entity's
            // LibType for 模型, and empty for any other kind.
            string imageKey = string.Empty;
            if (entity.LibKind == ModelibKind.库
                || entity.LibKind == ModelibKind.测试)
            {
                imageKey = CustomizationExtend.ToSchemaId("Package", SchemaOrigin.Studio);
            }
            else if (entity.LibKind == ModelibKind.模型)
            {
                imageKey = entity.LibType;
            }

            return new MTreeNodeEntity()
            {
                Id = entity.Id,
                OwnerId = entity.OwnerId,
                Name = entity.Name,
                KindID = imageKey
            };
        }

        private void AddChildNodes(MTreeNodeEntity? curNode)
        {
            // Children are matched by OwnerId against the node's Id and converted recursively, so
            // each call builds the whole subtree below curNode.
            var subNodes = ModelibDatas.AccessDatas.FindAll(o => o.OwnerId == curNode.Id);
            foreach (var node in subNodes)
            {
                var subElementView = ConvertTo(node);
                curNode.SubNodes.Add(subElementView);
                AddChildNodes(subElementView);
            }
        }

        #endregion ===============================================

        #region ============ 视图列表处理 ============

        private void AddWhiteListItem()
        {
            // A new row is blank and numbered after the last one; it reaches the config only when
            // Apply copies the rows.
            WhiteListSource.Add(new WhiteListItem()
            {
                Number = WhiteListSource.Count + 1,
                MacAddress = string.Empty
            });
        }

        private void DeleteWhiteListItem()
        {
            // With no selected row the command does nothing.
            if (selectedMac != null)
            {
                int handleIndex = 0;
                // The row is matched by MacAddress text, not by reference, so with duplicate
                // addresses, blank rows included, the first duplicate is removed.
                for (int i = 0; i < WhiteListSource.Count; i++)
                {
                    if (selectedMac.MacAddress == WhiteListSource[i].MacAddress)
                    {
                        WhiteListSource.RemoveAt(i);
                        handleIndex = i;
                        break;
                    }
                }

                // Rows after the removed one are renumbered; deleting row 2 of 4 gives index 1, so
                // the old rows 3 and 4 become 2 and 3. If nothing matched, the loop starts at 0
                // and every row gets its existing number again.
                for (int i = handleIndex; i < WhiteListSource.Count; i++)
                {
                    WhiteListSource[i].Number = i + 1;
                }
            }
        }

        #endregion ===============================================

        #region    ============ 菜单操作 ============

        /// <summary>
        /// [确定]
        /// </summary>
        private async void Apply()
        {
            //更新模型库访问配置
            ModelibAccessConfig.IsPasswordUsed = IsSetPassword;
            // The password is encrypted and stored only when required; with the switch off the
            // config keeps whatever password it held.
            if (IsSetPassword)
            {
                ModelibAccessConfig.Password = StringUtils.Encryting(Password);
            }

            //更新WhiteMac配置
            ModelibAccessConfig.IsWhiteMacUsed = !IsSetPassword;
            // The whitelist flag is always the opposite of the password flag, so exactly one mode
            // is active; the address list is rebuilt from every row in normalized form, blank rows
            // included.
            ModelibAccessConfig.WhiteMacs.Clear();
            if (WhiteListSource.Count > 0)
            {
                foreach (var item in WhiteListSource)
                {
                    ModelibAccessConfig.WhiteMacs.Add(item.MacAddress.Replace(':', '-').ToUpper());
                }
            }

            //刷新View
            BindingWhiteMacViewData();

            // The config object is already changed, and the rows rebound and renumbered, before
            // the server is contacted, so after a failure it holds the new values while the window
            // stays open.
            try
            {
                ICommunicationService? reportClient = CommonCommunicationService.GetClient();
                // Without a client the method ends quietly and the window stays open.
                if (reportClient == null)
                {
                    return;
                }

                //提交服务器
                CooperationResult result = await reportClient.TryUpdateModelibAccessConfig(ModelibAccessConfig);
                // Only a Correct result closes the window with true; any other result shows the
                // server's message and leaves the window open for another try.
                if (result.Flag != ResultFlag.Correct)
                {
                    _ = SysMessageBox.Show(result.MsgValue, null);
                    return;
                }

                CloseWindow(true);
            }
            catch (Exception ex)
            {
                _ = SysMessageBox.Show($"连接服务器失败。\r\n服务器地址：{LocalConfiger.Instance().ModelibServerConfig.IPAddress}\r\n{ex.Message}", null);
            }
        }

        /// <summary>
        /// 交互数据模型库列表
        /// </summary>
        /// <returns></returns>
        public ContextMenu? TreeShowPopupMenu(MTreeNodeEntity node)
        {
            // Five items are always created, each command capturing node, and then disabled per
            // case; null is returned when no menu should be shown.
            var contextMenu = new ContextMenu();

            var menuItemNewLibraryItem = new MenuItem
            {
                Header = "新建库",
                Command = ReactiveCommand.Create(() => OnNewLibItemClick(node)),
            };

            var menuItemEditLibraryItem = new MenuItem
            {
                Header = "重命名",
                Command = ReactiveCommand.Create(() => OnRenameLibItemClick(node)),
            };

            var menuItemDeleteLibraryItem = new MenuItem
            {
                Header = "删除库",
                Command = ReactiveCommand.Create(() => OnDeleteLibItemClick(node)),
            };

            var menuItemImportModelItem = new MenuItem
            {
                Header = "导入模型",
                Command = ReactiveCommand.Create(() => OnImportModelItemClick(node)),
            };

            var menuItemDeleteModelItem = new MenuItem
            {
                Header = "删除模型",
                Command = ReactiveCommand.Create(() => OnDeleteModelItemClick(node)),
            };

            contextMenu.Items.Add(menuItemNewLibraryItem);
            contextMenu.Items.Add(menuItemEditLibraryItem);
            contextMenu.Items.Add(menuItemDeleteLibraryItem);
            contextMenu.Items.Add(menuItemImportModelItem);
            contextMenu.Items.Add(menuItemDeleteModelItem);

            // A null node means no tree node was hit: with an empty tree only 新建库 stays enabled,
            // creating a root; otherwise no menu is shown.
            if (node == null)
            {
                if (ModelibGroupSource.Count == 0) // 库/模型库为空
                {
                    menuItemEditLibraryItem.IsEnabled = false;
                    menuItemImportModelItem.IsEnabled = false;
                    menuItemDeleteLibraryItem.IsEnabled = false;
                    menuItemDeleteModelItem.IsEnabled = false;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                // The menu depends on the kind of the entity with the node's Id; a null clone
                // gives no menu.
                var modelItem = ModelibDatas.AccessDatas.Find(o => o.Id == node.Id).Clone();
                if (modelItem == null)
                {
                    return null;
                }

                // 库 nodes cannot delete a model, and import is allowed only while the current work
                // has a ProjectMode.
                if(modelItem.LibKind == ModelibKind.库)
                {
                    menuItemDeleteModelItem.IsEnabled = false;
                    if(SingleApp.Instance().CurrentWork.ProjectMode == null)
                    {
                        menuItemImportModelItem.IsEnabled = false;
                    }
                }
                else if(modelItem.LibKind == ModelibKind.模型)
                {
                    // 模型 nodes keep only rename and model deletion.
                    menuItemNewLibraryItem.IsEnabled = false;
                    menuItemImportModelItem.IsEnabled = false;
                    menuItemDeleteLibraryItem.IsEnabled = false;
                }
                else if(modelItem.LibKind == ModelibKind.测试)
                {
                    // 测试 roots keep new library, rename and library deletion; any other kind keeps
                    // all five items.
                    menuItemImportModelItem.IsEnabled = false;
                    menuItemDeleteModelItem.IsEnabled = false;
                }
            }

            return contextMenu;
        }

        private void OnNewLibItemClick(MTreeNodeEntity node)
        {
            if (node != null)
            {
                // The first unused numbered name among the node's direct children is chosen; with
                // children "新建库1" and "新建库2" count reaches 3, giving "新建库3". Deeper descendants
                // are not checked.
                int count = 1;
                while (node.SubNodes.FirstOrDefault(o => o.Name == "新建库" + count.ToString()) != null)
                {
                    count++;
                }

                string strName = "新建库" + count.ToString();
                var data = new ModelibEntity()
                {
                    Id = Guid.NewGuid().ToString(),
                    Name = strName,
                    OwnerId = node.Id,
                    ImageKey = CustomizationExtend.ToSchemaId("Package", SchemaOrigin.Studio), // 模型库
                    LibKind = ModelibKind.库
                };
                // Entity and tree node are added side by side, then the list shows the parent's
                // children and the whole data set is sent to the server.
                ModelibDatas.AccessDatas.Add(data);
                node.SubNodes.Add(ConvertTo(data));
                BindingWinExplorerViewData(node.Id);
                SaveModelibDatas();
            }
            else
            {
                // Without a node a root of kind 测试 with an empty owner is created, always named
                // 新建库 with no number, and the list is not rebound.
                var data = new ModelibEntity()
                {
                    Id = Guid.NewGuid().ToString(),
                    Name = "新建库",
                    OwnerId = string.Empty,
                    ImageKey = CustomizationExtend.ToSchemaId("Package", SchemaOrigin.Studio),
                    LibKind = ModelibKind.测试
                };
                ModelibDatas.AccessDatas.Add(data);
                ModelibGroupSource.Add(ConvertTo(data));
                SaveModelibDatas();
            }
        }

        private void OnRenameLibItemClick(MTreeNodeEntity node)
        {
            if (node != null)
            {
                // Only switches the node into edit mode; the data and server stay untouched until
                // OnModifyModelItemClick copies the new name back and saves.
                node.IsEditing = true;
            }
        }

        private async void OnDeleteLibItemClick(MTreeNodeEntity data)
        {
            if (data != null)
            {
                // Nothing is removed unless the user answers Yes.
                var result = await SysMessageBox.Show($"请确认是否要删除该模型库？", "确认", SysMessageBoxButtons.YesNo, SysMessageBoxIcon.Question) == SysDialogResult.Yes;
                if (result)
                {
                    var foundData = ModelibDatas.AccessDatas.Find(o => o.Id == data.Id);
                    if (foundData != null)
                    {
                        // The parent node gets focus first, which rebinds the list to the parent,
                        // and then the deleted node is removed from its children by reference.
                        MTreeNodeEntity foundNode = ExtendMethodService.FindNodeById(ModelibGroupSource, data.OwnerId);
                        if (foundNode != null)
                        {
                            FocusedNodeEntity = foundNode;
                            foundNode.SubNodes.Remove(data);
                        }

                        // DeleteAccessData also removes the tree node by Id, so a node whose
                        // parent is not found is still taken out of the tree there.
                        DeleteAccessData(foundData);

                        // The list is rebound after the data removal so deleted entries no longer
                        // appear.
                        BindingWinExplorerViewData(foundData.OwnerId);
                        SaveModelibDatas();
                    }
                }
            }
        }

        private void DeleteAccessData(ModelibEntity data)
        {
            // Removes the entity and its tree node, requests the server file for models, then
            // recurses into every entity it owned; children are still found by OwnerId after the
            // parent's entry is gone because their own entries are untouched.
            ModelibDatas.AccessDatas.RemoveAll(o => o.Id == data.Id);
            RemoveNodeById(data.Id);
            if (data.LibKind == ModelibKind.模型)
            {
                // DeleteFile is async void and not awaited, so the recursion goes on before the
                // server answers, and its failures only show a message.
                DeleteFile(data.Id + fileExtension);
            }

            var nextResultDatas = ModelibDatas.AccessDatas.FindAll(o => o.OwnerId == data.Id);
            foreach (var item in nextResultDatas)
            {
                DeleteAccessData(item);
            }
        }

        /// <summary>
        /// 根据 Id 从 ModelibGroupSource 树中移除一个 MTreeNodeEntity 节点（包括所有子节点）
        /// </summary>
        /// <param name="targetId">要移除节点的 Id</param>
        /// <returns>是否成功移除（true: 找到并移除；false: 未找到）</returns>
        private bool RemoveNodeById(string targetId)
        {
            // A null root collection or empty Id returns false without searching.
            if (ModelibGroupSource == null || string.IsNullOrEmpty(targetId))
            {
                return false;
            }

            // 先在根层级查找
            var rootNode = ModelibGroupSource.FirstOrDefault(n => n.Id == targetId);
            // Roots are checked first; removing a node also removes its subtree, since children
            // live only in its SubNodes.
            if (rootNode != null)
            {
                // 根层级直接移除
                return ModelibGroupSource.Remove(rootNode);
            }

            // 递归查找并移除子节点
            foreach (var node in ModelibGroupSource)
            {
                // The search is depth-first and stops at the first removal, so only one node with
                // a given Id is removed.
                if (node.SubNodes != null && node.SubNodes.Count > 0)
                {
                    if (RemoveNodeByIdRecursive(node.SubNodes, targetId, node))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// 递归查找并移除指定 Id 的节点（从子节点集合中）
        /// </summary>
        /// <param name="currentNodes">当前层级的节点集合</param>
        /// <param name="targetId">要移除节点的 Id</param>
        /// <param name="parentNode">当前集合的父节点（用于辅助定位）</param>
        /// <returns>是否成功移除</returns>
        private bool RemoveNodeByIdRecursive(ObservableCollection<MTreeNodeEntity> currentNodes, string targetId, MTreeNodeEntity parentNode)
        {
            // 在当前层级查找
            var targetNode = currentNodes.FirstOrDefault(n => n.Id == targetId);
            // The current level is searched before descending into any child's SubNodes.
            if (targetNode != null)
            {
                // 找到目标节点，从当前集合中移除
                return currentNodes.Remove(targetNode);
            }

            // 递归查找子子节点
            foreach (var node in currentNodes)
            {
                if (node.SubNodes != null && node.SubNodes.Count > 0)
                {
                    if (RemoveNodeByIdRecursive(node.SubNodes, targetId, node))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// 缓存保存model库数据
        /// </summary>
        private async void SaveModelibDatas()
        {
            try
            {
                // The whole ModelibDatas is sent, not just the changed entry; callers do not await
                // this, so their local changes stand whether or not the save succeeds.
                ICommunicationService? client = CommonCommunicationService.GetClient();
                if (client == null)
                {
                    return;
                }

                //提交服务器
                CooperationResult result = await client.TryUpdateModelibDatas(ModelibDatas);
                // ReturnModelibDatas is set only after the server accepts the data, so it holds a
                // clone of the last accepted state and stays null if no save succeeded.
                if (result.Flag != ResultFlag.Correct)
                {
                    _ = SysMessageBox.Show(result.MsgValue, null);
                    return;
                }

                //保存成功
                ReturnModelibDatas = ModelibDatas.Clone();
            }
            catch (Exception ex)
            {
                _ = SysMessageBox.Show($"连接服务器失败。\r\n服务器地址：{LocalConfiger.Instance().ModelibServerConfig.IPAddress}\r\n{ex.Message}", null);
            }
        }

        /// <summary>
        /// 上传服务器
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        private async Task<bool> UploadFile(string filePath)
        {
            try
            {
                // Returns true only when a client exists, the file exists and the server returns
                // Correct; a missing file returns false with no message.
                ICommunicationService? client = CommonCommunicationService.GetClient();
                if (client == null)
                {
                    return false;
                }

                var fileInfo = new FileInfo(filePath);
                if (fileInfo.Exists)
                {
                    CooperationResult result = await client.TryUploadFile(new ModelibFileInfo()
                    {
                        FileName = fileInfo.Name,
                        FileData = File.ReadAllBytes(filePath)
                    });

                    if (result.Flag != ResultFlag.Correct)
                    {
                        _ = SysMessageBox.Show($"上传文件至服务器失败。", null);
                        return false;
                    }
                    return true;
                }
            }
            catch (Exception ex)//捕获异常
            {
                _ = SysMessageBox.Show($"连接服务器失败。\r\n服务器地址：{LocalConfiger.Instance().ModelibServerConfig.IPAddress}\r\n{ex.Message}", null);
            }
            finally
            {
                // The local file is deleted for any non-empty path, after success, a rejected
                // upload or a missing client alike, so each prepared file serves one upload.
                if (!string.IsNullOrEmpty(filePath))
                {
                    File.Delete(filePath);
                }
            }
            return false;
        }

        /// <summary>
        /// 准备文件
        /// </summary>
        /// <param name="keyValuePair"></param>
        /// <returns></returns>
        private string PrepareFile(KeyValuePair<ModelibEntity, SerializableModelibView> keyValuePair)
        {
            // Files go to a Modelib folder under the application base directory, created on first
            // use.
            string strDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Modelib");
            if (!Directory.Exists(strDirectory))
            {
                Directory.CreateDirectory(strDirectory);
            }

            // The file is named from the entity Id and fileExtension although its content is
            // XmlSerializer output; FileMode.Create overwrites an earlier file of the same name.
            var strPath = Path.Combine(strDirectory, keyValuePair.Key.Id + fileExtension);

            try
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(SerializableModelibView));
                using FileStream fileStream = new FileStream(strPath, FileMode.Create, FileAccess.Write, FileShare.None);
                xmlSerializer.Serialize(fileStream, keyValuePair.Value);
                fileStream.Close();
            }
            catch (Exception)
            {
                // Any serialization or file failure returns an empty path instead of throwing.
                return string.Empty;
            }

            return strPath;
        }

        /// <summary>
        /// 删除文件
        /// </summary>
        /// <param name="fileName"></param>
        private async void DeleteFile(string fileName)
        {
            try
            {
                ICommunicationService? client = CommonCommunicationService.GetClient();
                if (client == null)
                {
                    return;
                }

                // The name sent matches the uploaded one; a failure shows the server message, but
                // the entity is already gone from the local data.
                CooperationResult result = await client.TryDeleteFile(fileName);
                if (result.Flag != ResultFlag.Correct)
                {
                    _ = SysMessageBox.Show(result.MsgValue, null);
                }
            }
            catch (Exception ex)
            {
                _ = SysMessageBox.Show($"连接服务器失败。\r\n服务器地址：{LocalConfiger.Instance().ModelibServerConfig.IPAddress}\r\n{ex.Message}", null);
            }
        }

        private async void OnImportModelItemClick(MTreeNodeEntity entity)
        {
            if(entity != null)
            {
                var foundNode = ModelibDatas.AccessDatas.Find(o => o.Id == entity.Id);
                if(foundNode != null)
                {
                    // The dialog gets the target entity from AccessDatas, not the tree node; its
                    // InitData runs before ParentEntity is set.
                    IWindowService? service = CommonServiceProvider.GetService<IWindowService>();
                    ModelibImportViewModel vm = new();
                    vm.InitData();
                    vm.ParentEntity = foundNode;

                    var result = await service.ShowWindow<bool>(vm);
                    if (result)
                    {
                        // Pairs are written and uploaded in turn; the first failed upload ends the
                        // import before any entity is added, though earlier uploads have reached
                        // the server.
                        foreach (var item in vm.ModelibDic)
                        {
                            //模型文件上传服务器
                            var filaPath = PrepareFile(item);
                            var success = await UploadFile(filaPath);
                            if (!success)
                            {
                                return;
                            }
                        }

                        // Only after every upload succeeds are the new entities added, the list
                        // rebound to the target and the data saved.
                        ModelibDatas.AccessDatas.AddRange(vm.ModelibDic.Keys);
                        BindingWinExplorerViewData(entity.Id);
                        SaveModelibDatas();
                    }
                }
            }
        }

        private async void OnDeleteModelItemClick(MTreeNodeEntity data)
        {
            if (data != null)
            {
                var result = await SysMessageBox.Show($"请确认是否要删除该模型？", "确认", SysMessageBoxButtons.YesNo, SysMessageBoxIcon.Question) == SysDialogResult.Yes;
                if (result)
                {
                    var foundData = ModelibDatas.AccessDatas.Find(o => o.Id == data.Id);
                    if (foundData != null)
                    {
                        // Removes the model, its server file and any entities it owned.
                        DeleteAccessData(foundData);

                        BindingWinExplorerViewData(foundData.OwnerId);
                        SaveModelibDatas();
                    }
                }
            }
        }

        public async void OnModifyModelItemClick(MTreeNodeEntity node)
        {
            if (node != null)
            {
                var foundData = ModelibDatas.AccessDatas.Find(o => o.Id == node.Id);
                if (foundData != null)
                {
                    // Copies the edited name from the tree node into the entity with the same Id
                    // and sends the whole data set; an unknown Id changes nothing.
                    foundData.Name = node.Name;

                    // Save
                    SaveModelibDatas();
                }
            }
        }

        #endregion ===============================================

        #endregion ===============================================
    }

    #endregion ===================================================
}
