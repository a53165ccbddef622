/*
 * Hosts child form view models in a Dock layout built by AvaDockFactory and provides the
 * IDockContainer operations over that layout. A form goes either into the main document dock or
 * into a group document dock with the given id, attached to the right side of the main
 * proportional dock. Each form gets a view from ViewTemplates, cached by its ID and assigned as
 * its Content. Lookup, activation, title updates and removal walk the layout tree, floating
 * windows included, to collect Document instances. Factory events drive activation, close cleanup
 * and copying data templates into new windows, while the remaining handlers only log.
 * BindingDataTemplates has to run before InitDataTemplates, and resetting the layout rebuilds the
 * dock references.
 */
using MelveRel.AppFrame.UI.Interface;
using MelveRel.AppFrame.UI.UniDock;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.AppFrame.UI.Views;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Diagnostics;
using Dock.Model.Controls;
using Dock.Model.Core;
using Dock.Model.Core.Events;
using Dock.Model.Avalonia;
using Dock.Model.Avalonia.Controls;
using Dock.Model.Avalonia.Core;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Input;

namespace MelveRel.AppFrame.UI;

/// <summary>
/// Derives from RootDock but keeps a separate root in Layout. The IDockContainer members are
/// implemented explicitly, so callers reach them only through the interface.
/// </summary>
public class AvaDockContainerViewModel : RootDock, IDockContainer
{
    /// <summary>
    /// Created once in the constructor. The casts to AvaDockFactory elsewhere rely on it being that
    /// concrete type.
    /// </summary>
    private readonly IFactory _factory;
    /// <summary>
    /// Backing field for Layout. GetAllDocuments and GetDocumentsInGroup start their walks here and
    /// return empty lists while it is null.
    /// </summary>
    private IRootDock? _rootDock;
    /// <summary>
    /// Backing field for DocumentDock. This dock receives forms added without a group id, and it is
    /// the one that Tabs, GetActivatedForm and RemoveAllExcept look at.
    /// </summary>
    private IDocumentDock? _documentDock;
    /// <summary>
    /// The factory's main proportional dock. Group docks are searched for among its direct children
    /// and appended to it. It is re-read from the factory whenever a new layout is created.
    /// </summary>
    ProportionalDock mainDock;

    /// <summary>
    /// 模板与VIEW集
    /// </summary>
    public Dictionary<Type, Type> ViewTemplates { get; set; } = new();

    /// <summary>
    /// Views keyed by the form's ID. A form requested twice, once by a data template and once by
    /// SetContent, gets the same control. Entries are dropped when a form closes through this
    /// class.
    /// </summary>
    private Dictionary<string, UserControl> _viewCache = new();

    /// <summary>
    /// 模板集
    /// </summary>
    DataTemplates Templates;
    /// <summary>
    /// 初始化模板集
    /// </summary>
    public void InitDataTemplates()
    {
        // Each entry maps a view model type to a view type. The template matches on the view model
        // type and builds through GetOrCreateView, so it shares the view cache. Templates must
        // already be bound by BindingDataTemplates, because this method adds to that collection
        // rather than creating it.
        foreach (var item in ViewTemplates)
        {
            var viewMode = item.Key;
            var viewType = item.Value;
            // The true argument is FuncDataTemplate's supportsRecycling flag.
            FuncDataTemplate newdt = new(viewMode, (viewModel, _) => GetOrCreateView(viewModel, viewType), true);
            Templates.Add(newdt);
        }
    }
    /// <summary>
    /// 设置模板集
    /// </summary>
    /// <param name="dataTemplates"></param>
    internal void BindingDataTemplates(DataTemplates dataTemplates)
    {
        // Keeps the caller's collection itself. InitDataTemplates fills it, and the WindowOpened
        // handler copies it into each new floating window's host.
        Templates = dataTemplates;
    }
    /// <summary>
    /// Null while DocumentDock is null. Otherwise these are the visible tabs of the main document
    /// dock.
    /// </summary>
    public IList<IDockable>? Tabs => _documentDock?.VisibleDockables;

    // RootDock of Dock.Model.Avalonia is an AvaloniaObject, so these two notify as direct properties.
    public static readonly DirectProperty<AvaDockContainerViewModel, IRootDock?> LayoutProperty =
        AvaloniaProperty.RegisterDirect<AvaDockContainerViewModel, IRootDock?>(nameof(Layout), o => o.Layout, (o, v) => o.Layout = v);

    public static readonly DirectProperty<AvaDockContainerViewModel, IDocumentDock?> DocumentDockProperty =
        AvaloniaProperty.RegisterDirect<AvaDockContainerViewModel, IDocumentDock?>(nameof(DocumentDock), o => o.DocumentDock, (o, v) => o.DocumentDock = v);

    public IRootDock? Layout
    {
        get => _rootDock;
        set => SetAndRaise(LayoutProperty, ref _rootDock, value);
    }

    public IDocumentDock? DocumentDock
    {
        get => _documentDock;
        set => SetAndRaise(DocumentDockProperty, ref _documentDock, value);
    }
    public ICommand NewLayout { get; }
    public ICommand AddNewCommand { get; }

    /// <summary>
    /// Factory event handlers are attached before the layout is created and initialized. The
    /// document dock and main dock are read from the factory after CreateLayout.
    /// </summary>
    public AvaDockContainerViewModel()
    {
        _factory = new AvaDockFactory();
        DebugFactoryEvents(_factory);
        var layout = _factory?.CreateLayout();
        DocumentDock = (_factory as AvaDockFactory).CurrentDocumentDock;

        if (layout is not null)
        {
            _factory?.InitLayout(layout);
        }
        Layout = layout;
        mainDock = (_factory as AvaDockFactory).MainLayout;
    }
    /// <summary>
    /// 获取或创新视图
    /// </summary>
    /// <param name="obj">数据模型</param>
    /// <param name="type">视图类型</param>
    /// <returns></returns>
    public UserControl? GetOrCreateView(object? obj, Type type)
    {
        // Only BaseChildViewModel instances get a view; anything else yields null. Example: the
        // first request for a form with ID "A" creates a view. A second request returns that same
        // instance, whatever type is passed the second time.
        if (obj is BaseChildViewModel vm)
        {
            if (_viewCache.TryGetValue(vm.ID, out UserControl cachedView))
                return cachedView;
            // Any UserControl is a panel's view (the simulation panels are plain ones); a
            // BaseChildView also gets its InitUI.
            var view = Activator.CreateInstance(type) as UserControl;
            // When the type isn't a UserControl, the cast gives null, nothing is cached and null
            // is returned, so a later call tries again.
            if (view is not null)
            {
                view.DataContext = vm;
                (view as BaseChildView)?.InitUI();
                _viewCache[vm.ID] = view;
            }
            return view;
        }
        return null;
    }
    /// <summary>
    /// 初始化布局
    /// </summary>
    public void InitLayout()
    {
        // Re-runs the factory's InitLayout on the current layout, and does nothing when there is
        // none.
        if (Layout is null)
            return;
        _factory?.InitLayout(Layout);
    }
    /// <summary>
    /// 关闭布局
    /// </summary>
    public void CloseLayout()
    {
        // Closes only when the layout's Close command allows it. Layout, the dock references and
        // the view cache are left as they are.
        var layout = Layout;
        if (layout is not null)
        {
            if (layout.Close.CanExecute(null))
            {
                layout.Close.Execute(null);
            }
        }
    }
    /// <summary>
    /// 重置布局
    /// </summary>
    public void ResetLayout()
    {
        // The old layout is closed first when its command permits, then a fresh one replaces it.
        // The view cache is not cleared, so a form reopened with the same ID gets its earlier view
        // back.
        if (Layout is not null)
        {
            if (Layout.Close.CanExecute(null))
            {
                Layout.Close.Execute(null);
            }
        }
        var layout = _factory?.CreateLayout();
        if (layout is not null)
        {
            // DocumentDock and mainDock are re-read from the factory after CreateLayout, as in the
            // constructor, so later adds target the new layout's docks.
            DocumentDock = (_factory as AvaDockFactory).CurrentDocumentDock;
            _factory?.InitLayout(layout);
            Layout = layout;
            mainDock = (_factory as AvaDockFactory).MainLayout;
        }
    }
    //事件
    private void DebugFactoryEvents(IFactory factory)
    {
        // Most handlers only write to Debug output. The focus, close and window-opened handlers
        // are the ones that change state.
        factory.FocusedDockableChanged += Factory_FocusedDockableChanged;
        factory.DockableAdded += (_, args) =>
        {
            Debug.WriteLine($"[DockableAdded] Title='{args.Dockable?.Title}'");
        };
        factory.DockableRemoved += (_, args) =>
        {
            Debug.WriteLine($"[DockableRemoved] Title='{args.Dockable?.Title}'");
        };
        factory.DockableClosed += Factory_DockableClosed;
        factory.DockableDocked += (_, args) =>
        {
            Debug.WriteLine($"[DockableDocked] Title='{args.Dockable?.Title}', Operation='{args.Operation}'");
        };
        factory.DockableUndocked += Factory_DockableUndocked;
        factory.DockableSwapped += (_, args) =>
        {
            Debug.WriteLine($"[DockableSwapped] Title='{args.Dockable?.Title}'");
        };
        factory.DockablePinned += (_, args) =>
        {
            Debug.WriteLine($"[DockablePinned] Title='{args.Dockable?.Title}'");
        };
        factory.DockableUnpinned += (_, args) =>
        {
            Debug.WriteLine($"[DockableUnpinned] Title='{args.Dockable?.Title}'");
        };
        factory.WindowOpened += (_, args) =>
        {
            Debug.WriteLine($"[WindowOpened] Title='{args.Window?.Title}'");
            // A floating window's host receives the bound data templates, so view models shown
            // inside it are built with the registered views.
            if (args.Window?.Host is Control control)
            {
                control.DataTemplates.AddRange(Templates);
            }
        };
        factory.WindowClosed += (_, args) =>
        {
            Debug.WriteLine($"[WindowClosed] Title='{args.Window?.Title}'");
        };
        factory.WindowClosing += (_, args) =>
        {
            Debug.WriteLine($"[WindowClosing] Title='{args.Window?.Title}', Cancel={args.Cancel}");
        };

        factory.WindowAdded += (_, args) =>
        {
            Debug.WriteLine($"[WindowAdded] Title='{args.Window?.Title}'");
        };
        factory.WindowRemoved += (_, args) =>
        {
            Debug.WriteLine($"[WindowRemoved] Title='{args.Window?.Title}'");
        };
        factory.WindowMoveDragBegin += (_, args) =>
        {
            Debug.WriteLine($"[WindowMoveDragBegin] Title='{args.Window?.Title}', Cancel={args.Cancel}, X='{args.Window?.X}', Y='{args.Window?.Y}'");
        };
        factory.WindowMoveDrag += (_, args) =>
        {
            Debug.WriteLine($"[WindowMoveDrag] Title='{args.Window?.Title}', X='{args.Window?.X}', Y='{args.Window?.Y}");
        };
        factory.WindowMoveDragEnd += (_, args) =>
        {
            Debug.WriteLine($"[WindowMoveDragEnd] Title='{args.Window?.Title}', X='{args.Window?.X}', Y='{args.Window?.Y}");
        };
    }

    private void Factory_FocusedDockableChanged(object? sender, FocusedDockableChangedEventArgs e)
    {
        // Tells a form it became active whenever Dock focuses it. Other dockable types are
        // ignored.
        if (e.Dockable is BaseChildViewModel child)
        {
            child.OnActivated();
        }
    }
    private void Factory_DockableUndocked(object? sender, DockableUndockedEventArgs e)
    {
    }

    /// <summary>
    /// Cleanup runs only when StaticParameter.CanDispose is true and the form's OnClosing agrees;
    /// otherwise the view stays cached. The cache is keyed by ID while this removes by Id. The two
    /// match because forms added here have Id set to ID.
    /// </summary>
    private void Factory_DockableClosed(object? sender, DockableClosedEventArgs e)
    {
        if (e.Dockable is BaseChildViewModel child)
        {
            if (StaticParameter.CanDispose)
            {
                if (child.OnClosing())
                {
                    _viewCache.Remove(child.Id);
                    child.OnClosed();
                }
            }
        }
    }

    /// <summary>
    /// 创建新窗体 
    /// </summary>
    /// <param name="type"></param>
    /// <returns></returns>
    IBaseChildItem? IDockContainer.CreateNew(Type type)
    {
        // Returns null when the type doesn't derive from BaseChildViewModel. The form is given
        // this container through SetTabControl but isn't placed in any dock; AddBaseChildForm does
        // that.
        var newBaseForm = Activator.CreateInstance(type) as BaseChildViewModel;
        if (newBaseForm is not null)
            newBaseForm.SetTabControl(this);
        return newBaseForm;
    }
    /// <summary>
    /// 添加窗口
    /// </summary>
    /// <param name="frm"></param>
    /// <param name="newGroupId"></param>
    /// <param name="isShow"></param>
    void IDockContainer.AddBaseChildForm(IBaseChildItem frm, string newGroupId = "", bool isShow = true)
    {
        // A null or empty group id sends the form to the main document dock. Any other id puts it
        // in a right-side dock carrying that id.
        if (string.IsNullOrEmpty(newGroupId))
        {
            AddBaseChildForm(frm);
        }
        else
        {
            AddBaseChildFormInNewGroup(frm, newGroupId);
        }
    }
    /// <summary>
    /// 添加窗口
    /// </summary>
    /// <param name="frm"></param>
    private void AddBaseChildForm(IBaseChildItem frm)
    {
        if (frm is BaseChildViewModel baseForm)
        {
            // Id is copied from ID so that Dock's lookups by Id and the view cache keyed by ID
            // agree. Content is set before the dockable is added, and the new tab is made active
            // right away.
            baseForm.Id = baseForm.ID;
            baseForm.Title = GetTitle(baseForm.Caption);
            SetContent(baseForm);
            _factory.AddDockable(_documentDock, baseForm);
            _documentDock.ActiveDockable = baseForm;

        }
    }

    /// <summary>
    /// 添加窗口
    /// </summary>
    /// <param name="frm"></param>
    private void AddBaseChildFormInNewGroup(IBaseChildItem frm, string newGroupId = "")
    {
        if (frm is BaseChildViewModel baseForm)
        {
            // There is one dock per group id, so a later form with the same id joins the existing
            // dock.
            var dock = FindOrCreateRightToolDock(newGroupId);
            if (dock == null)
            {
                Console.WriteLine("无法创建右侧停靠面板");
                return;
            }
            baseForm.Id = baseForm.ID;
            baseForm.Title = GetTitle(baseForm.Caption);
            SetContent(baseForm);

            // 添加方式改为每次都独立，不复用上一个
            _factory.AddDockable(dock, baseForm);

            // 激活新添加的页签
            _factory.SetActiveDockable(dock);
        }
    }

    /// <summary>
    /// Dock draws a document from its own Content, so the form gets its registered view there.
    /// </summary>
    private void SetContent(BaseChildViewModel baseForm)
    {
        // Lookup is by exact runtime type, so a subclass needs its own ViewTemplates entry. Forms
        // without one keep their current Content.
        if (ViewTemplates.TryGetValue(baseForm.GetType(), out var viewType))
            baseForm.Content = GetOrCreateView(baseForm, viewType);
    }

    /// <summary>
    /// 检查窗口是否存在
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    bool IDockContainer.IsExist(string id) =>
        Tabs.FirstOrDefault(o => o.Id == id) is not null ? true :
        GetAllDocuments().Exists(o => o.Id == id);

    /// <summary>
    /// 激活指定窗口
    /// </summary>
    /// <param name="frm"></param>
    /// <param name="inNewGroup"></param>
    void IDockContainer.ActivatedChildForm(IBaseChildItem frm, bool inNewGroup = false)
    {
        // The main document dock is checked first, and a hit there just becomes its active tab.
        // Otherwise every document is searched, including group docks and floating windows, and
        // the match is both activated and focused. A match whose owner isn't a document dock is
        // left alone.
        var dockable = Tabs.FirstOrDefault(o => o.Id == frm.ID);
        if (dockable is not null)
            DocumentDock.ActiveDockable = dockable;
        else
        {
            var alldoc = GetAllDocuments();
            var doc = alldoc.Find(o => o.Id == frm.ID);
            if (doc is not null && doc.Owner is IDocumentDock documentDock)
            {
                // 激活
                _factory?.SetActiveDockable(doc);            // 设置页签为活动页
                _factory?.SetFocusedDockable(documentDock, doc); // 让焦点到所在工具区
            }
        }
    }
    /// <summary>
    /// 查询所有窗口
    /// </summary>
    /// <returns></returns>
    List<IBaseChildItem> IDockContainer.FindAllBaseChildForm()
    {
        // Collects every Document in the layout, not only BaseChildViewModel forms.
        var list = new List<IBaseChildItem>();
        var alldoc = GetAllDocuments();

        foreach (var item in alldoc)
        {
            list.Add(item as IBaseChildItem);
        }

        return list;
    }
    /// <summary>
    /// 查询指定类型的窗口
    /// </summary>
    /// <param name="type"></param>
    /// <returns></returns>
    List<IBaseChildItem> IDockContainer.FindAllBaseChildForm(Type type)
    {
        var list = new List<IBaseChildItem>();
        var alldoc = GetAllDocuments();

        foreach (var item in alldoc)
        {
            // Exact runtime type match, so subclasses of the given type are not returned.
            if (item.GetType() == type)
                list.Add(item as IBaseChildItem);
        }

        return list;
    }
    /// <summary>
    /// 查询指定id的窗口
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    IBaseChildItem IDockContainer.FindBaseChildForm(string id)
    {
        // Returns the first document with this Id. It returns null when none matches or the match
        // isn't a BaseChildViewModel.
        var alldoc = GetAllDocuments();
        var doc = alldoc.FirstOrDefault(o => o.Id == id);
        if (doc != null)
            return doc as BaseChildViewModel;
        return null;
    }
    /// <summary>
    /// 获取当前激活窗口
    /// </summary>
    IBaseChildItem IDockContainer.GetActivatedForm()
    {
        // Only the main document dock's active tab counts. A form active in a group dock or
        // floating window is not returned.
        var activeDock = _documentDock.ActiveDockable;
        if (activeDock is BaseChildViewModel child)
        {
            return child;
        }
        return null;
    }
    /// <summary>
    /// 移除指定窗口
    /// </summary>
    /// <param name="frm"></param>
    void IDockContainer.RemoveBaseChildForm(IBaseChildItem frm)
    {
        // OnClosing can veto the removal. OnClosed runs before the dockable leaves the layout, and
        // the search spans all documents, so group docks and floating windows are covered.
        if (frm is BaseChildViewModel baseForm)
        {
            if (baseForm.OnClosing())
            {
                baseForm.OnClosed();
                var alldoc = GetAllDocuments();
                var doc = alldoc.Find(o => o.Id == frm.ID);
                if (doc is not null)
                {
                    _viewCache.Remove(doc.Id);
                    _factory.RemoveDockable(doc, true);
                }
            }
        }
    }
    /// <summary>
    /// 移除所有窗口
    /// </summary>
    void IDockContainer.RemoveAll()
    {
        // Works in two passes. The first takes the main dock's tabs straight out of its list; the
        // second removes every remaining document anywhere in the layout through the factory.
        for (int i = 0; i < Tabs.Count; i++)
        {
            if (Tabs[i] is BaseChildViewModel baseForm)
            {
                if (baseForm.OnClosing())
                {
                    baseForm.OnClosed();
                    _viewCache.Remove(Tabs[i].Id);
                    Tabs.Remove(Tabs[i]);
                    // Steps back after a removal so the item that slid into index i isn't skipped.
                    // Example: with tabs [A, B], A is removed at i = 0 and i becomes -1. The loop
                    // then increments i to 0 and visits B.
                    i--;
                }
            }
        }
        // Collected after the first pass, so tabs removed there are no longer found.
        var alldoc = GetAllDocuments();
        foreach (var doc in alldoc)
        {
            if (doc is BaseChildViewModel baseForm)
            {
                if (baseForm.OnClosing())
                {
                    baseForm.OnClosed();
                    _viewCache.Remove(doc.Id);
                    _factory.RemoveDockable(doc, true);
                }
            }
        }
    }
    /// <summary>
    /// 移除除指定以外的所有窗体
    /// </summary>
    /// <param name="frm"></param>
    void IDockContainer.RemoveAllExcept(IBaseChildItem frm)
    {
        // Walks backwards so RemoveAt doesn't shift tabs that are still to be visited. Only the
        // main document dock is trimmed; group docks and floating windows keep their forms.
        for (int i = Tabs.Count - 1; i >= 0; i--)
        {
            if (Tabs[i].Id != frm.ID)
            {
                if (Tabs[i] is BaseChildViewModel baseForm)
                {
                    if (baseForm.OnClosing())
                    {
                        baseForm.OnClosed();
                        _viewCache.Remove(Tabs[i].Id);
                        Tabs.RemoveAt(i);
                    }
                }
            }
        }
    }
    /// <summary>
    /// 更新窗口标题
    /// </summary>
    /// <param name="frm"></param>
    void IDockContainer.UpdateFormText(IBaseChildItem frm)
    {
        // The title goes through GetTitle, so the same truncation applies as when the form was
        // added.
        var alldoc = GetAllDocuments();
        var doc = alldoc.FirstOrDefault(o => o.Id == frm.ID);
        if (doc is not null)
        {
            doc.Title = GetTitle(frm.Caption);
        }
    }
    /// <summary>
    /// 设置子窗体关闭状态
    /// </summary>
    /// <param name="allowClose"></param>
    /// <param name="ids"></param>
    void IDockContainer.SetChildFormsState(bool allowClose, params string[] ids)
    {
    }
    /// <summary>
    /// Example: a 25-character caption becomes its first 20 characters plus an ellipsis, 21
    /// characters in all. Captions of 20 characters or fewer pass through unchanged, and null or
    /// empty gives an empty title.
    /// </summary>
    private string GetTitle(string caption)
    {
        if (string.IsNullOrEmpty(caption))
            return string.Empty;
        return caption.Length > 20 ? caption.Substring(0, 20) + "…" : caption;
    }
    /// <summary>
    /// 查找指定停靠区
    /// </summary>
    /// <param name="dockId"></param>
    /// <returns></returns>
    private IDocumentDock FindOrCreateRightToolDock(string dockId)
    {
        // Only the direct children of the main dock are checked. A dock with this id nested deeper
        // isn't found, and a new one is created.
        var exist = mainDock.VisibleDockables.FirstOrDefault(o => o is IDocumentDock doc && doc.Id == dockId);
        if (exist != null)
            return exist as IDocumentDock;

        // 创建新的 DocumentDock
        var newDock = _factory.CreateDocumentDock();
        // A new group dock gets a proportion of 0.25 on the right. The splitter is added before
        // it, so it sits between the existing content and the new dock.
        newDock.Id = dockId;
        newDock.Proportion = 0.25;
        newDock.Dock = DockMode.Right;
        _factory.AddDockable(mainDock, new ProportionalDockSplitter());
        _factory.AddDockable(mainDock, newDock);
        return newDock;
    }

    /// <summary>
    /// Depth-first pre-order search: the node itself is tested before its visible children, and the
    /// first match wins. Returns null when nothing matches.
    /// </summary>
    T FindDockable<T>(IDockable dockable, Func<T, bool>? predicate = null) where T : class
    {
        // 如果当前 dockable 是符合条件的 T 类型，直接返回
        if (dockable is T t && (predicate == null || predicate(t)))
            return t;

        // 如果当前是 IDock，递归检查其子项
        if (dockable is IDock dock && dock.VisibleDockables != null)
        {
            foreach (var child in dock.VisibleDockables)
            {
                var found = FindDockable(child, predicate);
                if (found != null)
                    return found;
            }
        }

        return null;
    }

    public List<Document> GetAllDocuments()
    {
        // Reads the backing field, which is the same object as Layout.
        var root = _rootDock;
        if (root == null) return new List<Document>();
        return GetAllDocuments(root);
    }

    public List<Document> GetAllDocuments(IDockable root)
    {
        var list = new List<Document>();
        TraverseForDocuments(root, list); // 从根节点开始遍历
        return list;
    }

    /// <summary>
    /// 获取指定组内的文档
    /// </summary>
    /// <param name="groupId"></param>
    /// <returns></returns>
    public List<Document> GetDocumentsInGroup(string groupId)
    {
        // Finds the first dockable with this id, depth-first. It must be a concrete DocumentDock,
        // otherwise the result is empty. Only the Document items in that dock are returned.
        var root = _rootDock;
        if (root == null) return new List<Document>();

        var targetDock = FindDockById(root, groupId);
        if (targetDock is DocumentDock dd && dd.VisibleDockables != null)
        {
            return dd.VisibleDockables.OfType<Document>().ToList();
        }

        return new List<Document>();
    }

    /// <summary>
    /// 根据id寻找停靠区
    /// </summary>
    /// <param name="dockable"></param>
    /// <param name="id"></param>
    /// <returns></returns>
    private IDockable FindDockById(IDockable dockable, string id)
    {
        // Pre-order: a node matching id is returned before its children are searched. Floating
        // windows under the root aren't walked here, unlike in TraverseForDocuments.
        if (dockable.Id == id)
            return dockable;

        if (dockable is IDock dock && dock.VisibleDockables != null)
        {
            foreach (var child in dock.VisibleDockables)
            {
                var result = FindDockById(child, id);
                if (result != null)
                    return result;
            }
        }

        return null;
    }

    /// <summary>
    /// 递归遍历查找所有文档
    /// </summary>
    /// <param name="dockable"></param>
    /// <param name="documents"></param>
    private void TraverseForDocuments(IDockable? dockable, List<Document> documents)
    {
        if (dockable == null) return;

        // 如果是文档类型，添加到结果中
        if (dockable is Document doc)
        {
            documents.Add(doc);
        }

        // 如果是根停靠区，遍历所有窗口布局
        if (dockable is IRootDock root && root.Windows != null)
        {
            // Floating windows hang off the root's Windows rather than its children, so their
            // layouts are walked separately.
            foreach (var window in root.Windows)
            {
                TraverseForDocuments(window.Layout, documents);
            }
        }

        // 遍历子项（包括文档停靠区、主停靠区等）
        if (dockable is IDock dock && dock.VisibleDockables != null)
        {
            // Only visible dockables are walked, so items held elsewhere are not collected. The
            // resulting order puts a node first, then its window layouts, then its children.
            foreach (var child in dock.VisibleDockables)
            {
                TraverseForDocuments(child, documents); // 递归遍历
            }
        }
    }
}
