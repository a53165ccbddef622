/*
 * Builds Avalonia context-menu items for a data item, chosen by menu kind. Creation kinds list
 * creatable element or diagram kinds in groups; other kinds list stereotypes, navigation targets,
 * relation directions or a simulation command. GenerateMenu is the single builder, and the
 * multi-select and child-list helpers call it. Each command runs only when clicked, against the
 * data item captured when the menu was built. Element creation, diagram creation and stereotype
 * application each run inside a transaction command set. A kind with no case below, such as
 * Product or History, ends up with no children and is hidden.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using ReactiveUI;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.Command.BusinessDataCommand;
using GARVELIO.MelveRel.Command.WholeCommand;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.Language;
using GARVELIO.MelveRel.Property.ViewModels;
using GARVELIO.MelveRel.Property.Views;

namespace GARVELIO.MelveRel.UI.MenuGenerator;

/// <summary>
/// 右键菜单的种类。
/// </summary>
public enum MenuType
{
    Undefined,
    Create,
    ClassDiagram,
    Relation,
    ActualIndividual,
    Product,
    History,
    NewApplicationFile,
    NewPackage,
    Units,
    SyncState,
    StereoType,
    Simulation,
    Goto,
    Refactor,
    Tool,
}

/// <summary>
/// 菜单的来源：NodeCreation(=1) 表示从树节点创建，创建后节点进入编辑状态；其它只定位节点。
/// </summary>
public enum InvokeSource
{
    None = 0,
    NodeCreation = 1,
}

/// <summary>
/// 树节点与图元的右键菜单生成器。新建元素(Create/NewPackage/ActualIndividual/NewApplicationFile)与新建图表(ClassDiagram)
/// 的菜单按定制数据列出可在该数据下创建的种类，点击即创建；构造型、转到、新建关系各列其项；
/// 没有子项的菜单不显示。
/// </summary>
public class MenuGenerator
{
    private static MenuGenerator? instance;

    public static MenuGenerator Instance() => instance ??= new MenuGenerator();

    /// <summary>
    /// Every MenuType member needs an entry here, because GenerateMenu and GetMenuItemBy index this
    /// dictionary directly and a missing key throws KeyNotFoundException.
    /// </summary>
    private static readonly Dictionary<MenuType, string> headers = new()
    {
        [MenuType.Undefined] = "其他",
        [MenuType.Create] = "新建元素",
        [MenuType.ClassDiagram] = "新建视图",
        [MenuType.Relation] = "新建关系",
        [MenuType.ActualIndividual] = "新建实例",
        [MenuType.Product] = "产品",
        [MenuType.History] = "历史",
        [MenuType.NewApplicationFile] = "新建应用文件",
        [MenuType.NewPackage] = "新建包",
        [MenuType.Units] = "单位",
        [MenuType.SyncState] = "同步状态",
        [MenuType.StereoType] = "构造型",
        [MenuType.Simulation] = "仿真",
        [MenuType.Goto] = "转到",
        [MenuType.Refactor] = "重构",
        [MenuType.Tool] = "工具",
    };

    public MenuItem GenerateMenu(MenuType type, DataItem data, PixelPoint point = default,
        InvokeSource source = InvokeSource.None)
    {
        var menu = new MenuItem { Header = headers[type] };
        // With null data, or when the customization service cannot be obtained, the titled menu is
        // returned at once with no items, before the visibility rule at the end.
        if (data == null || !DataAccessService.GetProxy().GetService<ICustomizationAccess>(out var access)) return menu;
        switch (type)
        {
            case MenuType.Create:
                AddGroups(menu, access.GetAllCreateElements(data.SchemaId), c => c.Caption,
                    c => CreateElement(c, data, source));
                break;
            case MenuType.NewPackage:
            case MenuType.ActualIndividual:
            case MenuType.NewApplicationFile:
                // 新建包只列包的种类，新建实例只列实例规格的种类，新建应用文件只列附属文件的种类。
                var baseId = (type == MenuType.NewPackage ? "Package" : type == MenuType.NewApplicationFile ? "AttachedFile" : "InstanceSpecification").ToSchemaId();
                // The dictionary keeps every original group key. A group filtered down to nothing
                // is skipped by AddGroups.
                var elements = access.GetAllCreateElements(data.SchemaId)
                    .ToDictionary(kv => kv.Key, kv => kv.Value.Where(c => c.Id.IsGeneralizationFrom(baseId)).ToList());
                AddGroups(menu, elements, c => c.Caption, c => CreateElement(c, data, source));
                break;
            case MenuType.ClassDiagram:
                AddGroups(menu, access.GetAllCreateDiagramings(data.SchemaId), d => d.Caption,
                    d => CreateDiagram(d, data, source));
                break;
            case MenuType.StereoType:
                AddStereotypes(menu, data);
                break;
            case MenuType.Goto:
                AddGotoTargets(menu, data);
                break;
            case MenuType.Relation:
                AddRelationMenus(menu, access, data, point);
                break;
            case MenuType.Simulation:
                AddSimulation(menu, data);
                break;
        }
        // The menu is hidden rather than dropped, so callers can always insert what they get back.
        menu.IsVisible = menu.Items.Count > 0;
        return menu;
    }

    /// <summary>多选时的菜单：只有一条数据时与单选相同，否则为空。</summary>
    public MenuItem GetMenuItemBy(MenuType type, IEnumerable<DataItem> datas)
    {
        // Nulls are removed before counting. [a, null] builds a's menu, while [a, b] or an empty
        // sequence gives a hidden menu with no items.
        var list = datas.Where(d => d != null).ToList();
        return list.Count == 1 ? GenerateMenu(type, list[0]) : new MenuItem { Header = headers[type], IsVisible = false };
    }

    /// <summary>
    /// Only top-level children are returned, as a list copy; grouped kinds therefore yield their
    /// group submenus, and an empty menu yields an empty list. The point and source take their
    /// defaults.
    /// </summary>
    public IEnumerable<MenuItem> GetMenuItemsBy(MenuType type, DataItem data)
        => GenerateMenu(type, data).Items.OfType<MenuItem>().ToList();

    /// <summary>每组一个子菜单，组内按标题排序；空组不加。</summary>
    private static void AddGroups<T>(MenuItem menu, Dictionary<string, List<T>> groups, Func<T, string> caption, Action<T> create)
    {
        // Groups are added in the dictionary's enumeration order, and only the items inside each
        // group are sorted. Group keys are shown through ToLanguageString.
        foreach (var kv in groups)
        {
            if (kv.Value.Count == 0) continue;
            var group = new MenuItem { Header = kv.Key.ToLanguageString() };
            foreach (var item in kv.Value.OrderBy(caption))
                group.Items.Add(new MenuItem { Header = caption(item), Command = ReactiveCommand.Create(() => create(item)) });
            menu.Items.Add(group);
        }
    }

    /// <summary>
    /// 构造型：元模型中扩展该元素元类（或其基类）的构造型及其派生构造型（抽象的除外），以及工程配置文件中
    /// 可应用于该种类的构造型，按名称排序；已应用的打勾，点击未应用的即由 TryAttachExtraStereotypes 附加。
    /// 带定制的构造型会把尚无构造型的元素改为它的种类，所以只列出扩展元素本身元类的（改种类后元类不变），
    /// 已有构造型的元素则不列（该方法跳过它们）。
    /// </summary>
    private static void AddStereotypes(MenuItem menu, DataItem data)
    {
        var work = SingleApp.Instance().CurrentWork;
        // 与属性表的构造型下拉同一查找（035 DataPropertyAccess FindStereotype），已按名称排序
        if (!DataAccessService.GetProxy().GetService<IDataPropertyAccess>(out var access)) return;
        // The search is selected by the Specification of a SchemaControl, and a null result counts
        // as no stereotypes.
        var found = access.GetFillDataOfPropertyControl(data, new SchemaControl { Specification = "FindStereotype" });
        foreach (var stereotype in (found ?? new List<DataItem>()).Select(s => new KeyValuePair<string, string>(s.Id, s.Value)))
        {
            // Applied state is read once, when the menu is built. Clicking a checked entry does
            // nothing, and nothing here removes a stereotype.
            var applied = work.IsApplyStereotypes(data, stereotype.Key);
            menu.Items.Add(new MenuItem
            {
                Header = stereotype.Value,
                ToggleType = MenuItemToggleType.CheckBox,
                IsChecked = applied,
                Command = ReactiveCommand.Create(() =>
                {
                    if (applied) return;
                    WholeCommandService.Instance().BeginTransactionCommandSet("应用构造型" + stereotype.Value);
                    // 与其它属性编辑一样发出属性改变，撤销/恢复由此记录；它也还原种类，故种类的改变不另记。
                    work.TryGetDataProperty(data, "Applied Stereotype", out var property);
                    var oldValue = property?.Value;
                    // Triggering of business commands is switched off only around the attach call
                    // and switched back on straight after it.
                    BusinessCommandService.Instance().IsTriggerCommand = false;
                    work.TryAttachExtraStereotypes(data, stereotype.Key);
                    BusinessCommandService.Instance().IsTriggerCommand = true;
                    // The old value is captured before attaching. The refresh action fires only
                    // when the property was found and its value changed.
                    if (property != null && property.Value != oldValue)
                        SingleApp.RefreshPropertyDataAction?.Invoke(data, property, oldValue);
                    // 如图元的构造型窗口（048 AToGStartPorpertyTrigger "Applied Stereotype"）在事务内重画显示它的图元
                    data.TryGetDisplayStereotypes(out var shown);
                    data.RefreshMapElement(MapRefreshFirstType.DISPLAY, MapRefreshSecondType.NONE, shown.ToArray());
                    // The transaction closes after the diagram refresh; the tree node is updated
                    // after it has closed.
                    WholeCommandService.Instance().EndTransactionCommandSet();
                    ProductTreeServiceProxyer.Instance().ModifyTreeNode(data);
                }),
            });
        }
    }

    /// <summary>
    /// 转到：显示该元素的图（TryGetUsageInMapsets）、它拥有的图（TryGetOwnedDiagrams）、它的超链接（GetHyperlinks 中
    /// 指向元素的）与它的类型，各为一组；点击图即打开，点击其它元素即在模型树中定位。
    /// </summary>
    private static void AddGotoTargets(MenuItem menu, DataItem data)
    {
        var work = SingleApp.Instance().CurrentWork;
        // Groups are filled in this order: diagrams showing the element, owned diagrams,
        // hyperlinks, type. A group whose lookup fails is never added.
        var groups = new Dictionary<string, IEnumerable<DataItem?>>();
        if (work.TryGetUsageInMapsets(data.Id, out var mapsets))
            groups["所在的图"] = mapsets.Select(m => work.TryGetDataItem(m.Id, out var diagram) ? diagram : null);
        if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out var items))
        {
            groups["拥有的图"] = items.TryGetOwnedDiagrams(data);
            groups["超链接"] = items.GetHyperlinks(data.Id).Select(l =>
                work.TryGetDataProperty(l, "value", out var value) && work.TryGetDataItem(value.Value, out var target) ? target : null);
        }
        if (work.TryGetDataProperty(data, "type", out var type) && work.TryGetDataItem(type.Value, out var typeItem))
            groups["类型"] = new[] { typeItem };
        foreach (var kv in groups)
        {
            var group = new MenuItem { Header = kv.Key };
            // OfType drops the nulls, DistinctBy keeps the first item for each repeated id, and a
            // group left empty is not added.
            foreach (var target in kv.Value.OfType<DataItem>().DistinctBy(d => d.Id))
                group.Items.Add(new MenuItem { Header = target.Value, Command = ReactiveCommand.Create(() => GoTo(target)) });
            if (group.Items.Count > 0) menu.Items.Add(group);
        }
    }

    private static void GoTo(DataItem target)
    {
        // Diagrams open in the main view, and every other target is located in the model tree.
        if (target.SchemaId.IsGeneralizationFrom("Diagram".ToSchemaId()))
            GlobalInterfaceController.Instance().MainViewOperate.OpenForm(target, true);
        else
            ProductTreeServiceProxyer.Instance().FixPositionTreeNode(target.Id, "Central");
    }

    /// <summary>
    /// The view is created on first use and reused for every later relation menu, with a new view
    /// model each time.
    /// </summary>
    private static CreateMenuView? relationMenuView;

    /// <summary>新建出向关系/新建入向关系：在图元处显示 048 的关系创建菜单（菜单类型 3、4），只列有可建关系的方向。</summary>
    private static void AddRelationMenus(MenuItem menu, ICustomizationAccess access, DataItem data, PixelPoint point)
    {
        // A direction is offered only when at least one of its groups has an entry, so an element
        // with neither gets an empty, hidden menu.
        if (access.GetAllCreateOutgoingRelations(data.SchemaId).Values.Any(l => l.Count > 0))
            menu.Items.Add(new MenuItem { Header = "新建出向关系", Command = ReactiveCommand.Create(() => ShowRelationMenu(data, 3, point)) });
        if (access.GetAllCreateIncomingRelations(data.SchemaId).Values.Any(l => l.Count > 0))
            menu.Items.Add(new MenuItem { Header = "新建入向关系", Command = ReactiveCommand.Create(() => ShowRelationMenu(data, 4, point)) });
    }

    private static void ShowRelationMenu(DataItem data, int menuType, PixelPoint point)
    {
        var manager = new CreateMenuViewModel { MainData = data, MenuType = menuType };
        manager.InitToolBar();
        relationMenuView ??= new CreateMenuView();
        relationMenuView.DataContext = manager;
        relationMenuView.Topmost = true;
        relationMenuView.OnShow(point);
    }

    private static void CreateElement(CustomizationItem customization, DataItem owner, InvokeSource source)
    {
        // The transaction encloses only the creation itself; locating the new node happens after
        // it has closed. The new element is created with an empty name.
        WholeCommandService.Instance().BeginTransactionCommandSet("创建" + customization.Caption);
        var data = DataCreationService.GetService<INonRelationalDataCreation>(customization.Id).CreateNew(owner.Id, "", LogicalMark.All);
        WholeCommandService.Instance().EndTransactionCommandSet();
        Locate(data, source);
    }

    private static void CreateDiagram(MetaDiagram diagram, DataItem owner, InvokeSource source)
    {
        WholeCommandService.Instance().BeginTransactionCommandSet("创建" + diagram.Caption);
        var data = DataCreationService.GetService<IDiagramingDataCreation>(diagram.Id).CreateNew(owner.Id, "");
        WholeCommandService.Instance().EndTransactionCommandSet();
        Locate(data, source);
    }

    /// <summary>从树节点创建时新节点进入编辑状态，否则只定位到新节点。</summary>
    private static void Locate(DataItem? data, InvokeSource source)
    {
        // When creation returned null, no tree node is touched.
        if (data is null) return;
        if (source == InvokeSource.NodeCreation)
            ProductTreeServiceProxyer.Instance().ResetTreeNodeStatus(data, TreeNodeStatus.Edit);
        else
            ProductTreeServiceProxyer.Instance().FixPositionTreeNode(data.Id, "Central");
    }

    /// <summary>
    /// 仿真 › 编译仿真：行为、类（模块、约束模块）与实例规格，如画布的仿真：打开仿真区，由它的初始化处理生成并加载实例。
    /// </summary>
    private static void AddSimulation(MenuItem menu, DataItem data)
    {
        // Only data whose kind generalizes from Class or InstanceSpecification gets the item; any
        // other data leaves the menu empty and therefore hidden.
        if (!data.SchemaId.IsGeneralizationFrom("Class".ToSchemaId()) && !data.SchemaId.IsGeneralizationFrom("InstanceSpecification".ToSchemaId())) return;
        menu.Items.Add(new MenuItem
        {
            Header = "编译仿真",
            Command = ReactiveCommand.Create(() =>
            {
                // The simulation area is shown before the init handler runs; when no handler is
                // registered, only the area opens.
                GlobalInterfaceController.Instance().MainViewOperate.ShowOperateArea(OperateAreaType.Simulation);
                DiagramModeling.SimulationDiagramService.Instance.SimulationInitHandel?.Invoke(data, null);
            }),
        });
    }
}
