/*
 * Drives the main menu's project lifecycle: creating, opening, reopening and closing local
 * projects, closing every open project, and creating, opening or tracing back team projects. All
 * state lives in shared singletons. DataStorageService holds the loaded project and its mode,
 * SwitchProjectsService keeps the keyed set of open projects and which one is active, and the
 * tree, view, menu and progress services mirror them on screen. Every close goes through the
 * private Ask… helpers, which prompt to save only when the status is Project_Modify and then close
 * the stored project and clear the tree themselves. Loading clears the tree and views, unbinds,
 * loads, rebinds, then resets menus.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;
using System.IO;
using Ursa.Controls;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using UrsaMessageBoxButton = Ursa.Controls.MessageBoxButton;
using UrsaMessageBoxResult = Ursa.Controls.MessageBoxResult;
using UrsaMessageBox = Ursa.Controls.MessageBox;
using UrsaMessageBoxIcon = Ursa.Controls.MessageBoxIcon;
using GARVELIO.MelveRel.Command.WholeCommand;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.ConfigurationCache;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.UI;
using GARVELIO.MelveRel.UI.DiagramModeling;
using GARVELIO.MelveRel.UI.ViewModels;
using GARVELIO.MelveRel.UI.Views;

namespace GARVELIO.MelveRel.App.InterfaceImpl
{
    /// <summary>
    /// 项目管理
    /// </summary>
    public class MainFuncOperateImpl : IMainFuncOperate
    {
        /// <summary>
        /// 创建新的工程
        /// </summary>
        async void IMainFuncOperate.CreateProject()
        {
            // A loaded team project must be fully closed first. onlyClose and isTeam are both
            // true, so CloseProject empties the open-project set instead of switching to another
            // project. A false result means the user cancelled the save prompt, and creation stops
            // before any dialog opens.
            if (DataStorageService.Instance().ProjectInstance != null && DataStorageService.Instance().ProjectMode == ProjectMode.Team)
            {
                if(!await GlobalInterfaceController.Instance().MainFuncOperate.CloseProject(true, true))
                {
                    return;
                }
            }
            // Called before the create dialog and before the new project is added at the end of
            // the load, so the record is taken while the previous project is still the active one.
            SwitchProjectsService.Instance().RecordProject();
            IWindowService windowService = CommonServiceProvider.GetService<IWindowService>();
            CreateNewProjectViewModel createNewProjectViewModel = new CreateNewProjectViewModel();
            // The view model must have its project models filled before the window shows.
            // ShowWindow<bool> yields true only on confirmation, and any other result leaves the
            // current project and UI as they were.
            createNewProjectViewModel.InitProjectModels();
            if (await windowService.ShowWindow<bool>(createNewProjectViewModel))
            {
                // The tree and views are cleared on the calling thread first. Only the tree load
                // and the registration of the project run inside Task.Run, and the progress box is
                // closed once that task finishes.
                ProgressService.Instance().Show("正在加载模型浏览区...", "");
                ProductTreeServiceProxyer.Instance().ClearTreeNode();
                GlobalInterfaceController.Instance().MainViewOperate.CloseAllView();
                await Task.Run(() => {
                    // The empty node list and empty string are the same arguments every tree load
                    // in this class passes.
                    ProductTreeServiceProxyer.Instance().LoadTreeData(new List<MTreeNodeEntity>(), "");                    
                    SwitchProjectsService.Instance().AddProject();
                });
                ProgressService.Instance().Close();
                // Rebinding, the OpenProject menu state, hidden annotations and a reselected
                // property panel are the same finishing steps the local open path uses.
                GlobalInterfaceController.Instance().MainViewOperate.ResetBinding(true);
                MenuEnabledService.Instance().ResetMenuEnabled(MenuAction.OpenProject);
                // The whole-command service is disposed here as after every open and close in this
                // class.
                WholeCommandService.Instance().Dispose();
                GlobalInterfaceController.Instance().PropertyOperate.HideAnnotate();
                GlobalInterfaceController.Instance().PropertyOperate.SelectedProperty();
                #region 选择图框
                // Shown only when the create dialog asked for a frame. ShowDialog is not awaited,
                // so the method ends while the frame window is still open. Its owner is the main
                // window under a classic desktop lifetime and null otherwise.
                if (createNewProjectViewModel.IsSelectFrameView == true)
                {
                    var selectFrameView = new SelectFrameView(new SelectFrameViewModel());
                    selectFrameView.ShowDialog(Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop ? desktop.MainWindow : null);
                }
                #endregion
            }
        }
        /// <summary>
        /// 打开项目
        /// </summary>
        async Task IMainFuncOperate.OpenProject(string fullPath, bool isWelcomeView = false)
        {
            // A non-empty fullPath is used as given with no picker. Only a null or empty fullPath
            // opens the file dialog, and an empty pick ends the method before anything is closed.
            string path = fullPath;
            if (string.IsNullOrEmpty(fullPath))
            {
                IFileOperateService fileService = CommonServiceProvider.GetService<IFileOperateService>();
                //判断是否是平台工程模式
                if (Global.IsPlatformProject && !string.IsNullOrWhiteSpace(Global.PlatformProjectPath))
                {
                    // In platform-project mode the picker opens in Global.PlatformProjectPath. An
                    // empty pick returns before the folder check runs.
                    string selectPath = await fileService.OpenFileAsync("请选择打开的工程文件", "工程文件|*.garvelio;工程文件|*.modzip;备份文件|*.wrpbak", Global.PlatformProjectPath);
                    path = selectPath;
                    var saveCurrentPath = Path.GetDirectoryName(path);
                    if(string.IsNullOrWhiteSpace(path)) { 
                        return; 
                    }
                    // The chosen file's folder is compared with the setting as a plain ordinal
                    // string. For example, C:\P\a.garvelio passes only when the setting is exactly
                    // C:\P, and not when it is C:\P\ or differs in casing.
                    if (saveCurrentPath != Global.PlatformProjectPath)
                    {
                        await UrsaMessageBox.ShowAsync("请选择平台工程目录下的文件。", "提示", UrsaMessageBoxIcon.Warning);
                        return;
                    }
                }
                else
                {
                    // Outside platform mode any folder is accepted. The filter offers the two
                    // project extensions and the backup extension.
                    string selectPath = await fileService.OpenFileAsync("请选择打开的工程文件", "工程文件|*.garvelio;工程文件|*.modzip;备份文件|*.wrpbak");
                    path = selectPath;
                    if(string.IsNullOrWhiteSpace(path)) { 
                        return;
                    }
                }
            }
            // This check runs only after a path is known, so cancelling the picker leaves a loaded
            // team project untouched. Closing it empties the open-project set, as in
            // CreateProject.
            if (DataStorageService.Instance().ProjectInstance != null && DataStorageService.Instance().ProjectMode == ProjectMode.Team)
            {
                if (!await GlobalInterfaceController.Instance().MainFuncOperate.CloseProject(true,true))
                {
                    return;
                }
            }
            // The active project's key is kept before RecordProject, so the same project can be
            // reactivated if the user cancels the save prompt in the reopen branch below.
            string key = SwitchProjectsService.Instance().ProjectKey;
            SwitchProjectsService.Instance().RecordProject();
            // ClearSimulationInfo is a delegate that may be unset, hence the null-conditional
            // invoke.
            SimulationDiagramService.Instance.ClearSimulationInfo?.Invoke();

            // The path is already among the open projects, so the user chooses between keeping it
            // and reloading it from disk. No leaves everything as it is, and when called from the
            // welcome view it also closes that page.
            if (SwitchProjectsService.Instance().IsExistProjectByPath(path))
            {
                var result = await UrsaMessageBox.ShowAsync("工程" + SwitchProjectsService.Instance().CurrentProject.ProjectInstance.ProjectService.ProjectName + "已经被打开，是否关闭后重新打开？", "询问", UrsaMessageBoxIcon.Question, UrsaMessageBoxButton.YesNo);
                if (result == UrsaMessageBoxResult.No)
                {
                    ProgressService.Instance().Close();
                    if (isWelcomeView)
                    {
                        GlobalInterfaceController.Instance().MainViewOperate.CloseWelcomePage();
                    }
                    return;
                }
                // On Yes, the stored project is closed without the full close and the validation
                // results are cleared. CurrentProject's entry is removed from the open set before
                // the save prompt runs.
                DataStorageService.Instance().CloseProject(false);
                GlobalInterfaceController.Instance().ValidationResultOperate.ClearValidationResult();
                DataStorageService.Instance().ChangeProject();
                SwitchProjectsService.Instance().RemoveProject(SwitchProjectsService.Instance().CurrentProject.modzipPath);
                // Cancel in the save prompt reactivates and reloads the project that was active at
                // entry (key). Yes, No or None go on to reload path.
                if (await AskBeforeCloseProject() == UrsaMessageBoxResult.Cancel)
                {
                    ProgressService.Instance().Show("正在加载模型浏览区...", "");
                    SwitchProjectsService.Instance().ActivatedProject(key);
                    DataStorageService.Instance().ChangeProject();
                    ProgressService.Instance().Close();
                }
                else
                {
                    // This is the same load as a fresh open, but run inside Task.Run. If
                    // OpenProject returns false nothing is registered, yet the recorded diagrams
                    // are still reopened and the views rebound afterwards.
                    ProgressService.Instance().Show("正在加载模型浏览区...", "");
                    ProductTreeServiceProxyer.Instance().ClearTreeNode();
                    GlobalInterfaceController.Instance().MainViewOperate.CloseAllView();
                    GlobalInterfaceController.Instance().MainViewOperate.ResetBinding(false);
                    await Task.Run(() =>
                    {
                        if (DataStorageService.Instance().OpenProject(path))
                        {
                            //重置项目为本地模式
                            DataStorageService.Instance().ResetProjectMode(ProjectMode.Local);
                            ProductTreeServiceProxyer.Instance().LoadTreeData(new List<MTreeNodeEntity>(), "");
                            SwitchProjectsService.Instance().AddProject();
                        }
                    });
                    ProgressService.Instance().Close();
                    GlobalInterfaceController.Instance().MainViewOperate.OpenRecordDiagrams();
                    GlobalInterfaceController.Instance().MainViewOperate.ResetBinding(true);
                    MenuEnabledService.Instance().ResetMenuEnabled(MenuAction.OpenProject);
                    GlobalInterfaceController.Instance().PropertyOperate.SelectedProperty();
                }
                // The reopen branch ends here and skips both the lock check and the final dispose
                // below.
                return;
            }
            //被另一个客户端打开
            if (FileOperationService.Instance().FileIsLocked(path))
            {
                await UrsaMessageBox.ShowAsync("该工程文件已经被另一个客户端打开,请选择其他工程文件", "提示", UrsaMessageBoxIcon.Information);
                ProgressService.Instance().Close();
                return;
            }
            // The rest runs through the UI dispatcher. The animation cache, the left-bottom
            // operate area, the tree and the views are cleared and bindings dropped before
            // loading.
            await Dispatcher.UIThread.InvokeAsync(async () =>
            {                
                SimulationDiagramService.Instance.ClearAnimationCache();
                GlobalInterfaceController.Instance().MainViewOperate.CloseOperateArea(OperateAreaType.TabControlLeftBottom);
                ProductTreeServiceProxyer.Instance().ClearTreeNode();
                GlobalInterfaceController.Instance().MainViewOperate.CloseAllView();
                GlobalInterfaceController.Instance().MainViewOperate.ResetBinding(false);
                // The loading delegate does its work synchronously and returns a completed task. A
                // false OpenProject skips the mode reset, tree load and registration, but the
                // finishing steps after it still run.
                await ProgressService.Instance().RunWithLoadingAsync("正在加载模型浏览区...", () =>
                {
                    if (DataStorageService.Instance().OpenProject(path))
                    {
                        //重置项目为本地模式
                        DataStorageService.Instance().ResetProjectMode(ProjectMode.Local);
                        ProductTreeServiceProxyer.Instance().LoadTreeData(new List<MTreeNodeEntity>(), "");
                        SwitchProjectsService.Instance().AddProject();
                    }
                    return Task.CompletedTask;
                });
                MenuEnabledService.Instance().ResetMenuEnabled(MenuAction.OpenProject);
                GlobalInterfaceController.Instance().MainViewOperate.OpenRecordDiagrams();
                GlobalInterfaceController.Instance().MainViewOperate.ResetBinding(true);
                GlobalInterfaceController.Instance().PropertyOperate.HideAnnotate();
                GlobalInterfaceController.Instance().PropertyOperate.SelectedProperty();
            });
            // Runs after the dispatcher call has completed.
            WholeCommandService.Instance().Dispose();
        }
        /// <summary>
        /// 切换项目加载树
        /// </summary>
        void IMainFuncOperate.ReopenProject(ProjectMode projectMode)
        {
            // Reloads the tree for the project already held in DataStorageService under the mode
            // passed in, with no save prompt, progress box or rebinding. The mode set is
            // projectMode as given.
            ProductTreeServiceProxyer.Instance().ClearTreeNode();
            GlobalInterfaceController.Instance().MainViewOperate.CloseAllView();
            //重置项目为本地模式
            DataStorageService.Instance().ResetProjectMode(projectMode);
            ProductTreeServiceProxyer.Instance().LoadTreeData(new List<MTreeNodeEntity>(), "");
        }
        /// <summary>
        /// 关闭当前打开的工程
        /// </summary>
        async Task<bool> IMainFuncOperate.CloseProject(bool onlyClose = false,bool isTeam=false)
        {
            SimulationDiagramService.Instance.ClearSimulationInfo?.Invoke();
            // Only Cancel stops the close and returns false. Yes, No and None all go on; dismissing
            // the dialog counts as Cancel.
            if (await AskBeforeCloseProject() == UrsaMessageBoxResult.Cancel)
            {
                return false;
            }
            // From here the close always completes. The tree, validation results and views are
            // cleared, the bottom-menu error text is emptied and bindings are dropped. The work
            // context and stored instance are then set to null before the stored project is
            // closed.
            ProductTreeServiceProxyer.Instance().ClearTreeNode();
            GlobalInterfaceController.Instance().ValidationResultOperate.ClearValidationResult();
            GlobalInterfaceController.Instance().MainViewOperate.CloseAllView();
            GlobalInterfaceController.Instance().BottomMenuOperate.RefreshError("");
            GlobalInterfaceController.Instance().MainViewOperate.ResetBinding(false);
            SingleApp.Instance().CurrentWork.ChangeProject(null);
            DataStorageService.Instance().SetProjectInstance(null);
            DataStorageService.Instance().CloseProject(true);
            // Set only when another open project takes over, which suppresses the welcome page
            // below.
            bool isNextProject = false;
            // A team close empties the whole open-project set and sets the menus for no instance.
            // No other project is loaded, no welcome page is shown and the left-bottom area is
            // left as it is.
            if (isTeam)
            {
                if (SwitchProjectsService.Instance().DictionaryProjects != null)
                {
                    SwitchProjectsService.Instance().DictionaryProjects.Clear();
                }
                MenuEnabledService.Instance().ResetMenuEnabled(MenuAction.CloseInstanceProject);
            }
            else
            {
                // A local close makes another open project current if one exists. It is loaded
                // through ChangeProject in Local mode and its tree rebuilt with the switch loader.
                // Bindings are restored even when ChangeProject fails.
                if (SwitchProjectsService.Instance().FindNextProject())
                {
                    ProgressService.Instance().Show("打开工程", "正在加载工程数据...");
                    if (DataStorageService.Instance().ChangeProject())
                    {
                        //重置项目为本地模式
                        DataStorageService.Instance().ResetProjectMode(ProjectMode.Local);
                        ProductTreeServiceProxyer.Instance().SwitchProjectLoadTreeData(new List<MTreeNodeEntity>(), "");
                    }
                    GlobalInterfaceController.Instance().MainViewOperate.ResetBinding(true);
                    ProgressService.Instance().Close();
                    isNextProject = true;
                }
                else if (DataStorageService.Instance().ProjectMode == ProjectMode.Team)
                {
                    MenuEnabledService.Instance().ResetMenuEnabled(MenuAction.CloseInstanceProject);
                }
                else
                {
                    MenuEnabledService.Instance().ResetMenuEnabled();
                }
                // onlyClose shows the welcome page only when nothing replaced the closed project.
                // CloseAllProject uses the same flag the other way round.
                if (onlyClose&& !isNextProject)
                {
                    GlobalInterfaceController.Instance().MainViewOperate.ShowWelcomePage();
                }
                GlobalInterfaceController.Instance().MainViewOperate.CloseOperateArea(OperateAreaType.TabControlLeftBottom);
            }
            // True means the project was closed. CreateProject, OpenProject and HistoricalTracing
            // stop only on false.
            return true;
        }
        /// <summary>
        /// 关闭所有打开的工程
        /// </summary>
        async Task<bool> IMainFuncOperate.CloseAllProject(bool onlyClose = false)
        {
            // This uses the opposite convention from CloseProject: true is returned only when the
            // user cancels, and false once everything is closed. So CreateTeamProject aborts on
            // true and OpenTeamProject proceeds on false.
            SimulationDiagramService.Instance.ClearSimulationInfo?.Invoke();
            var currentKey = SwitchProjectsService.Instance().ProjectKey;
            if (currentKey!=null && SwitchProjectsService.Instance().DictionaryProjects != null)
            {

                //先遍历列表倒序
                var keysList = SwitchProjectsService.Instance().DictionaryProjects.Keys.Reverse().ToList();
                //获取关闭的工程 对keysList重新排序
                keysList.Remove(currentKey);
                // The order is the open keys reversed, with the current key moved to the front.
                // With keys A, B, C and B current, reversing gives C, B, A, removing B gives C, A,
                // and the insert gives B, C, A. An empty current key is removed but not put back.
                if (!string.IsNullOrEmpty(currentKey))
                {
                    keysList.Insert(0, currentKey);
                }
                foreach (string key in keysList)
                {
                    // Every key except the current one is activated and loaded before its prompt,
                    // so the dialog and any save act on that project. The current key is already
                    // loaded.
                    if (key != currentKey)
                    {
                        //取对应的工程信息
                        SwitchProjectsService.Instance().ActivatedProject(key);
                        DataStorageService.Instance().ChangeProject();
                    }
                    //查看工程是否存在更改询问提示
                    SysDialogResult dialogResult =await AskBeforeCloseAllProject(key);
                    // Cancel ends the whole close-all and returns true. Projects handled earlier
                    // in the loop stay closed. If the cancelled project is not the one current at
                    // entry, the tree and views are rebuilt in Local mode for whichever project is
                    // active at that moment.
                    if (dialogResult == SysDialogResult.Cancel)
                    {
                        if (key != currentKey)
                        {
                            //切换回原来的工程
                            ProgressService.Instance().Show("打开工程", "正在加载模型浏览区...");
                            DataStorageService.Instance().ResetProjectMode(ProjectMode.Local);
                            ProductTreeServiceProxyer.Instance().ClearTreeNode();
                            GlobalInterfaceController.Instance().MainViewOperate.CloseAllView();
                            ProductTreeServiceProxyer.Instance().SwitchProjectLoadTreeData(new List<MTreeNodeEntity>(), "");
                            GlobalInterfaceController.Instance().MainViewOperate.ResetBinding(true);
                            ProgressService.Instance().Close();
                        }
                        return true;
                    }
                    //关闭所有打开的项目不询问
                    else if(dialogResult == SysDialogResult.SaveAll|| dialogResult == SysDialogResult.GiveUpAll)
                    {
                        ProgressService.Instance().Show("关闭工程", "正在关闭工程...");
                        GlobalInterfaceController.Instance().ValidationResultOperate.ClearValidationResult();
                         var reversedKeysList = SwitchProjectsService.Instance().DictionaryProjects.Keys.Reverse();
                        //遍历打开的工程列表
                        foreach (string key2 in reversedKeysList)
                        {
                            //根据key切换所需工作区
                            SwitchProjectsService.Instance().ActivatedProject(key2);
                            DataStorageService.Instance().ChangeProject();
                            // This overload saves or discards each modified project according to
                            // the choice, and simply closes each unmodified one.
                            await AskBeforeCloseAllProject(dialogResult);
                            GlobalInterfaceController.Instance().ValidationResultOperate.ClearValidationResult();
                        }
                        ProgressService.Instance().Close();
                        break;
                    }
                    else
                    {
                        // Yes, No or None mean this project is done, and the loop moves to the
                        // next key.
                        GlobalInterfaceController.Instance().ValidationResultOperate.ClearValidationResult();
                    }
                }
            }
            // Reached after the loop, or at once when there is no current key or no open-project
            // set. The welcome page is shown unless onlyClose is set, and the menus are reset
            // first to the default and then to the no-instance state.
            GlobalInterfaceController.Instance().MainViewOperate.CloseAllView();
            GlobalInterfaceController.Instance().MainViewOperate.ResetBinding(false);
            if (!onlyClose)
            {
                GlobalInterfaceController.Instance().MainViewOperate.ShowWelcomePage();
            }            
            MenuEnabledService.Instance().ResetMenuEnabled();
            MenuEnabledService.Instance().ResetMenuEnabled(MenuAction.CloseInstanceProject);
            GlobalInterfaceController.Instance().ValidationResultOperate.ClearValidationResult();
            GlobalInterfaceController.Instance().MainViewOperate.CloseOperateArea(OperateAreaType.TabControlLeftBottom);
            return false;
        }
        #region 团队工程
        /// <summary>
        /// 创建团队工程
        /// </summary>
        async Task IMainFuncOperate.CreateTeamProject()
        {
            // A user without create permission gets a message, and nothing is closed.
            if (!CooperatingServiceProxyer.Instance().IsAllowCreateProject)
            {
                await SysMessageBox.Show("当前用户不能创建团队工程", "提示");
                return;
            }
            // All open projects are closed first. A true result here means the user cancelled one
            // of the save prompts.
            if (await (this as IMainFuncOperate).CloseAllProject(true))
            {
                return;
            }
            ProjectInstance projectInstance = null;
            bool IsSelectedFrameView = false;
            // When offline, the method ends with no message after everything above has already
            // been closed.
            if (await CooperatingServiceProxyer.Instance().IsOnline())
            {
                var createProjectView = new CreateTeamProjectView();
                var vm = new CreateTeamProjectViewModel();
                createProjectView.DataContext = vm;
                var mainWindow = Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop ? desktop.MainWindow : null;
                // Only a true dialog result copies the project instance and frame choice from the
                // view model. A null instance ends the method.
                if (await createProjectView.ShowDialog<bool>(mainWindow))
                {
                    projectInstance = vm.ProjectInstance;
                    IsSelectedFrameView = vm.IsSelectedFrameView;
                }
                if (projectInstance != null)
                {
                    // On success the tree is loaded directly on the current thread, with no
                    // progress box or Task.Run, and the UI is put into the team-project state.
                    if (await CooperatingServiceProxyer.Instance().CreateTeamProject(projectInstance))
                    {
                        ProductTreeServiceProxyer.Instance().LoadTreeData(new List<MTreeNodeEntity>(), "");
                        GlobalInterfaceController.Instance().MainViewOperate.CloseAllView();
                        GlobalInterfaceController.Instance().MainViewOperate.ResetBinding(true);
                        MenuEnabledService.Instance().ResetMenuEnabled(MenuAction.OpenTeamProject);
                        #region 选择图框
                        // The frame dialog is not awaited, so locking and the steps after it run
                        // while that window is open.
                        if (IsSelectedFrameView == true)
                        {
                            var selectFrameView = new SelectFrameView(new SelectFrameViewModel());
                            selectFrameView.ShowDialog(mainWindow);
                        }
                        #endregion

                        //创建工程实例后，修改团队工程锁定状态
                        DataItem dataItem = null;
                        // The new project's data item is looked up by the project key in the
                        // current work context and locked only if it is found. A missing item
                        // skips locking without a message.
                        if (SingleApp.Instance().CurrentWork.TryGetDataItem(SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.Key, out dataItem))
                        {
                            await CooperatingServiceProxyer.Instance().Lock(dataItem, true);
                        }
                        //增加模型库原件拖拽添加
                        CooperatingServiceProxyer.Instance().UseMetaModel();
                        // Team projects show annotations, while the local create and open paths
                        // hide them.
                        GlobalInterfaceController.Instance().PropertyOperate.ShowAnnotate();
                        GlobalInterfaceController.Instance().PropertyOperate.SelectedProperty();
                        WholeCommandService.Instance().Dispose();
                    }
                }
            }          
        }
        /// <summary>
        /// 打开团队工程
        /// </summary>
        async Task IMainFuncOperate.OpenTeamProject()
        {
            // Item1 identifies the chosen project and Item2 is a flag passed on to
            // OpenTeamProject. An empty Item1 means nothing was chosen, and nothing is closed.
            var tupleVlue = await CooperatingServiceProxyer.Instance().OpenTeamProjectTree(true);
            if (!string.IsNullOrEmpty(tupleVlue.Item1))
            {
                // Under CloseAllProject's convention, false means every project was closed, so
                // only then is the team project opened.
                if (!await GlobalInterfaceController.Instance().MainFuncOperate.CloseAllProject(true))
                {
                    if (await CooperatingServiceProxyer.Instance().OpenTeamProject(tupleVlue.Item1, tupleVlue.Item2))
                    {
                        try
                        {
                            GlobalInterfaceController.Instance().MainViewOperate.CloseAllView();
                            // The loading window runs its task on a worker thread; the tree is loaded on the UI thread.
                            await ProgressService.Instance().RunWithLoadingAsync("正在加载工程数据,请稍等...", () => Dispatcher.UIThread.InvokeAsync(() =>
                            {
                                ProductTreeServiceProxyer.Instance().LoadTreeData(new List<MTreeNodeEntity>(), "");
                                // The team projects it uses, attached again on opening, hang in the tree as 使用协同工程 hangs them.
                                ProductTreeServiceProxyer.Instance().UseTeamProject(SingleApp.Instance().CurrentWork.ProjectMode.ReferencedProject.ToArray());
                                SwitchProjectsService.Instance().AddProject();
                            }).GetTask());
                            GlobalInterfaceController.Instance().MainViewOperate.ResetBinding(true);
                            MenuEnabledService.Instance().ResetMenuEnabled(MenuAction.OpenTeamProject);
                            // When the flag is false, the project status is set to Project_Modify
                            // through the main view.
                            if (!tupleVlue.Item2)
                            {
                                GlobalInterfaceController.Instance().MainViewOperate.SetProjectStatus(ProjectStatus.Project_Modify);
                            }
                            GlobalInterfaceController.Instance().PropertyOperate.ShowAnnotate();
                            GlobalInterfaceController.Instance().PropertyOperate.SelectedProperty();
                            WholeCommandService.Instance().Dispose();                            
                        }
                        catch (Exception)
                        {
                             // An exception during loading ends the method here. IsOnline is
                             // started and its task discarded, and the exception is not rethrown.
                             _ = CooperatingServiceProxyer.Instance().IsOnline();                            
                        }                      
                    }
                }
            }
        }
        /// <summary>
        /// 历史溯源
        /// </summary>
        async void IMainFuncOperate.HistoricalTracing()
        {
            // With no loaded project, both the id and the name passed on are null.
            string projectId = DataStorageService.Instance().ProjectInstance?.ProjectService.Key;
          // The first call returns a tuple. An empty Item1 ends the method with the current
          // project still open.
          var tupleVlue= await CooperatingServiceProxyer.Instance().HistoricalTracing(projectId, DataStorageService.Instance().ProjectInstance?.ProjectService.ProjectName);
            if (string.IsNullOrEmpty(tupleVlue.Item1))
            {
                return;
            }            
            // The current project is closed as a team project, which empties the open-project set.
            // A false result means the user cancelled the save prompt.
            var isClose= await GlobalInterfaceController.Instance().MainFuncOperate.CloseProject(true, true);
            
            if(!isClose)
            {
                return;
            }
            // The second overload takes the whole tuple and the project id. Only a true result
            // reloads the tree and views.
            if (await CooperatingServiceProxyer.Instance().HistoricalTracing(tupleVlue ,projectId))
            {
                try
                {
                    ProgressService.Instance().Show("正在加载工程数据,请稍等...", "");
                    ProductTreeServiceProxyer.Instance().ClearTreeNode();
                    GlobalInterfaceController.Instance().MainViewOperate.CloseAllView();
                    // The tree is loaded on the UI thread, as the open path does.
                    await Dispatcher.UIThread.InvokeAsync(() => {
                        ProductTreeServiceProxyer.Instance().LoadTreeData(new List<MTreeNodeEntity>(), "");
                        SwitchProjectsService.Instance().AddProject();
                    });
                    GlobalInterfaceController.Instance().MainViewOperate.ResetBinding(true);
                    ProgressService.Instance().Close();
                    //云端下载的数据ProjectType修改为“客户端”
                    if (tupleVlue.Item2 == 2)
                    {
                        // The team-project menu state is applied only when Item2 equals 2. Any
                        // other value leaves the no-instance menu state set by the close above.
                        MenuEnabledService.Instance().ResetMenuEnabled(MenuAction.OpenTeamProject);
                    }
                    WholeCommandService.Instance().Dispose();
                }
                catch (Exception)
                {
                    _ = CooperatingServiceProxyer.Instance().IsOnline();                                        
                }
                finally
                {
                    // Progress is closed here on every path, so on success Close runs twice.
                    ProgressService.Instance().Close();
                }               
            }             
        }
        #endregion

        #region 清空项目文件打开的图形
        /// <summary>
        /// 清空项目文件打开的图形
        /// </summary>
        void IMainFuncOperate.RemoveHideOpenDiagram(string key)
        {
            // Both overloads pass straight through to HideOpenDiagramService: this one with the
            // project key, the other with no key.
            HideOpenDiagramService.Instance().RemoveProjectCanvas(key);
        }
        void IMainFuncOperate.RemoveHideOpenDiagram()
        {
            HideOpenDiagramService.Instance().RemoveProjectCanvas();
        }
        void IMainFuncOperate.RemoveWholeCommand()
        {
            WholeCommandService.Instance().Dispose();
        }
        #endregion
        #region 私有方法
        /// <summary>
        /// Asks whether to save only when the loaded project's status is Project_Modify, and
        /// returns the button chosen. An unmodified or missing project returns None. For every
        /// result except Cancel, the stored project is closed, the tree cleared and the command
        /// service disposed here, so the project is no longer loaded when a caller resumes.
        /// </summary>
        private async Task<UrsaMessageBoxResult> AskBeforeCloseProject()
        {
            //团队工程检出询问关闭
            if (DataStorageService.Instance().ProjectInstance?.ProjectService?.Status == ProjectStatus.Project_Modify)
            {
                // The wording depends on whether the project is a team project.
                var msgBoxResult = await UrsaMessageBox.ShowAsync(DataStorageService.Instance().ProjectMode==ProjectMode.Team? "当前团队工程数据有变更，请确认是否保存？": "请确认是否保存当前工程？", "询问", UrsaMessageBoxIcon.Question,
                    UrsaMessageBoxButton.YesNoCancel);
                switch (msgBoxResult)
                {
                    case UrsaMessageBoxResult.Yes:
                        if (DataStorageService.Instance().ProjectMode == ProjectMode.Team)
                        {
                            // A false submit asks whether to keep a local copy. True or null go
                            // straight on to the close below.
                            bool? submitCheckRes = await CooperatingServiceProxyer.Instance().SubmitTeamProject();
                            if (submitCheckRes == false)
                            {
                                var submitResult = await SysMessageBox.Show("服务连接异常提交失败,是否保存在本地?", "询问", SysMessageBoxButtons.YesNo);
                                if (SysDialogResult.Yes == submitResult)
                                {
                                    CooperatingServiceProxyer.Instance().SaveToLocal();
                                }                                
                            }                            
                            MenuEnabledService.Instance().ResetMenuEnabled(MenuAction.CloseInstanceProject);
                        }
                        else
                        {
                            // A local save writes the project data and then the configuration.
                            // FindNextProject decides only the menu reset here, and CloseProject
                            // looks for the next project again after this returns.
                            DataStorageService.Instance().SaveProjectData(true);
                            //更新工程配置
                            LocalConfiger.Instance().WriteConfig();
                            //本地工程只有一个重置为工程工具，多个为转跳下个工程
                            if (!SwitchProjectsService.Instance().FindNextProject())
                            {
                                MenuEnabledService.Instance().ResetMenuEnabled();
                            }
                        }
                        // The shared Yes tail closes the stored project, clears the tree and
                        // unbinds. It then marks the work context's project as checked in when one
                        // exists, and disposes the command service.
                        DataStorageService.Instance().CloseProject();
                        ProductTreeServiceProxyer.Instance().ClearTreeNode();
                        GlobalInterfaceController.Instance().MainViewOperate.ResetBinding(false);
                        if (SingleApp.Instance().CurrentWork?.ProjectMode != null) SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.Status = ProjectStatus.Project_Check_In;//设置关闭工程默认未修改
                        WholeCommandService.Instance().Dispose();
                        return UrsaMessageBoxResult.Yes;
                    case UrsaMessageBoxResult.No:
                        // No in team mode still writes a local copy before releasing the
                        // permission. In local mode only the configuration is written, so changes
                        // to project data are not saved.
                        if (DataStorageService.Instance().ProjectMode == ProjectMode.Team)
                        {
                            CooperatingServiceProxyer.Instance().SaveToLocal();
                            CooperatingServiceProxyer.Instance().ReleasePermission();
                            MenuEnabledService.Instance().ResetMenuEnabled(MenuAction.CloseInstanceProject);
                        }
                        else
                        {
                            //更新工程配置
                            LocalConfiger.Instance().WriteConfig();
                            //本地工程只有一个重置为工程工具，多个为转跳下个工程
                            if (!SwitchProjectsService.Instance().FindNextProject())
                            {
                                MenuEnabledService.Instance().ResetMenuEnabled();
                            }
                        }
                        // Same tail as Yes, except that bindings are not reset here.
                        DataStorageService.Instance().CloseProject();
                        ProductTreeServiceProxyer.Instance().ClearTreeNode();
                        if (SingleApp.Instance().CurrentWork?.ProjectMode != null) SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.Status = ProjectStatus.Project_Check_In;//设置关闭工程默认未修改
                        WholeCommandService.Instance().Dispose();
                        return UrsaMessageBoxResult.No;
                    case UrsaMessageBoxResult.Cancel:
                        return UrsaMessageBoxResult.Cancel;
                    // Any other dialog result is treated as Cancel and closes nothing.
                    default:
                        return UrsaMessageBoxResult.Cancel;
                }
            }
            // An unmodified or missing project is closed without a prompt and the property panel
            // cleared. None is returned, and callers go on with it as they do with Yes or No.
            DataStorageService.Instance().CloseProject();
            ProductTreeServiceProxyer.Instance().ClearTreeNode();
            GlobalInterfaceController.Instance().PropertyOperate.ShowProperty(null);
            WholeCommandService.Instance().Dispose();
            return UrsaMessageBoxResult.None;
        }
        
        /// <summary>
        /// Prompts for one project during close-all, where key marks the project being asked about.
        /// When any other open project is also modified, the dialog adds Save All and Give Up All.
        /// Example: three open projects, with this one and one other modified, give a count of 1
        /// and the extended dialog. If only this one is modified, the plain Yes/No/Cancel dialog is
        /// used. DictionaryProjects is read without a null check; CloseAllProject checks it before
        /// calling.
        /// </summary>
        private async Task<SysDialogResult> AskBeforeCloseAllProject(string key)
        {
            //团队工程检出询问关闭
            if (DataStorageService.Instance().ProjectInstance?.ProjectService?.Status == ProjectStatus.Project_Modify)
            {
                string showProjectName = DataStorageService.Instance().ProjectInstance.ProjectService.ProjectCaption;
                string ShowMesage = DataStorageService.Instance().ProjectMode == ProjectMode.Team ? "团队工程【" + showProjectName + "】数据有变更，请确认是否保存？" : "请确认是否保存" + showProjectName + "？";
                //查询打开的工程中大于一个时才显示全部确认
                if (SwitchProjectsService.Instance().DictionaryProjects.Where(o => o.Key != key && o.Value.ProjectInstance?.ProjectService?.Status == ProjectStatus.Project_Modify).Count()>0)
                {
                    //查询保存值之外，是否存在检出状态的工程
                    var msgBoxResult = await SysMessageBox.Show(ShowMesage, "询问", SysMessageBoxButtons.YesNoCancelAllGiveUp);
                    switch (msgBoxResult)
                    {
                        //保存操作
                        case SysDialogResult.Yes:
                            // Yes and Save All both save now. The returned value tells
                            // CloseAllProject whether to carry on one project at a time or apply
                            // the choice to every project.
                            await SaveProject();
                            return SysDialogResult.Yes;
                        //全部保存操作
                        case SysDialogResult.SaveAll:
                            await SaveProject();
                            return SysDialogResult.SaveAll;
                        //放弃操作
                        case SysDialogResult.No:
                            // No and Give Up All both discard through GiveUpProject.
                            GiveUpProject();
                            return SysDialogResult.No;
                        //全部放弃操作
                        case SysDialogResult.GiveUpAll:
                            GiveUpProject();
                            return SysDialogResult.GiveUpAll;
                        //取消
                        case SysDialogResult.Cancel:
                        default:
                            return SysDialogResult.Cancel;
                    }
                }
                else
                {
                    var msgBoxResult = await SysMessageBox.Show(ShowMesage, "询问", SysMessageBoxButtons.YesNoCancel);
                    switch (msgBoxResult)
                    {
                        //保存操作
                        case SysDialogResult.Yes:
                            await SaveProject();
                            return SysDialogResult.Yes;
                        //放弃操作
                        case SysDialogResult.No:
                            GiveUpProject();
                            return SysDialogResult.No;
                        default:
                            // Cancel and any other result close nothing.
                            return SysDialogResult.Cancel;
                    }
                }
            }
            // An unmodified project is closed without a prompt and None returned. Unlike the
            // single-project helper, this path neither disposes the command service nor clears the
            // property panel.
            DataStorageService.Instance().CloseProject();
            ProductTreeServiceProxyer.Instance().ClearTreeNode();
            return SysDialogResult.None;
        }
        /// <summary>
        /// Bulk step for Save All or Give Up All. A modified project is saved or discarded
        /// according to result, and any other result leaves it untouched. An unmodified project is
        /// closed, its tree cleared and the command service disposed.
        /// </summary>
        private async Task AskBeforeCloseAllProject(SysDialogResult result)
        {
            //查看工程询问关闭
            if (DataStorageService.Instance().ProjectInstance?.ProjectService?.Status == ProjectStatus.Project_Modify)
            {
                if (result == SysDialogResult.SaveAll)
                {
                    await SaveProject();
                }
                else if(result == SysDialogResult.GiveUpAll)
                {
                    GiveUpProject();
                }
            }
            else
            {
                DataStorageService.Instance().CloseProject();
                ProductTreeServiceProxyer.Instance().ClearTreeNode();
                WholeCommandService.Instance().Dispose();
            }

        }
        /// <summary>
        /// 保存工程操作
        /// </summary>
        private async Task SaveProject()
        {
            // A team save submits the checked-out project. A false or null submit falls back to a
            // local copy with no prompt, and only true skips it.
            if (DataStorageService.Instance().ProjectMode == ProjectMode.Team)
            {
                //提交检出项目
                bool? submitCheckRes = await CooperatingServiceProxyer.Instance().SubmitTeamProject();
                //提交失败，则保存到本地
                if (submitCheckRes == false)
                {
                    CooperatingServiceProxyer.Instance().SaveToLocal();
                }
                else if(submitCheckRes == null)
                {
                    //保存错误
                    CooperatingServiceProxyer.Instance().SaveToLocal();
                }
                MenuEnabledService.Instance().ResetMenuEnabled(MenuAction.CloseInstanceProject);
            }
            else
            {
                // A local save also stores the validation results, then the project data and the
                // configuration.
                GlobalInterfaceController.Instance().ValidationResultOperate.SaveValidationResult();
                DataStorageService.Instance().SaveProjectData(true);
                //更新工程配置
                LocalConfiger.Instance().WriteConfig();
                MenuEnabledService.Instance().ResetMenuEnabled();
            }
            // Both modes end with the same close: the stored project is closed, the tree cleared,
            // the work context's project marked checked in when present, and the command service
            // disposed.
            DataStorageService.Instance().CloseProject();
            ProductTreeServiceProxyer.Instance().ClearTreeNode();
            if (SingleApp.Instance().CurrentWork?.ProjectMode != null) SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.Status = ProjectStatus.Project_Check_In;//设置关闭工程默认未修改
            WholeCommandService.Instance().Dispose();
        }
        private void GiveUpProject()
        {
            // Giving up a team project still writes a local copy before releasing the permission.
            // Giving up a local project writes only the configuration, not the project data.
            if (DataStorageService.Instance().ProjectMode == ProjectMode.Team)
            {
                CooperatingServiceProxyer.Instance().SaveToLocal();
                CooperatingServiceProxyer.Instance().ReleasePermission();
                MenuEnabledService.Instance().ResetMenuEnabled(MenuAction.CloseInstanceProject);
            }
            else
            {
                //更新工程配置
                LocalConfiger.Instance().WriteConfig();
                MenuEnabledService.Instance().ResetMenuEnabled();
            }
            // Same closing tail as SaveProject.
            DataStorageService.Instance().CloseProject();
            ProductTreeServiceProxyer.Instance().ClearTreeNode();
            if (SingleApp.Instance().CurrentWork?.ProjectMode != null) SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.Status = ProjectStatus.Project_Check_In;//设置关闭工程默认未修改
            WholeCommandService.Instance().Dispose();
        }
        #endregion
    }
}
