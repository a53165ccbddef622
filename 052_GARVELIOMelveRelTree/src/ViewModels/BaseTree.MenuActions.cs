/*
 * Context-menu actions for the product tree view model. PreMessage disables menu items by
 * comparing their header text, based on the project mode, the node's read-only and deleted flags,
 * the edit permission and the lock state. The other handlers forward to the tree, command and
 * main-view services. Edits that change data are wrapped between BeginTransactionCommandSet and
 * EndTransactionCommandSet so they form one command set. UpdateChildren recursively pushes a
 * node's style, and optionally its state, down to its subnodes and to every entry in AllDataSource
 * with the same DataId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Threading;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.Command.WholeCommand;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface;
using CustomizationExtend = MelveRel.AppFrame.Core.Extends.CustomizationExtend;

namespace GARVELIO.MelveRel.Tree.ViewModels
{
    /// <summary>
    /// 树视图基础结构
    /// </summary>
    public abstract partial class BaseTree: ViewModelBase, IProductTreeService<MTreeNodeEntity>
    {
        /// <summary>
        /// 根据协作权限设置右键菜单项的可用状态
        /// </summary>
        private async void PreMessage(DataItem data, MTreeNodeEntity entity, ContextMenu contextMenu, MenuItem menuSimulation)
        {
            // Any exception, including one from the permission query, is swallowed, so items keep
            // whatever enabled state they had reached.
            try
            {
                // Only Cooperate and Hardware modes change the menu; in any other mode the items
                // are left as they are.
                if (DataStorageService.Instance().ProjectMode == ProjectMode.Cooperate)
                {
                    // The method is async void, so its caller does not wait here; the items below
                    // are disabled only after the permission check completes.
                    bool result = await CooperatingServiceProxyer.Instance().IsHaveEditPermission(data);

                    //已开启协作模式并且拥有编辑权限的话，可以使用以下的功能
                    foreach (var item in contextMenu.Items)
                    {
                        if (item is MenuItem menuItem)
                        {
                            // Both tests are bitmask checks, so a node qualifies when it carries
                            // the ReadOnly style bit and lacks the Deleted state bit, whatever
                            // other bits it has.
                            if ((entity.Style & TreeNodeStyle.ReadOnly) == TreeNodeStyle.ReadOnly && (entity.State & ProductTreeNodeState.Deleted) != ProductTreeNodeState.Deleted)
                            {
                                // These headers stay enabled. The cooperation and the three "new"
                                // headers stay enabled only when result is true. For example,
                                // "新建元素" with result false makes the last clause true, so the item
                                // goes on to be disabled.
                                if (menuItem.Header != "属性" && menuItem.Header != "在工程模型中定位"
                                                          && menuItem.Header != "在图表模型中定位"
                                                          && menuItem.Header != "复制" && menuItem.Header != "删除"
                                                          && menuItem.Header != menuSimulation.Header
                                                          && menuItem.Header != "跳转" && (menuItem.Header != "协作" && menuItem.Header != "新建元素" && menuItem.Header != "新建视图" && menuItem.Header!="新建关系" || !result))
                                {
                                    // For the cooperation menu of a node whose schema generalizes
                                    // from the system Package, with no permission, only its
                                    // submenu items are disabled, and "管理包权限" stays usable.
                                    if (menuItem.Header == "协作" && !result &&
                                        CustomizationExtend.IsGeneralizationFrom(data.SchemaId,
                                            CustomizationExtend.ToSchemaId("Package", SchemaOrigin.System), false, false))
                                    {
                                        foreach (var item2 in menuItem.Items)
                                        {
                                            if ((item2 is MenuItem menuItem2) && menuItem2.Header != "管理包权限")
                                            {
                                                menuItem2.IsEnabled = false;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Any other non-whitelisted item is disabled as a whole.
                                        menuItem.IsEnabled = false;
                                    }
                                }
                            }
                            else if(!CooperatingServiceProxyer.Instance().GetLockingStateBy(entity.DataId) && menuItem.Header!="跳转"
                                                                  && menuItem.Header!="属性" && menuItem.Header!="重命名" && !result)
                            {
                                // This branch is reached for nodes that are not read-only, or that
                                // are deleted. When GetLockingStateBy returns false and there is
                                // no edit permission, every item except jump, property and rename
                                // is disabled.
                                menuItem.IsEnabled = false;
                            }
                        }
                    }
                }
                else if (DataStorageService.Instance().ProjectMode == ProjectMode.Hardware)
                {
                    // Hardware mode makes no permission or lock check. Only read-only, non-deleted
                    // nodes are restricted, with the same whitelist minus the cooperation and
                    // creation headers.
                    foreach (var item in contextMenu.Items)
                    {
                        if (item is MenuItem menuItem)
                        {
                            if ((entity.Style & TreeNodeStyle.ReadOnly) == TreeNodeStyle.ReadOnly && (entity.State & ProductTreeNodeState.Deleted) != ProductTreeNodeState.Deleted)
                            {
                                if (menuItem.Header != "属性" && menuItem.Header != "在工程模型中定位"
                                                          && menuItem.Header != "在图表模型中定位"
                                                          && menuItem.Header != "复制" && menuItem.Header != "删除"
                                                          && menuItem.Header != menuSimulation.Header
                                                          && menuItem.Header != "跳转" )
                                {
                                    menuItem.IsEnabled = false;
                                }
                            }
                        }

                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 在工程模型中定位
        /// </summary>
        /// <param name="data"></param>
        private bool FixPositionTreeNode(DataItem data)
        {
            // Locates the node in the "Central" target; the null-conditional passes a null id when
            // data is null.
            return ProductTreeServiceProxyer.Instance().FixPositionTreeNode(data?.Id, "Central");
        }

        /// <summary>
        /// 在图表模型中定位
        /// </summary>
        /// <param name="data"></param>
        private bool FixPositionTreeNodeOfGraph(DataItem data)
        {
            // Same call as above, but with the "Diagram" target.
            return ProductTreeServiceProxyer.Instance().FixPositionTreeNode(data.Id, "Diagram");
        }

        #region 构造型
        
        /// <summary>
        /// 挂载构造型
        /// </summary>
        private void AppliedStereotypes(DataItem data, PixelPoint point)
        {
            // Begin and End bracket the call so applying the stereotype forms one named command
            // set.
            WholeCommandService.Instance().BeginTransactionCommandSet("构造型");

            // The single item is wrapped in a list for AppliedStereotype, and point is passed
            // through with it.
            AppliedStereotype(point, new List<DataItem>{data});

            WholeCommandService.Instance().EndTransactionCommandSet("");
        }

        #endregion
        
        /// <summary>
        /// 重命名
        /// </summary>
        private void Rename(DataItem data)
        {
            // Forwards to RenameNode with the same item.
            RenameNode(data);
        }
        
        /// <summary>
        /// 粘贴
        /// </summary>
        private Task<bool> PasteTree(DataItem data)
        {
            // Returns PasteTreeNode's task unchanged, so callers can await its bool result.
            return PasteTreeNode(data);
        }

        /// <summary>
        /// 删除节点
        /// </summary>
        private async Task DeleTree(DataItem data)
        {
            //投递到UI线程执行删除
            Dispatcher.UIThread.Post(() =>
            {
                // The work is posted to the UI thread and not awaited, so DeleTree's task
                // completes once the work is queued, before the deletion runs. The transaction
                // name embeds data.Value; a Value of "A" gives "删除数据：A".
                WholeCommandService.Instance().BeginTransactionCommandSet("删除数据：" + data.Value);

                ProductTreeServiceProxyer.Instance().DeleteTreeNode(data);

                WholeCommandService.Instance().EndTransactionCommandSet("");

                return;
            });
        }

        /// <summary>
        /// 打开属性窗口
        /// </summary>
        private void OpenProperty(DataItem data)
        {
            // The property form always opens on the General tab.
            GlobalInterfaceController.Instance().MainViewOperate.OpenPropertyForm(data, PropertyTabType.General);
        }

        /// <summary>
        /// 复制粘贴到目标节点
        /// </summary>
        private async Task PasteByCopy(DataItem target)
        {
            // As in DeleTree, the paste is queued on the UI thread and the returned task does not
            // wait for it.
            Dispatcher.UIThread.Post(() =>
            {
                WholeCommandService.Instance().BeginTransactionCommandSet("复制粘贴");
                // BeginUpdateTree and EndUpdateTree sit inside the transaction and are closed in
                // reverse order, before the command set ends.
                ProductTreeServiceProxyer.Instance().BeginUpdateTree();

                // Copies the items held in SharedDataItemService.SharedDataItems under target.Id
                // within DataSource, and returns the new items through pastedItems.
                TreeOperateService.PasteDataByCopy(SharedDataItemService.SharedDataItems, target.Id, DataSource, out List<DataItem> pastedItems);
                foreach (var item in pastedItems)
                {
                    // Each newly pasted item is marked with the Added status.
                    ProductTreeServiceProxyer.Instance().ResetTreeNodeStatus(item, TreeNodeStatus.Added);
                }

                ProductTreeServiceProxyer.Instance().EndUpdateTree();
                WholeCommandService.Instance().EndTransactionCommandSet("");
            });
        }

        /// <summary>
        /// 将节点的样式与状态同步到子节点
        /// </summary>
        private void UpdateChildren(MTreeNodeEntity node, TreeNodeStyle style, bool isUpdateState)
        {
            // Iterates a ToList snapshot of the subnodes of the node found by DataId, skipping
            // those whose State equals Global.EmptyNode.
            foreach (var item in FindNodeBy(node.DataId).SubNodes.ToList().FindAll(o => o.State != Global.EmptyNode))
            {
                if (isUpdateState)
                {
                    // The state is copied only when isUpdateState is true; otherwise the child
                    // keeps its own state.
                    item.State = node.State;
                }

                // None clears every style bit. Any other value is OR-ed in, so bits are only
                // added: a child with ReadOnly given another flag keeps ReadOnly and gains the new
                // one.
                if (style == TreeNodeStyle.None)
                {
                    item.Style = TreeNodeStyle.None;
                }
                else
                {
                    item.Style |= style;
                }

                // The same DataId can appear several times in AllDataSource, so each of those
                // entries receives the child's resulting style, and its state when requested.
                foreach (var sameNode in AllDataSource.FindAll(o => o.DataId == item.DataId))
                {
                    sameNode.Style = item.Style;
                    if (isUpdateState)
                    {
                        sameNode.State = item.State;
                    }
                }

                // Recurses with the child, so the whole subtree below node is updated depth-first.
                UpdateChildren(item, style, isUpdateState);
            }
        }

        /// <summary>
        /// 是否不是转换
        /// </summary>
        private static bool IsNotTransition(DataItem o)
        {
            // Returns true when the item's schema does not generalize from the system Transition
            // schema.
            return !CustomizationExtend.IsGeneralizationFrom(o.SchemaId, CustomizationExtend.ToSchemaId("Transition", SchemaOrigin.System), false, false);
        }

        /// <summary>
        /// 导出到ORM
        /// </summary>
        private static void ExportToORM()
        {
            // Static forwarder to the main view's ORM export.
            GlobalInterfaceController.Instance().MainViewOperate.ExportToORM();
        }

        /// <summary>
        /// 更新ORM需求
        /// </summary>
        private static void UpdateORMRequirement()
        {
            // Static forwarder to the main view's ORM requirement update.
            GlobalInterfaceController.Instance().MainViewOperate.UpdateORMRequirement();
        }

        /// <summary>
        /// 提交到ORM
        /// </summary>
        private static void SubmitToORM()
        {
            // Static forwarder to the main view's ORM submission.
            GlobalInterfaceController.Instance().MainViewOperate.SubmitToORM();
        }
    }
}
