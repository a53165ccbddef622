/*
 * After a link between two instances is created, this code finds the associations that connect the
 * two instances' classifiers and lets the user pick some of them in a modal dialog. It writes the
 * chosen ids into the link's classifier property. ChangeInstanceLinkClassifier then rebuilds the
 * link's slots from the items each chosen association reaches through createRef relations.
 * ChangeInstanceLinkCreateInstanceSlot asks, for each association, which properties get slots on
 * the instance side. GetSlotDataItem creates every slot with its createRef relation and value
 * child, and ChangerLinkSlotValue points that value at the link's source or target. Link slots are
 * then tied to the matching instance slots by SlotRef relations.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using System.Collections.Generic;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface.DataCreation;
using System.Linq;
using System;
using System.Threading;
using ReactiveUI;
using GARVELIO.MelveRel.Extend;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;


namespace GARVELIO.MelveRel.DataCreation.Relational
{
    /// <summary>
    /// Relational creation for links between instances; all extra work runs after the link item
    /// exists.
    /// </summary>
    public class LinkCreation : RelationalDataCreation
    {
        /// <summary>
        /// Runs for each newly created link; choosing the classifier is the only extra step.
        /// </summary>
        public override void SpecialProcessingAfterCreation(DataItem data)
        {
            SelectInstanceLinkClassifier(data);
        }

        private void SelectInstanceLinkClassifier(DataItem dataItem)
        {
            // Candidates are relations between the classifiers of the link's two ends. Passing a
            // non-empty array turns on the Association filter in GetInstanceLines.
            List<DataItem>? dataItems = GetInstanceLines(dataItem, "classifier",
       new string[] { CustomizationExtend.ToSchemaId("Association", SchemaOrigin.SystemDefined) });
            // With no candidate relation, no dialog appears and the link's classifier is left as
            // it is.
            if (dataItems?.Count > 0)
            {
                //显示框选择一个，点击确定，classifier 设置关联ID，关联定义ID, 关联定义的名字
                var vm = new GARVELIO.MelveRel.PubControl.ViewModels.SelectAndCreateViewModel();
                vm.FormText = "选择关联";

                vm.Datasource = dataItems;
                var frm = new PubControl.Views.SelectAndCreateView(vm);
                var mainWindow = (Avalonia.Application.Current?.ApplicationLifetime as
                Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime)?.MainWindow;
                var result = Ursa.Controls.DialogResult.None;
                using (CancellationTokenSource cts = new CancellationTokenSource())
                {
                    // The dialog is shown only when the code is already on the UI thread. From any
                    // other thread, result stays None and nothing below runs.
                    if (Avalonia.Threading.Dispatcher.UIThread.CheckAccess())
                    {
                        // Post queues the dialog, and MainLoop then pumps the dispatcher until the
                        // token is cancelled. This blocks the method until the dialog closes,
                        // while the UI keeps responding.
                        Avalonia.Threading.Dispatcher.UIThread.Post(() =>
                        {
                            frm.ShowDialog<Ursa.Controls.DialogResult>(mainWindow).ContinueWith(t =>
                            {
                                if (t.Result == Ursa.Controls.DialogResult.OK)
                                {
                                    result = t.Result;
                                }
                                // Cancelled on every close, OK or not; otherwise MainLoop would
                                // never return.
                                cts.Cancel();
                            });

                        });
                        Avalonia.Threading.Dispatcher.UIThread.MainLoop(cts.Token);

                    }
                }

                if (result == Ursa.Controls.DialogResult.OK)
                {
                    // Selected keys are joined with ';', so keys a1 and a2 give "a1;a2".
                    // GetInstanceLines and ChangeInstanceLinkClassifier split on the same
                    // separator.
                    var classifierIds = string.Join(";", vm.Result.Select(o => o.Key));
                    dataItem.TrySetDataPropertyValue("classifier", classifierIds);
                    // Slots are rebuilt after the property is set because
                    // ChangeInstanceLinkClassifier reads the classifier back from the item.
                    this.ChangeInstanceLinkClassifier(dataItem);
                    ProductTreeServiceProxyer.Instance().ModifyTreeNode(dataItem);
                }
            }
        }

        /// <summary>
        /// Collects relations where one end is among the items listed in the link source's NameAs
        /// property and the other end is among those listed in the link target's. Both directions
        /// count: with source classifier "A;B" and target classifier "C", relations A→C and C→B are
        /// both returned. Ids that do not resolve in the current work are skipped, and a null link
        /// gives an empty list.
        /// </summary>
        private List<DataItem> GetInstanceLines(DataItem dataItem, string NameAs, string[]? relationsSchemaIds = null)
        {
            List<DataItem> dataItems = new List<DataItem>();
            if (dataItem == null)
            {
                return dataItems;
            }
            var owers = new List<DataItem>();
            var targetList = new List<DataItem>();
            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataItem.SourceId, out DataItem? sourceIten)
              && sourceIten.TryGetDataProperty(NameAs, out DataProperty? vlaue))
            {
                // RemoveEmptyEntries drops the blanks from values such as "A;;B;".
                var row = vlaue.Value.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string rowdata in row)
                {
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, rowdata, out DataItem? ower))
                    {
                        owers.Add(ower);
                    }
                }
            }
            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataItem.TargetId, out DataItem? targetItem)
                 && targetItem.TryGetDataProperty(NameAs, out DataProperty? vlaue2))
            {
                var row = vlaue2.Value.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string rowdata in row)
                {
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, rowdata, out DataItem? targetower))
                    {
                        targetList.Add(targetower);
                    }
                }
            }

            foreach (var row in owers)
            {
                if (DataExtends.TryGetDataItemBySource(SingleApp.Instance().CurrentWork, row.Id, out List<DataItem>? relations))
                {
                    var matches = relations.FindAll(o => targetList.Exists(a => a.Id == o.TargetId));
                    if (matches.Count > 0)
                    {
                        dataItems.AddRange(matches);
                    }
                }
                // Reverse direction: here the owner is the relation's target, so its other end
                // must be the relation's source.
                if (DataExtends.TryGetDataItemByTarget(SingleApp.Instance().CurrentWork, row.Id, out relations))
                {
                    var matches = relations.FindAll(o => targetList.Exists(a => a.Id == o.SourceId));
                    if (matches.Count > 0)
                    {
                        dataItems.AddRange(matches);
                    }
                }
            }
            // Only when a non-empty array is passed are the results narrowed to schemas that
            // generalize from Association, with duplicates removed.
            if (dataItems?.Count > 0 && relationsSchemaIds?.Length > 0)
            {
                dataItems = dataItems.Where(o => o.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Association", SchemaOrigin.SystemDefined))).Distinct().ToList();
            }
            return dataItems;
        }
        /// <summary>
        /// 实例连接线修改classifier 属性后，处理创建实例的类型插槽
        /// </summary>
        /// <param name="dataItem"></param>
        private void ChangeInstanceLinkClassifier(DataItem dataItem)
        {
            // Without an item-access service the link is left untouched.
            if (dataItem == null)
                return;
            if (!DataAccessService.GetProxy().GetService(out GARVELIO.MelveRel.Interface.DataAccess.IDataItemAccess? dataItemAccess))
                return;
            // createRef relations lead from each selected classifier to the items used as slot
            // features here. GetSlotDataItem also uses them to lead from a feature to each slot
            // made for it.
            var relationType = "createRef";
            if (dataItem.TryGetDataProperty("classifier", out DataProperty vlaue))
            {
                var ids = vlaue.Value.Split(';');
                // Maps each feature item reached to the classifier id that led to it. A later
                // classifier reaching the same key overwrites the earlier id.
                var sourceIdAndValue = new Dictionary<DataItem, string>();
                foreach (var item in ids)
                {
                    if (!string.IsNullOrEmpty(item) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, item, out var dataPropety))
                    {
                        var ends = dataItemAccess.GetAssociatedDataItemBySource(dataPropety.Id, relationType);
                        foreach (var end in ends)
                        {
                            sourceIdAndValue[end] = item;
                        }
                    }
                }
                // Existing slots under the link are deleted first, so the slot set matches the
                // current classifier value and nothing is left from an earlier selection.
                var slotItems = dataItemAccess.GetChildDataItemsByGeneralSchemaId(dataItem.Id, CustomizationExtend.ToSchemaId("Slot", SchemaOrigin.SystemDefined));
                if (slotItems != null)
                {
                    foreach (var item in slotItems)
                    {
                        ProductTreeServiceProxyer.Instance().DeleteTreeNode(item);
                    }
                }
                Dictionary<string, string> sourceIdAndValue1 = new Dictionary<string, string>();
                foreach (var item in sourceIdAndValue.Keys)
                {
                    // Each feature gets a fresh slot under the link, whose createRef relation
                    // carries the classifier id as its value.
                    DataItem slotDataItem = GetSlotDataItem(dataItem.Id, item.Id, item.Value, sourceIdAndValue[item]);
                    ChangerLinkSlotValue(dataItem, slotDataItem, item);
                    // Keyed by feature id, so the instance-side slots returned below can be
                    // matched to link slots.
                    sourceIdAndValue1[item.Id] = slotDataItem.Id;
                    ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(new DataItem[] { slotDataItem });
                }
                // Receives a map from feature id to instance slot id for the properties chosen in
                // the per-classifier dialogs.
                var selectdResult = ChangeInstanceLinkCreateInstanceSlot(vlaue.Value, dataItem);
                if (DataExtends.TryGetPackageOwner(SingleApp.Instance().CurrentWork, dataItem.Id, out var package))
                {
                    foreach (var item in sourceIdAndValue1.Keys)
                    {
                        // Only features that have both a link slot and an instance slot get a
                        // SlotRef relation. It runs from the link slot to the instance slot and
                        // carries the classifier property's id as its value.
                        if (selectdResult.Keys.Contains(item))
                        {
                            var newDataRelation = new DataRelation()
                            {
                                SourceId = sourceIdAndValue1[item],
                                TargetId = selectdResult[item],
                                RelationType = "SlotRef",
                                Value = vlaue.Id
                            };
                            DataExtends.AddNew(SingleApp.Instance().CurrentWork, package?.Id, newDataRelation);
                        }
                    }
                };
            }
            else//为空，移除所有槽的关联
            {
                // This branch runs only when the property is absent. An empty value that is
                // present goes through the branch above: there no id resolves, the old slots are
                // still deleted, and none are created.
                var slotItems = dataItemAccess.GetChildDataItemsByGeneralSchemaId(dataItem.Id, CustomizationExtend.ToSchemaId("Slot", SchemaOrigin.SystemDefined));
                if (slotItems?.Count > 0)
                {
                    slotItems.ForEach(o =>
                    {
                        ProductTreeServiceProxyer.Instance().DeleteTreeNode(o);
                    });
                }
                return;
            }

        }
        /// <summary>
        /// 返回已经创建了实例的插槽字符，cretaeSourceId-》实例ID
        /// </summary>
        /// <param name="selectedIds"></param>
        private Dictionary<string, string> ChangeInstanceLinkCreateInstanceSlot(string selectedIds, DataItem dataItem)
        {
            Dictionary<string, string> temp = new Dictionary<string, string>();
            // An empty classifier value gives an empty map, so the caller adds no SlotRef
            // relations.
            if (string.IsNullOrEmpty(selectedIds))
            {
                return temp;
            }
            if (!DataAccessService.GetProxy().GetService(out GARVELIO.MelveRel.Interface.DataAccess.IDataItemAccess? dataItemAccess))
                return temp;
            // Kept as an array because it is also used below to decide which existing slots no
            // longer belong to a selected classifier.
            var selectedIdArry = selectedIds.Split(';');
            foreach (var deleteInstach in selectedIdArry)
            {
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, deleteInstach, out var propertyDataItem))
                {
                    var rows = dataItemAccess.GetAssociatedDataItemBySource(propertyDataItem.Id, "createRef");
                    // A classifier with no createRef items gets no dialog.
                    if (rows == null || rows.Count == 0)
                        continue;
                    // One dialog per classifier, listing its createRef items so the user can pick
                    // slot properties.
                    var vm = new GARVELIO.MelveRel.PubControl.ViewModels.SelectAndCreateViewModel();

                    vm.FormText = "创建槽";

                    vm.Datasource = rows;
                    vm.IsSelectSlotProperty = true;
                    var frm = new PubControl.Views.SelectAndCreateView(vm);
                    var mainWindow = (Avalonia.Application.Current?.ApplicationLifetime as
                    Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime)?.MainWindow;
                    var result = Ursa.Controls.DialogResult.None;
                    using (CancellationTokenSource cts = new CancellationTokenSource())
                    {
                        if (Avalonia.Threading.Dispatcher.UIThread.CheckAccess())
                        {
                            Avalonia.Threading.Dispatcher.UIThread.Post(() =>
                            {
                                frm.ShowDialog<Ursa.Controls.DialogResult>(mainWindow).ContinueWith(t =>
                                {
                                    if (t.Result == Ursa.Controls.DialogResult.OK)
                                    {
                                        result = t.Result;
                                    }
                                    cts.Cancel();
                                });

                            });
                            Avalonia.Threading.Dispatcher.UIThread.MainLoop(cts.Token);

                        }
                    }

                    if (result == Ursa.Controls.DialogResult.OK)
                    {
                        foreach (var item in vm.Result.Select(o => o.Key).ToList())
                        {
                            if (string.IsNullOrEmpty(item))
                            {
                                continue;
                            }
                            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, item, out var dataProperty))
                            {
                                // The slot owner is the link's target when the chosen property's
                                // owner is among the target's associated items; otherwise it is
                                // the link's source. If the target cannot be resolved, the owner
                                // stays empty.
                                string ownerChilderenId = string.Empty;
                                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataItem.TargetId, out var targetDataItem))
                                {//根据target Property的直接拥有者的父节（就是个实例的连线）拿到子节点包括当前选择属性的那个实例
                                    var targetChilderen = dataItemAccess.GetAssociatedDataItemBySource(targetDataItem.Id, "");
                                    //当前点击属性的父节点是这个实例的子节点
                                    if (targetChilderen?.Count > 0 && targetChilderen.Where(o => o.Id == dataProperty.OwnerId).Count() > 0)
                                        ownerChilderenId = targetDataItem.Id;
                                    else
                                    {
                                        if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataItem.SourceId, out targetDataItem))
                                            ownerChilderenId = targetDataItem.Id;
                                    }
                                }
                                // Nothing is created unless the chosen owner sits in a package.
                                if (DataExtends.TryGetPackageOwner(SingleApp.Instance().CurrentWork, ownerChilderenId, out var package))
                                {//在实例的包下 只能创建1个槽
                                    var isIsSlot = true;
                                    var slots = dataItemAccess.GetChildDataItemsByGeneralSchemaId(ownerChilderenId, CustomizationExtend.ToSchemaId("Slot", SchemaOrigin.SystemDefined));
                                    if (slots?.Count > 0)
                                    {
                                        foreach (var slotDataItem in slots)
                                        {
                                            if (DataExtends.TryGetDataRelationByTarget(SingleApp.Instance().CurrentWork, slotDataItem.Id, out var relation))
                                            {
                                                foreach (var slotRelation in relation)
                                                {
                                                    // Values written by this method have the form
                                                    // "classifierId;linkId"; see the relationValue
                                                    // passed to GetSlotDataItem.
                                                    var relationValues = slotRelation.Value?.Split(';');
                                                    // A slot made by this link for a classifier that is
                                                    // no longer selected is deleted. For example, value
                                                    // "K1;L" on link L with selection "K2" removes that
                                                    // slot.
                                                    if (relationValues?.Length == 2 && !selectedIdArry.Contains(relationValues[0]) && dataItem.Id == relationValues[1])
                                                    { //移除不在插槽中的属性
                                                        ProductTreeServiceProxyer.Instance().DeleteTreeNode(slotDataItem);
                                                    }
                                                    else if (slotRelation.SourceId == dataProperty.Id)
                                                    {
                                                        // A slot whose createRef comes from the chosen
                                                        // property already exists, so it is reused instead
                                                        // of a second one being created.
                                                        isIsSlot = false;
                                                        temp[slotRelation.SourceId] = slotRelation.TargetId;
                                                    }
                                                }

                                            };

                                        }
                                    }
                                    if (isIsSlot)
                                    {
                                        // The relation value records the classifier and this link,
                                        // which the check above reads on later runs.
                                        var newSlot = GetSlotDataItem(ownerChilderenId, dataProperty.Id, dataProperty.Value, deleteInstach + ";" + dataItem.Id);
                                        ChangerLinkSlotValue(dataItem, newSlot, dataProperty);
                                        temp[dataProperty.Id] = newSlot.Id;
                                        ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(new DataItem[] { newSlot });
                                    }
                                }
                            }
                        }

                    }
                }
            }
            return temp;

        }

        /// <summary>
        /// Creates a Slot under ownerId, registers it and sets definingFeature to sourceId. When
        /// the owner is in a package, it also adds a createRef relation from sourceId to the slot,
        /// carrying relationValue. It then adds the tree node and creates an InstanceValue item
        /// under the slot with a Notification mark.
        /// </summary>
        private DataItem GetSlotDataItem(string ownerId, string sourceId, object curValue, string relationValue = null)
        {
            var slotDataItem = DataExtends.CreateInstance(SingleApp.Instance().CurrentWork, CustomizationExtend.ToSchemaId("Slot", SchemaOrigin.SystemDefined),
      ownerId);

            slotDataItem.Value = GetIncrementName(slotDataItem);//主要为集合创建的属性服务;

            FillDefaultPropertyBy(slotDataItem);
            AddNewData(slotDataItem, ownerId);

            slotDataItem.TrySetDataPropertyValue("definingFeature", sourceId);

            if (DataExtends.TryGetPackageOwner(SingleApp.Instance().CurrentWork, ownerId, out var package))
            {
                var newDataRelation = new DataRelation()
                {
                    SourceId = sourceId,
                    TargetId = slotDataItem.Id,
                    RelationType = "createRef",
                    Value = relationValue
                };
                DataExtends.AddNew(SingleApp.Instance().CurrentWork, package?.Id, newDataRelation);
            }

            ProductTreeServiceProxyer.Instance().AddTreeNode(slotDataItem);
            DataCreationService.GetService<INonRelationalDataCreation>(CustomizationExtend.ToSchemaId("InstanceValue", SchemaOrigin.SystemDefined)).CreateNew(slotDataItem.Id, logicMark: LogicalMark.Notification);
            return slotDataItem;
        }
        /// <summary>
        /// Points the slot's first ValueSpecification child at whichever end of the link has a
        /// classifier value containing the property's type. The match is a substring test: type "X"
        /// with source classifier "X;Y" sets instance to the link's source id. If both ends match,
        /// the target is set second and wins. With no child, no type property or no match, the
        /// value is left unchanged.
        /// </summary>
        private static void ChangerLinkSlotValue(DataItem link, DataItem slotDataItem, DataItem propertyItem)
        {
            if (DataAccessService.GetProxy().GetService(out GARVELIO.MelveRel.Interface.DataAccess.IDataItemAccess? dataItemAccess))
            {
                var childs = dataItemAccess.GetChildDataItemsByGeneralSchemaId(slotDataItem.Id,
                     CustomizationExtend.ToSchemaId("ValueSpecification", SchemaOrigin.SystemDefined));
                if (childs?.Count > 0)
                {
                    DataItem valueSpecification = childs[0];
                    if (propertyItem.TryGetDataProperty("type", out var valueIsType))
                    {
                        if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, link.SourceId, out DataItem sourceLink)
                            && sourceLink.TryGetDataProperty("classifier", out var classifier) && classifier.Value.Contains(valueIsType.Value))
                        {
                            valueSpecification.TrySetDataPropertyValue("instance", link.SourceId);
                            ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(new DataItem[] { valueSpecification });
                        }
                        if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, link.TargetId, out DataItem targetLink)
                         && targetLink.TryGetDataProperty("classifier", out var classifier1) && classifier1.Value.Contains(valueIsType.Value))
                        {
                            valueSpecification.TrySetDataPropertyValue("instance", link.TargetId);
                            ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(new DataItem[] { valueSpecification });
                        }
                    }
                }
            }

        }


    }
}
