/*
 * Backs an editor for the buttons of one toolbar group: a group is picked by name, its
 * ToolBarButtons are flattened into an ordered list of nodes under a single root, and that list is
 * turned into a tree of at most three levels for display. Add, edit, remove and move operations
 * change the flat list first. SetTreeButtonDatas then rebuilds the tree, and
 * UpdateSelectedToolGroupData rewrites the group's ToolBarButtons in flat-list order, taking each
 * MarkId from the node's parent. Groups taken from a diagram are loaded from that diagram's
 * toolbar configuration and shown with the tree and all operation flags disabled. Custom map
 * templates are looked up by map type in CustomMapTemplates, and button bitmaps are refreshed in
 * the shared toolbar image list. InitComboBoxData must run before a toolbar is selected, because
 * selection looks the group up in the list it stores.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Core.ResourceService;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Media.Imaging;
using Newtonsoft.Json;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reactive;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.ConfigurationCache;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.UI.CustomDiagram.Models;
using GARVELIO.MelveRel.UI.CustomDiagram.Views;

namespace GARVELIO.MelveRel.UI.CustomDiagram.ViewModels
{
    public class UcToolBarButtonsManagerViewModel : ViewModelBase
    {
        /// <summary>
        /// All groups passed to InitComboBoxData. InitTreeButtonsData looks the selected name up
        /// here, so this must be set before SelectedToolBar gets a non-empty value.
        /// </summary>
        public List<ToolBarGroup> ListToolbarGroupData;
        /// <summary>
        /// Custom map templates looked up by MapType. Entries are added or updated when a button
        /// does not use the default map style, and removed when a button is deleted or switched
        /// back to the default style.
        /// </summary>
        public List<MapTemplate> CustomMapTemplates;
        /// <summary>
        /// Flat, ordered model of the tree. It starts with the root (ButtonId "RootId", empty
        /// ParentId); groups have ParentId "RootId", and buttons have "RootId" or a group id. A
        /// group's children come after it in the list, and the list order is the toolbar order that
        /// UpdateSelectedToolGroupData writes back.
        /// </summary>
        private List<CustomToolbarButton> SourceButttons;
        /// <summary>
        /// Group whose ToolBarButtons are edited in place. For diagram-based groups it stays the
        /// entry from ListToolbarGroupData, while the tree is built from the diagram's group with
        /// the same Id.
        /// </summary>
        private ToolBarGroup SelectedToolGroup = null;
        /// <summary>
        /// Raised after add, remove, move and group creation; this class always passes null.
        /// </summary>
        public Action<DiagramObject> ToolbarButtonsChanged;
        /// <summary>
        /// Raised by InitComboBoxData once ToolBarDataSource holds the new names.
        /// </summary>
        public Action ToolbarDataSourceChanged;
        private List<string> _ToolBarDataSource;//工具栏下拉框数据源
        private string _SelectedToolBar;
        private ObservableCollection<MTreeNodeEntity> _TreeButtonDataSource;
        /// <summary>
        /// Top-level tree nodes from the last SetTreeButtonDatas call, which holds at most the
        /// single root node; SetFocusedNode searches below it.
        /// </summary>
        private List<MTreeNodeEntity> ListNodeEntitys = new List<MTreeNodeEntity>();
        private MTreeNodeEntity _SelectButtonData;
        private bool _TreeButtonIsEnable;
        private bool _AddIsEnable;
        private bool _RemoveIsEnable;
        private bool _EditIsEnabled;
        private bool _UpIsEnabled;
        private bool _DownIsEnabled;

        public UcToolBarButtonsManagerViewModel()
        {
            // Commands are created first. ListToolbarGroupData and SourceButttons stay null until
            // InitComboBoxData and a toolbar selection fill them.
            InitCommand();
            TreeButtonDataSource = new ObservableCollection<MTreeNodeEntity>();
            CustomMapTemplates = new List<MapTemplate>();
            ToolBarDataSource = new List<string>();
        }

        /// <summary>
        /// 工具栏下拉框数据源
        /// </summary>
        public List<string> ToolBarDataSource
        {
            get { return _ToolBarDataSource; }
            // No change notification is raised here; InitComboBoxData signals new contents through
            // ToolbarDataSourceChanged instead.
            set { _ToolBarDataSource = value; }
        }

        /// <summary>
        /// 当前选中项
        /// </summary>
        public string SelectedToolBar
        {
            get { return _SelectedToolBar; }
            set
            {
                _SelectedToolBar = value;
                // Every assignment reloads the tree for that group name, and this property raises
                // no change notification. Null or empty names are ignored by InitTreeButtonsData.
                InitTreeButtonsData(value);
            }
        }

        /// <summary>
        /// 工具栏按钮树数据源
        /// </summary>
        public ObservableCollection<MTreeNodeEntity> TreeButtonDataSource
        {
            get { return _TreeButtonDataSource; }
            set { this.RaiseAndSetIfChanged(ref _TreeButtonDataSource, value); }
        }

        /// <summary>
        /// 树选中项
        /// </summary>
        public MTreeNodeEntity SelectButtonData
        {
            get { return _SelectButtonData; }
            set
            {
                this.RaiseAndSetIfChanged(ref _SelectButtonData, value);
                // Runs on every assignment, even when the value is unchanged, to recompute the
                // edit, remove and move flags.
                SelectedButtonChanged();
            }
        }

        public bool TreeButtonIsEnable
        {
            get { return _TreeButtonIsEnable; }
            set { this.RaiseAndSetIfChanged(ref _TreeButtonIsEnable, value); }
        }

        public bool AddIsEnable
        {
            get { return _AddIsEnable; }
            set { this.RaiseAndSetIfChanged(ref _AddIsEnable, value); }
        }

        public bool RemoveIsEnable
        {
            get { return _RemoveIsEnable; }
            set { this.RaiseAndSetIfChanged(ref _RemoveIsEnable, value); }
        }

        public bool EditIsEnabled
        {
            get { return _EditIsEnabled; }
            set { this.RaiseAndSetIfChanged(ref _EditIsEnabled, value); }
        }

        public bool UpIsEnabled
        {
            get { return _UpIsEnabled; }
            set { this.RaiseAndSetIfChanged(ref _UpIsEnabled, value); }
        }

        public bool DownIsEnabled
        {
            get { return _DownIsEnabled; }
            set { this.RaiseAndSetIfChanged(ref _DownIsEnabled, value); }
        }

        public ReactiveCommand<Unit, Unit> EditButtonCommand { get; set; }
        public ReactiveCommand<Unit, Unit> RemoveButtonCommand { get; set; }
        public ReactiveCommand<Unit, Unit> UpButtonCommand { get; set; }
        public ReactiveCommand<Unit, Unit> DownButtonCommand { get; set; }

        #region 树声明

        /// <summary>
        /// 初始化树数据
        /// </summary>
        /// <param name="groupName"></param>
        private void InitTreeButtonsData(string groupName)
        {
            if (!string.IsNullOrEmpty(groupName))
            {

                // The lookup is by display name. If no group matches, the tree and flags are left
                // as they were.
                SelectedToolGroup = ListToolbarGroupData.Find((o) => o.Name == groupName);
                if (SelectedToolGroup == null) return;
                // Groups not taken from a diagram are editable: Add and the tree are enabled, and
                // the flat list is built from this group's own buttons.
                if (string.IsNullOrEmpty(SelectedToolGroup.FromDiagram))
                {
                    AddIsEnable = true;
                    TreeButtonIsEnable = true;
                    GetSourceButtons(SelectedToolGroup);
                }
                else
                {
                    ToolBarGroup Group = new ToolBarGroup();
                    // Diagram-based group: buttons are read from the group with the same Id in
                    // that diagram's toolbar configuration, and every operation flag and the tree
                    // are then disabled.
                    if (SingleApp.Instance().CurrentWork.TryGetCustomDiagram(SelectedToolGroup.FromDiagram, out var diagram))
                    {
                        var diagramObj = diagram as DiagramObject;
                        if (diagramObj != null)
                        {
                            Group = diagramObj.ToolBarConfiguration.ToolBarGroups.Find(o => o.Id == SelectedToolGroup.Id);
                            if (Group == null) return;
                            GetSourceButtons(Group);
                        }
                    }
                    SetOperateButtonEnable(false);
                    TreeButtonIsEnable = false;
                }
                // Rebuilds the displayed tree from whatever SourceButttons now holds.
                SetTreeButtonDatas();
            }
        }

        private void InitCommand()
        {
            // The commands are created without a canExecute observable, so each handler checks for
            // a selection itself; the enable flags are set separately by SelectedButtonChanged.
            EditButtonCommand = ReactiveCommand.Create(EditButtonData);
            RemoveButtonCommand = ReactiveCommand.Create(RemoveButtonData);
            UpButtonCommand = ReactiveCommand.Create(UpButtonData);
            DownButtonCommand = ReactiveCommand.Create(DownButtonData);
        }

        /// <summary>
        /// 初始化工具栏下拉框
        /// </summary>
        /// <param name="toolbarGroups"></param>
        public void InitComboBoxData(List<ToolBarGroup> toolbarGroups)
        {
            ListToolbarGroupData = toolbarGroups;
            ToolBarDataSource = new List<string>();
            // Excludes the two fixed group names and every group bound to a diagram, so only
            // editable groups are offered.
            foreach (var item in toolbarGroups.FindAll(o => o.Name != "通用" && o.Name != "字典" && string.IsNullOrEmpty(o.FromDiagram)))
            {
                ToolBarDataSource.Add(item.Name);
            }
            ToolbarDataSourceChanged?.Invoke();
        }

        /// <summary>
        /// 创建添加按钮菜单
        /// </summary>
        /// <returns></returns>
        public ContextMenu CreateMenuForClickAddButton()
        {
            // A new menu is built on each call. Its two items call CreateButtonData and
            // CreateGroupData, which both act on the node selected at click time.
            ContextMenu contextMenu = new ContextMenu();

            var createButtonItem = new MenuItem()
            {
                Header = "新建按钮",
                Command = ReactiveCommand.Create(CreateButtonData)
            };
            contextMenu.Items.Add(createButtonItem);

            var createGroupItem = new MenuItem()
            {
                Header = "新建分组",
                Command = ReactiveCommand.Create(CreateGroupData)
            };

            contextMenu.Items.Add(createGroupItem);

            return contextMenu;
        }


        /// <summary>
        /// 增加按钮事件
        /// </summary>
        private async void CreateButtonData()
        {
            // A node must be selected, because the new button is attached to it or placed beside
            // it.
            if (_SelectButtonData == null)
            {
                SysMessageBox.Show("请选择挂载父节点！", "提示");
                return;
            }
            try
            {
                AddOrEditButtonViewModel viewModel = new AddOrEditButtonViewModel();
                AddOrEditButtonView view = new AddOrEditButtonView(viewModel);
                // The dialog is owned by the desktop main window; any result other than OK leaves
                // the data unchanged.
                if (await view.ShowDialog<Ursa.Controls.DialogResult>((Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow)
                    == Ursa.Controls.DialogResult.OK)
                {
                    ToolBarButton button = new ToolBarButton()
                    {
                        Id = Guid.NewGuid().ToString(),
                        Name = viewModel.BtnName,
                        MapType = viewModel.BtnMapType,
                        Icon = viewModel.BtnIcon,
                        SVGIcon = viewModel.SVGIcon,
                        MetaClass = viewModel.BtnMetaClass,
                        Stereotypes = viewModel.BtnStereotypes,
                        ListAsElement = viewModel.BtnListAsElement,
                        Opposite = viewModel.BtnOpposite,
                        UseDefaultMapStyle = viewModel.BtnUseDefaultStyle,
                        UseDefaultPropertyValue = viewModel.BtnUseDefaultPropertyValue,
                        ToolBarDefaultValues = viewModel.BtnToolBarDefaultValues
                    };
                    // A button is standard only when it has no stereotypes; null stereotypes count
                    // as none.
                    button.IsStandard = ((button.Stereotypes ?? Array.Empty<string>()).Length != 0) ? false : true;
                    // Tag holds IsGroup as "True" or "False". Selecting a group or the root makes
                    // that node the parent; selecting a button makes the new one its sibling by
                    // reusing that button's Pid. Example: with the root selected, MarkId becomes
                    // "RootId", which UpdateSelectedToolGroupData later stores as empty.
                    if (bool.Parse(_SelectButtonData.Tag))
                        button.MarkId = _SelectButtonData.Id;
                    else
                        button.MarkId = _SelectButtonData.Pid;
                    if (viewModel.BtnUseDefaultStyle)
                    {
                        if (viewModel.BtnStereotypes == null || viewModel.BtnStereotypes.Length == 0)
                        {
                            // Default-style buttons without stereotypes take their map type from
                            // the symbol style of their meta class. If no style matches, the map
                            // type from the dialog is kept.
                            button.MapType = ProjectOptionsCacheService.Instance().ProjectOptions.SymbolStylesItems.Find(o => o.Id == button.MetaClass)?.MapTemplate?.MapType ?? button.MapType;
                        }
                    }
                    else
                    {
                        // A template is added only when none exists for this MapType. An existing
                        // template is kept unchanged here, whereas the edit path overwrites it.
                        var template = CustomMapTemplates.Find(o => o.MapType == button.MapType);
                        if (template == null)
                        {
                            CustomMapTemplates.Add(new MapTemplate()
                            {
                                MapType = button.MapType,
                                Template = viewModel.BtnCustomTemplate
                            });
                        }
                    }
                    // Order matters. The opposite icon name is fixed before the icon is loaded,
                    // and AddButton puts the node into SourceButttons and the group list. Only
                    // after that can UpdateSelectedToolGroupData reorder the group by the new flat
                    // list; then the tree is rebuilt and the new node is selected.
                    SetOppositeIcon(button);
                    AddButton(button, false);
                    UpdateButtonIcon(button);
                    UpdateSelectedToolGroupData();
                    SetTreeButtonDatas();
                    SetFocusedNode(button.Id);
                }
            }
            catch (Exception ex)
            {
                // Failures are only written to the console, and any steps completed before the
                // failure stay applied.
                Console.WriteLine("CreateButtonData()异常：" + ex.Message);
            }
            // Runs after every dialog, whether it was confirmed, cancelled or failed.
            ToolbarButtonsChanged?.Invoke(null);
        }

        /// <summary>
        /// 编辑工具栏按钮
        /// </summary>
        private async void EditButtonData()
        {
            if (_SelectButtonData != null)
            {
                try
                {
                    // Groups are not stored in ToolBarButtons, so selecting a group or the root
                    // returns here without showing a dialog.
                    ToolBarButton data = SelectedToolGroup.ToolBarButtons.Find(o => o.Id == _SelectButtonData.Id);
                    if (data == null)
                        return;
                    AddOrEditButtonViewModel viewModel = new AddOrEditButtonViewModel();
                    AddOrEditButtonView view = new AddOrEditButtonView(viewModel);
                    // The dialog is filled from the existing button and the template list, so it
                    // starts from the button's current values and template.
                    viewModel.InitData(data, CustomMapTemplates);

                    if (await view.ShowDialog<Ursa.Controls.DialogResult>((Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow)
                        == Ursa.Controls.DialogResult.OK)
                    {
                        data.Name = viewModel.BtnName;
                        data.MapType = viewModel.BtnMapType;
                        data.Icon = viewModel.BtnIcon;
                        data.SVGIcon = viewModel.SVGIcon;
                        data.MetaClass = viewModel.BtnMetaClass;
                        data.Stereotypes = viewModel.BtnStereotypes;
                        data.ListAsElement = viewModel.BtnListAsElement;
                        data.Opposite = viewModel.BtnOpposite;
                        data.UseDefaultMapStyle = viewModel.BtnUseDefaultStyle;
                        data.UseDefaultPropertyValue = viewModel.BtnUseDefaultPropertyValue;
                        data.ToolBarDefaultValues = viewModel.BtnToolBarDefaultValues;
                        if ((data.Stereotypes ?? Array.Empty<string>()).Length != 0)
                        {
                            data.IsStandard = false;
                        }
                        else
                        {
                            data.IsStandard = true;
                        }

                        if (data.UseDefaultMapStyle)
                        {
                            // Switching to the default style drops the template whose MapType
                            // equals the dialog's EditTemplateMapType, not the one under the new
                            // BtnMapType.
                            var template = CustomMapTemplates.Find(o => o.MapType == viewModel.EditTemplateMapType);
                            if (template != null)
                                CustomMapTemplates.Remove(template);
                        }
                        else
                        {
                            // Otherwise the template for the new map type is created, or
                            // overwritten with the dialog's template text.
                            var template = CustomMapTemplates.Find(o => o.MapType == viewModel.BtnMapType);
                            if (template == null)
                            {
                                template = new MapTemplate()
                                {
                                    MapType = viewModel.BtnMapType,
                                    Template = viewModel.BtnCustomTemplate
                                };
                                CustomMapTemplates.Add(template);
                            }
                            else
                            {
                                template.Template = viewModel.BtnCustomTemplate;
                            }
                        }
                        // Only the name is copied into the flat node, since the tree shows
                        // ButtonName. The button's position and parent are unchanged, so the group
                        // order is not rewritten here.
                        SourceButttons.Find(o => o.ButtonId == data.Id).ButtonName = data.Name;
                        SetOppositeIcon(data);
                        UpdateButtonIcon(data);
                        SetTreeButtonDatas();
                        SetFocusedNode(data.Id);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("EditButtonData()异常:" + ex.Message);
                }
            }
        }

        /// <summary>
        /// 删除数据
        /// </summary>
        private void RemoveButtonData()
        {
            if (_SelectButtonData != null)
            {
                // Removes the node and its direct children. For a group this deletes all its
                // buttons, because the tree has no deeper levels.
                List<CustomToolbarButton> temp = SourceButttons.FindAll(o => o.ButtonId == _SelectButtonData.Id || o.ParentId == _SelectButtonData.Id);
                SourceButttons.RemoveAll(o => o.ButtonId == _SelectButtonData.Id || o.ParentId == _SelectButtonData.Id);
                foreach (var item in temp)
                {
                    // Group nodes have no ToolBarButton, so only real buttons remove a template:
                    // the one matching their MapType.
                    ToolBarButton button = SelectedToolGroup.ToolBarButtons.Find(o => o.Id == item.ButtonId);
                    if (button != null)
                    {
                        MapTemplate template = CustomMapTemplates.Find(o => o.MapType == button.MapType);
                        if (template != null)
                            CustomMapTemplates.Remove(template);
                    }
                }
                SetTreeButtonDatas();
                // This is where deleted buttons leave the group, because
                // UpdateSelectedToolGroupData keeps only buttons still present in SourceButttons.
                UpdateSelectedToolGroupData();
                ToolbarButtonsChanged?.Invoke(null);
            }
        }

        /// <summary>
        /// 向上调整顺序
        /// </summary>
        private void UpButtonData()
        {
            if (_SelectButtonData != null)
            {
                // MoveDataRow matches these exact flag strings; any other value only rebuilds and
                // reselects.
                MoveDataRow("Up");
            }
        }

        /// <summary>
        /// 向下调整顺序
        /// </summary>
        private void DownButtonData()
        {
            if (_SelectButtonData != null)
            {
                MoveDataRow("Down");
            }
        }

        /// <summary>
        /// 增加分组事件
        /// </summary>
        private void CreateGroupData()
        {
            if (_SelectButtonData != null)
            {
                var curData = SourceButttons.Find(o => o.ButtonId == _SelectButtonData.Id);
                // Groups cannot be nested. A new group is allowed when the root, a group or a
                // root-level button is selected, and is refused for a button inside a group.
                if (curData != null && !curData.IsGroup && curData.ParentId != "RootId")
                    return;
                // Every group is created at root level with the fixed group name; GetSourceButtons
                // and UpdateSelectedToolGroupData recognise group entries by that name.
                ToolBarButton group = new ToolBarButton()
                {
                    Id = Guid.NewGuid().ToString(),
                    Name = "分组",
                    MarkId = "RootId"
                };
                // The group goes into SourceButttons only. AddButton does not add group entries to
                // ToolBarButtons, so GetSourceButtons can restore the group later only through the
                // MarkId of buttons placed in it.
                AddButton(group, true);
                SetTreeButtonDatas();
                SetFocusedNode(group.Id);
                ToolbarButtonsChanged?.Invoke(null);
            }
        }

        /// <summary>
        /// 添加按钮
        /// </summary>
        /// <param name="button"></param>
        /// <param name="isGroup"></param>
        private void AddButton(ToolBarButton button, bool isGroup)
        {
            // Precondition: the selected node must be in SourceButttons, because its position
            // decides where the new node goes.
            CustomToolbarButton currentNode = SourceButttons.Find(o => o.ButtonId == _SelectButtonData.Id);
            CustomToolbarButton newNode = new CustomToolbarButton()
            {
                ButtonId = button.Id,
                ButtonName = button.Name,
                ParentId = button.MarkId,
                IsGroup = isGroup,
                ElementType = isGroup ? "Package".ToSchemaId() : button.Id
            };

            // The new node is inserted right after the selected one. Example: with [Root, G, b1]
            // and G selected, a new button lands at index 2, before b1, and becomes G's first
            // child; with Root selected, it lands at index 1.
            int index = SourceButttons.FindIndex(o => o.ButtonId == currentNode.ButtonId);
            SourceButttons.Insert(index + 1, newNode);
            // Buttons are appended to the group's list here; their final order comes from the
            // later UpdateSelectedToolGroupData call.
            if (!isGroup)
                SelectedToolGroup.ToolBarButtons.Add(button);
        }

        private MTreeNodeEntity CreateMTreeNodeEntity(CustomToolbarButton button, bool IsRoot = false)
        {
            // Tag carries IsGroup as the text "True" or "False", which is read back with
            // bool.Parse. Pid is empty for the root, and SelectedButtonChanged uses that to
            // recognise it.
            MTreeNodeEntity node = new MTreeNodeEntity()
            {
                Id = button.ButtonId,
                Name = button.ButtonName,
                Pid = button.ParentId,
                KindID = button.ElementType,
                Tag = button.IsGroup.ToString(),
            };
            // Only the root starts expanded.
            if (IsRoot)
                node.IsExpanded = true;
            return node;
        }

        /// <summary>
        /// 节点选择发生改变
        /// </summary>
        private void SelectedButtonChanged()
        {
            if (_SelectButtonData != null)
            {
                try
                {
                    // The root, recognised by its empty Pid, cannot be edited, removed or moved.
                    if (string.IsNullOrEmpty(_SelectButtonData.Pid))
                    {
                        EditIsEnabled = false;
                        RemoveIsEnable = false;
                        UpIsEnabled = false;
                        DownIsEnabled = false;
                    }
                    else
                    {
                        // Groups can be removed and moved but not edited.
                        if (bool.Parse(_SelectButtonData.Tag))
                        {
                            EditIsEnabled = false;
                            RemoveIsEnable = true;
                            var customBtn = SourceButttons.Find(o => o.ButtonId == _SelectButtonData.Id);
                            if (customBtn != null)
                            {
                                // Up is enabled unless the entry just before this one in the flat
                                // list is the root. Example: in [Root, G, b1], selecting G looks
                                // at Root and disables Up; selecting b1 looks at G and enables Up,
                                // which would move b1 out of G.
                                var preNode = SourceButttons[SourceButttons.IndexOf(customBtn) - 1];
                                UpIsEnabled = !string.IsNullOrEmpty(preNode.ParentId);

                                var list = SourceButttons.FindAll(o => o.ParentId == customBtn.ParentId);
                                if (list?.Count > 0)
                                {
                                    // Down is enabled unless this node is the last among the nodes
                                    // sharing its parent. If the node is not found in
                                    // SourceButttons, the Up and Down flags keep their previous
                                    // values.
                                    DownIsEnabled = !(list.Count - 1 == list.IndexOf(customBtn));
                                }
                            }
                        }
                        else
                        {
                            // Same Up and Down rules as for groups, with Edit also enabled.
                            EditIsEnabled = true;
                            RemoveIsEnable = true;
                            var customBtn = SourceButttons.Find(o => o.ButtonId == _SelectButtonData.Id);
                            if (customBtn != null)
                            {
                                var preNode = SourceButttons[SourceButttons.IndexOf(customBtn) - 1];
                                UpIsEnabled = !string.IsNullOrEmpty(preNode.ParentId);

                                var list = SourceButttons.FindAll(o => o.ParentId == customBtn.ParentId);
                                if (list?.Count > 0)
                                {
                                    DownIsEnabled = !(list.Count - 1 == list.IndexOf(customBtn));
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure, such as a Tag that is not "True" or "False", is only logged and
                    // may leave the flags partly updated.
                    Console.WriteLine("SelectedButtonChanged()异常:" + ex.Message);
                }
            }
        }

        /// <summary>
        /// 调整数据行顺序
        /// </summary>
        /// <param name="flag">Up,即向上 Down，即向下</param>
        private void MoveDataRow(string flag)
        {
            try
            {
                var CustomButton = SourceButttons.Find(o => o.ButtonId == _SelectButtonData.Id);
                if (CustomButton == null) return;
                // Siblings are the nodes sharing the selected node's parent, in flat-list order.
                // Positions among them are taken before the list is changed.
                var childNodes = SourceButttons.FindAll(o => o.ParentId == _SelectButtonData.Pid);
                switch (flag)
                {
                    case "Up":
                        if (CustomButton.IsGroup)
                        {
                            // Up for a group: the group and its children are lifted out as a block
                            // and reinserted before the previous sibling. Example: [Root, a, G,
                            // g1] becomes [Root, G, g1, a]; if the previous sibling is a group,
                            // the block lands before that group and its children.
                            List<CustomToolbarButton> temp = SourceButttons.FindAll(o => o.ButtonId == _SelectButtonData.Id || o.ParentId == _SelectButtonData.Id);
                            SourceButttons.RemoveAll(o => o.ButtonId == _SelectButtonData.Id || o.ParentId == _SelectButtonData.Id);

                            // For the first sibling the index is -1, which throws and is only
                            // logged by the catch below.
                            var preNode = childNodes[childNodes.IndexOf(CustomButton) - 1];
                            int index = SourceButttons.IndexOf(preNode);
                            foreach (var item in temp)
                            {
                                SourceButttons.Insert(index, item);
                                index++;
                            }
                        }
                        else
                        {
                            // The first button in a group moves out of it, becoming a root-level
                            // node placed just before the group. Example: [Root, G, b1, b2] with
                            // b1 selected gives [Root, b1, G, b2].
                            if (childNodes.IndexOf(CustomButton) == 0)
                            {
                                int index = SourceButttons.IndexOf(CustomButton) - 1;
                                SourceButttons.RemoveAll(o => o.ButtonId == CustomButton.ButtonId);

                                CustomButton.ParentId = "RootId";
                                SourceButttons.Insert(index, CustomButton);
                            }
                            else
                            {
                                var preNode = childNodes[childNodes.IndexOf(CustomButton) - 1];
                                if (preNode != null)
                                {
                                    // The previous sibling is a group, so the button joins it
                                    // without moving. It becomes that group's last child, because
                                    // it already follows the group's children. Example: [Root, G,
                                    // g1, x] with x selected puts x under G after g1.
                                    if (preNode.IsGroup)
                                    {
                                        CustomButton.ParentId = preNode.ButtonId;
                                    }
                                    else
                                    {
                                        // The previous sibling is a button, so the two swap
                                        // places.
                                        SourceButttons.RemoveAll(o => o.ButtonId == CustomButton.ButtonId);

                                        int index = SourceButttons.FindIndex(o => o.ButtonId == preNode.ButtonId);
                                        SourceButttons.Insert(index, CustomButton);
                                    }
                                }
                            }
                        }
                        break;
                    case "Down":
                        if (CustomButton.IsGroup)
                        {
                            // Down for a group: the next sibling, with its children if it is a
                            // group, is lifted out and reinserted just before the selected group,
                            // swapping the two blocks. Example: [Root, G, g1, a] gives [Root, a,
                            // G, g1]. For the last sibling the index is out of range, and the
                            // error is only logged.
                            var nextNode = childNodes[childNodes.IndexOf(CustomButton) + 1];
                            List<CustomToolbarButton> temp = SourceButttons.FindAll(o => o.ButtonId == nextNode.ButtonId || o.ParentId == nextNode.ButtonId);
                            SourceButttons.RemoveAll(o => o.ButtonId == nextNode.ButtonId || o.ParentId == nextNode.ButtonId);

                            int index = SourceButttons.FindIndex(o => o.ButtonId == CustomButton.ButtonId);
                            foreach (var item in temp)
                            {
                                SourceButttons.Insert(index, item);
                                index++;
                            }
                        }
                        else
                        {
                            // The last button in a group leaves it but keeps its list position, so
                            // it shows as the root-level node right after the group. For a
                            // root-level button this assignment changes nothing.
                            if (childNodes.IndexOf(CustomButton) + 1 == childNodes.Count)
                            {
                                CustomButton.ParentId = "RootId";
                            }
                            else
                            {
                                var nextNode = childNodes[childNodes.IndexOf(CustomButton) + 1];
                                // The next sibling is a group, so the button moves to just after
                                // that group node and becomes its first child. Example: [Root, x,
                                // G, g1] with x selected gives [Root, G, x, g1].
                                if (nextNode.IsGroup)
                                {
                                    SourceButttons.RemoveAll(o => o.ButtonId == CustomButton.ButtonId);
                                    int index = SourceButttons.FindIndex(o => o.ButtonId == nextNode.ButtonId);

                                    CustomButton.ParentId = nextNode.ButtonId;
                                    SourceButttons.Insert(index + 1, CustomButton);
                                }
                                else
                                {
                                    // The next sibling is a button, so it is moved in front of the
                                    // selected one, swapping the two.
                                    SourceButttons.RemoveAll(o => o.ButtonId == nextNode.ButtonId);
                                    int index = SourceButttons.FindIndex(o => o.ButtonId == CustomButton.ButtonId);
                                    SourceButttons.Insert(index, nextNode);
                                }
                            }
                        }
                        break;
                    default:
                        break;
                }
                // Every move ends by rebuilding the tree, reselecting the moved node, rewriting
                // the group's button order and MarkIds, and notifying listeners.
                SetTreeButtonDatas();
                SetFocusedNode(CustomButton.ButtonId);
                UpdateSelectedToolGroupData();
                ToolbarButtonsChanged?.Invoke(null);
            }
            catch (Exception ex)
            {
                Console.WriteLine("MoveDataRow异常:" + ex.Message);
            }
        }

        /// <summary>
        /// 设置树节点选中
        /// </summary>
        /// <param name="currentFocusNodeId"></param>
        private void SetFocusedNode(string currentFocusNodeId)
        {
            // Searches only the root's children and grandchildren, matching the tree's depth, so
            // the root itself is never focused this way.
            if (ListNodeEntitys.Count > 0)
            {
                MTreeNodeEntity currentNode = null;
                MTreeNodeEntity firstNode = ListNodeEntitys.First();
                foreach (var node in firstNode.SubNodes)//RootNode
                {
                    if (currentNode != null)
                        break;
                    if (node.Id == currentFocusNodeId)
                    {
                        currentNode = node;
                        break;
                    }
                    if (node.SubNodes?.Count > 0)
                    {
                        foreach (var item in node.SubNodes)//Child
                        {
                            if (item.Id == currentFocusNodeId)
                            {
                                currentNode = item;
                                break;
                            }
                        }
                    }
                }
                if (currentNode != null)
                {
                    // Assigns the backing field, so no change notification is raised and
                    // SelectedButtonChanged does not run; the enable flags keep their previous
                    // values.
                    _SelectButtonData = currentNode;
                }
            }
        }

        private void SetTreeButtonDatas()
        {
            // Rebuilds from scratch: the root, its children, and their children. Nodes deeper than
            // two levels under the root would not appear.
            ListNodeEntitys = new List<MTreeNodeEntity>();
            if (SourceButttons?.Count > 0)
            {
                var RootNode = SourceButttons.Find(o => string.IsNullOrEmpty(o.ParentId));
                if (RootNode != null)
                {
                    var rootNode = CreateMTreeNodeEntity(RootNode, true);
                    ListNodeEntitys.Add(rootNode);
                    foreach (var childNode in SourceButttons.FindAll(o => o.ParentId == RootNode.ButtonId))
                    {
                        MTreeNodeEntity child = CreateMTreeNodeEntity(childNode);
                        var subChild = SourceButttons.FindAll(x => x.ParentId == childNode.ButtonId);
                        if (subChild?.Count > 0)
                        {
                            foreach (var item in subChild)
                            {
                                MTreeNodeEntity t = CreateMTreeNodeEntity(item);
                                child.SubNodes.Add(t);
                            }
                        }
                        rootNode.SubNodes.Add(child);
                    }
                }
            }
            // A new collection is assigned, so the property setter raises a change notification.
            TreeButtonDataSource = new ObservableCollection<MTreeNodeEntity>(ListNodeEntitys);
        }

        /// <summary>
        /// 获取数据源
        /// </summary>
        /// <param name="group"></param>
        private void GetSourceButtons(ToolBarGroup group)
        {
            // Rebuilds the flat list with the root first. For a diagram group it is filled from
            // the diagram's copy of the group.
            SourceButttons = new List<CustomToolbarButton>();
            CustomToolbarButton node = new CustomToolbarButton()
            {
                ButtonId = "RootId",
                ButtonName = "工具栏",
                IsGroup = true,
                ParentId = "",
                ElementType = "Package".ToSchemaId()
            };
            SourceButttons.Add(node);
            foreach (var item in group.ToolBarButtons)
            {
                // Entries with the fixed group name become group nodes, and are skipped if a node
                // with that id already exists.
                if (item.Name == "分组")
                {
                    CustomToolbarButton groupNode = new CustomToolbarButton()
                    {
                        ButtonId = item.Id,
                        ButtonName = "分组",
                        IsGroup = true,
                        ParentId = "RootId",
                        ElementType = "Package".ToSchemaId()
                    };
                    if (!SourceButttons.Exists(o => o.ButtonId == groupNode.ButtonId))
                    {
                        SourceButttons.Add(groupNode);
                    }
                }
                else
                {
                    // A button that names a group not yet seen creates that group node just before
                    // itself, so groups are restored from their buttons' MarkId even when no group
                    // entry is stored. Example: b1 and b2, both with MarkId G, give [Root, G, b1,
                    // b2].
                    if (!string.IsNullOrEmpty(item.MarkId))
                    {
                        CustomToolbarButton oGroup = SourceButttons.Find(o => o.ButtonId == item.MarkId);
                        if (oGroup == null)
                        {
                            CustomToolbarButton groupNode = new CustomToolbarButton()
                            {
                                ButtonId = item.MarkId,
                                ButtonName = "分组",
                                IsGroup = true,
                                ParentId = "RootId",
                                ElementType = "Package".ToSchemaId()
                            };
                            SourceButttons.Add(groupNode);
                        }
                    }
                    CustomToolbarButton CustomNode = new CustomToolbarButton()
                    {
                        ButtonId = item.Id,
                        ButtonName = item.Name,
                        ParentId = item.MarkId,
                        IsGroup = false,
                        ElementType = item.Id
                    };
                    // An empty MarkId means the button sits at root level.
                    if (string.IsNullOrEmpty(item.MarkId))
                    {
                        CustomNode.ParentId = "RootId";
                    }
                    SourceButttons.Add(CustomNode);
                }
            }
        }

        private void SetOperateButtonEnable(bool isEnable)
        {
            // Sets all five operation flags together; in this class it is called only for
            // diagram-based groups.
            AddIsEnable = isEnable;
            EditIsEnabled = isEnable;
            RemoveIsEnable = isEnable;
            UpIsEnabled = isEnable;
            DownIsEnabled = isEnable;
        }

        /// <summary>
        /// 根据树顺序调整工具栏配置顺序
        /// </summary>
        private void UpdateSelectedToolGroupData()
        {
            List<ToolBarButton> orderList = new List<ToolBarButton>();
            // Collects the group's buttons in flat-list order and skips group nodes by their fixed
            // name. Buttons no longer in SourceButttons are left out, which is how removal reaches
            // the group.
            foreach (var button in SourceButttons.FindAll(o => o.ButtonName != "分组"))
            {
                ToolBarButton toolBarButton = SelectedToolGroup.ToolBarButtons.Find(o => o.Id == button.ButtonId);
                if (toolBarButton != null)
                {
                    // The internal root id is stored as an empty MarkId; any other parent is a
                    // group id. Example: ParentId "RootId" gives "", and a parent G gives G's id.
                    toolBarButton.MarkId = button.ParentId == "RootId" ? string.Empty : button.ParentId;
                    orderList.Add(toolBarButton);
                }
            }
            // The old list object is emptied before the new one is assigned, so any other holder
            // of that list sees it empty.
            SelectedToolGroup.ToolBarButtons.Clear();
            SelectedToolGroup.ToolBarButtons = orderList;
        }

        /// <summary>
        /// 设置对换按钮图标
        /// </summary>
        private void SetOppositeIcon(ToolBarButton button)
        {
            if (!string.IsNullOrEmpty(button.Icon) && button.Opposite)
            {
                // Example: "arrow.png" becomes "arrow_Opposite.png" and "arrow_Opposite.svg".
                // Running it again on an edit keeps a single suffix.
                string iconPath = button.Icon.Replace(".png", "");
                if (iconPath.EndsWith("_Opposite"))
                    iconPath = iconPath.Substring(0, iconPath.Length - "_Opposite".Length);
                button.Icon = iconPath + "_Opposite.png";
                button.SVGIcon = iconPath + "_Opposite.svg";
            }
        }

        /// <summary>
        /// 更新图标
        /// </summary>
        /// <param name="button"></param>
        private void UpdateButtonIcon(ToolBarButton button)
        {
            try
            {
                // The cached bitmap for this button id is dropped first, so a button whose icon
                // was cleared ends up with no entry.
                if (ImageProvider.Instance().ToolbarImageList.ContainsKey(button.Id))
                    ImageProvider.Instance().ToolbarImageList.Remove(button.Id);
                if (!string.IsNullOrEmpty(button.Icon))
                {
                    // Every "svg" in the name becomes "png"; for example, "arrow_Opposite.svg"
                    // would load "arrow_Opposite.png".
                    string iconStr = button.Icon.Replace("svg", "png");
                    string filePath = AppDomain.CurrentDomain.BaseDirectory + "Images\\Custom\\" + iconStr;
                    // A matching file under Images\Custom in the application folder is registered
                    // with the image service before the lookup. Otherwise the name must already be
                    // known to the service.
                    if (File.Exists(filePath))
                    {
                        (SingleApp.Instance().ResourceManager.ImageService as ImageFileResourceService).TryAddImage(filePath);
                        Bitmap bitmap = (SingleApp.Instance().ResourceManager as _IResourceManagerService).ImageService[iconStr].ToImage();
                        ImageProvider.Instance().ToolbarImageList.TryAdd(button.Id, bitmap);
                    }
                    else
                    {
                        var bitmap = (SingleApp.Instance().ResourceManager as _IResourceManagerService).ImageService[iconStr].ToImage();
                        ImageProvider.Instance().ToolbarImageList.TryAdd(button.Id, bitmap);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures, such as an image the service cannot supply, are only logged, and the
                // button is then left without a cached bitmap.
                Console.WriteLine("UpdateButtonIcon(ToolBarButton button)异常:" + ex.Message);
            }
        }

        #endregion 树声明
    }
}
