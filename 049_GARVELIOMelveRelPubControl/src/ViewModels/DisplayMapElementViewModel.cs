/*
 * Builds a checkable tree of a model element's child elements so a user can pick which ones to
 * display, and returns the picked paths as a nested structure when the dialog closes. SetExistData
 * supplies an earlier choice, and InitData picks the root element and builds root nodes with their
 * first level of children. Expanding a tree item then loads deeper levels lazily through
 * ExpandedEventHandler and AddChildNodes, and OK runs Sure to turn the checked nodes into the
 * result. Which children appear depends on the schema lists from GetSchemaDataByData, and
 * inherited elements appear with a "^" prefix. Paths of data ids are matched against the earlier
 * choice to pre-check nodes, which are tagged "true".
 */
#region

using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataAccess;
using Avalonia.Controls;

#endregion

namespace GARVELIO.MelveRel.PubControl.ViewModels
{
    /// <summary>
    /// 显示元素选择窗体viewmodel
    /// </summary>
    public class DisplayMapElementViewModel : SysWindow
    {
        /// <summary>
        /// The element the dialog was opened for. It labels the first root node, and its schema
        /// list filters the members pulled in through generalizations during expansion.
        /// </summary>
        private DataItem curDataItem;
        /// <summary>
        /// The result built by Sure and passed to CloseWindow: a tree of data ids in which each
        /// entry's SubEntities hold the next step down a path.
        /// </summary>
        private List<NestedStructureEntity> selections;
        /// <summary>
        /// The earlier selection, in the same nested shape that Sure produces; IsExist matches node
        /// paths against it. It starts empty, so nothing is pre-checked unless SetExistData is
        /// called.
        /// </summary>
        private List<NestedStructureEntity> existDatas = new List<NestedStructureEntity>();
        /// <summary>
        /// The element whose owned children fill the tree. FillData sets it, and for a property it
        /// is the property's type rather than the property itself.
        /// </summary>
        private string rootDataId;
        /// <summary>
        /// Ids of the root tree nodes. The path walks in IsExist and Sure stop at one of these, so
        /// outside a shape a root is not part of a stored path.
        /// </summary>
        private List<string> rootIds = new List<string>();
        /// <summary>
        /// Ids of tree nodes whose children ExpandedEventHandler has already loaded; InitData
        /// clears it.
        /// </summary>
        private List<string> loadedIds = new List<string>();
        /// <summary>
        /// Set by InitData. When true, Port is dropped from the schema lists and IsExist includes
        /// the root node's data id in the path it matches.
        /// </summary>
        private bool isInShape;
        private string ExpandingNode;
        /// <summary>
        /// Ids of inherited elements that a more specific element redefines. AddChildNodes fills
        /// and reads it, and clears it at the start of each non-inherited call.
        /// </summary>
        private List<string> redefinitions = new List<string>();
        /// <summary>
        /// Set when the element is an Interaction; GenerateDataSource then adds a second root for
        /// the owning class.
        /// </summary>
        private bool isSeq;
        /// <summary>
        /// 底层数据（全选）
        /// </summary>
        public ReactiveCommand<Unit, Unit> SelectAllCommand { get; set; }

        /// <summary>
        /// 底层数据（全不选）
        /// </summary>
        public ReactiveCommand<Unit, Unit> RemoveAllCommand { get; set; }

        /// <summary>
        /// 确定按钮
        /// </summary>
        public ReactiveCommand<Unit, Unit> OKCommand { get; set; }

        /// <summary>
        /// 取消按钮
        /// </summary>
        public ReactiveCommand<Unit, Unit> CancelCommand { get; set; }

        /// <summary>
        /// Cancel closes with null, so a caller can tell a cancel apart from an OK that produced an
        /// empty list.
        /// </summary>
        public DisplayMapElementViewModel()
        {
            TitleViewModel = new TitleViewModel {Title = "显示元素", Description = "选中需要显示的元素。"};
            dataSource=new ObservableCollection<MTreeNodeEntity>();
            SelectAllCommand = ReactiveCommand.Create(() => SelectAll());

            RemoveAllCommand = ReactiveCommand.Create(() => RemoveAll());

            OKCommand = ReactiveCommand.Create(() => Sure());

            CancelCommand = ReactiveCommand.Create(() => { CloseWindow(null); });
        }
        /// <summary>
        /// Top-level nodes bound to the tree view. Each entry is a root made by AddNodes, and its
        /// children hang under SubNodes.
        /// </summary>
        public ObservableCollection<MTreeNodeEntity> dataSource { get; set; }

        /// <summary>
        /// Must run before InitData, because IsExist pre-checks nodes while the first level is
        /// being built. A later call affects only nodes loaded after it.
        /// </summary>
        public void SetExistData(params NestedStructureEntity[] existEntities)
        {
            this.existDatas = existEntities.ToList();
        }
        /// <summary>
        /// Resets loadedIds, chooses the root element and appends root nodes to dataSource. rootIds
        /// and isSeq are not reset here.
        /// </summary>
        public void InitData(DataItem dataItem,bool isShape)
        {
            isInShape = isShape;
            loadedIds.Clear();
            curDataItem = dataItem;
            FillData();
            GenerateDataSource(rootDataId);
        }
        /// <summary>
        /// Returns the schema ids of the child elements an element shows. Branches are tried in
        /// order and the first match wins, so an element that generalizes from both Class and
        /// Package gets the Class list. An element that matches none gets an empty list, which
        /// hides all its owned children.
        /// </summary>
        List<string> GetSchemaDataByData(DataItem dataItem)
        {
            var showSchemaDatas = new List<string>();
            if (dataItem.SchemaId.IsGeneralizationFrom("Collaboration".ToSchemaId()))
            {
                showSchemaDatas =new List<string>()
                {
                    "Property".ToSchemaId(),
                    "CollaborationUse".ToSchemaId(),
                };
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom("Class".ToSchemaId())||
                     dataItem.SchemaId.IsGeneralizationFrom("Component".ToSchemaId())||
                     dataItem.SchemaId.IsGeneralizationFrom("Node".ToSchemaId())||
                     dataItem.SchemaId.IsGeneralizationFrom("Property".ToSchemaId()))
            {
               // Example: a Class outside a shape shows Property, Port and CollaborationUse, while
               // inside a shape it shows only Property and CollaborationUse.
               showSchemaDatas =!isInShape? new List<string>()
               {
                   "Property".ToSchemaId(),
                   "Port".ToSchemaId(),
                   "CollaborationUse".ToSchemaId(),
                }:new List<string>()
                {
                    "Property".ToSchemaId(),
                    "CollaborationUse".ToSchemaId(),
                };
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom("Package".ToSchemaId()))
            {
                showSchemaDatas = !isInShape ? new List<string>()
                {
                    "Property".ToSchemaId(),
                    "Port".ToSchemaId(),
                    "Operation".ToSchemaId(),
                    "Reception".ToSchemaId(),
                } : new List<string>()
                {
                    "Property".ToSchemaId(),
                    "Operation".ToSchemaId(),
                    "Reception".ToSchemaId(),

                };
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom("Activity".ToSchemaId()))
            {
                showSchemaDatas = new List<string>()
                {
                    "ActivityParameterNode".ToSchemaId()
                };
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom("Collaboration".ToSchemaId(), false, false))
            {
                showSchemaDatas = new List<string>()
                {
                    "Property".ToSchemaId()
                };
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom("Interaction".ToSchemaId(), false, false))
            {
                showSchemaDatas = new List<string>()
                {
                    "Lifeline".ToSchemaId()
                };
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom("DataType".ToSchemaId(), false, false))
            {
                showSchemaDatas = new List<string>()
                {
                    "Property".ToSchemaId()
                };
            }
            return showSchemaDatas;
        }
        /// <summary>
        /// Chooses rootDataId. Interaction and Class elements use their own id, and a Property uses
        /// the element named by its "type" property. If that lookup fails, rootDataId is not
        /// assigned here, and a null value makes GenerateDataSource add nothing.
        /// </summary>
        void FillData()
        {

            if (curDataItem.SchemaId.IsGeneralizationFrom("Interaction".ToSchemaId(), false, false))
            {
                isSeq = true;
                rootDataId = curDataItem.Id;
            }
            else if (curDataItem.SchemaId.IsGeneralizationFrom("Class".ToSchemaId(), false, false))
            {
                rootDataId = curDataItem.Id;
            }
            else if (curDataItem.SchemaId.IsGeneralizationFrom("Property".ToSchemaId(), false, false))
            {
                DataProperty typeProperty;
                DataItem typeDataItem;
                if (curDataItem.TryGetDataProperty("type", out typeProperty)&&SingleApp.Instance().CurrentWork.TryGetDataItem(typeProperty.Value, out typeDataItem))
                {
                    rootDataId = typeDataItem.Id;
                }
            }
            else
            {
                rootDataId = curDataItem.Id;
            }
        }
        /// <summary>
        /// AddNodes takes the children from the root element but labels the root node with
        /// curDataItem. A property therefore shows under its own name while listing its type's
        /// members.
        /// </summary>
        public void GenerateDataSource(string dataID)
        {
            if (String.IsNullOrEmpty(dataID))
                return;
            DataItem rootData;
            if (SingleApp.Instance().CurrentWork.TryGetDataItem(dataID, out rootData))
            {
                AddNodes(rootData, curDataItem);
            }


            // rootData stays null when the lookup failed, and this check covers that case. For a
            // sequence whose owner is a Class, the owner gets its own root node so its members can
            // be picked too. Otherwise the method stops here.
            DataItem ownerData;
            if (isSeq && rootData != null &&
                SingleApp.Instance().CurrentWork.TryGetDataItem(rootData.OwnerId, out ownerData))
            {
                if (!ownerData.SchemaId.IsGeneralizationFrom("Class".ToSchemaId(), false, false))
                    return;

                AddNodes(ownerData,ownerData);
            }
        }

        /// <summary>
        /// Builds one root node and its first level of children. realData supplies the children and
        /// the schema filter, and displayData supplies the root's label. Owned children come first,
        /// then elements inherited through generalization.
        /// </summary>
        private void AddNodes(DataItem realData,DataItem displayData)
        {

            MTreeNodeEntity rootNode = null;
            rootNode = displayData.ParseToNode("");
            rootNode.IsExpanded = true;
            rootNode.Tag = "Root";
            rootNode.UnCheckedSubNode = true;
            rootIds.Add(rootNode.Id);
            // The root goes into dataSource before its children are built, so IsExist can find it
            // through a child's Pid.
            dataSource.Add(rootNode);
            List<string> schemaDatas = GetSchemaDataByData(realData);
            List<DataItem> childrenDataItems;
            if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(realData.Id, out childrenDataItems))
            {
                foreach (var item in childrenDataItems)
                {
                    var count=dataSource.Where(o=>o.DataId==item.Id&&o.Pid==rootNode.Id).Count();
                    if(count > 0) continue;
                    if (item.Id == rootNode.DataId) continue;//排除自己引用自己之后又作为子元素
                    // An item is shown when its schema generalizes from any schema in the list;
                    // the loop stops at the first match.
                    var isShow = false;
                    foreach (var schema in schemaDatas)
                    {
                        if (item.SchemaId.IsGeneralizationFrom(schema))
                        {
                            isShow = true;
                            break;
                        }
                    }

                    if (isShow)
                    {
                        var node = item.ParseToNode( rootNode.Id);
                        // A match with the earlier selection checks the node and tags it "true".
                        // RemoveAll and SetParentChecked treat that tag as fixed, and Sure never
                        // takes such a node as a leaf.
                        if (IsExist(node))
                        {
                            node.IsChecked = true;
                            node.Tag = "true";
                        }
                        node.UnCheckedSubNode = true;
                        rootNode.SubNodes.Add(node);
                        // A placeholder child makes the item expandable without loading its
                        // members; ExpandedEventHandler removes it on the first expand.
                        if (IsHasChildren(item))
                        {
                            node.IsExpanded = false;
                            node.SubNodes.TryAdd(TreeOperateService.CreateEmptyNode(node.Id));
                        }
                    }
                }
            }
            IDataItemAccess dataItemAccess;
            if (DataAccessService.GetProxy().GetService(out dataItemAccess))
            {
                // Inherited elements get the "herit" tag and a "^" name prefix. A pre-check
                // replaces the tag with "true" but keeps the prefix.
                var generalizationdatas = dataItemAccess.GetInheritedDataItemsByGeneralization(realData.Id);
                foreach (var item in generalizationdatas)
                {
                    var count = dataSource.Where(o => o.DataId == item.Id && o.Pid == rootNode.Id).Count();
                    if (count > 0) continue;
                    if (item.Id == rootNode.DataId) continue;//排除自己引用自己之后又作为子元素
                    var isShow = false;
                    foreach (var schema in schemaDatas)
                    {
                        if (item.SchemaId.IsGeneralizationFrom(schema))
                        {
                            isShow = true;
                            break;
                        }
                    }

                    if (isShow)
                    {
                        var node = item.ParseToNode(rootNode.Id);
                        node.Tag ="herit";
                        node.Name = "^" + node.Name;
                        if (IsExist(node))
                        {
                            node.IsChecked = true;
                            node.Tag = "true";
                        }
                        if (IsHasChildren(item))
                        {
                            node.IsExpanded = false;
                            node.SubNodes.TryAdd(TreeOperateService.CreateEmptyNode(node.Id));
                        }

                        node.UnCheckedSubNode = true;
                        rootNode.SubNodes.Add(node);
                    }
                }
            }
        }
        /// <summary>
        /// Loads one element's members under currentNode and returns how many nodes were added,
        /// counting those added by recursive calls. In the recursive call, generalizeId is the more
        /// specific element. The redefinedProperty ids of that element's children are collected so
        /// that the inherited members they redefine are left out.
        /// </summary>
        private int AddChildNodes(string dataId, MTreeNodeEntity currentNode,List<string> schemaDatas, bool isHerit, string generalizeId = "")
        {
            int count = 0;
            // Only the outermost call resets the list. Recursive calls with isHerit true add to
            // it, so redefinitions gathered at every level apply further down.
            if (!isHerit) this.redefinitions.Clear();
            List<DataItem> generalizationChildrens;
            if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(generalizeId,
                    out generalizationChildrens))
            {
                foreach (var entity in generalizationChildrens)
                {
                    DataProperty redefinedProperty;
                    if (SingleApp.Instance().CurrentWork.TryGetDataProperty(entity,
                            "redefinedProperty", out redefinedProperty, false))
                    {
                        if (redefinedProperty.Value == null) continue;
                        // redefinedProperty holds ids separated by ';'; empty segments are
                        // dropped. The collected ids build up on the field for the current
                        // expansion only.
                        var redefinitions = redefinedProperty.Value.Split(new char[] {';'
                        },StringSplitOptions.RemoveEmptyEntries);
                        if (redefinitions.Length > 0)
                        {
                            this.redefinitions.AddRange(redefinitions);
                        }
                    }
                }
            }
            List<DataItem> childrenDataItems;
            if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(dataId, out childrenDataItems))
            {
                foreach (var item in childrenDataItems)
                {
                    // Skips elements already under currentNode, so an id reached both directly and
                    // through a generalization appears once.
                    if (currentNode.SubNodes.Where(o => o.DataId == item.Id).Count() > 0) continue;
                    if (item.Id == currentNode.DataId) continue;//排除自己引用自己之后又作为子元素
                    var isShow = false;
                    foreach (var schema in schemaDatas)
                    {
                        // Unlike AddNodes, the schema match here passes false, false.
                        if (item.SchemaId.IsGeneralizationFrom(schema, false, false))
                        {
                            isShow = true;
                            break;
                        }
                    }
                    if (isShow)
                    {
                        var subnode = item.ParseToNode( currentNode.Id);
                        subnode.UnCheckedSubNode = true;
                        // Example: B specializes A, and B owns p2, whose redefinedProperty holds
                        // p1's id. Expanding a node typed by B adds B's members plainly, then adds
                        // A's members with "^" and skips p1.
                        if (isHerit)
                        {
                            subnode.Tag = "herit";
                            subnode.Name = "^" + subnode.Name;
                            // The skip comes after the node is built but before it is added, so a
                            // redefined member is neither shown nor counted.
                            if (this.redefinitions.Contains(item.Id))
                            {
                                continue;
                            }
                        }
                        if (IsExist(subnode))
                        {
                            subnode.IsChecked = true;
                            subnode.Tag = "true";
                        }
                        if (IsHasChildren(item))
                        {
                            subnode.IsExpanded = false;
                            subnode.SubNodes.TryAdd(TreeOperateService.CreateEmptyNode(subnode.Id));
                        }
                        currentNode.SubNodes.Add(subnode);
                        count++;
                    }
                }
            }
            {
                DataItem dataData;
                // Follows each Generalization whose source is dataId and loads its target's
                // members into the same currentNode, passing isHerit true and dataId as
                // generalizeId.
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(dataId, out dataData)&&SingleApp.Instance().CurrentWork.TryGetDataItemBySource(dataId, out List<DataItem> generalizationList))
                {
                    foreach (var generalization in generalizationList)
                    {
                        if (generalization.SchemaId.IsGeneralizationFrom("Generalization".ToSchemaId(), false, false))
                        {
                            DataProperty typeProperty;
                            DataItem typeData;
                            // A target is skipped when it is the current node's own type, or when
                            // it is the current node's element.
                            if (!currentNode.TransfromDataItem().TryGetDataProperty("type", out typeProperty)
                                || !SingleApp.Instance().CurrentWork.TryGetDataItem(typeProperty.Value, out typeData)
                                || generalization.TargetId != typeData.Id)
                            {
                                if (generalization.TargetId != currentNode.DataId)
                                {
                                    // The recursive call filters by the schema list of
                                    // curDataItem, not by that of the element being expanded.
                                    var schemaIds = GetSchemaDataByData(curDataItem);
                                    count += AddChildNodes(generalization.TargetId, currentNode, schemaIds,true,dataId);
                                }
                            }
                        }

                    }
                }
                return count;
            }
        }
        /// <summary>
        /// Decides whether an item gets a placeholder. It is true when any owned child matches the
        /// item's own schema list. Otherwise, when the "type" property names a DataItem, it is true
        /// when the owner lookup on that type succeeds or the type has inherited elements. Members
        /// reached through the type are not filtered by schema.
        /// </summary>
        private bool IsHasChildren(DataItem dataItem)
        {
            var schemaDatas = GetSchemaDataByData(dataItem);
            List<DataItem> childrenDataItems;
            if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(dataItem.Id, out childrenDataItems))
            {
                foreach (var item in childrenDataItems)
                {
                    foreach (var schema in schemaDatas)
                    {
                        if (item.SchemaId.IsGeneralizationFrom(schema, false, false))
                        {
                            return true;
                        }
                    }
                }
            }
            {
                DataProperty dataProperty;
                if (dataItem.TryGetDataProperty("type", out dataProperty)
                    && SingleApp.Instance().CurrentWork.GetMetaDataType(dataProperty.Value) == MetaDataType.DataItem)
                {

                    List<DataItem> dataItems;
                    if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(dataProperty.Value, out dataItems))
                    {
                        return true;
                    }
                    else
                    {
                        IDataItemAccess proxy;
                        if (DataAccessService.GetProxy().GetService(out proxy))
                        {
                            dataItems = proxy.GetInheritedDataItemsByGeneralization(dataProperty.Value);
                            if (dataItems.Count > 0)
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Checks whether node lies on a path of the earlier selection. Data ids from node up to
        /// the root go on a stack, so the outermost pops first, and each later id must be found one
        /// level deeper in existDatas. Example outside a shape: for grandchild B under child A
        /// under root R, the stack yields A then B. B counts only when existDatas holds A with B
        /// among its SubEntities. Inside a shape the path starts with R.
        /// </summary>
        private bool IsExist(MTreeNodeEntity node)
        {
            var stack = new Stack<string>();
            stack.Push(node.DataId);

            //获取父节点
            var current = ExtendMethodService.FindNodeById(dataSource, node.Pid);
            if (isInShape)
            {
                while (current != null)
                {
                    stack.Push(current.DataId);
                    current = ExtendMethodService.FindNodeById(dataSource, current.Pid);
                }
            }
            else
            {
                // Outside a shape the walk stops at a root id, so the root's data id is left out
                // of the path.
                if (current != null)
                {
                    while (!rootIds.Contains(current.Id))
                    {
                        stack.Push(current.DataId);
                        current = ExtendMethodService.FindNodeById(dataSource, current.Pid);
                    }
                }
            }
            var key = stack.Pop();
            var parent = existDatas.Find(o => o.Entity == key);
            if (parent != null)
            {
                while (stack.Count > 0)
                {
                    var subKey = stack.Pop();

                    parent = parent.SubEntities.Find(o => o.Entity == subKey);
                    if (parent == null)
                    {
                        return false;
                    }
                }
                if (stack.Count == 0 && parent != null)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Checks every node below each root, descending only into expanded nodes, so collapsed and
        /// unloaded branches are left as they are. Root nodes themselves are not checked.
        /// </summary>
        private void SelectAll()
        {
            
            Action<MTreeNodeEntity> action = null;
            action=new Action<MTreeNodeEntity>((node) =>
            {
                if (node.SubNodes.Count > 0 && node.IsExpanded)
                {
                    foreach (var subnode in node.SubNodes)
                    {
                        subnode.IsChecked = true;
                        action(subnode);
                    }
                }
            });
            foreach (var node in dataSource)
            {
                action(node);
            }

        }
        /// <summary>
        /// Unchecks the tree the same way SelectAll checks it. Nodes tagged "true" from the earlier
        /// selection are skipped together with their whole subtree.
        /// </summary>
        private void RemoveAll()
        {
            Action<MTreeNodeEntity> action = null;
            action = new Action<MTreeNodeEntity>((node) =>
            {
                if (node.SubNodes.Count > 0 && node.IsExpanded)
                {
                    foreach (var subnode in node.SubNodes)
                    {
                        if(subnode.Tag?.ToString()== "true") continue;
                        subnode.IsChecked = false;
                        action(subnode);
                    }
                }
            });
            foreach (var node in dataSource)
            {
                action(node);
            }
        }

        /// <summary>
        /// A node is a leaf when it is checked, is not tagged "true" and has no checked children;
        /// other nodes are searched further. The search enters a node's children only when at least
        /// one direct child is checked, so a checked node under an unchecked branch is not reached.
        /// </summary>
        private void Sure()
        {
            selections = new List<NestedStructureEntity>();
            List<MTreeNodeEntity> currentDataIds = new List<MTreeNodeEntity>();
            Action<MTreeNodeEntity> action = null;
            action=new Action<MTreeNodeEntity>((node) =>
            {
                if (node.SubNodes.Where(o => o.IsChecked).Count() > 0)
                {

                    foreach (var sub in node.SubNodes)
                    {
                        if (sub.IsChecked)
                        {
                            if (sub.Tag?.ToString() != "true" && sub.SubNodes.Where(o => o.IsChecked).Count() == 0)
                                currentDataIds.Add(sub);
                            else
                            {
                                action(sub);
                            }
                        }
                        else
                        {
                            action(sub);
                        }
                    }

                }
            });
            foreach (var rootNode in dataSource)
            {
                action(rootNode);
            }
            // For each leaf, the data ids up to but not including the root are stacked, then
            // merged into selections, reusing entries that earlier leaves created.
            foreach (var current in currentDataIds)
            {
                var stack = new Stack<string>();
                stack.Push(current.DataId);
                //获取父节点
                var parentNode=ExtendMethodService.FindNodeById(dataSource, current.Pid);
                if (parentNode != null)
                {
                    while (!rootIds.Contains(parentNode?.Id))
                    {
                        stack.Push(parentNode?.DataId);
                        parentNode = ExtendMethodService.FindNodeById(dataSource, parentNode?.Pid);

                    }
                }
                var key = stack.Pop();
                var subkey = string.Empty;
                var parent = selections.Find(o => o.Entity == key);
                if (parent == null)
                {
                    parent = new NestedStructureEntity()
                    {
                        Entity = key
                    };
                    // An entry is Checked only when some leaf has that data id. Example: a leaf C
                    // under an unchosen parent D gives an entry D with Checked false, holding C
                    // with Checked true.
                    if (currentDataIds.Exists(o => o.DataId == key))
                    {
                        parent.Checked = true;
                    }
                    selections.Add(parent);
                }
                while (stack.Count > 0)
                {
                    subkey = stack.Pop();
                    var subparent = parent.SubEntities.Find(o => o.Entity == subkey);
                    if (subparent == null)
                    {
                        subparent = new NestedStructureEntity()
                        {
                            Entity = subkey
                        };
                        if (currentDataIds.Exists(o => o.DataId == subkey))
                        {
                            subparent.Checked = true;
                        }
                        parent.SubEntities.Add(subparent);
                    }
                    parent = subparent;
                }
            }
            // Closes with the list, which is empty when no new leaf was chosen.
            CloseWindow(selections);
        }

        /// <summary>
        /// Loads a node's members the first time its tree item expands, reading them from the
        /// element or from its type when its "type" property resolves. The node is marked loaded
        /// only when something was added, so an empty result is tried again on the next expand.
        /// </summary>
        public void ExpandedEventHandler(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            var expander = e.Source as TreeViewItem;
            if (expander is not null)
            {
                var node = expander.DataContext as MTreeNodeEntity;
                if (node is not null)
                {
                    // A child in the EmptyNode state is the placeholder from AddNodes or
                    // AddChildNodes. Clearing all children removes it before the real ones are
                    // added.
                    if (node.SubNodes.Where(o => o.State == Global.EmptyNode).Count() > 0) //说明没被加载
                    {
                        node.SubNodes.Clear();
                    }
                    // Nodes are tracked by node id, so each node is loaded only once, even when
                    // its element appears in several places in the tree.
                    if (loadedIds.Contains(node.Id))
                        return;
                    var dataItem = node.TransfromDataItem();
                    var dataId = dataItem.Id;
                    DataProperty typeProperty;
                    DataItem typeDataItem;
                    if (dataItem.TryGetDataProperty("type",out typeProperty)&&SingleApp.Instance().CurrentWork.TryGetDataItem(typeProperty.Value,out typeDataItem))
                    {
                        dataId = typeDataItem.Id;
                        dataItem = typeDataItem;
                    }
                    var schemaIds = GetSchemaDataByData(dataItem);
                    if (AddChildNodes(dataId, node, schemaIds,false) > 0)
                    {
                        loadedIds.Add(node.Id);
                        return;
                    }

                }
            }
        }
        /// <summary>
        /// Checks each ancestor of node, walking upward until it reaches a root or a node tagged
        /// "true". That node and everything above it stay unchanged, and a null node is ignored.
        /// </summary>
        public void SetParentChecked(MTreeNodeEntity node)
        {
            //选中parent
            if (node != null)
            {
                var parent = FindParentNodeBy(node.Id);
                while (parent != null)
                {
                    if (parent.Tag is "Root" or "true")
                        break;
                    parent.IsChecked = true;
                    parent = FindParentNodeBy(parent.Id);
                }


            }
        }
        /// <summary>
        /// Searches each root depth-first for the node whose direct child has nodeId. It returns
        /// null when nodeId is a root or is not found. Roots are scanned in dataSource order, and a
        /// root matching nodeId ends the search before any later root is scanned.
        /// </summary>
        protected MTreeNodeEntity FindParentNodeBy(string nodeId)
        {
            Func<MTreeNodeEntity, MTreeNodeEntity> action = null;
            action = new Func<MTreeNodeEntity, MTreeNodeEntity>(parent =>
            {
                foreach (var item in parent.SubNodes)
                {
                    if (item.Id == nodeId)
                    {
                        return parent;
                    }

                    var result = action(item);
                    if (result != null)
                    {
                        return result;
                    }
                }

                return null;
            });
            foreach (var item in dataSource)
            {
                if (item.Id == nodeId)
                {
                    return null;
                }
                var result = action(item);
                if (result != null)
                {
                    return result;
                }
            }

            return null;
        }
    }
}
