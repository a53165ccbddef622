/*
 * Builds the list of operation items offered by a criteria editor and reports which operation the
 * user picks. Construction fills GroupItems with the operations for the given function type,
 * dependency criteria by default. Each item gets a new GUID id, a display name and an icon schema
 * id. Assigning SelectedGroupItemId looks that id up in GroupItems and, on a match, raises
 * OperationGroupItemSelected with the item's operation type. GroupEntity and GroupItem are the
 * bindable records behind the groups and items.
 */
using DynamicData;
using ReactiveUI;
using GARVELIO.MelveRel.Command;
using GARVELIO.MelveRel.Interface;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace GARVELIO.MelveRel.PubControl.DependencyCriteria.CriteriaViewModel
{
    public class UcCreateOperationViewModel : ViewModelBase
    {
        private ObservableCollection<GroupEntity> _Groups;
        private ObservableCollection<GroupItem> _GroupItems;
        private string _SelectedGroupItemId;
        /// <summary>
        /// Invoked with the chosen item's operation type; subscribers must attach before
        /// SelectedGroupItemId is set, because a past selection is not replayed.
        /// </summary>
        public System.Action<OperationsOfType> OperationGroupItemSelected;

        public UcCreateOperationViewModel()
        {
            // This empty collection is replaced by the one InitGroupItemDatas assigns right after.
            GroupItems = new ObservableCollection<GroupItem>();
            InitGroupItemDatas();
        }

        public UcCreateOperationViewModel(FunctionType functionType)
        {
            GroupItems = new ObservableCollection<GroupItem>();
            InitGroupItemDatas(functionType);
        }


        public ObservableCollection<GroupEntity> Groups
        {
            get { return _Groups; }
            set
            {
                this.RaiseAndSetIfChanged(ref _Groups, value);
            }
        }

        public ObservableCollection<GroupItem> GroupItems
        {
            get { return _GroupItems; }
            set { this.RaiseAndSetIfChanged(ref _GroupItems, value); }
        }

        /// <summary>
        /// Write-only: the value is stored and immediately used to fire the selection callback, so
        /// every assignment, including a repeat of the same id, raises it again.
        /// </summary>
        public string SelectedGroupItemId
        {
            set
            {
                _SelectedGroupItemId = value;
                GroupItemSelectedChanged(value);
            }
        }

        /// <summary>
        /// Builds all three groups but adds only the operations group; Groups must already hold a
        /// collection before this runs.
        /// </summary>
        void InitGroupDatas()
        {
            var operationsGroup = CreateGroupEntity(GroupType.Operations);
            var valuesGroup = CreateGroupEntity(GroupType.Values);
            var otherGroup = CreateGroupEntity(GroupType.Other);
            Groups.AddRange(new[] { operationsGroup });
        }
        /// <summary>
        /// Replaces GroupItems with a new collection instead of editing it, so bindings receive one
        /// change notification for the whole list.
        /// </summary>
        void InitGroupItemDatas(FunctionType functionType = FunctionType.DependencyCriteria)
        {
            var items = FillCustomGroupData(GroupType.Operations, functionType);
            GroupItems = new ObservableCollection<GroupItem>(items);
        }


        /// <summary>
        /// Each call generates a fresh GUID, so two groups of the same type never share a GroupId;
        /// a type without a case gets no name but still receives its item list.
        /// </summary>
        GroupEntity CreateGroupEntity(GroupType gType)
        {
            var entityGroup = new GroupEntity
            {
                GroupId = Guid.NewGuid().ToString(),
                GroupType = gType,
            };
            switch (gType)
            {
                case GroupType.Operations:
                    entityGroup.GroupName = "操作";
                    break;
                case GroupType.Values:
                    entityGroup.GroupName = "值";
                    break;
                case GroupType.Other:
                    entityGroup.GroupName = "其他";
                    break;
                default:
                    break;
            }
            entityGroup.Items = FillCustomGroupData(gType);
            return entityGroup;
        }
        /// <summary>
        /// Only the operations group gets items. Dependency criteria yields the three navigation
        /// and relation operations, and any other function type yields the two test operations. The
        /// values and other groups return an empty list.
        /// </summary>
        List<GroupItem> FillCustomGroupData(GroupType groupType, FunctionType functionType = FunctionType.DependencyCriteria)
        {
            var itemData = new List<GroupItem>();
            switch (groupType)
            {
                case GroupType.Operations:
                    if (functionType == FunctionType.DependencyCriteria)
                    {
                        itemData.Add(CreateGroupItem(OperationsOfType.SimpleNavigation));
                        itemData.Add(CreateGroupItem(OperationsOfType.MetachainNavigation));
                        itemData.Add(CreateGroupItem(OperationsOfType.ImpliedRelation));
                    }
                    else//规则实验
                    {
                        itemData.Add(CreateGroupItem(OperationsOfType.TypeTest));
                        itemData.Add(CreateGroupItem(OperationsOfType.PropertyTest));
                    }
                    

                    break;
                case GroupType.Values:
                    break;
                case GroupType.Other:
                    break;
                default:
                    break;
            }
            return itemData;
        }

        /// <summary>
        /// Ids are new GUIDs, so building the same operation twice gives different ItemIds; an
        /// operation type without a case keeps a null name and icon id.
        /// </summary>
        GroupItem CreateGroupItem(OperationsOfType ofType)
        {
            var _GroupItem = new GroupItem
            {
                ItemId = Guid.NewGuid().ToString(),
                OperateType = ofType,
            };
            switch (ofType)
            {
                case OperationsOfType.SimpleNavigation:
                    _GroupItem.ItemName = "简单导航";
                    _GroupItem.IconSchemaId = "SimpleNavigation_OP";
                    break;
                case OperationsOfType.MetachainNavigation:
                    _GroupItem.ItemName = "元链导航";
                    _GroupItem.IconSchemaId = "MetachainNavigation_OP";
                    break;
                case OperationsOfType.ImpliedRelation:
                    _GroupItem.ItemName = "隐含关系";
                    _GroupItem.IconSchemaId = "ImpliedRelation_OP";
                    break;
                case OperationsOfType.TypeTest:
                    _GroupItem.ItemName = "类型实验";
                    _GroupItem.IconSchemaId = "TypeTest_OP";
                    break;
                case OperationsOfType.PropertyTest:
                    _GroupItem.ItemName = "属性实验";
                    _GroupItem.IconSchemaId = "PropertyTest_OP";
                    break;
            }
            return _GroupItem;
        }


        /// <summary>
        /// Null or empty ids, an empty or null collection and ids that match no item are ignored
        /// without any callback. When several items match, only the first is reported. It reads the
        /// _GroupItems field, so it searches whichever collection was assigned last.
        /// </summary>
        void GroupItemSelectedChanged(string groupItemId)
        {
            if (!string.IsNullOrEmpty(groupItemId))
            {
                if (_GroupItems?.Count > 0)
                {
                    GroupItem result = null;
                    var lItem = _GroupItems.FirstOrDefault(x => x.ItemId == groupItemId);
                    if (lItem != null)
                    {
                        result = lItem;
                    }
                    if (result != null)
                    {
                        OperationGroupItemSelected?.Invoke(result.OperateType);
                    }
                }
            }
        }
    }

    /// <summary>
    /// A named group of items; the constructor makes Items an empty list, and GroupId and GroupType
    /// are plain auto-properties that raise no change notification.
    /// </summary>
    public class GroupEntity : ViewModelBase
    {
        private string _GroupName;
        private List<GroupItem> _Items;

        public GroupEntity()
        {
            Items = new List<GroupItem>();
        }

        public string GroupId
        {
            get; set;
        }

        public GroupType GroupType
        {
            get; set;
        }

        public string GroupName
        {
            get { return _GroupName; }
            set { this.RaiseAndSetIfChanged(ref _GroupName, value); }
        }

        public List<GroupItem> Items
        {
            get { return _Items; }
            set { this.RaiseAndSetIfChanged(ref _Items, value); }
        }
    }
    /// <summary>
    /// One selectable operation; ItemId and OperateType are plain auto-properties with no
    /// notification, while ItemName and IconSchemaId notify bindings when changed.
    /// </summary>
    public class GroupItem : ViewModelBase
    {
        private string _ItemName;
        private string _IconSchemaId;

        public string ItemId
        {
            get; set;
        }
        public OperationsOfType OperateType
        {
            get; set;
        }
        public string ItemName
        {
            get { return _ItemName; }
            set { this.RaiseAndSetIfChanged(ref _ItemName, value); }
        }

        public string IconSchemaId
        {
            get { return _IconSchemaId; }
            set
            {
                this.RaiseAndSetIfChanged(ref _IconSchemaId, value);
            }
        }
    }
}
