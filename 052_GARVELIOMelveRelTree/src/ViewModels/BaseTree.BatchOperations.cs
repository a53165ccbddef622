/*
 * Handles removing product-tree nodes and applying batch actions from the context menu.
 * disBindContaineredRelation picks one of three paths from the node's lock state, style and tag:
 * dropping a referenced project after the user confirms, or deleting the node's data under a
 * loading indicator. The batch methods turn tree entities into DataItem values. They then run the
 * work between WholeCommandService BeginTransactionCommandSet and EndTransactionCommandSet calls,
 * so each action is recorded as one named command set.
 */
using System;
using System.Collections.Generic;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.CommonClass;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.DataAccess;
using Avalonia;
using Avalonia.Threading;
using System.Threading.Tasks;
using MelveRel.AppFrame.Core;
using GARVELIO.MelveRel.Command.WholeCommand;
using GARVELIO.MelveRel.DataService;
using System.Windows.Input;
using GARVELIO.MelveRel.PubControl;
using GARVELIO.MelveRel.ShortcutService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.ORM;
using Avalonia.Controls;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.Collaboration.Interface;

using ViewModelBase = GARVELIO.MelveRel.Interface.ViewModelBase;
namespace GARVELIO.MelveRel.Tree.ViewModels
{
    public abstract partial class BaseTree : ViewModelBase, IProductTreeService<MTreeNodeEntity>
    {
        /// <summary>
        /// The values are set explicitly, so Add, Modify and Delete map to 0, 1 and 2.
        /// </summary>
        protected enum UpdateKind { Add = 0, Modify = 1, Delete = 2 };

        #region 树节点操作

        /// <summary>
        /// 断开容器关系
        /// </summary>
        private async Task disBindContaineredRelation(MTreeNodeEntity entity, DataItem data)
        {
            // Protected nodes are never deleted directly here; they are only handled as project
            // references.
            if ((entity.State & LockKind.Protect) == LockKind.Protect)
            {
                // For this fixed owner id, the tree node is removed only if the user answers Yes
                // and RemoveRefProject returns true.
                if (entity.OwnerId == "SYDEVIK-20150326-QUALERA30-PROJECT")
                {
                    var userRes = await SysMessageBox.Show("请确定是否移除对该工程的引用？", "询问", SysMessageBoxButtons.YesNo);
                    if (userRes == SysDialogResult.Yes)
                    {
                        if (ProjectMergeService.Instance().RemoveRefProject(entity.DataId))
                            RemoveTreeNode(entity.DataId, out _);
                    }
                }
                else if ((entity.Style & NodeStyle.Referred) == NodeStyle.Referred)
                {
                    // Takes the text inside the last bracket pair of the name. For "Sub[Lib]",
                    // TrimEnd gives "Sub[Lib", LastIndexOf('[') is 3, and Name[4..] is "Lib]",
                    // which trims to "Lib". With no '[', the index is -1 + 1 = 0, so the whole
                    // name is used minus trailing ']'.
                    string projName = entity.Name[(entity.Name.TrimEnd(']').LastIndexOf('[') + 1)..].TrimEnd(']');
                    var userRes = await SysMessageBox.Show("移除工程【" + projName + "】会对当前工程产生影响，请确定是否继续？", "询问", SysMessageBoxButtons.YesNo);
                    if (userRes == SysDialogResult.Yes)
                    {
                        // The reference is removed by OwnerId, and the result is not checked
                        // before the tree node is deleted.
                        ProjectMergeService.Instance().RemoveRefProject(entity.OwnerId);
                        ProductTreeServiceProxyer.Instance().DeleteTreeNode(data, TreeOperate.TreeDelete);
                        // In ServerCooperate mode, the referenced project file is deleted on the
                        // server, keyed by the current project's key and the owner id. In other
                        // modes, only the main view's project status is reset to false.
                        if (DataStorageService.Instance().ProjectMode == ProjectMode.ServerCooperate)
                            await CooperatingServiceProxyer.Instance().DeleteProjectReferFile(DataStorageService.Instance().ProjectInstance.ProjectService.Key, entity.OwnerId);
                        else
                            GlobalInterfaceController.Instance().MainViewOperate.ResetProjectStatus(false);
                    }
                }
            }
            else if (entity.State == LockKind.Unlocked && entity.Tag == "Root")
            {
                // An unlocked node tagged "Root" is treated as a referenced project, with the same
                // confirm-and-remove steps as the Referred branch.
                string projName = entity.Name[(entity.Name.TrimEnd(']').LastIndexOf('[') + 1)..].TrimEnd(']');
                var userRes = await SysMessageBox.Show("移除工程【" + projName + "】会对当前工程产生影响，请确定是否继续？", "询问", SysMessageBoxButtons.YesNo);
                if (userRes == SysDialogResult.Yes)
                {
                    ProjectMergeService.Instance().RemoveRefProject(entity.OwnerId);
                    ProductTreeServiceProxyer.Instance().DeleteTreeNode(data, TreeOperate.TreeDelete);
                    if (DataStorageService.Instance().ProjectMode == ProjectMode.ServerCooperate)
                        await CooperatingServiceProxyer.Instance().DeleteProjectReferFile(DataStorageService.Instance().ProjectInstance.ProjectService.Key, entity.OwnerId);
                    else
                        GlobalInterfaceController.Instance().MainViewOperate.ResetProjectStatus(false);
                }
            }
            else
            {
                // Any other node is an ordinary data deletion, so no confirmation is asked.
                await ProgressService.Instance().RunWithLoadingAsync("正在删除数据，请稍等...", async () =>
                {
                    // Dispatcher.UIThread.Post only queues the delegate, so the loading task can
                    // finish before the deletion itself runs on the UI thread.
                    Dispatcher.UIThread.Post(() =>
                    {
                        // The single deletion is wrapped in a command set labelled with the item's
                        // value.
                        WholeCommandService.Instance().BeginTransactionCommandSet("删除数据：" + data.Value);
                        ProductTreeServiceProxyer.Instance().DeleteTreeNode(data, TreeOperate.TreeDelete);
                        WholeCommandService.Instance().EndTransactionCommandSet();
                    });
                });
            }
        }

        #endregion

        #region 右键批量操作区
        /// <summary>
        /// 批量创建构造型
        /// </summary>
        private void StereotypeElement(PixelPoint point, List<MTreeNodeEntity> entities)
        {
            // The command set is opened before AppliedStereotype runs, so every element it changes
            // falls into one "构造型" set.
            WholeCommandService.Instance().BeginTransactionCommandSet("构造型");

            List<DataItem> dataItems = [];

            // Each entity is converted and added with no filtering or null check.
            foreach (var item in entities)
            {
                var dataItem = item.TransfromDataItem();
                dataItems.Add(dataItem);
            }

            AppliedStereotype(point, dataItems);

            WholeCommandService.Instance().EndTransactionCommandSet();
        }

        /// <summary>
        /// 批量删除数据
        /// </summary>
        private async Task BatchDelData(List<MTreeNodeEntity> entities)
        {
            // Only entities that pass IsAllowDelete and convert to a non-null DataItem are
            // collected; the rest are skipped silently.
            List<DataItem> delList = [];

            foreach (var item in entities)
            {
                if (IsAllowDelete(item))
                {
                    var data = item.TransfromDataItem();
                    if (data != null)
                        delList.Add(data);
                }
            }

            // When nothing qualifies, no loading indicator is shown and no command set is opened.
            if (delList.Count > 0)
            {
                await ProgressService.Instance().RunWithLoadingAsync("正在删除数据，请稍等...", async () =>
                {
                    Dispatcher.UIThread.Post(() =>
                    {
                        WholeCommandService.Instance().BeginTransactionCommandSet("删除数据");
                        // All collected items are passed to DeleteTreeNodes in one call, inside
                        // one "删除数据" command set.
                        ProductTreeServiceProxyer.Instance().DeleteTreeNodes(delList, TreeOperate.TreeDelete);
                        WholeCommandService.Instance().EndTransactionCommandSet();

                    });
                });
            }
        }
        #endregion
    }
}
