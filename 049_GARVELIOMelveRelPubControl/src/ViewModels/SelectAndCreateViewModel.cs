/*
 * Backs a pick-list dialog: InitData turns the supplied DataItem list into captioned NodeItemData
 * rows, pre-checking rows whose ids are in SelectedDataIds. SelectAll, ClearAll and the per-row
 * CheckedChanged handler then adjust the check states. GetResult or GetCreateResult collects the
 * checked rows into Result, keyed by DataId. Callers set Datasource, SelectedDataIds and
 * IsSingleSelection before InitData, because InitData reads them only once. The _isTrigger flag is
 * shared state that mutes the row handler while the view model changes check states itself.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using DynamicData;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;

namespace GARVELIO.MelveRel.PubControl.ViewModels
{
    public class SelectAndCreateViewModel : ViewModelBase
    {
        /// <summary>
        /// While this is false, CheckedChanged returns at once. InitData, SelectAll, ClearAll and
        /// CheckedChanged clear it around their own bulk edits, so those edits do not run the
        /// single-selection logic mid-loop.
        /// </summary>
        private bool _isTrigger = false;
        private List<DataItem> _dataSource;

        private List<string> _selectedDataIds;
        public Dictionary<string, string> Result { get; set; }
        public List<DataItem> Datasource { set => _dataSource = value; }
        public Func<DataItem> createFunc;
        public bool IsSelectSlotProperty = false;  // 是否挑选加结点属性[针对读取数据结点属性时，排除]
        public bool IsSingleSelection=false;
        public List<string> SelectedDataIds
        {
            set => _selectedDataIds = value;
        }
        private string _formText;
        public string FormText
        {
            get => _formText;
            set => this.RaiseAndSetIfChanged(ref _formText, value);
        }
        private bool _isVisibleMultipleCheck;
        public bool IsVisibleMultipleCheck
        {
            get => _isVisibleMultipleCheck;
            set => this.RaiseAndSetIfChanged(ref _isVisibleMultipleCheck, value);
        }
        private bool _isVisibleCreate;
        public bool IsVisibleCreate
        {
            get => _isVisibleCreate;
            set => this.RaiseAndSetIfChanged(ref _isVisibleCreate, value);
        }
        private ObservableCollection<NodeItemData> _listDataSource;
        public ObservableCollection<NodeItemData> ListDataSource
        {
            get => _listDataSource;
            set
            {
                this.RaiseAndSetIfChanged(ref _listDataSource, value);
            }
        }

        
        public ReactiveCommand<Unit, Unit> SelectAllCommand { set; get; }
        public ReactiveCommand<Unit, Unit> ClearAllCommand { set; get; }

        //create事件
        public ReactiveCommand<Unit, Unit> CrateCommand { get; set; }
        public SelectAndCreateViewModel()
        {
            _listDataSource = new  ObservableCollection<NodeItemData>();
            SelectAllCommand = ReactiveCommand.Create(SelectAll);

            ClearAllCommand = ReactiveCommand.Create(ClearAll);

            CrateCommand = ReactiveCommand.Create(GetCreateResult);
        }

        public void InitData()
        {
            // This is set before the empty-data return, so the multiple-check controls match the
            // selection mode even when there are no rows.
            IsVisibleMultipleCheck = !IsSingleSelection;
            if (_dataSource == null || _dataSource.Count == 0)
            {
                return;
            }

            _isTrigger = false;

            foreach (var item in _dataSource)
            {
                var value = item.Value;

                // Property tree nodes take their relation caption and all other nodes take the
                // node caption, so the value read from item.Value is always replaced.
                if (ExtendMethodService.GetDataType(item) == EnumDataType.ActiveDomainPropertyTreeNode)
                {
                    value = ExtendMethodService.GetRelationNodeCaption(item);
                }
                else
                {
                    value = ExtendMethodService.GetCaptionOfNode(item);
                }

                // Id is a new GUID for each row and is unrelated to DataId. Rows are appended
                // without clearing ListDataSource, so a second InitData call adds a second set of
                // rows.
                var dataItem = new NodeItemData()
                {
                    Id = Guid.NewGuid().ToString(),
                    DataId = item.Id,
                    SchemaId = item.SchemaId,
                    Name = value,
                    IsChecked = false
                };

                // 订阅选中事件
                dataItem.CheckedChanged += CheckedChanged;
                // This pre-check runs while _isTrigger is false. In single-selection mode, several
                // preselected ids therefore all stay checked.
                if (_selectedDataIds != null && _selectedDataIds.Contains(item.Id))
                {
                    dataItem.IsChecked = true;
                }

                ListDataSource.Add(dataItem);
            }

            _isTrigger = true;
        }

        public void GetResult()
        {
            Result = new Dictionary<string, string>();
            // Result is rebuilt on every call and stays empty when nothing is checked. Two checked
            // rows with the same DataId make Add throw ArgumentException.
            var currentList = ListDataSource.ToList().FindAll(o => o.IsChecked == true);
            if (null != currentList && currentList.Count > 0)
            {
                currentList.ForEach(o =>
                {
                    Result.Add(o.DataId, o.Name);
                });
            }
        }

        public void GetCreateResult()
        {
            Result = new Dictionary<string, string>();
            var currentList = ListDataSource.ToList().FindAll(o => o.IsChecked == true);
            if (null != currentList && currentList.Count > 0)
            {
                currentList.ForEach(o =>
                {
                    Result.Add(o.DataId, o.Name);
                });
            }
            // If createFunc is unset or returns null, Result holds only the checked rows. If the
            // created item's Id equals a checked row's DataId, Add throws.
            var data = createFunc?.Invoke();
            if (data != null)
            {
                Result.Add(data.Id, data.Value);
            }
        }

        /// <summary>
        /// 全部清空
        /// </summary>
        private void ClearAll()
        {
            // Rows whose IsChecked is null are not matched and keep their state.
            _isTrigger = false;
            ListDataSource.ToList().FindAll(o => o.IsChecked == true).ForEach(o => { o.IsChecked = false; });
            _isTrigger = true;
        }

        /// <summary>
        /// 全部选中
        /// </summary>
        private void SelectAll()
        {
            _isTrigger = false;
            // Only unchecked rows are visited, and IsSingleSelection is not consulted.
            // Single-selection mode can therefore end with every row checked.
            var items = ListDataSource.ToList().FindAll(o => o.IsChecked == false);
            foreach (var item in items)
            {
                if (IsSelectSlotProperty)
                {
                    string dataId = item.DataId;
                    // The row is left unchecked when its data item exists in the current work and
                    // has an isNavigable property whose value is "false" in any letter case. Rows
                    // whose item or property cannot be found are checked.
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(dataId, out var dataItem)
                        && ExtendMethodService.TryGetDataProperty(dataItem, "isNavigable", out DataProperty property)
                        && property.Value.ToLower() == "false")
                    {
                        item.IsChecked = false;
                    }
                    else
                    {
                        item.IsChecked = true;
                    }
                }
                else
                {
                    item.IsChecked = true;
                }
            }
            _isTrigger = true;
        }
        /// <summary>
        /// In single-selection mode, a row that becomes checked unchecks every other checked row
        /// with a different DataId. For example, with A checked, checking B unchecks A. A null or
        /// false state changes nothing. The finally block restores the flag even if unchecking
        /// throws.
        /// </summary>
        private void CheckedChanged(string dataId, bool? active)
        {
            if (!_isTrigger)
            {
                return;
            }

            try
            {
                _isTrigger = false;
                if (active.GetValueOrDefault() && IsSingleSelection)
                {
                    var all = ListDataSource.ToList().FindAll(o => o.IsChecked == true && o.DataId != dataId);
                    if (null != all && all.Count > 0)
                    {
                        all.ForEach(o =>
                        {
                            o.IsChecked = false;
                        });
                    }
                }
            }
            finally
            {
                _isTrigger = true;
            }
        }
    }
}
