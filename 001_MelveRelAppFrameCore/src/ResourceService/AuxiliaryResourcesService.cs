/*
 * Scans the resource directory for packed auxiliary projects, unpacks each one, opens it as a
 * ProjectInstance and keeps it in a dictionary keyed by its project name. InitalizeService raises
 * Initalizing, walks every search pattern across all subdirectories, and raises Initalized even
 * when the directory is missing. ReleaseService clears the dictionary between its own Releasing
 * and Released events. Lookups by name go through the indexer, and copies of the loaded instances
 * come from AuxiliaryProjects.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Interface;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;

namespace MelveRel.AppFrame.Core.ResourceService
{
    public sealed class AuxiliaryResourcesService : FileResourceService, _IAuxiliaryResourcesService
    {

        /// <summary>
        /// Keyed by project name, both after loading and while reading.
        /// </summary>
        private Dictionary<string, ProjectInstance> dics = null;
        public AuxiliaryResourcesService(string resourceDir) : base(resourceDir)
        {
            // The dictionary exists from construction, so the indexer and ReleaseService can use
            // it before any loading.
            dics = new Dictionary<string, ProjectInstance>();
            // Key and Kind are both set to the class name.
            Key = "AuxiliaryResourcesService";
            Kind = "AuxiliaryResourcesService";
        }
        public ProjectInstance this[string key]
        {
            get
            {
                // Empty or unknown names yield null rather than throwing.
                if (!string.IsNullOrEmpty(key) && dics.ContainsKey(key))
                    return dics[key];
                else
                    return null;
            }
        }

        /// <summary>
        /// Builds a fresh list on every read, so changes to the list do not reach the service.
        /// </summary>
        public List<ProjectInstance> AuxiliaryProjects
        {
            get
            {
                List<ProjectInstance> instances = new List<ProjectInstance>();
                if (dics != null)
                {
                    foreach (var item in dics.Values)
                    {
                        instances.Add(item);
                    }
                }
                return instances;
            }
        }
        /// <summary>
        /// 文件搜索模式
        /// </summary>
        public List<string> SearchPatterns { get; set; }
        /// <summary>
        /// 加载服务
        /// </summary>
        public void InitalizeService()
        {
            Initalizing?.Invoke(this, EventArgs.Empty);
            // A missing or empty directory skips loading entirely and leaves the dictionary as it
            // was.
            if (!string.IsNullOrEmpty(ResourceDir) && Directory.Exists(ResourceDir))
            {
                // Falls back to "*.garvelio" only when no pattern is given; the default then stays in
                // SearchPatterns.
                if(SearchPatterns == null || SearchPatterns.Count == 0)
                {
                    SearchPatterns = new List<string>() { "*.garvelio" };
                }
                foreach (var item in SearchPatterns)
                {
                    // 使用 Directory.GetFiles 获取匹配的文件名
                    string[] files = Directory.GetFiles(ResourceDir, item, SearchOption.AllDirectories);

                    // 遍历匹配的文件
                    foreach (string file in files)
                    {
                        try
                        {
                            // A bad file is logged and skipped, so the rest still load. A later
                            // file with the same project name overwrites an earlier one.
                            ProjectInstance? instance = ReadAuxiliaryResources(file);
                            if (instance != null)
                            {
                                // ReadAuxiliaryResources has already stored the instance under the
                                // same key, so this assignment sets the same entry again.
                                dics[instance.ProjectService.ProjectName] = instance;
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex, "辅助资源工程解析异常");
                        }
                    }
                }
            }
            Initalized?.Invoke(this, EventArgs.Empty);
        }

        public void ReleaseService()
        {
            Releasing?.Invoke(this, EventArgs.Empty);
            dics.Clear();
            Released?.Invoke(this, EventArgs.Empty);
        }

        public ProjectInstance? ReadAuxiliaryResources(string zipPath)
        {
            if (ZipOperationService.TryDecompressZip(zipPath, out string srcFile, out string destDir))
            {
                // The test reads the attribute names as text. When ReadOnly appears, all
                // attributes on the extracted directory are reset to Normal before it is opened.
                if (File.GetAttributes(destDir).ToString().IndexOf("ReadOnly") != -1)
                {
                    File.SetAttributes(destDir, FileAttributes.Normal);
                }
                ProjectInstance? instance = StorerExtend.OpenBin(StoreFactory.OpenOrCreateBin(""), destDir);
                if (instance != null)
                {
                    // The path recorded on the project is the packed file, not the extracted
                    // directory.
                    instance.ProjectService.FilePath = zipPath;
                    dics[instance.ProjectService.ProjectName] = instance;
                }
                // Null comes back both when unpacking fails and when opening yields no instance.
                return instance;
            }
            else
                return null;
        }
    }
}
