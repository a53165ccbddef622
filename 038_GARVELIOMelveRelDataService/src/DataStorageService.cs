/*
 * Manages the single project that is open in the application: it creates, opens, switches, saves,
 * backs up and closes it, and it loads the projects that project references. A project lives in
 * two places. One is a packed project file, whose path is kept in modzipPath. The other is a
 * hidden working folder named "~" plus the project name under TempData, which holds a Key.bin
 * file. Opening unpacks the packed file, or copies a .bin file, into that folder. Saving writes
 * the .bin, and the CompressAction attached to the instance packs it back. Each path also updates
 * shared services: the current work, the project switcher, the recent-project records, file locks
 * and the autorun timer.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.ConfigurationCache;
using GARVELIO.MelveRel.Extend;

namespace GARVELIO.MelveRel.DataService;

/// <summary>
/// Reached only through Instance(), and the rest of the application calls it the same way, so every
/// caller shares one set of project paths, project state and profile caches.
/// </summary>
public class DataStorageService
{
    /// <summary>
    /// Root folder for the per-project working folders, for example
    /// &lt;LocalConfigPath&gt;\TempData\~Demo for a project named Demo.
    /// </summary>
    private readonly string PrjPath = Path.Combine(Global.LocalConfigPath, "TempData");
    private static DataStorageService _instance;
    /// <summary>
    /// Holds the list reference that AddCache was given, not a copy, so CloseProject clearing it
    /// also empties the caller's list.
    /// </summary>
    private List<DataItem> profileDataItems;
    private List<BusinessModel> profileBusinessModels = new List<BusinessModel>();
    private List<string> profileKey = new List<string>();
    private DataItemState currentDataState = DataItemState.ProjectStored;

    private DataStorageService()
    {
        
    }

    /// <summary>
    /// Builds the instance on the first call and hands back that same object on every later call.
    /// </summary>
    public static DataStorageService Instance()
    {
        if (_instance == null)
        {
            _instance = new DataStorageService();
        }
        return _instance;
    }

    private ProjectInstance projectInstance;
    private List<DataItem> projectDataItems;
    /// <summary>
    /// Filled only by OpenProject when it unpacks a packed file; LoadReferencedProjectData looks
    /// for a Reference subfolder under it.
    /// </summary>
    private string unzipPath = string.Empty;
    private string modzipPath = string.Empty;
    public string ModzipPath
    {
        get { return modzipPath; }
    }
    public string ModFileName { get; private set; }

    /// <summary>
    /// Set to an empty string here and not read or written again by any method of this class.
    /// </summary>
    private string ProjectFilePath = string.Empty;

    public ProjectMode ProjectMode { get; private set; }

    public bool IsSaving => isSaving;

    public ProjectInstance ProjectInstance { get { return this.projectInstance; } }

    public List<DataItem> GetProfileDataItems()
    {
        return profileDataItems;
    }

    public List<DataItem> GetProjectDataItems()
    {
        return projectDataItems;
    }

    private Dictionary<string, List<MTreeNodeEntity>> refProjectDic;
    public Dictionary<string, List<MTreeNodeEntity>> GetRefProjectDic()
    {
        return refProjectDic;
    }

    /// <summary>
    /// Fills the cache only when it is null or empty; a second call while it still holds items is
    /// ignored.
    /// </summary>
    public void AddCache(List<DataItem> datas)
    {
        if (profileDataItems == null || profileDataItems.Count == 0)
        {
            profileDataItems = datas;
        }
    }

    /// <summary>
    /// 创建新工程
    /// </summary>
    /// <param name="name">工程名称</param>
    /// <param name="path">工程路径</param>
    /// <param name="tempateKind">模板类型</param>
    public bool CreateNewProject(string name, string path, ProjectPerspective projectType, string newPrjId = "", int tempateKind = 0)
    {
        // The name and the new instance are stored before the ProjectService check, so they stay
        // replaced even when the method returns false.
        ModFileName = name;
        this.projectInstance = ProjectExtends.CreateProject(SingleApp.Instance().CurrentWork, name, projectType,newPrjId);
        if (projectInstance.ProjectService != null)
        {
            projectInstance.ProjectService.TemplateKind = tempateKind;
            // Example: name "Demo" and path "C:\Projects" give the packed file C:\Projects\Demo
            // plus Global.Suffix, and the working folder TempData\~Demo.
            this.modzipPath = Path.Combine(path, name + Global.Suffix);
            this.projectInstance.ProjectService.FilePath = this.modzipPath;
            string prjPath = Path.Combine(this.PrjPath, "~" + name);
            // A leftover working folder with the same name is removed, so a new project never
            // starts with old files in it; its attributes are cleared first so a hidden folder can
            // be deleted.
            if (Directory.Exists(prjPath))
            {
                DirectoryInfo dInfo = new DirectoryInfo(prjPath);
                dInfo.Attributes = FileAttributes.None;
                Directory.Delete(prjPath, true);
            }
            Directory.CreateDirectory(prjPath);

            // The folder is hidden again after it is recreated; the project data is written inside
            // it as <Key>.bin.
            File.SetAttributes(prjPath, FileAttributes.Hidden);
            string fullPath = Path.Combine(prjPath, this.projectInstance.ProjectService.Key + ".bin");
            ProjectExtends.SaveBinProject(this.projectInstance, fullPath);
            SingleApp.Instance().CurrentWork.ChangeProject(this.projectInstance);
            projectInstance.ProjectService.WorkDir = projectInstance.ProjectService.WorkDir;
            LocalConfiger.Instance().AddRecord(this.projectInstance.ProjectService.TransformProjectRecord(this.modzipPath));
            // The packed file is written at once, so it exists on disk before it is locked below;
            // CompressAction repeats the same packing on later saves.
            FileOperationService.Instance().SetUnzipPathByCreateNew(prjPath);
            FileOperationService.Instance().CompressModzip(fullPath, modzipPath);
            this.projectInstance.CompressAction = () =>
            {
                FileOperationService.Instance().CompressModzip(fullPath, modzipPath);
            };
            AutorunService.Instance().ReStartTimer();
            // The packed file stays locked while the project is open; SaveAsProjectData checks
            // this lock so a second client cannot open the same file.
            FileOperationService.Instance().LockFile(modzipPath);
            return true;
        }
        return false;
    }

    /// <summary>
    /// 打开现有工程
    /// </summary>
    /// <param name="path">工程路径</param>
    public bool OpenProject(string path)
    {
        FileInfo file = new FileInfo(path);
        // Example: "Plan.garvelio" gives ModFileName "Plan".
        ModFileName = file.Name.Replace(file.Extension, "");
        string mdlPath = string.Empty;
        // A packed file is unpacked into a temporary folder, and the .bin inside it is opened;
        // unzipPath keeps the folder so referenced projects can be found later.
        if (file.Extension == Global.Suffix || file.Extension == ".modzip")
        {
            this.modzipPath = file.FullName;
            if (FileOperationService.Instance().TryDecompressWrpzip(path, out var unpath, out var unzipProjectPath, false))
            {
                this.unzipPath = unpath;
                if (File.Exists(unzipProjectPath))
                {
                    if (unzipProjectPath.EndsWith(".bin"))
                    {
                        this.projectInstance = ProjectExtends.OpenBinProject(SingleApp.Instance().CurrentWork, unzipProjectPath, this.modzipPath);
                    }
                    mdlPath = unzipProjectPath;
                    // Returns false only when a .bin was found but could not be opened; a packed
                    // file that unpacks without a .bin falls through to the shared steps below.
                    if (this.projectInstance == null)
                    {
                        return false;
                    }
                }
            }
            else
            {
                // If unpacking fails and the file has the .garvelio extension, it is treated as an
                // empty project: a new one is created and saved into its working folder.
                if (file.Extension == ".garvelio")//空工程
                {
                    // The project name is the file name without ".garvelio"; the working folder is
                    // reused if it exists rather than deleted as in CreateNewProject.
                    string name = file.Name.Replace(".garvelio", "");
                    this.projectInstance = ProjectExtends.CreateProject(SingleApp.Instance().CurrentWork, name, ProjectPerspective.BusinessPerspective);
                    if (projectInstance.ProjectService != null)
                    {
                        this.projectInstance.ProjectService.FilePath = this.modzipPath;
                        string prjPath = Path.Combine(this.PrjPath, "~" + name);
                        if (!Directory.Exists(prjPath))
                        {
                            Directory.CreateDirectory(prjPath);
                        }
                        File.SetAttributes(prjPath, FileAttributes.Hidden);
                        mdlPath = Path.Combine(prjPath, this.projectInstance.ProjectService.Key + ".bin");
                        ProjectExtends.SaveBinProject(this.projectInstance, mdlPath);
                        SingleApp.Instance().CurrentWork.ChangeProject(this.projectInstance);
                        projectInstance.ProjectService.WorkDir = projectInstance.ProjectService.WorkDir;
                    }
                }

            }
        }
        else if (file.Extension == ".wrpbak" || file.Extension == ".bin")
        {
            string s = ".bin";
            this.projectInstance = ProjectExtends.OpenBinProject(SingleApp.Instance().CurrentWork, path, "");
            if (this.projectInstance == null)
            {
                return false;
            }
            // Example: C:\Backups\Plan.bin gives modzipPath C:\Backups\Plan.wrpbak and the working
            // copy TempData\~Plan\<Key>.bin.
            this.modzipPath = Path.Combine(file.DirectoryName, file.Name.Replace(file.Extension, ".wrpbak"));
            mdlPath = Path.Combine(this.PrjPath, "~" + file.Name.Replace(file.Extension, ""), projectInstance.ProjectService.Key + s);
            // The working folder is taken as everything before the last backslash of mdlPath, so
            // this step depends on Windows-style separators.
            this.projectInstance.ProjectService.WorkDir = mdlPath.Substring(0, mdlPath.LastIndexOf("\\"));
            if (!Directory.Exists((new FileInfo(mdlPath)).DirectoryName))
            {
                Directory.CreateDirectory((new FileInfo(mdlPath)).DirectoryName);
            }
            File.Copy(path, mdlPath, true);
        }
        // Shared finishing steps for every branch that produced a project: lock the opened file,
        // attach a CompressAction that packs mdlPath back into modzipPath, make the project
        // current, and reload the validation and tree-name caches from it.
        if (this.projectInstance?.ProjectService != null)
        {
            FileOperationService.Instance().LockFile(path);
            ProjectExtends.DataHoming(this.projectInstance);
            this.projectInstance.CompressAction = () =>
            {
                FileOperationService.Instance().CompressModzip(mdlPath, modzipPath);
            };
            projectInstance.ProjectService.WorkDir = projectInstance.ProjectService.WorkDir;
            SingleApp.Instance().CurrentWork.ChangeProject(this.projectInstance);
            GlobalInterfaceController.Instance().ValidationResultOperate?.InitDataSource();
            TreeNodeNameCacheService.Instance().InitDataSource();
            // The recent-project record and the timer restart come before the referenced projects
            // are loaded; the refer files are then read from the project that ChangeProject has
            // just made current.
            LocalConfiger.Instance().AddRecord(this.projectInstance.ProjectService.TransformProjectRecord(this.modzipPath));
            AutorunService.Instance().ReStartTimer();
            LoadReferencedProjectData();
            TreeListDataCacheService.Instance().AddRefer(SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.ReferFiles);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Copies the packed path, file name and instance from the switcher's current project into this
    /// service and makes that instance current. Returns false when the switcher has no project or
    /// the project has no ProjectService.
    /// </summary>
    public bool ChangeProject()
    {
        if (SwitchProjectsService.Instance().CurrentProject == null || SwitchProjectsService.Instance().CurrentProject.ProjectInstance == null)
        {
            return false;
        }
        if (SwitchProjectsService.Instance().CurrentProject.ProjectInstance?.ProjectService != null)
        {
            modzipPath = SwitchProjectsService.Instance().CurrentProject.modzipPath;
            ModFileName = SwitchProjectsService.Instance().CurrentProject.MDLFileName;
            projectInstance = SwitchProjectsService.Instance().CurrentProject.ProjectInstance;
            SingleApp.Instance().CurrentWork.ChangeProject(projectInstance);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns a project that is already open under this path if the switcher has one. Otherwise
    /// the file is unpacked and the project is opened without changing this service's state.
    /// Returns null for other extensions or when unpacking fails.
    /// </summary>
    public ProjectInstance ExtractOnlyProjectInstance(string path)
    {
        var res = SwitchProjectsService.Instance().GetExistProjectByPath(path);
        if (res != null)
        {
            return res;
        }
        FileInfo file = new FileInfo(path);
        if (file.Extension == Global.Suffix || file.Extension == ".modzip")
        {
            if (FileOperationService.Instance().TryDecompressWrpzip(path, out var unpath, out var unzipProjectPath, false))
            {
                if (File.Exists(unzipProjectPath))
                {
                    if (unzipProjectPath.EndsWith(".bin"))
                    {
                        res = ProjectExtends.OpenBinProject(SingleApp.Instance().CurrentWork, unzipProjectPath, path);
                    }
                }
            }
        }
        return res;
    }
    /// <summary>
    /// 加载引用进来的工程
    /// </summary>
    public void LoadReferencedProjectData()
    {
        string path = Path.Combine(unzipPath, "Reference");
        if (Directory.Exists(path))
        {
            DirectoryInfo directory = new DirectoryInfo(path);
            foreach (FileInfo file in directory.GetFiles())
            {
                if (file.Extension == Global.Suffix)
                {
                    ReadAndLoadReferencedProject(file.FullName);
                }
            }
        }
    }

    /// <summary>
    /// An empty WorkDir means the project has never been stored in a working folder, so saving
    /// turns into Save As. Otherwise the validation results and tree node names are saved, then the
    /// .bin is rewritten in WorkDir; this method does not pack it into the project file.
    /// </summary>
    public bool SaveProjectData(bool isWait = false)
    {
        bool res = false;
        if (this.projectInstance == null)
        {
            return false;
        }

        try
        {
            ProgressService.Instance().Show("正在保存数据,请稍等...");
            if (string.IsNullOrEmpty(this.projectInstance.ProjectService.WorkDir))
            {
                ProgressService.Instance().Close();
                // In team mode the project is taken out of the switcher and the product tree is
                // cleared before the Save As dialog opens.
                if (Instance().ProjectMode == ProjectMode.TeamProductMode)
                {
                    SwitchProjectsService.Instance().RemoveProject();
                    GlobalInterfaceController.Instance().MainFuncOperate.RemoveHideOpenDiagram();
                    MenuEnabledService.Instance().ResetMenuEnabled(MenuAction.CloseTeamProject);
                    ProductTreeServiceProxyer.Instance().ClearTreeNode();

                }
                // SaveAsProjectData is posted to the dispatcher and a nested main loop runs until
                // its continuation cancels the token, which makes this synchronous method wait for
                // the dialog. When called off the UI thread this block is skipped and res stays
                // false.
                using (var cvs = new CancellationTokenSource())
                {
                    // Has to be a UI thread, otherwise will not work..
                    if(Dispatcher.UIThread.CheckAccess())
                    {
                        Dispatcher.UIThread.Post(() =>
                        {
                            SaveAsProjectData()
                            .ContinueWith(t =>
                            {
                                res = t.IsCompletedSuccessfully && t.Result;
                                cvs.Cancel(); // ... which then quits.
                            });
                        });
                        Dispatcher.UIThread.MainLoop(cvs.Token);
                    }
                }

                if (res)
                {
                    MenuEnabledService.Instance().ResetMenuEnabled(MenuAction.OpenProject);
                }
            }
            else
            {
                GlobalInterfaceController.Instance().ValidationResultOperate.SaveValidationResult();

                TreeNodeNameCacheService.Instance().SaveTreeNodeName();

                string prjPath = Path.Combine(this.projectInstance.ProjectService.WorkDir, this.projectInstance.ProjectService.Key + ".bin");
                // The packed file is unlocked only for the duration of the write and locked again
                // right after it, whether or not the write succeeded.
                FileOperationService.Instance().UnLockFile(modzipPath);
                res = ProjectExtends.SaveBinProject(this.projectInstance, prjPath);
                FileOperationService.Instance().LockFile(modzipPath);
                projectInstance.ProjectService.WorkDir = new FileInfo(prjPath).DirectoryName;
            }
            return res;
        }
        finally
        {
            ProgressService.Instance().Close();
        }
    }
    /// <summary>
    /// Set while BackupProjectDataAsync runs, so overlapping backups return early.
    /// </summary>
    private bool isSaving;
    /// <summary>
    /// In team mode the file name is taken from the project name and auxiliary resources are reset;
    /// a null instance is still passed on to the current work.
    /// </summary>
    public void SetProjectInstance(ProjectInstance instance)
    {
        this.projectInstance = instance;
        if (this.ProjectMode == ProjectMode.TeamProductMode && projectInstance != null)
        {
            ModFileName = projectInstance.ProjectService.ProjectName;
            projectInstance.ReSetAuxiliaryResources();
        }
        SingleApp.Instance().CurrentWork.ChangeProject(projectInstance);
    }

    /// <summary>
    /// Writes a timestamped .wrpbak copy of the project to the configured backup folder. Returns
    /// without writing when there is no project, a backup is already running, the project is not
    /// Ready, cloning fails or auto-backup is off. Event triggers are paused for the whole backup
    /// and resumed in finally, even on these early returns inside the try.
    /// </summary>
    public async Task BackupProjectDataAsync(CancellationToken cancellationToken = default)
    {
        ProjectInstance cloneInstance;
        if (this.projectInstance == null || this.isSaving)
        {
            return;
        }

        try
        {
            isSaving = true;
            SingleApp.PauseEventTrigger();

            //不从只读缓存中克隆，从当前编辑中的进行克隆，但要保证克隆时工程不处于执行状态中；加锁防止克隆一半被用来保存
            lock (projectInstance)
            {
                //执行中工程不保存，只保存状态为就绪的工程
                if (projectInstance.ProjectService.Status != Status.Ready)
                {
                    return;
                }

                //克隆不影响原有工程属性
                cloneInstance = CopyExtends.CloneProjectInstance(projectInstance);
                if (cloneInstance == null)
                {
                    return;
                }
            }

            // The auto-backup setting is checked only after the clone is made, so with backups off
            // the clone is simply discarded.
            if(!LocalConfiger.Instance().AutoSaveConfig.IsAutoSaveBackup)
            {
                return;
            }
            string backupDir = LocalConfiger.Instance().AutoSaveConfig.AutoBackupDir;
            if (!Directory.Exists(backupDir))
            {
                await Task.Run(() => Directory.CreateDirectory(backupDir), cancellationToken);
            }
            #region 清理当前的过期备份文件
            // Old backups are pruned before the new one is written.
            await DeleteObsoleteBackupAsync(backupDir, cancellationToken);
            #endregion
            StringBuilder sb = new StringBuilder();
            // The file name has the form ProjectName--yyyy-MM-dd--HH-mm-ss.wrpbak; the "--" after
            // the name is the prefix that DeleteObsoleteBackupAsync matches.
            sb.Append(cloneInstance.ProjectService.ProjectName).Append("--").Append(DateTime.Now.ToString("yyyy-MM-dd--HH-mm-ss")).Append(".wrpbak");
            string fullPath = Path.Combine(backupDir, sb.ToString());
            #region 备份工程文件到指定目录
            await Task.Run(() =>
            {
                // The clone is written, not the live project, so editing can go on while the file
                // is written on the thread pool.
                cloneInstance.Backup(fullPath, null);
            }, cancellationToken);
            #endregion
            }
            catch (OperationCanceledException)
            {
                // 正常取消
                return;
            }
            catch (Exception ex)
            {
                Serilog.Log.Warning($"备份工程数据异常", ex);
            }
            finally
            {
                SingleApp.ContinueEventTrigger();
                this.isSaving = false;
            }
    }

    /// <summary>
    /// Keeps the five newest backups of the current project, ordered by creation time, and deletes
    /// the rest. Example: seven matching files give two deletions, the two oldest. Files locked by
    /// another process are skipped, other errors are logged, and cancellation is passed on to the
    /// caller.
    /// </summary>
    private async Task DeleteObsoleteBackupAsync(string backupDir, CancellationToken cancellationToken)
    {
        if (projectInstance == null)
        {
            return;
        }

        try
        {
            // 将文件系统访问转移到线程池
            await Task.Run(() =>
            {
                DirectoryInfo dir = new DirectoryInfo(backupDir);
                
                // 获取要删除的文件列表
                var filesToDelete = dir.GetFiles()
                    .Where(f => f.Name.StartsWith(projectInstance.ProjectService.ProjectName + "--") 
                             && f.Extension.Equals(".wrpbak", StringComparison.OrdinalIgnoreCase))
                    .OrderByDescending(f => f.CreationTime)
                    .Skip(5)
                    .ToList();

                // 删除文件
                foreach (var file in filesToDelete)
                {
                    // Cancellation is checked before each deletion, so a cancel stops the loop
                    // between files.
                    cancellationToken.ThrowIfCancellationRequested();
                    try
                    {
                        file.Delete();
                    }
                    catch (IOException)
                    {
                        // 忽略文件被占用的删除失败
                    }
                }
            }, cancellationToken);
        }
        catch (OperationCanceledException)
        {
            throw; // 向上传播取消
        }
        catch (Exception ex)
        {
            Serilog.Log.Warning($"清理旧备份文件异常", ex);
        }
    }

    /// <summary>
    /// Deletes &lt;Key&gt;.bin in the working folder and clears the instance only when that file
    /// exists. Returns true whenever a project was loaded, even if nothing was deleted.
    /// </summary>
    public bool DeleteProjectData()
    {
        if (this.projectInstance == null)
        {
            return false;
        }
        if (!string.IsNullOrEmpty(this.projectInstance.ProjectService.WorkDir))
        {
            string prjPath = Path.Combine(this.projectInstance.ProjectService.WorkDir, this.projectInstance.ProjectService.Key + ".bin");
            if (File.Exists(prjPath))
            {
                FileOperationService.Instance().UnLockFile(prjPath);
                File.Delete(prjPath);
                projectInstance = null;
            }
        }
        return true;
    }
    /// <summary>
    /// Asks for a new project file path and writes the project there. Returns false when there is
    /// no desktop main window, the picker is cancelled or the chosen file is locked by another
    /// client.
    /// </summary>
    public async Task<bool> SaveAsProjectData()
    {
        if (Avalonia.Application.Current?.ApplicationLifetime
             is IClassicDesktopStyleApplicationLifetime { MainWindow: { } window })
        {
            var topLevel = window;
            if (topLevel != null)
            {
                var storageProvider = topLevel.StorageProvider;

                var file = await storageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
                {
                    Title = "请选择工程存储路径",
                    SuggestedFileName = ModFileName,
                    DefaultExtension = Global.Suffix,
                    FileTypeChoices = new[]
                    {
                        new FilePickerFileType("工程文件")
                        {
                            Patterns =new[]{"*.garvelio"}
                        }
                    }
                });

                if (file != null)
                {
                    var prjPath = file.Path.LocalPath;
                    if (FileOperationService.Instance().FileIsLocked(prjPath))
                    {
                        await SysMessageBox.Show("该工程文件已经被另一个客户端打开,请选择其他工程文件。", "提示", SysMessageBoxButtons.OK);
                        return false;
                    }
                    string name = new FileInfo(prjPath).Name;

                    string path = string.Empty;
                    // A team project becomes a local one: it gets a fresh working folder named
                    // after the chosen file, its .bin is saved, the folder is packed into the
                    // chosen file, and the mode switches to WorkingMode with an empty product
                    // tree. This branch neither locks the new file nor adds a recent record.
                    if (this.ProjectMode == ProjectMode.TeamProductMode)
                    {
                        ModFileName = name.Replace(Global.Suffix, "");
                        path = Path.Combine(Global.LocalConfigPath, "TempData", "~" + name.Replace(Global.Suffix, ""));
                        if (!Directory.Exists(path))
                        {
                            Directory.CreateDirectory(path);
                        }
                        string childPrjPath = Path.Combine(path, this.projectInstance.ProjectService.Key + ".bin");
                        projectInstance.ProjectService.WorkDir = path;
                        projectInstance.CompressAction = () =>
                        {
                            FileOperationService.Instance().CompressModzip(childPrjPath, prjPath);
                        };
                        ProjectExtends.SaveBinProject(projectInstance, childPrjPath);
                        ZipHelper.CompressFileDirectory(path, prjPath);
                        this.modzipPath = prjPath;
                        ResetProjectMode(ProjectMode.WorkingMode);
                        ProductTreeServiceProxyer.Instance().LoadTreeData(new List<MTreeNodeEntity>(), "", null);
                        GlobalInterfaceController.Instance().MainViewOperate.SetProjectStatus(ProjectStatus.Deployed);
                        return true;
                    }

                    // In working mode the current working folder is renamed after the new file
                    // name, and the path that comes back becomes the new WorkDir.
                    path = FileOperationService.Instance().UpdateDirectoryName(projectInstance.ProjectService.WorkDir, name.Replace(Global.Suffix, ""));

                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }

                    if (!string.IsNullOrEmpty(path))
                    {
                        // The old packed file is unlocked and its entries are removed from the
                        // switcher and the hidden diagrams before modzipPath is replaced below.
                        FileOperationService.Instance().UnLockFile(modzipPath);
                        SwitchProjectsService.Instance().RemoveProject(this.modzipPath);
                        GlobalInterfaceController.Instance().MainFuncOperate.RemoveHideOpenDiagram(modzipPath);
                        this.ModFileName = name.Replace(Global.Suffix, "");
                        string childPrjPath = Path.Combine(path, projectInstance.ProjectService.Key + ".bin");
                        this.projectInstance.ProjectService.WorkDir = path;
                        projectInstance.CompressAction = () =>
                        {
                            FileOperationService.Instance().CompressModzip(childPrjPath, prjPath);
                        };
                        // The .bin is rewritten only while the project is Ready; otherwise the
                        // folder is packed with the .bin it already holds.
                        if (projectInstance.ProjectService?.Status == Status.Ready)
                        {
                            GlobalInterfaceController.Instance().ValidationResultOperate?.SaveValidationResult();

                            TreeNodeNameCacheService.Instance().SaveTreeNodeName();

                            ProjectExtends.SaveBinProject(this.projectInstance, childPrjPath);
                        }
                        ZipHelper.CompressFileDirectory(path, prjPath);
                        this.modzipPath = prjPath;
                        FileOperationService.Instance().LockFile(modzipPath);
                        LocalConfiger.Instance().AddRecord(this.projectInstance.ProjectService?.TransformProjectRecord(this.modzipPath));
                        // The project is registered only after modzipPath and ModFileName hold the
                        // new values, and the title, which names the registered project, after it.
                        SwitchProjectsService.Instance().AddProject();
                        GlobalInterfaceController.Instance().MainViewOperate.SetProjectStatus(ProjectStatus.Deployed);
                        return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// 关闭工程
    /// </summary>
    /// <param name="isTruth">是否真实的关闭工程,用于预加载</param>
    public bool CloseProject(bool isTruth = true)
    {
        if (isTruth)
        {
            string path = this.projectInstance?.ProjectService.WorkDir;
            if (Directory.Exists(path))
            {
                FileOperationService.DeleteDirectory(path);
            }
            SwitchProjectsService.Instance().RemoveProject();
            GlobalInterfaceController.Instance().MainFuncOperate.RemoveHideOpenDiagram();
            if (!string.IsNullOrEmpty(modzipPath))
            {
                FileOperationService.Instance().UnLockFile(modzipPath);
                modzipPath = string.Empty;
            }
            SingleApp.Instance().CurrentWork.ClearExtraElments();
            projectInstance?.Dispose();
            projectInstance = null;
        }
        GlobalInterfaceController.Instance().PropertyOperate.HideAnnotate();
        profileKey.Clear();
        profileBusinessModels.Clear();
        profileDataItems?.Clear();
        return true;
    }

    /// <summary>
    /// Business models go to the current work without a package id. Map sets and diagrams are
    /// converted with Transform() first. Any other item is added as it is under pckId.
    /// </summary>
    public void AddNewData(DataItem dataItem, string pckId)
    {
        if (dataItem.GetDataType() == EnumDataType.BusinessModel)
        {
            SingleApp.Instance().CurrentWork.AddNew(dataItem.TransformBusinessModel());
        }
        else if (dataItem is MapSetModel || dataItem.GetDataType() == EnumDataType.Diagram)
        {
            var res = dataItem.Transform();
            SingleApp.Instance().CurrentWork.AddNew(pckId, res);
        }
        else
        {
            SingleApp.Instance().CurrentWork.AddNew(pckId, dataItem);
        }
    }

    public void AddRelationData(DataRelation dataRelation, string pckId)
    {
        SingleApp.Instance().CurrentWork.AddNew(pckId, dataRelation);
    }

    /// <summary>
    /// Same routing as AddNewData, except that an item already a MapSetModel is added as it is
    /// rather than converted.
    /// </summary>
    public void AddNonNewData(DataItem dataItem, string pckId)
    {
        if (dataItem.GetDataType() == EnumDataType.BusinessModel)
        {
            SingleApp.Instance().CurrentWork.AddNew(dataItem.TransformBusinessModel());
        }
        else if (dataItem is MapSetModel || dataItem.GetDataType() == EnumDataType.Diagram)
        {
            var res = dataItem as MapSetModel ?? dataItem.Transform();
            SingleApp.Instance().CurrentWork.AddNew(pckId, res);
        }
        else
        {
            SingleApp.Instance().CurrentWork.AddNew(pckId, dataItem);
        }
    }

    /// <summary>
    /// Team mode maps to the UnPackDownload data state and every other mode maps to ProjectStored.
    /// </summary>
    public void ResetProjectMode(ProjectMode mode)
    {
        ProjectMode = mode;
        if (ProjectMode == ProjectMode.TeamProductMode)
        {
            this.currentDataState = DataItemState.UnPackDownload;
        }
        else
        {
            this.currentDataState = DataItemState.ProjectStored;
        }
    }
    private void SaveCompleted()
    {
        isSaving = false;
    }

    /// <summary>
    /// Opens one referenced project file, adds it to the ReferencedProject collection, and stores
    /// its tree data under its Key. A second project with the same Key replaces the first one's
    /// tree entry. Returns true even when the file could not be opened.
    /// </summary>
    private bool ReadAndLoadReferencedProject(string path)
    {
        ProjectInstance referenced = null;
        FileInfo file = new FileInfo(path);
        if (file.Extension == Global.Suffix || file.Extension == ".modzip")
        {
            // Unpacking here passes true where the main project passes false.
            if (FileOperationService.Instance().TryDecompressWrpzip(path, out var unTempPath, out var unzipProjectPath, true))
            {
                if (File.Exists(unzipProjectPath) && unzipProjectPath.EndsWith(".bin"))
                {
                    referenced = ProjectExtends.OpenBinProject(SingleApp.Instance().CurrentWork, unzipProjectPath, path);
                }
            }
        }
        if (referenced != null)
        {
            ProjectInstance.ReferencedProject.Add(referenced);

            if (refProjectDic == null)
            {
                refProjectDic = new Dictionary<string, List<MTreeNodeEntity>>();
            }
            // Tree nodes are built with the Referenced state so they can be told apart from the
            // open project's own nodes.
            refProjectDic[referenced.ProjectService.Key] = TreeListDataCacheService.Instance().GenerateTreeDataSourceBy(referenced, DataItemState.Referenced);
        }
        return true;
    }
}
