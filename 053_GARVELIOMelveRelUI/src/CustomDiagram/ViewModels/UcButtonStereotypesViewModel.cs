/*
 * Drives a two-list picker for the stereotypes of one meta class: the available ones are held in
 * AllDataItem and AllStereotypeDataSource, and the chosen ones in SelectedItems and
 * SelectedStereotypeDataSource. InitStereotypesData has to run first, because it loads the
 * applicable stereotypes through the current work. Setting SelectedStereotypesID after that moves
 * the matching ids to the chosen side. Each add or remove command moves a DataItem and its node
 * between the paired lists, then RefreshUIData rebuilds the id array, recomputes the button flags
 * and raises SelectedStereotypeChanged with the chosen list and the meta class id. Up and down
 * reorder the chosen collection and rebuild SelectedItems in the same order.
 */
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using DynamicData;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.ORM;

namespace GARVELIO.MelveRel.UI.CustomDiagram.ViewModels
{
    public class UcButtonStereotypesViewModel : ViewModelBase
    {
        #region define
        /// <summary>
        /// Available stereotypes not yet chosen. It is null until InitStereotypesData runs, and
        /// items move between it and SelectedItems as the user adds or removes.
        /// </summary>
        List<DataItem> AllDataItem;
        /// <summary>
        /// Chosen stereotypes in display order. RefreshUIData passes this same instance to
        /// SelectedStereotypeChanged handlers, so they hold a list this class keeps changing.
        /// </summary>
        public List<DataItem> SelectedItems = new List<DataItem>();
        /// <summary>
        /// Meta class id from the last InitStereotypesData call; it is sent with every
        /// SelectedStereotypeChanged.
        /// </summary>
        string currentMetaClassId;
        #endregion
        //选中的元素
        string[] _SelectedStereotypeId;
        //所有的Stereotypes
        ObservableCollection<MTreeNodeEntity> _AllStereotypeDataSource;
        //所有选择的Stereotype
        MTreeNodeEntity _AllSelectedStereotypeData;
        //已有的
        ObservableCollection<MTreeNodeEntity> _SelectedStereotypeDataSource;
        //选中已有的Stereotype
        MTreeNodeEntity _SelectedStereotypeData;

        /// <summary>
        /// These four flags are recomputed only by InitButtonEnable, from the chosen collection's
        /// count and the position of the selected row.
        /// </summary>
        bool _IsRemoveEnable;
        bool _IsRemoveAllEnable;
        bool _IsUpEnable;
        bool _IsDownEnable;
        /*最新修改:选中的Stereotype改变后，立即修改*/
        public event SelectedStereotypeChanged SelectedStereotypeChanged;

        /// <summary>
        /// The commands are created before the collections exist; InitButtonEnable then sees an
        /// empty chosen collection and turns all four flags off.
        /// </summary>
        public UcButtonStereotypesViewModel()
        {
            InitCommand();
            this.AllStereotypeDataSource = new ObservableCollection<MTreeNodeEntity>();
            SelectedStereotypeDataSource = new ObservableCollection<MTreeNodeEntity>();
            InitButtonEnable();
        }
        #region 属性
        /// <summary>
        /// The setter rebuilds the chosen side from the given ids but raises no property change.
        /// The getter returns either the array last assigned or the one rebuilt after an add,
        /// remove or move.
        /// </summary>
        public string[] SelectedStereotypesID
        {
            get => _SelectedStereotypeId;
            set
            {
                _SelectedStereotypeId = value;
                SetSelectedStereotypeData(value);
            }
        }
        /// <summary>
        /// 所有的Stereotypes
        /// </summary>
        public ObservableCollection<MTreeNodeEntity> AllStereotypeDataSource
        {
            get => _AllStereotypeDataSource;
            set { this.RaiseAndSetIfChanged(ref _AllStereotypeDataSource, value); }
        }
        /// <summary>
        /// 选中当前的可用的Stereotypes
        /// </summary>
        public MTreeNodeEntity AllSelectedStereotypeData
        {
            get => _AllSelectedStereotypeData;
            set { this.RaiseAndSetIfChanged(ref _AllSelectedStereotypeData, value); }
        }
        /// <summary>
        /// Stereotype解释的数据
        /// </summary>
        public ObservableCollection<MTreeNodeEntity> SelectedStereotypeDataSource
        {
            get => _SelectedStereotypeDataSource;
            set
            {
                this.RaiseAndSetIfChanged(ref _SelectedStereotypeDataSource, value);
            }
        }
        /// <summary>
        /// 当前选定的Stereotype
        /// </summary>
        public MTreeNodeEntity SelectedStereotypeData
        {
            get => _SelectedStereotypeData;
            set { this.RaiseAndSetIfChanged(ref _SelectedStereotypeData, value); }
        }
        /// <summary>
        /// 移除当前被选中的元素
        /// </summary>
        public bool IsRemoveEnable
        {
            get => _IsRemoveEnable;
            set
            {
                this.RaiseAndSetIfChanged(ref _IsRemoveEnable, value);
            }
        }
        /// <summary>
        /// 移除所有
        /// </summary>
        public bool IsRemoveAllEnable
        {
            get => _IsRemoveAllEnable;
            set
            {
                this.RaiseAndSetIfChanged(ref _IsRemoveAllEnable, value);
            }
        }
        /// <summary>
        /// 上移
        /// </summary>
        public bool IsUpEnable
        {
            get => _IsUpEnable;
            set
            {
                this.RaiseAndSetIfChanged(ref _IsUpEnable, value);
            }
        }
        /// <summary>
        /// 下移
        /// </summary>
        public bool IsDownEnable
        {
            get => _IsDownEnable;
            set
            {
                this.RaiseAndSetIfChanged(ref _IsDownEnable, value);
            }
        }
        #endregion
        #region 命令

        public ReactiveCommand<Unit, Unit> AddStereotypeCommand { get; set; } //添加Stereotype
        public ReactiveCommand<Unit, Unit> RemoveStereotypeCommand { get; set; } //移除Stereotype
        public ReactiveCommand<Unit, Unit> AddAllStereotypeCommand { get; set; } //添加选中的Stereotypes
        public ReactiveCommand<Unit, Unit> RemoveAllStereotypeCommand { get; set; } //移除选中的Stereotypes
        public ReactiveCommand<Unit, Unit> UpMoveCommand { get; set; } //上移
        public ReactiveCommand<Unit, Unit> DownMoveCommand { get; set; } //下移
        /// <summary>
        /// 初始化命令
        /// </summary>
        void InitCommand()
        {
            // The commands are created without a canExecute observable; availability is exposed
            // separately through the Is*Enable properties.
            AddStereotypeCommand = ReactiveCommand.Create(
                AddStereotypeData);
            RemoveStereotypeCommand = ReactiveCommand.Create(
                RemoveStereotypeData);
            AddAllStereotypeCommand = ReactiveCommand.Create(
                AddAllStereotypeData);
            RemoveAllStereotypeCommand = ReactiveCommand.Create(
                RemoveAllStereotypeData);
            UpMoveCommand = ReactiveCommand.Create(
                UpMoveData);
            DownMoveCommand = ReactiveCommand.Create(
                DownMoveData);
        }
        #endregion
        #region 数据操作
        /// <summary>
        /// 初始化数据
        /// </summary>
        /// <param name="metaDataId"></param>
        public void InitStereotypesData(string metaDataId)
        {
            // The list is reset before the lookups; AllStereotypeDataSource is rebuilt only when
            // both lookups succeed and return data.
            AllDataItem = new List<DataItem>();
            currentMetaClassId = metaDataId;
            try
            {
                // Two-step lookup: metaDataId resolves a customization item, and that item's Id is
                // then used to fetch the applicable stereotypes.
                if (CustomizationExtend.TryGetCustomizationItemBy(SingleApp.Instance().CurrentWork,
                   metaDataId, out var metaItem))
                {
                    if (DataExtends.TryGetApplicableStereotypesBy(SingleApp.Instance().CurrentWork, metaItem.Id,
                        out var datas))
                    {
                        if (datas != null)
                        {
                            AllDataItem = datas.ToList();
                            InitAllStereotypeData();
                            InitButtonEnable();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is written to the console and not rethrown, so a caller cannot
                // tell a failure from an empty result.
                Console.WriteLine("InitStereotypesData异常:" + ex.Message);
            }
        }
        /// <summary>
        /// 初始化所有的Stereotypes数据
        /// </summary>
        void InitAllStereotypeData()
        {
            List<MTreeNodeEntity> Data = new List<MTreeNodeEntity>();
            // Sorts AllDataItem in place by Value, so the list and the nodes built below share one
            // order; for example, "Block", "Actor" becomes "Actor", "Block".
            AllDataItem?.Sort((a, b) =>
            {
                return a.Value.CompareTo(b.Value); //排序

            });
            foreach (var item in AllDataItem)
            {
                // Each node carries its source DataItem in Tag2 and shares its Id; both sides are
                // later matched by this Id.
                var node = new MTreeNodeEntity
                {
                    Id = item.Id,
                    Name = item.Value,
                    KindID = item.SchemaId,
                    Tag2 = item
                };
                Data.Add(node);
            }
            AllStereotypeDataSource = new ObservableCollection<MTreeNodeEntity>(Data);
        }
        /// <summary>
        /// 根据id选取已经选中的Stereotype
        /// </summary>
        /// <param name="selectedStereotype"></param>
        void SetSelectedStereotypeData(string[] selectedStereotype)
        {
            // Rebuilds the chosen side from the ids. Ids not found in AllDataItem are skipped, and
            // so are all ids while AllDataItem is still null.
            var List = new List<MTreeNodeEntity>();
            SelectedItems.Clear();
            var IDS = selectedStereotype?.ToList();
            if (IDS != null)
            {
                foreach (var data in IDS)
                {
                    var item = AllDataItem?.Find(o => o.Id == data);
                    if (item != null)
                    {
                        var node = new MTreeNodeEntity
                        {
                            Id = item.Id,
                            Name = item.Value,
                            KindID = item.SchemaId,
                            Tag2 = item
                        };
                        List.Add(node);
                        AllStereotypeDataSource.Remove(node);
                        SelectedItems.Add(item);
                        // Taking the item out of AllDataItem stops a repeated id from matching
                        // twice and keeps the item from being offered again.
                        AllDataItem.Remove(item);
                        if (SelectedItems.Count > 0)
                        {
                            // Raised inside the loop, once for each matched id, with the whole
                            // SelectedItems list so far; three matching ids raise it three times,
                            // with 1, 2 and 3 items.
                            SelectedStereotypeChanged?.Invoke(SelectedItems, currentMetaClassId);
                        }
                    }
                }
            }
            // A new collection instance replaces the old one, so bound views are told through a
            // property change, not a collection change.
            SelectedStereotypeDataSource = new ObservableCollection<MTreeNodeEntity>(List);
            InitButtonEnable();
        }

        /// <summary>
        /// 添加Stereotype项
        /// </summary>
        void AddStereotypeData()
        {
            // _AllSelectedStereotypeData is the highlighted row on the available side. Its
            // DataItem is found by Id, while the node itself is moved between the collections.
            if (_AllSelectedStereotypeData != null)
            {
                var item = AllDataItem?.Find(o => o.Id == _AllSelectedStereotypeData.Id);
                if (item != null)
                {
                    SelectedItems.Add(item);
                    AllDataItem.Remove(item);
                    SelectedStereotypeDataSource.Add(_AllSelectedStereotypeData);
                    AllStereotypeDataSource.Remove(_AllSelectedStereotypeData);
                    RefreshUIData();
                }
            }
            else
            {
                SysMessageBox.Show("请选择需要添加的数据", "提示");
            }
        }
        /// <summary>
        /// 移除Stereotype项
        /// </summary>
        void RemoveStereotypeData()
        {
            if (_SelectedStereotypeData != null)
            {
                // If no chosen item has this Id, nothing changes and no message is shown.
                var item = SelectedItems.Find(o => o.Id == _SelectedStereotypeData.Id);

                if (item != null)
                {
                    SelectedItems.Remove(item);
                    // Removed items are appended to the end of the available lists and are not
                    // sorted again.
                    AllDataItem.Add(item);
                    AllStereotypeDataSource.Add(_SelectedStereotypeData);
                    SelectedStereotypeDataSource.Remove(_SelectedStereotypeData);
                    RefreshUIData();
                }
            }
            else
            {
                SysMessageBox.Show("请选择需要移除的数据", "提示");
            }
        }
        /// <summary>
        /// 添加所有的项
        /// </summary>
        void AddAllStereotypeData()
        {
            // Everything available is appended after the items already chosen, in the available
            // side's current order.
            SelectedItems.AddRange(AllDataItem);
            AllDataItem.Clear();
            SelectedStereotypeDataSource.AddRange(AllStereotypeDataSource);
            AllStereotypeDataSource.Clear();
            RefreshUIData();
        }
        /// <summary>
        /// 移除所有项
        /// </summary>
        void RemoveAllStereotypeData()
        {
            // The chosen items are appended after the ones still available, keeping their chosen
            // order.
            AllDataItem.AddRange(SelectedItems);
            SelectedItems.Clear();
            AllStereotypeDataSource.AddRange(SelectedStereotypeDataSource);
            SelectedStereotypeDataSource.Clear();
            RefreshUIData();
        }
        /// <summary>
        /// 上移
        /// </summary>
        void UpMoveData()
        {
            // The string must match a case in MoveDataRow's switch exactly; any other value moves
            // nothing.
            MoveDataRow("Up");
        }
        /// <summary>
        /// 下移
        /// </summary>
        void DownMoveData()
        {
            MoveDataRow("Down");
        }
        /// <summary>
        /// 根据数据的多少确定按钮是否可用
        /// </summary>
        void InitButtonEnable()
        {
            // Three separate count checks. With 0 rows everything is off. With 1 row only the
            // remove flags are on. With 2 or more, up and down depend on the selected row. If the
            // collection is null, no check matches and the flags keep their values.
            if (_SelectedStereotypeDataSource?.Count == 0)
            {
                IsUpEnable = false;
                IsDownEnable = false;
                IsRemoveAllEnable = false;
                IsRemoveEnable = false;
            }
            if (_SelectedStereotypeDataSource?.Count == 1)
            {
                IsUpEnable = false;
                IsDownEnable = false;
                IsRemoveAllEnable = true;
                IsRemoveEnable = true;
            }
            if (_SelectedStereotypeDataSource?.Count >= 2)
            {
                IsRemoveAllEnable = true;
                IsRemoveEnable = true;
                if (_SelectedStereotypeData != null)
                {
                    // Example with 3 rows: index 0 gives Up off and Down on, index 2 gives Up on
                    // and Down off, and index 1 turns both on.
                    var index = _SelectedStereotypeDataSource.IndexOf(_SelectedStereotypeData);
                    if (index == 0)
                    {
                        IsUpEnable = false;
                        IsDownEnable = true;
                    }
                    else if (index + 1 == _SelectedStereotypeDataSource.Count)
                    {
                        IsUpEnable = true;
                        IsDownEnable = false;
                    }
                    else
                    {
                        IsUpEnable = true;
                        IsDownEnable = true;
                    }
                }
                else
                {
                    IsUpEnable = false;
                    IsDownEnable = false;
                }
            }
        }
        #region 公用方法
        /// <summary>
        /// 刷新Data的方法集合
        /// </summary>
        void RefreshUIData()
        {
            // Order matters: the id array is rebuilt from SelectedItems first, then the buttons,
            // and last the listeners receive the live SelectedItems list.
            SetSelectedStereotypeID();
            InitButtonEnable();
            SelectedStereotypeChanged?.Invoke(SelectedItems, currentMetaClassId);
        }

        /// <summary>
        /// 把当前已定选中的数据的id存起来
        /// </summary>
        void SetSelectedStereotypeID()
        {
            // Writes the backing field directly so the SelectedStereotypesID setter, and its
            // rebuild of the chosen side, does not run again.
            var IDs = new List<string>();
            foreach (var item in SelectedItems)
            {
                IDs.Add(item.Id);
            }
            _SelectedStereotypeId = IDs.ToArray();
        }
        /// <summary>
        /// 向上向下移动数据行
        /// </summary>
        /// <param name="flag"></param>
        void MoveDataRow(string flag)
        {
            if (_SelectedStereotypeData != null)
            {
                // Move needs both indices in range; InitButtonEnable keeps this by turning off Up
                // on the first row and Down on the last.
                var index = SelectedStereotypeDataSource.IndexOf(_SelectedStereotypeData);
                switch (flag)
                {
                    case "Up":
                        SelectedStereotypeDataSource.Move(index, index - 1);
                        break;
                    case "Down":
                        SelectedStereotypeDataSource.Move(index, index + 1);
                        break;
                }
                // SelectedItems is reordered to match the UI collection, and the ids and list
                // raised here follow the same order.
                var List = new List<DataItem>();
                foreach (var data in SelectedStereotypeDataSource)
                {
                    if (data != null)
                    {
                        // A node with no matching chosen DataItem is left out of the rebuilt list.
                        var item = SelectedItems.Find(o => o.Id == data.Id);
                        if (item != null)
                        {
                            List.Add(item);
                        }
                    }
                }
                _SelectedStereotypeId = List.Select(o => o.Id).ToArray();
                SelectedItems.Clear();
                SelectedItems.AddRange(List);
                InitButtonEnable();
                /*最新修改:向上向下移动选中的Stereotype改变后，立即修改*/
                SelectedStereotypeChanged?.Invoke(List, currentMetaClassId);
            }
        }
        #endregion
        #endregion
    }
}
