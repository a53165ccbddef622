/*
 * Loads a project from a binary store file and saves it back, mapping a ProjectInstance to keyed
 * records. There is one project node under a fixed key, one record per business model keyed by its
 * Id, and an optional image node. OpenBin reads the project node first, because its ProjectFiles
 * and ProjectImageFile name the other keys to fetch. It loads thumbnails on a background task
 * while the business models load. StoreBin and BackUp fill a new, empty store in the same order
 * and write it to the target path; StoreBin drops a save requested while another is running.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

using MelveRel.AppFrame.Interface;

using Serilog;

namespace MelveRel.AppFrame.Core
{
    internal static class StorerExtend
    {
        /// <summary>
        /// Shared by all StoreBin calls. It is set before a save starts and cleared when the save
        /// ends or fails; a call that finds it set returns without saving.
        /// </summary>
        static volatile bool IsSaving = false;
        /// <summary>
        /// 打开AST文件
        /// </summary>
        /// <param name="dbStore">链接数据库</param>
        /// <param name="prjPath">打开的路径</param>
        public static ProjectInstance OpenBin(this IStoreService dbStore, String prjPath)
        {
            // Any exception makes the method return null. This includes a format mismatch, or a
            // missing project node, which leaves ProjectService null so the following property
            // access throws.
            ProjectInstance prjInstance = new ProjectInstance();
            Object @lock = new object();
            //打开项目
            try
            {
                // WorkDir and FullName come from the path being opened, because StoreBin clears
                // both on the node before writing it.
                var workDir = new FileInfo(prjPath).DirectoryName;
                var store = StoreFactory.OpenOrCreateBin(prjPath);
                if (store.Get<ProjectServiceNode>("SYDEVIK-20150326-QUALERA30-PROJECT", out var node))
                {
                    node.WorkDir = workDir;
                    node.FullName = prjPath;
                    prjInstance.Key = node.Key;
                    prjInstance.ProjectService = node;
                }
                List<Task> taskList = new List<Task>();

                #region 加一个读缩略图的功能

                var imgFileName = prjInstance.ProjectService.ProjectImageFile;
                if (!string.IsNullOrEmpty(imgFileName))
                {
                    // Thumbnails load in parallel with business models. The two paths write to
                    // different collections of prjInstance.
                    var task = Task.Factory.StartNew(() =>
                    {
                        if (store.Get<ImageNode>(imgFileName, out var imgNode))
                        {
                            var lockKey = "true";
                            var images = imgNode.Images;
                            foreach (var key in images.Keys)
                            {
                                lock (lockKey)
                                {
                                    //对于每个图形对象，都增加一个缩略图
                                    prjInstance.ProjectImages[key] = imgNode[key];
                                }
                            }
                        }
                    });
                    taskList.Add(task);
                }

                #endregion

                // ParseWay 0 means the legacy header. For it, nothing beyond the project node and
                // images is loaded.
                if (store.ParseWay == 0)
                {
                    #region 使用老的解析方式

                    /* 原版的VRLib里面的，将一个项目分解成一个总的服务节点文件和多个图形对象节点文件 */

                    #endregion
                }
                else
                {
                    #region 使用新的解析方式

                    // Each entry is "Id#Version" as StoreBin writes it, and the part before '#' is
                    // the record key. For example, "A12#3" loads key "A12".
                    foreach (var fileAndVersion in prjInstance.ProjectService.ProjectFiles)
                    {
                        try
                        {
                            //这个地方是对象编号+对象版号
                            if (store.Get<BusinessModel>(fileAndVersion.Split('#')[0], out var bm))
                            {
                                // Models are indexed by their own Id, which StoreBin also uses as
                                // the record key.
                                prjInstance.ProjectBusiness[bm.Id] = bm;
                            }
                        }
                        catch (System.Exception ex)
                        {
                            // A model that fails to load is reported and skipped, so the remaining
                            // models still load.
                            System.Console.WriteLine(fileAndVersion + ":" + ex.Message + fileAndVersion);
                        }
                    }
                    #endregion
                }

                // Waits for the thumbnail task before disposing the store, because that task still
                // reads from it.
                Task.WaitAll(taskList.ToArray());
                ((IDisposable)store).Dispose();
                return prjInstance;
            }
            catch (System.Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// 保存AST文件
        /// </summary>
        /// <param name="instance">要保存的实例</param>
        /// <param name="prjPath">保存的路径</param>
        /// <param name="isWaitFor">是否等待保存的结果</param>
        public static void StoreBin(this ProjectInstance instance, String prjPath, Boolean isWaitFor = false)
        {
            // The save work is a closure, so it runs inline when isWaitFor is true and on a
            // background task otherwise. In the background case errors only go to the log and the
            // caller gets no result.
            Action actionStore = () =>
            {
                var workDirName = new FileInfo(prjPath).DirectoryName;

                /*
                 * 增加中间保存标志，提高保存速度
                 * 第一次保存时，直接影响工程基本信息中并名称，创建日期，作者等属性
                 * 再之后只更新数据内容
                 */
                String @fileName = instance.ProjectService.ProjectName + new FileInfo(@prjPath).Extension;
                // The new name is ProjectName plus the target's extension, cut at its last '.'.
                // For example, "Plant" and "Line.ast" give "Plant.ast" and then "Plant", so the
                // existing name is kept rather than taken from the file. Without any '.', the
                // metadata refresh is skipped.
                var @index = @fileName.LastIndexOf('.');
                if (@index >= 0)
                {
                    @fileName = @fileName.Substring(0, @index);
                    instance.ProjectService.ProjectCaption = @fileName;
                    instance.ProjectService.ProjectName = @fileName;
                    instance.ProjectService.Modifier = System.Environment.UserName;
                    instance.ProjectService.ModifyTime = System.DateTime.Now;
                    instance.ProjectService.WorkDir = workDirName;
                }

                workDirName = instance.ProjectService.WorkDir; /*  [1] 先保存原始信息  */
                // WorkDir and FullName are cleared so they are not serialized; OpenBin fills them
                // back in from the path it opens.
                instance.ProjectService.WorkDir = null; instance.ProjectService.FullName = null;
                var old_status = instance.ProjectService.Status;
                // An Edited project is stored as Saved and also stays Saved in memory afterwards.
                if (old_status == ProjectStatus.Edited)
                {
                    instance.ProjectService.Status = ProjectStatus.Saved;
                }
                //ProjectService 格式 SYDEVIK-20150326-QUALERA30-PROJECT 是全局变量, fileExtender是ast

                var store = StoreFactory.OpenOrCreateBin();
                // Rebuilt from the current models, so the list names exactly the records written
                // below.
                instance.ProjectService.ProjectFiles.Clear(); /* 清空原有的 */

                var hasImageFile = instance.ProjectImages != null && instance.ProjectImages.Count > 0;
                var imageKey = "SYDEVIK-20150326-QUALERA30-PROJECT.img";
                if (hasImageFile)
                {
                    instance.ProjectService.ProjectImageFile = imageKey;
                }
                foreach (var bm in instance.ProjectBusiness.Values)
                    instance.ProjectService.ProjectFiles.Add(bm.Id + "#" + bm.Version);

                // Set serializes immediately, so the cleared fields are captured before the next
                // lines restore them.
                store.Set("SYDEVIK-20150326-QUALERA30-PROJECT", instance.ProjectService);
                instance.ProjectService.WorkDir = workDirName; /* [2] 结束 */
                instance.ProjectService.FullName = prjPath;

                foreach (var bm in instance.ProjectBusiness.Values)
                    store.Set(bm.Id, bm);

                if (hasImageFile)
                {
                    var imgNode = new ImageNode();
                    var imgDic = instance.ProjectImages;
                    foreach (var key in imgDic.Keys)
                    {
                        imgNode.AddImage(key, imgDic[key]);
                    }
                    // Stored under the key ProjectImageFile now names, which is how OpenBin finds
                    // it.
                    store.Set(imageKey, imgNode);
                }

                // CompressAction runs only after the file has been written.
                if (store.Store(prjPath))
                {
                    if (instance.CompressAction != null)
                        instance.CompressAction();
                    return;
                }
            };
            try
            {
                // Even with isWaitFor true, a request that arrives during another save returns
                // without writing anything.
                if(IsSaving)
                {
                    return;
                }
                IsSaving = true;
                if (isWaitFor)
                {
                    try
                    {
                        actionStore();
                    }
                    finally
                    {
                        IsSaving = false;
                    }
                }
                else
                {
                    // The flag is cleared in finally, so a failed background save does not block
                    // later saves.
                    Task.Factory.StartNew(() =>
                    {
                        try
                        {
                            actionStore();
                        }
                        catch (System.Exception ex)
                        {
                            Log.Error("", ex);
                        }
                        finally
                        {
                            IsSaving = false;
                        }
                    });
                }

            }
            catch (System.Exception ex)
            {
                Log.Error("", ex);
            }
        }

        //保存备份文件
        public static void BackUp(this ProjectInstance instance, String prjPath, System.Action callBack)
        {
            // Writes the same records as StoreBin but ignores IsSaving. Afterwards it restores
            // Status, WorkDir and FullName, so only the name and modification fields change on the
            // in-memory project.
            System.Action actionStore = () =>
            {
                var old_workDir = instance.ProjectService.WorkDir;
                var old_fullName = instance.ProjectService.FullName;
                var workDirName = new FileInfo(prjPath).DirectoryName;

                /*
                 * 增加中间保存标志，提高保存速度
                 * 第一次保存时，直接影响工程基本信息中并名称，创建日期，作者等属性
                 * 再之后只更新数据内容
                 */
                String @fileName = instance.ProjectService.ProjectName + new FileInfo(@prjPath).Extension;
                var @index = @fileName.LastIndexOf('.');
                if (@index >= 0)
                {
                    @fileName = @fileName.Substring(0, @index);
                    instance.ProjectService.ProjectCaption = @fileName;
                    instance.ProjectService.ProjectName = @fileName;
                    instance.ProjectService.Modifier = System.Environment.UserName;
                    instance.ProjectService.ModifyTime = System.DateTime.Now;
                    instance.ProjectService.WorkDir = workDirName;
                }

                workDirName = instance.ProjectService.WorkDir; /*  [1] 先保存原始信息  */
                instance.ProjectService.WorkDir = null;
                instance.ProjectService.FullName = null;
                var old_status = instance.ProjectService.Status;
                if (old_status == ProjectStatus.Edited)
                {
                    instance.ProjectService.Status = ProjectStatus.Saved;
                }
                //ProjectService 格式 SYDEVIK-20150326-QUALERA30-PROJECT 是全局变量, fileExtender是ast
                var store = StoreFactory.OpenOrCreateBin();
                instance.ProjectService.ProjectFiles.Clear(); /* 清空原有的 */

                var hasImageFile = instance.ProjectImages != null && instance.ProjectImages.Count > 0;
                var imageKey = "SYDEVIK-20150326-QUALERA30-PROJECT.img";
                if (hasImageFile)
                {
                    instance.ProjectService.ProjectImageFile = imageKey;
                }
                foreach (var bm in instance.ProjectBusiness.Values)
                    instance.ProjectService.ProjectFiles.Add(bm.Id + "#" + bm.Version);

                store.Set("SYDEVIK-20150326-QUALERA30-PROJECT", instance.ProjectService);
                // Unlike StoreBin, Status goes back to its earlier value, so a backup does not
                // mark the project as saved.
                instance.ProjectService.Status = old_status;
                instance.ProjectService.WorkDir = old_workDir; /* [2] 结束 */
                instance.ProjectService.FullName = old_fullName;

                foreach (var bm in instance.ProjectBusiness.Values)
                    store.Set(bm.Id, bm);

                if (hasImageFile)
                {
                    var imgNode = new ImageNode();
                    var imgDic = instance.ProjectImages;
                    foreach (var key in imgDic.Keys)
                    {
                        imgNode.AddImage(key, imgDic[key]);
                    }
                    store.Set(imageKey, imgNode);
                }

                store.Store(prjPath);
            };
            try
            {
                // callBack is invoked at the end of the task, and the OnlyOnFaulted continuation
                // invokes it when the task throws, so a failed backup still signals the caller.
                var runTask = Task.Factory.StartNew(() =>
                {
                    actionStore();
                    callBack?.Invoke();
                });
                runTask.ContinueWith((r) =>
                {
                    callBack?.Invoke();
                }, TaskContinuationOptions.OnlyOnFaulted);
            }
            catch (System.Exception ex)
            {
                Log.Error("", ex);
            }
        }
    }
}
