/*
 * Backs a screen that lists the current project's custom diagrams in a two-level tree (category
 * nodes holding diagram nodes), filters that tree by text, and opens wizard dialogs to add, edit
 * or delete diagrams. FillDataSource builds the full tree in dataSource from SingleApp's current
 * work. TreeDiagramDataSource is what the view binds to, and it is rebuilt either from dataSource
 * or from filtered copies of it. The add methods put the wizard's result into the shared
 * DiagramItems list and then insert a tree node through AddTreeNode. Editing rebuilds the whole
 * tree, and deleting removes the diagram's file, its tree node and its list entry. Selecting a
 * node sets IsBtnEnable, which is false for category nodes.
 */
#region Using Directives
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Core.ResourceService;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Media.Imaging;
using DynamicData;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Runtime.InteropServices;
using Ursa.Controls;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.PubControl.ViewModels;
using GARVELIO.MelveRel.UI.CustomDiagram.Views;
using ViewModelBase = MelveRel.AppFrame.UI.ViewModels.ViewModelBase;

#endregion

namespace GARVELIO.MelveRel.UI.CustomDiagram.ViewModels
{
    /// <summary>
    /// The constructor reads SingleApp.Instance().CurrentWork right away, so the current work must
    /// be loaded before this view model is created.
    /// </summary>
    public class CustomDiagramingViewModel : ViewModelBase
    {
        private string _SearchText;
        /// <summary>
        /// Never mutated in place by this class. Every rebuild or filter assigns a new collection,
        /// so the view is notified through the property setter.
        /// </summary>
        private ObservableCollection<MTreeNodeEntity> _TreeDiagramDataSource;
        private MTreeNodeEntity _SelectDiagramData;
        private bool _IsBtnEnable;

        /// <summary>
        /// The full, unfiltered tree. Category nodes sit at the top level and diagram nodes sit in
        /// their SubNodes. Filtering never changes it. When no filter is active,
        /// TreeDiagramDataSource holds these same node objects.
        /// </summary>
        private List<MTreeNodeEntity> dataSource = new List<MTreeNodeEntity>();

        //头部界面
        private TitleViewModel titleViewModel = new TitleViewModel();

        /// <summary>
        /// The commands exist before the data is filled. FillDataSource can return early when there
        /// is no project mode, which leaves TreeDiagramDataSource null.
        /// </summary>
        public CustomDiagramingViewModel()
        {
            InitTitleInfo();
            InitCommand();
            FillDataSource();
        }

        /// <summary>
        /// 头部界面
        /// </summary>
        public TitleViewModel TitleViewModel
        {
            get => titleViewModel;
            set => this.RaiseAndSetIfChanged(ref titleViewModel, value);
        }

        public string SearchText
        {
            get => _SearchText;
            set
            {
                this.RaiseAndSetIfChanged(ref _SearchText, value);
                // Runs after the backing field and notification are updated, so each keystroke
                // re-filters dataSource from scratch rather than narrowing the previous result.
                FilterDiagramDataByTxt(value);
            }
        }

        public ObservableCollection<MTreeNodeEntity> TreeDiagramDataSource
        {
            get => _TreeDiagramDataSource;
            set => this.RaiseAndSetIfChanged(ref _TreeDiagramDataSource, value);
        }

        /// <summary>
        /// 选中图表数据
        /// </summary>
        public MTreeNodeEntity SelectDiagramData
        {
            get => _SelectDiagramData;
            set
            {
                this.RaiseAndSetIfChanged(ref _SelectDiagramData, value);
                // SetButtonEnable ignores a null selection, so clearing the selection leaves
                // IsBtnEnable at its previous value.
                SetButtonEnable();
            }
        }

        public bool IsBtnEnable
        {
            get => _IsBtnEnable;
            set => this.RaiseAndSetIfChanged(ref _IsBtnEnable, value);
        }

        /// <summary>
        /// Both commands are assigned once in InitCommand, and neither checks IsBtnEnable. They act
        /// on _SelectDiagramData and do nothing when it is null.
        /// </summary>
        public ReactiveCommand<Unit, Unit> EditDiagramCommand { get; set; }
        public ReactiveCommand<Unit, Unit> DeleteDiagramCommand { get; set; }

        /// <summary>
        /// 初始化头部信息
        /// </summary>
        private void InitTitleInfo()
        {
            // Title and Description are set before the bitmap is loaded. If the image path, which
            // is relative to the working directory, fails, the text stays set and the exception is
            // only logged.
            try
            {
                TitleViewModel.Title = "自定义图表";
                TitleViewModel.Description = "创建、编辑或删除自定义视图，完成修改后确定保存，重新载入软件应用。";
                TitleViewModel.Image = new Bitmap("Images/Assets/L_自定义图表.png");
            }
            catch (Exception ex)
            {
                Console.WriteLine("InitTitleInfo()异常:" + ex.Message);
            }
        }

        private void InitCommand()
        {
            EditDiagramCommand = ReactiveCommand.Create(EditDiagramData);
            DeleteDiagramCommand = ReactiveCommand.Create(DeleteDiagramData);
        }

        private void FillDataSource()
        {
            // Cleared first so that later calls, such as the one after an edit, rebuild from
            // scratch. On the early return below, dataSource is empty but TreeDiagramDataSource
            // keeps whatever it held before.
            dataSource.Clear();
            try
            {
                if (SingleApp.Instance().CurrentWork.ProjectMode == null)
                {
                    return;
                }

                // Looks up the active perspective by the project's perspective key. A missing key
                // throws, the catch logs it, and the tree is left unbuilt.
                PerspectiveItem perspective = SingleApp.Instance().CurrentWork.PerspectiveMode[SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.ProjectPerspective];

                foreach (MetaDiagram item in SingleApp.Instance().CurrentWork.DiagramMode.DiagramItems)
                {
                    // Gantt diagrams and diagrams whose Id is in the perspective's HiddenDiagrams
                    // never appear in the tree.
                    if (!(item is DiagramGantt) && !perspective.HiddenDiagrams.Contains(item.Id))
                    {
                        MTreeNodeEntity parEntity = null;

                        // Groups by Category name in order of first appearance. For example,
                        // diagrams A (category X), B (Y) and C (X) yield X[A, C] and Y[B]. Each
                        // category node gets a new GUID on every rebuild.
                        if (!dataSource.Exists(o => o.Name == item.Category))
                        {
                            parEntity = new MTreeNodeEntity()
                            {
                                Id = Guid.NewGuid().ToString(),
                                Name = item.Category,
                                IsExpanded = true,
                                KindID = "Package".ToSchemaId(SchemaOrigin.Model)
                            };
                            // The Package schema id marks a node as a category. SetButtonEnable
                            // and AddTreeNode both rely on this marker.
                            dataSource.Add(parEntity);
                        }
                        else
                        {
                            parEntity = dataSource.Find(o => o.Name == item.Category);
                        }

                        // The child's Pid is the category's generated Id. DeleteDiagramData uses
                        // it to find the parent node again.
                        MTreeNodeEntity entity = CreateNodeEntity(item, parEntity.Id);

                        parEntity.SubNodes.Add(entity);
                    }
                }

                // A new collection, but it holds the same node objects as dataSource, so later
                // SubNodes changes show in both.
                TreeDiagramDataSource = new ObservableCollection<MTreeNodeEntity>(dataSource);
            }
            catch (Exception ex)
            {
                Console.WriteLine("FillDataSource()异常:" + ex.Message);
            }
        }

        /// <summary>
        /// The node Id is the diagram's Id, which EditDiagramData and DeleteDiagramData pass back
        /// to TryGetCustomDiagram. KindID comes from the registered custom diagram when one is
        /// found and from the item itself otherwise. UpdateDaigramDataImg keys images by this
        /// KindID.
        /// </summary>
        private MTreeNodeEntity CreateNodeEntity(MetaDiagram item, string pid)
        {
            MTreeNodeEntity entity = new MTreeNodeEntity() { Id = item.Id, Pid = pid, Name = item.Caption };
            if (SingleApp.Instance().CurrentWork.TryGetCustomDiagram(item.Id, out MetaDiagram diagram))
            {
                entity.KindID = diagram.Id;
            }
            else
            {
                entity.KindID = item.Id;
            }
            return entity;
        }

        /// <summary>
        /// Called from outside this class. Each call builds a new menu with four entries, each
        /// bound to a freshly created command that opens one kind of creation wizard.
        /// </summary>
        public ContextMenu CreateMenuForClickAddButton()
        {
            ContextMenu contextMenu = new ContextMenu();
            MenuItem menuItem = new MenuItem()
            {
                Header = "自定义图",
                Command = ReactiveCommand.Create(AddCustomDiagram)
            };
            contextMenu.Items.Add(menuItem);

            MenuItem menuItemTable = new MenuItem()
            {
                Header = "自定义表格",
                Command = ReactiveCommand.Create(AddCustomTable)
            };
            contextMenu.Items.Add(menuItemTable);

            MenuItem menuItemMatrix = new MenuItem()
            {
                Header = "自定义矩阵",
                Command = ReactiveCommand.Create(AddCustomMatrix)
            };
            contextMenu.Items.Add(menuItemMatrix);

            MenuItem menuItemRelationMap = new MenuItem()
            {
                Header = "自定义关系图",
                Command = ReactiveCommand.Create(AddCustomRelationMap)
            };
            contextMenu.Items.Add(menuItemRelationMap);
            return contextMenu;
        }

        /// <summary>
        /// Matches only diagram names, never category names, using string.Contains, which is
        /// case-sensitive. Categories with no matching child are left out.
        /// </summary>
        private void FilterDiagramDataByTxt(string txt)
        {
            if (string.IsNullOrEmpty(txt))
            {
                // A null or empty search restores the full tree, which also undoes any earlier
                // filter.
                TreeDiagramDataSource = new ObservableCollection<MTreeNodeEntity>(dataSource);
            }
            else
            {
                List<MTreeNodeEntity> viewList = new List<MTreeNodeEntity>();
                foreach (MTreeNodeEntity item in dataSource)
                {
                    List<MTreeNodeEntity> entities = item.SubNodes.ToList().FindAll(o => o.Name.Contains(txt));
                    if (entities.Any())
                    {
                        // The shown category is a new node that reuses the original's Id and Name,
                        // but its children are the original diagram nodes. For example, searching
                        // "Req" over X[ReqTable, Flow] shows X'[ReqTable], where X' has X's Id.
                        MTreeNodeEntity node = new MTreeNodeEntity()
                        {
                            Id = item.Id,
                            Name = item.Name,
                            IsExpanded = true,
                            KindID = "Package".ToSchemaId(SchemaOrigin.Model)
                        };
                        viewList.Add(node);
                        node.SubNodes.AddRange(entities);
                    }
                }
                TreeDiagramDataSource = new ObservableCollection<MTreeNodeEntity>(viewList);
            }
        }

        /// <summary>
        /// Async void, so callers cannot await it. The selected node's Id is resolved through
        /// TryGetCustomDiagram, and nothing happens when that fails. The concrete diagram type
        /// chooses which wizard opens, and only the DiagramObject wizard is flagged as a
        /// modification.
        /// </summary>
        private async void EditDiagramData()
        {
            if (_SelectDiagramData != null)
            {
                if (SingleApp.Instance().CurrentWork.TryGetCustomDiagram(_SelectDiagramData.Id, out MetaDiagram diagram))
                {
                    if (diagram is DiagramObject diagramObject)
                    {
                        CustomDiagramWizardViewModel vm = new CustomDiagramWizardViewModel
                        {
                            IsModifyOperator = true
                        };
                        vm.InitData(diagramObject);

                        CustomDiagramWizardView dlg = new CustomDiagramWizardView(vm);
                        // The owner is taken from the classic desktop lifetime on each call. Under
                        // any other lifetime, the null-conditional chain yields null.
                        Window mainWindow = (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
                        // Closes any progress indicator before the modal dialog opens.
                        ProgressService.Instance().Close();
                        var result = await dlg.ShowDialog<DialogResult>(mainWindow);
                        if (result == DialogResult.OK && vm.DiagramObject != null)
                        {
                            diagram = vm.DiagramObject;
                        }
                    }
                    else if (diagram is DiagramTable table)
                    {
                        CustomTableWizardViewModel vm = new CustomTableWizardViewModel();
                        vm.InitData(table);

                        CustomTableWizardView dlg = new CustomTableWizardView(vm);
                        Window mainWindow = (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
                        ProgressService.Instance().Close();
                        var result = await dlg.ShowDialog<DialogResult>(mainWindow);
                        if (result == DialogResult.OK && vm.DiagramTable != null)
                        {
                            diagram = vm.DiagramTable;
                        }
                    }
                    else if (diagram is DiagramMatrix matrix)
                    {
                        CustomMatrixWizardViewModel vm = new CustomMatrixWizardViewModel();
                        vm.InitData(matrix);

                        CustomMatrixWizardView dlg = new CustomMatrixWizardView(vm);
                        Window mainWindow = (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
                        ProgressService.Instance().Close();
                        var result = await dlg.ShowDialog<DialogResult>(mainWindow);
                        if (result == DialogResult.OK && vm.DiagramMatrix != null)
                        {
                            diagram = vm.DiagramMatrix;
                        }
                    }
                    else if (diagram is DiagramRelationMap relationMap)
                    {
                        CustomRelationMapWizardViewModel vm = new CustomRelationMapWizardViewModel();
                        vm.InitData(relationMap);

                        CustomRelationMapWizardView dlg = new CustomRelationMapWizardView(vm);
                        Window mainWindow = (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
                        ProgressService.Instance().Close();
                        var result = await dlg.ShowDialog<DialogResult>(mainWindow);
                        if (result == DialogResult.OK && vm.DiagramRelationMap != null)
                        {
                            diagram = vm.DiagramRelationMap;
                        }
                    }

                    // Runs after the dialog closes whatever its result, including cancel, and
                    // rebuilds from DiagramItems. The rebuilt tree is unfiltered even if
                    // SearchText still holds text.
                    FillDataSource();
                }
            }
        }

        /// <summary>
        /// Async void and guarded by a confirmation box. Anything thrown after confirmation,
        /// including by the file deletion, is logged, and the steps after the throwing one are
        /// skipped.
        /// </summary>
        private async void DeleteDiagramData()
        {
            if (_SelectDiagramData != null)
            {
                try
                {
                    var result = await SysMessageBox.Show($"请确认是否删除该自定义图【{ _SelectDiagramData.Name}】？", "询问", SysMessageBoxButtons.OKCancel);
                    if (result == SysDialogResult.OK)
                    {
                        if (SingleApp.Instance().CurrentWork.TryGetCustomDiagram(_SelectDiagramData.Id, out MetaDiagram diagram))
                        {
                            // The file name comes from the diagram's caption. For example, caption
                            // "Flow" maps to BaseDirectory/DiagramDirectory/Flow.cdf. A missing
                            // file is skipped, and the in-memory removal still happens.
                            string filePath = System.IO.Path.Combine(SydevikEnvironment.BaseDirectory, SydevikEnvironment.DiagramDirectory, diagram.Caption + ".cdf");
                            if (File.Exists(filePath))
                            {
                                File.Delete(filePath);
                            }
                            // Copied to a local because the lambdas below read its Pid.
                            MTreeNodeEntity selectedEntity = _SelectDiagramData;
                            // The displayed parent can be a filtered copy, which shares its Id
                            // with the real category node. Matching by Pid finds it either way.
                            MTreeNodeEntity parentEntity = TreeDiagramDataSource.ToList().Find(o => o.Id == selectedEntity.Pid);
                            if (parentEntity != null)
                            {
                                parentEntity.SubNodes.Remove(selectedEntity);
                            }
                            // The full tree must lose the node too, so it stays gone once the filter is cleared.
                            dataSource.Find(o => o.Id == selectedEntity.Pid)?.SubNodes.Remove(selectedEntity);

                            // Removes every entry with this Id from the shared diagram list, so
                            // duplicates do not survive.
                            SingleApp.Instance().CurrentWork.DiagramMode.DiagramItems.RemoveAll(o => o.Id == diagram.Id);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("自定义图DeleteDiagramData()异常:" + ex.Message);
                }
            }
        }

        /// <summary>
        /// A category node, marked by the Package KindID, disables the buttons, and any diagram
        /// node enables them.
        /// </summary>
        private void SetButtonEnable()
        {
            if (_SelectDiagramData != null)
            {
                IsBtnEnable = (_SelectDiagramData.KindID != "Package".ToSchemaId(SchemaOrigin.Model));
            }
        }

        /// <summary>
        /// Unlike the other add methods, this one shows no progress indicator. On OK, any existing
        /// entry with the same Id is removed and the new diagram is appended to the end of
        /// DiagramItems.
        /// </summary>
        private async void AddCustomDiagram()
        {
            try
            {
                CustomDiagramWizardViewModel vm = new CustomDiagramWizardViewModel
                {
                    IsModifyOperator = false
                };
                vm.InitData(new DiagramObject());

                CustomDiagramWizardView dlg = new CustomDiagramWizardView(vm);
                Window mainWindow = (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
                var result = await dlg.ShowDialog<DialogResult>(mainWindow);
                if (result == DialogResult.OK && vm.DiagramObject != null)
                {
                    // An existing entry with the same Id is replaced rather than duplicated in
                    // DiagramItems.
                    if (SingleApp.Instance().CurrentWork.DiagramMode.DiagramItems.Exists(o => o.Id == vm.DiagramObject.Id))
                    {
                        SingleApp.Instance().CurrentWork.DiagramMode.DiagramItems.RemoveAll(o => o.Id == vm.DiagramObject.Id);
                    }
                    SingleApp.Instance().CurrentWork.DiagramMode.DiagramItems.Add(vm.DiagramObject);

                    // Inserts a node directly instead of calling FillDataSource. The category
                    // GUIDs stay stable, but any active filter is dropped.
                    AddTreeNode(vm.DiagramObject);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("AddCustomDiagram()异常:" + ex.Message);
            }
        }

        private async void AddCustomTable()
        {
            try
            {
                // The indicator covers the wizard's InitData step and is closed just before the
                // modal dialog is shown.
                ProgressService.Instance().Show("正在初始化图表数据...", "");
                CustomTableWizardViewModel vm = new CustomTableWizardViewModel();
                // Defaults for a new table: column icons, filter, element type and scope are
                // shown.
                vm.InitData(new DiagramTable()
                {
                    ShowColumnIcons = true,
                    ShowFilter = true,
                    ShowElementType = true,
                    ShowScope = true
                });

                CustomTableWizardView dlg = new CustomTableWizardView(vm);
                Window mainWindow = (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
                ProgressService.Instance().Close();
                var result = await dlg.ShowDialog<DialogResult>(mainWindow);
                if (result == DialogResult.OK && vm.DiagramTable != null)
                {
                    if (SingleApp.Instance().CurrentWork.DiagramMode.DiagramItems.Exists(o => o.Id == vm.DiagramTable.Id))
                    {
                        SingleApp.Instance().CurrentWork.DiagramMode.DiagramItems.RemoveAll(o => o.Id == vm.DiagramTable.Id);
                    }
                    SingleApp.Instance().CurrentWork.DiagramMode.DiagramItems.Add(vm.DiagramTable);

                    AddTreeNode(vm.DiagramTable);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("AddCustomTable()异常:" + ex.Message);
            }
        }

        private async void AddCustomMatrix()
        {
            try
            {
                // Same progress pattern as AddCustomTable: shown during initialisation and closed
                // before the dialog.
                ProgressService.Instance().Show("正在初始化图表数据...", "");
                CustomMatrixWizardViewModel vm = new CustomMatrixWizardViewModel();
                // Defaults for a new matrix: the whole model is the scope, inner dependencies are
                // shown, and subtypes are included for both rows and columns.
                vm.InitData(new DiagramMatrix()
                {
                    TakeWholeModelAsScope = true,
                    ShowInnerDependencies = true,
                    ColumnTypesIncludeSubtypes = true,
                    RowTypesIncludeSubtypes = true
                });

                CustomMatrixWizardView dlg = new CustomMatrixWizardView(vm);
                Window mainWindow = (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
                ProgressService.Instance().Close();
                var result = await dlg.ShowDialog<DialogResult>(mainWindow);
                if (result == DialogResult.OK && vm.DiagramMatrix != null)
                {
                    if (SingleApp.Instance().CurrentWork.DiagramMode.DiagramItems.Exists(o => o.Id == vm.DiagramMatrix.Id))
                    {
                        SingleApp.Instance().CurrentWork.DiagramMode.DiagramItems.RemoveAll(o => o.Id == vm.DiagramMatrix.Id);
                    }
                    SingleApp.Instance().CurrentWork.DiagramMode.DiagramItems.Add(vm.DiagramMatrix);

                    AddTreeNode(vm.DiagramMatrix);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("AddCustomMatrix()异常:" + ex.Message);
            }
        }

        /// <summary>
        /// The local named matrix holds a DiagramRelationMap. Apart from these defaults, the flow
        /// matches AddCustomMatrix.
        /// </summary>
        private async void AddCustomRelationMap()
        {
            try
            {
                ProgressService.Instance().Show("正在初始化图表数据...", "");
                CustomRelationMapWizardViewModel vm = new CustomRelationMapWizardViewModel();

                DiagramRelationMap matrix = new DiagramRelationMap();
                matrix.ShowElementNumbers = true;
                matrix.ShowLegend = true;
                matrix.FilterAreaExpanded = true;
                matrix.ShowRelationStyle = true;
                matrix.ShowScope = true;
                matrix.ShowContext = true;
                matrix.ShowElementType = true;
                matrix.ShowRelationCriterion = true;
                // Relation maps start at depth 2 with every display option on, and they list one
                // required resource file.
                matrix.Depth = 2;
                matrix.RequiredResources = new string[] { "UML_Standard_Profile.garvelio" };

                vm.InitData(matrix);

                CustomRelationMapWizardView dlg = new CustomRelationMapWizardView(vm);
                Window mainWindow = (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
                ProgressService.Instance().Close();
                var result = await dlg.ShowDialog<DialogResult>(mainWindow);
                if (result == DialogResult.OK && vm.DiagramRelationMap != null)
                {
                    if (SingleApp.Instance().CurrentWork.DiagramMode.DiagramItems.Exists(o => o.Id == vm.DiagramRelationMap.Id))
                    {
                        SingleApp.Instance().CurrentWork.DiagramMode.DiagramItems.RemoveAll(o => o.Id == vm.DiagramRelationMap.Id);
                    }
                    SingleApp.Instance().CurrentWork.DiagramMode.DiagramItems.Add(vm.DiagramRelationMap);

                    AddTreeNode(vm.DiagramRelationMap);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("AddCustomRelationMap()异常:" + ex.Message);
            }
        }

        /// <summary>
        /// Looks for the category by both the Package marker and the name, so a diagram node whose
        /// name equals the category is not matched. If none exists, a new category node is created.
        /// Unlike in FillDataSource, it is not set expanded.
        /// </summary>
        private void AddTreeNode(MetaDiagram item)
        {
            MTreeNodeEntity parEntity = dataSource.Find(o => o.KindID == "Package".ToSchemaId(SchemaOrigin.Model) && o.Name == item.Category);
            if (parEntity != null)
            {
                MTreeNodeEntity entity = CreateNodeEntity(item, parEntity.Id);
                parEntity.SubNodes.Add(entity);
                // Registers the new node's icon under its KindID before the view is rebound.
                UpdateDaigramDataImg(entity, item);
            }
            else
            {
                MTreeNodeEntity par = new MTreeNodeEntity()
                {
                    Id = Guid.NewGuid().ToString(),
                    Name = item.Category,
                    KindID = "Package".ToSchemaId(SchemaOrigin.Model)
                };
                dataSource.Add(par);

                MTreeNodeEntity entity = CreateNodeEntity(item, par.Id);
                par.SubNodes.Add(entity);
                UpdateDaigramDataImg(entity, item);
            }

            // Rebinding to the full tree clears any filtered view, even though SearchText keeps
            // its text.
            TreeDiagramDataSource = new ObservableCollection<MTreeNodeEntity>(dataSource);
        }

        /// <summary>
        /// Any cached tree image under the node's KindID is dropped first. When the diagram has an
        /// Icon, a bitmap is resolved and added to ToolbarImageList under the same KindID. Errors
        /// are logged and do not reach AddTreeNode.
        /// </summary>
        private void UpdateDaigramDataImg(MTreeNodeEntity entity, MetaDiagram item)
        {
            try
            {
                if (ImageProvider.Instance().TreeImageList.ContainsKey(entity.KindID))
                {
                    ImageProvider.Instance().TreeImageList.Remove(entity.KindID);
                }

                if (!string.IsNullOrEmpty(item.Icon))
                {
                    // Replace changes every occurrence of "svg", not just the extension. For
                    // example, "flow.svg" becomes "flow.png", and "svgmap.svg" becomes
                    // "pngmap.png".
                    string svgIcon = item.Icon.Replace("svg", "png");
                    // The path is built from the application base directory, not the working
                    // directory used by InitTitleInfo.
                    string filePath = AppDomain.CurrentDomain.BaseDirectory + "Images\\Custom\\" + svgIcon;
                    if (File.Exists(filePath))
                    {
                        ((ImageFileResourceService)SingleApp.Instance().ResourceManager.ImageService).TryAddImage(filePath);
                        // Once the file is registered, the image is looked up by the png file name
                        // alone. TryAdd leaves an existing ToolbarImageList entry for this KindID
                        // unchanged.
                        Bitmap bitmap = (SingleApp.Instance().ResourceManager as _IResourceManagerService).ImageService[svgIcon].ToImage();
                        ImageProvider.Instance().ToolbarImageList.TryAdd(entity.KindID, bitmap);
                    }
                    else
                    {
                        // With no file on disk, the png name is looked up directly in
                        // ImageService. Any exception from that lookup is caught below.
                        Bitmap bitmap = (SingleApp.Instance().ResourceManager as _IResourceManagerService).ImageService[svgIcon].ToImage();
                        ImageProvider.Instance().ToolbarImageList.TryAdd(entity.KindID, bitmap);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("UpdateDaigramDataImg(MTreeNodeEntity entity)异常:" + ex.Message);
            }
        }
    }
}
