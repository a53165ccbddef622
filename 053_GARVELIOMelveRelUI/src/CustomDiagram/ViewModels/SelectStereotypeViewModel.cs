/*
 * Backs a two-list picker that moves diagram stereotypes between an "available" list and a
 * "selected" list. InitData looks up the stereotypes that apply to diagrams in the current work
 * and passes them to InitListData, which stores them and the preselected ids. FillDatas then
 * splits them between the two lists. The four commands move one item or every item across and keep
 * the id list `selectedItems` in step with the right-hand list. `Selections` exposes that id list
 * to callers. The four `*IsEnable` flags are recomputed after every move so the buttons match
 * whether there is a current item or any item left in each list.
 */
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Interface;
using Avalonia.Media.Imaging;
using DynamicData;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.PubControl.ViewModels;

namespace GARVELIO.MelveRel.UI.CustomDiagram.ViewModels
{
    /// <summary>
    /// 构造型选择视图模型
    /// </summary>
    public class SelectStereotypeViewModel : ViewModelBase
    {
        /// <summary>
        /// Created here, so Title, Description and Image can be set in InitTitle before any binding
        /// reads them.
        /// </summary>
        TitleViewModel titleViewModel = new TitleViewModel();
        /// <summary>
        /// Returns the live `selectedItems` list, not a copy. RemoveAllStereotypeData replaces that
        /// list, so a reference taken earlier stops tracking later changes.
        /// </summary>
        public List<string> Selections { get => selectedItems; }
        /// <summary>
        /// Every stereotype loaded by InitListData. FillDatas rebuilds both lists from it.
        /// </summary>
        private List<DataItem> AllDataItem;
        private List<string> selectedItems = new List<string>();

        /// <summary>
        /// 构造器
        /// </summary>
        public SelectStereotypeViewModel()
        {
            // The commands are created before the collections are assigned. The empty collections
            // pass through their setters, which leaves AddAllIsEnable and RemoveAllIsEnable false
            // until data is loaded.
            InitTitle();
            InitCommand();
            AllStereotypeDataSource = new ObservableCollection<MTreeNodeEntity>();
            SelectedStereotypeDataSource = new ObservableCollection<MTreeNodeEntity>();
        }
        public TitleViewModel TitleViewModel
        {
            get
            {
                return titleViewModel;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref titleViewModel, value);
            }
        }

        private ObservableCollection<MTreeNodeEntity> _AllStereotypeDataSource;
        /// <summary>
        /// 左侧列表显示内容
        /// </summary>
        public ObservableCollection<MTreeNodeEntity> AllStereotypeDataSource
        {
            get { return _AllStereotypeDataSource; }
            // The flag is only recomputed when a new collection is assigned. Adding or removing
            // items in place does not call this setter, so the move methods recompute the flag
            // themselves.
            set
            {
                this.RaiseAndSetIfChanged(ref _AllStereotypeDataSource, value);

                if (value != null && value.Count > 0)
                    AddAllIsEnable = true;
                else
                    AddAllIsEnable = false;
            }
        }

        private MTreeNodeEntity _AllSelectedStereotypeData;
        /// <summary>
        /// 左侧列表选择的类别
        /// </summary>
        public MTreeNodeEntity AllSelectedStereotypeData
        {
            get { return _AllSelectedStereotypeData; }
            // A null value, including the reset at the end of AddStereotypeData, disables the Add
            // button.
            set
            {
                this.RaiseAndSetIfChanged(ref _AllSelectedStereotypeData, value);

                if (value != null)
                    AddIsEnable = true;
                else
                    AddIsEnable = false;
            }
        }

        private ObservableCollection<MTreeNodeEntity> _SelectedStereotypeDataSource;
        /// <summary>
        /// 右侧列表显示内容
        /// </summary>
        public ObservableCollection<MTreeNodeEntity> SelectedStereotypeDataSource
        {
            get { return _SelectedStereotypeDataSource; }
            set
            {
                this.RaiseAndSetIfChanged(ref _SelectedStereotypeDataSource, value);

                if (value != null && value.Count > 0)
                    RemoveAllIsEnable = true;
                else
                    RemoveAllIsEnable = false;
            }
        }

        private MTreeNodeEntity _SelectedStereotypeData;
        /// <summary>
        /// 右侧列表选择的类别
        /// </summary>
        public MTreeNodeEntity SelectedStereotypeData
        {
            get { return _SelectedStereotypeData; }
            // A null value, including the reset at the end of RemoveStereotypeData, disables the
            // Remove button.
            set
            {
                this.RaiseAndSetIfChanged(ref _SelectedStereotypeData, value);

                if (value != null)
                    RemoveIsEnable = true;
                else
                    RemoveIsEnable = false;
            }
        }

        private bool _AddIsEnable;
        /// <summary>
        /// 添加按钮是否可用
        /// </summary>
        public bool AddIsEnable
        {
            get { return _AddIsEnable; }
            set { this.RaiseAndSetIfChanged(ref _AddIsEnable, value); }
        }

        private bool _RemoveIsEnable;
        /// <summary>
        /// 移除按钮是否可用
        /// </summary>
        public bool RemoveIsEnable
        {
            get { return _RemoveIsEnable; }
            set { this.RaiseAndSetIfChanged(ref _RemoveIsEnable, value); }
        }

        private bool _AddAllIsEnable;
        /// <summary>
        /// 全部添加按钮是否可用
        /// </summary>
        public bool AddAllIsEnable
        {
            get { return _AddAllIsEnable; }
            set { this.RaiseAndSetIfChanged(ref _AddAllIsEnable, value); }
        }

        private bool _RemoveAllIsEnable;
        /// <summary>
        /// 移除全部按钮是否可用
        /// </summary>
        public bool RemoveAllIsEnable
        {
            get { return _RemoveAllIsEnable; }
            set { this.RaiseAndSetIfChanged(ref _RemoveAllIsEnable, value); }
        }

        public ReactiveCommand<Unit, Unit> AddStereotypeCommand { get; set; }
        public ReactiveCommand<Unit, Unit> RemoveStereotypeCommand { get; set; }
        public ReactiveCommand<Unit, Unit> AddAllStereotypeCommand { get; set; }
        public ReactiveCommand<Unit, Unit> RemoveAllStereotypeCommand { get; set; }

        /// <summary>
        /// 初始标题
        /// </summary>
        private void InitTitle()
        {
            // Title and Description are assigned before the bitmap is loaded from a relative path.
            // If the image file cannot be opened, the text still shows and the exception is only
            // written to the console.
            try
            {
                TitleViewModel.Title = "图构造型";
                TitleViewModel.Description = "图构造型选择、编辑和移除。";
                TitleViewModel.Image = new Bitmap("Images/Assets/L_图构造型.png");
            }
            catch (Exception ex)
            {
                Console.WriteLine("选择构造型InitTitle()异常:" + ex.Message);
            }
        }

        /// <summary>
        /// 初始化命令
        /// </summary>
        private void InitCommand()
        {
            this.AddStereotypeCommand = ReactiveCommand.Create(AddStereotypeData);
            this.RemoveStereotypeCommand = ReactiveCommand.Create(RemoveStereotypeData);
            this.AddAllStereotypeCommand = ReactiveCommand.Create(AddAllStereotypeData);
            this.RemoveAllStereotypeCommand = ReactiveCommand.Create(RemoveAllStereotypeData);
        }

        /// <summary>
        /// 初始化选择数据
        /// </summary>
        public void InitData(params string[] selections)
        {
            // Three lookups are chained: the "Diagram" schema entry, then its customization item,
            // then that item's applicable stereotypes. If any lookup fails, nothing is loaded and
            // both lists keep their current contents.
            if (SingleApp.Instance().CurrentWork.TryGetSchemaDataBy("Diagram", out SchemaDataItem schemaDataItem) &&
                SingleApp.Instance().CurrentWork.TryGetCustomizationItemBy(schemaDataItem.Id, out CustomizationItem customizationItem) &&
                SingleApp.Instance().CurrentWork.TryGetApplicableStereotypesBy(customizationItem.Id, out List<DataItem> values))
            {
                InitListData(values.ToList(), selections);
            }
        }

        /// <summary>
        /// 初始化选择数据
        /// </summary>
        void InitListData(List<DataItem> dataSource, params string[] selections)
        {
            this.AllDataItem = dataSource;

            // The preselected ids are added to whatever `selectedItems` already holds. The list is
            // not cleared first.
            if (selections != null)
            {
                this.selectedItems.AddRange(selections);
            }

            FillDatas();
        }

        /// <summary>
        /// Converts each DataItem into a tree-node entity and puts it in exactly one list, keeping
        /// the source order. For example, items A, B and C with `selectedItems` = ["B"] give a left
        /// list of A and C and a right list of B.
        /// </summary>
        void FillDatas()
        {
            var allListData = new List<MTreeNodeEntity>();
            var selectedListData = new List<MTreeNodeEntity>();
            var flag = false;
            foreach (var item in AllDataItem)
            {
                // Id and DataId both take the item's Id, and Tag2 keeps the source DataItem.
                // Membership in `selectedItems` is tested against this Id.
                var newItem = new MTreeNodeEntity()
                {
                    Id = item.Id,
                    DataId = item.Id,
                    Name = item.Value,
                    KindID = item.SchemaId,
                    Tag2 = item,
                };
                flag = false;
                if (selectedItems != null && selectedItems.Contains(item.Id))
                {
                    if (!selectedListData.Contains(newItem))
                    {
                        selectedListData.Add(newItem);
                    }
                    flag = true;
                }

                if (flag == false && !allListData.Contains(newItem))
                {
                    allListData.Add(newItem);
                }
            }

            // Assigning new collections goes through the setters, so AddAllIsEnable and
            // RemoveAllIsEnable follow the new counts.
            AllStereotypeDataSource = new ObservableCollection<MTreeNodeEntity>(allListData);
            SelectedStereotypeDataSource = new ObservableCollection<MTreeNodeEntity>(selectedListData);
        }

        void AddStereotypeData()
        {
            if (_AllSelectedStereotypeData != null)
            {
                // The id is only recorded once, so selecting an item that is already listed does
                // not duplicate it.
                if (!selectedItems.Contains(_AllSelectedStereotypeData.Id))
                {
                    selectedItems.Add(_AllSelectedStereotypeData.Id);
                }
                // The same entity instance is moved, so removing it from the left list by
                // reference finds it.
                SelectedStereotypeDataSource.Add(_AllSelectedStereotypeData);
                AllStereotypeDataSource.Remove(_AllSelectedStereotypeData);
                // The collections were changed in place, so their setters did not run and both
                // "all" flags are recomputed here.
                if (_AllStereotypeDataSource != null && _AllStereotypeDataSource.Count > 0)
                    AddAllIsEnable = true;
                else
                    AddAllIsEnable = false;
                if (_SelectedStereotypeDataSource != null && _SelectedStereotypeDataSource.Count > 0)
                    RemoveAllIsEnable = true;
                else
                    RemoveAllIsEnable = false;

                // Clearing the current item after the move disables Add until the user picks
                // another item.
                AllSelectedStereotypeData = null;
            }
        }

        void RemoveStereotypeData()
        {
            if (_SelectedStereotypeData != null)
            {
                if (selectedItems.Contains(_SelectedStereotypeData.Id))
                {
                    selectedItems.Remove(_SelectedStereotypeData.Id);
                }
                // Moving the entity back puts it at the end of the left list, not at its original
                // position.
                AllStereotypeDataSource.Add(_SelectedStereotypeData);
                SelectedStereotypeDataSource.Remove(_SelectedStereotypeData);
                if (_AllStereotypeDataSource != null && _AllStereotypeDataSource.Count > 0)
                    AddAllIsEnable = true;
                else
                    AddAllIsEnable = false;
                if (_SelectedStereotypeDataSource != null && _SelectedStereotypeDataSource.Count > 0)
                    RemoveAllIsEnable = true;
                else
                    RemoveAllIsEnable = false;

                // Clearing the current item after the move disables Remove until the user picks
                // another item.
                SelectedStereotypeData = null;
            }
        }

        void AddAllStereotypeData()
        {
            // The ids and the entities must be copied before the left collection is replaced on
            // the next lines, otherwise they would be lost.
            selectedItems.AddRange(AllStereotypeDataSource.ToList().Select(o => o.Id));
            SelectedStereotypeDataSource.AddRange(AllStereotypeDataSource);
            // The new empty collection passes through the setter, which sets AddAllIsEnable to
            // false.
            AllStereotypeDataSource = new ObservableCollection<MTreeNodeEntity>();
            if (_AllStereotypeDataSource != null && _AllStereotypeDataSource.Count > 0)
                AddAllIsEnable = true;
            else
                AddAllIsEnable = false;
            if (_SelectedStereotypeDataSource != null && _SelectedStereotypeDataSource.Count > 0)
                RemoveAllIsEnable = true;
            else
                RemoveAllIsEnable = false;
        }

        void RemoveAllStereotypeData()
        {
            // A new empty list is assigned rather than clearing the old one.
            selectedItems = new List<string>();
            // Appends every selected entity to the end of the current left list before the right
            // collection is replaced.
            AllStereotypeDataSource.AddRange(SelectedStereotypeDataSource);
            SelectedStereotypeDataSource = new ObservableCollection<MTreeNodeEntity>();
            if (_AllStereotypeDataSource != null && _AllStereotypeDataSource.Count > 0)
                AddAllIsEnable = true;
            else
                AddAllIsEnable = false;
            if (_SelectedStereotypeDataSource != null && _SelectedStereotypeDataSource.Count > 0)
                RemoveAllIsEnable = true;
            else
                RemoveAllIsEnable = false;
        }
    }
}
