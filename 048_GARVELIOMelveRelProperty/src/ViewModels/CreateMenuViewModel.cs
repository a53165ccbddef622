/*
 * Builds a grouped toolbar of items that can be created for MainData, filters it by search text
 * and performs the creation when an item id is picked. MenuType selects the kind of item: 1 for
 * elements, 2 for diagrams, 3 for outgoing relations and 4 for incoming relations. MainData and
 * MenuType must be set before InitToolBar runs. InitToolBar fills toolBarGroups as the unfiltered
 * master list and FilterGroups as the displayed copy. Setting SearchText rebuilds FilterGroups
 * from toolBarGroups. Setting SelectItemId creates the element or diagram, or opens a picker to
 * create a relation.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using DynamicData;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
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

namespace GARVELIO.MelveRel.Property.ViewModels;

public class CreateMenuViewModel : ViewModelBase
{
    /// <summary>
    /// Sets the display order of diagram group keys in InitToolBar, where a key's position in this
    /// array is its sort rank. For example, "UAF OV图" ranks 2 and comes before "SysML图" at 24. Keys
    /// missing from the array all rank int.MaxValue and so follow every listed key.
    /// </summary>
    public readonly string[] diagramOrder = {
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
    "需求图"
    };

    #region Property
    /// <summary>
    /// The item that new elements, diagrams or relations are created for. SelectItemId and
    /// CreateRelation dereference it without a null check.
    /// </summary>
    public DataItem? MainData { get; set; }
    public int MenuType { get; set; }

    /// <summary>
    /// When it is 1, a newly created element or diagram is put into edit state in the tree. Any
    /// other value only locates its node.
    /// </summary>
    public int InvokeSource { get; set; }
    private string? title;
    public string? Title
    {
        get => title;
        set => this.RaiseAndSetIfChanged(ref title, value);
    }
    /// <summary>
    /// The groups the view shows: the full set after InitToolBar, or a filtered subset after a
    /// search.
    /// </summary>
    private ObservableCollection<ToolBarGroupExt>? filterGroups = new(); public ObservableCollection<ToolBarGroupExt>? FilterGroups
    {
        get => filterGroups;
        private set => this.RaiseAndSetIfChanged(ref filterGroups, value);
    }

    /// <summary>
    /// Write-only entry point. The assigned id is looked up as a customization when MenuType is 1,
    /// 3 or 4, or as a diagram when MenuType is 2. Ids that are not found are ignored.
    /// </summary>
    public string SelectItemId
    {
        set
        {
            if (MenuType == 1)
            {
                if (SingleApp.Instance().CurrentWork.TryGetCustomizationItem(value, out var customization))
                {
                    // Brackets the creation in one command set named after the caption, so its
                    // changes are grouped as a single command.
                    WholeCommandService.Instance().BeginTransactionCommandSet("创建" + customization.Caption);
                    var data = DataCreationService.GetService<INonRelationalDataCreation>(customization.Id).CreateNew(MainData.Id, "", LogicalMark.All);
                    WholeCommandService.Instance().EndTransactionCommandSet();
                    if (data is not null)
                    {
                        if (InvokeSource == 1)
                        {
                            // 树节点定位
                            ProductTreeServiceProxyer.Instance().ResetTreeNodeStatus(data, TreeNodeStatus.Edit);
                        }
                        else
                        {
                            // 节点定位
                            ProductTreeServiceProxyer.Instance().FixPositionTreeNode(data.Id);
                        }
                    }
                }
            }
            else if (MenuType == 2)
            {
                if (SingleApp.Instance().CurrentWork.TryGetCustomDiagram(value, out var diagram))
                {
                    WholeCommandService.Instance().BeginTransactionCommandSet("创建" + diagram.Caption);
                    var data = DataCreationService.GetService<IDiagramingDataCreation>(diagram.Id).CreateNew(MainData.Id, "");
                    WholeCommandService.Instance().EndTransactionCommandSet();
                    if (data is not null)
                    {
                        if (InvokeSource == 1)
                        {
                            // 树节点定位
                            ProductTreeServiceProxyer.Instance().ResetTreeNodeStatus(data, TreeNodeStatus.Edit);
                        }
                        else
                        {
                            // 节点定位
                            ProductTreeServiceProxyer.Instance().FixPositionTreeNode(data.Id);
                        }
                    }
                }
            }
            else
            {
                // Any MenuType other than 1 or 2 creates a relation, and only MenuType 3 treats
                // MainData as the source. CreateRelation is not awaited, so this setter returns
                // while the picker dialog is still open.
                if (SingleApp.Instance().CurrentWork.TryGetCustomizationItem(value, out var customization))
                {
                    CreateRelation(MainData, customization, MenuType == 3);
                }
            }
        }
    }

    public CreateMenuViewModel()
    {
        //给初始化值
        StartDragCommand = ReactiveCommand.CreateFromTask<object, object?>(async _ =>
        {
            IsDragging = true;
            return null;
        });
    }

    #endregion

    #region backing fields
    private CancellationTokenSource _searchCancelTokenSource;
    private string searchText;
    /// <summary>
    /// Each assignment immediately rebuilds FilterGroups. ApplySearchFilter contains no await, so
    /// the rebuild finishes inside the setter.
    /// </summary>
    public string SearchText
    {
        get => searchText;
        set
        {
            searchText = value;
            ApplySearchFilter();
        }
    }
    /// <summary>
    /// Master list built by InitToolBar. The search filter always reads from it, so clearing the
    /// search brings back the original group objects.
    /// </summary>
    private ObservableCollection<ToolBarGroupExt>? toolBarGroups;
    #endregion

    private ToolBarButtonExt? _selectedItem;
    /// <summary>
    /// Clears IsSelected on the previous button before marking the new one, so this property leaves
    /// at most one button marked. Assigning null only clears the old one.
    /// </summary>
    public ToolBarButtonExt? SelectItem
    {
        get => _selectedItem;
        set
        {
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

    /// <summary>
    /// Picks a title and a source dictionary by MenuType, then turns each dictionary entry into one
    /// toolbar group of buttons. Each button's Name, Id and Icon come from the item's Caption and
    /// Id. If MainData is null or the customization service is unavailable, both lists become
    /// empty.
    /// </summary>
    public void InitToolBar()
    {
        //ToolBar: 元素/视图/关系
        var tbs = new List<ToolBarGroupExt>();
        if (MainData is not null && DataAccessService.GetProxy().GetService<ICustomizationAccess>(out var customizationAccess))
        {
            var dic = new Dictionary<string, List<CustomizationItem>>();
            var digdic = new Dictionary<string, List<MetaDiagram>>();
            if (MenuType == 1)
            {
                Title = "新建元素";
                dic = customizationAccess.GetAllCreateElements(MainData.SchemaId);
            }
            else if (MenuType == 2)
            {
                Title = "新建视图";
                var schemaId = MainData.SchemaId;
                // For an item whose schema generalizes from the meta TestCase, the customization
                // found through its actual stereotype replaces the schema id. The diagrams offered
                // then follow that stereotype; otherwise the plain schema id is used.
                if (CustomizationExtend.IsGeneralizationFrom(schemaId, CustomizationExtend.ToSchemaId("TestCase", SchemaOrigin.Meta), false, false) && SingleApp.Instance().CurrentWork.TryGetActualMetaClassAndStereotype(MainData.Id, out _, out var stypeStereotype, out _) && SingleApp.Instance().CurrentWork.TryGetCustomizationItemBy(stypeStereotype, out var customization))
                {
                    schemaId = customization.Id;
                }
                digdic = customizationAccess.GetAllCreateDiagramings(schemaId);
            }
            else if (MenuType == 3 || MenuType == 4)
            {
                if (MenuType == 3)
                {
                    Title = "新建出向关系";
                    dic = customizationAccess.GetAllCreateOutgoingRelations(MainData.SchemaId);
                }
                else
                {
                    Title = "新建入向关系";
                    dic = customizationAccess.GetAllCreateIncomingRelations(MainData.SchemaId);
                }
            }
            int i = 0;
            if (dic.Count > 0)
            {
                foreach (var kv in dic)
                {
                    var urCusGeneralization = kv.Value;
                    urCusGeneralization.Sort(new CustomizationCompare());
                    ToolBarGroup mubg = new ToolBarGroup { Name = kv.Key.ToLanguageString() };
                    // The test runs before the group is added, so groups added at counts 0, 1 and
                    // 2 start expanded and the fourth group onward starts collapsed. For example,
                    // the fourth group sees tbs.Count equal to 3.
                    if (tbs.Count <= 2)
                    {
                        mubg.IsExpanded = true;
                    }
                    else
                    {
                        mubg.IsExpanded = false;
                    }
                    List<ToolBarButton> mbs = new List<ToolBarButton>();
                    foreach (CustomizationItem cus in urCusGeneralization)
                    {
                        //1.构造图标对象
                        var image = ImageProvider.Instance().GetImageBy(cus.Id);
                        ToolBarButton mub = new ToolBarButton();
                        mub.Name = cus.Caption;
                        mub.Id = cus.Id;
                        mub.Icon = cus.Id;
                        mbs.Add(mub);
                        //2.构造按钮对象
                    }
                    if (mbs.Count > 0)
                    {
                        // The group was just created, so this normally starts a new list and
                        // copies the sorted buttons into it.
                        List<ToolBarButton> btns = mubg.ToolBarButtons == null ? new List<ToolBarButton>() : mubg.ToolBarButtons.ToList();
                        btns.AddRange(mbs.ToArray());
                        mubg.ToolBarButtons = btns;
                    }
                    tbs.Add(new ToolBarGroupExt(mubg));
                    i++;
                }
            }
            if (digdic.Count > 0)
            {
                #region 排序字典
                // 排序
                var sortedKeys = digdic.Keys.ToList().OrderBy(o =>
                {
                    var index = 0;
                    index = Array.IndexOf(diagramOrder, o);
                    if (index != -1)
                    {
                        return index;
                    }
                    return int.MaxValue;
                });
                #endregion


                foreach (var kv in sortedKeys)
                {
                    ToolBarGroup mubg = new ToolBarGroup { Name = kv.ToLanguageString() };
                    if (tbs.Count <= 2)
                    {
                        mubg.IsExpanded = true;
                    }
                    else
                    {
                        mubg.IsExpanded = false;
                    }
                    if (digdic.TryGetValue(kv, out var urCusGeneralization))
                    {
                        urCusGeneralization.Sort(new MetaDiagramCompare());
                        //2.构造按钮对象
                        List<ToolBarButton> mbs = new List<ToolBarButton>();
                        foreach (MetaDiagram cus in urCusGeneralization)
                        {
                            ToolBarButton mub = new ToolBarButton();
                            mub.Name = cus.Caption;
                            mub.Id = cus.Id;
                            mub.Icon = cus.Id;
                            mbs.Add(mub);
                        }
                        if (mbs.Count > 0)
                        {
                            List<ToolBarButton> btns = mubg.ToolBarButtons == null ? new List<ToolBarButton>() : mubg.ToolBarButtons.ToList();
                            btns.AddRange(mbs.ToArray());
                            mubg.ToolBarButtons = btns;
                        }
                        tbs.Add(new ToolBarGroupExt(mubg));
                        i++;
                    }
                }
            }
        }
        // filterGroups is set through the field rather than FilterGroups, so no property change
        // notification is raised here.
        if (tbs != null)
        {
            toolBarGroups = new ObservableCollection<ToolBarGroupExt>(tbs);
            filterGroups = new ObservableCollection<ToolBarGroupExt>(toolBarGroups.ToList());
        }
    }

    public ReactiveCommand<object, object?> StartDragCommand { get; }

    private bool _isDragging;
    public bool IsDragging
    {
        get => _isDragging;
        set => this.RaiseAndSetIfChanged(ref _isDragging, value);
    }

    /// <summary>
    /// Matching is a case-insensitive substring test on each button's Name. A group stays only if
    /// at least one button matches, and kept groups are rebuilt as new objects forced to expanded.
    /// For example, searching "po" keeps a "Port" button and drops "Block". An empty or null search
    /// reuses the master groups unchanged.
    /// </summary>
    private async Task ApplySearchFilter()
    {
        var tbs = new List<ToolBarGroupExt>();

        foreach (var group in toolBarGroups)
        {
            if (!string.IsNullOrEmpty(searchText))
            {
                // 过滤当前分组下的按钮
                var filteredTool = new ToolBarGroupExt(new ToolBarGroup
                {
                    Name = group.Name,
                    Icon = group.Icon,
                    Id = group.Id,
                    IsExpanded = true,
                    ToolBarButtons = group.ToolBarButtonExts
                        .Where(btn => btn.Btn.Name.Contains(searchText, StringComparison.OrdinalIgnoreCase))
                        .Select(btn => btn.Btn)
                        .ToList()
                });

                // 如果组内有匹配按钮，则保留组
                if (filteredTool.ToolBarButtonExts.Count > 0)
                {
                    tbs.Add(filteredTool);
                }
            }
            else
            {
                // 搜索为空则直接显示原始数据
                tbs.Add(group);
            }
        }

        FilterGroups = new ObservableCollection<ToolBarGroupExt>(tbs);

        // After every rebuild, the first button of the first group becomes selected. If there is
        // no group, or the first group has no buttons, the selection is cleared.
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
    /// Opens a single-selection project tree dialog restricted to the schema types allowed on the
    /// other end of the relation. Cancelling, which returns null, creates nothing.
    /// </summary>
    private async Task CreateRelation(DataItem data, CustomizationItem customization, bool isSource)
    {
        //1. 选择对象
        var projectTreeModel = new SingleSelectionViewModel();
        projectTreeModel.IncludeUnspecified = false;
        // For an outgoing relation the picked item becomes the target, so the tree is limited to
        // TypesForTarget. For an incoming relation it is limited to TypesForSource.
        projectTreeModel.FilterSchemaIds = isSource ? customization.TypesForTarget?.ToList() : customization.TypesForSource?.ToList();

        var frm = new ProjectTreeSingleSelectionView(projectTreeModel);
        frm.Title = $"创建{customization.Caption}关系{(isSource ? "至" : "从")}...";
        var mainWindow = (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
        var dr = await frm.ShowDialog<string?>(mainWindow);
        if (dr != null)
        {
            //2.创建
            var sourceId = isSource ? data.Id : dr;
            var targetId = isSource ? dr : data.Id;
            WholeCommandService.Instance().BeginTransactionCommandSet("创建" + frm.Title);
            var relation = DataCreationService.GetService<IRelationalDataCreation>(customization.Id).CreateNew(data.Id, sourceId, targetId);
            // The event below fires with MainData after the command set closes, whether or not
            // CreateNew returned a relation.
            WholeCommandService.Instance().EndTransactionCommandSet();
            //3. 反向分发
            CreateRelationEvent?.Invoke(data);
        }
    }

    /// <summary>
    /// Raised only from CreateRelation, after a dialog choice that is not null.
    /// </summary>
    public event Action<DataItem>? CreateRelationEvent;

    /// <summary>
    /// 手动选中首个节点，否则激活合并区域动画不生效
    /// </summary>
    public void SelectFirstItem()
    {
        // Looks only at the first group. If that group is empty or there are no groups, nothing is
        // selected, even when later groups contain buttons.
        var first = FilterGroups?.FirstOrDefault()?.ToolBarButtonExts?.FirstOrDefault();
        if (first != null)
        {
            first.IsSelected = true;
            SelectItem = first;
        }
    }
}
