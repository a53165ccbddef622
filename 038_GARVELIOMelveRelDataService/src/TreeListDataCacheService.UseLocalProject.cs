/*
 * Adds a project file as a reference of the current project. A preset file is read through the
 * auxiliary resource service. Any other file is opened from a copy in the work directory's
 * Reference folder. The project is recorded in AuxiliaryResources or ReferencedProject and in
 * ReferFiles. For a preset file in team mode a reference record is also posted to the server.
 * Finally its node list is built and cached, and the tree proxy is asked to show it. A failed
 * check goes through Notify.
 */
using GARVELIO.MelveRel.CommonClass;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.Collaboration.Model;
using Serilog;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace GARVELIO.MelveRel.DataService;

public partial class TreeListDataCacheService
{
    /// <summary>
    /// 使用本地工程：把工程文件（.garvelio/.modzip）作为引用加入当前工程，记入引用文件列表，并在各树上挂出它的节点。
    /// 预定义位置（Profiles、ModelLibraries）的工程按辅助资源载入，记为当前工程的附属资源（资源名为“文件名.garvelio”）；
    /// 其它位置的工程复制到当前工程的 Reference 目录（随工程保存，打开工程时由 LoadReferencedProjectData 载入），记为被引用工程。
    /// isSilent 为 false（用户在对话框里选择）时，未选择、已引入、无法打开都弹出提示，引入后工程标为未保存；为 true（建图时自动载入所需资源）时只记日志。
    /// </summary>
    public void UseLocalProject(string filePath, bool isPreset, bool isSilent = true)
    {
        var current = SingleApp.Instance().CurrentWork?.ProjectMode;
        // Without a current project the method returns without any message, even when not silent.
        if (current?.ProjectService == null)
        {
            return;
        }
        if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
        {
            Notify("请选择要使用的工程。", isSilent);
            return;
        }
        // The resource name is the file name without its extension plus Global.Suffix. The
        // duplicate check matches either the exact path or this name, so same-named files in
        // different folders count as one project.
        string resourceName = Path.GetFileNameWithoutExtension(filePath) + Global.Suffix;
        if (current.ProjectService.ReferFiles.Exists(o => o.FullPath == filePath)
            || current.AuxiliaryResources.Values.Any(o => o?.ResourceName == resourceName))
        {
            Notify("该工程已经引入，请重新选择。", isSilent);
            return;
        }

        // The project is read before anything in the current project changes, so a failed read
        // leaves its lists untouched.
        ProjectInstance instance = isPreset ? ReadPresetProject(filePath) : ReadReferencedProject(filePath, resourceName);
        if (instance?.ProjectService == null)
        {
            Notify($"无法打开工程“{filePath}”。", isSilent);
            return;
        }
        if (isPreset)
        {
            // Stored under the loaded project's key, with the business models copied into a new
            // list.
            current.AuxiliaryResources[instance.ProjectService.Key] = new ResourceObject()
            {
                ResourceName = resourceName,
                ReferenceFiles = new List<ReferenceFile>(),
                BusinessModels = instance.ProjectBusiness.Values.ToList()
            };
        }
        else
        {
            current.ReferencedProject.Add(instance);
        }
        // Both kinds are recorded in ReferFiles with the path the caller gave, not the path of any
        // copy.
        current.ProjectService.ReferFiles.Add(new ReferenceFile()
        {
            Key = instance.ProjectService.Key,
            Caption = instance.ProjectService.ProjectName,
            FullPath = filePath,
            IsPreset = isPreset
        });
        // A team project keeps an attached shipped profile on the server as a reference record, which LoadTeamProject attaches again.
        if (isPreset && DataStorageService.Instance().ProjectMode == ProjectMode.Team)
        {
            // The server call is not awaited, so this method goes on without waiting for its
            // result.
            _ = CooperatingServiceProxyer.Instance().CreateProjectReferFile(new CooperationProjectReferFileModel()
            {
                Id = Guid.NewGuid().ToString(),
                ProjectId = current.ProjectService.Key,
                Key = instance.ProjectService.Key,
                Caption = instance.ProjectService.ProjectName,
                FullPath = filePath,
                IsPreset = true
            });
        }
        // Replaces any node list already cached for this project key.
        BuildTree(instance, IsTreeItem, DataItemState.Referenced, out var allNodes);
        resourceTrees[instance.ProjectService.Key] = allNodes;
        ProductTreeServiceProxyer.Instance().UseLocalProject(new List<ProjectInstance> { instance }, isPreset);
        if (!isSilent)
        {
            GlobalInterfaceController.Instance().MainViewOperate.SetProjectStatus(ProjectStatus.NOTSAVE);
        }
    }

    /// <summary>
    /// 预定义位置的工程：已作为辅助资源载入的（同一文件）直接取用，否则按辅助资源读入
    /// </summary>
    private static ProjectInstance ReadPresetProject(string filePath)
    {
        var service = (SingleApp.Instance().ResourceManager as _IResourceManagerService)?.AuxiliaryResourcesService;
        if (service == null)
        {
            return null;
        }
        // Full paths are compared so that relative and absolute spellings match; the comparison
        // uses ==, so it is case-sensitive.
        var fullPath = Path.GetFullPath(filePath);
        return service.AuxiliaryProjects.Find(o => o?.ProjectService?.FilePath != null && Path.GetFullPath(o.ProjectService.FilePath) == fullPath)
            ?? service.ReadAuxiliaryResources(filePath);
    }

    /// <summary>
    /// 其它位置的工程：复制到当前工程解压目录的 Reference 下，再从副本打开
    /// </summary>
    private static ProjectInstance ReadReferencedProject(string filePath, string resourceName)
    {
        string path = filePath;
        // Without an unzip path the original file is opened in place instead of a copy.
        string workDir = FileOperationService.Instance().UnzipPath;
        if (!string.IsNullOrEmpty(workDir))
        {
            string referenceDir = Path.Combine(workDir, "Reference");
            Directory.CreateDirectory(referenceDir);
            path = Path.Combine(referenceDir, resourceName);
            // Overwrites an earlier copy with the same resource name.
            File.Copy(filePath, path, true);
        }
        // Opens the project only when the archive unpacks to an existing file ending in ".bin";
        // otherwise it returns null, which the caller reports as "cannot open".
        if (FileOperationService.Instance().TryDecompressWrpzip(path, out _, out var unzipProjectPath, true)
            && File.Exists(unzipProjectPath) && unzipProjectPath.EndsWith(".bin"))
        {
            return ProjectExtends.OpenBinProject(SingleApp.Instance().CurrentWork, unzipProjectPath, path);
        }
        return null;
    }

    private static void Notify(string text, bool isSilent)
    {
        // The warning is always logged, while the message box appears only when not silent.
        Log.Warning("使用本地工程：{Text}", text);
        if (!isSilent)
        {
            _ = SysMessageBox.Show(text, "提示", SysMessageBoxButtons.OK, SysMessageBoxIcon.Warning);
        }
    }
}
