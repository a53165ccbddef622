/*
 * Collects the source, target, direction and conveyed items needed to create an information-flow
 * style item, each chosen through a project-tree dialog shown over the desktop main window.
 * Picking a source or target stores its id and caption, rebuilds the two direction choices once
 * both ends are set, and rechecks whether OK may be enabled. Picking conveyed items stores their
 * ids and their names. Changing the direction after an earlier pick swaps source and target, so
 * the stored ids follow the chosen direction. InitData should run before the dialogs open, because
 * the stored customization decides their schema filters.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using DynamicData.Kernel;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive;
using System.Threading.Tasks;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.DataService;
using Avalonia.Threading;
using Ursa.Controls;
using MelveRel.AppFrame.UI;

namespace GARVELIO.MelveRel.PubControl.ViewModels
{
    public class CreateItemFlowViewModel : ViewModelBase
    {
        public ReactiveCommand<Unit, Unit> InforSourceSelectCommand { get; set; }
        public ReactiveCommand<Unit, Unit> InforTargetSelectCommand { get; set; }

        /// <summary>
        /// Customization passed to InitData; when it is null the dialogs use the fallbacks coded in
        /// SelectConveryDatas and SelectDataOfFormAsync.
        /// </summary>
        private CustomizationItem customizationItem = null;

        private string _FrmTitle;
        public string FrmTitle
        {
            get => _FrmTitle;
            set => this.RaiseAndSetIfChanged(ref _FrmTitle, value);
        }

        private TitleViewModel titleViewModel = new TitleViewModel();
        public TitleViewModel TitleViewModel
        {
            get => titleViewModel;
            set => this.RaiseAndSetIfChanged(ref titleViewModel, value);
        }

        private string _InformationSourceText;
        public string InformationSourceText
        {
            get => _InformationSourceText;
            set => this.RaiseAndSetIfChanged(ref _InformationSourceText, value);
        }

        private string _InformationTargetText;
        public string InformationTargetText
        {
            get => _InformationTargetText;
            set => this.RaiseAndSetIfChanged(ref _InformationTargetText, value);
        }

        /// <summary>
        /// Value of SelectDirection just before the latest set; null means no direction had been
        /// picked yet, so the first pick sets FlowDirection without swapping the ends.
        /// </summary>
        private GARVELIO.MelveRel.CommonClass.CboItemEntity? OldSelectDirction;
        /// <summary>
        /// Holds the Value of the chosen direction item, one of the two fixed strings built in
        /// SetFlowDirectItems; the initial value matches the first of them.
        /// </summary>
        public string FlowDirection { get; private set; } = "源到目标";

        private ObservableCollection<CboItemEntity> _DirectionSource;
        public ObservableCollection<CboItemEntity> DirectionSource
        {
            get => _DirectionSource;
            set => this.RaiseAndSetIfChanged(ref _DirectionSource, value);
        }

        private GARVELIO.MelveRel.CommonClass.CboItemEntity _SelectDirection;
        public GARVELIO.MelveRel.CommonClass.CboItemEntity SelectDirection
        {
            get => _SelectDirection;
            set
            {
                // Must be captured before RaiseAndSetIfChanged overwrites the field, because
                // OnSelectedDirectionChanged reads it to decide whether to swap.
                OldSelectDirction = _SelectDirection;
                this.RaiseAndSetIfChanged(ref _SelectDirection, value);
                OnSelectedDirectionChanged(value);
            }
        }

        public ReactiveCommand<Unit, Unit> ConveyedSelectCommand { get; set; }
        private string _ConveyedText;
        public string ConveyedText
        {
            get => _ConveyedText;
            set => this.RaiseAndSetIfChanged(ref _ConveyedText, value);
        }

        private ObservableCollection<CboItemEntity> _InfoFlowDataSource;
        /// <summary>
        /// Semicolon-joined ids of the conveyed items; it stays empty until a selection is
        /// confirmed, which keeps OK disabled.
        /// </summary>
        private string conveyedInformation = string.Empty;

        public ObservableCollection<CboItemEntity> InfoFlowDataSource
        {
            get => _InfoFlowDataSource;
            set => this.RaiseAndSetIfChanged(ref _InfoFlowDataSource, value);
        }

        private CboItemEntity _SelectInfoFlow;

        public CboItemEntity SelectInfoFlow
        {
            get => _SelectInfoFlow;
            set => this.RaiseAndSetIfChanged(ref _SelectInfoFlow, value);
        }

        public string ConveyedInformation { get => conveyedInformation; set { conveyedInformation = value; } }

        private bool _IsEnabledOK;
        public bool IsEnabledOK
        {
            get => _IsEnabledOK;
            set => this.RaiseAndSetIfChanged(ref _IsEnabledOK, value);
        }

        public string InformationFlow { get; private set; }
        /// <summary>
        /// Ids of the chosen ends; set only by the selection handlers and by the swap in
        /// ResetSourceTarget.
        /// </summary>
        public string FlowSource { get; private set; }
        public string FlowTarget { get; private set; }
        public bool SelectedBtnEnable = true;

        public CreateItemFlowViewModel()
        {
            InitCommand();
            DirectionSource = new ObservableCollection<CboItemEntity>();
            InfoFlowDataSource = new ObservableCollection<CboItemEntity>();
        }

        #region 数据请求与处理

        /// <summary>
        /// Keeps the customization for later dialogs and, when one is given, titles the window with
        /// its caption; with null the title texts are left as they were.
        /// </summary>
        public void InitData(CustomizationItem customization = null)
        {
            customizationItem = customization;
            if (customization != null)
            {
                InitTitleInfo(customization.Caption);
            }
        }

        /// <summary>
        /// Builds the window title, header title and description by prefixing or embedding the
        /// caption, so every text names the kind of item being created.
        /// </summary>
        private void InitTitleInfo(string caption = "信息流")
        {
            FrmTitle = "创建" + caption;
            TitleViewModel.Title = "新建" + caption;
            TitleViewModel.Description = $"通过指定已传达的项目和方向创建新的{caption}。通过检查\"将{caption}添加到相应的关系\"字段，在相关图表中同步此{caption}。";
        }

        private void InitCommand()
        {
            InforSourceSelectCommand = ReactiveCommand.Create(SelectInfoSourceData);
            InforTargetSelectCommand = ReactiveCommand.Create(SelectInfoTargetData);
            ConveyedSelectCommand = ReactiveCommand.Create(SelectConveryDatas);
        }

        /// <summary>
        /// Runs as async void from the command, so any exception, including one from the dialog, is
        /// caught and only written to the console. Cancelling the dialog keeps the previous source
        /// but still refreshes the direction choices and the OK state.
        /// </summary>
        private async void SelectInfoSourceData()
        {
            try
            {

                var dataItem = await SelectDataOfFormAsync(true);

                if (dataItem != null)
                {
                    FlowSource = dataItem.Id;
                    InformationSourceText = ExtendMethodService.GetCaptionOfNode(dataItem);
                }

                SetFlowDirectItems();

                ResetBtnSure();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Same flow as SelectInfoSourceData, storing the pick as the target end.
        /// </summary>
        private async void SelectInfoTargetData()
        {
            try
            {
                var dataItem = await SelectDataOfFormAsync(false);

                if (dataItem != null)
                {
                    FlowTarget = dataItem.Id;
                    InformationTargetText = ExtendMethodService.GetCaptionOfNode(dataItem);
                }

                SetFlowDirectItems();

                ResetBtnSure();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Filters the multi-select tree by the data source type of the customization's "conveyed"
        /// property when it exists; with no customization the Classifier schema is used, and with a
        /// customization lacking that property no filter is set.
        /// </summary>
        private async void SelectConveryDatas()
        {
            try
            {

                var model = new MultiSelectionViewModel();
                if (customizationItem != null)
                {
                    if (SchemaExtends.TryGetSchemaPropertyBy(SingleApp.Instance().CurrentWork, customizationItem.Id, "conveyed", out var customProperty1))
                    {
                        model.FilterSchemaIds = new List<string> { customProperty1.Control.DataSourceType };
                    }
                }
                else
                {
                    model.FilterSchemaIds = new List<string> { CustomizationExtend.ToSchemaId("Classifier") };
                }


                var frm = new Views.ProjectTreeMultiSelectionView(model);
                frm.Title = "选择传输信息";
                Window? owner = (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
                var ids = await frm.ShowDialog<List<string>?>(owner);

                // A null result means the dialog was cancelled, so the earlier conveyed selection
                // stays untouched.
                if (ids != null)
                {
                    // For example, ids "a" and "b" give "a;b".
                    ConveyedInformation = string.Join(";", ids);
                    string newText = string.Empty;

                    // An id whose item cannot be found still counts in ConveyedInformation but
                    // adds no name; each found value is followed by a comma, so names "X" and "Y"
                    // give "X,Y,".
                    foreach (var data in ids)
                    {
                        if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, data, out var dataItem))
                        {
                            newText += dataItem.Value + ",";
                        }
                        ConveyedText = newText;
                        // The OK state is re-evaluated for each id in turn.
                        ResetBtnSure();
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Returns the DataItem picked for either end, or null when the dialog is cancelled or the
        /// id is not found in the current work. The Package filter applies only when the
        /// customization defines the informationSource or informationTarget property; otherwise no
        /// schema filter is set. Profile elements and the filter toggle are hidden in both cases.
        /// </summary>
        private async Task<DataItem?> SelectDataOfFormAsync(bool isSource = true)
        {
            DataItem? dataItem = null;
            var custom = isSource ? "informationSource" : "informationTarget";
            var model = new SingleSelectionViewModel();
            if (customizationItem != null && SchemaExtends.TryGetSchemaPropertyBy(SingleApp.Instance().CurrentWork, customizationItem.Id, custom, out var customProperty))
            {
                model.FilterSchemaIds = new List<string> { CustomizationExtend.ToSchemaId("Package") };
            }
            model.IncludeSysMLProfile = false;
            model.ApplyFilterVisible = false;
            var frm = new Views.ProjectTreeSingleSelectionView(model);
            frm.Title = isSource ? "请选择信息源" : "请选择信息目标";
            Window? owner = (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
            var id = await frm.ShowDialog<string?>(owner);
            if (id != null)
            {
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, id, out var data))
                {
                    dataItem = data;
                }
            }

            return dataItem;
        }

        #endregion



        /// <summary>
        /// A null entity is ignored, leaving FlowDirection as it was. When a previous direction
        /// existed, each set swaps the ends, so switching between the two items flips which id is
        /// the source.
        /// </summary>
        private void OnSelectedDirectionChanged(CboItemEntity? entity)
        {
            if (entity != null)
            {
                FlowDirection = entity.Value.ToString();
                if (OldSelectDirction != null)
                {
                    ResetSourceTarget();
                }
            }
        }

        /// <summary>
        /// Needs both ends; until then DirectionSource keeps its previous items. The labels show
        /// tree-node names in both orders, while the item values stay the fixed direction strings
        /// that OnSelectedDirectionChanged copies into FlowDirection. A new collection is assigned
        /// rather than edited in place so the binding receives a change notification.
        /// </summary>
        private void SetFlowDirectItems()
        {
            if (!string.IsNullOrEmpty(FlowSource) && !string.IsNullOrEmpty(FlowTarget))
            {
                string sourceText = ProductTreeServiceProxyer.Instance().GetTreeNodeName(FlowSource);
                string targetText = ProductTreeServiceProxyer.Instance().GetTreeNodeName(FlowTarget);
                List<CboItemEntity> newEntities = new List<CboItemEntity>();
                newEntities.Add(new CboItemEntity($"从 {sourceText} 到 {targetText}", "源到目标"));
                newEntities.Add(new CboItemEntity($"从 {targetText} 到 {sourceText}", "目标到源"));
                DirectionSource = new ObservableCollection<CboItemEntity>(newEntities);
            }
        }

        /// <summary>
        /// OK is enabled only when conveyed ids, target and source are all non-empty; for example,
        /// with source and target chosen but no conveyed items it stays false.
        /// </summary>
        private void ResetBtnSure()
        {
            if (string.IsNullOrEmpty(ConveyedInformation) || string.IsNullOrEmpty(FlowTarget) || string.IsNullOrEmpty(FlowSource))
            {
                IsEnabledOK = false;
            }
            else
            {
                IsEnabledOK = true;
            }
        }

        /// <summary>
        /// Swaps captions and ids together so the shown text keeps matching the stored ids. It runs
        /// when at least one end is set, so a lone source moves to the target and the source
        /// becomes empty.
        /// </summary>
        private void ResetSourceTarget()
        {
            if (!string.IsNullOrEmpty(FlowSource) || !string.IsNullOrEmpty(FlowTarget))
            {
                var infoTarget = InformationTargetText;
                var infoSource = InformationSourceText;
                InformationSourceText = infoTarget;
                InformationTargetText = infoSource;

                var oldTarget = FlowTarget;
                var oldSource = FlowSource;
                FlowSource = oldTarget;
                FlowTarget = oldSource;
            }
        }
    }
}
