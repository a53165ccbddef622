/*
 * Builds a grouped, searchable menu of the diagram kinds that can be created under the element in
 * MainData, and creates the diagram the user picks. InitToolBar must run after MainData is set. It
 * asks the customization access service for the creatable diagrams, orders their groups by
 * diagramOrder, and fills both the full and the shown group collections. It then lets SetIsGeneral
 * decide whether creation goes straight through the diagram data-creation service or through a
 * CreateSpecialDiagramView dialog. Setting SearchText rebuilds FilterGroups from the full list and
 * selects the first match, while SelectItemId and CreateDiagram each wrap creation in one command
 * transaction.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Threading;
using System.Threading.Tasks;
using GARVELIO.MelveRel.Command.WholeCommand;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.Language;
using GARVELIO.MelveRel.PubControl.ViewModels;
using GARVELIO.MelveRel.PubControl.Views;
using GARVELIO.MelveRel.UI.Views;
using DialogResult = Ursa.Controls.DialogResult;

namespace GARVELIO.MelveRel.UI.ViewModels
{
    public class SpecialDiagramMenuViewModel : ViewModelBase
    {
        /// <summary>
        /// True means diagrams are created directly under MainData; SetIsGeneral sets it false when
        /// MainData's schema derives from CallBehaviorAction, which sends creation through the
        /// CreateSpecialDiagramView dialog instead.
        /// </summary>
        private bool isGeneral = true;

        /// <summary>
        /// Groups currently shown. It starts empty so a binding sees a collection before
        /// InitToolBar runs; InitToolBar writes this field directly, so that write raises no change
        /// notification.
        /// </summary>
        private ObservableCollection<ToolBarGroupExt> filterGroups = [];

        /// <summary>
        /// Full, unfiltered group list built by InitToolBar; ApplySearchFilter reads it on every
        /// pass, so it must be filled before SearchText is set.
        /// </summary>
        private ObservableCollection<ToolBarGroupExt> toolBarGroups;

        private CancellationTokenSource searchCancelTokenSource;

        private string searchText;

        public string SearchText
        {
            get => searchText;
            // The setter raises no change notification of its own; ApplySearchFilter contains no
            // await, so its returned task has already finished by the time the setter returns.
            set
            {
                searchText = value;
                ApplySearchFilter();
            }
        }
        /// <summary>
        /// 拖动开始命令
        /// </summary>
        public ReactiveCommand<object, object> StartDragCommand { get; }

        bool _isDragging;
        /// <summary>
        /// 是否正在拖动
        /// </summary>
        public bool IsDragging
        {
            get => _isDragging;
            set => this.RaiseAndSetIfChanged(ref _isDragging, value);
        }
        public SpecialDiagramMenuViewModel()
        {
            // The command only raises IsDragging and always returns null; nothing in this class
            // sets IsDragging back to false.
            StartDragCommand = ReactiveCommand.CreateFromTask<object, object>(async o =>
            {
                IsDragging = true;
                return null;
            });
        }
        /// <summary>
        /// Owner element for new diagrams; InitToolBar, SetIsGeneral and both creation paths read
        /// its Id or SchemaId, so it has to be set first.
        /// </summary>
        public DataItem MainData { get; set; }

        /// <summary>
        /// After direct creation, a value of 1 puts the new tree node into edit state through
        /// ResetTreeNodeStatus; any other value calls FixPositionTreeNode on it instead.
        /// </summary>
        public int InvokeSource { get; set; }

        string title;
        public string Title
        {
            get => title;
            set
            {
                this.RaiseAndSetIfChanged(ref title, value);
            }
        }
        /// <summary>
        /// Sort key for group names in InitToolBar: a name's index in this array is its rank, so
        /// the entry at index 0 comes first, and any name not listed gets int.MaxValue and falls
        /// after all listed ones.
        /// </summary>
        public readonly string[] diagramOrder = [
 "UAF AV图",
 "UAF CV图",
 "UAF OV图",
 "UAF SV图",
 "UAF SvcV图",
 "UAF DIV图",
 "UAF PV图",
 "UAF StdV图",
 "UAF战略图",
 "UAF运行图",
 "UAF服务图",
 "UAF人员图",
 "UAF资源图",
 "UAF安防图",
 "UAF项目图",
 "UAF标准图",
 "UAF实际资源图",
 "UAF字典图",
 "UAF概要和概览图",
 "UAF架构管理图",
 "UAF信息图",
 "UAF参数图",
 "UAF分析图",
 "UAF其他图",
 "SysML图",
 "UML图",
 "分析图",
 "其他图",
 "概念建模图",
 "SysML关系图",
 "需求图",
        ];

        /// <summary>
        /// The private setter raises change notification, so when ApplySearchFilter replaces the
        /// collection the bound view is updated.
        /// </summary>
        public ObservableCollection<ToolBarGroupExt> FilterGroups
        {
            get => filterGroups;
            private set => this.RaiseAndSetIfChanged(ref filterGroups, value);
        }

        public string SelectItemId
        {
            // Write-only: every assignment tries to create a diagram, and an id that does not
            // resolve to a custom diagram does nothing and opens no transaction.
            set
            {
                // Setting this property creates the diagram just like CreateDiagram; on the dialog
                // path the transaction ends once the dialog has closed.
                if (SingleApp.Instance().CurrentWork.TryGetCustomDiagram(value, out MetaDiagram metaDiagram))
                {
                    // The transaction opens before the branch, and each path ends it once: the
                    // direct path below, and the dialog path in its continuation.
                    WholeCommandService.Instance().BeginTransactionCommandSet($"创建{metaDiagram.Caption}");
                    if (isGeneral)
                    {
                        // A null result skips the tree-node adjustment, but the transaction is
                        // still ended below.
                        DataItem result = DataCreationService.GetService<IDiagramingDataCreation>(metaDiagram.Id).CreateNew(MainData.Id);
                        //自动调整节点
                        if (result != null)
                        {
                            if (InvokeSource == 1)
                            {
                                ProductTreeServiceProxyer.Instance().ResetTreeNodeStatus(result, TreeNodeStatus.Edit);
                            }
                            else
                            {
                                ProductTreeServiceProxyer.Instance().FixPositionTreeNode(result.Id);
                            }
                        }
                    }
                    else
                    {
                        CreateSpecialDiagramView view = new CreateSpecialDiagramView();
                        CreateSpecialDiagramViewModel viewModel = new CreateSpecialDiagramViewModel() { MainData = MainData };
                        viewModel.InitData(metaDiagram);
                        view.DataContext = viewModel;
                        // ShowDialog returns without waiting; the continuation runs on the
                        // caller's synchronization context whatever the dialog result is, and the
                        // return below keeps the transaction from ending while the dialog is still
                        // open.
                        view.ShowDialog<DialogResult>((Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow)
                            .ContinueWith(_ => WholeCommandService.Instance().EndTransactionCommandSet(), TaskScheduler.FromCurrentSynchronizationContext());
                        // Unlike CreateDiagram, this path neither changes OpenTabType nor offers
                        // the activity parameter selection.
                        return;
                    }
                    WholeCommandService.Instance().EndTransactionCommandSet();
                }
            }
        }

        ToolBarButtonExt _selectedItem; 
        public ToolBarButtonExt SelectItem
        {
            get
            {
                return _selectedItem;
            }
            set
            {
                // Keeps a single highlighted button: the previous one is cleared before the new
                // one is marked, and assigning null only clears. The property raises no change
                // notification.
                if (_selectedItem != null)
                {
                    _selectedItem.IsSelected = false;
                }
                _selectedItem = value;
                if (_selectedItem != null)
                {
                    _selectedItem.IsSelected = true;
                }
            }
        }

        public void InitToolBar()
        {
            // Groups are rebuilt from scratch on every call, so earlier search results and
            // selection are discarded.
            List<ToolBarGroupExt> groups = new List<ToolBarGroupExt>();
            if (MainData != null)
            {
                Title = "新建视图";
                //获取创建图
                Dictionary<string, List<MetaDiagram>> diagramings = GetCreateDiagramings();
                int index = 0;
                if (diagramings.Count > 0)
                {
                    // OrderBy is stable, so groups missing from diagramOrder keep the dictionary's
                    // enumeration order among themselves.
                    foreach (string diagramingType in diagramings.Keys.ToList()
                        .OrderBy(o =>
                        {
                            int index = 0;
                            index = Array.IndexOf(diagramOrder, o);
                            if (index != -1)
                            {
                                return index;
                            }
                            return int.MaxValue;
                        }))
                    {
                        ToolBarGroup tool = new ToolBarGroup
                        {
                            Name = diagramingType.ToLanguageString()
                        };
                        // groups.Count is the number of groups already added, so the first three
                        // groups (counts 0, 1 and 2) start expanded and all later ones start
                        // collapsed.
                        if (groups.Count <= 2)
                        {
                            tool.IsExpanded = true;
                        }
                        else
                        {
                            tool.IsExpanded = false;
                        }
                        if (diagramings.TryGetValue(diagramingType, out List<MetaDiagram> metaDiagrams))
                        {
                            // Sorts the list in place, so the order also changes in the list held
                            // by the dictionary returned from GetCreateDiagramings.
                            metaDiagrams.Sort(new MetaDiagramCompare());
                            List<ToolBarButton> result = [];
                            foreach (MetaDiagram diagram in metaDiagrams)
                            {
                                ToolBarButton item = new ToolBarButton();
                                item.Name = diagram.Caption;
                                item.Id = diagram.Id;
                                // The icon is looked up by the diagram id, the same value as the
                                // button Id.
                                item.Icon = diagram.Id;
                                result.Add(item);
                            }
                            if (result.Count > 0)
                            {
                                // Appends to any buttons the group already holds instead of
                                // replacing them.
                                List<ToolBarButton> elements = tool.ToolBarButtons == null ? [] : tool.ToolBarButtons.ToList();
                                elements.AddRange(result.ToArray());
                                tool.ToolBarButtons = elements;
                            }
                            // A group is added even when it has no buttons.
                            groups.Add(new ToolBarGroupExt(tool));
                            index++;
                        }
                    }
                }
            }
            if (groups != null)
            {
                // Both collections start with the same group objects; only a search later gives
                // FilterGroups its own copies.
                toolBarGroups = new ObservableCollection<ToolBarGroupExt>(groups);
                filterGroups = new ObservableCollection<ToolBarGroupExt>(toolBarGroups);
            }
            // Recomputed at the end of every build so that the creation mode follows the current
            // MainData.
            SetIsGeneral();
        }
        /// <summary>
        /// 创建图
        /// </summary>
        /// <param name="selectItemId"></param>
        public async void CreateDiagram(string selectItemId)
        {
            //创建图
            if (SingleApp.Instance().CurrentWork.TryGetCustomDiagram(selectItemId, out MetaDiagram metaDiagram))
            {
                // This transaction stays open across both awaited dialogs below and ends only at
                // the close of this branch.
                WholeCommandService.Instance().BeginTransactionCommandSet($"创建{metaDiagram.Caption}");
                // Tab handling is switched to None while creating and set to Diagram afterwards;
                // both assignments happen only when the id resolves to a custom diagram.
                TabBackForwardService.Instance().OpenTabType = OpenTabType.None;
                if (isGeneral)
                {
                    DataItem result = DataCreationService.GetService<IDiagramingDataCreation>(metaDiagram.Id).CreateNew(MainData.Id);
                    //自动调整节点
                    if (result != null)
                    {
                        if (InvokeSource == 1)
                        {
                            ProductTreeServiceProxyer.Instance().ResetTreeNodeStatus(result, TreeNodeStatus.Edit);
                        }
                        else

                        {
                            ProductTreeServiceProxyer.Instance().FixPositionTreeNode(result.Id);
                        }
                    }
                }
                else
                {
                    CreateSpecialDiagramView view = new CreateSpecialDiagramView();
                    CreateSpecialDiagramViewModel viewModel = new CreateSpecialDiagramViewModel() { MainData = MainData};
                    viewModel.InitData(metaDiagram);
                    view.DataContext = viewModel;
                    // Only an OK result moves on to the parameter step; any other result goes
                    // straight to the closing steps.
                    if (await view.ShowDialog<DialogResult>((Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow) == DialogResult.OK)
                    {
                        // Only for an Activity diagram with a created element: collects the
                        // children of the new element's owner whose schema derives from
                        // ActivityParameterNode.
                        if(viewModel.NewElement != null && metaDiagram.BaseType == UMLDiagramType.Activity)
                        {
                            var parameters = new List<DataItem>();
                            if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(viewModel.NewElement.OwnerId,out var dataitems))
                            {
                                foreach(var item in dataitems)
                                {
                                    if (item.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ActivityParameterNode"), false))
                                    {
                                        parameters.Add(item);
                                    }
                                }
                            }
                            if(parameters.Count > 0)
                            {
                                // Every found parameter starts preselected, so accepting the
                                // dialog unchanged shows them all.
                                var selectViewModel = new SelectAndCreateViewModel() { 
                                    FormText = "选择参数" ,
                                    Datasource = parameters,
                                    SelectedDataIds = parameters.Select(o=>o.Id).ToList()
                                };
                                var frm = new SelectAndCreateView(selectViewModel);
                                var ids = new List<string>();
                                // The dialog is posted to the UI thread, and MainLoop then runs a
                                // nested dispatcher loop that blocks this method until the
                                // continuation cancels the token after the dialog closes, whatever
                                // its result; ids is filled only on OK.
                                using (var source = new CancellationTokenSource())
                                {
                                    // When called off the UI thread the whole block is skipped,
                                    // ids stays empty and no parameters are displayed.
                                    if (Avalonia.Threading.Dispatcher.UIThread.CheckAccess())
                                    {
                                        Avalonia.Threading.Dispatcher.UIThread.Post(() =>
                                        {
                                            frm.ShowDialog<DialogResult>((Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow).ContinueWith(t =>
                                            {
                                                if (t.Result == DialogResult.OK)
                                                {
                                                    ids = selectViewModel.Result.Select(o => o.Key).ToList();
                                                }
                                                source.Cancel();
                                            });
                                        });
                                        Avalonia.Threading.Dispatcher.UIThread.MainLoop(source.Token);
                                    }
                                }
                                // Each chosen id becomes a valid, checked entry, and the list is
                                // shown on the new diagram's canvas if a canvas for it is found.
                                if(ids.Count > 0)
                                {
                                    var elements = new List<NestedStructureEntity>();
                                    foreach(var id in ids)
                                    {
                                        elements.Add(new NestedStructureEntity() { IsValid = true,Checked = true, Entity = id});
                                    }
                                    GlobalInterfaceController.Instance().MainViewOperate.FindCanvasFormBy(viewModel.NewElement.Id)?.DisplayElements(elements);
                                }
                            }
                        }
                    }
                }
                TabBackForwardService.Instance().OpenTabType = OpenTabType.Diagram;
                WholeCommandService.Instance().EndTransactionCommandSet();
            }
        }
        /// <summary>
        /// 获取可以创建图的图元
        /// </summary>
        /// <returns></returns>
        private Dictionary<string, List<MetaDiagram>> GetCreateDiagramings()
        {
            // Returns null when the customization access service cannot be obtained.
            if (DataAccessService.GetProxy().GetService<ICustomizationAccess>(out ICustomizationAccess access))
            {
                // For a CallBehaviorAction owner, the candidates are those a Package may create,
                // and each group is then narrowed to Activity, SequenceDiagram and StateMachine
                // base types; groups emptied this way stay as keys and show up as empty menu
                // groups.
                if (MainData.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("CallBehaviorAction"), false))
                {
                    Dictionary<string, List<MetaDiagram>> diagramings = access.GetAllCreateDiagramings(CustomizationExtend.ToSchemaId("Package"));
                    foreach (var kv in diagramings)
                    {
                        kv.Value.RemoveAll(o => o.BaseType !=UMLDiagramType.Activity 
                        && o.BaseType != UMLDiagramType.SequenceDiagram 
                        && o.BaseType != UMLDiagramType.StateMachine);
                    }
                    return diagramings;
                }
                else
                {
                    string id = MainData.SchemaId;
                    // For a TestCase, the id of the customization item found for the element's
                    // stereotype replaces the schema id, so the list follows the stereotype; if
                    // either lookup fails, the schema id is used.
                    if (id.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("TestCase"), false))
                    {
                        if(SingleApp.Instance().CurrentWork.TryGetActualMetaClassAndStereotype(MainData.Id,out var _, out var stereotype, out _)
                            && SingleApp.Instance().CurrentWork.TryGetCustomizationItemBy(stereotype,out var customizationItem))
                        {
                            id = customizationItem.Id;
                        }
                    }
                    return access.GetAllCreateDiagramings(id);
                }
            }
            return null;
        }

        /// <summary>
        /// 过滤一级菜单
        /// </summary>
        /// <returns></returns>
        private async Task ApplySearchFilter()
        {
            List<ToolBarGroupExt> results = new List<ToolBarGroupExt>();
            foreach (ToolBarGroupExt b in this.toolBarGroups)
            {
                // With text present, each group is rebuilt as an expanded copy holding only
                // buttons whose names contain the text case-insensitively, so "act" matches
                // "Activity", and groups left with no buttons are dropped; with null or empty text
                // the original groups pass through unchanged.
                if (!string.IsNullOrEmpty(searchText))
                {
                    ToolBarGroupExt tool = new ToolBarGroupExt(new ToolBarGroup
                    {
                        Name = b.Name,
                        Icon = b.Icon,
                        Id = b.Id,
                        IsExpanded = true,
                        ToolBarButtons = b.ToolBarButtonExts.Where(btn => btn.Btn.Name.Contains(searchText, StringComparison.OrdinalIgnoreCase))
                        .Select(btn => btn.Btn).ToList(),

                    });
                    if (tool.ToolBarButtonExts.Count > 0)
                    {
                        results.Add(tool);
                    }
                }
                else
                {
                    results.Add(b);
                }
            }
            FilterGroups = new ObservableCollection<ToolBarGroupExt>(results);
            // Selects the first button of the first shown group, and the SelectItem setter clears
            // the old highlight; an empty result sets SelectItem to null, which also clears it.
            if (FilterGroups.Count > 0 && FilterGroups[0].ToolBarButtonExts.Count > 0)
            {
                FilterGroups[0].ToolBarButtonExts[0].IsSelected = true;
                SelectItem = FilterGroups[0].ToolBarButtonExts[0];
            }
            else
            {
                SelectItem = null;
            }
        }
        /// <summary>
        /// 创建关系
        /// </summary>
        /// <param name="data"></param>
        /// <param name="customization"></param>
        /// <param name="isSource"></param>
        private async Task CreateRelation(DataItem data, CustomizationItem customization, bool isSource)
        {
            SingleSelectionViewModel model = new SingleSelectionViewModel
            {
                IncludeUnspecified = false,
                FilterSchemaIds = isSource ? customization.TypesForTarget?.ToList() : customization.TypesForSource?.ToList()
            };
            ProjectTreeSingleSelectionView frm = new ProjectTreeSingleSelectionView(model);
            frm.Title = $"创建{customization.Caption}关系{(isSource ? "至" : "从")}...";
            String id = await frm.ShowDialog<string>((Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow);
            if (id != null)
            {
                // The picked id becomes the target when data is the source, and the source
                // otherwise; the relation is created under data.Id either way.
                string source = isSource ? data.Id : id;
                string target = isSource ? id : data.Id;
                WholeCommandService.Instance().BeginTransactionCommandSet($"创建{frm.Title}");
                DataCreationService.GetService<IRelationalDataCreation>(customization.Id).CreateNew(data.Id, source, target);
                WholeCommandService.Instance().EndTransactionCommandSet();
                // Raised only after a relation is created; cancelling the picker, which gives a
                // null id, skips creation and the event.
                CreateRelationEvent?.Invoke(data);
            }
        }

        public event Action<DataItem> CreateRelationEvent;

        /// <summary>
        /// 选中第一个弹出图元
        /// </summary>
        public void SelectFirstItem()
        {
            // Looks only at the first group, so nothing is selected when that group has no
            // buttons, even if later groups do.
            var btn = this.FilterGroups?.FirstOrDefault()?.ToolBarButtonExts?.FirstOrDefault();
            if (btn != null)
            {
                btn.IsSelected = true;
                SelectItem = btn;
            }
        }

        private void SetIsGeneral()
        {
            // Reset to true first so that each call reflects only the current MainData.
            isGeneral = true;
            if (MainData.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("CallBehaviorAction"), false))
            {
                isGeneral = false;
            }
        }
    }
}
