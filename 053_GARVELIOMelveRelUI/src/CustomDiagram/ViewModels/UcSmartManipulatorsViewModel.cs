/*
 * Edits, for each element button on a diagram's toolbar, an ordered list of relationship-type
 * buttons ("smart" entries) and, for each smart entry, an ordered list of target element buttons,
 * and keeps the result as Manipulator objects keyed by a stereotype, metaclass or button id.
 * InitData must run first: it fills the element list and registers every known button in
 * CurrentDiagramButtons, the id lookup that almost every later step relies on. Changing the
 * selection cascades downward: picking an element reloads the smart list from Manipulators, and
 * picking a smart entry reloads its targets. Edits made through menus and commands change the
 * bound lists, then SmartDataChanged or TargetDataChanged writes them back into Manipulators. The
 * SidebarTemplates property converts Manipulators to and from the saved template form.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Avalonia;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Animation;
using Avalonia.Animation.Easings;
using Avalonia.Styling;
using Avalonia.Controls.Primitives;

using System.Collections.ObjectModel;
using System.Reactive;
using Avalonia.Media.Transformation;
using ReactiveUI;

using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.ConfigurationCache;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Core;

namespace GARVELIO.MelveRel.UI.CustomDiagram.ViewModels
{
    public class UcSmartManipulatorsViewModel : GARVELIO.MelveRel.Interface.ViewModelBase
    {
        #region 字段
        /// <summary>
        /// Holds the current diagram's own toolbar group list, set by InitData; GetAddMenu walks it
        /// in order to build one submenu per group.
        /// </summary>
        private List<ToolBarGroup> CurrentDiagramBarGroups;
        /// <summary>
        /// Id lookup for every button this editor knows about: buttons of the diagram's own groups,
        /// buttons of groups borrowed from other diagrams, and buttons of cached sidebar diagrams.
        /// List rows whose id has no entry here are skipped when lists are rebuilt, and
        /// TryGetCustomizationByButton yields an empty key for them.
        /// </summary>
        private List<ToolBarButton> CurrentDiagramButtons;
        /// <summary>
        /// Working copy of the selected element's smart entries, one PathData per entry, filled by
        /// ButtonsDataSelectedChanged and by menu inserts. Every lookup matches on ButtonId and
        /// takes the first hit, so the order of this list does not matter; the order of
        /// SmartDataSource does.
        /// </summary>
        private List<PathData> SmartDatas;
        /// <summary>
        /// After a smart entry is selected, this refers to that entry's own TargetIds list rather
        /// than a copy, so TargetMenuItemEvent inserts straight into the stored targets.
        /// </summary>
        private List<string> ListTargetData;
        /// <summary>
        /// Button names that count as relationships in GetToolStripItem when a button has no
        /// MetaClass.
        /// </summary>
        private List<string> DefaultLineListButtons;
        private List<string> DefaultShapeListButtons;
        /// <summary>
        /// Set by InitData. GetCacheSideBarItem returns null while it is unset, which keeps the
        /// cached-sidebar steps from running.
        /// </summary>
        private DiagramObject CurrentDiagram;
        /// <summary>
        /// The edited result: one Manipulator per key from TryGetCustomizationByButton, each
        /// holding the ordered smart entries and their target ids. SmartDataChanged creates a
        /// Manipulator on the first edit for an element that has none.
        /// </summary>
        private List<Manipulator> Manipulators;

        /// <summary>
        /// Rows of the element list; each row's Tag holds the toolbar button id, which is the value
        /// every lookup uses.
        /// </summary>
        private ObservableCollection<MTreeNodeEntity> _ButtonsDataSource;
        private MTreeNodeEntity _SelectedButtonData;

        /// <summary>
        /// Rows of the smart list, in display order; a separator row has Tag "separator".
        /// </summary>
        private ObservableCollection<MTreeNodeEntity> _SmartDataSource;
        private MTreeNodeEntity _SelectedSmartData;

        /// <summary>
        /// Rows of the target list for the selected smart entry; Tag holds the target button id.
        /// </summary>
        private ObservableCollection<MTreeNodeEntity> _TargetDataSource;
        private MTreeNodeEntity _SelectedTargetData;

        /// <summary>
        /// Enable flags for the add, remove, up and down buttons of the two lists. The SetBtnEnable
        /// methods derive them from the selected index and the list count.
        /// </summary>
        private bool _AddSmartIsEnable;
        private bool _RemoveSmartIsEnable;
        private bool _UpSmartIsEnable;
        private bool _DownSmartIsEnable;
        private bool _AddTargetIsEnable;
        private bool _RemoveTargetIsEnable;
        private bool _UpTargetIsEnable;
        private bool _DownTargetIsEnable;

        #endregion

        #region 构造
        /// <summary>
        /// SetBtnDefaultEnabled can run before the lists exist because it only sets flags. The name
        /// lists are allocated before AddDefaultLineShapeButton appends to them.
        /// </summary>
        public UcSmartManipulatorsViewModel()
        {
            SetBtnDefaultEnabled();

            Manipulators = new List<Manipulator>();

            CurrentDiagramBarGroups = new List<ToolBarGroup>();
            CurrentDiagramButtons = new List<ToolBarButton>();
            SmartDatas = new List<PathData>();
            ListTargetData = new List<string>();
            DefaultLineListButtons = new List<string>();
            DefaultShapeListButtons = new List<string>();

            AddDefaultLineShapeButton();

            InitCommand();

            // These go through the property setters, so change notifications fire for the new
            // empty collections.
            ButtonsDataSource = new ObservableCollection<MTreeNodeEntity>();
            SmartDataSource = new ObservableCollection<MTreeNodeEntity>();
            TargetDataSource = new ObservableCollection<MTreeNodeEntity>();
        }
        #endregion

        #region 属性
        /// <summary>
        /// Every read builds a new template list from Manipulators, so changing the returned
        /// objects does not change the editor. Assigning appends converted entries to Manipulators
        /// without clearing it; because lookups take the first match on DataId, an entry that is
        /// already present wins over a later one with the same MapType.
        /// </summary>
        public List<SidebarTemplate> SidebarTemplates
        {
            get { return ManipulatroData2Sidebar(); }
            set { SidebarDataToManipulator(value); }
        }

        public ObservableCollection<MTreeNodeEntity> ButtonsDataSource
        {
            get { return _ButtonsDataSource; }
            // RaiseAndSetIfChanged only notifies when the reference changes; replacing the
            // collection is how InitData presents a new element list.
            set { this.RaiseAndSetIfChanged(ref _ButtonsDataSource, value, "ButtonsDataSource"); }
        }
        public MTreeNodeEntity SelectedButtonData
        {
            get
            {
                return _SelectedButtonData;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _SelectedButtonData, value, "SelectedButtonData");
                // This runs after every assignment, including one with the same value.
                // Re-assigning the current element therefore still clears and reloads the smart
                // list.
                ButtonsDataSelectedChanged();
            }
        }

        public ObservableCollection<MTreeNodeEntity> SmartDataSource
        {
            get { return _SmartDataSource; }
            set { this.RaiseAndSetIfChanged(ref _SmartDataSource, value, "SmartDataSource"); }
        }
        public MTreeNodeEntity SelectedSmartData
        {
            get
            {
                return _SelectedSmartData;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _SelectedSmartData, value, "SelectedSmartData");
                // Reloads the target list for the new smart entry on every assignment.
                // RemoveSmartData and ButtonsDataSelectedChanged rely on this when they select the
                // first row.
                SmartDataSelectedChanged();
            }
        }

        public ObservableCollection<MTreeNodeEntity> TargetDataSource
        {
            get { return _TargetDataSource; }
            set { this.RaiseAndSetIfChanged(ref _TargetDataSource, value, "TargetDataSource"); }
        }
        public MTreeNodeEntity SelectedTargetData
        {
            get
            {
                return _SelectedTargetData;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _SelectedTargetData, value, "SelectedTargetData");
                // Only recomputes the target-side flags; no data is reloaded.
                TargetDataSelectedChanged();
            }
        }

        /// <summary>
        /// Plain notifying flags; the SetBtnEnable methods and the list handlers are the only code
        /// here that writes them.
        /// </summary>
        public bool AddSmartIsEnable { get => _AddSmartIsEnable; set => this.RaiseAndSetIfChanged(ref _AddSmartIsEnable, value, "AddSmartIsEnable"); }
        public bool RemoveSmartIsEnable { get => _RemoveSmartIsEnable; set => this.RaiseAndSetIfChanged(ref _RemoveSmartIsEnable, value, "RemoveSmartIsEnable"); }
        public bool UpSmartIsEnable { get => _UpSmartIsEnable; set => this.RaiseAndSetIfChanged(ref _UpSmartIsEnable, value, "UpSmartIsEnable"); }
        public bool DownSmartIsEnable { get => _DownSmartIsEnable; set => this.RaiseAndSetIfChanged(ref _DownSmartIsEnable, value, "DownSmartIsEnable"); }
        public bool AddTargetIsEnable { get => _AddTargetIsEnable; set => this.RaiseAndSetIfChanged(ref _AddTargetIsEnable, value, "AddTargetIsEnable"); }
        public bool RemoveTargetIsEnable { get => _RemoveTargetIsEnable; set => this.RaiseAndSetIfChanged(ref _RemoveTargetIsEnable, value, "RemoveTargetIsEnable"); }
        public bool UpTargetIsEnable { get => _UpTargetIsEnable; set => this.RaiseAndSetIfChanged(ref _UpTargetIsEnable, value, "UpTargetIsEnable"); }
        public bool DownTargetIsEnable { get => _DownTargetIsEnable; set => this.RaiseAndSetIfChanged(ref _DownTargetIsEnable, value, "DownTargetIsEnable"); }
        #endregion

        #region 事件
        /// <summary>
        /// Created without a canExecute observable, so the commands themselves can always run. The
        /// IsEnable flags are the only gating this view model exposes, and each handler does
        /// nothing when its list has no selection.
        /// </summary>
        public ReactiveCommand<Unit, Unit> RemoveSmartDataCommand { get; set; }
        public ReactiveCommand<Unit, Unit> UpSmartDataCommand { get; set; }
        public ReactiveCommand<Unit, Unit> DownSmartDataCommand { get; set; }
        public ReactiveCommand<Unit, Unit> RemoveTargetDataCommand { get; set; }
        public ReactiveCommand<Unit, Unit> UpTargetDataCommand { get; set; }
        public ReactiveCommand<Unit, Unit> DownTargetDataCommand { get; set; }
        #endregion

        #region 命令
        private void InitCommand()
        {
            // Each command wraps a parameterless handler that reads the current selection when it
            // runs, not when the command is created.
            RemoveSmartDataCommand = ReactiveCommand.Create(RemoveSmartData);
            UpSmartDataCommand = ReactiveCommand.Create(UpSmartData);
            DownSmartDataCommand = ReactiveCommand.Create(DownSmartData);
            RemoveTargetDataCommand = ReactiveCommand.Create(RemoveTargetData);
            UpTargetDataCommand = ReactiveCommand.Create(UpTargetData);
            DownTargetDataCommand = ReactiveCommand.Create(DownTargetData);
        }
        #endregion

        #region 方法
        /// <summary>
        /// A null diagram is ignored and the previous state is kept. Otherwise the element list and
        /// the button registry are rebuilt group by group. In the group named "通用", every button is
        /// registered but only the map types listed below are shown. In any other local group, only
        /// buttons that are neither relationships nor duplicates are shown. A group with
        /// FromDiagram takes its buttons from the group with the same id in the referenced diagram.
        /// </summary>
        public void InitData(DiagramObject diagramObject)
        {
            if (diagramObject!=null)
            {
                CurrentDiagram = diagramObject;
                // This is the diagram's own list, not a copy; the menus later reflect whatever
                // groups it holds.
                CurrentDiagramBarGroups = diagramObject.ToolBarConfiguration.ToolBarGroups;
                CurrentDiagramButtons = new List<ToolBarButton>();
                ButtonsDataSource = new ObservableCollection<MTreeNodeEntity>();

                #region 更新图元按钮
                foreach (ToolBarGroup group in CurrentDiagramBarGroups)
                {
                    if (string.IsNullOrEmpty(group.FromDiagram))
                    {
                        if (group.Name.Equals("通用"))
                        {
                            // All buttons of this group go into the registry, even those that are
                            // not listed, so ids stored against them still resolve.
                            CurrentDiagramButtons.AddRange(group.ToolBarButtons);
                            foreach (ToolBarButton btn in group.ToolBarButtons)
                            {
                                if (btn.MapType == "10620"//轨道
                                    || btn.MapType == "10475"//文本框
                                    || btn.MapType == "10071"//图元连接
                                    || btn.MapType == "10070"//图元集合
                                    || btn.MapType == "10625"//标签链接
                                    || btn.MapType == "10692"//标题
                                    || btn.MapType == "10072"//分隔线
                                    )
                                {
                                    MTreeNodeEntity item = new MTreeNodeEntity()
                                    {
                                        Id = btn.Id,
                                        Name = btn.Name,
                                        KindID = btn.Id,
                                        Tag = btn.Id
                                    };
                                    ButtonsDataSource.Add(item);
                                }
                            }
                            // Skips the general handling below, so buttons of this group are never
                            // checked for relationship type or duplicates.
                            continue;
                        }
                        foreach (ToolBarButton btn in group.ToolBarButtons)
                        {
                            //判定是否为关系元素
                            bool isLink = CheckingIsLineElement(btn);
                            if (btn.MapType == "10656")//公共选取框
                            {
                                isLink = true;
                            }
                            // The duplicate check compares against buttons already shown, because
                            // GetImageListBoxButtonIds reads the current rows. The button itself
                            // is only registered after this check, so it is never compared with
                            // itself. Example: two groups each hold a button with equal MetaClass,
                            // Opposite and Name and both Stereotypes null; the first is listed and
                            // the second is only registered.
                            if (!isLink && !CheckingSameButton(btn, GetImageListBoxButtonIds()))
                            {
                                MTreeNodeEntity item = new MTreeNodeEntity()
                                {
                                    Id = btn.Id,
                                    Name = btn.Name,
                                    KindID = btn.Id,
                                    Tag = btn.Id
                                };
                                ButtonsDataSource.Add(item);
                            }
                            // Every button of the group is registered, whether or not it is shown,
                            // relationship buttons included, so smart entries can later resolve to
                            // them.
                            CurrentDiagramButtons.Add(btn);
                        }
                    }
                    else
                    {
                        // A FromDiagram id that is missing from the current work, or that points
                        // to a diagram that is not a DiagramObject, makes the whole group
                        // contribute nothing.
                        MetaDiagram metaDiagram = SingleApp.Instance().CurrentWork.DiagramMode.DiagramItems.Find(o => o.Id == group.FromDiagram);
                        if (metaDiagram is DiagramObject fromDiagramObject)
                        {
                            ToolBarGroup findGroup = fromDiagramObject.ToolBarConfiguration.ToolBarGroups.Find(o => o.Id == group.Id);
                            if (findGroup != null)
                            {
                                foreach (ToolBarButton btn in findGroup.ToolBarButtons)
                                {
                                    bool isLink = CheckingIsLineElement(btn);
                                    if (btn.MapType == "10656")
                                    {
                                        isLink = true;
                                    }
                                    // This group's buttons join the registry only after the loop,
                                    // so shown buttons are matched for duplicates only against
                                    // buttons that earlier groups registered.
                                    if (!isLink && !CheckingSameButton(btn, GetImageListBoxButtonIds()))
                                    {
                                        MTreeNodeEntity item = new MTreeNodeEntity()
                                        {
                                            Id = btn.Id,
                                            Name = btn.Name,
                                            KindID = btn.Id,
                                            Tag = btn.Id
                                        };
                                        ButtonsDataSource.Add(item);
                                    }
                                }
                                // The whole borrowed group is registered, including the
                                // relationship buttons that the loop did not list.
                                CurrentDiagramButtons.AddRange(findGroup.ToolBarButtons);
                            }
                        }
                    }
                }
                #endregion
                // Buttons of the cached sidebar diagrams, which the add menus offer, are registered
                // so that entries made from them are found again.
                InitCacheSideBarData(null, true, true);
            }
        }

        /// <summary>
        /// Resolves the meta class id used for the relationship test. MetaClass wins when set;
        /// otherwise the Id of the customization item found for the first resolvable stereotype is
        /// used. If neither yields an id, an empty string is passed to IsRelationShip.
        /// </summary>
        private bool CheckingIsLineElement(ToolBarButton btn)
        {
            string metaClassId = string.Empty;
            if (!string.IsNullOrEmpty(btn.MetaClass))
            {
                metaClassId = btn.MetaClass;
            }
            else
            if (btn.Stereotypes != null && btn.Stereotypes.Length > 0)
            {
                foreach (string stereotypeId in btn.Stereotypes)
                {
                    if (CustomizationExtend.TryGetCustomizationItemBy(SingleApp.Instance().CurrentWork, stereotypeId, out CustomizationItem sItem))
                    {
                        metaClassId = sItem.Id;
                        // Only the first stereotype that resolves counts, so the order of
                        // Stereotypes matters.
                        break;
                    }
                }
            }
            return SchemaExtends.IsRelationShip(SingleApp.Instance().CurrentWork, metaClassId);
        }

        /// <summary>
        /// Returns true when some registered button whose id is in btnIds has the same MetaClass,
        /// Opposite and Name as btn, with stereotypes that are both null or equal element by
        /// element in order. A null set on one side and a non-null set on the other never match.
        /// </summary>
        private bool CheckingSameButton(ToolBarButton btn, List<string> btnIds)
        {
            List<ToolBarButton> listbBtns = CurrentDiagramButtons.FindAll(o => btnIds.Contains(o.Id));
            bool b = false;
            if (listbBtns != null)
            {
                List<ToolBarButton> list = listbBtns.FindAll(o => o.MetaClass == btn.MetaClass && o.Opposite == btn.Opposite && o.Name == btn.Name);
                if (list != null && list.Count > 0)
                {
                    foreach (ToolBarButton btnItem in list)
                    {
                        // Once a match is found the loop stops, so a later candidate with other
                        // stereotypes cannot reset the result to false.
                        if (b)
                        {
                            break;
                        }
                        if (btn.Stereotypes == null && btnItem.Stereotypes == null)
                        {
                            b = true;
                        }

                        if (btn.Stereotypes != null && btnItem.Stereotypes != null)
                        {
                            // SequenceEqual is order-sensitive: stereotypes [a, b] and [b, a] do
                            // not match.
                            b = btn.Stereotypes.SequenceEqual(btnItem.Stereotypes);
                        }
                    }
                }
            }
            return b;

        }
        private void AddDefaultLineShapeButton()
        {
            // The constructor calls this once, after the lists are created; calling it again would
            // append the names a second time.
            DefaultLineListButtons.AddRange(new List<string>()
            {
                "包括",
                "注释线",
                "实例连接"
            });


            DefaultShapeListButtons.AddRange(new List<string>()
            {
                "关联模块",
            });
        }

        /// <summary>
        /// Collects the Tag, which is the button id, of every element row; the result is empty when
        /// the list is null or empty.
        /// </summary>
        private List<string> GetImageListBoxButtonIds()
        {
            List<string> strs = new List<string>();
            if (this._ButtonsDataSource?.Count > 0)
            {
                foreach (MTreeNodeEntity node in this._ButtonsDataSource)
                {
                    strs.Add(node.Tag);
                }
            }
            return strs;
        }
        #region 按钮事件
        /// <summary>
        /// Turns every list button off. The constructor uses it, and so does every change of
        /// element before Add is enabled again.
        /// </summary>
        private void SetBtnDefaultEnabled()
        {
            AddSmartIsEnable = false;
            RemoveSmartIsEnable = false;
            UpSmartIsEnable = false;
            DownSmartIsEnable = false;
            AddTargetIsEnable = false;
            RemoveTargetIsEnable = false;
            UpTargetIsEnable = false;
            DownTargetIsEnable = false;
        }
        /// <summary>
        /// Does nothing when no smart entry is selected, so flags from the previous state stay as
        /// they were. Example with three rows: index 0 gives Up off and Down on, index 2 gives Up
        /// on and Down off, index 1 gives both on, and a single row gives both off. Adding targets
        /// is enabled whenever the selection is found, and this method never turns it off.
        /// </summary>
        private void SetBtnEnableBySmartSelected()
        {
            if (_SelectedSmartData == null) return;
            int selectDataIndex = this.SmartDataSource.IndexOf(this._SelectedSmartData);

            int count = SmartDataSource.Count();

            // IndexOf is -1 when the selected row has been removed from the list, which turns
            // remove and move off.
            if (selectDataIndex > -1)
            {
                AddTargetIsEnable = true;
                RemoveSmartIsEnable = true;
                if (selectDataIndex == 0)
                {
                    //只有一个使能
                    if (count==1)
                    {
                        UpSmartIsEnable = false;
                        DownSmartIsEnable = false;
                        return;
                    }
                    UpSmartIsEnable = false;
                    DownSmartIsEnable = true;
                }
                else if (selectDataIndex == count - 1)//最后一个
                {
                    DownSmartIsEnable = false;
                    UpSmartIsEnable = true;
                }
                else
                {  
                    DownSmartIsEnable = true;
                    UpSmartIsEnable = true;
                }
            }
            else
            {
                RemoveSmartIsEnable = false;
                UpSmartIsEnable = false;
                DownSmartIsEnable = false;
            }
        }
        /// <summary>
        /// Same index rules as the smart list, applied to the target list. The only difference is
        /// in the not-found case, where adding targets is re-enabled only when the target list
        /// still has rows.
        /// </summary>
        private void SetBtnEnableByTargetSelected()
        {
            if (_SelectedTargetData == null) return;
            int selectDataIndex = this.TargetDataSource.IndexOf(this._SelectedTargetData);

            int count = TargetDataSource.Count();

            if (selectDataIndex > -1)
            {
                RemoveTargetIsEnable = true;
                if (selectDataIndex == 0)
                {
                    //只有一个使能
                    if (count == 1)
                    {
                        UpTargetIsEnable = false;
                        DownTargetIsEnable = false;
                        return;
                    }
                    UpTargetIsEnable = false;
                    DownTargetIsEnable = true;
                }
                else if (selectDataIndex == count - 1)//最后一个
                {
                    DownTargetIsEnable = false;
                    UpTargetIsEnable = true;
                }
                else
                {
                    DownTargetIsEnable = true;
                    UpTargetIsEnable = true;
                }
            }
            else
            {
                RemoveTargetIsEnable = false;
                UpTargetIsEnable = false;
                DownTargetIsEnable = false;
                AddTargetIsEnable = TargetDataSource.Count > 0;
            }
        }
        /// <summary>
        /// Builds the add menu for the smart list. Without a selected element it shows a prompt and
        /// returns an empty menu, so the caller always receives a ContextMenu and never null.
        /// </summary>
        public ContextMenu SmartBtnAddClick()
        {
            ContextMenu contextMenu = new ContextMenu();

            if (_SelectedButtonData == null)
            {
                SysMessageBox.Show("请选择配置项", "提示", null);
                return contextMenu;
            }

            List<string> dataSource = new List<string>();

            this.GetAddMenu(contextMenu, dataSource);

            return contextMenu; 
        }
        /// <summary>
        /// Builds the add menu for the target list. A smart entry must be selected, because new
        /// targets are stored under it.
        /// </summary>
        public ContextMenu TargetBtnAddClick()
        {
            ContextMenu contextMenu = new ContextMenu();

            if (_SelectedSmartData == null)
            {
                SysMessageBox.Show("请选择边栏操作项", "提示", null);
                return contextMenu;
            }

            List<string> dataSource = new List<string>();

            this.GetAddMenu(contextMenu, dataSource, false);


            return contextMenu;

        }


        #endregion

        #region 添加下拉菜单
        /// <summary>
        /// The progress indicator is shown while the menu is built and closed at the end. The smart
        /// menu starts with a separator entry. Each toolbar group becomes a submenu, and the cached
        /// sidebar groups are appended last. isSmart decides whether buttons are offered as smart
        /// entries or as targets.
        /// </summary>
        private void GetAddMenu(ContextMenu contextMenu, List<string> dataSource, bool isSmart = true)
        {
            ProgressService.Instance().Show("正在组织选择菜单数据，请稍等...", "");

            if (isSmart)
            {
                MenuItem menuCommand = new MenuItem()
                {
                    Header = "---分隔符---",
                    Command = ReactiveCommand.Create(CreateSeparator)
                };

                // The first item inserts a separator row after the current selection; the
                // Separator control that follows only divides the menu visually.
                contextMenu.Items.Add(menuCommand);
                contextMenu.Items.Add(new Separator());
            }
            foreach (ToolBarGroup group in CurrentDiagramBarGroups)
            {
                if (string.IsNullOrEmpty(group.FromDiagram))
                {
                    MenuItem menuItem = new MenuItem()
                    {
                        Header = group.Name,
                        Icon = new Image() { Source = GetGroupOrButtonMenuItemIcon(group) }
                    };
                    // GetToolStripItem adds the matching buttons straight into menuItem; a group
                    // with no matches stays as a disabled submenu instead of being removed.
                    this.GetToolStripItem(group, menuItem, isSmart);
                    menuItem.IsEnabled = menuItem.Items.Count > 0;
                    contextMenu.Items.Add(menuItem);
                }
                else
                {
                    List<MetaDiagram> metaDiagrams = SingleApp.Instance().CurrentWork.DiagramMode.DiagramItems;
                    if (!string.IsNullOrEmpty(group.FromDiagram))
                    {
                        MetaDiagram metaDiagram = metaDiagrams.Find(o => o.Id == group.FromDiagram);//父级图元
                        if (metaDiagram != null)
                        {
                            if (metaDiagram is DiagramObject targetDiagramObject)
                            {
                                // A source diagram that no longer has a group with this id adds
                                // nothing to the menu.
                                ToolBarGroup findGroup = targetDiagramObject.ToolBarConfiguration.ToolBarGroups.Find(o => o.Id == group.Id);
                                // A source diagram that no longer has a group with this id adds
                                // nothing to the menu.
                                if (findGroup == null) continue;
                                MenuItem menuItem = new MenuItem()
                                {
                                    Header = findGroup.Name,
                                    Icon = new Image() { Source = GetGroupOrButtonMenuItemIcon(findGroup) }
                                };

                                List<MenuItem> menuItems = this.GetToolStripItem(findGroup, menuItem, isSmart);
                                foreach (MenuItem item in menuItems)
                                {
                                    menuItem.Items.Add(item);
                                }
                                menuItem.IsEnabled = menuItem.Items.Count > 0;
                                contextMenu.Items.Add(menuItem);
                            }
                        }
                    }
                }
            }
            InitCacheSideBarData(contextMenu, isSmart);
            ProgressService.Instance().Close();
        }

        /// <summary>
        /// Looks up an icon for a group or a button: first the image at its Icon URL, then an entry
        /// in the toolbar image list keyed by its id. It returns null for any other object type,
        /// when neither source has an image, or when a lookup throws, in which case the message is
        /// written to the console.
        /// </summary>
        private Bitmap GetGroupOrButtonMenuItemIcon(object groupOrBtnData)
        {
            try
            {
                if (groupOrBtnData == null) return null;

                Bitmap bitmap = null;

                if (groupOrBtnData is ToolBarGroup group)
                {
                    bitmap = ProductImageService.Instance().GetImageByUrl(group.Icon);
                    if (bitmap == null)
                    {
                        if (ImageProvider.Instance().ToolbarImageList.ContainsKey(group.Id))
                        {
                            bitmap = ImageProvider.Instance().ToolbarImageList[group.Id];
                        }
                    }
                }
                else
                {
                    if (groupOrBtnData is ToolBarButton button)
                    {
                        bitmap = ProductImageService.Instance().GetImageByUrl(button.Icon);
                        if (bitmap == null)
                        {
                            if (ImageProvider.Instance().ToolbarImageList.ContainsKey(button.Id))
                            {
                                bitmap = ImageProvider.Instance().ToolbarImageList[button.Id];
                            }
                        }
                    }
                }
                return bitmap;

            }
            catch (Exception ex)
            {
                Console.WriteLine("GetGroupOrButtonMenuItemIcon异常:" + ex.Message);
                return null;
            }
        }


        /// <summary>
        /// Sorts a group's buttons for one menu. A button counts as a relationship when its
        /// MetaClass passes IsRelationShip or, with no MetaClass, when its name is in
        /// DefaultLineListButtons. A button also qualifies when its customization generalizes from
        /// the Port schema id, and map type 10656 is always treated as a relationship. The smart
        /// menu keeps buttons that pass either test and the target menu keeps the rest. Each entry
        /// is added straight to the menuItem passed in, and the returned list is not filled.
        /// </summary>
        private List<MenuItem> GetToolStripItem(ToolBarGroup group, MenuItem menuItem, bool isSmart = true)
        {
            List<MenuItem> dataSource = new List<MenuItem>();
            foreach (ToolBarButton button in group.ToolBarButtons)
            {
                bool isLink = false;
                if (!string.IsNullOrEmpty(button.MetaClass))
                {
                    isLink = SchemaExtends.IsRelationShip(SingleApp.Instance().CurrentWork, button.MetaClass);
                }
                else
                {
                    isLink = DefaultLineListButtons.Contains(button.Name);
                }

                bool isLink2 = false;
                if (TryGetCustomizationByButton(button.Id, out CustomizationItem customizationItem, out string id))
                {
                    string portID = CustomizationExtend.ToSchemaId("Port", SchemaOrigin.AF);
                    isLink2 = CustomizationExtend.IsGeneralizationFrom(customizationItem.Id, portID, false, false);
                }

                if (button.MapType == "10656")
                {
                    isLink = true;
                }

                // Example: a button whose MetaClass is a relationship goes into the smart menu
                // only, and a plain element button with no Port customization goes into the target
                // menu only.
                if (isSmart ? isLink || isLink2 : !isLink && !isLink2)
                {
                    var menuItem2 = new MenuItem()
                    {
                        Header = button.Name,
                        Icon = new Image() { Source = GetGroupOrButtonMenuItemIcon(button) }
                    };

                    if (isSmart)
                    {
                        // In C#, each foreach iteration gets its own button variable, so each menu
                        // entry inserts the button it was built for.
                        menuItem2.Command = ReactiveCommand.Create(() => { SmartMenuItemEvent(button); });
                    }
                    else
                    {
                        menuItem2.Command = ReactiveCommand.Create(() => { TargetMenuItemEvent(button); });
                    }

                    // An entry that would duplicate a row already in the list is still shown, but
                    // it is disabled.
                    menuItem2.IsEnabled = SetButtonOperatorEnable(button, isSmart);
                    menuItem.Items.Add(menuItem2);
                }
            }

            return dataSource;
        }

        /// <summary>
        /// Works on the cached sidebar entry for the current diagram's category. Cached diagrams
        /// that IsAddCacheDigram rejects are skipped, as are groups named "通用" or "字典" and groups
        /// that themselves borrow from another diagram. With isInitUI true it only registers the
        /// buttons of the remaining groups, adding none twice by id, and never touches contextMenu,
        /// which may then be null. Otherwise it appends one submenu per remaining group.
        /// </summary>
        private void InitCacheSideBarData(ContextMenu contextMenu,bool isSmart,bool isInitUI = false)
        {
            SideBarConfigItem item = GetCacheSideBarItem();
            if (item!=null)
            {
                foreach (var diagramObject in item.DiagramObjects)
                {
                    if (IsAddCacheDigram(diagramObject))
                    {
                        foreach (var groupItem in diagramObject.ToolBarConfiguration.ToolBarGroups)
                        {
                            if (groupItem.Name == "通用" || groupItem.Name == "字典")
                            {
                                continue;
                            }
                            if (string.IsNullOrEmpty(groupItem.FromDiagram))
                            {
                                if (isInitUI)
                                {
                                    foreach (ToolBarButton btn in groupItem.ToolBarButtons)
                                    {
                                        if (!CurrentDiagramButtons.Exists(o => o.Id==btn.Id))
                                        {
                                            CurrentDiagramButtons.Add(btn);
                                        }                                      
                                    }
                                    // In register mode no menu is built, which is why InitData can
                                    // pass a null menu.
                                    continue;
                                }
                                MenuItem menuItem = new MenuItem()
                                {
                                    Header = groupItem.Name,
                                    Icon = new Image() { Source = GetGroupOrButtonMenuItemIcon(groupItem) }
                                };
                                foreach (MenuItem subItem in this.GetToolStripItem(groupItem, menuItem, isSmart))
                                {
                                    menuItem.Items.Add(subItem);
                                }
                                menuItem.IsEnabled = menuItem.Items.Count > 0;
                                contextMenu.Items.Add(menuItem);
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// 获取缓存到边栏数据集
        /// </summary>
        /// <returns></returns>
        private SideBarConfigItem GetCacheSideBarItem()
        {
            SideBarConfigItem cacheItem = null;
            if (CurrentDiagram!=null)
            {
                if(CurrentDiagram.Category!=null)
                {
                    // A category of "视图视点图" is looked up under the "SysML图" sidebar. The match is
                    // a substring test: the first cached config whose SideBarName appears anywhere
                    // in the lookup name is used, not only an exact match.
                    string sidebarName = CurrentDiagram.Category == "视图视点图" ? "SysML图" : CurrentDiagram.Category;
                    cacheItem = MapSideBarConfigCacheService.Instance().SideBarCacheConfigs.Find(o => sidebarName.Contains(o.SideBarName));
                }
            }
            return cacheItem;
        }

        /// <summary>
        /// 判断是否添加缓存图中的按钮
        /// </summary>
        /// <param name="cacheDiagram"></param>
        /// <returns></returns>
        private bool IsAddCacheDigram(DiagramObject cacheDiagram)
        {
            // A cached diagram is skipped when it is the current diagram itself, or when any group
            // of the current diagram already borrows from it through FromDiagram, because those
            // groups are already handled by the FromDiagram branches in InitData and GetAddMenu.
            if (CurrentDiagram.Id == cacheDiagram.Id)
            {
                return false;
            }
            //判断已添加的按钮分类中是否存在匹配的from数据
            List<ToolBarGroup> copyItems = CurrentDiagram.ToolBarConfiguration.ToolBarGroups.FindAll(o=>o.FromDiagram==cacheDiagram.Id);
            if (copyItems?.Count==0)
            {
                return true;
            }
            return false;
        }
        #endregion

        /// <summary>
        /// Decides whether a menu entry for this button is enabled. Rows of the relevant list are
        /// resolved to buttons through CurrentDiagramButtons, so separator rows and unknown ids are
        /// ignored. The entry is disabled when the same id is already listed, or when a listed
        /// button has the same MetaClass, Opposite and Name and stereotypes that are both null or
        /// equal in order. Example: with button A listed, a button B that has another id but the
        /// same MetaClass, Opposite, Name and stereotypes is disabled.
        /// </summary>
        private bool SetButtonOperatorEnable(ToolBarButton button, bool isSmart)
        {
            List<ToolBarButton> listSelect = new List<ToolBarButton>();

            foreach (MTreeNodeEntity box in isSmart ? SmartDataSource : TargetDataSource)
            {
                if (box != null)
                {
                    ToolBarButton button2 = CurrentDiagramButtons.Find(o => o.Id == box.Tag);
                    if (button2 != null)
                    {
                        listSelect.Add(button2);
                    }
                }
            }

            if (listSelect.Exists(o => o.Id == button.Id))
            {
                return false;
            }
            else
            {
                bool b = false;
                List<ToolBarButton> list = listSelect.FindAll(o => o.MetaClass == button.MetaClass && o.Opposite == button.Opposite && o.Name == button.Name);
                if (list != null && list.Count > 0)
                {
                    foreach (ToolBarButton btnItem in list)
                    {
                        if (btnItem.Stereotypes == null && button.Stereotypes == null)
                        {
                            b = true;
                        }
                        else if (btnItem.Stereotypes != null && button.Stereotypes != null)
                        {
                            b = btnItem.Stereotypes.SequenceEqual(button.Stereotypes);
                        }

                        // The first match ends the search, so a later listed button with different
                        // stereotypes cannot re-enable the entry.
                        if (b)
                        {
                            break;
                        }
                    }
                }
                return !b;
            }
        }

        /// <summary>
        /// Inserts a separator directly after the selected smart row; with no selection IndexOf is
        /// -1, so it goes to the top. The matching PathData uses ButtonId "separator", so every
        /// separator row resolves to the first such PathData.
        /// </summary>
        private void CreateSeparator()
        {
            var pathData = new PathData() { ButtonId = "separator", TargetIds = new List<string>() };

            int index = this.SmartDataSource.IndexOf(this._SelectedSmartData);

            var diagramBoxView = new MTreeNodeEntity()
            {
                Id = "---separator---",
                Name = "---分隔符---",
                KindID = string.Empty,
                Tag = "separator"
            };
            SmartDataSource.Insert(index + 1, diagramBoxView);
            SmartDatas.Insert(index + 1, pathData);
            SmartDataChanged();
        }
        /// <summary>
        /// Inserts the chosen button directly after the selected smart row, or at the top when
        /// nothing is selected, and adds a PathData with an empty target list under its id.
        /// SmartDataChanged then writes the new order into the Manipulator.
        /// </summary>
        private void SmartMenuItemEvent(ToolBarButton button)
        {
            if (button == null) return;
            #region 菜单单击事件
            int index = this.SmartDataSource.IndexOf(this._SelectedSmartData);
            var diagramBoxView = new MTreeNodeEntity()
            {
                Id = button.Id,
                Name = button.Name,
                KindID = button.Id,
                Tag = button.Id
            };
            this.SmartDataSource.Insert(index + 1, diagramBoxView);

            var pathData = new PathData() { ButtonId = button.Id, TargetIds = new List<string>() };
            SmartDatas.Insert(index + 1, pathData);

            this.SmartDataChanged();
            #endregion
        }
        /// <summary>
        /// Inserts the chosen target after the selected target row, or at the top. ListTargetData
        /// is the selected smart entry's own target list, and TargetDataChanged afterwards rewrites
        /// that list from the rows in display order.
        /// </summary>
        private void TargetMenuItemEvent(ToolBarButton button)
        {
            if (button == null) return;

            #region 菜单单击事件
            int index = this.TargetDataSource.IndexOf(this._SelectedTargetData);
            var diagramBoxView = new MTreeNodeEntity()
            {
                Id = button.Id,
                Name = button.Name,
                KindID = button.Id,
                Tag = button.Id
            };
            this.TargetDataSource.Insert(index + 1, diagramBoxView);

            ListTargetData.Insert(index + 1, button.Id);

            this.TargetDataChanged();
            #endregion
        }
        #region 数据源列表控制按钮
        /// <summary>
        /// Only the row is removed; SmartDataChanged rebuilds the Manipulator from the remaining
        /// rows, so the entry leaves the stored result even though its PathData stays in SmartDatas
        /// until the next reload. Selecting the first remaining row reloads the target list through
        /// the SelectedSmartData setter.
        /// </summary>
        private void RemoveSmartData()
        {
            if (_SelectedSmartData != null)
            {
                SmartDataSource.Remove(_SelectedSmartData);

                if (SmartDataSource.Count == 0)
                {
                    DownSmartIsEnable = false;
                    RemoveSmartIsEnable = false;
                    UpSmartIsEnable = false;

                }
                else
                {
                    SelectedSmartData = SmartDataSource.First();
                }
                this.SmartDataChanged();

            }
        }
        /// <summary>
        /// Moves the selected row one place up. UpSmartIsEnable is off for the first row, which
        /// keeps index - 1 from reaching -1. SmartDatas is not reordered because SmartDataChanged
        /// takes its order from the rows.
        /// </summary>
        private void UpSmartData()
        {
            if (_SelectedSmartData != null)
            {
                int index = SmartDataSource.IndexOf(_SelectedSmartData);
                SmartDataSource.Move(index, index - 1);

                this.SmartDataChanged();
            }
        }
        /// <summary>
        /// Moves the selected row one place down; DownSmartIsEnable is off for the last row, which
        /// keeps index + 1 inside the list.
        /// </summary>
        private void DownSmartData()
        {
            if (_SelectedSmartData != null)
            {
                int index = SmartDataSource.IndexOf(_SelectedSmartData);
                SmartDataSource.Move(index, index + 1);

                this.SmartDataChanged();
            }
        }

        /// <summary>
        /// Removes the selected target row, then selects the first remaining one, or turns the move
        /// and remove flags off when none is left, before writing the new target list back.
        /// </summary>
        private void RemoveTargetData()
        {
            if (_SelectedTargetData != null)
            {
                TargetDataSource.Remove(_SelectedTargetData);

                if (TargetDataSource.Count == 0)
                {
                    RemoveTargetIsEnable = false;
                    UpTargetIsEnable = false;
                    DownTargetIsEnable = false;

                }
                else
                {
                    SelectedTargetData = TargetDataSource.First();
                }

                this.TargetDataChanged();

            }
        }
        /// <summary>
        /// Same bounds rule as the smart list: UpTargetIsEnable is off for the first row. The new
        /// order is stored by TargetDataChanged.
        /// </summary>
        private void UpTargetData()
        {
            if (_SelectedTargetData != null)
            {
                int index = TargetDataSource.IndexOf(_SelectedTargetData);
                TargetDataSource.Move(index, index - 1);
                this.TargetDataChanged();
            }
        }
        private void DownTargetData()
        {
            if (_SelectedTargetData != null)
            {
                int index = TargetDataSource.IndexOf(_SelectedTargetData);
                TargetDataSource.Move(index, index + 1);
                this.TargetDataChanged();
            }
        }
        #endregion  

        #region 图例列表数据发生变化
        /// <summary>
        /// 智能图列表数据发生变化
        /// </summary>
        private void SmartDataChanged()
        {
            // Rebuilds the ordered path list from the rows. Each row takes its TargetIds from the
            // first SmartDatas entry with the same ButtonId, and it takes that list itself rather
            // than a copy. Two rows with the same id therefore share one target list, and a row
            // with no PathData gets null targets.
            List<PathData> pathDatas = new List<PathData>();
            foreach (MTreeNodeEntity item in SmartDataSource)
            {
                if (item != null)
                {
                    PathData pathData = SmartDatas.Find(o => o.ButtonId == item.Tag);
                    PathData pathData2 = new PathData()
                    {
                        ButtonId = item.Tag,
                        TargetIds = pathData?.TargetIds,

                    };
                    pathDatas.Add(pathData2);
                }
            }

            MTreeNodeEntity idsBox = _SelectedButtonData;
            // Without a selected element there is no Manipulator to write to, so the method
            // returns before any flag is refreshed.
            if (idsBox == null) return;

            string id = idsBox.Tag;

            // The return value is not needed: the out key is always set, to a stereotype id, the
            // MetaClass, the button id, or an empty string when the button is not registered.
            TryGetCustomizationByButton(id, out CustomizationItem customization, out string stereotypeorMetaclasId);

            id = stereotypeorMetaclasId;

            // An existing Manipulator keeps its identity: its path list is cleared and refilled
            // with new PathData objects in row order, so earlier references to the old PathData
            // objects no longer reach it. A new Manipulator takes ownership of pathDatas itself.
            Manipulator manipulator = Manipulators.Find(o => o.DataId == id);
            if (manipulator != null)
            {
                manipulator.PathDatas?.Clear();
                foreach (PathData pathData in pathDatas)
                {
                    manipulator.PathDatas.Add(new PathData { ButtonId = pathData.ButtonId, TargetIds = pathData.TargetIds });
                }
            }
            else
            {
                List<PathData> pathList = pathDatas;
                Manipulators.Add(new Manipulator()
                {
                    DataId = id,
                    PathDatas = pathList
                });
            }
            // Flags are recomputed after the list changes. For example, after a move the selected
            // row may now be first or last.
            SetBtnEnableBySmartSelected();
            SetBtnEnableByTargetSelected();
        }

        /// <summary>
        /// 目标列表数据发生变化
        /// </summary>
        private void TargetDataChanged()
        {
            // Collects the target ids in row order. It then updates both the Manipulator's
            // PathData for the selected smart entry and the matching SmartDatas entry. It expects
            // a selected smart entry, which TargetBtnAddClick requires before any target can be
            // added.
            string id;
            List<string> pathData = new List<string>();
            foreach (MTreeNodeEntity item in TargetDataSource)
            {
                if (item != null)
                {
                    pathData.Add(item.Tag);
                }
            }

            MTreeNodeEntity idsBox = _SelectedButtonData;
            if (idsBox == null) return;

            TryGetCustomizationByButton(idsBox.Tag, out CustomizationItem customization, out id);
            Manipulator manipulator = Manipulators.Find(o => o.DataId == id);
            if (manipulator != null)
            {
                MTreeNodeEntity smartData = _SelectedSmartData;
                // Only the first PathData with the selected row's ButtonId is updated, so
                // separator rows or repeated buttons share the change.
                PathData selectedPathData = manipulator.PathDatas.Find(o => o.ButtonId == smartData.Tag);
                if (selectedPathData != null)
                {
                    // After an element is reloaded, this list is the same object as the SmartDatas
                    // entry's TargetIds. Clearing it also empties that copy, which the loop below
                    // refills, before the Manipulator gets the new list.
                    selectedPathData.TargetIds?.Clear();
                    List<string> list = pathData;
                    selectedPathData.TargetIds = list;
                }
            }

            MTreeNodeEntity smartSeletItem = _SelectedSmartData;
            PathData sidebarTeamplate = SmartDatas.Find(o => o.ButtonId == smartSeletItem.Tag);
            if (sidebarTeamplate != null)
            {
                sidebarTeamplate.TargetIds?.Clear();
                foreach (string target in pathData)
                {
                    sidebarTeamplate.TargetIds.Add(target);
                }
            }
            SetBtnEnableByTargetSelected();
        }
        #endregion

        /// <summary>
        /// 各个数据列表改变操作
        /// </summary>
        #region 各个数据列表改变操作

        private void ButtonsDataSelectedChanged()
        {
            // Every change of element resets all flags and allows adding smart entries, even when
            // the selection is null. The smart list and its working data are cleared, then rebuilt
            // from the Manipulator for the element's key.
            SetBtnDefaultEnabled();
            AddSmartIsEnable = true;

            SmartDataSource.Clear();
            SmartDatas?.Clear();

            if (_SelectedButtonData != null)
            {
                string id;
                string btnId = _SelectedButtonData.Tag;
                TryGetCustomizationByButton(btnId, out CustomizationItem customization, out id);

                Manipulator manipulator = Manipulators?.Find(o => o.DataId == id);
                if (manipulator != null)
                {
                    foreach (PathData pathData in manipulator.PathDatas)
                    {
                        PathData sidebarTeamplate = new PathData();

                        sidebarTeamplate.ButtonId = pathData.ButtonId;
                        // TargetIds is shared with the Manipulator, not copied, so target edits
                        // reach both through the same list until TargetDataChanged replaces it.
                        sidebarTeamplate.TargetIds = pathData.TargetIds;

                        SmartDatas.Add(sidebarTeamplate);
                    }

                    foreach (PathData sideBar in SmartDatas)
                    {
                        if (sideBar.ButtonId == "separator")
                        {
                            var diagramBoxView = new MTreeNodeEntity()
                            {
                                Id = "---separator---",
                                Name = "---分隔符---",
                                KindID = string.Empty,
                                Tag = "separator"
                            };

                            SmartDataSource.Add(diagramBoxView);
                            continue;
                        }

                        // Ids with no registered button keep their PathData but get no row; the
                        // next SmartDataChanged rebuilds from the rows and so drops them from the
                        // Manipulator.
                        ToolBarButton button = CurrentDiagramButtons.Find(o => o.Id == sideBar.ButtonId);
                        if (button != null)
                        {
                            #region 助手
                            MTreeNodeEntity diagramBoxView = new MTreeNodeEntity()
                            {
                                Id = button.Id,
                                Name = button.Name,
                                KindID = button.Id,
                                Tag = button.Id
                            };
                            #endregion
                            SmartDataSource.Add(diagramBoxView);
                        }
                    }
                }
            }

            if (SmartDataSource?.Count > 0)
            {
                // Selecting the first row cascades into SmartDataSelectedChanged, which fills the
                // target list.
                SelectedSmartData = SmartDataSource.First();
            }
        }

        /// <summary>
        /// Clears the target list and refreshes the smart flags, then loads target rows for the
        /// selected entry's first matching PathData. Ids with no registered button are skipped. The
        /// first target row is then selected, which updates the target flags.
        /// </summary>
        private void SmartDataSelectedChanged()
        {
            TargetDataSource.Clear();
            this.SetBtnEnableBySmartSelected();

            if (SelectedSmartData != null)
            {
                string btnId = SelectedSmartData.Tag;
                PathData sidebarTeamplate = SmartDatas?.Find(o => o.ButtonId == btnId);
                if (sidebarTeamplate != null)
                {
                    // Links ListTargetData to the stored list so that later menu inserts edit it
                    // in place.
                    ListTargetData = sidebarTeamplate.TargetIds;
                    if (sidebarTeamplate.TargetIds != null)
                    {
                        foreach (var item in sidebarTeamplate.TargetIds)
                        {
                            ToolBarButton button = CurrentDiagramButtons.Find(o => o.Id == item);
                            if (button != null)
                            {
                                #region 目标
                               var diagramBoxView = new MTreeNodeEntity()
                                {
                                    Id = button.Id,
                                    Name = button.Name,
                                    KindID = button.Id,
                                    Tag = button.Id
                                };
                                #endregion
                                TargetDataSource.Add(diagramBoxView);
                            }
                        }
                    }
                }

                if (TargetDataSource?.Count > 0)
                {
                    SelectedTargetData = TargetDataSource.First();
                }
            }
        }

        private void TargetDataSelectedChanged()
        {
            // Target selection changes only enablement; the target list itself is reloaded by
            // SmartDataSelectedChanged.
            this.SetBtnEnableByTargetSelected();
        }

        /// <summary>
        /// Finds the key under which a button's Manipulator is stored. The first stereotype with a
        /// customization item wins. If none has one, the MetaClass is used when it has a
        /// customization item, and otherwise the button id itself. Returns true only when a
        /// customization item was found. Example: a button with no stereotypes and an unknown
        /// MetaClass returns false with its own id as the key, and an unregistered id returns false
        /// with an empty key.
        /// </summary>
        private bool TryGetCustomizationByButton(string btnId, out CustomizationItem customization, out string stereotypeorMetaclassId)
        { 
            customization = null;
            stereotypeorMetaclassId = string.Empty;
            ToolBarButton button = CurrentDiagramButtons.Find(o => o.Id == btnId);
            if (button != null)
            {
                if (button.Stereotypes != null)
                {
                    foreach (string stereotypeId in button.Stereotypes)
                    {
                        if (CustomizationExtend.TryGetCustomizationItemBy(SingleApp.Instance().CurrentWork, stereotypeId, out CustomizationItem cItem))
                        {
                            customization = cItem;
                            stereotypeorMetaclassId = stereotypeId;
                            break;
                        }
                    }
                }
                // The MetaClass is tried only when no stereotype resolved, so a stereotyped button
                // never falls back to its metaclass key while one of its stereotypes resolves.
                if (customization == null && CustomizationExtend.TryGetCustomizationItemBy(SingleApp.Instance().CurrentWork, button.MetaClass, out customization))
                {
                    stereotypeorMetaclassId = button.MetaClass;
                }
                if (customization == null)
                {
                    stereotypeorMetaclassId = button.Id;
                }
            }
            return customization != null;
        }
        #endregion
        #endregion
        #region 数据类型转换
        /// <summary>
        /// 模板文件数据转换到编辑器数据集中
        /// </summary>
        /// <param name="sidebars">模板文件数据</param>
        /// <returns> SidebarTemplate 转换为 Manipulator </returns>
        private void SidebarDataToManipulator(List<SidebarTemplate> sidebars)
        {
            // Appends one Manipulator per template, with MapType as the key and each path's target
            // list copied. A null list of targets becomes an empty list, and a null argument adds
            // nothing. Existing entries are not replaced.
            if (Manipulators == null)
            {
                Manipulators = new List<Manipulator>();
            }
            if (sidebars != null)
            {
                foreach (var item in sidebars)
                {
                    Manipulator manipulator = new Manipulator();
                    manipulator.DataId = item.MapType;

                    List<PathData> pathDatas = new List<PathData>();
                    if (item.SidebarPathTargets != null)
                    {
                        foreach (var pathTarget in item.SidebarPathTargets)
                        {
                            PathData path = new PathData();
                            path.ButtonId = pathTarget.PathType;
                            List<string> pathTargets = pathTarget.Targets == null ? new List<string>() : new List<string>(pathTarget.Targets);
                            path.TargetIds = pathTargets;
                            pathDatas.Add(path);
                        }
                    }

                    manipulator.PathDatas = pathDatas;

                    Manipulators.Add(manipulator);
                }
            }
        }

        /// <summary>
        /// Converts every Manipulator into a new template, copying each target list so that edits
        /// to the result do not reach the editor; null targets become an empty list. Each
        /// Manipulator is expected to have a non-null PathDatas list.
        /// </summary>
        private List<SidebarTemplate> ManipulatroData2Sidebar()
        {
            List<SidebarTemplate> dataTemplates = new List<SidebarTemplate>();
            if (Manipulators!=null)
            {
                foreach (Manipulator item in Manipulators)
                {
                    SidebarTemplate sidebar = new SidebarTemplate();
                    sidebar.MapType = item.DataId;
                    List<SidebarPathTarget> targets = new List<SidebarPathTarget>();
                    foreach (var pathData in item.PathDatas)
                    {
                        SidebarPathTarget target = new SidebarPathTarget();
                        target.PathType = pathData.ButtonId;
                        List<string> targetStrings = pathData.TargetIds == null ? new List<string>() : new List<string>(pathData.TargetIds);
                        target.Targets = targetStrings;
                        targets.Add(target);
                    }
                    sidebar.SidebarPathTargets = targets;
                    dataTemplates.Add(sidebar);
                }
            }
            return dataTemplates;
        }
        #endregion
    }
}
