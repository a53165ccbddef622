/*
 * Turns named shortcut commands read from Key.json into application actions. InitShort loads the
 * key bindings, then creates three handlers that each subscribe to KeyPressedEvent on the
 * library's event aggregator, so every key event reaches all three. Each handler matches the
 * event's CommandName against Chinese command names. The global handler acts in any region, the
 * tree handler only when the current region is HomePage, and the diagram handler only in
 * DiagramDesignView. Because of that region split, names shared by the tree and diagram handlers,
 * such as 删除, 复制 and 粘贴, act in only one of them for a given region.
 */
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Command.WholeCommand;
using GARVELIO.MelveRel.ShortcutService.Models;
using GARVELIO.MelveRel.ShortcutService;
using System.Collections.Generic;
using MelveRel.AppFrame.Interface;

namespace GARVELIO.MelveRel.App
{
    /// <summary>
    /// 快捷键服务
    /// </summary>
    public static class ShortcutService
    {
        /// <summary>
        /// 初始化快捷键
        /// </summary>
        public static void InitShort()
        {
            // Key.json is looked up in the executable's folder.
            var MelveRelExecutePath = System.AppDomain.CurrentDomain.BaseDirectory;

            //初始化快捷命令
            KeyBindingLibraryInitializer.Initialize(System.IO.Path.Combine(MelveRelExecutePath, "Key.json"));

            //初始值全局快捷键服务
            new GlobalShortcutService();

            //初始值列表快捷键服务
            new TreeShortcutService();

            //初始化图形快捷键服务
            new DiagramAreaShortcutService();
        }

    }

    /// <summary>
    /// 全局快捷键服务
    /// </summary>
    public class GlobalShortcutService
    {
        public GlobalShortcutService()
        {
            KeyBindingLibraryInitializer.EventAggregator.Subscribe<KeyPressedEvent>(OnKeyPressed);
        }

        /// <summary>
        /// Has no region check, so these commands run whichever region is current; command names it
        /// does not know are ignored.
        /// </summary>
        private void OnKeyPressed(KeyPressedEvent keyPressedEvent)
        {
            if (keyPressedEvent.CommandName == "新建工程")
            {
                GlobalInterfaceController.Instance().MainFuncOperate.CreateProject();
            }
            else if (keyPressedEvent.CommandName == "打开工程")
            {
                GlobalInterfaceController.Instance().MainFuncOperate.OpenProject("");
            }
            else if (keyPressedEvent.CommandName == "保存工程")
            {
                // Saving is skipped in read-only mode, and the status is set to Saved only after
                // SaveProjectData returns.
                if (DataStorageService.Instance().ProjectMode != ProjectMode.ReadOnly)
                {
                   DataStorageService.Instance().SaveProjectData();
                    GlobalInterfaceController.Instance().MainViewOperate.SetProjectStatus(global::MelveRel.AppFrame.Interface.ProjectStatus.Saved);
                }
                    
            }
            else if (keyPressedEvent.CommandName == "关闭工程")
            {
                GlobalInterfaceController.Instance().MainFuncOperate.CloseProject();
            }
            else if (keyPressedEvent.CommandName == "撤销")
            {
                // Undo and redo go through the same WholeCommandService that wraps each tree
                // deletion below in a transaction.
                WholeCommandService.Instance().Undo();
            }
            else if (keyPressedEvent.CommandName == "恢复")
            {
                WholeCommandService.Instance().Redo();
            }
        }
    }

    /// <summary>
    /// 列表快捷键服务
    /// </summary>
    public class TreeShortcutService
    {
        public TreeShortcutService()
        {
            KeyBindingLibraryInitializer.EventAggregator.Subscribe<KeyPressedEvent>(OnKeyPressed);
        }

        private void OnKeyPressed(KeyPressedEvent keyPressedEvent)
        {
            // Returning early outside HomePage keeps tree commands from firing while the diagram
            // handler serves the same names.
            if (KeyBindingLibraryInitializer.RegionManager.CurrentRegion != RegionType.HomePage)
            {
                return;
            }

            if (keyPressedEvent.CommandName == "属性")
            {
                // Properties and rename act on the focused node, while copy, paste and delete work
                // on the whole selection.
                DataItem selectedItem = ProductTreeServiceProxyer.Instance().GetFocusedNodeData();
                if (selectedItem == null)
                    return;
                GlobalInterfaceController.Instance().MainViewOperate.OpenPropertyForm(selectedItem, GARVELIO.MelveRel.CommonClass.PropertyTabType.Base);
            }
            else if (keyPressedEvent.CommandName == "复制")
            {
                List<DataItem> selectedItems = ProductTreeServiceProxyer.Instance().GetSelectedItems();

                if (selectedItems == null || selectedItems.Count <= 0)
                    return;

                // The &= calls IsAllowCopy for every item, and one refusal blocks the copy: with
                // three items where the second is refused, canCopy ends false and nothing is
                // copied.
                bool canCopy = true;
                foreach (DataItem selectItem in selectedItems)
                {
                    canCopy &= ProductTreeServiceProxyer.Instance().IsAllowCopy(selectItem);
                }
                if (canCopy)
                {
                    ProductTreeServiceProxyer.Instance().CopyTreeNode();
                }
            }
            else if (keyPressedEvent.CommandName == "粘贴")
            {
                List<DataItem> selectedItems = ProductTreeServiceProxyer.Instance().GetSelectedItems();

                if (selectedItems == null || selectedItems.Count <= 0)
                    return;

                foreach (DataItem item in selectedItems)
                {
                    var des = ProductTreeServiceProxyer.Instance().GetTreeNodeStyleBy(item.Id);

                    // A non-editable node ends the whole loop, not just that item: for A editable,
                    // B not, C editable, A is pasted, B stops the loop and C is never reached.
                    if (des != TreeNodeStyle.Editable)
                    {
                        return;
                    }

                    var allow = ProductTreeServiceProxyer.Instance().IsAllowPaste(item);

                    if (allow)
                    {
                        ProductTreeServiceProxyer.Instance().PasteTreeNode(item);
                    }
                }
            }
            else if (keyPressedEvent.CommandName == "删除")
            {
                //删除操作还可以设计图表中触发
                List<DataItem> selectedItems = ProductTreeServiceProxyer.Instance().GetSelectedItems();

                if (selectedItems == null || selectedItems.Count <= 0)
                    return;

                foreach (var item in selectedItems)
                {
                    var des = ProductTreeServiceProxyer.Instance().GetTreeNodeStyleBy(item.Id);

                    if (des != TreeNodeStyle.Editable)
                    {
                        // This return comes before BeginTransactionCommandSet, so no transaction
                        // is left open, and deletions made earlier in the loop stay in place.
                        return;
                    }

                    //删除节点
                    WholeCommandService.Instance().BeginTransactionCommandSet("删除数据：" + item.Value);
                    // Each item is deleted inside its own Begin/End pair named after item.Value,
                    // so each deletion is a separate command set rather than one for the whole
                    // selection.
                    ProductTreeServiceProxyer.Instance().DeleteTreeNode(item, TreeOperate.DeleteItem);
                    WholeCommandService.Instance().EndTransactionCommandSet();
                }
            }
            else if (keyPressedEvent.CommandName == "重命名")
            {
                DataItem selectedItem = ProductTreeServiceProxyer.Instance().GetFocusedNodeData();
                if (selectedItem == null)
                    return;

                // Only the focused node is renamed, and only when IsAllowRename accepts it.
                if(ProductTreeServiceProxyer.Instance().IsAllowRename(selectedItem))
                {
                    ProductTreeServiceProxyer.Instance().RenameTreeNode(selectedItem);
                }

            }
        }
    }

    /// <summary>
    /// 图形区域快捷键服务
    /// </summary>
    public class DiagramAreaShortcutService
    {
        public DiagramAreaShortcutService()
        {
            KeyBindingLibraryInitializer.EventAggregator.Subscribe<KeyPressedEvent>(OnKeyPressed);
        }

        private void OnKeyPressed(KeyPressedEvent keyPressedEvent)
        {
            // Diagram keys act only while the diagram design view is the current region.
            if (KeyBindingLibraryInitializer.RegionManager.CurrentRegion != RegionType.DiagramDesignView)
            {
                return;
            }

            switch (keyPressedEvent.CommandName)
            {
                case "取消":
                    
                    // The ?. chain makes each key do nothing when DiagramOperate or its current
                    // diagram is null.
                    GlobalInterfaceController.Instance().DiagramOperate?.GetCurrentDiagram()?.HitESCKey();
                    break;
                case "删除":
                    // Delete is sent both to the current diagram and to the current table matrix;
                    // either one may be absent.
                    GlobalInterfaceController.Instance().DiagramOperate?.GetCurrentDiagram()?.HitDelKey();
                    GlobalInterfaceController.Instance().TableMatrixOperate?.GetCurrentDiagram()?.HitDelKey();
                    break;
                case "全选":
                    GlobalInterfaceController.Instance().DiagramOperate?.GetCurrentDiagram()?.HitSelectedAllKey();
                    break;
                case "上移":
                    GlobalInterfaceController.Instance().DiagramOperate?.GetCurrentDiagram()?.HitUpKey();
                    break;
                case "下移":
                    GlobalInterfaceController.Instance().DiagramOperate?.GetCurrentDiagram()?.HitDownKey();
                    break;
                case "左移":
                    GlobalInterfaceController.Instance().DiagramOperate?.GetCurrentDiagram()?.HitLeftKey();
                    break;
                case "右移":
                    GlobalInterfaceController.Instance().DiagramOperate?.GetCurrentDiagram()?.HitRightKey();
                    break;
                case "复制":
                    GlobalInterfaceController.Instance().DiagramOperate?.GetCurrentDiagram()?.HitCopyKey();
                    break;
                case "粘贴":

                    GlobalInterfaceController.Instance().DiagramOperate?.GetCurrentDiagram()?.HitPasteKey();
                    break;
            }

        }
    }
}
