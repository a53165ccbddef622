/*
 * Provides the product tree's clipboard operations (copy, cut and paste of nodes), the permission
 * checks that guard renaming, deleting, copying, cutting and pasting, and a dialog for applying
 * stereotypes. CopyTreeNode and CutTreeNode fill the shared SharedDataItemService with data items
 * and set its type. PasteTreeNode later reads that type and item list: it either builds fresh
 * copies under the target or reassigns the originals' owner. Several checks share one pattern:
 * while the project is closing in the "Diagram" tree only data in state New qualifies, and a
 * read-only project refuses. Each paste runs inside one transaction command set.
 */
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.PubControl;
using GARVELIO.MelveRel.Command;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using ReactiveUI;
using Ursa.Controls;
using GARVELIO.MelveRel.PubControl.ViewModels;
using GARVELIO.MelveRel.PubControl.Views;
using GARVELIO.MelveRel.ORM;
using MelveRel.AppFrame.UI.ViewModels;
using GARVELIO.MelveRel.Command.WholeCommand;
using GARVELIO.MelveRel.Command.BusinessDataCommand;
using GARVELIO.MelveRel.DataAccess;
using Avalonia;
using Avalonia.Threading;

using ViewModelBase = GARVELIO.MelveRel.Interface.ViewModelBase;
namespace GARVELIO.MelveRel.Tree.ViewModels;

/// <summary>
/// 产品树
/// </summary>
public abstract partial class BaseTree : ViewModelBase, IProductTreeService<MTreeNodeEntity>
{
    /// <summary>
    /// 剪贴板管理
    /// </summary>
    protected ISharedDataItemService SharedDataItemService = SharedDataItemServiceProxyer.CreateNew(SharedDataItemTypes.None);

    private bool isTreeViewEnabled = true;

    /// <summary>
    /// Switches the matching tree node into edit mode, its edit box holding the name itself (the
    /// caption may add more, e.g. a property's multiplicity); nothing happens if no node has this
    /// data Id.
    /// </summary>
    private void RenameNode(DataItem data)
    {
        MTreeNodeEntity entity = FindNodeBy(data.Id);
        if (entity != null)
        {
            entity.Name = data.Value;
            // Name is assigned first, so the editor opens on the value just written rather than on
            // the node's previous name.
            entity.IsEditing = true;
        }
    }

    /// <summary>
    /// 判断重命名权限
    /// </summary>
    /// <returns></returns>
    private bool IsRename(DataItem data)
    {
        // While the project is closing in the "Diagram" tree, this branch decides alone and skips
        // every check below, read-only included: only data in state New may be renamed.
        if (DataStorageService.Instance().ProjectMode == ProjectMode.Closing && this.CurrentTreeKey == "Diagram")
        {
            return ProductTreeServiceProxyer.Instance().GetTreeNodeStateBy(data.Id) == DataItemState.New;
        }

        // A read-only project refuses renaming for every node.
        if (SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.Status == ProjectStatus.ReadOnly)
        {
            return false;
        }

        // Style_1 is compared by equality, not as a flag, so a style that combines Style_1 with
        // other bits is not refused here.
        TreeNodeStyle style = GetTreeNodeStyleBy(data.Id);
        if (style == TreeNodeStyle.Style_1)
        {
            return false;
        }

        // Any set bit of Base or Virt_2 refuses. For example, a style of Base | RootNode gives a
        // nonzero mask and returns false.
        if ((style & (TreeNodeStyle.Base | TreeNodeStyle.Virt_2)) != 0)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// 是否允许删除
    /// </summary>
    /// <param name="entity"></param>
    /// <returns></returns>
    private bool IsAllowDelete(MTreeNodeEntity entity)
    {
        // Same closing-project rule as IsRename: in the "Diagram" tree only data whose state is
        // New may be deleted.
        if (DataStorageService.Instance().ProjectMode == ProjectMode.Closing && this.CurrentTreeKey == "Diagram")
        {
            return ProductTreeServiceProxyer.Instance().GetTreeNodeStateBy(entity.DataId) == DataItemState.New;
        }

        if (SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.Status == ProjectStatus.ReadOnly)
        {
            return false;
        }

        // Nodes owned directly by this fixed owner id are never deletable. The check comes before
        // the reference-file test, so that test cannot allow them.
        if (entity.OwnerId == "SYDEVIK-20150326-QUALERA30-PROJECT")
        {
            return false;
        }

        // An owner that is a key of the project's ReferFiles makes the node deletable. This wins
        // over the state checks below, so such a node is deletable even in state Reference.
        if (DataStorageService.Instance().ProjectInstance.ProjectService.ReferFiles.Exists(o => o.Key == entity.OwnerId))
        {
            return true;
        }

        // State Reference is tested by equality, while Copy is tested as a flag. A node whose
        // state has the Copy bit among others is still refused.
        if (entity.State == TreeNodeState.Reference)
        {
            return false;
        }
        else if ((entity.State & TreeNodeState.Copy) == TreeNodeState.Copy)
        {
            return false;
        }

        // An Expanded node is deletable only when it is a root-style node whose parent lacks the
        // Copy flag. A root node with no parent found is also deletable.
        if (entity.State == TreeNodeState.Expanded)
        {
            if ((entity.Style & TreeNodeStyle.RootNode) == TreeNodeStyle.RootNode)
            {
                MTreeNodeEntity parentEntity = FindParentNodeBy(entity.Id);
                if (parentEntity != null)
                {
                    if ((parentEntity.State & TreeNodeState.Copy) == TreeNodeState.Copy)
                    {
                        return false;
                    }
                }

                return true;
            }
            else
            {
                // Reached only by non-root Expanded nodes. The owner test here returns false,
                // because owner ids equal to the constant were already refused above.
                if (entity.OwnerId != "SYDEVIK-20150326-QUALERA30-PROJECT")
                {
                    return false;
                }
            }
        }
        else if (entity.State == TreeNodeState.Experts)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// 是否可用
    /// </summary>
    /// <param name="entity"></param>
    /// <returns></returns>
    private bool IsEnableBy(MTreeNodeEntity entity)
    {
        // Same closing-project rule as the other checks; otherwise only a style exactly equal to
        // Style_1 disables the node.
        if (DataStorageService.Instance().ProjectMode == ProjectMode.Closing && this.CurrentTreeKey == "Diagram")
        {
            return ProductTreeServiceProxyer.Instance().GetTreeNodeStateBy(entity.DataId) == DataItemState.New;
        }

        if (entity.Style == TreeNodeStyle.Style_1)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// 是打开数据
    /// </summary>
    /// <param name="entity"></param>
    /// <returns></returns>
    private bool IsOperateData(MTreeNodeEntity entity)
    {
        // Either flag on its own is enough to refuse. A state carrying both Highlight and Break
        // also returns false.
        if ((entity.State & TreeNodeState.Highlight) == TreeNodeState.Highlight ||
            (entity.State & TreeNodeState.Break) == TreeNodeState.Break)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// async void, so callers cannot await it. Every exception, including one thrown while the
    /// dialog is open, is caught below and only written to the console.
    /// </summary>
    private async void AppliedStereotype(PixelPoint point, List<DataItem> dataItems)
    {
        try
        {
            MultipleCheckBoxSelectEditorViewModel vm = new MultipleCheckBoxSelectEditorViewModel();
            // Without an "Applied Stereotype" schema property the method does nothing: no dialog
            // opens and no transaction starts.
            if (SingleApp.Instance().CurrentWork.TryGetSchemaPropertyBy("Applied Stereotype", out SchemaPropertyItem item))
            {
                vm.InitData(item.Name, item.Control, dataItems);
                vm.SchemaNameAs = item.NameAs;

                MultipleCheckBoxSelectEditorView pv = new MultipleCheckBoxSelectEditorView(vm);
                pv.Title = "选择" + item.NameAs;
                pv.Position = point;
                // On a desktop lifetime the main window owns the dialog; otherwise the owner is
                // null.
                Window window = Avalonia.Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop ? desktop.MainWindow : null;

                // 使用 ShowDialog<TResult> 获取结果
                DialogResult result = await pv.ShowDialog<DialogResult>(window);

                // Any result other than OK leaves the items untouched and opens no transaction.
                if (result == DialogResult.OK)
                {
                    // SelectDataIds is treated as a ";"-separated id list; the multi-item branch
                    // splits it on ";".
                    string value = vm.SelectDataIds;

                    // All stereotype changes of one dialog run are grouped into one transaction.
                    WholeCommandService.Instance().BeginTransactionCommandSet("构造型");
                    try
                    {
                    // Joining a one-element array gives value itself, or an empty string when
                    // value is null.
                    string newValue = String.Join(";", new[] { value });
                    string oldValue = string.Empty;
                    // With exactly one item, the dialog's selection replaces the old value
                    // outright. An empty or null list changes nothing but still opens and closes
                    // the transaction.
                    if (dataItems?.Count == 1)
                    {
                        DataItem dataItem = dataItems[0];
                        if (dataItem.TryGetDataProperty("Applied Stereotype", out DataProperty dataProperty))
                        {
                            oldValue = dataProperty.Value;
                        }

                        PropertyTriggerServiceProxyer.Instance().RefreshDataByPropertyValueChanged(dataItem, item, newValue, oldValue);
                        GlobalInterfaceController.Instance().PropertyOperate.ShowProperty(dataItem);
                    }
                    else if (dataItems?.Count > 1)
                    {
                        // With several items, each item keeps the ids the dialog had no say over
                        // and gains the selected ones, instead of receiving the same value.
                        List<string> alldataIds = vm.AllDataIds;
                        List<string> unknownDataIds = vm.UnknownDataIds;

                        foreach (DataItem dataItem in dataItems)
                        {
                            oldValue = string.Empty;
                            newValue = string.Empty;
                            if (dataItem.TryGetDataProperty("Applied Stereotype", out DataProperty dataProperty))
                            {
                                oldValue = dataProperty.Value;
                            }

                            List<string> oldIds = new List<string>();
                            List<string> addIds = new List<string>();
                            if (!string.IsNullOrEmpty(oldValue))
                            {
                                oldIds = oldValue.ToListBySplit(";").ToList();
                            }

                            // except keeps old ids the dialog did not offer (absent from
                            // AllDataIds); intersect keeps old ids the view model lists in
                            // UnknownDataIds.
                            List<string> except = oldIds.Except(alldataIds).ToList();
                            List<string> intersect = oldIds.Intersect(unknownDataIds).ToList();

                            if (!string.IsNullOrEmpty(value))
                            {
                                addIds = value.ToListBySplit(";").ToList();
                            }

                            // Example: old "a;b;x", AllDataIds {a,b,c}, UnknownDataIds {b}, value
                            // "c". Then except is {x}, intersect is {b} and addIds is {c}, giving
                            // "x;b;c". The unticked "a" is dropped.
                            newValue = string.Join(";", except.Concat(intersect).Concat(addIds));

                            // Each item is refreshed through the property trigger and shown in the
                            // property panel, all inside the one transaction.
                            PropertyTriggerServiceProxyer.Instance().RefreshDataByPropertyValueChanged(dataItem, item, newValue, oldValue);
                            GlobalInterfaceController.Instance().PropertyOperate.ShowProperty(dataItem);

                        }
                    }
                    }
                    finally
                    {
                        // The finally block closes the transaction set even when a refresh throws;
                        // the exception then reaches the outer catch.
                        WholeCommandService.Instance().EndTransactionCommandSet(string.Empty);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Errors are only logged to the console; the user sees no message.
            Console.WriteLine("ShowMutilSelect异常:" + ex.Message);
        }
    }

    /// <summary>
    /// 是否允许复制
    /// </summary>
    public bool IsAllowCopy(DataItem model)
    {
        // A null model, or a read-only project, never allows copying.
        if (model == null)
        {
            return false;
        }
        if (SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.Status == ProjectStatus.ReadOnly)
        {
            return false;
        }
        // A package (or a schema that generalizes from Package) with a non-empty DocumentID cannot
        // be copied; one with an empty or missing DocumentID can.
        if (model.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Package", SchemaOrigin.System), false, false))
        {
            if (model.TryGetDataProperty("DocumentID", out DataProperty prop) && !string.IsNullOrEmpty(prop.Value))
            {
                return false;
            }
        }
        // Requirement and the listed relation kinds are refused only when they carry a non-empty
        // reqID.
        if (model.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Requirement", SchemaOrigin.System), false, false) ||
            model.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Refine", SchemaOrigin.System), false, false) ||
            model.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Derive", SchemaOrigin.System), false, false) ||
            model.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Satisfy", SchemaOrigin.System), false, false) ||
            model.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Verify", SchemaOrigin.System), false, false) ||
            model.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Trace", SchemaOrigin.System), false, false) ||
            model.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Copy", SchemaOrigin.System), false, false) ||
            model.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Allocate", SchemaOrigin.System), false, false))
        {
            if (model.TryGetDataProperty("reqID", out DataProperty prop) && !string.IsNullOrEmpty(prop.Value))
            {
                return false;
            }
        }
        // The fixed owner id and the PSM, RSM and VSM data types are refused, as in IsAllowCut.
        if (model.OwnerId == "SYDEVIK-20150326-QUALERA30-PROJECT" ||
            model.GetDataType() == EnumDataType.PSM ||
            model.GetDataType() == EnumDataType.RSM ||
            model.GetDataType() == EnumDataType.VSM)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// 是否允许剪切
    /// </summary>
    public bool IsAllowCut(DataItem model)
    {
        // Null and read-only checks match IsAllowCopy; cutting has no DocumentID or reqID checks.
        if (model == null)
        {
            return false;
        }
        if (SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.Status == ProjectStatus.ReadOnly)
        {
            return false;
        }
        if (model.OwnerId == "SYDEVIK-20150326-QUALERA30-PROJECT" ||
           model.GetDataType() == EnumDataType.PSM ||
           model.GetDataType() == EnumDataType.RSM ||
           model.GetDataType() == EnumDataType.VSM)
        {
            return false;
        }

        // A Property that has a "createRef" relation cannot be cut, though copying it is not
        // refused for that reason.
        if (model.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Property", SchemaOrigin.System), false, false) && model.IsExistRelationType("createRef"))
        {
            return false;
        }
        return true;
    }


    /// <summary>
    /// Does no work; SharedDataItemService is created by its field initializer before this runs.
    /// </summary>
    protected BaseTree()
    {
    }

    /// <summary>
    /// 是否允许粘贴
    /// </summary>
    public bool IsAllowPaste(DataItem target)
    {
        if (target == null)
        {
            return false;
        }
        if (SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.Status == ProjectStatus.ReadOnly)
        {
            return false;
        }
        // Pasting needs a shared type other than None and at least one shared item.
        if (SharedDataItemService.SharedDataItemType == SharedDataItemTypes.None || SharedDataItemService.SharedDataItems.Count == 0)
        {
            return false;
        }

        // Keeps only top-level shared items, those whose owner is not itself shared. For example,
        // with P and its child C shared, only P is checked, since C follows its owner.
        var groupBy = SharedDataItemService.SharedDataItems.Where(o => SharedDataItemService.SharedDataItems.FindAll(i => i.Id == o.OwnerId).Count < 1).ToList();
        foreach (DataItem item in groupBy)
        {
            // A shared diagram fits when the target's schema may create a diagram of that schema
            // id. If the customization service is unavailable, this item does not allow the paste.
            if (item.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Diagram", SchemaOrigin.System), false, false))
            {
                if (DataAccessService.GetProxy().GetService<ICustomizationAccess>(out ICustomizationAccess task))
                {
                    var diagrams = task.GetAllCreateDiagramings(target.SchemaId);
                    foreach (List<MetaDiagram> items in diagrams.Values)
                    {
                        if (items.Exists(o => o.Id == item.SchemaId))
                        {
                            return true;
                        }
                    }
                }
            }
            else
            {
                // Other items fit when the target's schema generalizes from any schema listed as a
                // possible owner.
                if (CustomizationExtend.TryGetPossibleOwners(SingleApp.Instance().CurrentWork, item.SchemaId, out List<string> ids))
                {
                    foreach (string id in ids)
                    {
                        if (target.SchemaId.IsGeneralizationFrom(id, false, false))
                        {
                            return true;
                        }
                    }
                }
                else if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, item.OwnerId, out DataItem dataItem))
                {
                    if (target.SchemaId == dataItem.SchemaId)
                    {
                        return true;
                    }
                }
            }
        }
        // One fitting top-level item is enough to return true; the others are not required to fit.
        return false;
    }

    /// <summary>
    /// 复制树节点
    /// </summary>
    public bool CopyTreeNode()
    {
        // The lambda is declared first and assigned next so that its body can call itself
        // recursively.
        Action<DataItem, List<DataItem>> findDataItems = default;
        findDataItems = (DataItem dataItem, List<DataItem> result) =>
        {
            // Each item is followed by the item its "value" property names, if that exists
            // (without walking that item's children), and then by its whole subtree.
            result.Add(dataItem);
            if (dataItem.TryGetDataProperty("value", out DataProperty prop0) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, prop0.Value, out DataItem dataItem2))
            {
                result.Add(dataItem2);
            }

            if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, dataItem.Id, out List<DataItem> items))
            {
                foreach (DataItem item in items)
                {
                    findDataItems.Invoke(item, result);
                }
            }
        };

        // The type becomes Copy even when nothing is selected; the shared list is then empty and
        // the method still returns true.
        SharedDataItemService.SharedDataItemType = SharedDataItemTypes.Copy;
        List<DataItem> result = new List<DataItem>();
        if (MultipleEntities != null)
        {
            foreach (MTreeNodeEntity entity in MultipleEntities)
            {
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, entity.DataId, out DataItem dataItem))
                {
                    findDataItems.Invoke(dataItem, result);
                }
            }
        }
        // DistinctBy keeps the first occurrence of each id. This removes duplicates from a child
        // selected with its parent, or a "value" target also selected, and keeps PasteTreeNode's
        // id map free of duplicate keys.
        List<DataItem> dataItems = result.DistinctBy(o => o.Id).ToList();
        SharedDataItemService.SetSharedDataItems(dataItems);
        return true;
    }

    /// <summary>
    /// 剪切树节点
    /// </summary>
    public bool CutTreeNode()
    {
        // Only the selected items are shared, not their descendants, because moving an item's
        // owner moves its subtree with it.
        SharedDataItemService.SharedDataItemType = SharedDataItemTypes.Cut;

        List<DataItem> list = new List<DataItem>();
        if (MultipleEntities != null)
        {
            foreach (MTreeNodeEntity entity in MultipleEntities)
            {
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, entity.DataId, out DataItem dataItem))
                {
                    list.Add(dataItem);
                }
            }
            // Replaces the shared list only when there is a selection; a null selection returns
            // false before this point.
            SharedDataItemService.SetSharedDataItems(list);

            return true;
        }

        return false;
    }

    /// <summary>
    /// 粘贴树节点
    /// </summary>
    public async Task<bool> PasteTreeNode(DataItem target)
    {
        // Without a focused node or a target, nothing is pasted and the centering step below is
        // skipped too.
        if (FocusedNodeEntity == null || target == null)
        {
            return false;
        }

        if (SharedDataItemService.SharedDataItemType == SharedDataItemTypes.Copy)
        {
            // Copying runs under a loading indicator, its work on the UI thread (the commands
            // refresh the tree and the undo button); as for cut, one paste is one transaction.
            // Every shared item gets its new id first, so a copied child and a copied "value"
            // target point at the copy of their owner.
            Dictionary<string, string> newIds = SharedDataItemService.SharedDataItems.ToDictionary(o => o.Id, o => o.Id.GetNewId());
            // InvokeAsync(...).GetTask() lets the loading indicator await the whole UI-thread
            // block before it closes.
            await ProgressService.Instance().RunWithLoadingAsync("正在复制数据...", () => Dispatcher.UIThread.InvokeAsync(() =>
            {
                WholeCommandService.Instance().BeginTransactionCommandSet("粘贴");
                foreach (DataItem shared in SharedDataItemService.SharedDataItems)
                {
                    // The copy, not the shared item, takes the new id and is owned by the target
                    // (or by the copy of its owner); its properties are its own, and CopyNew gives it
                    // its own sort index; a copied diagram's map (its MapSetInfo and its elements'
                    // ids, entered in newIds) is its own too. As in CreateBusinessDataCommand, its
                    // making and fix-ups record no undo step.
                    BusinessCommandService.Instance().IsTriggerCommand = false;
                    string oldId = shared.Id;
                    // For a diagram, CopyNew gets the copy's new id and may add its element ids to
                    // newIds, which is why the map is passed by ref.
                    DataItem item = shared is MapSetModel mapSet ? mapSet.CopyNew(target.Id, ref newIds, newIds[oldId]) : shared.CopyNew();
                    item.Id = newIds[oldId];
                    // Example: shared P (owner X, not shared) and C (owner P). The copy of P is
                    // owned by the target, and the copy of C by newIds[P].
                    item.OwnerId = newIds.TryGetValue(shared.OwnerId, out string ownerId) ? ownerId : target.Id;
                    foreach (DataProperty property in item.DataProperties)
                    {
                        // Every property gets a fresh id and the copy as owner. A value that
                        // equals a shared item's old id is redirected to that item's copy, so a
                        // copied "value" link points at the copy.
                        property.Id = property.Id.GetNewId();
                        property.OwnerId = item.Id;
                        if (property.Value != null && newIds.TryGetValue(property.Value, out string valueId))
                        {
                            property.Value = valueId;
                        }
                    }

                    if (item.TryGetDataProperty("DocumentID", out DataProperty dataProp))
                    {
                        item.TryGetDataProperty("DocumentText", out DataProperty dataProp2);
                        // A copied diagram's DocumentID becomes its own new id, and its
                        // DocumentText becomes its name.
                        if (item.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Diagram", SchemaOrigin.System), false, false))
                        {
                            dataProp.Value = item.Id;
                            dataProp2.Value = item.Name;
                        }
                        // For packages, the diagram data stored under the copy's id is rewritten:
                        // each field that still equals the old id takes the copy's id or name, and
                        // the data is stored again under the copy's id.
                        if (item.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Package", SchemaOrigin.System), false, false))
                        {


                            if (DataAccessService.GetProxy().GetService<IDiagramDataVisit>(out IDiagramDataVisit task))
                            {
                                if (task.TryGetData(item.Id, out DiagramData diagramData) && diagramData != null)
                                {
                                    // When DocumentID still held the old id, tree nodes bound to
                                    // that id are pointed at the copy and renamed to the diagram
                                    // data's name.
                                    if (dataProp.Value == oldId)
                                    {
                                        if (diagramData.Name == oldId)
                                        {
                                            diagramData.Name = item.Name;
                                        }
                                        if (diagramData.DiagramId == oldId)
                                        {
                                            diagramData.DiagramId = item.Id;
                                        }
                                        if (diagramData.CreateId == oldId)
                                        {
                                            diagramData.CreateId = item.Name;
                                        }
                                        if (diagramData.OwnerId == oldId)
                                        {
                                            diagramData.OwnerId = item.Name;
                                        }

                                        task.AddData(item.Id, diagramData);

                                        dataProp.Value = item.Id;
                                        dataProp2.Value = item.Name;

                                        List<MTreeNodeEntity> nodes = GetTreeNodeEntitiesByDataId(oldId);
                                        nodes.ForEach(o =>
                                        {
                                            o.DataId = item.Id;
                                            o.Name = diagramData.Name;
                                        });
                                    }
                                    else
                                    {
                                        if (diagramData.Name == oldId)
                                        {
                                            diagramData.Name = item.Name;
                                        }
                                        if (diagramData.DiagramId == oldId)
                                        {
                                            diagramData.DiagramId = item.Id;
                                        }
                                        if (diagramData.CreateId == oldId)
                                        {
                                            diagramData.CreateId = item.Name;
                                        }
                                        if (diagramData.OwnerId == oldId)
                                        {
                                            diagramData.OwnerId = item.Name;
                                        }

                                        task.AddData(item.Id, diagramData);

                                        dataProp.Value = item.Id;
                                        dataProp2.Value = item.Name;

                                        // For the listed package kinds, the old id inside the name
                                        // is replaced by the new one. For example, "Pkg_old"
                                        // becomes "Pkg_new", and the diagram data takes the same
                                        // name.
                                        if (item.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("XBDPackage", SchemaOrigin.System), false, false) ||
                                           item.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("BDPackage", SchemaOrigin.System), false, false) ||
                                           item.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("IDPackage", SchemaOrigin.System), false, false) ||
                                           item.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("AdmPackage", SchemaOrigin.System), false, false) ||
                                           item.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("msgPackage", SchemaOrigin.System), false, false) ||
                                           item.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("RPackage", SchemaOrigin.System), false, false))
                                        {
                                            item.Name = item.Name.Replace(oldId, item.Id);
                                            diagramData.Name = item.Name;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // reqID is cleared only for requirement and the listed relation kinds; other
                    // items keep their value.
                    if (item.TryGetDataProperty("reqID", out DataProperty reqIdProp))
                    {
                        if (item.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Requirement", SchemaOrigin.System), false, false) ||
                        item.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Refine", SchemaOrigin.System), false, false) ||
                        item.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Derive", SchemaOrigin.System), false, false) ||
                        item.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Satisfy", SchemaOrigin.System), false, false) ||
                        item.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Verify", SchemaOrigin.System), false, false) ||
                        item.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Trace", SchemaOrigin.System), false, false) ||
                        item.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Copy", SchemaOrigin.System), false, false) ||
                        item.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Allocate", SchemaOrigin.System), false, false))
                        {
                            reqIdProp.Value = string.Empty;
                        }
                    }
                    // The paste command runs after the DocumentID and reqID fix-ups above: it adds
                    // the copy under its owner, in the data and in the tree, and ExecuteCommand
                    // only records it for 撤销.
                    BusinessCommandService.Instance().IsTriggerCommand = true;
                    // Execute performs the paste immediately; ExecuteCommand then records the
                    // executed command in the open transaction.
                    PasteTreeNodeCommand command = new PasteTreeNodeCommand(target, item);
                    command.Execute();
                    WholeCommandService.Instance().ExecuteCommand(command);
                    // Each shape of a copied diagram shows the copy of the item its original showed
                    // (the item itself when not copied), recorded for 撤销 with the paste.
                    foreach (string elementId in (shared as MapSetModel)?.ElementModels.Keys ?? Enumerable.Empty<string>())
                    {
                        if (DataExtends.TryGetDataRelationByTarget(SingleApp.Instance().CurrentWork, elementId, out List<DataRelation> relations))
                        {
                            // Only the first relation that targets the element is copied. Its ids
                            // are rewritten through newIds and it is attached to the copy.
                            DataExtends.AddNew(SingleApp.Instance().CurrentWork, item.Id, relations[0].CopyNew().Replace(newIds));
                        }
                    }
                }
                // A copy's node was named before the copies its properties name (默认值) existed;
                // named again now, as ModifyTreeNode renames, with no undo step of its own.
                foreach (string copyId in newIds.Values)
                {
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, copyId, out DataItem copy))
                    {
                        ProductTreeServiceProxyer.Instance().ModifyTreeNode(copy);
                    }
                }
                // Closes the transaction opened at the start of the UI-thread block, after all
                // copies and renames.
                WholeCommandService.Instance().EndTransactionCommandSet(string.Empty);
            }).GetTask());
        }
        else if (SharedDataItemService.SharedDataItemType == SharedDataItemTypes.Cut)
        {
            // A cut-paste moves the original items instead of copying them, so ids stay the same
            // and no id map is built.
            WholeCommandService.Instance().BeginTransactionCommandSet("剪贴");
            foreach (DataItem item in SharedDataItemService.SharedDataItems)
            {
                // An item qualifies if its owner is also shared, or if the tree's paste rule
                // accepts it under the target. Each item that qualifies is given the target as
                // owner.
                if (SharedDataItemService.SharedDataItems.Exists(o => o.Id == item.OwnerId) || TreeOperateService.IsAllowPasteBy(target, item))
                {
                    // The item is read again from the current work by id, so ownership is changed
                    // on the live item and not only on the shared entry.
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, item.Id, out DataItem newDataItem))
                    {
                        DataExtends.SetDataItemOwnership(SingleApp.Instance().CurrentWork, newDataItem.Id, target.Id);
                        ProductTreeServiceProxyer.Instance().RefreshTreeNodeLocation(newDataItem);
                    }
                }
            }
            WholeCommandService.Instance().EndTransactionCommandSet(string.Empty);
        }
        // Runs after either branch, and also when the shared type is None. It centers the target
        // node, and the method then returns true in every such case.
        ProductTreeServiceProxyer.Instance().FixPositionTreeNode(target.Id, "Central");

        return true;
    }

    /// <summary>
    /// Collects the element and, depth-first in pre-order, every element attached to it (by
    /// AttachId) that has a non-null ElementType.
    /// </summary>
    private static void FindDiagramElements(MapSetModel mapSet, ElementItem element, ref List<ElementItem> eles)
    {
        eles.Add(element);

        var findItems = mapSet.ElementModels.Values.Where(o => o.AttachId == element.Id && o.ElementType != null);
        if (findItems != null && findItems.Count() > 0)
        {
            foreach (ElementItem findItem in findItems)
            {
                FindDiagramElements(mapSet, findItem, ref eles);
            }
        }
    }

    /// <summary>
    /// Performs the same depth-first attached-element walk as FindDiagramElements.
    /// </summary>
    private static void FindDiagramElements2(MapSetModel mapSet, ElementItem element, ref List<ElementItem> eles)
    {
        eles.Add(element);

        var findItems = mapSet.ElementModels.Values.Where(o => o.AttachId == element.Id && o.ElementType != null);
        if (findItems != null && findItems.Count() > 0)
        {
            foreach (ElementItem findItem in findItems)
            {
                FindDiagramElements2(mapSet, findItem, ref eles);
            }
        }
    }
}
