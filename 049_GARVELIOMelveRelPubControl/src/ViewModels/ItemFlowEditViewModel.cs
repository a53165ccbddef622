/*
 * Backs the dialog that creates an item flow between the two ends of a data item. After
 * construction, the caller runs one InitData overload. Each fills the title area and adds two
 * direction choices built from the endpoint names of AttachedData. The conveyed command opens a
 * multi-select project-tree dialog filtered by schema. The chosen ids are stored joined by
 * semicolons in ConveyedInformation, their values are shown in ConveyedText, and OK is enabled
 * when something was chosen. The selected direction is mirrored into FlowDirection as the value
 * part of the combo item.
 */
using Avalonia.Controls;
using MelveRel.AppFrame.Interface;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Threading.Tasks;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using Avalonia.Threading;
using Avalonia.Controls.ApplicationLifetimes;
using GARVELIO.MelveRel.PubControl.Views;

namespace GARVELIO.MelveRel.PubControl.ViewModels
{
    /// <summary>
    /// 信息流编辑VM
    /// </summary>
    public class ItemFlowEditViewModel : ViewModelBase
    {
        #region Attribute Fields
        /// <summary>
        /// Created in the constructor and filled by InitTitleViewModel.
        /// </summary>
        private TitleViewModel titleViewModel;
        /// <summary>
        /// 信息流方向选择数据源实体
        /// </summary>
        CboItemEntity selectDirection;
        /// <summary>
        /// 信息流类型选择数据源实体
        /// </summary>
        CboItemEntity selectInfoFlow;
        /// <summary>
        /// 传达什么信息显示文本
        /// </summary>
        private string _conveyedText;
        /// <summary>
        /// 确定按钮是否可用
        /// </summary>
        private bool _isEnabledOK;
        #endregion


        #region Public Properties
        /// <summary>
        /// 信息流数据节点的数据
        /// </summary>
        public DataItem AttachedData { get; set; }
        /// <summary>
        /// 信息流源端数据项的Id
        /// </summary>
        public string SourceId { get; private set; }
        /// <summary>
        /// 信息流目的端数据项的Id
        /// </summary>
        public string TargetId { get; private set; }
        /// <summary>
        /// 信息流方向，默认源到目标
        /// </summary>
        public string FlowDirection { get; private set; } = "源到目标";
        /// <summary>
        /// 信息流绑定的定制化项
        /// </summary>
        public CustomizationItem Customization { get; set; }
        /// <summary>
        /// 信息流传输的信息
        /// </summary>
        public string ConveyedInformation { get; set; }
        #endregion


        #region Life Cycle
        public ItemFlowEditViewModel()
        {
            titleViewModel = new TitleViewModel();
            DirectionSource = new ObservableCollection<CboItemEntity>();
            InfoFlowSource = new ObservableCollection<CboItemEntity>();
            ConveyedCommand = ReactiveCommand.CreateFromTask(Conveyed);
        }
        #endregion


        #region Auxiliary Properties
        /// <summary>
        /// 标题区VM
        /// </summary>
        public TitleViewModel TitleViewModel
        {
            get => titleViewModel;
            set => this.RaiseAndSetIfChanged(ref titleViewModel, value);
        }

        /// <summary>
        /// 选择的方向
        /// </summary>
        public CboItemEntity SelectDirection
        {
            get => selectDirection;
            set
            {
                this.RaiseAndSetIfChanged(ref selectDirection, value);
                // FlowDirection receives the item's value, "源到目标" or "目标到源"; clearing the
                // selection sets it to null.
                FlowDirection = value?.Value?.ToString();
            }
        }

        /// <summary>
        /// 方向数据源
        /// </summary>
        public ObservableCollection<CboItemEntity> DirectionSource { get; set; }

        /// <summary>
        /// 选择的信息流类型
        /// </summary>
        public CboItemEntity SelectInfoFlow
        {
            get => selectInfoFlow;
            set => this.RaiseAndSetIfChanged(ref selectInfoFlow, value);
        }

        /// <summary>
        /// 信息流类型数据源
        /// </summary>
        public ObservableCollection<CboItemEntity> InfoFlowSource { get; set; }

        /// <summary>
        /// 选择传达的信息是否可用
        /// </summary>
        public bool IsEnableSelectedConveyedData
        {
            get => _IsEnableSelectedConveyedData;
            set => this.RaiseAndSetIfChanged(ref _IsEnableSelectedConveyedData, value);
        }
        bool _IsEnableSelectedConveyedData = true;

        /// <summary>
        /// 传达什么信息显示文本
        /// </summary>
        public string ConveyedText
        {
            get => _conveyedText;
            set => this.RaiseAndSetIfChanged(ref _conveyedText, value);
        }

        /// <summary>
        /// 确定按钮是否可用
        /// </summary>
        public bool IsEnabledOK
        {
            get => _isEnabledOK;
            set => this.RaiseAndSetIfChanged(ref _isEnabledOK, value);
        }

        /// <summary>
        /// 方向下拉框是否可用
        /// </summary>
        public bool DirectionEnabled
        {
            get => _DirectionEnabled;
            set => this.RaiseAndSetIfChanged(ref _DirectionEnabled, value);
        }
        bool _DirectionEnabled = true;
        /// <summary>
        /// 传达什么信息命令
        /// </summary>
        public ReactiveCommand<Unit, Unit> ConveyedCommand { get; set; }
        #endregion


        #region Work Methods
        /// <summary>
        /// 初始化数据
        /// </summary>
        public void InitData()
        {
            // AttachedData must already be set, because InitDirectionSource reads the flow ends
            // from it.
            InitTitleViewModel();
            InitDirectionSource();
            // Adds one entry each time this overload runs; entries are appended, never replaced.
            InfoFlowSource.Add(new CboItemEntity("新增", ""));
        }

        /// <summary>
        /// 初始化数据
        /// </summary>
        /// <param name="attachedData">信息流数据项</param>
        /// <param name="srcId">信息流的源端Id</param>
        /// <param name="targId">信息流的目的端Id</param>
        /// <param name="customization">自定义的数据项，用于显示标题区信息</param>
        public void InitData(DataItem attachedData, string srcId, string targId, CustomizationItem customization = null)
        {
            Customization = customization;
            // Without a customization the caption is "信息流"; a customization with a null Caption
            // gives an empty caption, so the title becomes just "新的".
            var customCaption = customization != null ? (customization.Caption ?? "") : "信息流";
            InitTitleViewModel(customCaption);
            AttachedData = attachedData;
            // The endpoints are read from attachedData, and the values passed in as srcId and
            // targId are replaced by them.
            ExtendMethodService.GetItemFlowEndsBy(attachedData, out srcId, out targId);
            this.SourceId = srcId;
            this.TargetId = targId;
            var src = ProductTreeServiceProxyer.Instance().GetTreeNodeName(this.SourceId);
            var targ = ProductTreeServiceProxyer.Instance().GetTreeNodeName(this.TargetId);
            // Both entries are appended, so running either InitData overload twice leaves four
            // direction choices.
            DirectionSource.Add(new CboItemEntity($"从 {src} 到 {targ}", "源到目标"));
            DirectionSource.Add(new CboItemEntity($"从 {targ} 到 {src}", "目标到源"));
        }

        /// <summary>
        /// 初始化标题区VM
        /// </summary>
        /// <param name="customCaption"></param>
        private void InitTitleViewModel(string customCaption = "信息流")
        {
            // A caption such as "X" produces the title "新的X" and the same word throughout the
            // description.
            titleViewModel.Title = $"新的{customCaption}";
            titleViewModel.Description = $@"通过指定已传达的项目和方向创建新的{customCaption}。通过检查""将{customCaption}添加到相应的关系""字段，在相关图表中同步此{customCaption}。";
            // A failure while opening the embedded icon resource is only written to the console.
            try
            {
                var assembly = System.Reflection.Assembly.GetExecutingAssembly();
                var imgName = @"Assets.文档生成94.png";
                using (var stream = assembly.GetManifestResourceStream(imgName))
                {
                }
            }
            catch (Exception exc)
            {
                Console.WriteLine("加载弹窗图标异常:" + exc.Message);
            }
        }

        private void InitDirectionSource()
        {
            ExtendMethodService.GetItemFlowEndsBy(AttachedData, out string srcId, out string targId);
            this.SourceId = srcId;
            this.TargetId = targId;

            var src = ProductTreeServiceProxyer.Instance().GetTreeNodeName(this.SourceId);
            var targ = ProductTreeServiceProxyer.Instance().GetTreeNodeName(this.TargetId);
            DirectionSource.Add(new CboItemEntity($"从 {src} 到 {targ}", "源到目标"));
            DirectionSource.Add(new CboItemEntity($"从 {targ} 到 {src}", "目标到源"));
        }

        /// <summary>
        /// 选择信息点击事件
        /// </summary>
        private async Task Conveyed()
        {
            // The item picker's schema filter depends on context. With a customization, it uses
            // the data source type of its "conveyed" schema property, and no filter is assigned
            // here if that property is not found. Without a customization, only Classifier items
            // are offered.
            MultiSelectionViewModel viewModel = new MultiSelectionViewModel();
            if (this.Customization != null)
            {
                SchemaPropertyItem schemaPropertyItem = default;
                if (SchemaExtends.TryGetSchemaPropertyBy(SingleApp.Instance().CurrentWork, this.Customization.Id, "conveyed", out schemaPropertyItem))
                {
                    viewModel.FilterSchemaIds = new List<string>() { schemaPropertyItem.Control.DataSourceType };
                }
            }
            else
            {
                viewModel.FilterSchemaIds = new List<string>() { "Classifier".ToSchemaId() };
            }

            var dlg = new ProjectTreeMultiSelectionView(viewModel);
            dlg.Title = "选择传输信息";
            dlg.Topmost = true;
            // The dialog is owned by the main window under a classic desktop lifetime, and by no
            // window otherwise.
            var classicLifetime = Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;
            Window mainWindow = classicLifetime != null ? classicLifetime.MainWindow : null;
            var result = await dlg.ShowDialog<List<string>>(mainWindow);
            // A null result leaves ConveyedInformation, ConveyedText and IsEnabledOK unchanged.
            if (result != null)
            {
                // Ids ["a", "b"] are stored as "a;b".
                ConveyedInformation = string.Join(";", result);
                var cvText = string.Empty;
                foreach (var cvyd in result)
                {
                    // Ids that do not resolve to a data item are left out of the display text but
                    // stay in ConveyedInformation; values "Speed" and "Torque" give "Speed,Torque"
                    // once the trailing comma is trimmed.
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, cvyd, out DataItem conveyed))
                    {
                        cvText += $"{conveyed.Value},";
                    }
                }
                ConveyedText = cvText.TrimEnd(',');
                // An empty selection gives an empty string and so disables OK.
                IsEnabledOK = !string.IsNullOrEmpty(this.ConveyedInformation);

            }

        }
        #endregion
    }
}
