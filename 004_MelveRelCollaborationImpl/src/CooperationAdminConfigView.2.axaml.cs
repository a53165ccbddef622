/*
 * Builds a fixed-size server-configuration window entirely in code, with no markup: a title bar
 * above a tab control holding online users, users, departments, roles, teams and projects.
 * InitializeComponent creates one NameScope, passes it to the tabs whose controls must be found by
 * name, and completes it after the tree is built. The Create helpers return detached controls,
 * Place positions them in a Grid, and every Binding is a string path resolved against the window's
 * DataContext, which is the view model. A mistyped path is not caught when compiled; the control
 * just stays unbound at runtime.
 */
#pragma warning disable CS0105
using Avalonia.Controls;
using Avalonia.ReactiveUI;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Avalonia;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Media.Immutable;
using Avalonia.Platform;
using Avalonia.Styling;
using global::Avalonia.Controls.Primitives;
using global::Avalonia.Data.Converters;
using global::Avalonia.Markup.Xaml;
using global::Avalonia.Markup.Xaml.MarkupExtensions;
using global::Avalonia.Markup.Xaml.Templates;
using global::Avalonia.Markup.Xaml.XamlIl.Runtime;
using Sydevik.Qualera.Collaboration.Client.ViewModels;
using GARVELIO.MelveRel.PubControl.Views;
using Avalonia.Controls.Templates;

namespace MelveRel.Collaboration.Impl;

public partial class CooperationAdminConfigView : ReactiveWindow<CooperationAdminConfigViewModel>
{
    /// <summary>
    /// Prefix for every icon loaded by LoadBitmap; the asset file name is appended directly, so it
    /// must end with a slash.
    /// </summary>
    private const string AssetRoot = "avares://MelveRel.Collaboration.Impl/Assets/";
    /// <summary>
    /// Placeholder text shared by the search boxes on the online-user, user, department and role
    /// tabs; the team and project tabs pass their own text.
    /// </summary>
    private const string SearchWatermark = "请输入搜索关键字";

    /// <summary>
    /// Immutable brushes are created once and shared by every grid, tree and list this window
    /// builds.
    /// </summary>
    private static readonly IBrush WhiteBrush = new ImmutableSolidColorBrush(0xFFFFFFFF);
    private static readonly IBrush GridBorderBrush = new ImmutableSolidColorBrush(0xFF7B8B9C);
    private static readonly IBrush SectionBorderBrush = new ImmutableSolidColorBrush(0xFF9E9E9E);
    /// <summary>
    /// A one-star width. All columns given it split whatever width the fixed-pixel columns leave,
    /// in equal parts.
    /// </summary>
    private static readonly DataGridLength StarWidth = new DataGridLength(1, DataGridLengthUnitType.Star);

    /// <summary>
    /// Sets up the window, registers three converters in Resources under string keys, and adds
    /// window-wide styles. Cells trim with an ellipsis, and each cell's tooltip binds to its own
    /// Content.Text, so truncated text stays readable on hover. It then stacks the title view (row
    /// 0, Auto) over the tabs (row 1, *). The tabs are added in the order their headers appear. The
    /// name scope is attached and completed only after every tab has registered its names.
    /// </summary>
    private void InitializeComponent()
    {
        var nameScope = new NameScope();

        Title = "服务端配置";
        Width = 800;
        Height = 660;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        CanResize = false;

        Resources.Add("NodeImageConverter", CreateNodeImageConverter());
        Resources.Add("StateToNodeColorConverter", CreateStateToNodeColorConverter());
        Resources.Add("BoolToNotConverter", CreateBoolToNotConverter());

        Styles.Add(new Style(x => x.OfType<DataGridCell>())
        {
            Setters =
            {
                new Setter(TextBlock.TextTrimmingProperty, TextTrimming.CharacterEllipsis),
                new Setter(ToolTip.TipProperty, new Binding("Content.Text") { RelativeSource = new RelativeSource(RelativeSourceMode.Self) }),
                new Setter(ToolTip.PlacementProperty, PlacementMode.Pointer),
                new Setter(TemplatedControl.ForegroundProperty, new ImmutableSolidColorBrush(0xFF000000)),
                new Setter(TemplatedControl.BorderBrushProperty, new ImmutableSolidColorBrush(0xFFD3D3D3)),
            },
        });
        Styles.Add(new Style(x => x.OfType<ListBoxItem>())
        {
            Setters = { new Setter(Layoutable.HeightProperty, 29d) },
        });
        Styles.Add(new Style(x => x.OfType<ListBoxItem>().Class(":selected"))
        {
            Setters = { new Setter(TemplatedControl.BackgroundProperty, new ImmutableSolidColorBrush(0xFFA9B7C4)) },
        });

        var titleView = new TitleView();
        titleView[!StyledElement.DataContextProperty] = new Binding("TitleViewModel");

        var tabs = new TabControl { Margin = new Thickness(9, 0, 9, 9) };
        Grid.SetRow(tabs, 1);
        tabs.Items.Add(CreateOnlineUserTab());
        tabs.Items.Add(CreateUserTab(nameScope));
        tabs.Items.Add(CreateDepartmentTab());
        tabs.Items.Add(CreateRoleTab());
        tabs.Items.Add(CreateTeamTab());
        tabs.Items.Add(CreateProjectTab(nameScope));

        Content = new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,*"),
            Children = { titleView, tabs },
        };

        NameScope.SetNameScope(this, nameScope);
        nameScope.Complete();
    }

    /// <summary>
    /// Online-user tab. Row 0 holds the search box, which needs no Place because Grid defaults to
    /// row 0. Row 1 is the star-sized data grid and row 2 a right-aligned Refresh/Remove bar.
    /// </summary>
    private static TabItem CreateOnlineUserTab()
    {
        var grid = new Grid { RowDefinitions = new RowDefinitions("Auto,*,Auto"), RowSpacing = 3 };
        grid.Children.Add(CreateSearchBox("SearchOnlineUser", SearchWatermark, new Thickness(0, 8, 0, 8)));

        // Account has a fixed 100-pixel width; the other four columns share the rest equally.
        var onlineGrid = Place(CreateDataGrid("FilterUserOnlineSource", "SelectedUserOnLine", ScrollBarVisibility.Auto, true), 1, 0);
        onlineGrid.Columns.Add(CreateTextColumn("登录账号", "Account", new DataGridLength(100)));
        onlineGrid.Columns.Add(CreateTextColumn("姓名", "Name", StarWidth));
        onlineGrid.Columns.Add(CreateTextColumn("主机MAC", "MAC", StarWidth));
        onlineGrid.Columns.Add(CreateTextColumn("主机IP", "IP", StarWidth));
        onlineGrid.Columns.Add(CreateTextColumn("连接时间", "ConnectTime", StarWidth));
        grid.Children.Add(onlineGrid);

        // The first button's right margin of 5 spaces it from the second.
        grid.Children.Add(Place(CreateButtonBar(
            CreateCommandButton("刷新", "RefreshCommand", new Thickness(0, 10, 5, 10)),
            CreateCommandButton("移除", "RemoveCommand", new Thickness(0, 10, 0, 10))), 2, 0));

        return new TabItem { Header = "当前在线用户", Content = grid };
    }

    /// <summary>
    /// Instance method because it subscribes an instance handler to DoubleTapped. It is the only
    /// management tab given the name scope, so its icon images are the ones registered as imgAdd,
    /// imgDel and imgRefresh.
    /// </summary>
    private TabItem CreateUserTab(NameScope nameScope)
    {
        var grid = CreateManagementGrid("SearchUser", "CreateNewUserCommand", "DeleteUserCommand", "RefreshUserCommand", nameScope);

        // columnSpan 4 stretches the grid under the search box and all three icon columns of the
        // management grid.
        var userGrid = Place(CreateDataGrid("FilterUserSource", "SelectedUser", ScrollBarVisibility.Hidden, false), 1, 0, columnSpan: 4);
        userGrid.DoubleTapped += UserGrid_OnDoubleTapped;
        userGrid.Columns.Add(CreateTextColumn("姓名", "Name", StarWidth));
        userGrid.Columns.Add(CreateTextColumn("登录账号", "Account", new DataGridLength(100)));
        userGrid.Columns.Add(CreateTextColumn("归属团队", "Team", StarWidth));
        userGrid.Columns.Add(CreateTextColumn("手机号码", "Tel", StarWidth));
        userGrid.Columns.Add(CreateTextColumn("邮箱地址", "Email", StarWidth));
        // Department and role columns exist but are hidden (isVisible false); switching them on
        // only needs this flag.
        userGrid.Columns.Add(CreateTextColumn("部门", "DepartmentName", StarWidth, false));
        userGrid.Columns.Add(CreateTextColumn("角色", "RoleName", StarWidth, false));
        userGrid.Columns.Add(CreateTextColumn("是否可创建工程", "CreateProjectFlag", StarWidth));
        grid.Children.Add(userGrid);

        // Same 4-column span so the reset-password bar lines up with the grid's right edge.
        grid.Children.Add(Place(CreateButtonBar(
            CreateCommandButton("重置密码", "ResetPwdCommand", new Thickness(0, 10, 0, 10))), 2, 0, columnSpan: 4));

        return new TabItem { Header = "用户管理", Content = grid };
    }

    /// <summary>
    /// Passes null for the scope. NameScope.Register throws on a name already held by another
    /// element, so only one tab may register the shared image names.
    /// </summary>
    private static TabItem CreateDepartmentTab()
    {
        var grid = CreateManagementGrid("SearchDepartment", "CreateNewDepartmentCommand", "DeleteDepartmentCommand", "RefreshDepartmentCommand", null);

        var departmentGrid = Place(CreateDataGrid("FilterDepartmentSource", "SelectedDepartment", ScrollBarVisibility.Hidden, false), 1, 0, columnSpan: 4);
        departmentGrid.Columns.Add(CreateTextColumn("部门名称", "Name", StarWidth));
        departmentGrid.Columns.Add(CreateTextColumn("备注", "Comment", StarWidth));
        departmentGrid.Columns.Add(CreateTextColumn("创建日期", "CreateTime", StarWidth));
        departmentGrid.Columns.Add(CreateTextColumn("修改日期", "ModifyTime", StarWidth));
        grid.Children.Add(departmentGrid);

        // The tab is built and bound but hidden, so it takes no header slot in the tab strip.
        return new TabItem { Header = "部门管理", IsVisible = false, Content = grid };
    }

    private static TabItem CreateRoleTab()
    {
        var grid = CreateManagementGrid("SearchRole", "CreateNewRoleCommand", "DeleteRoleCommand", "RefreshRoleCommand", null);

        var roleGrid = Place(CreateDataGrid("FilterRoleSource", "SelectedRole", ScrollBarVisibility.Hidden, false), 1, 0, columnSpan: 4);
        roleGrid.Columns.Add(CreateTextColumn("角色名称", "Name", StarWidth));
        roleGrid.Columns.Add(CreateTextColumn("备注", "Description", StarWidth));
        grid.Children.Add(roleGrid);

        // Hidden like the department tab; both still bind their commands and sources to the view
        // model.
        return new TabItem { Header = "角色管理", IsVisible = false, Content = grid };
    }

    private TabItem CreateTeamTab()
    {
        // Seven rows by four columns. Column 2 (40 px) holds the two arrow buttons between the
        // chosen-user list (column 1) and the all-users list (column 3). Rows 2 and 5 are the star
        // rows that take the spare height.
        var grid = new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,Auto,*,Auto,Auto,*,Auto"),
            ColumnDefinitions = new ColumnDefinitions("*,*,40,*"),
            RowSpacing = 10,
            ColumnSpacing = 10,
        };

        grid.Children.Add(Place(CreateSectionHeader("团队管理"), 0, 0));

        // The tree starts at row 1 and spans 5 rows (rows 1–5), leaving row 6 for the button bar.
        // Each node is built by CreateTeamNodeView.
        var teamTree = Place(CreateTeamTree("AllTeamSource", "SelectedTeam", CreateTeamNodeView), 1, 0, rowSpan: 5);
        // Commands are bound by path. A right-click anywhere on the tree opens the menu, and the
        // command acts on whatever SelectedTeam the view model holds.
        teamTree.ContextMenu = new ContextMenu
        {
            Items =
            {
                CreateMenuItem("新建团队", "CreateNewTeamCommand"),
                CreateMenuItem("团队权限", "TeamAuthorityCommand"),
                CreateMenuItem("重命名", "TeamRenameCommand"),
                CreateMenuItem("删除", "DeleteTeamCommand"),
            },
        };
        grid.Children.Add(teamTree);

        grid.Children.Add(Place(CreateSectionHeader("选中团队人员"), 0, 1));
        // The chosen-user list matches the tree's span (rows 1–5) in column 1.
        grid.Children.Add(Place(CreateUserList("ChosenUserItems", "SelectChosenUserItems", CreateChosenUserItemView), 1, 1, rowSpan: 5));

        // Place takes row before column. These buttons sit at row 3 and row 4 of the narrow column
        // 2, stacked in the middle of the lists.
        grid.Children.Add(Place(new Button { Content = ">", [!Button.CommandProperty] = new Binding("UncludeCommand") }, 3, 2));
        grid.Children.Add(Place(new Button { Content = "<", [!Button.CommandProperty] = new Binding("IncludeCommand") }, 4, 2));

        grid.Children.Add(Place(CreateSectionHeader("全部人员"), 0, 3));
        grid.Children.Add(Place(CreateSearchBox("SearchTeamUserManage", "请输入搜索的人员名称", new Thickness(0)), 1, 3));
        // The all-users list starts one row lower than the other lists, at row 2, because row 1 of
        // column 3 holds its search box. rowSpan 4 therefore ends on the same row 5.
        grid.Children.Add(Place(CreateUserList("AllUserItems", "SelectedAllUserItems", CreateAllUserItemView), 2, 3, rowSpan: 4));

        // The save/cancel bar spans all four columns on the last row, so it is right-aligned to
        // the window's edge.
        grid.Children.Add(Place(CreateButtonBar(
            CreateCommandButton("刷新", "TeamManageRefreshCommand", new Thickness(0, 10, 5, 10)),
            CreateCommandButton("保存", "TeamManageSaveCommand", new Thickness(0, 10, 5, 10)),
            CreateCommandButton("取消", "TeamManageCancelCommand", new Thickness(0, 10, 0, 10))), 6, 0, columnSpan: 4));

        return new TabItem { Header = "团队管理", Content = grid };
    }

    private TabItem CreateProjectTab(NameScope nameScope)
    {
        // Column ratio 1 : 1.5 gives the tree 40% and the project list 60% of the width left after
        // the 10-pixel column spacing, since 1 / 2.5 = 0.4.
        var grid = new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,Auto,*"),
            ColumnDefinitions = new ColumnDefinitions("*,1.5*"),
            RowSpacing = 10,
            ColumnSpacing = 10,
        };

        grid.Children.Add(Place(CreateSectionHeader("团队工程管理"), 0, 0, columnSpan: 2));

        // rowSpan 2 covers rows 1–2, beside both the search box and the project grid.
        var tree = Place(CreateTeamTree("TeamSource", "SelectTeam", CreateProjectTeamNodeView), 1, 0, rowSpan: 2);
        // The Name and the scope registration are both set, so a lookup by "Tree" through the
        // window's name scope finds this tree once the scope is completed.
        tree.Name = "Tree";
        nameScope.Register("Tree", tree);
        grid.Children.Add(tree);

        grid.Children.Add(Place(CreateSearchBox("SearchProjectManage", "请输入搜索的工程名称", new Thickness(0)), 1, 1));

        var projectGrid = Place(CreateDataGrid("FilterProjectSource", "SelectProject", ScrollBarVisibility.Auto, true), 2, 1);
        // These attached ScrollViewer values always show the horizontal bar. They sit alongside
        // the Auto value CreateDataGrid already set through the grid's own
        // HorizontalScrollBarVisibility.
        ScrollViewer.SetHorizontalScrollBarVisibility(projectGrid, ScrollBarVisibility.Visible);
        ScrollViewer.SetVerticalScrollBarVisibility(projectGrid, ScrollBarVisibility.Auto);
        // The menu applies to the selected project (SelectProject); the commands live on the view
        // model.
        projectGrid.ContextMenu = new ContextMenu
        {
            Items =
            {
                CreateMenuItem("团队设置", "SetSpaceCommand"),
                CreateMenuItem("删除", "DeleteProjectCommand"),
                CreateMenuItem("权限设置", "AuthorityCommand"),
                CreateMenuItem("恢复", "RestoreCommand"),
                CreateMenuItem("查看详情", "ViewDetailCommand"),
            },
        };
        projectGrid.Columns.Add(CreateTextColumn("名称", "Name", StarWidth));
        projectGrid.Columns.Add(CreateTextColumn("分类", "Space", StarWidth));
        projectGrid.Columns.Add(CreateTextColumn("创建人", "Author", StarWidth));
        projectGrid.Columns.Add(CreateTextColumn("更新时间", "ModifyTime", StarWidth));
        grid.Children.Add(projectGrid);

        return new TabItem { Header = "工程管理", Content = grid };
    }

    /// <summary>
    /// Builds the common management layout. Row 0 holds a search box in column 0 and three 25-pixel
    /// icon button columns. Row 1 (star) is left for the caller's data grid, and row 2 for an
    /// optional button bar.
    /// </summary>
    private static Grid CreateManagementGrid(string searchBinding, string createCommand, string deleteCommand, string refreshCommand, NameScope? nameScope)
    {
        var grid = new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,*,Auto"),
            ColumnDefinitions = new ColumnDefinitions("*,25,25,25"),
            ColumnSpacing = 3,
            RowSpacing = 3,
        };
        // The right margin of 10 separates the search box from the first icon button.
        grid.Children.Add(CreateSearchBox(searchBinding, SearchWatermark, new Thickness(0, 8, 10, 8)));
        // Column numbers 1–3 place add, delete and refresh left to right after the search column.
        grid.Children.Add(CreateIconButton(1, createCommand, "添加.png", nameScope, "imgAdd"));
        grid.Children.Add(CreateIconButton(2, deleteCommand, "删除.png", nameScope, "imgDel"));
        grid.Children.Add(CreateIconButton(3, refreshCommand, "刷新.png", nameScope, "imgRefresh"));
        return grid;
    }

    /// <summary>
    /// Sets all four Grid attached values, including spans that default to 1. A second Place
    /// therefore resets any span an earlier call set. It returns the same control, so it can wrap a
    /// constructor inline.
    /// </summary>
    private static T Place<T>(T control, int row, int column, int rowSpan = 1, int columnSpan = 1) where T : Control
    {
        Grid.SetRow(control, row);
        Grid.SetColumn(control, column);
        Grid.SetRowSpan(control, rowSpan);
        Grid.SetColumnSpan(control, columnSpan);
        return control;
    }

    /// <summary>
    /// The watermark shows only while the bound text is empty. The binding carries every keystroke
    /// to the view model's search property.
    /// </summary>
    private static TextBox CreateSearchBox(string binding, string watermark, Thickness margin)
    {
        return new TextBox
        {
            Margin = margin,
            Watermark = watermark,
            [!TextBox.TextProperty] = new Binding(binding),
        };
    }

    /// <summary>
    /// Builds a 24×24 borderless button holding a 16×16 uniformly scaled icon, already placed in
    /// row 0 of the given column.
    /// </summary>
    private static Button CreateIconButton(int column, string command, string asset, NameScope? nameScope, string imageName)
    {
        var image = new Image
        {
            Width = 16,
            Height = 16,
            Source = LoadBitmap(asset),
            Stretch = Stretch.Uniform,
        };
        // With no scope the image stays unnamed, which lets several tabs build identical buttons
        // without a duplicate-name clash.
        if (nameScope != null)
        {
            image.Name = imageName;
            nameScope.Register(imageName, image);
        }

        var button = new Button
        {
            Width = 24,
            Height = 24,
            BorderThickness = new Thickness(0),
            Content = image,
            [!Button.CommandProperty] = new Binding(command),
        };
        return Place(button, 0, column);
    }

    private static Bitmap LoadBitmap(string fileName)
    {
        // Opens the avares resource from this assembly's Assets folder and decodes it at once. The
        // bitmap is loaded again on every call, with no cache.
        return new Bitmap(AssetLoader.Open(new Uri(AssetRoot + fileName)));
    }

    private static Button CreateCommandButton(string content, string command, Thickness margin)
    {
        return new Button
        {
            Content = content,
            Margin = margin,
            [!Button.CommandProperty] = new Binding(command),
        };
    }

    /// <summary>
    /// A right-aligned horizontal bar. Spacing between buttons comes only from each button's own
    /// margin.
    /// </summary>
    private static StackPanel CreateButtonBar(params Control[] buttons)
    {
        var panel = new StackPanel
        {
            Margin = new Thickness(0),
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Right,
        };
        // Buttons appear in argument order, left to right.
        panel.Children.AddRange(buttons);
        return panel;
    }

    /// <summary>
    /// Builds a read-only-style grid that binds both its rows and its selection by path. Users may
    /// resize columns but not reorder them.
    /// </summary>
    private static DataGrid CreateDataGrid(string itemsSource, string selectedItem, ScrollBarVisibility horizontalScrollBar, bool allowAutoHide)
    {
        var grid = new DataGrid
        {
            CanUserReorderColumns = false,
            CanUserResizeColumns = true,
            GridLinesVisibility = DataGridGridLinesVisibility.All,
            HorizontalScrollBarVisibility = horizontalScrollBar,
            AreRowGroupHeadersFrozen = false,
            Background = WhiteBrush,
            BorderBrush = GridBorderBrush,
            BorderThickness = new Thickness(1),
            [!DataGrid.ItemsSourceProperty] = new Binding(itemsSource),
            [!DataGrid.SelectedItemProperty] = new Binding(selectedItem),
        };
        // When true, the grid's scroll bars may collapse while unused. The online-user and project
        // grids pass true, the management grids false.
        ScrollViewer.SetAllowAutoHide(grid, allowAutoHide);
        return grid;
    }

    /// <summary>
    /// Every column is read-only and bound by path, so cells only display view-model values. The
    /// header text is what users see.
    /// </summary>
    private static DataGridTextColumn CreateTextColumn(string header, string binding, DataGridLength width, bool isVisible = true)
    {
        return new DataGridTextColumn
        {
            IsVisible = isVisible,
            Header = header,
            Width = width,
            IsReadOnly = true,
            Binding = new Binding(binding),
        };
    }

    /// <summary>
    /// A 32-pixel bold caption with only a bottom rule, used above each tree or list on the team
    /// and project tabs.
    /// </summary>
    private static Border CreateSectionHeader(string text)
    {
        return new Border
        {
            BorderBrush = SectionBorderBrush,
            BorderThickness = new Thickness(0, 0, 0, 1),
            Height = 32,
            Child = new Label
            {
                Margin = new Thickness(5, 5, 0, 0),
                FontSize = 14,
                FontWeight = FontWeight.Bold,
                Content = text,
            },
        };
    }

    /// <summary>
    /// The menu item only carries a header and a command path; enabled state follows the bound
    /// command's CanExecute.
    /// </summary>
    private static MenuItem CreateMenuItem(string header, string command)
    {
        return new MenuItem
        {
            Header = header,
            [!MenuItem.CommandProperty] = new Binding(command),
        };
    }

    /// <summary>
    /// Builds a bordered tree over a hierarchical source whose items expose child collections as
    /// SubNodes. The same helper serves both the team tab and the project tab.
    /// </summary>
    private static TreeView CreateTeamTree(string itemsSource, string selectedItem, Func<Control> buildNode)
    {
        var tree = new TreeView
        {
            BorderBrush = SectionBorderBrush,
            BorderThickness = new Thickness(1),
            Background = WhiteBrush,
            Padding = new Thickness(0),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch,
            [!ItemsControl.ItemsSourceProperty] = new Binding(itemsSource),
            [!TreeView.SelectedItemProperty] = new Binding(selectedItem),
        };
        // Marks the tree as a drop target; any drop handling must be attached elsewhere.
        DragDrop.SetAllowDrop(tree, true);
        ScrollViewer.SetHorizontalSnapPointsType(tree, SnapPointsType.None);
        ScrollViewer.SetVerticalSnapPointsType(tree, SnapPointsType.None);
        ScrollViewer.SetHorizontalSnapPointsAlignment(tree, SnapPointsAlignment.Near);

        // This style sets IsExpanded on every TreeViewItem, so the whole hierarchy opens fully
        // when loaded.
        tree.Styles.Add(new Style(x => x.OfType<TreeViewItem>())
        {
            Setters = { new Setter(TreeViewItem.IsExpandedProperty, true) },
        });

        // buildNode runs once per realised item, and each result gets its own NameScope, so names
        // inside a node view never collide across nodes.
        tree.ItemTemplate = new TreeDataTemplate
        {
            ItemsSource = new Binding("SubNodes"),
            Content = (Func<IServiceProvider, object>)(_ => new TemplateResult<Control>(buildNode(), new NameScope())),
        };
        return tree;
    }

    /// <summary>
    /// Multiple selection lets the arrow buttons move several users at once. The selected-items
    /// collection is bound by path to the view model, and each row is built fresh by buildItem.
    /// </summary>
    private static ListBox CreateUserList(string itemsSource, string selectedItems, Func<Control> buildItem)
    {
        return new ListBox
        {
            BorderBrush = SectionBorderBrush,
            BorderThickness = new Thickness(1),
            Background = WhiteBrush,
            SelectionMode = SelectionMode.Multiple,
            ItemTemplate = new FuncDataTemplate<object>((_, _) => buildItem()),
            [!ItemsControl.ItemsSourceProperty] = new Binding(itemsSource),
            [!ListBox.SelectedItemsProperty] = new Binding(selectedItems),
        };
    }
}
