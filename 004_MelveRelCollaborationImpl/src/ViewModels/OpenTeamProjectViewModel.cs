/*
 * Builds two selectable project trees for a dialog. The first comes from the collaboration
 * server's spaces and projects, and the second keeps only projects that also have an .xml file in
 * the local TempData folder. On confirmation the dialog records the chosen project id and its
 * space on the shared CooperationProxy instance, then closes with true. The caller must await
 * InitData to fill OnlineSource and CacheSource; until then both trees are null. IsTeam picks
 * which tree OnOkClick reads, and the getters of SelectOnlineNode and SelectCacheNode also set it.
 * OkCommand stays disabled until the active tree's selection is a project node.
 */
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.Collaboration.Model;
using Avalonia.Controls;
using ReactiveUI;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Reactive;
using System.Threading.Tasks;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.ConfigurationCache;
using GARVELIO.MelveRel.Extend;

namespace MelveRel.Collaboration.Impl.ViewModels
{
    /// <summary>
    /// 打开团队工程窗口
    /// </summary>
    public class OpenTeamProjectViewModel : SysWindow
    {
        public OpenTeamProjectViewModel()
        {
            // The can-execute stream is re-evaluated whenever either selection or IsTeam changes,
            // so Space and DataBase nodes never enable the button.
            OkCommand = ReactiveCommand.Create((Action)OnOkClick, this.WhenAnyValue(o => o.SelectOnlineNode, o => o.SelectCacheNode, o => o.IsTeam, (selectedNode, selectedCache, b) =>
              {
                  // The kinds match what the init methods create. Online projects are always
                  // "Project". Cached projects are "Project" under the unclassified node and
                  // "CacheProject" under a real space, so cache mode accepts both.
                  return (b && selectedNode != null && selectedNode.KindID == "Project") || (!b && selectedCache != null && (selectedCache.KindID == "Project" || selectedCache.KindID == "CacheProject"));
              }));

            CancelCommand = ReactiveCommand.Create(() =>
            {
                CloseWindow(false);
            });
        }

        /// <summary>
        /// isOpen true gives the "open" title and shows the cache tree. False gives the "select"
        /// title and hides it, although InitData still builds both trees.
        /// </summary>
        public OpenTeamProjectViewModel(bool isOpen) : this()
        {
            FormTitle = isOpen? "打开团队工程": "选择团队工程";
            IsVisibleCache = isOpen;
        }

        private bool isTeam;
        /// <summary>
        /// 是否是团队工程
        /// </summary>
        public bool IsTeam
        {
            get => isTeam;
            set { this.RaiseAndSetIfChanged(ref isTeam, value); }
        }

        private ObservableCollection<MTreeNodeEntity> onlineSource;
        /// <summary>
        /// 数据源
        /// </summary>
        public ObservableCollection<MTreeNodeEntity> OnlineSource
        {
            get => onlineSource;
            set { this.RaiseAndSetIfChanged(ref onlineSource, value); }
        }

        private ObservableCollection<MTreeNodeEntity> cacheSource;
        /// <summary>
        /// 缓存数据源
        /// </summary>
        public ObservableCollection<MTreeNodeEntity> CacheSource
        {
            get => cacheSource;
            set { this.RaiseAndSetIfChanged(ref cacheSource, value); }
        }

        List<MTreeNodeEntity> onlineList = new List<MTreeNodeEntity>();

        List<MTreeNodeEntity> cacheList = new List<MTreeNodeEntity>();

        private MTreeNodeEntity selectOnlineNode;
        /// <summary>
        /// 选择的节点
        /// </summary>
        public MTreeNodeEntity SelectOnlineNode
        {
            get
            {
                // Reading this property switches the dialog into team mode, so whichever selection
                // property was read last decides which branch OnOkClick takes.
                IsTeam = true;
                return selectOnlineNode;
            }
            set { this.RaiseAndSetIfChanged(ref selectOnlineNode, value); }
        }

        private MTreeNodeEntity selectCacheNode;
        /// <summary>
        /// 选择的缓存节点
        /// </summary>
        public MTreeNodeEntity SelectCacheNode
        {
            get
            {
                // Reading the cache selection switches to cache mode, mirroring SelectOnlineNode.
                IsTeam = false;
                return selectCacheNode;
            }
            set { this.RaiseAndSetIfChanged(ref selectCacheNode, value); }
        }


        private string formTitle;
        /// <summary>
        /// 表单标题
        /// </summary>
        public string FormTitle
        {
            get => formTitle;
            set { this.RaiseAndSetIfChanged(ref formTitle, value); }
        }

        private bool isVisibleCache;
        /// <summary>
        /// 是否显示缓存界面
        /// </summary>
        public bool IsVisibleCache
        {
            get => isVisibleCache;
            set { this.RaiseAndSetIfChanged(ref isVisibleCache, value); }
        }

        /// <summary>
        /// 工程Id
        /// </summary>
        public string ProjectId { get; private set; }


        /// <summary>
        /// 确认命令
        /// </summary>
        public ReactiveCommand<Unit, Unit> OkCommand { get; }

        /// <summary>
        /// 取消命令
        /// </summary>
        public ReactiveCommand<Unit, Unit> CancelCommand { get; }


        /// <summary>
        /// 点击确定按钮事件
        /// </summary>
        private async void OnOkClick()
        {
            // Both branches stop silently and leave the window open on a missing selection, a
            // space node, or a node whose parent is not found in its tree.
            if (IsTeam) 
            {
                if (selectOnlineNode == null) { return; }
                MTreeNodeEntity node = SelectOnlineNode;
                if (node.KindID == "Space") { return; }
                // The parent is looked up by Pid in the same tree so its name can be sent as the
                // space name. A project whose Pid matches no node is ignored.
                MTreeNodeEntity parent = onlineSource.FindNodeById(node.Pid);
                if (node != null && parent != null)
                {
                    string spaceId = node.Pid;
                    // Projects under the placeholder "未分类" node have no real space, so an empty
                    // space id is sent. For example, a project with Pid "未分类" yields SpaceId ""
                    // and SpaceName "未分类工程".
                    if (node.Pid == "未分类")
                    {
                        spaceId = string.Empty;
                    }
                    this.ProjectId = node.Id;
                    // The selection is stored on the shared CooperationProxy instance.
                    // PermissionType is always set to 3, whatever permissions were checked while
                    // building the tree.
                    CooperationProxy.GetInstance().CollaborativeSpace = new Interface.CollaborativeSpace()
                    {
                        SpaceId = spaceId,
                        SpaceName = parent.Name,
                        PermissionType = 3,
                    };
                    // ProjectId is set before closing with true, so the caller can read it as the
                    // dialog's result.
                    CloseWindow(true);
                }
            }
            else 
            {
                if (selectCacheNode == null) { return; }
                MTreeNodeEntity node = SelectCacheNode;
                if (node.KindID == "Space") { return; }
                // Same flow as the team branch, but the parent is looked up in the cache tree.
                MTreeNodeEntity parent = cacheSource.FindNodeById(node.Pid);
                if (node != null && parent != null)
                {
                    // Here the placeholder check is on the parent node, and that node's Id is
                    // rewritten to empty in place. As a result, the SpaceId sent for an
                    // unclassified cached project is empty.
                    if (parent.Id == "未分类")
                    {
                        parent.Id = string.Empty;
                    }
                    this.ProjectId = node.Id;
                    CooperationProxy.GetInstance().CollaborativeSpace = new Interface.CollaborativeSpace()
                    {
                        SpaceId = parent.Id,
                        SpaceName = parent.Name,
                        PermissionType = 3,
                    };
                    CloseWindow(true);
                }
            }
        }

        /// <summary>
        /// 初始化数据
        /// </summary>
        public async Task InitData()
        {
            // The steps run in sequence, and the cache tree is built only after the online fetch
            // finishes. Each method catches its own exceptions, so a failed online load does not
            // stop the cache load.
            await InitOnlineData();
            await InitCacheData();
            // Team mode is the default once loading ends.
            IsTeam = true;
        }

        /// <summary>
        /// 初始化在线工程.
        /// </summary>
        private async Task InitOnlineData()
        {
            try
            {
                List<MTreeNodeEntity> dataSource = new List<MTreeNodeEntity>();
                // The root gets a fresh GUID so its id does not collide with server ids; space
                // nodes point at it through Pid.
                MTreeNodeEntity rootNode = new MTreeNodeEntity()
                {
                    Id = Guid.NewGuid().ToString(),
                    Name = "团队工程",
                    Pid = string.Empty,
                    KindID = "DataBase"
                };
                dataSource.Add(rootNode);
                onlineList.Add(rootNode);

                CooperationResult<List<CooperationTeamModel>>? rtn = null;
                var ser = CooperationProxy.GetClientService(CooperationProxy.GetInstance().ServerAddress);
                if (ser != null)
                {
                    rtn = await ser.TryGetAllTeam(CooperationProxy.GetInstance().CurrentUser.Id);
                    // If any fetch fails, the method returns before OnlineSource is assigned, so
                    // no partial tree is shown.
                    if (rtn.Flag != ResultFlag.Success)
                    {
                        SysMessageBox.Show(rtn.MsgValue);
                        return;
                    }
                }
                var spaces = rtn?.Target;

                CooperationResult<List<CooperationProjectModel>>? rsp = null;
                rsp = await ser.TryGetAllProjects(CooperationProxy.GetInstance().CurrentUser.Id);
                if (rsp.Flag != ResultFlag.Success)
                {
                    await SysMessageBox.Show(rsp.MsgValue);
                    return;
                }
                List<CooperationProjectModel> projects = rsp.Target;

                CooperationResult<List<CooperationBranchModel>>? rspa = null;
                rspa = await ser.TryGetAllBranchs(CooperationProxy.GetInstance().CurrentUser.Id);
                if (rspa.Flag != ResultFlag.Success)
                {
                    await SysMessageBox.Show(rspa.MsgValue);
                    return;
                }
                List<CooperationBranchModel> brabchs = rspa.Target;

                //未分类到空间下的工程
                List<CooperationProjectModel> noSpaceProject = projects.FindAll(a => string.IsNullOrEmpty(a.CollaborativeSpace));
                // The placeholder space node is added only when at least one project has no
                // CollaborativeSpace.
                if (noSpaceProject != null && noSpaceProject.Count > 0)
                {
                    MTreeNodeEntity emptySpaceNode = new MTreeNodeEntity()
                    {
                        Id = "未分类",
                        Name = "未分类工程",
                        Pid = rootNode.Id,
                        KindID = "Space"
                    };
                    rootNode.SubNodes.Add(emptySpaceNode);
                    onlineList.Add(emptySpaceNode);

                    CooperationResult<List<CooperationPermissionModel>>? rspPermissions = null;
                    // Permissions for unclassified projects are fetched with an empty space id and
                    // data id. Each real space below gets its own request.
                    rspPermissions = await ser.TryGetPermissions(CooperationProxy.GetInstance().CurrentUser.Id, string.Empty, string.Empty);
                    if (rspPermissions.Flag != ResultFlag.Success)
                    {
                        SysMessageBox.Show(rspPermissions.MsgValue);
                        return;
                    }

                    foreach (var project in noSpaceProject)
                    {
                        // An account named "admin", in any letter case, sees every project. Other
                        // accounts need a permission entry for their account and this project with
                        // bit 1 set in PermissionType. For example, 3 & 1 = 1 passes, while 2 & 1
                        // = 0 skips the project.
                        if (CooperationProxy.GetInstance().CurrentUser.Account.ToLower() != "admin" && !rspPermissions.Target.Exists(o => o.Account == CooperationProxy.GetInstance().CurrentUser.Account && o.DataID == project.ObjectID && (o.PermissionType & 1) == 1))
                        {
                            continue;
                        }
                        string projectName = project.ProjectName;
                        // When the project has a MainLineProjectId and a branch record whose
                        // ProjectId matches, the branch origin is appended. For example,
                        // FromBranch "main", FromRevision 2 and FromIteration 5 turn "Plan" into
                        // "Plan(main.2 (5))".
                        if (!string.IsNullOrEmpty(project.MainLineProjectId))
                        {
                            var subBranch = brabchs.Find(o => o.ProjectId == project.ObjectID);
                            if (subBranch != null)
                            {
                                string add = $"{subBranch.FromBranch}.{subBranch.FromRevision} ({subBranch.FromIteration})";
                                projectName += $"({add})";
                            }
                        }
                        MTreeNodeEntity projectNode = new MTreeNodeEntity()
                        {
                            Id = project.ObjectID,
                            Name = projectName,
                            Pid = emptySpaceNode.Id,
                            KindID = "Project"
                        };
                        emptySpaceNode.SubNodes.Add(projectNode);
                        onlineList.Add(projectNode);
                    }
                }

                // Each space in the team list becomes a child of the root, even when none of its
                // projects pass the permission check.
                foreach (var space in spaces)
                {
                    MTreeNodeEntity spaceNode = new MTreeNodeEntity()
                    {
                        Id = space.ID,
                        Name = space.Name,
                        Pid = rootNode.Id,
                        KindID = "Space"
                    };
                    rootNode.SubNodes.Add(spaceNode);
                    onlineList.Add(spaceNode);

                    if (projects != null)
                    {
                        CooperationResult<List<CooperationPermissionModel>>? rspPermissions = null;
                        rspPermissions = await ser.TryGetPermissions(CooperationProxy.GetInstance().CurrentUser.Id, space.ID, string.Empty);
                        if (rspPermissions.Flag != ResultFlag.Success)
                        {
                            SysMessageBox.Show(rspPermissions.MsgValue);
                            return;
                        }

                        foreach (var project in projects.FindAll(a => a.CollaborativeSpace == space.ID))
                        {
                            if (CooperationProxy.GetInstance().CurrentUser.Account.ToLower() != "admin" && !rspPermissions.Target.Exists(o => o.Account == CooperationProxy.GetInstance().CurrentUser.Account && o.DataID == project.ObjectID && (o.PermissionType & 1) == 1))
                            {
                                continue;
                            }
                            string projectName = project.ProjectName;
                            if (!string.IsNullOrEmpty(project.MainLineProjectId))
                            {
                                var subBranch = brabchs.Find(o => o.ProjectId == project.ObjectID);
                                if (subBranch != null)
                                {
                                    string add = $"{subBranch.FromBranch}.{subBranch.FromRevision} ({subBranch.FromIteration})";
                                    // Under a real space the suffix is joined with an underscore
                                    // instead, giving "Plan_main.2 (5)" for the same branch.
                                    projectName += $"_{add}";
                                }
                            }

                            MTreeNodeEntity projectNode = new MTreeNodeEntity()
                            {
                                Id = project.ObjectID,
                                Name = projectName,
                                Pid = space.ID,
                                KindID = "Project"
                            };
                            spaceNode.SubNodes.Add(projectNode);
                            onlineList.Add(projectNode);
                        }
                    }
                }
                // Only the root is placed in the collection; space and project nodes are reached
                // through SubNodes.
                OnlineSource = new ObservableCollection<MTreeNodeEntity>(dataSource);
            }
            catch (Exception ex)
            {
                // One known connection-timeout message is shown in Chinese; any other exception
                // text is shown as is.
                SysMessageBox.Show(ex.Message == "The host failed to connect. Timeout occured." ? "主机连接失败,超时。" : ex.Message);
            }
        }

        /// <summary>
        /// 初始化缓存工程.
        /// </summary>
        private async Task InitCacheData()
        {
            try
            {
                List<MTreeNodeEntity> dataSource = new List<MTreeNodeEntity>();
                MTreeNodeEntity rootNode = new MTreeNodeEntity()
                {
                    Id = Guid.NewGuid().ToString(),
                    Name = "缓存工程",
                    Pid = string.Empty,
                    KindID = "DataBase"
                };
                dataSource.Add(rootNode);
                cacheList.Add(rootNode);

                // Cached project ids are the names of .xml files in TempData, so a server project
                // appears here only if a matching file exists locally.
                List<string> cacheProject = GetCacheProjects();

                CooperationResult<List<CooperationProjectModel>>? rsp = null;
                var ser = CooperationProxy.GetClientService(CooperationProxy.GetInstance().ServerAddress);
                CooperationResult<List<CooperationTeamModel>> rtn = await ser.TryGetAllTeam(CooperationProxy.GetInstance().CurrentUser.Id);
                if (rtn.Flag != ResultFlag.Success)
                {
                    SysMessageBox.Show(rtn.MsgValue);
                    return;
                }
                rsp = await ser.TryGetAllProjects(CooperationProxy.GetInstance().CurrentUser.Id);
                if (rsp.Flag != ResultFlag.Success)
                {
                    SysMessageBox.Show(rsp.MsgValue);
                    return;
                }

                var spaces = rtn?.Target;
                List<CooperationProjectModel> projects = rsp.Target;
                List<CooperationProjectModel> noSpaceProject = projects.FindAll(a => string.IsNullOrEmpty(a.CollaborativeSpace));
                //未分类到空间下的工程
                if (noSpaceProject != null && noSpaceProject.Count > 0)
                {
                    MTreeNodeEntity emptySpaceNode = new MTreeNodeEntity()
                    {
                        Id = "未分类",
                        Name = "未分类",
                        Pid = rootNode.Id,
                        KindID = "Space"
                    };
                    rootNode.SubNodes.Add(emptySpaceNode);
                    cacheList.Add(emptySpaceNode);

                    foreach (var project in noSpaceProject)
                    {
                        // Unlike the online tree, no permission check applies here; the local file
                        // is the only filter.
                        if (cacheProject.Contains(project.ObjectID))
                        {
                            MTreeNodeEntity projectNode = new MTreeNodeEntity()
                            {
                                Id = project.ObjectID,
                                Name = project.ProjectName,
                                Pid = emptySpaceNode.Id,
                                KindID = "Project"
                            };
                            emptySpaceNode.SubNodes.Add(projectNode);
                            cacheList.Add(projectNode);
                        }
                    }
                }

                foreach (var space in spaces)
                {
                    MTreeNodeEntity spaceNode = new MTreeNodeEntity()
                    {
                        Id = space.ID,
                        Name = space.Name,
                        Pid = rootNode.Id,
                        KindID = "Space"
                    };
                    rootNode.SubNodes.Add(spaceNode);
                    onlineList.Add(spaceNode);

                    if (projects != null)
                    {
                        foreach (var project in projects.FindAll(a => a.CollaborativeSpace == space.ID))
                        {
                            if (cacheProject.Contains(project.ObjectID))
                            {
                                // Cached projects under a real space get kind "CacheProject",
                                // which the OK command's can-execute check accepts alongside
                                // "Project".
                                MTreeNodeEntity projectNode = new MTreeNodeEntity()
                                {
                                    Id = project.ObjectID,
                                    Name = project.ProjectName,
                                    Pid = space.ID,
                                    KindID = "CacheProject"
                                };
                                spaceNode.SubNodes.Add(projectNode);
                                cacheList.Add(projectNode);
                            }
                        }
                    }
                }
                // As in the online tree, a failed fetch returns before this assignment and leaves
                // CacheSource unset.
                CacheSource = new ObservableCollection<MTreeNodeEntity>(dataSource);
            }
            catch (Exception ex)
            {
                SysMessageBox.Show(ex.Message);
            }
        }
         
        /// <summary>
        /// 返回工程缓存列表.
        /// </summary>
        private List<string> GetCacheProjects()
        {
            List<string> projects = new List<string>();
            // TempData is created when missing, so the listing below returns an empty list instead
            // of failing.
            string tempPath = Path.Combine(Global.LocalConfigPath, "TempData");
            if (!Directory.Exists(tempPath)) { Directory.CreateDirectory(tempPath); }
            DirectoryInfo direction = new DirectoryInfo(tempPath);
            foreach (FileInfo fileInfo in direction.GetFiles())
            {
                // The extension comparison is case-sensitive, so only a lowercase ".xml" counts.
                // For example, "abc.xml" yields the id "abc".
                if (fileInfo.Extension == ".xml")
                {
                    projects.Add(fileInfo.Name.Replace(fileInfo.Extension, ""));
                }
            }
            return projects;
        }
    }
}
