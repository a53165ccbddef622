using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI;
using MelveRel.AppFrame.UI.Interface;
using MelveRel.AppFrame.UI.UniDock;
using MelveRel.DiagramMap.Core.Views;
using MelveRel.Sim.UI.ViewModels;
using MelveRel.Sim.UI.Views;
using ReactiveUI;
using Serilog;
using GARVELIO.MelveRel.App.InterfaceImpl;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.ConfigurationCache;
using GARVELIO.MelveRel.DataInteraction.ImportXmi;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Doors;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.Matlab;
using GARVELIO.MelveRel.OpenModelica;
using GARVELIO.MelveRel.ORM;
using GARVELIO.MelveRel.Property.ViewModels;
using GARVELIO.MelveRel.Property.Views;
using GARVELIO.MelveRel.Reqif;
using GARVELIO.MelveRel.UI.DiagramModeling;
using GARVELIO.MelveRel.UI.GanttChart.ViewModels;
using GARVELIO.MelveRel.UI.GanttChart.Views;
using GARVELIO.MelveRel.UI.ViewModels;
using GARVELIO.MelveRel.UI.Views;
using GARVELIO.MelveRel.Word;

namespace GARVELIO.MelveRel.App.ViewModels
{
    /// <summary>
    /// 主界面: the document area (TabContainer), the bottom operate area (BottomTabContainer), the
    /// widths of the tree and property columns and the window title. It is the program's
    /// IMainViewOperate, registered by Init.
    /// </summary>
    public class MainViewModel : global::MelveRel.AppFrame.UI.ViewModels.ViewModelBase, IMainViewOperate
    {
        private const double SideWidth = 300;
        private const double BottomHeight = 220;

        private string title = ProductName;
        private GridLength leftColumnWidth = new GridLength(SideWidth);
        private GridLength rightColumnWidth = new GridLength(SideWidth);
        private GridLength bottomRowHeight = new GridLength(0);
        private bool isBottomPanelVisible;
        private bool isORMLogin;

        public const string ProductName = "GARVELIO MelveRel";

        public MainViewModel()
        {
            ExpandRightPanelCommand = ReactiveCommand.Create(ShowPropertyArea);
        }

        #region 绑定属性
        public string Title { get => title; set => this.RaiseAndSetIfChanged(ref title, value); }

        public GridLength LeftColumnWidth { get => leftColumnWidth; set => this.RaiseAndSetIfChanged(ref leftColumnWidth, value); }

        public GridLength RightColumnWidth { get => rightColumnWidth; set => this.RaiseAndSetIfChanged(ref rightColumnWidth, value); }

        public GridLength BottomRowHeight { get => bottomRowHeight; set => this.RaiseAndSetIfChanged(ref bottomRowHeight, value); }

        public bool IsBottomPanelVisible { get => isBottomPanelVisible; set => this.RaiseAndSetIfChanged(ref isBottomPanelVisible, value); }

        /// <summary>
        /// 是否已登录ORM
        /// </summary>
        public bool IsORMLogin { get => isORMLogin; set => this.RaiseAndSetIfChanged(ref isORMLogin, value); }

        public ReactiveCommand<Unit, Unit> ExpandRightPanelCommand { get; }

        /// <summary>
        /// 视图区容器
        /// </summary>
        public IDockContainer TabContainer { get; set; }

        /// <summary>
        /// 底部操作区容器
        /// </summary>
        public IDockContainer BottomTabContainer { get; set; }
        #endregion

        /// <summary>
        /// Call after both containers are set: registers the views of the forms this view model
        /// opens and makes this the program's main view.
        /// </summary>
        public void Init()
        {
            if (TabContainer is AvaDockContainerViewModel dock)
            {
                dock.ViewTemplates.Add(typeof(WelcomeViewModel), typeof(WelcomeView));
                dock.ViewTemplates.Add(typeof(ModelingDesignViewModel), typeof(ModelingDesignView));
                dock.ViewTemplates.Add(typeof(TableViewModel), typeof(TableView));
                dock.ViewTemplates.Add(typeof(MatrixViewModel), typeof(MatrixView));
                dock.ViewTemplates.Add(typeof(RelationMapViewModel), typeof(RelationMapView));
                dock.ViewTemplates.Add(typeof(GanttChartViewModel), typeof(GanttChartView));
                dock.InitDataTemplates();
            }
            if (BottomTabContainer is AvaDockContainerViewModel bottomDock)
            {
                bottomDock.ViewTemplates.Add(typeof(ModelValidationViewModel), typeof(ModelValidationView));
                bottomDock.ViewTemplates.Add(typeof(SimulationContainerViewModel), typeof(SimulationContainerView));
                bottomDock.InitDataTemplates();
                // The validation results form registers itself as ValidationResultOperate, which
                // save, close and switch call: it is there from the start, the bottom row folded.
                ShowBottomForm(typeof(ModelValidationViewModel), "校验结果");
            }
            GlobalInterfaceController.Instance().MainViewOperate = this;
            GlobalInterfaceController.Instance().MainFuncOperate = new MainFuncOperateImpl();
            // The diagram's 仿真 item: offered where the diagram's owner is a behavior or a class, as the simulation builds them.
            SimulationDiagramService.Instance.IsAllowQuickSimulationHandel = diagram => SingleApp.Instance().CurrentWork.TryGetDataItem(diagram.OwnerId, out var owner)
                && (owner.SchemaId.IsGeneralizationFrom("Behavior".ToSchemaId()) || owner.SchemaId.IsGeneralizationFrom("Class".ToSchemaId()));
        }

        /// <summary>
        /// ORM登录状态
        /// </summary>
        public void LoginORMSuccess(bool isLogin)
        {
            IsORMLogin = isLogin;
        }

        #region 视图
        public void ShowWelcomePage()
        {
            if (TabContainer == null) return;
            var welcome = TabContainer.FindAllBaseChildForm(typeof(WelcomeViewModel)).FirstOrDefault() as WelcomeViewModel;
            if (welcome == null)
            {
                welcome = TabContainer.CreateNew(typeof(WelcomeViewModel)) as WelcomeViewModel;
                if (welcome == null) return;
                // Caption and icon; the view's own InitUI fills the lists.
                welcome.InitData(new DataItem { Id = nameof(WelcomeViewModel), Value = MenuConst.StartPage }, false);
            }
            welcome.ShowMe();
            // The start page shows alone: the tree and property columns come back with a project.
            ResetBothSides(DataStorageService.Instance().ProjectInstance != null);
        }

        public void CloseWelcomePage()
        {
            TabContainer?.FindAllBaseChildForm(typeof(WelcomeViewModel)).ForEach(o => o.Close());
        }

        /// <summary>
        /// 按数据类型打开视图; an open view of the item is brought to the front.
        /// </summary>
        public void OpenForm(DataItem dataItem, bool isShow = true)
        {
            if (dataItem == null || TabContainer == null) return;
            var opened = TabContainer.FindBaseChildForm(dataItem.Id);
            if (opened != null)
            {
                if (isShow) opened.ShowMe();
                return;
            }
            var formType = FormTypeOf(dataItem.GetDataType());
            if (formType == null)
            {
                Log.Warning("OpenForm: no view for {Id} of kind {Kind}", dataItem.Id, dataItem.GetDataType());
                return;
            }
            var child = TabContainer.CreateNew(formType);
            if (child == null) return;
            child.ID = dataItem.Id;
            child.InitData(dataItem, DataReadOnlyService.IsReadOnlyBy(dataItem.Id));
            child.ShowMe("", isShow);
        }

        /// <summary>
        /// The view model that shows a kind of data item; null for kinds that open no view.
        /// </summary>
        public static Type FormTypeOf(EnumDataType dataType)
        {
            switch (dataType)
            {
                case EnumDataType.Diagram:
                    return typeof(ModelingDesignViewModel);
                case EnumDataType.Table:
                    return typeof(TableViewModel);
                case EnumDataType.DT_Matrix:
                    return typeof(MatrixViewModel);
                case EnumDataType.RelationMap:
                    return typeof(RelationMapViewModel);
                case EnumDataType.GanttChart:
                    return typeof(GanttChartViewModel);
                default:
                    return null;
            }
        }

        public void CloseForm(DataItem dataItem)
        {
            if (dataItem == null) return;
            TabContainer?.FindBaseChildForm(dataItem.Id)?.Close();
        }

        public void DoForward(string dataItemId)
        {
            if (TryGetDataItem(dataItemId, out var data)) OpenForm(data);
        }

        public void DoBackward(string dataItemId)
        {
            if (TryGetDataItem(dataItemId, out var data)) OpenForm(data);
        }

        public void RefreshCanvasCaption(string dataId)
        {
            if (TryGetDataItem(dataId, out var data)) ChangeFormText(data);
        }

        public void SetDiagramOwnerInfo(DataItem dataItem, bool isDisplay)
        {
            if (dataItem == null) return;
            (FindCanvasFormBy(dataItem.Id))?.SetDiagramInfoVisible(isDisplay);
        }

        public IDiagramOperate FindCanvasFormBy(string id)
        {
            if (string.IsNullOrEmpty(id)) return null;
            return TabContainer?.FindBaseChildForm(id) as IDiagramOperate;
        }

        public ITableMatrixOperate FindTableMatrixFormBy(DataItem dataItem)
        {
            if (dataItem == null) return null;
            return TabContainer?.FindBaseChildForm(dataItem.Id) as ITableMatrixOperate;
        }

        /// <summary>
        /// A table or matrix that is not open is opened, and its view put in place (the dock presents it on a later dispatcher pass), to draw it.
        /// </summary>
        public IImage GetImageOfTableMatrix(DataItem dataItem, string fileName)
        {
            var form = FindTableMatrixFormBy(dataItem);
            if (form == null)
            {
                OpenForm(dataItem, false);
                Dispatcher.UIThread.RunJobs();
                form = FindTableMatrixFormBy(dataItem);
                form?.RefreshDatas();
            }
            return form?.SavePicture(fileName);
        }

        public void OpenPropertyForm(DataItem dataItem, PropertyTabType propertyTabType = default)
        {
            new PropertyGroupView { ViewModel = new PropertyGroupViewModel { MainData = dataItem, PropertyTabType = propertyTabType } }
                .Show((Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow);
        }

        public void SetProjectStatus(ProjectStatus projectStatus)
        {
            // The close and save paths read the status from the project itself.
            if (DataStorageService.Instance().ProjectInstance?.ProjectService is { } projectService) projectService.Status = projectStatus;
            var name = SwitchProjectsService.Instance().CurrentProject?.Caption;
            Title = string.IsNullOrEmpty(name)
                ? ProductName
                : $"{ProductName} - {name}{(projectStatus == ProjectStatus.Changed ? " *" : "")}";
        }

        public void ResetProjectStatus(bool isSave = true)
        {
            SetProjectStatus(isSave ? ProjectStatus.None : ProjectStatus.Changed);
        }
        #endregion

        #region 操作区
        public void ShowOperateArea(OperateAreaType type)
        {
            if (BottomTabContainer == null) return;
            switch (type)
            {
                case OperateAreaType.Simulation:
                    ShowBottomForm(typeof(SimulationContainerViewModel), "仿真");
                    break;
                case OperateAreaType.PropertyWindow:
                    ShowPropertyArea();
                    return;
                default:
                    // 校验结果 (ModelValidation, AppResult, All)
                    ShowBottomForm(typeof(ModelValidationViewModel), "校验结果");
                    break;
            }
            IsBottomPanelVisible = true;
            BottomRowHeight = new GridLength(BottomHeight);
        }

        private void ShowBottomForm(Type type, string caption)
        {
            var form = BottomTabContainer.FindAllBaseChildForm(type).FirstOrDefault();
            if (form == null)
            {
                form = BottomTabContainer.CreateNew(type);
                form?.InitData(new DataItem { Id = type.Name, Value = caption }, false);
            }
            form?.ShowMe();
        }

        /// <summary>
        /// The validation and simulation views call this from their own OnClosed (with Validation
        /// and PropertyWindow), before they leave the container: the bottom row is folded after
        /// the close has finished, once nothing is left in it.
        /// </summary>
        public void CloseOperateArea(OperateAreaType type)
        {
            if (BottomTabContainer == null) return;
            switch (type)
            {
                case OperateAreaType.Simulation:
                    BottomTabContainer.FindAllBaseChildForm(typeof(SimulationContainerViewModel)).ForEach(o => o.Close());
                    break;
                case OperateAreaType.All:
                    BottomTabContainer.RemoveAll();
                    break;
            }
            Dispatcher.UIThread.Post(() =>
            {
                if (BottomTabContainer.FindAllBaseChildForm().Count == 0)
                {
                    IsBottomPanelVisible = false;
                    BottomRowHeight = new GridLength(0);
                }
            });
        }

        public bool GetBottomIsCanChangeSize() => TabContainer?.GetActivatedForm() is IDiagramOperate;

        public bool GetBottomIsCanPresentation() => TabContainer?.GetActivatedForm() is ITableMatrixOperate or IDiagramOperate;

        public object GetCurrentDockContainer() => TabContainer;
        #endregion

        #region 视图状态
        public void ResetOpenedFormState()
        {
            TabContainer?.FindAllBaseChildForm().ForEach(o => o.SwitchReadonlyStatus(DataReadOnlyService.IsReadOnlyBy(o.ID)));
        }

        public void SetViewsState(bool allowClose, params string[] ids)
        {
            TabContainer?.SetChildFormsState(allowClose, ids);
        }

        /// <summary>
        /// Called when a project has been opened (true) or closed (false). A project that becomes current
        /// keeps its own status (a changed one stays changed); one just read from disk has none. The closing
        /// side resets the title only: a project that stays open (opening another from disk) keeps its status.
        /// </summary>
        public void ResetBinding(bool isOpen)
        {
            ResetBothSides(isOpen);
            if (isOpen) SetProjectStatus(DataStorageService.Instance().ProjectInstance?.ProjectService?.Status ?? ProjectStatus.None);
            else Title = ProductName;
        }

        public void ResetBothSides(bool visible)
        {
            LeftColumnWidth = new GridLength(visible ? SideWidth : 0);
            RightColumnWidth = new GridLength(visible ? SideWidth : 0);
        }

        public void ShowPropertyArea()
        {
            RightColumnWidth = new GridLength(SideWidth);
        }

        public void ShowTreeArea()
        {
            LeftColumnWidth = new GridLength(SideWidth);
        }

        public List<string> GetAllOpenBaseChildIds()
        {
            return TabContainer?.FindAllBaseChildForm().Select(o => o.ID).ToList() ?? new List<string>();
        }

        /// <summary>
        /// Reopens the views recorded for the current project when it was last left.
        /// </summary>
        public void OpenRecordDiagrams()
        {
            string projectKey = SingleApp.Instance().CurrentWork?.ProjectMode?.ProjectService?.Key;
            if (string.IsNullOrEmpty(projectKey)) return;
            var record = LocalConfiger.Instance().ProjectRecords?.Find(a => a.ID == projectKey);
            if (record?.OpenDiagrams == null) return;
            foreach (var id in record.OpenDiagrams.ToList())
            {
                if (TryGetDataItem(id, out var data)) OpenForm(data);
            }
        }

        public void CloseAllView(string exceptId = "")
        {
            if (TabContainer == null) return;
            var except = string.IsNullOrEmpty(exceptId) ? null : TabContainer.FindBaseChildForm(exceptId);
            if (except == null)
            {
                TabContainer.RemoveAll();
            }
            else
            {
                TabContainer.RemoveAllExcept(except);
            }
        }

        public void ChangeFormText(DataItem data)
        {
            if (data == null) return;
            var form = TabContainer?.FindBaseChildForm(data.Id);
            if (form is global::MelveRel.AppFrame.UI.ViewModels.BaseChildViewModel view) view.Caption = data.Value;
            if (form != null) TabContainer.UpdateFormText(form);
        }

        public void RefreshPropertyGroup(DataItem data)
        {
            GlobalInterfaceController.Instance().PropertyOperate?.ShowProperty(data);
        }

        /// <summary>
        /// 刷新矩阵: the open matrix of the item reloads its data.
        /// </summary>
        public void UpdateMatrixView(DataItem data)
        {
            FindTableMatrixFormBy(data)?.RefreshDatas();
        }

        public void LoadThumbnail(Diagram canvas)
        {
            GlobalInterfaceController.Instance().PropertyOperate?.ShowThumbnail(canvas);
        }
        #endregion

        #region 导入导出
        /// <summary>
        /// 导入MelveRel模型: the picked project's packages and elements are added to the open project
        /// with new ids, as a template is applied to a new project.
        /// </summary>
        public async Task ImportProject()
        {
            string projectKey = SingleApp.Instance().CurrentWork?.ProjectMode?.ProjectService?.Key;
            if (string.IsNullOrEmpty(projectKey)) return;
            var file = await PickFile("MelveRel", "*" + Global.Suffix);
            if (file != null) ImportProjectFile(file, projectKey);
        }

        /// <summary>
        /// Imports the project file into the project projectKey and shows what it brought in the tree;
        /// false when the file cannot be read.
        /// </summary>
        public bool ImportProjectFile(string file, string projectKey)
        {
            var source = ProjectMergeService.Instance().ImportProjectWithNewIds(file, projectKey, true, false);
            if (source == null) return false;
            var items = new List<DataItem>();
            foreach (var business in source.ProjectBusiness.Values)
            {
                if (business.Id != projectKey) items.Add(business);
                items.AddRange(business.DataModels.Values.Where(o => o.Id != projectKey));
            }
            ProductTreeServiceProxyer.Instance().AddTreeNodes(items);
            SetProjectStatus(ProjectStatus.Changed);
            return true;
        }

        public async Task Req_ImportFromReqIf(string ownerId = "")
        {
            var file = await PickFile("ReqIF", "*.reqif", "*.reqifz");
            if (file == null) return;
            await ReqifService.ImportRequrimentFromReqif(file, ImportOwnerId(ownerId));
        }

        /// <summary>
        /// The owner of what 文件 > 导入 brings without one: the package selected in the tree, else the project's root.
        /// </summary>
        private static string ImportOwnerId(string ownerId)
        {
            if (!string.IsNullOrEmpty(ownerId)) return ownerId;
            var focused = ProductTreeServiceProxyer.Instance().GetFocusedNodeData();
            return focused != null && focused.SchemaId.IsGeneralizationFrom("Package".ToSchemaId()) ? focused.Id : SingleApp.Instance().CurrentWork.ProjectMode.Key;
        }

        /// <summary>
        /// 导入 > Word: the picked document's headings become requirements, placed as 导入 > ReqIF places them.
        /// </summary>
        public async Task Req_ImportFromWord(string ownerId = "")
        {
            var file = await PickFile("Word", "*.docx");
            if (file == null) return;
            ImportWordFile(file, ImportOwnerId(ownerId));
        }

        /// <summary>
        /// Each heading of the Word document (057 WordParagraphReader) becomes a requirement named by its text with
        /// its outline number as 编号, under its parent heading's requirement, else under ownerId; the body
        /// paragraphs under a heading make its 文本. False when the file cannot be read.
        /// </summary>
        public bool ImportWordFile(string file, string ownerId)
        {
            var paragraphs = new List<SubParagraph>();
            try
            {
                WordParagraphReader.GetDocParagraphs(file, ref paragraphs);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "导入Word: {File} cannot be read", file);
                return false;
            }
            var work = SingleApp.Instance().CurrentWork;
            var requirements = new Dictionary<string, DataItem>();
            foreach (var paragraph in paragraphs)
            {
                requirements.TryGetValue(paragraph.PID ?? "", out DataItem parent);
                if (paragraph.OutlineLevel == 9)
                {
                    if (parent == null || string.IsNullOrEmpty(paragraph.Text)) continue;
                    string text = parent.TryGetDataProperty("text", out DataProperty old) && !string.IsNullOrEmpty(old.Value) ? old.Value + Environment.NewLine : "";
                    parent.TrySetDataPropertyValue("text", text + paragraph.Text);
                    continue;
                }
                string owner = parent?.Id ?? ownerId;
                var requirement = DataExtends.CreateInstance(work, "Requirement".ToSchemaId(), owner);
                if (requirement == null || !DataExtends.TryGetPackageOwner(work, owner, out BusinessModel package)) continue;
                requirement.Value = paragraph.Text;
                requirement.TrySetDataPropertyValue("id", paragraph.ReqLevelName);
                DataStorageService.Instance().AddNewData(requirement, package.Id);
                requirements[paragraph.ID] = requirement;
            }
            foreach (var requirement in requirements.Values)
            {
                ProductTreeServiceProxyer.Instance().AddTreeNode(requirement);
            }
            if (requirements.Count > 0) SetProjectStatus(ProjectStatus.Changed);
            return true;
        }

        /// <summary>
        /// 导入DOORS需求: 039's dialog lists the modules of the DOORS set up in 工具集成 and imports the
        /// chosen one.
        /// </summary>
        public Task Req_ImportFromDoors(string ownerId = "")
        {
            var view = new ImportDoorsView();
            var window = MainWindow();
            return window == null ? Task.CompletedTask : view.ShowDialog(window);
        }

        /// <summary>
        /// 导入ReqManager需求: signs in when no token is held, lets the user pick documents of the
        /// server and imports each one's ReqIF as ORM requirements.
        /// </summary>
        public async Task Req_ImportFromORM(string ownerId = "")
        {
            if (!await LogInORM()) return;
            var documents = await ORMProxy.Instance().ImportRequirements();
            if (documents == null) return;
            foreach (var document in documents)
            {
                await ImportORMDocument(document.DataId, ownerId);
            }
        }

        /// <summary>
        /// Fetches the document's ReqIF from the ReqManager server and imports it with the ORM flag.
        /// </summary>
        public static async Task<bool> ImportORMDocument(string documentId, string ownerId)
        {
            string file = ORMService.GetReqif(documentId);
            if (string.IsNullOrEmpty(file)) return false;
            if (!ORMProxy.Instance()._documentIds.Contains(documentId)) ORMProxy.Instance()._documentIds.Add(documentId);
            return await ReqifService.ImportRequrimentFromReqif(file, ownerId, true);
        }

        /// <summary>
        /// True when a ReqManager token is held or the sign-in window gets one.
        /// </summary>
        private async Task<bool> LogInORM()
        {
            if (!string.IsNullOrEmpty(ORMProxy.Instance().token)) return true;
            var window = MainWindow();
            if (window == null) return false;
            bool done = await new LogInView().ShowDialog<bool>(window);
            LoginORMSuccess(done);
            return done;
        }

        public Task Req_ExportSpecfications() => ReqifService.ExportReqifSpecifications();

        public Task Req_ExportElements() => ReqifService.ExportReqifElements();

        public async Task ImportFile(string ownerId, ImExportFileType fileType)
        {
            switch (fileType)
            {
                case ImExportFileType.ReqIF:
                    await Req_ImportFromReqIf(ownerId);
                    break;
                case ImExportFileType.Simulink:
                    var slx = await PickFile("Simulink", "*.slx", "*.mdl");
                    if (slx != null) await new ImportSimulinkService().ImportSimulinkModel(ownerId, slx);
                    break;
                case ImExportFileType.Modelica:
                    var mo = await PickFile("Modelica", "*.mo");
                    if (mo != null) await new ImportModelicaService().ImportModelicaModel(ownerId, mo);
                    break;
                default:
                    Log.Warning("ImportFile: {Type} not in this build", fileType);
                    break;
            }
        }

        /// <summary>
        /// 从ReqManager刷新: the package focused in the tree reloads the items of its ReqManager
        /// document (DocumentID) and marks the project changed, as the ReqManager import does.
        /// </summary>
        public void UpdateORMRequirement()
        {
            var package = ProductTreeServiceProxyer.Instance().GetFocusedNodeData();
            if (package == null || !package.TryGetDataProperty(PropertyConst.DocumentID, out var document) || string.IsNullOrEmpty(document.Value)) return;
            var items = ORMService.GetReqItems(document.Value);
            if (items == null) return;
            ORMService.RefreshReqItems(items, package.Id);
            SetProjectStatus(ProjectStatus.Changed);
        }

        /// <summary>
        /// 导出到ReqManager: the requirements the element focused in the tree holds, and the relations
        /// joining them, are written to a ReqIF file that is uploaded under the name GetORMNewName gives.
        /// </summary>
        public void ExportToORM()
        {
            var data = ProductTreeServiceProxyer.Instance().GetFocusedNodeData();
            if (data == null) return;
            string name = GetORMNewName(data.Id);
            string file = Path.Combine(Global.LocalConfigPath, "TempData", name + ".reqif");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            var items = new List<DataItem>();
            if (DataExtends.TryGetAllDataItemsByOwner(SingleApp.Instance().CurrentWork, data.Id, out List<DataItem> owned))
            {
                items.AddRange(owned.Where(o => o.SchemaId.IsGeneralizationFrom("Requirement".ToSchemaId())));
                // A relation drawn on a diagram is owned by the project's root, so those joining two of the requirements are added.
                var ids = items.Select(o => o.Id).ToHashSet();
                items.AddRange(SingleApp.Instance().CurrentWork.ProjectMode.ProjectBusiness.Values.SelectMany(o => o.DataModels.Values)
                    .Where(o => ids.Contains(o.SourceId ?? "") && ids.Contains(o.TargetId ?? "")));
            }
            if (ReqifService.ExportORMReqif(file, items.ToArray())) ORMService.UploadFile(file, name);
        }

        /// <summary>
        /// The name a package goes to ReqManager under: its own name, else its id.
        /// </summary>
        public string GetORMNewName(string pkgId)
        {
            return TryGetDataItem(pkgId, out var data) && !string.IsNullOrEmpty(data.Value) ? data.Value : pkgId;
        }

        /// <summary>
        /// 提交到ReqManager: the project's model view goes to the server with the documents imported
        /// in this session.
        /// </summary>
        public void SubmitToORM()
        {
            _ = ORMService.SubmitProject();
        }

        /// <summary>
        /// A model handed over as XMI text (029's API) is imported by 037's XMI import into a new
        /// project named after the product in the local work folder.
        /// </summary>
        public void ImportModelViewByXmiString(string xmiString)
        {
            string file = Path.Combine(Global.LocalConfigPath, "TempData", "ModelView.xmi");
            _ = GenerateXmiService.Instance().ImportMagicDrawXmiFile(file, xmiString);
        }

        public void GenerateAutoModelView(DataItem data)
        {
            Log.Warning("GenerateAutoModelView: not in this build");
        }

        /// <summary>
        /// 自动生成视图 of a package: for each kind of AutoCreateDiagramByModel.AutoCreateDiagramTypes, the package's
        /// elements that the kind's toolbox draws make an AutoCreateDiagramEntity (an 活动图 per activity, a 状态机图
        /// per state machine it owns); each entity with nodes becomes a new diagram of the kind under its owner, opened
        /// and showing its nodes with the lines among them. An entity without nodes makes no diagram.
        /// </summary>
        public void AutoCreateDiagramView(DataItem data)
        {
            if (data == null) return;
            foreach (var entity in AutoCreateDiagramByModel.Instance().AutoCreateDiagramTypes.SelectMany(o => AutoCreateDiagramEntities(data, o)))
            {
                if (entity.ModelDatas.Count == 0) continue;
                var diagram = DataCreationService.GetService<IDiagramingDataCreation>(entity.EntitySchemaId).CreateNew(entity.DiagramOwnerId, "");
                if (diagram == null) continue;
                OpenForm(diagram);
                FindCanvasFormBy(diagram.Id)?.DisplayElements(entity.ModelDatas, entity.LineModelDatas, true);
            }
        }

        private static readonly Dictionary<SysMlDiagramType, string> AutoCreateDiagramKinds = new()
        {
            [SysMlDiagramType.需求图] = SysMLDiagramingConst.RequirementDiagram,
            [SysMlDiagramType.用例图] = SysMLDiagramingConst.SysMLUseCaseDiagram,
            [SysMlDiagramType.活动图] = SysMLDiagramingConst.SysMLActivityDiagram,
            [SysMlDiagramType.状态机图] = SysMLDiagramingConst.SysMLStateMachineDiagram,
        };

        /// <summary>
        /// The entities of a kind for a package: 需求图, its requirements and the elements that satisfy, derive, verify,
        /// refine or trace them, with those relations; 用例图, its actors and use cases with the associations, includes
        /// and extends among them; 活动图, per activity its nodes and flows; 状态机图, per state machine the states of its
        /// regions and their transitions.
        /// </summary>
        private static List<AutoCreateDiagramEntity> AutoCreateDiagramEntities(DataItem package, SysMlDiagramType type)
        {
            var work = SingleApp.Instance().CurrentWork;
            bool Of(DataItem item, string[] kinds) => kinds.Any(k => item.SchemaId.IsGeneralizationFrom(k.ToSchemaId()));
            List<DataItem> Owned(IEnumerable<DataItem> owners, params string[] kinds) => owners
                .SelectMany(o => work.TryGetChildDataItemsByOwner(o.Id, out List<DataItem> children) ? children : new List<DataItem>())
                .Where(o => Of(o, kinds)).ToList();
            AutoCreateDiagramEntity Entity(DataItem owner, List<DataItem> nodes, List<DataItem> lines) => new AutoCreateDiagramEntity
            {
                DiagramType = type, EntitySchemaId = AutoCreateDiagramKinds[type], DiagramOwnerId = owner.Id, ModelDatas = nodes, LineModelDatas = lines,
            };
            switch (type)
            {
                case SysMlDiagramType.需求图:
                    var requirements = Owned(new[] { package }, "Requirement");
                    var tracing = requirements.SelectMany(o => work.TryGetDataItemByTarget(o.Id, out var incoming) ? incoming : new List<DataItem>())
                        .Where(o => Of(o, new[] { "Satisfy", "DeriveReqt", "Verify", "Refine", "Trace" })).Distinct().ToList();
                    var sources = tracing.Select(o => work.TryGetDataItem(o.SourceId, out DataItem source) ? source : null)
                        .Where(o => o != null && !requirements.Any(r => r.Id == o.Id)).GroupBy(o => o.Id).Select(g => g.First());
                    return new List<AutoCreateDiagramEntity> { Entity(package, requirements.Concat(sources).ToList(), tracing) };
                case SysMlDiagramType.用例图:
                    var useCases = Owned(new[] { package }, "Actor", "UseCase");
                    var links = useCases.SelectMany(o => work.TryGetDataItemBySource(o.Id, out var outgoing) ? outgoing : new List<DataItem>())
                        .Where(o => Of(o, new[] { "Association", "Include", "Extend" }) && useCases.Any(u => u.Id == o.TargetId)).Distinct().ToList();
                    return new List<AutoCreateDiagramEntity> { Entity(package, useCases, links) };
                case SysMlDiagramType.活动图:
                    return Owned(new[] { package }, "Activity").Select(o => Entity(o, Owned(new[] { o }, "ActivityNode"), Owned(new[] { o }, "ActivityEdge"))).ToList();
                default:
                    return Owned(new[] { package }, "StateMachine").Select(o =>
                    {
                        var regions = Owned(new[] { o }, "Region");
                        return Entity(o, Owned(regions, "Vertex"), Owned(regions, "Transition"));
                    }).ToList();
            }
        }
        #endregion

        private static bool TryGetDataItem(string id, out DataItem data)
        {
            data = null;
            return !string.IsNullOrEmpty(id)
                && SingleApp.Instance().CurrentWork != null
                && SingleApp.Instance().CurrentWork.TryGetDataItem(id, out data);
        }

        private static Window MainWindow() => (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;

        private static async Task<string> PickFile(string name, params string[] patterns)
        {
            var window = (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
            if (window == null) return null;
            var files = await window.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
            {
                AllowMultiple = false,
                FileTypeFilter = new[] { new FilePickerFileType(name) { Patterns = patterns } },
            });
            return files.FirstOrDefault()?.TryGetLocalPath();
        }
    }
}
