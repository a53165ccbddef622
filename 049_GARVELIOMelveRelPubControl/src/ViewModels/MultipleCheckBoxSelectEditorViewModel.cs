/*
 * Drives a multi-select check-box list editor: it builds candidate rows for one or more edited
 * data items, or for a set of element type ids, ticks the rows those items already hold, and
 * reports the chosen ids back. InitData stores the items, the property key and the control, then
 * InitControlData builds rows through InitListBoxDataEx and marks them through SetCheckItemsEx,
 * with IsElementType choosing between the DataItems path and the ElementTypeIds/SelectIds path.
 * When several items are edited, their candidates and current values are intersected, and ids held
 * by only some of the items get a null, mixed, state. The first-load rows stay in
 * CurrentAllNodeItemDatas while NodeItemDatas holds the rows on screen. Setting SearchText
 * rebuilds the screen rows, and SyncCheckedToAll copies their states back, so SelectDataIds and
 * UnknownDataIds also see ticks on rows hidden by a search.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using DynamicData;
using System.Collections.ObjectModel;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataService;
using ReactiveUI;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Interface;

namespace GARVELIO.MelveRel.PubControl.ViewModels
{
    public class MultipleCheckBoxSelectEditorViewModel: ViewModelBase
    {
     
        #region 公共属性

        #region 下拉列表数据集合
        /// <summary>
        /// The items being edited. With one item its candidates and value are used directly; with
        /// several, both are intersected across all of them.
        /// </summary>
        private List<DataItem>? DataItems;   //绑定的数据项
        /// <summary>
        /// Passed to every fill-data query, and its DataSourceType decides how row names are built.
        /// The builders dereference it with ! and so need InitData to have run.
        /// </summary>
        private SchemaControl? schemaControl;   //绑定的控件
        /// <summary>
        /// Read on every rebuild, not only at load, so it must be set before InitData and should
        /// not change afterwards, or later searches would build rows from the other source.
        /// </summary>
        public bool IsElementType { get; set; }  //是否是类型
        /// <summary>
        /// Each id is resolved to a customization item, and the stereotypes applicable to it become
        /// the candidates. Only read when IsElementType is true.
        /// </summary>
        public List<string>? ElementTypeIds { get; set; }
        /// <summary>
        /// Ids ticked at load in element-type mode. Read once by InitControlData, so later changes
        /// have no effect on the rows.
        /// </summary>
        public List<string>? SelectIds { get; set; }

        /// <summary>
        /// The rows on screen. The builders clear this backing field directly, so any rebuild
        /// empties the shown list before the caller refills it.
        /// </summary>
        private ObservableCollection<NodeItemData>? _NodeItemDatas;
        public ObservableCollection<NodeItemData>? NodeItemDatas {
            get { return _NodeItemDatas; }
            set { 
                this.RaiseAndSetIfChanged(ref _NodeItemDatas, value); 
            }
        }
        #endregion

        #region  搜索字符串
        /// <summary>
        /// Stays null until SearchText is first assigned, and the getter hands it back unchanged.
        /// </summary>
        private string? _SearchText;
        public string SearchText
        {
            get { return _SearchText; }
            set
            {
                // Stored without change notification. Every assignment, even of the same text,
                // rebuilds the shown rows through ApplySearchText.
                _SearchText = value;
                ApplySearchText();
               
            }
        }
        #endregion
        /// <summary>
        /// 控件构造函数
        /// </summary>
        public MultipleCheckBoxSelectEditorViewModel()
        {
            // Created here so that the AddRange in InitControlData has a collection to fill on
            // first load.
            _NodeItemDatas = new ObservableCollection<NodeItemData>();
        }

        /// <summary>
        /// The property key handed to GetRealValueOfProperty to read the items' current selection.
        /// Locals named name inside the builders shadow it and leave it unchanged.
        /// </summary>
        private string name = string.Empty;
        /// <summary>
        /// Stores the inputs and builds the rows at once, so IsElementType, ElementTypeIds and
        /// SelectIds have to be assigned before this call.
        /// </summary>
        public void InitData(string key, SchemaControl control, List<DataItem> dataItems)
        {
            this.DataItems = dataItems;
            this.name = key;
            this.schemaControl = control;
            InitControlData();
        }

        #region textblock提示
        /// <summary>
        /// Plain bindable text. Setting it raises change notification only when the value differs.
        /// </summary>
        private string _CurrentToolTip = string.Empty;
     
        public string CurrentToolTip
        {
            get { return _CurrentToolTip; }
            set { this.RaiseAndSetIfChanged(ref _CurrentToolTip, value); }
        }
        #endregion

        #endregion
        #region  清空选中

        /// <summary>
        /// 清空选中
        /// </summary>
        public void ClearSelectDataItems()
        {
            // Rebuilt rows start with IsChecked false, so the new list has no ticks. Building it
            // also empties NodeItemDatas through the builders' clear, unless a builder returns
            // early.
            var datas = new List<NodeItemData>();
            if (IsElementType)
            {
                datas = InitListBoxDataEx(this.ElementTypeIds);
            }
            else
            {
                datas = InitListBoxDataEx(this.DataItems);
            }
            if (!string.IsNullOrEmpty(_SearchText))
            {
                // Case-insensitive substring match through ToLower. For example, a search for
                // "Req" keeps a row named "Base::Requirement", because "base::requirement"
                // contains "req".
                datas.RemoveAll(o => !o.Name.ToLower().Contains(_SearchText.ToLower()));
            }
           
            // The first-load rows must be unticked as well, because GetSelectDataIds and
            // GetUnknownDataIds read them. Without this, rows hidden by the search would still
            // count as selected.
            this.CurrentAllNodeItemDatas.ForEach(o => {
                o.IsChecked = false;
            });
            (this.NodeItemDatas!).ToList().ForEach(o =>
            {
                o.IsChecked = false;
            });
            NodeItemDatas?.Clear();
            NodeItemDatas!.AddRange(datas);
        }
        #endregion

        #region  放入数据进入容器
        /// <summary>
        /// 放入数据进入容器
        /// </summary>
        private void InitControlData()
        {
            // Builds the candidates, marks the current selection on those same objects, and only
            // then shows them, so the list appears already ticked.
            List<NodeItemData> ItemDatas = new();
            if (IsElementType)
            {
                ItemDatas = InitListBoxDataEx(this.ElementTypeIds);
            }
            else
            {
                ItemDatas = InitListBoxDataEx(this.DataItems);
            }
            // Marking is skipped when there are no candidates. In that case nothing is added and
            // the first-load list stays empty.
            if (ItemDatas?.Count > 0)
            {
                if (IsElementType)
                {
                    SetCheckItemsEx(ItemDatas, this.SelectIds);    //解析已选
                }
                else
                {
                    SetCheckItemsEx(ItemDatas, this.DataItems);    //解析已选
                }
                // Appends to the shown collection. The builder already cleared it, unless it
                // returned early before reaching its clear.
                NodeItemDatas!.AddRange(ItemDatas);
            }
            // Keeps the very objects now shown. Until the first rebuild, ticks made on screen
            // therefore land in this list directly.
            CurrentAllNodeItemDatas = ItemDatas!; 
        }
        /// <summary>
        /// 解析数据项(单选或者多选)
        /// </summary>
        /// <param name="dataItems"></param>
        /// <returns></returns>
        private List<NodeItemData>? InitListBoxDataEx(List<DataItem>? dataItems)
        {
            // No items gives an empty list. One item queries its candidates directly, and two or
            // more take only the candidates common to all of them.
            if (dataItems == null || dataItems.Count == 0)
            {
                return new List<NodeItemData>();
            }
            if (dataItems.Count == 1)
            {
                return InitListBoxData(dataItems[0]);
            }
            else
            {
                return InitListBoxData(dataItems);
            }
                
        }
        #region 普通解析模型常规属性数据
        /// <summary>
        /// 解析数据项
        /// </summary>
        /// <param name="dataItem"></param>
        private List<NodeItemData> InitListBoxData(DataItem dataItem)
        {
            var datas = new List<NodeItemData>();
            if (DataAccessService.GetProxy().GetService<IDataPropertyAccess>(out var dataAccess))
            {
                // A null result returns an empty list before the shown collection is cleared. Any
                // other result clears the shown collection and turns each non-null entry into a
                // row.
                var items = dataAccess.GetFillDataOfPropertyControl(dataItem, this.schemaControl!);
                if (items == null)
                {
                    return datas;
                }
                if (_NodeItemDatas == null)
                {
                    _NodeItemDatas = new ObservableCollection<NodeItemData>();
                }
                // Clears the shown rows as a side effect. ApplySearchText therefore reads the
                // ticks before it calls a builder.
                _NodeItemDatas?.Clear();
                string? path = null;
                foreach (var item in items!)
                {
                    if (item == null)
                    {
                        continue;
                    }
                    string name = string.Empty;
                    // For stereotype-based sources the row name is the stereotype full name, or
                    // empty when that lookup fails. For any other source it is the node caption
                    // and path.
                    if (schemaControl!.DataSourceType.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Stereotype")))
                    {
                        if (SingleApp.Instance().CurrentWork.TryGetStereotypeFullName(item.Id, out path))
                        {
                            name = path!;
                        }
                    }
                    else
                    {
                        name = CommonMethodClass.GetNodeCaptionAndPath(item.Id);
                    }
                    // Id is a fresh Guid on every build, so rows get new Ids each time the list is
                    // rebuilt. DataId is the key used for all matching between lists.
                    datas.Add(new NodeItemData()
                    {
                        Id = Guid.NewGuid().ToString(),
                        DataId = item.Id,
                        SchemaId = item.SchemaId,
                        Name = name,
                        IsChecked = false
                    });
                }
            }
            return datas;
        }
        /// <summary>
        /// 解析数据项
        /// </summary>
        /// <param name="items"></param>
        private List<NodeItemData> InitListBoxData(List<DataItem> items)
        {
            var datas = new List<NodeItemData>();
            if (DataAccessService.GetProxy().GetService<IDataPropertyAccess>(out var dataAccess))
            {
                var lists = new List<List<DataItem>>();
                foreach (var item in items)
                {
                    // If any single item has no fill data, the whole result is empty, even when
                    // the other items have candidates.
                    var schemaItems = dataAccess.GetFillDataOfPropertyControl(item, this.schemaControl!);
                    if (schemaItems == null)
                    {
                        return datas;
                    }
                    lists.Add(schemaItems);
                }
                // Keeps only the candidates offered for every item. For example, {A,B,C} and
                // {B,C,D} give {B,C}. Matching uses DataItem's default equality, because Intersect
                // is called without a comparer.
                var sameSchemaItems = this.GetIntersect(lists);
                if (sameSchemaItems == null || sameSchemaItems.Count == 0)
                {
                    return datas;
                }

                if (_NodeItemDatas == null)
                {
                    _NodeItemDatas = new ObservableCollection<NodeItemData>();
                }
                _NodeItemDatas?.Clear();
                string? path = null;
                foreach (var item in sameSchemaItems!)
                {
                    if (item == null)
                    {
                        continue;
                    }
                    string name = string.Empty;
                    if (schemaControl!.DataSourceType.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Stereotype")))
                    {
                        if (SingleApp.Instance().CurrentWork.TryGetStereotypeFullName(item.Id, out path))
                        {
                            name = path!;
                        }
                    }
                    else
                    {
                        name = CommonMethodClass.GetNodeCaptionAndPath(item.Id);
                    }
                    datas.Add(new NodeItemData()
                    {
                        Id = Guid.NewGuid().ToString(),
                        DataId = item.Id,
                        SchemaId = item.SchemaId,
                        Name = name,
                        IsChecked = false
                    });
                }
            }
            return datas;
        }
        #endregion
        #region 类型的解析
        /// <summary>
        /// 解析数据项(单选或者多选)
        /// </summary>
        /// <param name="elementTypes"></param>
        /// <returns></returns>
        private List<NodeItemData>? InitListBoxDataEx(List<string>? elementTypes)
        {
           
            if (elementTypes == null || elementTypes.Count == 0)
            {
                return new List<NodeItemData>();
            }
            return InitListBoxData(elementTypes);
        }
        /// <summary>
        /// 解析类型的可应用类型数据项
        /// </summary>
        /// <param name="items"></param>
        private List<NodeItemData> InitListBoxData(List<string> items)
        {
            var datas = new List<NodeItemData>();
            if (DataAccessService.GetProxy().GetService<IDataPropertyAccess>(out var dataAccess))
            {
                var lists = new List<List<DataItem>>();
                foreach (var item in items)
                {
                   
                    // Ids that cannot be resolved, or that have no applicable stereotypes, add no
                    // list and so do not narrow the intersection. If none of them resolves, the
                    // result is empty.
                    if (CustomizationExtend.TryGetCustomizationItemBy(SingleApp.Instance().CurrentWork, item, out var item_current))
                    {
                        if (DataExtends.TryGetApplicableStereotypesBy(SingleApp.Instance().CurrentWork, item_current!.Id, out var schemaItems) && schemaItems != null)
                        {
                            lists.Add(schemaItems);
                        }
                    }
                }
                var sameSchemaItems = this.GetIntersect(lists);
                if(sameSchemaItems == null || sameSchemaItems.Count == 0)
                {
                    return datas;
                }
                if (_NodeItemDatas == null)
                {
                    _NodeItemDatas = new ObservableCollection<NodeItemData>();
                }
                _NodeItemDatas?.Clear();
                string? path = null;
                foreach (var item in sameSchemaItems!)
                {
                    if (item == null)
                    {
                        continue;
                    }
                    string name = string.Empty;
                    if (schemaControl!.DataSourceType.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Stereotype")))
                    {
                        if (SingleApp.Instance().CurrentWork.TryGetStereotypeFullName(item.Id, out path))
                        {
                            name = path!;
                        }
                    }
                    else
                    {
                        name = CommonMethodClass.GetNodeCaptionAndPath(item.Id);
                    }
                    datas.Add(new NodeItemData()
                    {
                        Id = Guid.NewGuid().ToString(),
                        DataId = item.Id,
                        SchemaId = item.SchemaId,
                        Name = name,
                        IsChecked = false
                    });
                }
            }
            return datas;
        }
        #endregion
        #endregion

        #region 已选项XXX  解析
        /// <summary>
        /// 解析已选项(单选或者多选)
        /// </summary>
        /// <param name="ItemDatas"></param>
        /// <param name="dataItems"></param>
        /// <returns></returns>
        private void SetCheckItemsEx(List<NodeItemData> ItemDatas, List<DataItem>? dataItems)
        {
            // A null or empty item list marks nothing, so every row stays unticked.
            if (dataItems?.Count == 1)
            {
                SetCheckItems(ItemDatas, dataItems[0]);
            }
            else if (dataItems?.Count > 1)
            {
                SetCheckItems(ItemDatas, dataItems);
            }
        }
        /// <summary>
        /// 解析已选项
        /// </summary>
        /// <param name="ItemDatas"></param>
        /// <param name="dataItem"></param>
        private void SetCheckItems(List<NodeItemData> ItemDatas, DataItem dataItem)
        {
            var value = string.Empty;
            if (DataAccessService.GetProxy().GetService<IDataPropertyAccess>(out var dataAccess))
            {
                // When the service is not available, value stays empty and nothing is ticked.
                value = dataAccess.GetRealValueOfProperty(dataItem, name);
            }
            if (!string.IsNullOrEmpty(value))
            {
                // The stored value is a ';'-separated list of ids. For example, "a;;b" ticks the
                // rows whose DataId is a or b, and the empty segment is skipped. Ids that match no
                // candidate are ignored.
                var strs = value.ToListBySplit(';');
                for (int i = 0; i < strs.Length; i++)
                {
                    var id = strs[i];
                    if (!string.IsNullOrEmpty(id))
                    {
                        var data = ItemDatas.ToList().Find(o => o.DataId == id);
                        if (data != null)
                        {
                            data.IsChecked = true;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 解析已选项
        /// </summary>
        /// <param name="ItemDatas"></param>
        /// <param name="dataItems"></param>
        private void SetCheckItems(List<NodeItemData> ItemDatas, List<DataItem>? dataItems)
        {
            List<List<string>> lists = new List<List<string>>();
            if (DataAccessService.GetProxy().GetService<IDataPropertyAccess>(out var dataAccess))
            {
                foreach (var dataItem in dataItems!)
                {
                    // One list is added per item, in item order. An item with no value adds an
                    // empty list, which empties the intersection, so every id held by the others
                    // becomes mixed.
                    var value = dataAccess.GetRealValueOfProperty(dataItem, name);
                    if (string.IsNullOrEmpty(value))
                    {
                        lists.Add(new List<string>());
                    }
                    else
                    {
                        lists.Add(value.ToListBySplit(';').ToList());
                    }
                }
            }

            // Worked case: item values "x;y" and "y;z" give sameValueIds {y}, which is ticked, and
            // betweenSameValueIds {x,z}, which is set mixed. The two sets never overlap, so no row
            // gets both states.
            var sameValueIds = this.GetIntersect(lists);   //相同的Id
            var betweenSameValueIds = GetDifference(lists, sameValueIds);   //不相同的Id
            if (sameValueIds?.Count > 0)
            {
                foreach (var id in sameValueIds)
                {
                    if (!string.IsNullOrEmpty(id))
                    {
                        var data = ItemDatas.ToList().Find(o => o.DataId == id);
                        if (data != null)
                        {
                            data.IsChecked = true;
                        }

                    }
                }
            }
            if (betweenSameValueIds?.Count > 0)
            {
                foreach (var id in betweenSameValueIds)
                {
                    if (!string.IsNullOrEmpty(id))
                    {
                        var data = ItemDatas.ToList().Find(o => o.DataId == id);
                        if (data != null)
                        {
                            // Null is the third, mixed state. It means some edited items hold this
                            // id and others do not, and UnknownDataIds reports it.
                            data.IsChecked = null;
                        }
                    }
                }
            }
        }
        //如果是类型
        /// <summary>
        /// 解析已选项(单选或者多选)
        /// </summary>
        /// <param name="ItemDatas"></param>
        /// <param name="items"></param>
        /// <returns></returns>
        private void SetCheckItemsEx(List<NodeItemData> ItemDatas, List<string>? items)
        {
            // In element-type mode SelectIds are ticked directly, so no mixed state can arise.
            SetCheckItems(ItemDatas, items);
        }

        /// <summary>
        /// 解析已选项
        /// </summary>
        /// <param name="ItemDatas"></param>
        /// <param name="ids"></param>
        private void SetCheckItems(List<NodeItemData> ItemDatas, List<string>? ids)
        {
            if (ids == null)
            {
                return;
            }
            foreach (var id in ids)
            {
                if (string.IsNullOrEmpty(id))
                {
                    continue;
                }
                // Rows without a matching DataId are skipped. Null or empty ids are passed over
                // before the lookup.
                var data = ItemDatas.ToList().Find(o => o.DataId == id);
                if (data != null)
                {
                    data.IsChecked = true;
                }
            }
        }
        #endregion

        #region 

        /// <summary>
        /// 获取多个列表中相同的item
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="allLists"></param>
        /// <returns></returns>
        private List<T>? GetIntersect<T>(List<List<T>>? allLists)
        {
            // No lists at all give an empty result rather than null.
            if (allLists == null || allLists.Count == 0)
            {
                return new List<T>();
            }
            // With a single list, that list object itself is returned, repeats included. Each
            // Intersect pass yields distinct values, so with two or more lists the result has no
            // repeats.
            List<T> result = allLists[0];
            for (int i = 1; i < allLists.Count; i++)
            {
                result = result.Intersect(allLists[i]).ToList();
            }

            return result;
        }

        /// <summary>
        /// 获取多个列表中不相同的item
        /// </summary>
        /// <param name="allLists"></param>
        /// <param name="intersect"></param>
        /// <returns></returns>
        private List<string> GetDifference(List<List<string>>? allLists, List<string>? intersect)
        {
            if (allLists == null || allLists.Count == 0)
            {
                return new List<string>();
            }
            // Forms the union of all lists, drops repeats, then removes the shared ids. For
            // example, {x,y} and {y,z} with intersect {y} give {x,z}.
            List<string> result = allLists[0];
            for (int i = 1; i < allLists.Count; i++)
            {
                result = result.Concat(allLists[i]).ToList();
            }
            result = result.Distinct().ToList();

          
            if (intersect == null || intersect.Count == 0)
            {
                return result;
            }
            return result.Where(o => !intersect.Contains(o)).ToList();
        }
        #endregion

        #region 搜索事件
        /// <summary>
        /// 搜索事件
        /// </summary>
        private void ApplySearchText()
        {
            // Reads the checked ids from the list currently shown before it is rebuilt, so ticks
            // survive a change of search text. The shown states are also copied to the first-load
            // rows, and rebuilt rows take their state, mixed included, from there.
            var selectedData = GetSelectedNodeDatas();
            // This sync has to run before the rebuild, because the builders clear NodeItemDatas.
            SyncCheckedToAll();
            List<NodeItemData> datas = new();
            if (IsElementType)
            {
                datas = InitListBoxDataEx(this.ElementTypeIds);
            }
            else
            {
                datas = InitListBoxDataEx(this.DataItems);
            }
            if (!string.IsNullOrEmpty(_SearchText))
            {
                datas.RemoveAll(o => !o.Name.ToLower().Contains(_SearchText.ToLower()));
            }
            foreach (var data in datas)
            {
                // A rebuilt row whose DataId was not among the first-load rows keeps the false
                // state it was built with.
                var all = CurrentAllNodeItemDatas?.Find(o => o.DataId == data.DataId);
                if (all != null)
                {
                    data.IsChecked = all.IsChecked;
                }
            }
            // Re-ticks on top of the copied states. This matters for shown rows that had no
            // first-load counterpart, which the sync above could not record.
            if (selectedData.Count > 0)
            {
                foreach (var id in selectedData)
                {
                    var data = datas.Find(o => o.DataId == id);
                    if (data != null)
                    {
                        data.IsChecked = true;
                    }
                }
            }
            if (NodeItemDatas == null)
            {
                NodeItemDatas = new ObservableCollection<NodeItemData>();
            }
            // Replaces the contents rather than the collection, so views bound to the existing
            // collection see the change.
            NodeItemDatas?.Clear();
            NodeItemDatas!.AddRange(datas);
        }

        #endregion
        #region 取结果
        private void SyncCheckedToAll()
        {
            // Returns without copying if either list is missing.
            if (NodeItemDatas == null || CurrentAllNodeItemDatas == null)
            {
                return;
            }
            foreach (var item in NodeItemDatas)
            {
                var data = CurrentAllNodeItemDatas.Find(o => o.DataId == item.DataId);
                // After first load the shown rows and the first-load rows are the same objects, so
                // copying would do nothing. Only rebuilt rows, which are distinct objects, copy
                // their state across by DataId.
                if (data != null && !ReferenceEquals(data, item))
                {
                    data.IsChecked = item.IsChecked;
                }
            }
        }
        private List<string> GetSelectedNodeDatas()
        {

            List<string> datas = new();

            // Only true counts here. Mixed rows, which are null, are left out, and NodeItemDatas
            // must not be null.
            var resultDatas = NodeItemDatas!.ToList().FindAll(o => o.IsChecked == true);
            if (resultDatas?.Count > 0)
            {
                datas = resultDatas.Select(o => o.DataId).ToList();
            }
            return datas;
        }
        private string GetSelectDataIds()
        {
            // Syncing first means ticks made on screen since the last rebuild reach the first-load
            // rows before they are read.
            SyncCheckedToAll();
            List<string> ids = new();
            if (CurrentAllNodeItemDatas != null)
            {
                // First-load rows come first, including rows hidden by the current search. Shown
                // rows follow, and the Contains check removes repeats.
                var resultNodeData = CurrentAllNodeItemDatas.FindAll(o => o.IsChecked == true);
                if (resultNodeData?.Count > 0)
                {
                    foreach (var id in resultNodeData)
                    {
                        if (!ids.Contains(id.DataId))
                        {
                            ids.Add(id.DataId);
                        }
                    }
                }
            }
           
            if (NodeItemDatas != null)
            {
                var resultNodeData = NodeItemDatas.ToList().FindAll(o => o.IsChecked == true);
                if (resultNodeData?.Count > 0)
                {
                    foreach (var id in resultNodeData)
                    {
                        if (!ids.Contains(id.DataId))
                        {
                            ids.Add(id.DataId);
                        }
                    }
                }
            }
            // Ids are joined with ';', for example "a;b". With nothing ticked the result is an
            // empty string.
            return string.Join(";", ids);
        }
        private List<string> GetUnknownDataIds()
        {
            // Same gathering as GetSelectDataIds but for the null, mixed state, returned as a list
            // instead of a joined string.
            SyncCheckedToAll();
            List<string> ids = new();
            if (CurrentAllNodeItemDatas != null)
            {
                var resultNodeData = CurrentAllNodeItemDatas.FindAll(o => o.IsChecked == null);
                if (resultNodeData?.Count > 0)
                {
                    foreach (var id in resultNodeData)
                    {
                        if (!ids.Contains(id.DataId))
                        {
                            ids.Add(id.DataId);
                        }
                    }
                }
            }

            if (NodeItemDatas != null)
            {
                var resultNodeData = NodeItemDatas.ToList().FindAll(o => o.IsChecked == null);
                if (resultNodeData?.Count > 0)
                {
                    foreach (var id in resultNodeData)
                    {
                        if (!ids.Contains(id.DataId))
                        {
                            ids.Add(id.DataId);
                        }
                    }
                }
            }
            return ids;
        }
        private List<string> GetAllDataIds()
        {
            // Lists every first-load row in load order, whether or not it is shown or ticked, with
            // no sync and no removal of repeats. Before InitData the result is empty.
            List<string> ids = new();
            if (CurrentAllNodeItemDatas != null)
            {
                 ids = CurrentAllNodeItemDatas.Select(o => o.DataId).ToList();
            }
            return ids;
        }
        #endregion
        #region 数据集合
        /// <summary>
        /// Starts as an empty list so the getters work before InitData. Only InitControlData
        /// replaces it, while ClearSelectDataItems and SyncCheckedToAll change the states of its
        /// rows in place.
        /// </summary>
        private List<NodeItemData> CurrentAllNodeItemDatas = new List<NodeItemData>();   //当前下拉框项
        /// <summary>
        /// 选中的id(通过“；”分割)
        /// </summary>
        public string SelectDataIds
        {
            get
            {
                // Computed on every read, and each read also syncs the shown states into the
                // first-load rows as a side effect.
                return GetSelectDataIds();
            }
        }
        /// <summary>
        /// 全部的id
        /// </summary>
        public List<string> AllDataIds
        {
            get
            {
                return GetAllDataIds();
            }
        }

        /// <summary>
        /// 未知的id
        /// </summary>
        public List<string> UnknownDataIds
        {
            get
            {
                // Computed on every read, with the same sync side effect as SelectDataIds.
                return GetUnknownDataIds();
            }
        }
        #endregion


        /// <summary>
        /// Bindable value that raises change notification when it changes. Its backing field starts
        /// as null.
        /// </summary>
        public string SchemaNameAs
        {
            get
            {
                return _SchemaNameAs;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _SchemaNameAs, value);
            }
        }
        private string _SchemaNameAs;
    }
}
