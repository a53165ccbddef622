/*
 * Backs a two-list picker. A SingleSelectionViewModel supplies the source tree and the entity the
 * user has highlighted, and this class keeps the chosen entities in SelectedDataSource. Filter
 * settings and MainData set here are forwarded to the inner view model, so assign them before
 * LoadData. Callers set SelectedDataIds, call LoadData to turn those ids into cached tree entries,
 * let the four commands add or remove entries, then read SelectedDataIds again to get the chosen
 * DataIds. Each change to the list ends in ResetUI, which keeps the remove-all flag and the count
 * title in step.
 */
using MelveRel.AppFrame.Interface;
using DynamicData;
using ReactiveUI;
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using System.Reactive;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface;

namespace GARVELIO.MelveRel.PubControl.ViewModels
{
    public class MultiSelectionViewModel : ViewModelBase
    {
        #region Fields

        private List<string> filterSchemaIds;
        /// <summary>
        /// Holds the ids given by the setter until LoadData resolves them; after that the same list
        /// object is reused as the output buffer of the SelectedDataIds getter.
        /// </summary>
        private List<string> selectedDataIds;
        private ObservableCollection<MTreeNodeEntity> selectedDataSource;
        private MTreeNodeEntity removeEntity;
        /// <summary>
        /// Backing flags for the IsAllow properties; each one is the can-execute source of the
        /// matching command built in the constructor.
        /// </summary>
        private bool isAdd = false;
        private bool isRemove = false;
        private bool isAddAll = false;
        private bool isRemoveAll = false;
        #endregion
        #region Props
        public SingleSelectionViewModel SingleSelectionVM { get; private set; }
        #endregion

        #region Props
        /// <summary>
        /// Setting this also pushes the list into SingleSelectionVM, which the constructor creates,
        /// so the property can be set right after construction.
        /// </summary>
        public List<string> FilterSchemaIds { get => filterSchemaIds; set { filterSchemaIds = value; SingleSelectionVM.FilterSchemaIds = value; } }
        public List<string> ExceptDatas { get => SingleSelectionVM.ExceptDatas; set => SingleSelectionVM.ExceptDatas = value; }
        /// <summary>
        /// The getter rebuilds the list from SelectedDataSource, in list order, on every read. It
        /// clears and refills one list object, so a list assigned through the setter is emptied by
        /// the first read, and a list returned earlier changes on the next read. Read it only after
        /// LoadData, or ids that were set but not yet loaded are lost.
        /// </summary>
        public List<string> SelectedDataIds
        {
            get
            {
                if (selectedDataIds == null)
                {
                    selectedDataIds = new List<string>();
                }
                selectedDataIds.Clear();
                foreach (var item in selectedDataSource)
                {
                    selectedDataIds.Add(item.DataId);
                }
                return selectedDataIds;
            }
            set
            {
                selectedDataIds = value;
            }
        }
        public List<FilterRuleEntity> FilterRules { get => SingleSelectionVM.FilterRules; set => SingleSelectionVM.FilterRules = value; }
        public string PropertyKey { get => SingleSelectionVM.PropertyKey; set => SingleSelectionVM.PropertyKey = value; }
        public DataItem MainData { get => SingleSelectionVM.MainData; set => SingleSelectionVM.MainData = value; }
        public ObservableCollection<MTreeNodeEntity> SelectedDataSource { get => selectedDataSource; set => this.RaiseAndSetIfChanged(ref selectedDataSource, value); }
        /// <summary>
        /// Selecting an entry in the chosen list enables RemoveCommand, and clearing that selection
        /// disables it.
        /// </summary>
        public MTreeNodeEntity RemoveEntity { get => removeEntity; set { this.RaiseAndSetIfChanged(ref removeEntity, value); IsAllowRemove = removeEntity != null; } }
        // 选择结果的标题
        private string resultTitle = "已选择元素：0";
        public string ResultTitle { get => resultTitle; set => this.RaiseAndSetIfChanged(ref resultTitle, value); }
        public bool IsAllowAdd { get => isAdd; set => this.RaiseAndSetIfChanged(ref isAdd, value); }
        public bool IsAllowRemove { get => isRemove; set => this.RaiseAndSetIfChanged(ref isRemove, value); }
        public bool IsAllowAddAll { get => isAddAll; set => this.RaiseAndSetIfChanged(ref isAddAll, value); }
        public bool IsAllowRemoveAll { get => isRemoveAll; set => this.RaiseAndSetIfChanged(ref isRemoveAll, value); }

        #endregion

        // 绑定Command
        #region Command
        public ReactiveCommand<Unit, Unit> AddCommand { get; set; }
        public ReactiveCommand<Unit, Unit> RemoveCommand { get; set; }
        public ReactiveCommand<Unit, Unit> AddAllCommand { get; set; }
        public ReactiveCommand<Unit, Unit> RemoveAllCommand { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// The inner view model is created first because the forwarding properties and the
        /// selection handler depend on it. Each command takes the observable of its IsAllow flag as
        /// its can-execute, so the commands enable and disable as those flags change.
        /// </summary>
        public MultiSelectionViewModel()
        {
            this.SingleSelectionVM = new SingleSelectionViewModel();
            SingleSelectionVM.VerifiedSelectionChanged += SingleSelectionVM_SelectionChanged;
            SelectedDataSource = new ObservableCollection<MTreeNodeEntity>();
            AddCommand = ReactiveCommand.Create(() => AddItem(), this.WhenAnyValue(x => x.IsAllowAdd));
            RemoveCommand = ReactiveCommand.Create(() => RemoveItem(), this.WhenAnyValue(x => x.IsAllowRemove));
            AddAllCommand = ReactiveCommand.Create(() => AddAllItem(), this.WhenAnyValue(x => x.IsAllowAddAll));
            RemoveAllCommand = ReactiveCommand.Create(() => RemoveAllItem(), this.WhenAnyValue(x => x.IsAllowRemoveAll));
        }
        /// <summary>
        /// Runs when the inner view model reports a verified selection change. Add-all is turned on
        /// once any entity is highlighted and is not turned off here. Add is enabled only when the
        /// new entity is non-null and Contains does not find it in the chosen list, while AddItem
        /// itself checks for duplicates by DataId.
        /// </summary>
        private void SingleSelectionVM_SelectionChanged(MTreeNodeEntity obj)
        {
            if (SingleSelectionVM.SelectedEntity != null)
            {
                IsAllowAddAll = true;
            }
            if (obj != null && !SelectedDataSource.Contains(obj))
            {
                IsAllowAdd = true;
                return;
            }
            IsAllowAdd = false;
        }
        /// <summary>
        /// 加载数据
        /// </summary>
        public void LoadData()
        {
            SingleSelectionVM.LoadData();
            LoadDataTreeListSelectedData();
        }

        /// <summary>
        /// 通过已选择的数据id，填充SelectedDataSource数据
        /// </summary>
        private void LoadDataTreeListSelectedData()
        {
            // Reads the field rather than the getter, which would replace the stored ids with the
            // current list. Empty ids and ids with no match in the shared tree-list cache are
            // skipped, a repeated id adds the same entity again, and SelectedDataSource is not
            // cleared first. Example: ids {"a", "", "b"} with only "a" cached add one entry and
            // set the title count to 1.
            if (selectedDataIds != null)
            {
                foreach (var item in selectedDataIds?.Where(o => !string.IsNullOrEmpty(o)).ToList())
                {
                    var data = TreeListDataCacheService.Instance().TreeListAllDataSource.Find(o => o.DataId == item);
                    if (data != null)
                    {
                        SelectedDataSource.Add(data);
                        IsAllowRemoveAll = SelectedDataSource.Count > 0;
                        ResultTitle = $"已选择元素：{SelectedDataSource.Count}";
                    }
                }
            }
        }

        /// <summary>
        /// 添加元素
        /// </summary>
        private void AddItem()
        {
            // 添加时做一个判断，当前已选择的Id是否存在重复。不重复添加
            if (SingleSelectionVM?.SelectedEntity != null && SelectedDataSource?.FirstOrDefault(a => (a?.DataId == SingleSelectionVM.SelectedEntity.DataId)) == null)
            {
                // Adds the highlighted entity only when no chosen entry has the same DataId;
                // IsAllowAdd keeps its current value.
                SelectedDataSource.Add(SingleSelectionVM.SelectedEntity);
                ResetUI();
            }
        }
        /// <summary>
        /// 删除元素
        /// </summary>
        private void RemoveItem()
        {
            // The entry is removed by equality from the list. ResetUI then lowers the count and
            // disables remove-all when the list becomes empty.
            if (RemoveEntity != null)
            {
                SelectedDataSource.Remove(RemoveEntity);
                ResetUI();
            }
        }
        /// <summary>
        /// 添加当前选择树节点以及下面的数据元素
        /// </summary>
        private void AddAllItem()
        {
            // 添加时做一个判断，当前已选择的Id是否存在重复。不重复添加
            if (SingleSelectionVM.SelectedEntity != null)
            {
                // Takes the highlighted node and its matching descendants as the inner view model
                // computes them, then appends only those whose DataId is not already chosen. The
                // filter compares against the list as it was before the append, so duplicates
                // inside addData itself pass through. Example: chosen {A} and addData {A, B, C}
                // add B and C, and the title becomes 3.
                var addData = SingleSelectionVM.GetAllMatchingSubElements();
                if (addData.Count > 0)
                {
                    selectedDataSource.AddRange(addData.FindAll(a => SelectedDataSource?.FirstOrDefault(o => (o?.DataId == a.DataId)) == null));
                    ResetUI();
                }
            }
        }
        /// <summary>
        /// 删除所有元素
        /// </summary>
        private void RemoveAllItem()
        {
            // Clearing sets the title count to 0 and disables remove-all through ResetUI;
            // IsAllowRemove still follows RemoveEntity.
            SelectedDataSource.Clear();
            ResetUI();
        }
        /// <summary>
        /// Called after every change to the chosen list so that the remove-all flag and the title
        /// count match SelectedDataSource.Count.
        /// </summary>
        private void ResetUI()
        {
            IsAllowRemoveAll = SelectedDataSource.Count > 0;
            ResultTitle = $"已选择元素：{SelectedDataSource.Count}";
        }
        #endregion
    }
}
