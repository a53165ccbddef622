/*
 * Builds the modeling canvas view in code. It has a top toolbar of command buttons, a left panel
 * with mouse-mode toggles above a scrolling list of element groups, a splitter, and a scrolling
 * canvas with a header row and a sidebar popup. Most controls take their enabled state, checked
 * state, visibility and command from the data context through bindings named by strings, so the
 * view model needs properties with those exact names. Small static factories load bundled icons
 * and add the shared "Primary" and "Small" classes. Named controls go into one name scope, which
 * is completed last, and the canvas panel writes its width and height back to the data context.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Media.Immutable;
using Avalonia.Platform;
using Avalonia.Styling;
using System;
using Ursa.Controls;
using BaseChildView = MelveRel.AppFrame.UI.Views.BaseChildView;
using Diagram = MelveRel.DiagramMap.Core.Views.Diagram;
using LifeHeader = MelveRel.DiagramMap.Core.Controls.LifeHeader;

namespace GARVELIO.MelveRel.UI.Views;

/// <summary>
/// 建模设计画布视图 对应 ModelingDesignView.axaml
/// </summary>
public partial class ModelingDesignView : BaseChildView
{
    /// <summary>
    /// 构建视图布局
    /// </summary>
    private void InitializeComponent()
    {
        var nameScope = new NameScope();

        Background = new ImmutableSolidColorBrush(0xFFE6E6E6);
        Resources["IconToImageConverter"] = CreateIconToImageConverter();

        Styles.Add(new Style(x => x.OfType<Expander>().Class("Primary").Class("Small").Class(":down").Class(":expanded")
            .Template().OfType<LayoutTransformControl>().Name("ExpanderHeaderLayoutContainer"))
        {
            Setters = { new Setter(Layoutable.MarginProperty, new Thickness(8, 4, 8, 0)) }
        });
        Styles.Add(new Style(x => x.OfType<Expander>().Class("Primary").Class("Small").Class(":down").Class(":expanded")
            .Template().OfType<ContentPresenter>().Name("PART_ContentPresenter"))
        {
            Setters = { new Setter(Layoutable.MarginProperty, new Thickness(10, -2, 9, 8)) }
        });
        Styles.Add(new Style(x => x.OfType<RadioButton>().Class(":unchecked")
            .Template().OfType<ContentPresenter>().Name("PART_ContentPresenter").Class(":pointerover"))
        {
            Setters = { new Setter(ContentPresenter.BackgroundProperty, new ImmutableSolidColorBrush(0xFFDBE0E4)) }
        });

        // 顶部工具栏
        var mainToolBar = new ToolBar
        {
            Height = 28,
            Margin = new Thickness(2, 0, 2, 2),
            Background = new ImmutableSolidColorBrush(0xFFE6E6E6),
            VerticalAlignment = VerticalAlignment.Center
        };
        mainToolBar.Bind(InputElement.IsEnabledProperty, new Binding("IsEnabled"));

        mainToolBar.Items.Add(CreateToolButton("后退", "BackEnable", "DoBackCommand", "/Assets/op_后退.png"));
        mainToolBar.Items.Add(CreateToolButton("前进", "ForwardEnable", "DoForwardCommand", "/Assets/op_前进.png"));

        var layoutButton = CreateDropDownButton("排布", "/Assets/op_LayoutCompositestructureDiagranStyle.png",
            CreateMenuItem("从上到下排布", "LayoutUpToDownCommand", null, "/Assets/layout_从上到下排布.png"),
            CreateMenuItem("从左到右排布", "LayoutRightToLeftCommand", null, "/Assets/layout_从左到右排布.png"),
            CreateMenuItem("从右到左排布", "LayoutLeftToRightCommand", null, "/Assets/layout_从右到左排布.png"),
            CreateMenuItem("端口连线排布", "LayoutPortConnectCommand", null, "/Assets/layout_端口连线排布.png"));
        layoutButton.Bind(Visual.IsVisibleProperty, new Binding("LayoutVisible"));
        mainToolBar.Items.Add(layoutButton);

        mainToolBar.Items.Add(CreateToolButton("旋转", "RotateEnable", "RotateCommand", "/Assets/op_旋转.png"));
        mainToolBar.Items.Add(CreateToolButton("左对齐", "AlignLeftEnable", "AlignLeftCommand", "/Assets/op_左对齐.png"));
        mainToolBar.Items.Add(CreateToolButton("垂直居中", "AlignHorMidEnable", "AlignVerMidCommand", "/Assets/op_垂直居中.png"));
        mainToolBar.Items.Add(CreateToolButton("右对齐", "AlignRightEnable", "AlignRightCommand", "/Assets/op_右对齐.png"));
        mainToolBar.Items.Add(CreateToolButton("上对齐", "AlignTopEnable", "AlignTopCommand", "/Assets/op_上对齐.png"));
        mainToolBar.Items.Add(CreateToolButton("水平对齐", "AlignVerMidEnable", "AlignHorMidCommand", "/Assets/op_水平对齐.png"));
        mainToolBar.Items.Add(CreateToolButton("下对齐", "AlignBottomEnable", "AlignBottomCommand", "/Assets/op_下对齐.png"));
        mainToolBar.Items.Add(CreateToolButton("横向等距", "HorEquidstanceEnable", "HorEquidstanceCommand", "/Assets/op_横向等距.png"));
        mainToolBar.Items.Add(CreateToolButton("纵向等距", "VerEquidstanceEnable", "VerEquidstanceCommand", "/Assets/op_纵向等距.png"));
        mainToolBar.Items.Add(CreateToolButton("等宽尺寸", "EqualWidthEnable", "EqualWidthCommand", "/Assets/op_等宽尺寸.png"));
        mainToolBar.Items.Add(CreateToolButton("等高尺寸", "EqualHeightEnable", "EqualHeightCommand", "/Assets/op_等高尺寸.png"));
        mainToolBar.Items.Add(CreateToolButton("等同尺寸", "EqualSizeEnable", "EqualSizeCommand", "/Assets/op_等同尺寸.png"));
        mainToolBar.Items.Add(new ToolBarSeparator());
        mainToolBar.Items.Add(CreateToolButton("折叠", "FoldEnable", "FoldCommand", "/Assets/op_折叠.png"));
        mainToolBar.Items.Add(CreateToolButton("展开", "UnfoldEnable", "UnfoldCommand", "/Assets/op_展开.png"));
        mainToolBar.Items.Add(CreateToolButton("黑盒展示", "BlackBoxEnable", "BlackBoxCommand", "/Assets/op_黑盒展示.png"));
        mainToolBar.Items.Add(CreateToolButton("图片展示", "PicDisplayEnable", "PicDisplayCommand", "/Assets/op_图片展示.png"));
        mainToolBar.Items.Add(CreateToolButton("优选尺寸", "DefaultSizeEnable", "DefaultSizeCommand", "/Assets/op_优选尺寸.png"));
        mainToolBar.Items.Add(new ToolBarSeparator());
        mainToolBar.Items.Add(CreateToolButton("改为直线", "StraightLineEnable", "StraightLineCommand", "/Assets/op_改为直线.png"));
        mainToolBar.Items.Add(CreateToolButton("改为直角线", "RightAngleLineEnable", "RightAngleLineCommand", "/Assets/op_改为直角线.png"));
        mainToolBar.Items.Add(CreateToolButton("改为曲线", "CurveLineEnable", "CurveLineCommand", "/Assets/op_改为曲线.png"));
        mainToolBar.Items.Add(CreateToolButton("复制", "CopyEnable", "CopyCommand", "/Assets/op_复制.png"));
        mainToolBar.Items.Add(CreateToolButton("粘贴", "PasteEnable", "PasteCommand", "/Assets/op_粘贴.png"));
        mainToolBar.Items.Add(CreateToolButton("从模型删除", "DeleteModelEnable", "DeleteModelCommand", "/Assets/op_从模型删除.png"));
        mainToolBar.Items.Add(CreateToolButton("从视图删除", "RemoveViewEnable", "RemoveEleCommand", "/Assets/op_从视图删除.png"));

        mainToolBar.Items.Add(CreateDropDownButton("选择图元控件", "/Assets/op_选择连接的控件.png",
            CreateMenuItem("选择同类型控件", "SelectSameTypeCommand", "SelectSameEnable", "/Assets/op_选择同类控件.png"),
            CreateMenuItem("选择同构造型控件", "SelectSameStereotypeCommand", "SelectSameEnable", "/Assets/op_选择同构造型控件.png"),
            CreateMenuItem("选择连接的控件", "SelectConnectedCommand", "SelectSameEnable", "/Assets/op_选择连接的控件.png"),
            CreateMenuItem("选择所有控件", "SelectAllCommand", null, "/Assets/op_选择所有控件.png")));

        var autoWireButton = CreateToolButton("自动布线", null, "AutoWireCommand", "/Assets/Op_Autowire.png");
        autoWireButton.Bind(Visual.IsVisibleProperty, new Binding("AutoWireEnable"));
        mainToolBar.Items.Add(autoWireButton);

        mainToolBar.Items.Add(CreateToolButton("保存图片", null, "SavePicCommand", "/Assets/op_保存图片.png"));
        mainToolBar.Items.Add(CreateToolButton("在工程模型定位", "FindEnable", "FindCommand", "/Assets/op_在全部模型定位.png"));
        mainToolBar.Items.Add(new ToolBarSeparator());

        // 字号
        var fontSizeBox = new ComboBox { Name = "size" };
        fontSizeBox.BeginInit();
        mainToolBar.Items.Add(fontSizeBox);
        fontSizeBox.Width = 60;
        fontSizeBox.SelectedIndex = 6;
        fontSizeBox.Classes.Add("Primary");
        fontSizeBox.Classes.Add("Small");
        fontSizeBox.Bind(InputElement.IsEnabledProperty, new Binding("FontSizeEnable"));
        fontSizeBox.Bind(SelectingItemsControl.SelectedItemProperty, new Binding("FontSize"));
        fontSizeBox.SelectionChanged += ComboBox_SelectionChanged;
        for (double size = 6; size <= 20; size++)
        {
            fontSizeBox.Items.Add(size);
        }
        fontSizeBox.EndInit();
        nameScope.Register("size", fontSizeBox);

        var boldButton = CreateFontStyleButton("加粗", "FontBold", "/Assets/op_加粗.png");
        mainToolBar.Items.Add(boldButton);
        nameScope.Register("加粗", boldButton);

        var italicButton = CreateFontStyleButton("斜体", "FontItalics", "/Assets/op_倾斜.png");
        mainToolBar.Items.Add(italicButton);
        nameScope.Register("斜体", italicButton);

        var underlineButton = CreateFontStyleButton("下划线", "FontUnderline", "/Assets/op_下划线.png");
        mainToolBar.Items.Add(underlineButton);
        nameScope.Register("下划线", underlineButton);

        var mainToolBarBorder = new Border
        {
            BorderThickness = new Thickness(0, 0, 0, 1),
            BorderBrush = new ImmutableSolidColorBrush(0xFF9E9E9E),
            Height = 34,
            Child = mainToolBar
        };
        Grid.SetRow(mainToolBarBorder, 0);

        // 左侧鼠标模式工具栏
        var modeToolBar = new ToolBar
        {
            Margin = new Thickness(2, 4, 2, 2),
            VerticalAlignment = VerticalAlignment.Top
        };
        modeToolBar.Bind(InputElement.IsEnabledProperty, new Binding("IsEnabled"));

        var selectButton = CreateModeButton("选择", "/Assets/op_鼠标.png", new Thickness(2, 0, 2, 0));
        selectButton.Bind(ToggleButton.IsCheckedProperty, new Binding("MouseButtonSelected"));
        selectButton.Click += MouseButton_Click;
        modeToolBar.Items.Add(selectButton);

        var handButton = CreateModeButton("拖动画布", "/Assets/op_拖动画布.png", new Thickness(2, 0, 2, 0));
        handButton.Bind(ToggleButton.IsCheckedProperty, new Binding("MouseHandSelected"));
        handButton.Click += HandButton_Click;
        modeToolBar.Items.Add(handButton);

        var expandButton = CreateModeButton("扩展空间", "/Assets/op_扩展空间.png", new Thickness(2, 0, 2, 0));
        expandButton.Bind(ToggleButton.IsCheckedProperty, new Binding("MouseExpandSelected"));
        expandButton.Click += ExpandSpace_Click;
        modeToolBar.Items.Add(expandButton);

        var compactButton = CreateModeButton("压缩空间", "/Assets/op_压缩空间.png", new Thickness(2, 0, 2, 0));
        compactButton.Bind(ToggleButton.IsCheckedProperty, new Binding("MouseCompactSelected"));
        compactButton.Click += CompressionSpace_Click;
        modeToolBar.Items.Add(compactButton);

        var messageMoveButton = CreateModeButton("移动依赖消息", "/Assets/op_移动依赖消息.png", new Thickness(2, 0, 2, 0));
        messageMoveButton.Bind(Visual.IsVisibleProperty, new Binding("MessageMoveVisible"));
        messageMoveButton.Bind(ToggleButton.IsCheckedProperty, new Binding("MessageMoveSelected"));
        modeToolBar.Items.Add(messageMoveButton);

        var nestedButton = CreateModeButton("自动插入嵌套激活", "/Assets/op_自动插入嵌套.png", new Thickness(3, 0, 3, 0));
        nestedButton.Bind(Visual.IsVisibleProperty, new Binding("MessageBarNestedVisible"));
        nestedButton.Bind(ToggleButton.IsCheckedProperty, new Binding("MessageBarNestedSelected"));
        modeToolBar.Items.Add(nestedButton);

        var executionButton = CreateModeButton("启用执行规约建模", "/Assets/op_启用执行规约建模.png", new Thickness(3, 0, 3, 0));
        executionButton.Bind(Visual.IsVisibleProperty, new Binding("ExecutionSpecificationVisible"));
        executionButton.Bind(Button.CommandProperty, new Binding("ExecutionSpecificationCommand"));
        modeToolBar.Items.Add(executionButton);

        var behaviorButton = CreateModeButton("行为创建模式", "/Assets/BehaviorCreationMode.png", new Thickness(3, 0, 3, 0));
        behaviorButton.Bind(Visual.IsVisibleProperty, new Binding("BehaviorCreateVisible"));
        behaviorButton.Bind(ToggleButton.IsCheckedProperty, new Binding("BehaviorCreateSelected"));
        modeToolBar.Items.Add(behaviorButton);

        var modeToolBarBorder = new Border
        {
            Height = 32,
            Margin = new Thickness(0),
            BorderBrush = new ImmutableSolidColorBrush(0xFF9E9E9E),
            BorderThickness = new Thickness(0, 0, 0, 1),
            Background = new ImmutableSolidColorBrush(0xFFE6E6E6),
            VerticalAlignment = VerticalAlignment.Center,
            Child = modeToolBar
        };
        Grid.SetRow(modeToolBarBorder, 0);

        // 图元工具箱分组
        var toolBarGroups = new ItemsControl
        {
            Background = new ImmutableSolidColorBrush(0xFFE6E6E6),
            Margin = new Thickness(-11, 0, -10, 0),
            VerticalAlignment = VerticalAlignment.Stretch,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            ItemTemplate = CreateToolBarGroupTemplate()
        };
        toolBarGroups.Bind(ItemsControl.ItemsSourceProperty, new Binding("ToolBarGroups"));

        scrollView = new ScrollViewer
        {
            Name = "scrollView",
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            VerticalAlignment = VerticalAlignment.Stretch,
            Margin = new Thickness(0, 0, 0, 60),
            Content = toolBarGroups
        };
        Grid.SetRow(scrollView, 1);
        nameScope.Register("scrollView", scrollView);

        var toolPanel = new Border
        {
            Background = new ImmutableSolidColorBrush(uint.MaxValue),
            BorderThickness = new Thickness(0, 0, 1, 0),
            BorderBrush = new ImmutableSolidColorBrush(0xFF9E9E9E),
            Child = new Grid
            {
                RowDefinitions = new RowDefinitions("Auto,*"),
                Children = { modeToolBarBorder, scrollView }
            }
        };
        Grid.SetColumn(toolPanel, 0);
        toolPanel.SizeChanged += ToolBarPanel_SizeChanged;

        splitter = new GridSplitter { Name = "splitter" };
        Grid.SetColumn(splitter, 1);
        nameScope.Register("splitter", splitter);

        // 画布
        lifeHeader = new LifeHeader
        {
            Name = "lifeHeader",
            Height = 18,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            Margin = new Thickness(0, 2, 0, 0)
        };
        Grid.SetRow(lifeHeader, 0);
        lifeHeader.Bind(Visual.IsVisibleProperty, new Binding("IsVisibleLifeHeader"));
        nameScope.Register("lifeHeader", lifeHeader);

        diagram = new Diagram
        {
            Name = "diagram",
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Top,
            Margin = new Thickness(0),
            Width = 2000,
            Height = 2000,
            Background = new ImmutableSolidColorBrush(0x00FFFFFF)
        };
        Grid.SetRow(diagram, 1);
        diagram.GotFocus += Diagram_GotFocus;
        diagram.LostFocus += Diagram_OnLostFocus;
        DragDrop.SetAllowDrop(diagram, true);
        nameScope.Register("diagram", diagram);

        scrollDiagram = new ScrollViewer
        {
            Name = "scrollDiagram",
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Stretch,
            VerticalScrollBarVisibility = ScrollBarVisibility.Visible,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
            Content = new Grid
            {
                RowDefinitions = new RowDefinitions("Auto,*"),
                Children = { lifeHeader, diagram }
            }
        };
        diagramView = scrollDiagram;
        nameScope.Register("diagramView", scrollDiagram);
        nameScope.Register("scrollDiagram", scrollDiagram);

        // 侧边栏
        var sidebarItems = new ItemsControl
        {
            VerticalAlignment = VerticalAlignment.Stretch,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            ItemsPanel = CreateSidebarItemsPanel(),
            ItemTemplate = CreateSidebarItemTemplate()
        };
        sidebarItems.Bind(ItemsControl.ItemsSourceProperty, new Binding("SidebarItems"));

        var sidebarPopup = new Popup
        {
            Name = "SidebarPopup",
            Placement = PlacementMode.LeftEdgeAlignedTop,
            WindowManagerAddShadowHint = false,
            IsLightDismissEnabled = false,
            PlacementTarget = diagram,
            VerticalAlignment = VerticalAlignment.Top,
            Child = new Border
            {
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(2),
                BorderBrush = new ImmutableSolidColorBrush(0xFF9E9E9E),
                Child = sidebarItems
            }
        };
        sidebarPopup.Bind(Popup.IsOpenProperty, new Binding("IsShowSidebar"));
        sidebarPopup.Opened += Popup_Opened;
        nameScope.Register("SidebarPopup", sidebarPopup);

        var diagramPanel = new Grid
        {
            Children = { scrollDiagram, sidebarPopup }
        };
        Grid.SetColumn(diagramPanel, 2);
        diagramPanel.Bind(Layoutable.WidthProperty, new Binding("DiagramGridWidth") { Mode = BindingMode.OneWayToSource });
        diagramPanel.Bind(Layoutable.HeightProperty, new Binding("DiagramGridHeight") { Mode = BindingMode.OneWayToSource });
        diagramPanel.SizeChanged += DiagramPanel_SizeChanged;

        var contentGrid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(new GridLength(158)) { MinWidth = 40, MaxWidth = 170 },
                new ColumnDefinition(new GridLength(2)),
                new ColumnDefinition(GridLength.Star)
            },
            Children = { toolPanel, splitter, diagramPanel }
        };
        Grid.SetRow(contentGrid, 1);

        Content = new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,*"),
            Children = { mainToolBarBorder, contentGrid }
        };

        NameScope.SetNameScope(this, nameScope);
        nameScope.Complete();
    }

    /// <summary>
    /// 加载资源图片
    /// </summary>
    private static Bitmap LoadAsset(string path)
    {
        // The given paths start with "/", so this forms an avares URI inside the
        // GARVELIO.MelveRel.UI assembly. If an asset is missing, AssetLoader.Open throws while the
        // view is being built.
        return new Bitmap(AssetLoader.Open(new Uri("avares://GARVELIO.MelveRel.UI" + path)));
    }

    /// <summary>
    /// 工具按钮图标
    /// </summary>
    private static Image CreateIcon(string path)
    {
        // Stretch.None draws the bitmap at its own pixel size, without scaling.
        return new Image { Source = LoadAsset(path), Stretch = Stretch.None };
    }

    /// <summary>
    /// 菜单项图标
    /// </summary>
    private static Image CreateMenuIcon(string path)
    {
        // The image gets a fixed 16x16 box, but Stretch.None still leaves the bitmap unscaled.
        return new Image { Width = 16, Height = 16, Source = LoadAsset(path), Stretch = Stretch.None };
    }

    /// <summary>
    /// 顶部工具栏按钮
    /// </summary>
    private static Button CreateToolButton(string tip, string enableBinding, string commandBinding, string iconPath)
    {
        var button = new Button { Content = CreateIcon(iconPath) };
        ToolTip.SetTip(button, tip);
        // The tooltip still shows when the enable binding turns the button off.
        ToolTip.SetShowOnDisabled(button, true);
        button.Classes.Add("Primary");
        button.Classes.Add("Small");
        // A null enable name leaves IsEnabled unbound, as the auto-wire and save-picture buttons
        // do.
        if (enableBinding != null)
        {
            button.Bind(InputElement.IsEnabledProperty, new Binding(enableBinding));
        }
        button.Bind(Button.CommandProperty, new Binding(commandBinding));
        return button;
    }

    /// <summary>
    /// 下拉菜单按钮
    /// </summary>
    private static DropDownButton CreateDropDownButton(string tip, string iconPath, params MenuItem[] items)
    {
        var flyout = new MenuFlyout { Placement = PlacementMode.BottomEdgeAlignedRight };
        foreach (var item in items)
        {
            flyout.Items.Add(item);
        }

        // The transparent border brush hides the drop-down button's outline.
        var button = new DropDownButton
        {
            BorderBrush = new ImmutableSolidColorBrush(0x00FFFFFF),
            Flyout = flyout,
            Content = CreateIcon(iconPath)
        };
        ToolTip.SetTip(button, tip);
        button.Classes.Add("Primary");
        button.Classes.Add("Small");
        return button;
    }

    /// <summary>
    /// 下拉菜单项
    /// </summary>
    private static MenuItem CreateMenuItem(string header, string commandBinding, string enableBinding, string iconPath)
    {
        var item = new MenuItem { Header = header, Icon = CreateMenuIcon(iconPath) };
        item.Bind(MenuItem.CommandProperty, new Binding(commandBinding));
        // A null enable name leaves IsEnabled unbound.
        if (enableBinding != null)
        {
            item.Bind(InputElement.IsEnabledProperty, new Binding(enableBinding));
        }
        return item;
    }

    /// <summary>
    /// 字体样式切换按钮
    /// </summary>
    private static ToggleButton CreateFontStyleButton(string name, string bindingPrefix, string iconPath)
    {
        var button = new ToggleButton
        {
            Name = name,
            Margin = new Thickness(3, 0, 0, 0),
            Content = CreateIcon(iconPath)
        };
        button.Classes.Add("Primary");
        button.Classes.Add("Small");
        // One prefix gives three binding paths. For example, "FontBold" binds FontBoldEnable,
        // FontBoldChecked and FontBoldCommand.
        button.Bind(InputElement.IsEnabledProperty, new Binding(bindingPrefix + "Enable"));
        button.Bind(ToggleButton.IsCheckedProperty, new Binding(bindingPrefix + "Checked"));
        button.Bind(Button.CommandProperty, new Binding(bindingPrefix + "Command"));
        return button;
    }

    /// <summary>
    /// 鼠标模式切换按钮
    /// </summary>
    private static ToggleButton CreateModeButton(string tip, string iconPath, Thickness margin)
    {
        // No bindings are set here. Callers bind IsChecked, IsVisible or Command and attach their
        // own Click handlers.
        var button = new ToggleButton
        {
            Margin = margin,
            BorderThickness = new Thickness(0),
            Content = CreateIcon(iconPath)
        };
        ToolTip.SetTip(button, tip);
        button.Classes.Add("Primary");
        button.Classes.Add("Small");
        return button;
    }
}
