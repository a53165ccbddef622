/*
 * Backs the application's main menu. The constructor binds the menu's command properties to
 * ReactiveUI commands. Each command either calls a shared singleton service
 * (GlobalInterfaceController, DataStorageService, CooperatingServiceProxyer and others) or opens a
 * dialog owned by the desktop main window and acts on its result. Model imports share one
 * sequence: record the open diagrams and the current project, stop the autorun timer, pause model
 * events and business-command triggering, import, then either reload the tree as a new unsaved
 * project or reactivate the previous one, and restore the paused services in finally. Several
 * team-project commands disable their menu entry while they run. The project-switch list is
 * rebuilt from SwitchProjectsService on each read, and selecting an entry in it swaps the active
 * project.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using Serilog;
using GARVELIO.Melverel.AI;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Notifications;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Avalonia.Platform.Storage;
using Ursa.Controls;
using GARVELIO.MelveRel.CommonClass;
using ReactiveUI;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.UI.ViewModels;
using GARVELIO.MelveRel.DataService;
using MelveRel.AppFrame.Core.Extends;
using GARVELIO.MelveRel.ConfigurationCache;
using GARVELIO.MelveRel.UI;
using GARVELIO.MelveRel.UI.Views;
using ToolIntegrationView = GARVELIO.MelveRel.UI.Views.ToolIntegrationView;
using GARVELIO.MelveRel.UI.ViewModels;
using GARVELIO.MelveRel.UI.Cooperating.ViewModels;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataInteraction.ExportXmi;
using GARVELIO.MelveRel.DataInteraction.ImportXmi;
using GARVELIO.MelveRel.DataInteraction.SyntaxCreation;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.UI.Excel;
using GARVELIO.MelveRel.UI.Excel.ViewModels;
using GARVELIO.MelveRel.Word;
using GARVELIO.MelveRel.DataInteraction;
using Avalonia.Media.TextFormatting;
using GARVELIO.MelveRel.PubControl.ViewModels;
using GARVELIO.MelveRel.PubControl.Views;
using GARVELIO.MelveRel.Modelib.ViewModels;
using System.IO;
using GARVELIO.MelveRel.UI.CustomDiagram.ViewModels;
using GARVELIO.MelveRel.UI.CustomDiagram.Views;
using GARVELIO.MelveRel.ORM;
using GARVELIO.MelveRel.UI.Excel.Views;
using GARVELIO.MelveRel.ExportHtml.Views;
using GARVELIO.MelveRel.ExportHtml.ViewModels;
using GARVELIO.MelveRel.DataInteraction.SelectedXmiExport;
using GARVELIO.MelveRel.PubControl;
using GARVELIO.MelveRel.UI.ProjectMerge;
using GARVELIO.MelveRel.UI.CompareProjects;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Command.WholeCommand;
using System.Diagnostics;
using MelveRel.Collaboration.Interface;
using MelveRel.Collaboration.Model;
using MelveRel.Collaboration.Impl;
using GARVELIO.MelveRel.ShortcutService;
using GARVELIO.MelveRel.Command.BusinessDataCommand;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using System.Xml.Serialization;
using System.IO.Compression;
using System.Threading;
using GARVELIO.MelveRel.API;
using GARVELIO.MelveRel.Matlab;
using GARVELIO.MelveRel.OpenModelica;
using GARVELIO.MelveRel.UI.DiagramModeling;
using MelveRel.Sim.UI.Views;
using MelveRel.Sim.UI.ViewModels;
using System.Windows.Input;
using System.ComponentModel;


namespace GARVELIO.MelveRel.App.ViewModels;

/// <summary>
/// The class keeps little state of its own: the Modelib button flag, the start-page flag, the
/// selected project-switch entry, and one AI window held in a static field so that every instance
/// shares it. Everything else it reads from or writes to singleton services. RecordOpenIds is
/// called before actions that replace the active project, so the diagrams open in the outgoing
/// project are kept in its local record.
/// </summary>
public class MenuViewModel : global::MelveRel.AppFrame.UI.ViewModels.ViewModelBase
{
    #region 点击命令列表
    /// <summary>
    /// 欢迎界面命令
    /// </summary>
    public ReactiveCommand<Unit, Unit> WelcomeCommand { get; set; }  

    /// <summary>
    /// 创建新工程命令
    /// </summary>
    public ReactiveCommand<Unit, Unit> CreateNewCommand { get; set; }

    /// <summary>
    /// 打开工程命令
    /// </summary>
    public ReactiveCommand<Unit, Unit> OpenCommand { get; set; }

    /// <summary>
    /// 储存命令
    /// </summary>
    public ReactiveCommand<Unit, Unit> SaveCommand { get; set; }

    /// <summary>
    /// 关闭命令
    /// </summary>
    public ReactiveCommand<Unit, Unit> CloseCommand { get; set; }
    
    /// <summary>
    /// Bound to a handler that passes two fixed absolute file paths to
    /// XmiDataReadService.SetXmiStereotypeHrefDataByFilePath. It takes no user input and shows no
    /// result.
    /// </summary>
    public ReactiveCommand<Unit, Unit> AITestCommand { get; set; }

    /// <summary>
    /// 关闭所有工程命令
    /// </summary>
    public ReactiveCommand<Unit, Unit> CloseAllCommand { get; set; }

    /// <summary>
    /// 创建视图命令
    /// </summary>
    public ReactiveCommand<Unit, Unit> CreateDiagramCommand { get; set; }

    /// <summary>
    /// 导出图片命令
    /// </summary>
    public ReactiveCommand<Unit, Unit> ExportImageCommand { get; set; }  
    /// <summary>
    ///  关于命令
    /// </summary>
    public ReactiveCommand<Unit, Unit> AboutCommand { get; set; }  

    /// <summary>
    ///  生成文档命令
    /// </summary>
    public ReactiveCommand<Unit, Unit> GenerateDocumentCommand { get; set; }  
    /// <summary>
    ///  智能出图命令
    /// </summary>
    public ReactiveCommand<Unit, Unit> GenerateAutoModelViewCommand { get; set; }
    
      /// <summary>
    ///  工程选项命令
    /// </summary>
    public ReactiveCommand<Unit, Unit> ProjectOptionCommand { get; } 

     /// <summary>
    ///  Modelib配置
    /// </summary>
    public ReactiveCommand<Unit, Unit> ModelibConfigCommand { get;} 

    /// <summary>
    ///  本地工程命令
    /// </summary>
    public ReactiveCommand<Unit, Unit> UseLocalProjectCommand { get; set; }

    /// <summary>
    ///  加载Qualera文件命令
    /// </summary>
    public ReactiveCommand<Unit, Unit> ImportQualeraProjectCommand { get; }
        
    /// <summary>
    ///  导入reqif需求命令
    /// </summary>
    public ReactiveCommand<Unit, Unit> ImportFromReqifCommand { get; }
    
    /// <summary>
    ///  导入Word需求命令
    /// </summary>
    public ReactiveCommand<Unit, Unit> ImportFromWordCommand { get; }
    
    /// <summary>
    ///  导入Doors需求命令
    /// </summary>
    public ReactiveCommand<Unit, Unit> ImportFromDoorsCommand { get; }
    
    /// <summary>
    ///  导入ORM JSON需求命令
    /// </summary>
    public ReactiveCommand<Unit,Unit> ImportFromORMCommand { get; }

     /// <summary>
    ///  导出需求命令
    /// </summary>
    public ReactiveCommand<Unit, Unit> ExportSpecfications { get; }

     /// <summary>
    ///  导出命令项命令
    /// </summary>
    public ReactiveCommand<Unit, Unit> ExportElements { get; } 

     /// <summary>
    ///  导入mdzip命令
    /// </summary>
    public ReactiveCommand<Unit, Unit> ImportMdzipCommand { get; } 

    /// <summary>
    ///  导入XMI文件命令
    /// </summary>
    public ReactiveCommand<Unit, Unit> ImportXMICommand { get; }

    /// <summary>
    ///  导入Excel表格命令
    /// </summary>
    public ReactiveCommand<Unit, Unit> ImportExcelCommand { get; }   
   
    /// <summary>
    ///  导出MD工程命令
    /// </summary>
    public ReactiveCommand<Unit, Unit> ExportMagicDrawProjectCommand { get; set; }

    /// <summary>
    ///  导出MD XMI文件命令
    /// </summary>
    public ReactiveCommand<Unit, Unit> ExportMagicDrawXMICommand { get; set; }

    /// <summary>
    ///  导出SimConductor XMI文件命令
    /// </summary>
    public ReactiveCommand<Unit, Unit> ExportXmiSimConductorCommand { get; set; }

    /// <summary>
    ///  导出Phapsody XMI文件命令
    /// </summary>
    public ReactiveCommand<Unit, Unit> ExportPhapsodyXmiCommand { get; set; }

    /// <summary>
    ///  导出UML XMI文件命令
    /// </summary>
    public ReactiveCommand<Unit, Unit> ExportUMLXMICommand { get; set; }

    /// <summary>
    ///  打开modelib命令
    /// </summary>
    public ReactiveCommand<Unit, Unit> OpenModelibCommand { get; }

    /// <summary>
    ///  工具集成命令
    /// </summary>
    public ReactiveCommand<Unit, Unit> ToolIntegrationCommand { get; }

    /// <summary>
    ///  工程合并命令
    /// </summary>
    public ReactiveCommand<Unit, Unit> ProjectMergeCommand { get; } 

    /// <summary>
    ///  工程比较命令
    /// </summary>
    public ReactiveCommand<Unit, Unit> ProjectCompareCommand { get; }  
    /// <summary>
    ///  自定义视图出是命令
    /// </summary>
    public ReactiveCommand<Unit, Unit> CustomDiagramCommand { get; set; }  

    /// <summary>
    ///  连接服务器命令
    /// </summary>
    public ReactiveCommand<Unit, Unit> Coop_ConnectServerCommand { get; }  

    /// <summary>
    ///  新建团队工程命令
    /// </summary>
    public ReactiveCommand<Unit, Unit> Coop_CreateTeamProjectCommand { get; } 

    /// <summary>
    ///  打开团队工程命令
    /// </summary>
    public ReactiveCommand<Unit, Unit> Coop_OpenTeamProjectCommand { get; } 

    /// <summary>
    ///  转为团队工程命令
    /// </summary>
    public ReactiveCommand<Unit, Unit> Coop_TransferToTeamProjectCommand { get; } 

    /// <summary>
    ///  提交工程命令
    /// </summary>
    public ReactiveCommand<Unit, Unit> Coop_SubmitProjectCommand { get; } 

    /// <summary>
    ///  管理员配置命令
    /// </summary>
    public ReactiveCommand<Unit, Unit> Coop_AdminConfigCommand { get; }

    /// <summary>
    ///  修改帐户命令
    /// </summary>
    public ReactiveCommand<Unit, Unit> Coop_ModifyLoginInfoCommand { get; }

    /// <summary>
    ///  退出用户登录命令
    /// </summary>
    public ReactiveCommand<Unit, Unit> Coop_LogOffCommand { get; }

    /// <summary>
    ///  工程分支命令
    /// </summary>
    public ReactiveCommand<Unit, Unit> Coop_ProjectBranchCommand { get; }

    /// <summary>
    ///  更新工程命令
    /// </summary>
    public ReactiveCommand<Unit, Unit> Coop_UpdateTeamProjectCommand { get; }

    /// <summary>
    ///  解锁工程命令
    /// </summary>
    public ReactiveCommand<Unit, Unit> Coop_UnLockTeamProjectCommand { get; }

    /// <summary>
    ///  模型浏览命令
    /// </summary>
    public ReactiveCommand<Unit, Unit> Coop_ModelBrowseCommand { get; }

    /// <summary>
    ///  历史轨迹追溯命令
    /// </summary>
    public ReactiveCommand<Unit, Unit> Coop_HistoricalTracingCommand { get; }

    /// <summary>
    ///  数据分析命令
    /// </summary>
    public ReactiveCommand<Unit, Unit> Coop_DataAnalysisCommand { get; }

    /// <summary>
    ///  分支比较命令
    /// </summary>
    public ReactiveCommand<Unit, Unit> Coop_BranchCompareCommand { get; }

    /// <summary>
    ///  使用团队工程命令
    /// </summary>
    public ReactiveCommand<Unit, Unit> Coop_UseTeamProjectCommand { get; }

    /// <summary>
    ///  分支合并命令
    /// </summary>
    public ReactiveCommand<Unit, Task> Coop_BranchMergeCommand { get; }

    /// <summary>
    ///  删除团队工程命令
    /// </summary>
    public ReactiveCommand<Unit, Task<bool>> Coop_DeleteTeamProjectCommand { get; }

    /// <summary>
    ///  保存到本地命令
    /// </summary>
    public ReactiveCommand<Unit, Task<bool>> Coop_SaveLocalCommand { get; }

    /// <summary>
    ///  权限配置命令
    /// </summary>
    public ReactiveCommand<Unit, Unit> Coop_AuthorityConfigCommand { get; }

    /// <summary>
    /// 撤销命令
    /// </summary>
    public ReactiveCommand<Unit, Unit> UndoCommand { get; }

    /// <summary>
    /// 重做命令
    /// </summary>
    public ReactiveCommand<Unit, Unit> RedoCommand { get; }

    /// <summary>
    /// 快捷键面板命令
    /// </summary>
    public ReactiveCommand<Unit, Unit> ShortcutCommand { get; }
    /// <summary>
    /// 另存为命令
    /// </summary>
    public ReactiveCommand<Unit, Unit> SaveAsCommand { get; }
    /// <summary>
    /// 导入文件命令
    /// </summary>
    public ReactiveCommand<ImExportFileType, Unit> ImportFileCommand { get; }
    
    /// <summary>
    /// 导出工程模板命令
    /// </summary>
    public ReactiveCommand<Unit, Unit> ExportProjectTemplateCommand { get; }

    /// <summary>
    /// 导入工程模板命令
    /// </summary>
    public ReactiveCommand<Unit, Unit> ImportProjectTemplateCommand { get; set; }

    /// <summary>
    /// 导出页面HTMl命令
    /// </summary>
    public ReactiveCommand<Unit, Unit> ExportHtmlCommand { get; }

    /// <summary>
    /// 导出Modelica文件命令
    /// </summary>
    public ReactiveCommand<Unit, Unit> ExportModelicaCommand { get; }

    /// <summary>
    ///  设置中文显示命令
    /// </summary>
    public ReactiveCommand<Unit, Unit> DisplayChineseCommand { get; }

    /// <summary>
    ///  设置英文显示命令
    /// </summary>
    public ReactiveCommand<Unit, Unit> DisplayEnglishCommand { get; }

    /// <summary>
    ///  配置平台配置属性
    /// </summary>
    public ReactiveCommand<Unit, Unit> ShowPropertyCommand { get; }

    /// <summary>
    ///  配置平台配置树
    /// </summary>
    public ReactiveCommand<Unit, Unit> ShowTreeCommand { get; }

    /// <summary>
    ///  打开仿真平台
    /// </summary>
    public ReactiveCommand<Unit, Unit> StartPlatform { get; }

    /// <summary>
    /// 配置平台帮助自动保存
    /// </summary>
    public ReactiveCommand<Unit, Unit> Config_AutoSaveCommand { get; }

    /// <summary>
    /// 配置平台API配置
    /// </summary>
    public ReactiveCommand<Unit, Unit> Config_APICommand { get; }

    /// <summary>
    /// AI生成模型
    /// </summary>
    public ReactiveCommand<Unit, Unit> AiGenModelCommand { get;}

    /// <summary>
    ///  查看编译仿真命令
    /// </summary>
    public ReactiveCommand<Unit, Unit> BuildSimCommand { get; set; }

    /// <summary>
    ///  仿真配置命令
    /// </summary>
    public ReactiveCommand<Unit, Unit> SimConfigDiagramCommand { get; set; }

    /// <summary>
    ///  用户界面命令
    /// </summary>
    public ReactiveCommand<Unit, Unit> UserInterfaceDiagramCommand { get; set; }
    #endregion

    /// <summary>
    /// Static, so all MenuViewModel instances share one AI window. AiGenModelCommand creates it on
    /// its first run and reuses the same object on later runs instead of opening a second window.
    /// </summary>
    private static AiMainWindow _aiWindow;

    /// <summary>
    /// Backing field for ShowModelibButton. It starts false, and within this class only
    /// ModelibCofig changes it, after its dialog returns.
    /// </summary>
    private bool showModelibBtn = false;

    /// <summary>
    /// Uses RaiseAndSetIfChanged, so bindings are notified only when the new value differs from the
    /// stored one.
    /// </summary>
    public bool ShowModelibButton
    {
        get { return showModelibBtn; }
        set
        {
            this.RaiseAndSetIfChanged(ref showModelibBtn, value);
        }
    }

    private bool _showStartPageButton = false;
    public bool ShowStartPageButton
    {
        get
        {
            // The getter parses the Platform app setting on every read and stores the outcome in
            // the backing field. bool.TryParse accepts "true" or "false" in any casing and yields
            // false for a missing or other value. A value written through the setter is therefore
            // replaced by the configured value on the next read.
            bool.TryParse(Configuration.AppSettings["Platform"], out _showStartPageButton);

            return _showStartPageButton;
        }
        set
        {
            this.RaiseAndSetIfChanged(ref _showStartPageButton, value);
        }
    }

    /// <summary>
    /// Creates the command objects and nothing else, so the commands are usable as soon as the
    /// instance exists. Commands made with CreateFromTask cannot execute again while their task is
    /// running, which blocks a second click. Commands made with Create over an async void method
    /// count as finished as soon as the method reaches its first await, so they can be started
    /// again while the first run is still waiting.
    /// </summary>
    public MenuViewModel()
    {
        // Shows the welcome page through MainViewOperate; no project state is touched.
        this.WelcomeCommand = ReactiveCommand.Create(() =>
        {
            GlobalInterfaceController.Instance().MainViewOperate.ShowWelcomePage();
        });

        // Records the diagrams open in the current project before CreateProject replaces it, so
        // that project's local record lists them if it is switched back to later.
        this.CreateNewCommand = ReactiveCommand.Create(() =>
        {
            RecordOpenIds();
            GlobalInterfaceController.Instance().MainFuncOperate.CreateProject();
        });

        // Same record-then-act order as CreateNewCommand. OpenProject receives an empty path and
        // false, and its own flow decides what to open.
        this.OpenCommand = ReactiveCommand.Create(() =>
        {
            RecordOpenIds();
            GlobalInterfaceController.Instance().MainFuncOperate.OpenProject("", false);
        });

        // Records the open diagrams first, so the project's local record lists the diagrams open
        // at save time. SaveProject then writes the data and marks the project SAVED.
        this.SaveCommand = ReactiveCommand.Create(() =>
        {
            RecordOpenIds();
            SaveProject();
        });

        // Save As goes through AskBeforeSaveAs and then SaveAsProject. Unlike SaveCommand, it does
        // not call RecordOpenIds.
        this.SaveAsCommand = ReactiveCommand.CreateFromTask(SaveAsProject);

        // Records the open diagrams before CloseProject(true, false) closes the active project.
        this.CloseCommand = ReactiveCommand.Create(() =>
        {
            RecordOpenIds();
            GlobalInterfaceController.Instance().MainFuncOperate.CloseProject(true, false);
        });

        // Needs both fixed files to exist on the local disk. Nothing in this class reads back what
        // the call loads.
        this.AITestCommand = ReactiveCommand.Create(() =>
        {
            
            string xmlfilepath = @"E:\SolteNoWork\Product\GARVELIOMelveRel\xmi导入导出\xmi导出\Xmi_SysML_UML_构造型属性.xml";
            string txtfilepath = @"E:\SolteNoWork\Product\GARVELIOMelveRel\xmi导入导出\xmi导出\stereotypeHref.xml";
            XmiDataReadService.Instance().SetXmiStereotypeHrefDataByFilePath(xmlfilepath,txtfilepath);
        });

        // Only the active project's open diagrams are recorded before CloseAllProject, because
        // RecordOpenIds reads the key of the current work alone.
        this.CloseAllCommand = ReactiveCommand.Create(() =>
        {
            RecordOpenIds();
            GlobalInterfaceController.Instance().MainFuncOperate.CloseAllProject(false);
        });

        // CreateDiagram, SavePicture, ShowAboutPage and ProjectOptions run synchronously up to
        // their dialog. The dialog itself is shown without being awaited.
        this.CreateDiagramCommand = ReactiveCommand.Create(CreateDiagram);

        this.ExportImageCommand = ReactiveCommand.Create(SavePicture);
        
        this.AboutCommand = ReactiveCommand.Create(ShowAboutPage);

        this.ProjectOptionCommand = ReactiveCommand.Create(ProjectOptions);

        // ModelibCofig awaits the configuration dialog and writes its bool result into
        // ShowModelibButton.
        this.ModelibConfigCommand = ReactiveCommand.CreateFromTask(ModelibCofig);
        
        this.GenerateDocumentCommand = ReactiveCommand.Create(GenerateDocument);

        this.GenerateAutoModelViewCommand = ReactiveCommand.Create(GenerateAutoCreateModelDiagram);
        
        this.UseLocalProjectCommand = ReactiveCommand.CreateFromTask(UseLocalProject);

        // These import and export entries hand off straight to MainViewOperate, which runs the
        // whole flow including any file selection.
        this.ImportQualeraProjectCommand = ReactiveCommand.Create(() => { GlobalInterfaceController.Instance().MainViewOperate.ImportProject(); });
        
        this.ImportFromReqifCommand = ReactiveCommand.Create(() => { GlobalInterfaceController.Instance().MainViewOperate.Req_ImportFromReqIf(); });
        
        this.ImportFromWordCommand = ReactiveCommand.Create(() => { GlobalInterfaceController.Instance().MainViewOperate.Req_ImportFromWord(); });

        this.ImportFromDoorsCommand = ReactiveCommand.Create(() => { GlobalInterfaceController.Instance().MainViewOperate.Req_ImportFromDoors(); });

        this.ImportFromORMCommand = ReactiveCommand.Create(() => { GlobalInterfaceController.Instance().MainViewOperate.Req_ImportFromORM(); });
        
        this.ExportSpecfications = ReactiveCommand.Create(() => { GlobalInterfaceController.Instance().MainViewOperate.Req_ExportSpecfications(); });
        
        this.ExportElements = ReactiveCommand.Create(() => { GlobalInterfaceController.Instance().MainViewOperate.Req_ExportElements(); });

        this.OpenModelibCommand = ReactiveCommand.Create(OpenModelib);

        this.ExportMagicDrawProjectCommand = ReactiveCommand.Create(ExportMagicDrawProject);

        this.ExportMagicDrawXMICommand = ReactiveCommand.Create(ExportMagicDrawXmi);

        this.ExportXmiSimConductorCommand = ReactiveCommand.Create(ExportSimConductorXmi);

        this.ExportPhapsodyXmiCommand = ReactiveCommand.Create(ExportRhapsodyXmi);

        this.ExportUMLXMICommand = ReactiveCommand.Create(ExportUmlxmi);

        // The three import commands run separate flows. ImportMagicDrawProject unpacks an archive,
        // ImportXmiFile reads a single XML or XMI file, and ImportExcelFile only opens a dialog
        // that does its own work.
        this.ImportMdzipCommand = ReactiveCommand.CreateFromTask(ImportMagicDrawProject);

        this.ImportXMICommand = ReactiveCommand.Create(ImportXmiFile);

        this.ImportExcelCommand = ReactiveCommand.CreateFromTask(ImportExcelFile);

        this.ToolIntegrationCommand = ReactiveCommand.CreateFromTask(ToolIntegration);

        this.ProjectMergeCommand = ReactiveCommand.CreateFromTask(ProjectMergeAsync);

        this.CustomDiagramCommand = ReactiveCommand.Create(CustomDiagram);

        this.ProjectCompareCommand = ReactiveCommand.CreateFromTask(ProjectCompareAsync);

        // Undo and Redo go to WholeCommandService. That same service brackets language switching
        // and simulation diagram creation below with BeginTransactionCommandSet and
        // EndTransactionCommandSet.
        this.UndoCommand = ReactiveCommand.Create(() =>
        {
            WholeCommandService.Instance().Undo();
        });

        this.RedoCommand = ReactiveCommand.Create(() =>
        {
            WholeCommandService.Instance().Redo();
        });

        this.Coop_ConnectServerCommand = ReactiveCommand.CreateFromTask(Coop_ConnectServer);

        this.Coop_CreateTeamProjectCommand = ReactiveCommand.CreateFromTask(Coop_CreateTeamProject);

        this.Coop_OpenTeamProjectCommand = ReactiveCommand.CreateFromTask(Coop_OpenTeamProject);

        this.Coop_TransferToTeamProjectCommand = ReactiveCommand.CreateFromTask(Coop_TransferToTeamProject);

        this.Coop_SubmitProjectCommand = ReactiveCommand.Create(Coop_SubmitProject);

        this.Coop_AdminConfigCommand = ReactiveCommand.Create(Coop_AdminConfig);

        // Account editing has no wrapper method: the handler calls ModifyLoginUserInfo on the
        // proxy and handles no result.
        this.Coop_ModifyLoginInfoCommand = ReactiveCommand.Create(() =>
        {
            CooperatingServiceProxyer.Instance().ModifyLoginUserInfo();
        });

        this.Coop_LogOffCommand = ReactiveCommand.Create(Coop_LogOff);

        this.Coop_ProjectBranchCommand = ReactiveCommand.Create(Cooperation_ProjectBranch);

        this.Coop_UpdateTeamProjectCommand = ReactiveCommand.Create(Cooperation_UpdateTeamProject);

        this.Coop_UnLockTeamProjectCommand = ReactiveCommand.Create(Cooperation_UnLockTeamProject);

        this.Coop_ModelBrowseCommand = ReactiveCommand.Create(Cooperation_ModelBrowse);

        this.Coop_HistoricalTracingCommand = ReactiveCommand.Create(Cooperation_HistoricalTracing);

        this.Coop_DataAnalysisCommand = ReactiveCommand.Create(Cooperation_DataAnalysis);

        this.Coop_BranchCompareCommand = ReactiveCommand.Create(Cooperation_BranchCompare);

        this.Coop_UseTeamProjectCommand = ReactiveCommand.Create(Cooperation_UseTeamProject);

        // Create<Task> makes the Task itself the command's output. The command therefore completes
        // as soon as Cooperation_BranchMerge hands back its task, not when the merge ends, and a
        // subscriber must await the output to wait for the merge.
        this.Coop_BranchMergeCommand = ReactiveCommand.Create<Task>(Cooperation_BranchMerge);

        // Same pattern for delete and save-local: the Task<bool> is the command's result value.
        // Subscribers receive the pending task and read its bool only after awaiting it.
        this.Coop_DeleteTeamProjectCommand = ReactiveCommand.Create<Task<bool>>(Cooperation_DeleteTeamProject);

        this.Coop_SaveLocalCommand = ReactiveCommand.Create<Task<bool>>(Cooperation_SaveLocal);

        this.Coop_AuthorityConfigCommand = ReactiveCommand.CreateFromTask(Coop_AuthorityConfig);

        this.ShortcutCommand = ReactiveCommand.Create(ShowShortcutPage);

        this.BuildSimCommand = ReactiveCommand.CreateFromTask(Simulation_CompileSimulation);

        this.SimConfigDiagramCommand = ReactiveCommand.Create(Simulaton_SimulationConfigDiagram);

        this.UserInterfaceDiagramCommand = ReactiveCommand.Create(Simulation_UIDiagram);

        // The file type arrives as the command parameter and is passed unchanged to ImportFile.
        this.ImportFileCommand = ReactiveCommand.CreateFromTask<ImExportFileType>(ImportFile);

        this.ExportProjectTemplateCommand = ReactiveCommand.CreateFromTask(ExportProjectTemplate);

        this.ImportProjectTemplateCommand = ReactiveCommand.CreateFromTask(ImportProjectTemplate);

        this.ExportHtmlCommand = ReactiveCommand.CreateFromTask(ExportHtml);

        this.ExportModelicaCommand = ReactiveCommand.CreateFromTask(ExportModelica);

        this.DisplayChineseCommand = ReactiveCommand.Create(Config_ModelChineseDisplay);

        this.DisplayEnglishCommand = ReactiveCommand.Create(Config_ModelEnglishDisplay);

        // StarPlatForm starts a separate process and does not wait for it or watch it.
        this.StartPlatform = ReactiveCommand.Create(StarPlatForm);

        this.ShowPropertyCommand = ReactiveCommand.Create(delegate
        {
            GlobalInterfaceController.Instance().MainViewOperate.ShowPropertyArea();
        });

        this.ShowTreeCommand = ReactiveCommand.Create(delegate
        {
            GlobalInterfaceController.Instance().MainViewOperate.ShowTreeArea();
        });

        this.Config_AutoSaveCommand = ReactiveCommand.Create(Config_AutoSave);    
        
        this.Config_APICommand = ReactiveCommand.Create(Config_API);

        // The AI window is created once and then shown. Its owner is the main window when one
        // exists; otherwise it is shown without an owner.
        this.AiGenModelCommand = ReactiveCommand.Create(delegate
        {
            if (_aiWindow == null)
            {
                _aiWindow = new AiMainWindow();
            }

            // Outside a classic desktop lifetime the window object is still created, but it is
            // neither shown nor activated.
            if (Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktopLifetime)
            {
                if (desktopLifetime.MainWindow != null)
                {
                    _aiWindow.Show(desktopLifetime.MainWindow);
                }
                else
                {
                    _aiWindow.Show();   
                }
                // Activate is called after Show on every run, so a repeated command brings the
                // existing window forward.
                _aiWindow.Activate();  
            }
        });
    }

    /// <summary>
    /// Contains no await, so despite being async void it runs to completion before returning.
    /// ImportMagicDrawProject calls it in the middle of its flow and continues directly after it.
    /// </summary>
    private async void SaveProject()
    {
        GARVELIO.MelveRel.DataService.DataStorageService.Instance().SaveProjectData();
        // 设置工程状态 已保存
        GlobalInterfaceController.Instance().MainViewOperate.SetProjectStatus(ProjectStatus.SAVED);
    }

    /// <summary>
    /// Two stages: AskBeforeSaveAs settles any unsaved changes, then
    /// DataStorageService.SaveAsProjectData writes the copy. Menus change only if the copy
    /// succeeds.
    /// </summary>
    private async Task SaveAsProject()
    {
        // AskBeforeSaveAs returns Cancel when the user cancels, and also after a team submit that
        // succeeded; either result stops Save As here. None (nothing unsaved), Yes and No all
        // continue.
        if (await AskBeforeSaveAs() == MessageBoxResult.Cancel)
        {
            return;
        }

        // A team project is detached from the switcher, the hidden open diagrams, the menu state
        // and the tree before SaveAsProjectData runs. A user without the right to create projects
        // is stopped before any of that changes.
        if (DataStorageService.Instance().ProjectMode == ProjectMode.COOPERATED)
        {           
            if (!CooperatingServiceProxyer.Instance().IsAllowCreateProject)
            {
                SysMessageBox.Show("当前用户不具有该权限", "提示");
                return;
            }
            SwitchProjectsService.Instance().RemoveProject();
            GlobalInterfaceController.Instance().MainFuncOperate.RemoveHideOpenDiagram();
            MenuEnabledService.Instance().ResetMenuEnabled(MenuAction.OPEN_PROJECT);
            ProductTreeServiceProxyer.Instance().ClearTreeNode();
        }
        else
        {
            // For a local project whose working folder is missing, the project is first marked
            // unsaved, the folder is recreated and the data is saved into it. This all happens
            // before SaveAsProjectData runs.
            if (!Directory.Exists(DataStorageService.Instance().ProjectInstance.ProjectService.WorkDir))
            {
                GlobalInterfaceController.Instance().MainViewOperate.SetProjectStatus(ProjectStatus.NOTSAVE);
                Directory.CreateDirectory(DataStorageService.Instance().ProjectInstance.ProjectService.WorkDir);
                DataStorageService.Instance().SaveProjectData();
            }
        }
        
        // Menus switch to the new-project state only when SaveAsProjectData reports true. A false
        // result leaves menus as they were.
        if (await DataStorageService.Instance().SaveAsProjectData())
        {
            MenuEnabledService.Instance().ResetMenuEnabled(MenuAction.NEW_PROJECT);
        }
    }

    void ShowAboutPage()
    {
        AboutView aboutView = new AboutView();
        // ShowDialog's Task is not awaited, so the method returns while the dialog is still open.
        // The owner is null when there is no classic desktop lifetime.
        aboutView.ShowDialog((Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow);
    }

    void ProjectOptions()
    {
        // InitUIData fills the view model before the view is built on it, so the dialog opens
        // already populated.
        ProjectOptionViewModel projectOptionViewModel = new ProjectOptionViewModel();
        projectOptionViewModel.InitUIData();

        ProjectOptionView view = new ProjectOptionView(projectOptionViewModel);
        view.ShowDialog((Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow);
    }

    void CreateDiagram()
    {
        // The target is the focused node of the model tree. With no focused node, the else branch
        // shows a notice and nothing else happens.
        DataItem dataItem = ProductTreeServiceProxyer.Instance().GetCurrentTreeFocusNode();
        if (dataItem != null)
        {
            #region 校验是否存在视图
            // The creatable-diagram check runs only when the customization access service
            // resolves. If it does not resolve, the dialog opens without the check.
            if (DataAccessService.GetProxy().GetService<ICustomizationAccess>(out ICustomizationAccess customizationAccess))
            {
                Dictionary<string, List<MetaDiagram>> dic = new Dictionary<string, List<MetaDiagram>>();
                string schemaId = dataItem.SchemaId;
                // Special case for test cases: an element whose schema generalizes the test-case
                // schema, and which resolves to an actual stereotype with a customization item, is
                // looked up by the stereotype's id instead. The diagram kinds offered are then
                // those of the stereotype.
                if (schemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId(BaseSchemaId.TEST_CASE), false)
                    && CustomizationExtend.TryGetActualMetaClassAndStereotype(SingleApp.Instance().CurrentWork, dataItem.Id, out string metaClass, out string stereotype, out string actionString)
                    && CustomizationExtend.TryGetCustomizationItemBy(SingleApp.Instance().CurrentWork, stereotype, out CustomizationItem stereotypeMeta))
                {
                    //TestCase 特殊元素替换为构造型
                    schemaId = stereotypeMeta.Id;
                }
                // An empty list of creatable diagrams for the resolved schema id ends the method
                // with an information notice.
                if (customizationAccess.GetAllCreateDiagramings(schemaId).Count == 0)
                {
                    NotificationService.Instance().Show(NotificationType.Information, "没有可创建的视图");
                    return;
                }
            }
            #endregion

            var createDiagramView = new CreateDiagramView();
            var createDiagramVm = new CreateDiagramViewModel();
            createDiagramVm.MainData = dataItem;

            // The dialog opens only when DataExtends.TryGetPackageOwner succeeds for the element.
            // Otherwise the method ends without any message.
            if (DataExtends.TryGetPackageOwner(SingleApp.Instance().CurrentWork, dataItem.Id, out BusinessModel _)) 
            {
                createDiagramView.OnShow(createDiagramVm, (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow);
            }
        }
        else
        {
            NotificationService.Instance().Show(NotificationType.Information, "没有选中创建的节点");
        }
    }
    async void SavePicture()
    {
        try
        {
            // A diagram takes precedence: if GetCurrentMapSet returns a map, the diagram is
            // exported. Otherwise the current table or matrix item is tried.
            MapSetModel map = GlobalInterfaceController.Instance().DiagramOperate?.GetCurrentMapSet();
            if (map != null)
            {
                // The suggested name is the item's value, an underscore, and a 14-digit local
                // timestamp running from year down to second.
                string fileDialogName = map.Value + "_" + System.DateTime.Now.ToString("yyyyMMddHHmmss");

                // The diagram dialog offers four raster formats plus SVG. The table branch below
                // has no SVG entry.
                var saveFileDialog = new SaveFileDialog
                {
                    Title = "保存图片",
                    Filters = new System.Collections.Generic.List<FileDialogFilter>()
                    {
                        new FileDialogFilter()
                        {
                            Name = "jpg图片",
                            Extensions = new System.Collections.Generic.List<string>() { "jpg" }
                        },
                        new FileDialogFilter()
                        {
                            Name = "bmp图片",
                            Extensions = new System.Collections.Generic.List<string>() { "bmp" }
                        },
                        new FileDialogFilter()
                        {
                            Name = "png图片",
                            Extensions = new System.Collections.Generic.List<string>() { "png" }
                        },
                        new FileDialogFilter()
                        {
                            Name = "jpeg图片",
                            Extensions = new System.Collections.Generic.List<string>() { "jpeg" }
                        },
                        new FileDialogFilter()
                        {
                            Name = "矢量图",
                            Extensions = new System.Collections.Generic.List<string>() { "svg" }
                        }
                    },
                    InitialFileName = fileDialogName
                };
                // 显示保存文件对话框
                string result = await saveFileDialog.ShowAsync((Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow);
                // A cancelled dialog returns null, which these checks turn into an early return
                // without the completion notice.
                if (string.IsNullOrWhiteSpace(result))
                {
                    return;
                }
              
                if (string.IsNullOrEmpty(result))
                {
                    return;
                }

                // The chosen path decides the writer. A path ending in ".svg" (case-sensitive)
                // goes to SavaSVG; anything else goes to SavePicture, which receives the whole
                // path including its extension.
                if (result.EndsWith(".svg"))
                {
                    GlobalInterfaceController.Instance()?.DiagramOperate?.SavaSVG(result);
                }
                else
                {
                    GlobalInterfaceController.Instance()?.DiagramOperate?.SavePicture(result);
                }
            }
            else
            {
                DataItem tabmodel = GlobalInterfaceController.Instance()?.TableMatrixOperate?.getCurrentDataItem();
                if (tabmodel != null)
                {
                    // Same naming rule as the diagram branch, using the table item's value.
                    string fileDialogName = tabmodel.Value + "_" + System.DateTime.Now.ToString("yyyyMMddHHmmss");
                    var saveFileDialog = new SaveFileDialog
                    {
                        Title = "保存图片",
                        Filters = new List<FileDialogFilter>()
                        {
                            new FileDialogFilter()
                            {
                                Name = "jpg图片",
                                Extensions = new List<string>() { "jpg" }
                            },
                            new FileDialogFilter()
                            {
                                Name = "bmp图片",
                                Extensions = new List<string>() { "bmp" }
                            },
                            new FileDialogFilter()
                            {
                                Name = "png图片",
                                Extensions = new List<string>() { "png" }
                            },
                            new FileDialogFilter()
                            {
                                Name = "jpeg图片",
                                Extensions = new List<string>() { "jpeg" }
                            }
                        },
                        InitialFileName = fileDialogName
                    };
                    // 显示保存文件对话框
                    string result = await saveFileDialog.ShowAsync((Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow);
                    if (string.IsNullOrWhiteSpace(result))
                    {
                        return;
                    }

                    if (string.IsNullOrEmpty(result))
                    {
                        return;
                    }
                    GlobalInterfaceController.Instance()?.TableMatrixOperate?.SavePicture(result);
                }
            }
            // Reached after either branch finishes without an early return.
            NotificationService.Instance().Show(NotificationType.Success, "导出图片完成！");
        }
        catch (System.Exception oe)
        {
            // Failures are only written to the console; the user gets no message.
            System.Console.WriteLine("SavePicture()异常:" + oe.Message);
        }
    }
    private async Task UseLocalProject()
    {
        UseLocalProjectViewModel useLocalProjectViewModel = new UseLocalProjectViewModel();
        UseLocalProjectView useLocalProjectView = new UseLocalProjectView(useLocalProjectViewModel);
        // UseLocalProject on the view model runs only when the dialog closes with DialogResult.OK.
        // Any other result leaves everything unchanged.
        if (await useLocalProjectView.ShowDialog<DialogResult>((Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow) == DialogResult.OK)
        {
            useLocalProjectViewModel.UseLocalProject();
        }
    }


    async Task ModelibCofig()
    {
        // The window service resolved from CommonServiceProvider shows the dialog and returns its
        // typed result.
        IWindowService windowService = DataService.CommonServiceProvider.GetService<IWindowService>();
        var vm = new ModelibConfigViewModel();
        vm.InitData();
        // The dialog's bool goes straight into ShowModelibButton, so a false result hides the
        // Modelib button.
        bool isUseModelib = await windowService.ShowWindow<bool>(vm);
        ShowModelibButton = isUseModelib;
    }

    async Task ToolIntegration()
    {
        var helpVM = new ToolIntegrationViewModel();
        // InitDataSource runs before the view is built on the view model, so the dialog opens
        // already filled.
        helpVM.InitDataSource();
        var view = new ToolIntegrationView(helpVM);
        await view.ShowDialog(Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop ? desktop.MainWindow : null);
    }

    void OpenModelib()
    {
        GlobalInterfaceController.Instance().PropertyOperate.ShowModelib();
    }

    void GenerateDocument()
    {
        GenerateDocumentViewModel viewModel = new GenerateDocumentViewModel();
        viewModel.InitData();

        GenerateDocumentView view = new GenerateDocumentView(viewModel);
        view.ShowDialog((Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow);
    }


    /// <summary>
    /// Sends a .docx document to a parsing service and imports the XML it returns as a new project,
    /// then generates diagrams for it. Any exception is printed to the console and the method ends.
    /// </summary>
    async void GenerateAutoCreateModelDiagram()
    {
        try
        {
            // 创建文件选择对话框
            var openFileDialog = new FilePickerOpenOptions
            {
                Title = "选择Word文件",
                FileTypeFilter = new List<FilePickerFileType>
                {
                    new FilePickerFileType("Word文件")
                    {
                        Patterns = new List<string> { "*.docx" }
                    }
                },
                AllowMultiple = false
            };

            // 打开文件选择对话框
            var mainWindow = (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
            // Without a desktop main window there is no storage provider, so nothing happens.
            if (mainWindow != null)
            {
                var files = await mainWindow.StorageProvider.OpenFilePickerAsync(openFileDialog);

                // An empty selection (the picker was cancelled) ends the method quietly.
                if (files != null && files != null && files.Count > 0)
                {
                    // 获取文件路径
                    var filePath = files.First().Path.LocalPath;
                    
                    // 检查文件类型是否为Word
                    if (!Path.GetExtension(filePath).Equals(".docx", StringComparison.OrdinalIgnoreCase))
                    {
                        // The extension is checked again after picking. The message box is not
                        // awaited, so the method returns while the box is still shown.
                        MessageBox.ShowAsync("请选择正确格式的Word文档", "提示");
                        return;
                    }
                    // The timing covers the whole upload call, including the server's parse. It is
                    // logged in seconds and milliseconds.
                    Stopwatch stopwatch = new Stopwatch();
                    // 开始计时
                    stopwatch.Start();
                    // 上传文件
                    var resultApi = await UploadDocumentAsync(filePath);
                    // 结束计时
                    stopwatch.Stop();
                    TimeSpan elapsedTime = stopwatch.Elapsed;
                    Log.Information($"调用文档解析API接口总共花费时间: {elapsedTime.TotalSeconds} 秒({elapsedTime.TotalMilliseconds}毫秒)");

                    // Any non-zero Code is shown to the user together with the server's Message
                    // and stops the flow.
                    if (resultApi.Code != 0)
                    {
                        MessageBox.ShowAsync("文档API解析失败:"+resultApi.Message, "提示");
                        return;
                    }

                    if (resultApi.Code == 0 && !string.IsNullOrEmpty(resultApi.Data))
                    {
                        // NoRecursivePackages from the response is given to the auto-diagram
                        // service before import, so it is in place when
                        // AutoCreateDiagramOfCurrentProject runs inside the import. After a
                        // successful import it is reset to an empty list.
                        DataService.AutoCreateDiagramByModel.Instance().NoRecursivePackageIds = resultApi.NoRecursivePackages;
                        if (await ImportXmiDataByStringAsync(filePath, resultApi.Data))
                        {
                            DataService.AutoCreateDiagramByModel.Instance().NoRecursivePackageIds = new List<string>();
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Exceptions from picking, uploading or importing end up here and are only printed.
            Console.WriteLine(ex);
        }
    }
    /// <summary>
    /// Returns true only when GenerateXmiService accepts the import. The caller uses that result to
    /// decide whether to reset the package list it set beforehand.
    /// </summary>
    private async Task<bool> ImportXmiDataByStringAsync(string filePath, string xmlString)
    {
        bool bResult = false;
        try
        {
            // Records the outgoing project's diagrams and remembers its key, so the failure branch
            // can reactivate that project.
            RecordOpenIds();
            string currentProjectKey = SwitchProjectsService.Instance().ProjectKey;
            SwitchProjectsService.Instance().RecordProject();

            // The autorun timer, model events and business commands are all held off during the
            // import. The finally block restores all three even after an exception.
            AutorunService.Instance().StopTimer();
            SingleApp.PauseEventTrigger();
            BusinessCommandService.Instance().IsTriggerCommand = false;
            var res = await GenerateXmiService.Instance().ImportMagicDrawXmiFile(filePath, xmlString);
            if (res)
            {
                bResult = res;
                // The import's own progress window is closed and replaced by a tree-loading
                // notice.
                ProgressService.Instance().Close();
                ProgressService.Instance().Show("正在加载模型浏览区，请稍等...", "");
                bool bCloseStartPage = LocalConfiger.Instance().StartPageConfig.CloseWhenOpenProject;
                // The tree and the open views are cleared before the background load starts.
                ProductTreeServiceProxyer.Instance().ClearTreeNode();
                GlobalInterfaceController.Instance().MainViewOperate.CloseAllView();
                // Loading the tree data and adding the project to the switcher run on a worker
                // thread. The binding reset, menu reset and diagram generation that follow run
                // after the await on the calling context.
                await Task.Run(() =>
                {
                    ProductTreeServiceProxyer.Instance().LoadTreeData(new List<MTreeNodeEntity>());
                    SwitchProjectsService.Instance().AddProject();
                });
                GlobalInterfaceController.Instance().MainViewOperate.ResetBinding(true);
                MenuEnabledService.Instance().ResetMenuEnabled(MenuAction.NEW_PROJECT);
                // WholeCommandService, which Undo and Redo use, is disposed once the new project
                // is loaded.
                WholeCommandService.Instance().Dispose();
                // 自动出图
                AutoCreateDiagramOfCurrentProject();
                //将工程当做未保存的项目
                GlobalInterfaceController.Instance().MainViewOperate.SetProjectStatus(ProjectStatus.NOTSAVE);
            }
            else
            {                
                // On a rejected import the previous project is reactivated and DataStorageService
                // switches back to it, so the user stays on the project they had open.
                SwitchProjectsService.Instance().ActivatedProject(currentProjectKey);
                DataStorageService.Instance().ChangeProject();   
            }
        }
        catch (System.Exception e)
        {
            // An exception closes the progress window and is printed. The result stays false.
            ProgressService.Instance().Close();
            System.Console.WriteLine(e);
        }
        finally
        {
            BusinessCommandService.Instance().IsTriggerCommand = true;
            AutorunService.Instance().ReStartTimer();
            SingleApp.ContinueEventTrigger();
            ProgressService.Instance().Close();
        }
        return bResult;
    }
    /// <summary>
    /// Generates diagrams for the project's root item and for the packages that the data-item
    /// service reports under the project key. Errors are printed and otherwise ignored.
    /// </summary>
    private void AutoCreateDiagramOfCurrentProject()
    {
        try
        {
            //获取当前工程
            string packageId = SingleApp.Instance().CurrentWork.ProjectMode.Key;
            // The project's root item is added first, when it exists.
            List<DataItem> packages = new List<DataItem>();
            if (SingleApp.Instance().CurrentWork.TryGetDataItem( packageId, out DataItem dataItem))
            {
                packages.Add(dataItem);
            }
            // An empty project key, or a data-item access service that does not resolve, skips
            // generation entirely.
            if (!string.IsNullOrEmpty(packageId) && DataAccessService.GetProxy().GetService<IDataItemAccess>(out IDataItemAccess dataItemAccess))
            {
                // The service is queried by the project key and the package schema id; its results
                // are appended after the root.
                var allPackages = dataItemAccess.GetAllDataItemsByGeneralSchemaId(packageId, BaseSchemaId.PACKAGE.ToSchemaId());
                packages.AddRange(allPackages);
                if (packages.Any())
                {
                    //自动生成出图里面的类型：需求图，用例图，活动图，状态机图
                    DataService.AutoCreateDiagramByModel.Instance().AutoCreateDiagramTypes = new System.Collections.Generic.List<DataService.SysMlDiagramType>() { DataService.SysMlDiagramType.需求图, DataService.SysMlDiagramType.用例图, DataService.SysMlDiagramType.活动图, DataService.SysMlDiagramType.状态机图};
                    
                    // AutoCreateDiagramView is called once per collected package, root first, with
                    // the four diagram types set just above.
                    foreach (var package in packages)
                    {
                        GlobalInterfaceController.Instance().MainViewOperate.AutoCreateDiagramView(package);
                    }
                }
            }            
        }
        catch (Exception ex)
        {
            // A failure part way through leaves the diagrams already created in place.
            Console.WriteLine(ex);
        }
    }

    /// <summary>
    /// 上传文档，并获取API接口数据
    /// </summary>
    /// <param name="filePath"></param>
    /// <returns></returns>
    private async Task<ApiResponseClass> UploadDocumentAsync(string filePath)
    {
        // When the URL is missing, this default object is returned as is; its fields are whatever
        // ApiResponseClass starts with.
        ApiResponseClass resultData = new ApiResponseClass();
        // The client exists for this call only and is disposed when the method returns.
        using var client = new HttpClient();
        // The timeout is 600 seconds unless DesignReportTimeOut parses as an integer. For example,
        // "120" gives two minutes, while "2m" or a missing key keeps 600.
        int timeout = 600;
        var configTimeout = Configuration.AppSettings["DesignReportTimeOut"];
        if (configTimeout != null && int.TryParse(configTimeout, out int iTimeout))
        {
            timeout = iTimeout;
        }
        client.Timeout = TimeSpan.FromSeconds(timeout);

        var baseURL = Configuration.AppSettings["DesignReportURL"];
        // Without DesignReportURL the request is skipped, an error is logged, and no progress
        // window is opened.
        if (baseURL == null)
        {
            Log.Error("DesignReportURL地址不正确");
            return resultData;
        }
        // TrimEnd strips any trailing slashes from the base, so a base written with or without a
        // final slash yields exactly one slash before the parse path.
        var url = baseURL.TrimEnd('/') + "/parse/design-report";

        // From here on, every path out of the method closes this progress window.
        ProgressService.Instance().Show("正在获取API接口数据...", "");

        try
        {
            // The multipart body and the file stream are disposed at the end of the try block,
            // after the response has been read.
            using var formData = new MultipartFormDataContent();

            // 添加文件
            using var fileStream = System.IO.File.OpenRead(filePath);
            var fileContent = new StreamContent(fileStream);
            fileContent.Headers.ContentType = MediaTypeHeaderValue.Parse("application/vnd.openxmlformats-officedocument.wordprocessingml.document");
            // The body has a single part named "file". It carries the document stream with the
            // word-processing content type and the file's own name.
            formData.Add(fileContent, "file", Path.GetFileName(filePath));

            // 发送请求
            var response = await client.PostAsync(url, formData);

            // 读取响应
            var responseContent = await response.Content.ReadAsStringAsync();


            try
            {
                // A non-success HTTP status keeps the default response; only a success body is
                // deserialized.
                if (response.IsSuccessStatusCode)
                {
                    // The non-generic DeserializeObject returns object, hence the cast. A body
                    // that is empty or JSON null keeps the default response.
                    var resultAPI = JsonConvert.DeserializeObject(responseContent, typeof(ApiResponseClass));
                    if (resultAPI != null)
                    {
                        var tempRes = resultAPI as ApiResponseClass;
                        if (tempRes != null)
                        {
                            resultData = tempRes;
                        }
                    }
                }
            }
            catch (Exception eReplace)
            {
                // Malformed JSON is logged and the default response is returned; the outer catch
                // is not reached.
                ProgressService.Instance().Close();
                Log.Error("反序列化API返回数据异常:" + eReplace.Message);
                Console.WriteLine(eReplace);
            }

        }
        catch (Exception ex)
        {
            // Network errors, timeouts and an unreadable file land here. The user sees the message
            // without it being awaited, and Code is set to 0 before returning.
            ProgressService.Instance().Close();
            Log.Error("调用API接口异常:" + ex.Message);
            resultData.Code = 0;
            MessageBox.ShowAsync("文档API接口获取数据异常:" + ex.Message, "提示");
            Console.WriteLine(ex);
        }
        // Closes the progress window on the normal path. The catch blocks have already closed it
        // on the error paths.
        ProgressService.Instance().Close();
        return resultData;
    }

    void CustomDiagram()
    {
        CustomDiagramingView customDiagramingView = new(new CustomDiagramingViewModel());
        customDiagramingView.ShowDialog((Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow);
    }

    /// <summary>
    /// Chinese display sets the stereotype flag to true and resets terms to Language.MODEL. The
    /// English counterpart below sets false and uses Language.EN. Both are bracketed as one named
    /// transaction command set.
    /// </summary>
    private void Config_ModelChineseDisplay()
    {
        WholeCommandService.Instance().BeginTransactionCommandSet("中文显示");
        LocalConfiger.Instance().IsStereotypeChinese = true;
        Language.TermViewCacheService.Instance().ResetLanguage(Language.Language.MODEL);
        // DiagramOperate may be null when no diagram area exists; then only the flag and the term
        // cache change.
        GlobalInterfaceController.Instance().DiagramOperate?.ResetModelLanguage();
        WholeCommandService.Instance().EndTransactionCommandSet("");
    }

    private void Config_ModelEnglishDisplay()
    {
        // Mirrors Config_ModelChineseDisplay with the English flag and term language.
        WholeCommandService.Instance().BeginTransactionCommandSet("英文显示");
        LocalConfiger.Instance().IsStereotypeChinese = false;
        Language.TermViewCacheService.Instance().ResetLanguage(Language.Language.EN);
        GlobalInterfaceController.Instance().DiagramOperate?.ResetModelLanguage();
        WholeCommandService.Instance().EndTransactionCommandSet("");
    }

    private void Config_AutoSave()
    {
        // The view model is attached through DataContext rather than through a constructor
        // argument.
        ConfigurationAutoSaveView conView = new ConfigurationAutoSaveView();
        var conModel = new ConfigurationAutoSaveViewModel();
        conView.DataContext = conModel;
        conView.ShowDialog((Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow);
        // ShowDialog is not awaited, so InitData runs just after the window opens, not after it
        // closes.
        conModel.InitData();
    }    
    
    private void Config_API()
    {
        // Same order as Config_AutoSave: the window opens first and InitData follows right after,
        // while it is still open.
        ConfigurationAPIView conView = new ConfigurationAPIView();
        var conModel = new ConfigurationAPIViewModel();
        conView.DataContext = conModel;
        conView.ShowDialog((Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow);
        conModel.InitData();
    }

    #region xmi导入导出
    /// <summary>
    /// 导出MD工程
    /// </summary>
    void ExportMagicDrawProject()
    {
        // The same export dialog serves both exports. IsExportMdzip selects archive output (true
        // here) or XMI output (false, below).
        ExportModelView exportModelView = new ExportModelView(new ExportModelViewModel() { IsExportMdzip = true });
        exportModelView.ShowDialog((Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow);
    }
    /// <summary>
    /// 导出MD Xmi文件
    /// </summary>
    void ExportMagicDrawXmi()
    {
        // The XMI variant of the dialog above.
        ExportModelView exportModelView = new ExportModelView(new ExportModelViewModel() { IsExportMdzip = false });
        exportModelView.ShowDialog((Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow);
    }
    async void ExportUmlxmi()
    {
        // The user first chooses the scope in this dialog; the file prompt depends on that choice.
        ExportUMLXmlViewModel vm = new ExportUMLXmlViewModel();
        ExportUMLXmlView exportXmlView = new ExportUMLXmlView(vm);
        var mainWindow =  (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
        
        if (await exportXmlView.ShowDialog<DialogResult>(mainWindow) == DialogResult.OK)
        {
            // The standard-output flag on SyntaxCreationService is set before either scope branch
            // runs, and nothing here resets it.
            SyntaxCreationService.Instance().IsExportUmlStandard = true;
            // The scope is matched against the dialog's display string. Any other value goes to
            // the partial export.
            if (vm.ExportScope== "整个项目")
            {
                try
                {
                    // Whole-project export needs the project's root item: its Value becomes the
                    // suggested file name, and without it nothing is exported.
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem( SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.Key, out DataItem project))
                    {
                        var saveFileDialog = new FilePickerSaveOptions
                        {
                            Title = "选择保存位置",
                            SuggestedFileName = project.Value,
                            FileTypeChoices = new List<FilePickerFileType>
                            {
                                new FilePickerFileType("XML 文件 (.xml)")
                                {
                                    Patterns = new List<string> { "*.xml" }
                                }
                            }
                        };

                        // A null result means the save picker was cancelled, and nothing is
                        // written.
                        var result = await mainWindow.StorageProvider.SaveFilePickerAsync(saveFileDialog);

                        if (result != null)
                        {
                            // The two fixed version arguments are passed to
                            // ExportUmlStandardXmlAsync unchanged. The success notice depends on
                            // its bool result.
                            if (await UMLFileParserService.Instance().ExportUmlStandardXmlAsync(result.Path.LocalPath, "4.0", "5"))
                            {
                                NotificationService.Instance().Show(NotificationType.Success, "导出xml文件完成！");
                            }
                        }
                    }       
                }
                catch (Exception e)
                {
                    // Export failures are logged with Serilog; the user gets no message.
                    Serilog.Log.Error("导出UMLxml异常:{EMessage}", e.Message);
                }

            }
            else
            {
                await ExportPartialModelToXmlAsync();
            }
        }
    }
    private async Task ExportPartialModelToXmlAsync()
    {
        bool isExportSuccess = false;
        // A second dialog lets the user pick the items to export and decide whether related
        // elements go along.
        ExportSelectPartialModelViewModel model = new ExportSelectPartialModelViewModel();
        ExportSelectPartialModelView view = new ExportSelectPartialModelView(model);
        var mainWindow = (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;

        // Cancelling the selection dialog ends the method without a file prompt.
        if (await view.ShowDialog<DialogResult>(mainWindow) == DialogResult.OK)
        {
            // 让用户选择保存位置
            var saveFileDialog = new FilePickerSaveOptions
            {
                Title = "选择保存位置",
                SuggestedFileName = "",
                FileTypeChoices = new List<FilePickerFileType>
                {
                    new FilePickerFileType("XML 文件 (.xml)")
                    {
                        Patterns = new List<string> { "*.xml" }
                    }
                }
            };

            // A cancelled save picker returns null and skips the export. isExportSuccess then
            // stays false, so no notice appears.
            var result = await mainWindow.StorageProvider.SaveFilePickerAsync(saveFileDialog);

            if (result != null)
            {
                try
                {
                    string exportPath = result.Path.LocalPath;

                    // 获取勾选的数据行
                    var selectedRows = model.MultiSelectedViewModel.SelectedDataIds;

                    // 关联关系导出
                    var isExportRelationModel = model.IsExportRelationModel;

                    // The selected ids and the relation flag are read from the view model as they
                    // were when the dialog closed.
                    isExportSuccess = await SelectedXmiExportService.Instance.ExportSelectedDataAndRelationModelToXmlAsync(selectedRows, isExportRelationModel, exportPath);

                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
            }

            // 弹出通知框“导出xml完成！”
            if (isExportSuccess)
            {
                // Shown only when the service reports success; exceptions are printed and leave
                // the flag false.
                NotificationService.Instance().Show(NotificationType.Success, "导出xml完成！");
            }
        }
    }

    /// <summary>
    /// 导出phapsody Xmi文件
    /// </summary>
    async void ExportRhapsodyXmi()
    {
        try
        {
            // Like the UML export, this needs the project's root item: its Value is the suggested
            // file name and xmi is the default extension.
            if (SingleApp.Instance().CurrentWork.TryGetDataItem( SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.Key, out DataItem project))
            {
                var saveFileDialog = new FilePickerSaveOptions
                {
                    Title = "选择保存文件路径",
                    DefaultExtension = "xmi",
                    SuggestedFileName =project.Value,
                };

                // 显示文件保存对话框
                var result = await (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime).MainWindow.StorageProvider.SaveFilePickerAsync(saveFileDialog);

                if (result != null)
                {
                    // The empty string and the fixed format argument go to ExportUMLFileAsync
                    // unchanged. Success is confirmed with an awaited message box rather than a
                    // notification.
                    if (await UMLFileParserService.Instance().ExportUMLFileAsync(result.Path.LocalPath, "", "2"))
                    {
                        await SysMessageBox.Show("导出xmi文件完成！", "提示");
                    }
                }
            }

        }
        catch (Exception e)
        {
            // Errors, including a missing desktop lifetime, are only printed to the console.
            Console.WriteLine("ExportRhapsodyXMI()异常:" + e.Message);
        }
    }

    /// <summary>
    /// 导出SimConductor Xmi文件
    /// </summary>
    async void ExportSimConductorXmi()
    {
        try
        {
            // Runs only when the project's root item resolves, since its Value names the exported
            // file.
            if (SingleApp.Instance().CurrentWork.TryGetDataItem(SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.Key, out DataItem project))
            {
            
                await SelectedXmiExportService.Instance.IsSimConductorRunningAsync();

                // The export goes to a fixed temp folder under the local config path, so each run
                // writes <project value>.xmi there.
                string localConfigPath = Path.Combine(Global.LocalConfigPath, "TempData", "SimConductor");

                string fileName = Path.Combine(localConfigPath, $"{project.Value}.xmi");

                // 如果目录不存在，则创建目录
                if (!Directory.Exists(localConfigPath))
                {
                    Directory.CreateDirectory(localConfigPath);
                }
                else
                {
                    // An existing folder is first emptied of its top-level files, so only the new
                    // export remains among them; subfolders are left alone.
                    foreach (var file in Directory.GetFiles(localConfigPath))
                    {
                        File.Delete(file);
                    }                    
                }

                // The file is written before its path is sent on; the two awaits keep that order.
                await UMLFileParserService.Instance().ExportUMLFileAsync(fileName, "", "4");

                // Only the file path is sent, after the export task has finished.
                await SelectedXmiExportService.Instance.SendXmiFilePathToSimConductor(fileName);
            }
        }
        catch (Exception e)
        {
            // Failures at any step are logged, and the remaining steps are skipped.
            Serilog.Log.Error("导出SimConductor失败:" + e.Message);
        }
    }


    /// <summary>
    /// 导入mdzip工程
    /// </summary>
    async Task ImportMagicDrawProject()
    {
        // Imports a project archive as a new project through the same record, pause, import and
        // reload sequence as the other imports.
        ImportModelViewModel vm = new ImportModelViewModel();
        ImportModelView importModeView = new ImportModelView(vm);
        
        // Everything after the dialog runs only for OK, and the try/finally covers only that path.
        if (await importModeView.ShowDialog<DialogResult>((Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow) == DialogResult.OK)
        {
            try
            {
                // Both options are read from the dialog's view model: whether to save the result
                // as a project file, and the archive path.
                bool isSaveQualera = vm.IsSaveQualera;
                string mdzipFilePath = vm.MdzipFilePath;
                // An empty path returns early. The finally block still runs and restores the
                // trigger flag, the timer and events.
                if (string.IsNullOrEmpty(mdzipFilePath))
                {
                    return;
                }
                string localPath;
                string moduleName;
                // Business-command triggering is switched off before decompression, so it stays
                // off for the whole import.
                BusinessCommandService.Instance().IsTriggerCommand = false;
                // TryDecompressMdzip yields the extraction folder and a module name. If it returns
                // false, nothing else is done here.
                if (FileOperationService.Instance().TryDecompressMdzip(mdzipFilePath, out localPath, out moduleName, isSaveQualera))
                {
                    RecordOpenIds();
                    var currentKey = SwitchProjectsService.Instance().ProjectKey;
                    SwitchProjectsService.Instance().RecordProject();
                    
                    AutorunService.Instance().StopTimer();
                    SingleApp.PauseEventTrigger();
                    // Both the extraction folder and the original archive path are passed to the
                    // importer.
                    if (await GenerateXmiService.Instance().ImportMagicDrawMdzip(localPath, mdzipFilePath))
                    {
                        // The import's progress window is replaced by the tree-loading notice, as
                        // in the other imports.
                        ProgressService.Instance().Close();
                        
                        ProgressService.Instance().Show("正在加载模型浏览区，请稍等...", "");
                        bool bCloseStartPage = LocalConfiger.Instance().StartPageConfig.CloseWhenOpenProject;
                        ProductTreeServiceProxyer.Instance().ClearTreeNode();
                        GlobalInterfaceController.Instance().MainViewOperate.CloseAllView();
                        
                        await Task.Run(() =>
                        {
                            ProductTreeServiceProxyer.Instance().LoadTreeData(new List<MTreeNodeEntity>());                        
                            SwitchProjectsService.Instance().AddProject();
                        });
                        GlobalInterfaceController.Instance().MainViewOperate.ResetBinding(true);
                        MenuEnabledService.Instance().ResetMenuEnabled(MenuAction.NEW_PROJECT);
                        WholeCommandService.Instance().Dispose();

                        // The extraction folder is removed only after a successful load; the
                        // failure branch leaves it on disk.
                        if (Directory.Exists(localPath))
                        {
                            FileOperationService.DeleteDirectory(localPath);
                        }

                        //勾选自动保存时如 文件 > 保存 保存为工程文件，否则将工程当做未保存的项目
                        if (isSaveQualera)
                        {
                            // With the save option chosen, SaveProject runs synchronously and
                            // marks the project SAVED. Otherwise the project stays NOTSAVE, like
                            // the other imports.
                            SaveProject();
                        }
                        else
                        {
                            GlobalInterfaceController.Instance().MainViewOperate.SetProjectStatus(ProjectStatus.NOTSAVE);
                        }
                    }
                    else
                    {
                        // A rejected import reactivates the project that was open before.
                        SwitchProjectsService.Instance().ActivatedProject(currentKey);
                        DataStorageService.Instance().ChangeProject();
                    }
                }
            }
            catch (Exception e)
            {
                // An exception closes progress and prints both the message and the stack trace.
                ProgressService.Instance().Close();
                Console.WriteLine("ImportMagicDrawProject()异常:" + e.Message);
                Console.WriteLine("ImportMagicDrawProject()异常：" + e.StackTrace);
            }
            finally
            {
                // The finally block restores in the same order every time: progress, triggering,
                // timer, then events.
                ProgressService.Instance().Close();
                BusinessCommandService.Instance().IsTriggerCommand = true;                                    
                AutorunService.Instance().ReStartTimer();
                SingleApp.ContinueEventTrigger();
            }
        }
    }

    /// <summary>
    /// 导入Xmi文件
    /// </summary>
    async void ImportXmiFile()
    {
        try
        {
            // Uses the older OpenFileDialog API. ShowAsync returns an array of chosen paths, or
            // null when cancelled.
            var openFileDialog = new OpenFileDialog
            {
                Title = "选择MagicDraw模型xml文件",
                AllowMultiple = false,
                Filters = { new FileDialogFilter { Name = "xml文件", Extensions = { "xml", "xmi" } } }
            };
            var window = (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;

            var result = await openFileDialog.ShowAsync(window);
            // Cancelling yields null or an empty array. The finally block below still runs in that
            // case.
            if (result != null && result.Length > 0)
            {
                string filePath = result.FirstOrDefault();
                RecordOpenIds();
                var currentKey = SwitchProjectsService.Instance().ProjectKey;
                SwitchProjectsService.Instance().RecordProject();

                AutorunService.Instance().StopTimer();
                SingleApp.PauseEventTrigger();
                BusinessCommandService.Instance().IsTriggerCommand = false;
                // Same sequence as ImportXmiDataByStringAsync, but only the file path is passed,
                // and no diagrams are generated afterwards.
                if (await GenerateXmiService.Instance().ImportMagicDrawXmiFile(filePath))
                {
                    ProgressService.Instance().Close();
                    ProgressService.Instance().Show("正在加载模型浏览区，请稍等...", "");
                    bool bCloseStartPage = LocalConfiger.Instance().StartPageConfig.CloseWhenOpenProject;
                    ProductTreeServiceProxyer.Instance().ClearTreeNode();
                    GlobalInterfaceController.Instance().MainViewOperate.CloseAllView();
                    await Task.Run(() =>
                    {
                        ProductTreeServiceProxyer.Instance().LoadTreeData(new List<MTreeNodeEntity>());

                        SwitchProjectsService.Instance().AddProject();
                    });
                    GlobalInterfaceController.Instance().MainViewOperate.ResetBinding(true);
                    MenuEnabledService.Instance().ResetMenuEnabled(MenuAction.NEW_PROJECT);
                    WholeCommandService.Instance().Dispose();

                    //将工程当做未保存的项目
                    GlobalInterfaceController.Instance().MainViewOperate.SetProjectStatus(ProjectStatus.NOTSAVE);
                }
                else
                {
                    // On failure the previously active project is restored by key.
                    SwitchProjectsService.Instance().ActivatedProject(currentKey);                    
                    DataStorageService.Instance().ChangeProject();
                }
            }
        }
        catch (Exception e)
        {
            // An exception closes progress and prints the message and the stack trace.
            ProgressService.Instance().Close();
            Console.WriteLine("ImportXmiFile()异常:" + e.Message);
            Console.WriteLine("ImportXmiFile()异常:" + e.StackTrace);
        }
        finally
        {
            // Restoring runs whether or not anything was imported, and whether or not the import
            // threw.
            BusinessCommandService.Instance().IsTriggerCommand = true;
            AutorunService.Instance().ReStartTimer();
            SingleApp.ContinueEventTrigger();
            ProgressService.Instance().Close();
        }
    }
    #endregion

    #region Excel导入
    async Task ImportExcelFile()
    {
        var importExcelView = new ImportFromExcelView(new ImportFromExcelViewModel());
        // The dialog's own view model does the import; this method only waits for the dialog to
        // close.
        await importExcelView.ShowDialog<bool>((Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow);
    }

    #endregion

    #region 工程合并
    /// <summary>
    /// 工程合并菜单命令
    /// </summary>
  
    private async Task ProjectMergeAsync()
    {
        //if工程没有保存
        if (DataStorageService.Instance().ProjectInstance?.ProjectService?.Status == ProjectStatus.NOTSAVE)
        {
            // The question is asked only when the target project is NOTSAVE. A null project or
            // service skips it and goes straight to the merge.
            if (await SysMessageBox.Show("合并之前必须保存目标项目。您想现在保存它并继续吗?","询问",SysMessageBoxButtons.YesNo) == SysDialogResult.No)
            {
                return;
            }
            else
            {
                if (DataStorageService.Instance().ProjectMode == ProjectMode.COOPERATED)
                {
                    // A team project is submitted first. Any result other than true (false or
                    // null) falls back to saving locally.
                    if (await CooperatingServiceProxyer.Instance().SubmitTeamProject() != true)
                    {
                        CooperatingServiceProxyer.Instance().SaveToLocal();
                    }
                    MenuEnabledService.Instance().ResetMenuEnabled(MenuAction.OPEN_PROJECT);
                }
                else
                {
                    // A local project is saved with true, and the local config is written.
                    DataStorageService.Instance().SaveProjectData(true);
                    LocalConfiger.Instance().WriteConfig();
                    
                }
                // Both branches end by setting the status to SAVED directly on the project service
                // before the merge starts.
                SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.Status = ProjectStatus.SAVED;
            }
        }
        // With no arguments, the service runs its own selection and merge flow.
        await MergeProjectService.Instance().ProjectMergeAsync();
    }

    private async Task ProjectCompareAsync()
    {
        // The compare service drives the whole flow, including choosing what to compare.
        await CompareProjectService.Instance().CompareProjectsAsync();
    }

    #endregion

    #region 导入文件
    /// <summary>
    /// 导入文件到项目
    /// </summary>
    /// <param name="fileType"></param>
    /// <returns></returns>
    private async Task ImportFile(GARVELIO.MelveRel.CommonClass.ImExportFileType fileType)
    {
        //目标节点选择
        SingleSelectionViewModel svm = new SingleSelectionViewModel();
        // The picker offers package nodes only, without the SysML profile, and hides the filter
        // toggle.
        svm.FilterSchemaIds = new List<string>()
        {
            BaseSchemaId.PACKAGE.ToSchemaId()
        };
        svm.IncludeSysMLProfile = false;
        svm.ApplyFilterVisible = false;
        ProjectTreeSingleSelectionView sView = new ProjectTreeSingleSelectionView(svm);
        sView.Title = "选择挂载节点";
        Window window = sView;
        // The dialog returns the chosen node id; null means the user cancelled.
        string result = await window.ShowDialog<string>((Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow);
        if (result != null)
        {
            // The node id and the file type go to MainViewOperate.ImportFile, which performs the
            // import under that node.
            await GlobalInterfaceController.Instance().MainViewOperate.ImportFile(result, fileType);
        }
    }
    #endregion

    #region 导出工程模板
    private async Task ExportProjectTemplate()
    {
        var model = new ExportToProjectTemplateViewModel();
        var view = new ExportToProjectTemplateView(model);
        // Only a true dialog result starts the export.
        if (await view.ShowDialog<bool>((Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow) ) 
        {
            // Passes the category, template name and save location entered in the dialog to the
            // synchronous overload.
            ExportProjectTemplate(model.CategoryName, model.TemplateName, model.SaveLocation);
        }
    }

    /// <summary>
    /// Writes the open project as the template templateName of category into
    /// savePath/&lt;templateName&gt;.tpzip: descriptor.xml, the icon and the project file.
    /// </summary>
    public void ExportProjectTemplate(string category, string templateName, string savePath)
    {
        {
            // The progress window stays up until the finally block. The whole export runs on the
            // calling thread.
            ProgressService.Instance().Show("导出工程模版", "正在导出模版数据，请稍等...");
            string tempPath = Path.Combine(savePath, templateName);

            // Files are staged under the user's Documents folder, in
            // ExportTemplate\<templateName>. savePath is used only for the final archive.
            tempPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "GARVELIO MelveRel", "ExportTemplate", templateName);   
            // Any staging folder left from an earlier export is removed first, so stale files
            // cannot enter the archive.
            if (Directory.Exists(tempPath))
            {
                DeleteDirectory(tempPath);
            }
            Directory.CreateDirectory(tempPath);

            try
            {
                var descriptor = new TemplateDescriptor();
                try
                {
                    descriptor.Category = category;
                    // A new category gets the next free index: existing indexes 0, 1 and 4 give 5.
                    // With no templates at all, DefaultIfEmpty(-1) gives 0.
                    descriptor.CategoryIndex = ResourceViewCacheService.Instance().ResourceView.TemplateDescriptors.Select(t => t.CategoryIndex).DefaultIfEmpty(-1).Max() + 1;
                    descriptor.TemplateIndex = 0;

                    TemplateDescriptor? categoryItem = ResourceViewCacheService.Instance().ResourceView.TemplateDescriptors.Find(o => o.Category == category);
                    // An existing category keeps its index instead of the new one computed above.
                    if (categoryItem != null)
                    {
                        descriptor.CategoryIndex = categoryItem.CategoryIndex;

                        var lastTemplateDescriptor = ResourceViewCacheService.Instance().ResourceView.TemplateDescriptors.FindLast(o => o.Category == category);
                        if (lastTemplateDescriptor != null)
                        {
                            // The template goes after the last one found in its category: if that
                            // one has TemplateIndex 2, this one gets 3.
                            descriptor.TemplateIndex = lastTemplateDescriptor.TemplateIndex + 1;
                        }
                    }
                    descriptor.Name = templateName;
                    // GetProjectType reduces the project perspective to SysML, UAF or UML.
                    descriptor.Perspective = GetProjectType();
                    // The icon name depends only on the perspective: UAF projects get the UAF
                    // icon, while SysML and UML both get the SysML one.
                    descriptor.Icon = descriptor.Perspective == "UAF" ? "UAF_Project.png" : "SysML_Project.png";
                    descriptor.TemplateKind = 0;

                    // The project file name is taken from the root item's value (else the
                    // project's name), with the project file extension added.
                    descriptor.FilePath = (SingleApp.Instance().CurrentWork.TryGetDataItem(SingleApp.Instance().CurrentWork.ProjectMode.Key, out DataItem project)
                        ? project.Value
                        : SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.ProjectName) + Global.Suffix;

                    // descriptor.xml sits at the root of the staging folder, which is where
                    // ImportProjectTemplate looks for it.
                    string filePath = Path.Combine(tempPath, "descriptor.xml");
                    XmlService.Instance().SerializeToXml(filePath, descriptor, true);
                }
                catch (Exception e)
                {
                    // A failure while writing the descriptor is printed, and the export carries on
                    // without it.
                    Console.WriteLine("保存xml异常:" + e.Message);
                }
                //移动该目录下的图标文件: the icon of an installed template, of the same perspective if there is one
                string iconPath = ResourceViewCacheService.Instance().ResourceView.TemplateDescriptors
                    .OrderBy(t => t.Perspective == descriptor.Perspective ? 0 : 1).FirstOrDefault(t => File.Exists(t.Icon))?.Icon;
                // The ordering above is stable, so descriptors with the same perspective come
                // first in their stored order, and the first one whose icon file exists supplies
                // the image. If none exists, no icon is copied.
                if (iconPath != null)
                {
                    // The copy is stored under descriptor.Icon, the name the descriptor refers to,
                    // whatever the source file was called. An existing file of that name is
                    // overwritten.
                    File.Copy(iconPath, Path.Combine(tempPath, descriptor.Icon), true);
                }

                #region 先进行mdzip压缩
                try
                {
                    // The packed project takes the name in descriptor.FilePath, the same name
                    // written into the descriptor, so the import can rebase it.
                    string modNewPath = Path.Combine(tempPath, descriptor.FilePath ?? "");
                    // The current project instance itself, not a copy, is used here.
                    ProjectInstance copyProject = SingleApp.Instance().CurrentWork.ProjectMode;
                    // The template is packed from the project's own working folder, which stays
                    // where it is, so the open project keeps saving to its own file.
                    string newDir = copyProject.ProjectService.WorkDir;
                    
                    if (!string.IsNullOrEmpty(newDir))
                    {
                        // The .bin file is named after the project key inside the working folder.
                        string prjPath = Path.Combine(newDir, copyProject.ProjectService.Key + ".bin");
                        // An unsaved project is written into its working folder first (validation
                        // results, tree names, then the .bin file), so the archive holds the
                        // current state. A saved project is packed as it already is on disk.
                        if (copyProject.ProjectService?.Status == ProjectStatus.NOTSAVE)
                        {
                            //工作空间工程保存时需要校验两个全局文件
                            GlobalInterfaceController.Instance().ValidationResultOperate.SaveValidationResult();
                            TreeNodeNameCacheService.Instance().SaveTreeNodeName();
                            ProjectExtends.SaveBinProject(copyProject, prjPath);
                        }
                        // An empty WorkDir skips packing, and the template then has no project
                        // file in it.
                        ZipHelper.CompressFileDirectory(newDir, modNewPath);
                    }
                }
                catch (Exception et)
                {
                    Console.WriteLine(et.ToString());
                }
                #endregion mdzip压缩

                if (Directory.Exists(tempPath))
                {
                    // The final archive is <templateName>.tpzip inside savePath; an existing file
                    // of that name is replaced.
                    string zipFilePath = Path.Combine(savePath, templateName + ".tpzip");
                    if (File.Exists(zipFilePath))
                    {
                        File.Delete(zipFilePath);
                    }

                    try
                    {
                        // The archive holds the staging folder's contents without the folder
                        // itself, so descriptor.xml sits at its root. Staging is deleted only
                        // after the zip succeeds.
                        ZipFile.CreateFromDirectory(tempPath, zipFilePath, CompressionLevel.Optimal, false);
                        DeleteDirectory(tempPath);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.ToString());
                    }
                    ProgressService.Instance().Close();
                    // The message is not awaited and is shown whenever the staging folder exists.
                    SysMessageBox.Show("导出工程模版完成！", "提示");
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
                ProgressService.Instance().Close();
            }
            finally
            {
                // Closing progress again is harmless, because the earlier paths have already
                // closed it.
                ProgressService.Instance().Close();
            }
        }
    }

    /// <summary>
    /// Maps the project perspective to the template perspective string. SysML, USABILITY and
    /// MILSYSHARDWARE give "SysML"; UAF, ACQUISITION, OPERATIONAL and CAPABILITY give "UAF"; every
    /// other perspective gives "UML".
    /// </summary>
    private string GetProjectType()
    {
        string projectType = "SysML";
        ProjectPerspective projectPerspective = SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.ProjectPerspective;
        if (projectPerspective == ProjectPerspective.SysML || projectPerspective == ProjectPerspective.USABILITY || projectPerspective == ProjectPerspective.MILSYSHARDWARE)
        {
            projectType = "SysML";
        }
        else if (projectPerspective == ProjectPerspective.UAF || projectPerspective == ProjectPerspective.ACQUISITION || projectPerspective == ProjectPerspective.OPERATIONAL || projectPerspective == ProjectPerspective.CAPABILITY)
        {
            projectType = "UAF";
        }
        else
        {
            projectType = "UML";
        }
        return projectType;
    }
    #endregion

    #region 导入工程模板
    /// <summary>
    /// Imports a .tpzip template by extracting it into the templates folder (Data/Templates/&lt;archive
    /// name&gt; beside the program) and registering its descriptor. A template whose category and name
    /// are both already registered is not added again, but completion is still reported.
    /// </summary>
    private async Task ImportProjectTemplate()
    {
        // The file dialog comes from IFileOperateService. Its filter string pairs a description
        // with the *.tpzip pattern.
        var service = DataService.CommonServiceProvider.GetService<IFileOperateService>();

        string templateFilePath =await service.OpenFileAsync("打开", "工程模版文件|*.tpzip");

        // A null or empty path, meaning the dialog was cancelled, ends the import.
        if (string.IsNullOrEmpty(templateFilePath))
        {
            return;
        }
        await ImportProjectTemplate(templateFilePath);
    }

    /// <summary>
    /// Extracts the template archive into the templates folder and registers it for 新建.
    /// </summary>
    public async Task ImportProjectTemplate(string templateFilePath)
    {
        try
        {
            string zipFilePath = templateFilePath; // tpzip文件路径
            // The target folder is named after the archive: importing X.tpzip extracts into
            // TemplatesDirectory\X.
            string templatename = Path.GetFileNameWithoutExtension(zipFilePath);
            string extractPath = Path.Combine(ResourceViewCacheService.TemplatesDirectory, templatename); // 解压缩目录路径

            // 检查解压缩目录是否存在，如果不存在则创建
            if (!Directory.Exists(extractPath))
            {
                Directory.CreateDirectory(extractPath);
            }

            // ExtractToDirectory without an overwrite flag throws if a file it would write already
            // exists. Importing an archive with the same name a second time therefore ends in the
            // catch below.
            if (Directory.Exists(extractPath))
            {
                // 解压缩文件
                ZipFile.ExtractToDirectory(zipFilePath, extractPath);
                // 获取目录
                DirectoryInfo root = new DirectoryInfo(extractPath);
                // Only the top level of the extracted folder is searched for descriptor.xml.
                // Without it nothing is registered and no message is shown.
                FileInfo[] fileInfo = root.GetFiles("descriptor.xml");

                if (fileInfo.Length > 0)
                {
                    ProgressService.Instance().Close();
                    ProgressService.Instance().Show("正在导入工程模板...", "");
                    string filePath = fileInfo[0].FullName;

                    // Deserialization can yield null, which the check below treats like a
                    // duplicate.
                    TemplateDescriptor? template = GARVELIO.MelveRel.DataService.XmlService.Instance().DeserializeFromXml<TemplateDescriptor>(filePath);

                    if (template != null && ResourceViewCacheService.Instance().ResourceView.TemplateDescriptors.Find(x => x.Category == template.Category && x.Name == template.Name) == null)
                    {
                        if (!string.IsNullOrEmpty(template.FilePath))
                        {
                            // Stored names are relative to the archive root and become absolute
                            // under the extraction folder, so a FilePath of P.ext becomes
                            // <extractPath>\P.ext. An empty FilePath is left unchanged.
                            template.FilePath = Path.Combine(extractPath, template.FilePath);
                        }
                        // The icon name is rebased the same way, without an emptiness check.
                        template.Icon = Path.Combine(extractPath, template.Icon);

                        // The descriptor list is changed in memory; nothing in this method writes
                        // it to disk.
                        ResourceViewCacheService.Instance().ResourceView.TemplateDescriptors.Add(template);
                    }

                    ProgressService.Instance().Close();
                    await SysMessageBox.Show("导入工程模版完成！", "提示");
                }
            }
        }
        catch (Exception ex)
        {
            // 处理异常
            ProgressService.Instance().Close();
            // Any failure closes progress and prints only the message; the extracted files stay
            // where they are.
            Console.WriteLine(ex.Message);
        }
    }
    /// <summary>
    /// 删除文件夹及其子文件夹
    /// </summary>
    /// <param name="targetDir"></param>
    private void DeleteDirectory(string targetDir)
    {
        // Depth first: the files at this level, then each subfolder recursively, then the
        // now-empty folder itself.
        string[] files = Directory.GetFiles(targetDir);
        string[] dirs = Directory.GetDirectories(targetDir);

        foreach (string file in files)
        {
            // Attributes are reset to Normal first, because File.Delete throws on read-only files.
            File.SetAttributes(file, FileAttributes.Normal);
            File.Delete(file);
        }

        foreach (string dir in dirs)
        {
            DeleteDirectory(dir);
        }

        // The non-recursive delete works because the loops above have emptied the folder.
        Directory.Delete(targetDir, false);
    }
    #endregion

    #region ExportHtml
    private async Task ExportHtml()
    {
        var helpVM = new ExportToHtmlViewModel();
        var view = new ExportToHtmlView(helpVM);
        // The dialog's view model performs the export; the bool result is only awaited.
        await view.ShowDialog<bool>(Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop ? desktop.MainWindow : null);
    }

    /// <summary>
    /// 导出Modelica文件: the block picked in the model tree, then the option and the .mo path of ExportModelicaView.
    /// </summary>
    private async Task ExportModelica()
    {
        var owner = (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
        // The picker shows items of the Block schema only, and its title is set in the
        // initializer.
        var dialog = new ProjectTreeSingleSelectionView(new SingleSelectionViewModel { FilterSchemaIds = new List<string> { "Block".ToSchemaId() } }) { Title = "选择模块" };
        var id = await dialog.ShowDialog<string>(owner);
        // Cancelling, an empty id, or an id no longer found in the model ends the command.
        if (string.IsNullOrEmpty(id) || !SingleApp.Instance().CurrentWork.TryGetDataItem(id, out var block))
        {
            return;
        }
        // The block's Value pre-fills the model name. The export then uses whatever path and
        // export type are left in the dialog.
        var model = new ExportModelicaViewModel { ModelName = block.Value };
        if (await new ExportModelicaView { ViewModel = model }.ShowDialog<bool>(owner))
        {
            // The export call is synchronous, and the notice follows once it returns.
            ModelicaExportService.Instance.ExportModelica(block, model.PrjPath, model.ExportType);
            NotificationService.Instance().Show(NotificationType.Success, "导出Modelica文件完成！");
        }
    }
    #endregion

    #region 云协同
    private async Task Coop_ConnectServer()
    {
        // InitService hands the proxy the CooperationProxy instance on every connect, and Login
        // then runs against it.
        CooperatingServiceProxyer.Instance().InitService(CooperationProxy.GetInstance());
        bool result = await CooperatingServiceProxyer.Instance().Login();
        if (result)
        {
            // Only a successful login moves the menus to the signed-in, no-project state.
            MenuEnabledService.Instance().ResetMenuEnabled(MenuAction.NOT_OPEN_PROJECT);
        }
    }

    private async Task Coop_CreateTeamProject()
    {
        try
        {
            // The entry is disabled under both its caption and its control name while
            // CreateTeamProject runs. finally re-enables both, even after an exception.
            GlobalInterfaceController.Instance().MenuViewOperate.SetButtonState("新建团队工程", false);
            GlobalInterfaceController.Instance().MenuViewOperate.SetButtonState("btnCreateTeamProject", false);
            await GlobalInterfaceController.Instance().MainFuncOperate.CreateTeamProject();
        }
        finally
        {
            GlobalInterfaceController.Instance().MenuViewOperate.SetButtonState("新建团队工程", true);
            GlobalInterfaceController.Instance().MenuViewOperate.SetButtonState("btnCreateTeamProject", true);
        }
    }

    private async Task Coop_OpenTeamProject()
    {
        try
        {
            // Same disable-and-restore pattern around OpenTeamProject.
            GlobalInterfaceController.Instance().MenuViewOperate.SetButtonState("打开团队工程", false);
            GlobalInterfaceController.Instance().MenuViewOperate.SetButtonState("btnOpenTeamProject", false);
            await GlobalInterfaceController.Instance().MainFuncOperate.OpenTeamProject();
        }
        finally
        {
            GlobalInterfaceController.Instance().MenuViewOperate.SetButtonState("打开团队工程", true);
            GlobalInterfaceController.Instance().MenuViewOperate.SetButtonState("btnOpenTeamProject", true);
        }
    }

    private async Task Coop_TransferToTeamProject()
    {
        try
        {
            GlobalInterfaceController.Instance().MenuViewOperate.SetButtonState("转为团队工程", false);
            GlobalInterfaceController.Instance().MenuViewOperate.SetButtonState("btnTransferToTeamProject", false);
            // Model events are paused before the permission check. The early return still runs
            // finally, which resumes events and re-enables the buttons.
            SingleApp.PauseEventTrigger();

            if (!CooperatingServiceProxyer.Instance().IsAllowCreateProject)
            {
                SysMessageBox.Show("当前用户不具有该权限", "提示");
                return;
            }
            // The form is pre-filled with the local project's name and perspective. A null
            // instance means the user backed out, and nothing changes.
            ProjectInstance? instance = await CooperatingServiceProxyer.Instance().OpenTransferToTeamProjectForm(
                 DataStorageService.Instance().ProjectInstance.ProjectService.ProjectName,
                 DataStorageService.Instance().ProjectInstance.ProjectService.ProjectPerspective
                );
            if(instance != null)
            {
                // The local archive path is read before CloseProject closes the local project.
                // TransferToTeamProject then receives that path.
                string path = DataStorageService.Instance().ModzipPath;
                await GlobalInterfaceController.Instance().MainFuncOperate.CloseProject(true, true);

                if(await CooperatingServiceProxyer.Instance().TransferToTeamProject(instance, path))
                {
                    //成功
                    SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.Status = ProjectStatus.SAVED;
                    // After a successful transfer the project counts as saved, the tree and
                    // bindings reload, and the menus enter the open-but-not-submitted team state.
                    ProductTreeServiceProxyer.Instance().LoadTreeData(new List<MTreeNodeEntity>());
                    GlobalInterfaceController.Instance().MainViewOperate.ResetBinding(true);
                    MenuEnabledService.Instance().ResetMenuEnabled(MenuAction.OPEN_COOPNOSUBMIT);
                    //锁定工程
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem( SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.Key, out DataItem project))
                    {
                        // Lock is then called with the project's root item, if that item resolves.
                        await CooperatingServiceProxyer.Instance().Lock(project);
                    }
                }
            }
        }
        finally
        {
            SingleApp.ContinueEventTrigger();
            GlobalInterfaceController.Instance().MenuViewOperate.SetButtonState("转为团队工程", true);
            GlobalInterfaceController.Instance().MenuViewOperate.SetButtonState("btnTransferToTeamProject", true);
        }
    }

    private async void Coop_SubmitProject()
    {
        try
        {
            GlobalInterfaceController.Instance().MenuViewOperate.SetButtonState("提交工程", false);
            GlobalInterfaceController.Instance().MenuViewOperate.SetButtonState("btnSubmitProject", false);
            SingleApp.PauseEventTrigger();
            // SubmitTeamProject returns a nullable bool. Only true shows the success notice; false
            // and null pass silently here.
            bool? result = await CooperatingServiceProxyer.Instance().SubmitTeamProject();

            if (result == true)
            {
                NotificationService.Instance().Show(NotificationType.Success, "提交成功！");
            }
        }
        finally
        {
            SingleApp.ContinueEventTrigger();
            GlobalInterfaceController.Instance().MenuViewOperate.SetButtonState("提交工程", true);
            GlobalInterfaceController.Instance().MenuViewOperate.SetButtonState("btnSubmitProject", true);
        }
    }

    private async void Coop_AdminConfig()
    {
        await CooperatingServiceProxyer.Instance().ServerConfig();
    }

    private async void Coop_LogOff()
    {
        // For a team project, the project is closed first, and Quit runs only if closing succeeds.
        // The menus drop to NOT_SETUP only when Quit succeeds.
        if(DataStorageService.Instance().ProjectMode == ProjectMode.COOPERATED)
        {
            if (await GlobalInterfaceController.Instance().MainFuncOperate.CloseProject(true, true))
            {
                if (await CooperatingServiceProxyer.Instance().Quit())
                {
                    MenuEnabledService.Instance().ResetMenuEnabled(MenuAction.NOT_SETUP);
                }
            }
        }
        else
        {
            if (await CooperatingServiceProxyer.Instance().Quit())
            {
                MenuEnabledService.Instance().ResetMenuEnabled(MenuAction.NOT_SETUP);
            }
        }
        // The log-off popup is hidden on every path, including a refused close or a failed quit.
        GlobalInterfaceController.Instance().MenuViewOperate.HidePopup("btnLogOff");
    }

    private void Cooperation_ProjectBranch()
    {
        // With no project open, both values are null and are passed on as they are.
        string projectId = DataStorageService.Instance().ProjectInstance?.ProjectService.Key;
        string projectName = DataStorageService.Instance().ProjectInstance?.ProjectService?.ProjectName;
        CooperatingServiceProxyer.Instance().EditBranches(projectId, projectName);
    }

    /// <summary>
    /// Runs only for a cooperated project. After a successful update from the server, the tree is
    /// cleared and reloaded under a loading indicator, with the team projects it uses hung again.
    /// </summary>
    private async void Cooperation_UpdateTeamProject()
    {
        if (DataStorageService.Instance().ProjectMode != ProjectMode.COOPERATED)
        {
            return;
        }
        try
        {
            GlobalInterfaceController.Instance().MenuViewOperate.SetButtonState("更新工程", false);
            GlobalInterfaceController.Instance().MenuViewOperate.SetButtonState("btnUpdateTeamProject", false);
            // Events stay paused through the server update and the reload, and resume in finally.
            SingleApp.PauseEventTrigger();
            if (await CooperatingServiceProxyer.Instance().UpdateTeamProject())
            {
                // The loading window runs its task on a worker thread; the tree is changed on the UI thread.
                await ProgressService.Instance().RunWithLoadingAsync("正在加载工程数据,请稍等...", () => global::Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
                {
                    // GetTask turns the dispatcher operation into a Task that RunWithLoadingAsync
                    // awaits, so the loading window stays up until this tree work on the UI thread
                    // has finished.
                    ProductTreeServiceProxyer.Instance().ClearTreeNode();
                    ProductTreeServiceProxyer.Instance().LoadTreeData(new List<MTreeNodeEntity>());
                    // The team projects it uses, attached again on loading, hang in the tree as 打开团队工程 hangs them.
                    ProductTreeServiceProxyer.Instance().UseTeamProject(SingleApp.Instance().CurrentWork.ProjectMode.ReferencedProject.ToArray());
                }).GetTask());
            }
        }
        finally
        {
            SingleApp.ContinueEventTrigger();
            GlobalInterfaceController.Instance().MenuViewOperate.SetButtonState("更新工程", true);
            GlobalInterfaceController.Instance().MenuViewOperate.SetButtonState("btnUpdateTeamProject", true);
        }
    }

    private async void Cooperation_UnLockTeamProject()
    {
        try
        {
            GlobalInterfaceController.Instance().MenuViewOperate.SetButtonState("解锁工程", false);
            GlobalInterfaceController.Instance().MenuViewOperate.SetButtonState("btnUnLockTeamProject", false);
            SingleApp.PauseEventTrigger();
            // After a successful unlock the tree is rebuilt and the bindings reset; open views are
            // closed last.
            if(await CooperatingServiceProxyer.Instance().UnLockTeamProject())
            {
                ProductTreeServiceProxyer.Instance().ClearTreeNode();
                ProductTreeServiceProxyer.Instance().LoadTreeData(new List<MTreeNodeEntity>());
                GlobalInterfaceController.Instance().MainViewOperate.ResetBinding(true);
                GlobalInterfaceController.Instance().MainViewOperate.CloseAllView();
            }
        }
        finally
        {
            SingleApp.ContinueEventTrigger();
            GlobalInterfaceController.Instance().MenuViewOperate.SetButtonState("解锁工程", true);
            GlobalInterfaceController.Instance().MenuViewOperate.SetButtonState("btnUnLockTeamProject", true);
        }
    }

    private async void Cooperation_ModelBrowse()
    {
        ModelBrowseView modelBrowseView = new ModelBrowseView();
        ModelBrowseViewModel model = new ModelBrowseViewModel();
        modelBrowseView.DataContext = model;

        // The bool result is awaited only so the method resumes after the dialog closes.
        await modelBrowseView.ShowDialog<bool>((Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow);
    }

    private async void Cooperation_HistoricalTracing()
    {
        GlobalInterfaceController.Instance().MainFuncOperate.HistoricalTracing();
    }

    private void Cooperation_DataAnalysis()
    {
    }

    private async void Cooperation_BranchCompare()
    {
        string projectId = DataStorageService.Instance().ProjectInstance?.ProjectService.Key;
        string projectName = DataStorageService.Instance().ProjectInstance?.ProjectService?.ProjectName;
        // BranchCompare returns the project instance to compare with, or null when nothing is
        // chosen, which ends the method.
        ProjectInstance instance = await CooperatingServiceProxyer.Instance().BranchCompare(projectId, projectName);

        if (instance == null)
        {
            return;
        }

        // The compare service receives that instance and true.
        await CompareProjectService.Instance().CompareProjectsAsync(instance, true);
    }

    private async void Cooperation_UseTeamProject()
    {
        // Item1 of the picker result is the chosen project path; an empty value means nothing was
        // picked.
        Tuple<string, bool> tupleVlue =await CooperatingServiceProxyer.Instance().OpenTeamProjectTree(false);
        if (!string.IsNullOrEmpty(tupleVlue.Item1))
        {
           

            // The existing references are read from the server, and a null answer is treated as an
            // empty list.
            var list = await CooperatingServiceProxyer.Instance().FindProjectReferFiles(DataStorageService.Instance().ProjectInstance.ProjectService.Key);
            if (list == null)
            {
                list = new List<CooperationProjectReferFileModel>();
            }
            // A non-preset reference with the same full path counts as already used, and the
            // choice is refused with a warning.
            if(list.Exists(o => !o.IsPreset && o.FullPath== tupleVlue.Item1))
            {
               await SysMessageBox.Show("该工程已经引入，请重新选择。", "提示",SysMessageBoxButtons.OK, SysMessageBoxIcon.Warning);
                return;
            }
            string fName = Path.GetFileName(tupleVlue.Item1);
            // Events are paused only while the project instance is fetched.
            SingleApp.PauseEventTrigger();
            ProjectInstance ins = await CooperatingServiceProxyer.Instance().GetProjectInstance(tupleVlue.Item1);
            SingleApp.ContinueEventTrigger();
            
            // CollectUsedProjects reports whether the project can be used (Item1) and which
            // projects to hang in the tree (Item2). A false Item1 ends the method with a warning
            // naming the project.
            var result =await TreeListDataCacheService.Instance().CollectUsedProjects(ins);
            if (!result.Item1)
            {
                await SysMessageBox.Show($"工程“{ins.ProjectService.ProjectName }”不存在共享包或者已经使用了该工程的其他版本，请重新选取！", "提示", SysMessageBoxButtons.OK, SysMessageBoxIcon.Warning);
                return;
            }

            // The reference stores the project key as both Key and FullPath, and is marked
            // non-preset.
            ReferenceFile r = new ReferenceFile
            {
                Key = ins.ProjectService.Key,
                Caption = ins.ProjectService.ProjectName,
                FullPath = ins.ProjectService.Key,
                IsPreset = false
            };
            if (r != null)
            {
                // The server record gets a new GUID id, the current project's key as ProjectId,
                // and IsCooperate set to true.
                CooperationProjectReferFileModel model = new CooperationProjectReferFileModel()
                {
                    Id = Guid.NewGuid().ToString(),
                    ProjectId = DataStorageService.Instance().ProjectInstance.ProjectService.Key,
                    Key = r.Key,
                    Caption = r.Caption,
                    FullPath = r.FullPath,
                    RefPath = r.RefPath,
                    IsPreset = r.IsPreset,
                    IsCooperate = true,
                };
                await CooperatingServiceProxyer.Instance().CreateProjectReferFile(model);
            }

            // The collected projects are attached to the tree after the server record has been
            // created.
            ProductTreeServiceProxyer.Instance().UseTeamProject(result.Item2.ToArray());
        }
        
    }

    private async Task Cooperation_BranchMerge()
    {
        string projectId = DataStorageService.Instance().ProjectInstance?.Key;
        string projectName = DataStorageService.Instance().ProjectInstance?.ProjectService?.ProjectName;

        // BranchMerge returns the pair to merge, or null when the user backs out. Item1 and Item2
        // go to ProjectMergeAsync together with false and true.
        var compareResult = await CooperatingServiceProxyer.Instance().BranchMerge(projectId, projectName);

        if (compareResult != null)
        {
            await MergeProjectService.Instance().ProjectMergeAsync(compareResult.Item1, compareResult.Item2, false, true);
        }
    }

    private async Task<bool> Cooperation_DeleteTeamProject()
    {
        // A successful delete tears down the workspace: views, error bar, bindings, tree, current
        // work and the stored instance. The menus then return to the open-project state.
        if (await CooperatingServiceProxyer.Instance().DeleteTeamProject())
        {
            GlobalInterfaceController.Instance().MainViewOperate.CloseAllView();
            GlobalInterfaceController.Instance().BottomMenuOperate.RefreshError("");
            GlobalInterfaceController.Instance().MainViewOperate.ResetBinding(false);
            ProductTreeServiceProxyer.Instance().ClearTreeNode();
            SingleApp.Instance().CurrentWork.ChangeProject(null);
            DataStorageService.Instance().SetProjectInstance(null);
            MenuEnabledService.Instance().ResetMenuEnabled(MenuAction.OPEN_PROJECT);
        }
        // The result reports whether no project instance remains, not the delete outcome. With no
        // project open it is true even when DeleteTeamProject returned false.
        return ( DataStorageService.Instance().ProjectInstance==null) ;
     }

    private async Task<bool> Cooperation_SaveLocal()
    {
        // Prompts only for an open team project with unsaved changes. In every case, including
        // either answer, the result is true.
        if (DataStorageService.Instance().ProjectInstance != null 
            && DataStorageService.Instance().ProjectInstance.ProjectService.Status == ProjectStatus.NOTSAVE
            && DataStorageService.Instance().ProjectMode == ProjectMode.COOPERATED
            )
        {
            SysDialogResult result = await SysMessageBox.Show("请确定是否将未提交的数据保存至本地？", "提示", SysMessageBoxButtons.YesNo);
            if (SysDialogResult.Yes == result)
            {
                CooperatingServiceProxyer.Instance().SaveToLocal();
            }
        }
        return true;
    }

    private async Task Coop_AuthorityConfig()
    {
        await CooperatingServiceProxyer.Instance().PermissionSetting();
    }
    #endregion

    #region  快捷键
    private void ShowShortcutPage()
    {
        var view = new EditKeyBindingsWindow();
        view.ShowDialog((Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow);
    }
    #endregion


    #region  仿真

    /// <summary>
    ///  编译仿真
    /// </summary>
    /// <returns></returns>
    private async Task Simulation_CompileSimulation()
    {
        // With no project open there is nothing to pick from, so the command ends.
        if (DataStorageService.Instance().ProjectInstance == null) 
        {
            return;
        }
        try
        {
            // The picker's schema filter: classes, activities, state machines, interactions,
            // instance specifications, and the customized SimulationConfig schema.
            List<string> schemaIds = new List<string>()
            {
                BaseSchemaId.CLASS.ToSchemaId(),
                BaseSchemaId.ACTIVITY.ToSchemaId(),
                BaseSchemaId.STATE_MACHINE.ToSchemaId(),
                BaseSchemaId.INTERACTION.ToSchemaId(),
                BaseSchemaId.INSTANCE_SPECIFICATION.ToSchemaId(),
                CustomizationExtend.ToSchemaId("SimulationConfig")
            };

            //目标节点选择
            SingleSelectionViewModel svm = new SingleSelectionViewModel();
            svm.FilterSchemaIds = schemaIds;
            svm.IncludeSysMLProfile = false;
            svm.IncludeUnspecified = false;
            ProjectTreeSingleSelectionView sView = new ProjectTreeSingleSelectionView(svm);
            
            sView.Title = "选择仿真模型";
            Window window = sView;
            string result = await window.ShowDialog<string>((Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow);
            if (result != null)
            {
                if (SingleApp.Instance().CurrentWork.TryGetDataItem( result, out DataItem targetItem))
                {
                    // An unsaved project is saved and marked SAVED before the simulation area
                    // opens.
                    if (SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.Status == ProjectStatus.NOTSAVE)
                    {
                        DataStorageService.Instance().SaveProjectData(true);
                        GlobalInterfaceController.Instance().MainViewOperate.SetProjectStatus(ProjectStatus.SAVED);
                    }
                    // Events are paused while the area opens and the init handler runs.
                    SingleApp.PauseEventTrigger();
                    GlobalInterfaceController.Instance().MainViewOperate.ShowOperateArea(OperateAreaType.SimulationArea);
                    // SimulationInitHandel may be unset, in which case the area opens without
                    // being initialized. The chosen item is passed with a null second argument.
                    SimulationDiagramService.Instance.SimulationInitHandel?.Invoke(targetItem, null);
                    SingleApp.ContinueEventTrigger();
                }
            }
        }
        catch (Exception e)
        {
            Console.WriteLine("Simulation_CompileSimulation()异常:" + e.Message);
        }
    }

    /// <summary>
    /// 仿真配置命令
    /// </summary>
    /// <returns></returns>
    private async void Simulaton_SimulationConfigDiagram()
    {
        try
        {
            List<string> schemaIds = new List<string>()
            {
                BaseSchemaId.PACKAGE.ToSchemaId()
            };

            //目标节点选择
            SingleSelectionViewModel svm = new SingleSelectionViewModel();
            svm.FilterSchemaIds = schemaIds;
            svm.IncludeSysMLProfile = false;
            svm.IncludeUnspecified = false;
            // Configured the same way as the picker in Simulation_UIDiagram, including PropertyKey
            // "CreateNew".
            svm.PropertyKey = "CreateNew";
            ProjectTreeSingleSelectionView sView = new ProjectTreeSingleSelectionView(svm);
            sView.Title = "选择挂载位置";
            Window window = sView;
            string result = await window.ShowDialog<string>((Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow);
            if (result != null)
            {
                // Creation runs inside a transaction command set named for this diagram kind.
                WholeCommandService.Instance().BeginTransactionCommandSet("创建仿真配置图");
                // The creation service is looked up by a fixed key, and CreateNew receives the
                // chosen package id.
                DataCreationService.GetService<IDiagramingDataCreation>("779b26a0-b399-4a12-b147-cf56ed74bec9").CreateNew(result);
                WholeCommandService.Instance().EndTransactionCommandSet();
            }
        }
        catch (Exception e)
        {
            Console.WriteLine("Simulaton_SimulationConfigDiagram()异常:" + e.Message);
        }
    }
    private async void Simulation_UIDiagram()
    {
        try
        {
            List<string> schemaIds = new List<string>()
            {
                BaseSchemaId.PACKAGE.ToSchemaId()
            };

            //目标节点选择
            SingleSelectionViewModel svm = new SingleSelectionViewModel();
            svm.FilterSchemaIds = schemaIds;
            svm.IncludeSysMLProfile = false;
            svm.IncludeUnspecified = false;
            svm.PropertyKey = "CreateNew";
            ProjectTreeSingleSelectionView sView = new ProjectTreeSingleSelectionView(svm);
            sView.Title = "选择挂载位置";
            Window window = sView;
            string result = await window.ShowDialog<string>((Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow);
            if (result != null)
            {
                // Same flow as the simulation configuration diagram, with its own transaction
                // name.
                WholeCommandService.Instance().BeginTransactionCommandSet("创建图形面板图");
                // A different fixed key selects the creation service for this diagram kind.
                DataCreationService.GetService<IDiagramingDataCreation>("1daba5e8-e793-4de3-853c-5bcdd199e7dd").CreateNew(result);
                WholeCommandService.Instance().EndTransactionCommandSet();
            }
        }
        catch (Exception e)
        {
            Console.WriteLine("Simulation_UIDiagram()异常:" + e.Message);
        }
    }
    /// <summary>
    /// 打开仿真平台
    /// </summary>
    private void StarPlatForm()
    {
        // 获取当前应用程序的根目录
        string currentDirectory = System.AppDomain.CurrentDomain.BaseDirectory;
        // The executable is looked up in a Platform folder beside the application's base folder.
        // For a base directory ...\App\bin\, the path becomes ...\App\Platform\ followed by the
        // executable name.
        string filePath = Path.Combine(GetParentDirectory(currentDirectory, 1), "Platform\\GARVELIO.Platform.exe");

        string workingFolder = Path.GetDirectoryName(filePath); // 获取文件所在的文件夹

        // The working directory is set to the executable's folder, so relative paths in the
        // started process resolve from there rather than from this application's folder.
        ProcessStartInfo startInfo = new ProcessStartInfo
        {
            FileName = filePath,
            WorkingDirectory = workingFolder // 设置起始文件夹为文件所在的文件夹
        };

        // The process is started and left running; no handle is kept.
        System.Diagnostics.Process.Start(startInfo);
    }
    /// <summary>
    /// 获取上级目录
    /// </summary>
    /// <param name="path"></param>
    /// <param name="levelsUp"></param>
    /// <returns></returns>
    private string GetParentDirectory(string path, int levelsUp)
    {
        // DirectoryInfo turns the string into a full path before the walk starts.
        DirectoryInfo directoryInfo = new DirectoryInfo(path);
        // Each step moves to Parent. Stepping past the root yields null, and the method then
        // returns an empty string; with levelsUp 0 the full path itself is returned.
        for (int i = 0; i < levelsUp; i++)
        {
            directoryInfo = directoryInfo?.Parent;
            if (directoryInfo == null)
            {
                break;
            }
        }
        return directoryInfo?.FullName ?? string.Empty;
    }
    #endregion

    #region 增加询问保存询问框
    private async Task<MessageBoxResult> AskBeforeSaveAs()
    {
        // There is nothing to ask unless the project is NOTSAVE. Otherwise the result is None,
        // which SaveAsProject treats as a go-ahead.
        if (DataStorageService.Instance().ProjectInstance?.ProjectService?.Status == ProjectStatus.NOTSAVE)
        {
            // The wording depends on whether the project is a team or local project, and the
            // answer is three-way.
            var res = await MessageBox.ShowAsync(DataStorageService.Instance().ProjectMode == ProjectMode.COOPERATED ? "当前团队工程数据有变更，请确认是否保存？" : "请确认是否保存当前工程？", "询问", MessageBoxIcon.Question, MessageBoxButton.YesNoCancel);
            switch (res)
            {
                case MessageBoxResult.Yes:
                    if (DataStorageService.Instance().ProjectMode == ProjectMode.COOPERATED)
                    {

                        // A team project is submitted. A false result offers a local save; true
                        // returns Cancel, so Save As stops after the submit; null falls through to
                        // the menu reset and the Yes path.
                        bool? r = await CooperatingServiceProxyer.Instance().SubmitTeamProject();
                        if (r == false)
                        {
                            var result = await SysMessageBox.Show("服务连接异常提交失败,是否保存在本地?", "询问",SysMessageBoxButtons.YesNo, SysMessageBoxIcon.Question);
                            if (SysDialogResult.Yes == result)
                            {
                                CooperatingServiceProxyer.Instance().SaveToLocal();
                            }
                        }
                        else if (r == true)
                        {
                            return MessageBoxResult.Cancel;
                        }
                        MenuEnabledService.Instance().ResetMenuEnabled(MenuAction.OPEN_PROJECT);
                    }
                    else
                    {
                        DataStorageService.Instance().SaveProjectData(true);
                        LocalConfiger.Instance().WriteConfig();                        
                    }
                    // Reached by local saves and by submits that returned false or null: the
                    // project is marked SAVED and Yes is returned.
                    GlobalInterfaceController.Instance().MainViewOperate.SetProjectStatus(ProjectStatus.SAVED);

                    return MessageBoxResult.Yes;
                       
                case MessageBoxResult.No:
                    // Answering No saves nothing into the project. A team project stores a local
                    // copy, releases permission and resets the menus; a local project only writes
                    // the local config.
                    if (DataStorageService.Instance().ProjectMode == ProjectMode.COOPERATED)
                    {                        
                        CooperatingServiceProxyer.Instance().SaveToLocal();
                        CooperatingServiceProxyer.Instance().ReleasePermission();
                        MenuEnabledService.Instance().ResetMenuEnabled(MenuAction.OPEN_PROJECT);
                    }
                    else
                    {
                        LocalConfiger.Instance().WriteConfig();
                    }
                    return MessageBoxResult.No;
                   
                case MessageBoxResult.Cancel:
                    return MessageBoxResult.Cancel;             
                    
                // Any other answer falls through to None.
                default:
                    break;
            }
        }
        return MessageBoxResult.None;
    }
    #endregion

    #region  打开工程相关
    /// <summary>
    /// Rebuilt on every read through GetSource, so the bound list changes only when
    /// RefreshListDataSource raises PropertyChanged for it.
    /// </summary>
    public ObservableCollection<SwitchNode> ListDataSource => GetSource();

    /// <summary>
    /// 工程切换 opens: the bound list is read again, with the projects open now.
    /// </summary>
    public void RefreshListDataSource() => this.RaisePropertyChanged(nameof(ListDataSource));

    private SwitchNode _selectedEntity;

    /// <summary>
    /// The setter raises no change notification. It stores the entry and switches projects
    /// immediately.
    /// </summary>
    public SwitchNode SelectedEntity
    {
        get { return _selectedEntity; }
        set
        {
            _selectedEntity = value;
            OnFocusedNodeChanged(value);         
        }
    }

    protected void OnFocusedNodeChanged(SwitchNode entity)
    {        
        // A null entry, such as a cleared selection, does nothing; neither does choosing the
        // project that is already active.
        if (entity == null)
        {
            return;
        }
         
        var id = entity.Id;
        if (SwitchProjectsService.Instance().ProjectKey == id)
        {
            return; 
        }
        // The switch runs in this order: record the outgoing diagrams and project, activate the
        // new key, close the current project data, then clear the simulation state and close its
        // area.
        ProgressService.Instance().Show("打开工程", "正在加载工程数据...");
        RecordOpenIds();

        SwitchProjectsService.Instance().RecordProject();       
        SwitchProjectsService.Instance().ActivatedProject(id);
        // CloseProject(false) releases the outgoing project's data before ChangeProject loads the
        // newly activated key.
        DataStorageService.Instance().CloseProject(false);
        SimulationDiagramService.Instance.ClearSimulationInfo?.Invoke();
        SimulationDiagramService.Instance.ClearAnimationCache();
        GlobalInterfaceController.Instance().MainViewOperate.CloseOperateArea(OperateAreaType.SimulationArea);
        // When ChangeProject succeeds, the project is set to LOCAL mode and the tree, views and
        // validation results are rebuilt. If it fails these are skipped, but the steps below still
        // run.
        if (DataStorageService.Instance().ChangeProject())
        {
            DataStorageService.Instance().ResetProjectMode(ProjectMode.LOCAL);
            ProductTreeServiceProxyer.Instance().ClearTreeNode();
            GlobalInterfaceController.Instance().MainViewOperate.CloseAllView();
            ProductTreeServiceProxyer.Instance().SwitchProjectLoadTreeData(new List<MTreeNodeEntity>());
            GlobalInterfaceController.Instance().ValidationResultOperate.InitDataSource();
        }

        // WholeCommandService is disposed on every switch, whether or not ChangeProject succeeded.
        WholeCommandService.Instance().Dispose();
        ProgressService.Instance().Close();
        // The diagrams recorded for the now-active project are reopened before the bindings reset.
        GlobalInterfaceController.Instance().MainViewOperate.OpenRecordDiagrams();
        GlobalInterfaceController.Instance().MainViewOperate.ResetBinding(true);
    }

    private ObservableCollection<SwitchNode> GetSource()
    {
        ObservableCollection<SwitchNode> ob = new ObservableCollection<SwitchNode>();
        // No dictionary yields an empty list rather than null.
        if (SwitchProjectsService.Instance().DictionaryProjects == null)
        {
            return ob;
        }
        foreach (KeyValuePair<string, SwitchProjectsEntity> item in SwitchProjectsService.Instance().DictionaryProjects)
        {
            var check = false;
            Bitmap image = null;
            // Only the active project gets Checked and the tick bitmap, which is loaded anew from
            // a path relative to the working directory on every rebuild.
            if (item.Key == SwitchProjectsService.Instance().ProjectKey)
            {

                check = true;
                image = new Bitmap("Images/Assets/打钩.png");
            }
            // Entries follow the dictionary's enumeration order, with the project key as Id and
            // the caption as Name.
            ob.Add(new SwitchNode
            {
                Id = item.Key,
                Image = image,
                Name = item.Value.Caption,
                Checked = check,
            });
        }
        return ob;
    }

    /// <summary>
    ///  查看用户打开的视图id，并记录
    /// </summary>
    private void RecordOpenIds()
    {
        // The open diagram ids are read before the key check, and stored only when the current
        // project has a key and a matching entry in ProjectRecords.
        List<string> OpenIds = GlobalInterfaceController.Instance().MainViewOperate.GetAllOpenBaseChildIds();
        string projectKey = SingleApp.Instance().CurrentWork?.ProjectMode?.ProjectService?.Key;
        if (!string.IsNullOrEmpty(projectKey))
        {
            // Records are matched by ID against the project key; the first match is used.
            var record = LocalConfiger.Instance().ProjectRecords.Find(a=>a.ID == projectKey);
            if(record != null)
            {
                // Replaces the record's previous list in memory; this method writes nothing to
                // disk.
                record.OpenDiagrams = OpenIds;
            }
        }
    }
    #endregion
}
