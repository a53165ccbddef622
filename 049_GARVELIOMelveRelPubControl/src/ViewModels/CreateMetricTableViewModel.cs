/*
 * Backs a dialog that creates a metric table: it lists the non-abstract metric suites of the
 * current work as checkable rows grouped by the name of each suite's owner, and keeps the owner
 * node chosen for the new table. InitData fills the header, the default owner and the rows, and
 * the owner can later be replaced through a package-only tree dialog. GetSelectedDataIds must be
 * called to copy the checked rows into SelectDataIds, since checking a row does not update that
 * list by itself.
 */
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using System;
using System.Collections.Generic;
using ReactiveUI;
using GARVELIO.MelveRel.Interface;
using MelveRel.AppFrame.Core;
using DynamicData;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.Extend;
using MelveRel.AppFrame.Core.Extends;
using System.Threading.Tasks;
using GARVELIO.MelveRel.PubControl.Views;
using Avalonia.Threading;

namespace GARVELIO.MelveRel.PubControl.ViewModels
{
    public class CreateMetricTableViewModel : ViewModelBase
    {
        /// <summary>
        /// Id of the node the table will be placed under; exposed read-only and set by
        /// SetDefaultOwnerDataItemName or btn_Owner_ButtonClick.
        /// </summary>
        private string? _TableOwnerDataId;
        public string? TableOwnerDataId
        {
            get => _TableOwnerDataId;
        }

        private List<string>? _SelectDataIds;
        /// <summary>
        /// Created lazily so callers get an empty list rather than null before GetSelectedDataIds
        /// has run.
        /// </summary>
        public List<string> SelectDataIds
        {
            get
            {
                if (_SelectDataIds == null)
                {
                    _SelectDataIds = new List<string>();
                }
                return _SelectDataIds;
            }
        }

        private TitleViewModel titleViewModel = new TitleViewModel();
        public TitleViewModel TitleViewModel
        {
            get => titleViewModel;
            set => this.RaiseAndSetIfChanged(ref titleViewModel, value);
        }

        private DataGridCollectionView _DataGridDataSource;
        public DataGridCollectionView DataGridDataSource
        {
            get => _DataGridDataSource;
            set => this.RaiseAndSetIfChanged(ref _DataGridDataSource, value);
        }

        private string _TableName;
        public string TableName
        {
            get => _TableName;
            set => this.RaiseAndSetIfChanged(ref _TableName, value);
        }

        private string _TableOwnerName;
        public string TableOwnerName
        {
            get => _TableOwnerName;
            set => this.RaiseAndSetIfChanged(ref _TableOwnerName, value);
        }

        /// <summary>
        /// Backing list for the grid rows; ShowMetricSuiteDatas refills it in place and each grid
        /// view is rebuilt around this same list.
        /// </summary>
        private List<MetricSuitEntity> AllMetricEntitys = new List<MetricSuitEntity>();

        public CreateMetricTableViewModel()
        {
            // Wraps the still-empty list so the grid has a source before InitData loads rows.
            _DataGridDataSource = new DataGridCollectionView(AllMetricEntitys);
        }

        private void InitTitle()
        {
            TitleViewModel.Title = "创建度量表";
            TitleViewModel.Description = "选择用于计算模型度量的度量套件，计算结果（即度量）将添加到新创建的度量表中。";
            this.TableName = "度量表";
        }

        /// <summary>
        /// Fills the header, then the owner, then the rows; a null dataItem leaves the owner unset
        /// while rows are still loaded.
        /// </summary>
        public void InitData(DataItem dataItem)
        {
            InitTitle();
            SetDefaultOwnerDataItemName(dataItem);
            ShowMetricSuiteDatas();
        }

        /// <summary>
        /// Replaces SelectDataIds with the ids of checked rows in row order; for example, three
        /// rows with the first and third checked yield two ids.
        /// </summary>
        public void GetSelectedDataIds()
        {
            _SelectDataIds = new List<string>();
            if (AllMetricEntitys.Count > 0)
            {
                foreach (var item in AllMetricEntitys)
                {
                    if (item.IsCheckedEntity)
                    {
                        _SelectDataIds.Add(item.MetricSuitEntityId);
                    }
                }
            }
        }


        private void SetDefaultOwnerDataItemName(DataItem dataItem)
        {
            if (dataItem != null)
            {
                this._TableOwnerDataId = dataItem.Id;
                TableOwnerName = dataItem.Value;
            }
        }

        /// <summary>
        /// If the schema lookup fails, the rows stay as they were. Abstract suites are removed from
        /// the fetched list before rows are built, and exceptions are only written to the console.
        /// </summary>
        private void ShowMetricSuiteDatas()
        {
            try
            {
                if (DataExtends.TryGetDataItemsBySchemas(
                        SingleApp.Instance().CurrentWork
                        , new string[] { CustomizationExtend.ToSchemaId("MetricSuite") }
                        , out var Datas))
                {
                    List<DataItem>? AbDatas = GetAbstratDatas(Datas);
                    if (AbDatas?.Count > 0)
                    {
                        AbDatas.ForEach(o => Datas.Remove(o));
                    }

                    // Clearing first keeps a repeated call from duplicating rows.
                    AllMetricEntitys.Clear();

                    foreach (var item in Datas)
                    {
                        MetricSuitEntity metricSuit = new MetricSuitEntity();
                        metricSuit.MetricSuitEntityId = item.Id;
                        metricSuit.MetricSuitEntityName = item.Value;
                        // The row's group is its owner's Value; when the owner cannot be found,
                        // Group stays null.
                        if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, item.OwnerId, out var parent))
                        {
                            metricSuit.Group = parent.Value;
                        }
                        AllMetricEntitys.Add(metricSuit);
                    }

                    // A new view with a "Group" path grouping is assigned so the grid is notified
                    // and shows the rows under owner headings.
                    DataGridDataSource = new DataGridCollectionView(AllMetricEntitys);
                    DataGridDataSource.GroupDescriptions.Add(new DataGridPathGroupDescription("Group"));
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine("ShowMetricSuiteDatas异常:" + ex.Message);
            }
        }

        /// <summary>
        /// Counts an item as abstract only when it has an isAbstract property whose value parses as
        /// true; bool.TryParse ignores case, so "True" and "true" both count, while a missing or
        /// unparseable value leaves the item in. The list returned is never null despite its
        /// nullable type.
        /// </summary>
        private List<DataItem>? GetAbstratDatas(List<DataItem> dataItems)
        {
            List<DataItem>? AbDatas = new List<DataItem>();
            dataItems.ForEach(o =>
            {
                if (ExtendMethodService.TryGetDataProperty(o, "isAbstract", out var property))
                {
                    if (bool.TryParse(property.Value, out bool isTrue))
                    {
                        if (isTrue)
                        {
                            AbDatas.Add(o);
                        }
                    }
                }
            });
            return AbDatas;
        }

        /// <summary>
        /// Cancelling or an id not found in the current work leaves the owner unchanged; a found
        /// item replaces both the stored id and the shown name.
        /// </summary>
        public async Task btn_Owner_ButtonClick()
        {
            var model = new SingleSelectionViewModel();
            model.IncludeUnspecified = false;
            model.FilterSchemaIds = new List<string> { CustomizationExtend.ToSchemaId("Package") };
            var frm = new Views.ProjectTreeSingleSelectionView(model);
            frm.Title = "选择挂载节点";
            Window? owner = (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
            var id = await frm.ShowDialog<string?>(owner);
            if (id != null)
            {
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, id, out var data))
                {
                    _TableOwnerDataId = id;
                    TableOwnerName = data.Value;
                }
            }
        }

        /// <summary>
        /// Unchecks every row, empties the selection and rebuilds the grouped view over the same
        /// list.
        /// </summary>
        public void btn_ClearAll_Click()
        {
            AllMetricEntitys.ForEach(m => m.IsCheckedEntity = false);
            SelectDataIds.Clear();

            DataGridDataSource = new DataGridCollectionView(AllMetricEntitys);
            DataGridDataSource.GroupDescriptions.Add(new DataGridPathGroupDescription("Group"));
        }
    }

    public class MetricSuitEntity : ViewModelBase
    {
        private string _MetricSuitEntityName;
        public string MetricSuitEntityId { get; set; }
        public string MetricSuitEntityName
        {
            get => _MetricSuitEntityName;
            set => this.RaiseAndSetIfChanged(ref _MetricSuitEntityName, value);
        }

        private bool _IsCheckedEntity;
        public bool IsCheckedEntity
        {
            get => _IsCheckedEntity;
            set => this.RaiseAndSetIfChanged(ref _IsCheckedEntity, value);
        }

        /// <summary>
        /// Plain property read by the path grouping; setting it raises no change notification.
        /// </summary>
        public string Group { get; set; }
    }
}
