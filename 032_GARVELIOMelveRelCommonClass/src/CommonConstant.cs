/*
 * Holds fixed string values in plain classes that contain nothing but const fields. They cover
 * Chinese menu and window captions, ASCII control identifiers, tree keys, reference marks, tool
 * names, hyperlink scheme prefixes, skin names, diagram-info keys and GUID-form identifiers for
 * UAF views and tables. No method or shared state exists here: other code reads the values
 * directly, so each string's exact text is the contract. C# copies const values into every
 * assembly that reads them at compile time, so after any value changes those assemblies must be
 * rebuilt, or they keep the old text.
 */
namespace GARVELIO.MelveRel.CommonClass
{
    /// <summary>
    /// Mixes two kinds of value: Chinese caption strings and ASCII identifiers whose field names
    /// start with btn or Btn. The field name is only a handle, and code that matches on text sees
    /// only the value, so renaming a field is harmless while editing a value changes what it
    /// matches. The values are not all distinct, so one dictionary keyed by value could not hold
    /// every member of this class.
    /// </summary>
    public class MenuConst
    {
        /// <summary>
        /// Matching is on exact text, so an added space or one changed character in any of these
        /// captions turns it into a different key.
        /// </summary>
        public const string StartPage = "欢迎页";
        public const string CreateProject = "新建";
        public const string OpenProject = "打开";
        public const string CloseProject = "关闭";
        public const string SaveProject = "保存";
        public const string SwitchProjects = "工程切换";
        public const string SaveAs = "另存为";

        #region 导入相关

        /// <summary>
        /// Every field whose name begins with Import holds a value that starts with the text of
        /// Import itself, so a prefix test against Import matches all of them. The ASCII source
        /// names on the next four lines and UseLocalProject do not match that test.
        /// </summary>
        public const string Import = "导入";
        /// <summary>
        /// ORMImport holds the same text as IntegrationConst.ORM, so comparing a string with either
        /// one gives the same answer.
        /// </summary>
        public const string ORMImport = "ReqManager";
        public const string WordImport = "Word";
        public const string DoorsImport = "Doors";
        public const string ReqifImport = "ReqIF";
        public const string ImportMatlab = "导入Matlab文件";
        public const string ImportModelica = "导入Modelica文件";
        public const string ImportFMU = "导入FMU文件";
        public const string ImportSimulink = "导入Simulink文件";
        public const string ImportIDE = "导入IDE文件";
        public const string ImportICD = "导入ICD文件";
        public const string ImportXmi = "导入XMI文件";
        public const string ImportMdzip = "导入MagicDraw模型";
        public const string ImportWRPzip = "导入MelveRel模型";
        public const string UseLocalProject = "使用本地工程";
        public const string ImportProjectTemplate = "导入工程模版";

        public const string ImportExcelFile = "导入Excel文件";
        #endregion     

        #region 导出相关
        /// <summary>
        /// Most export captions start with the text of Export, including SavePicture.
        /// ExportSpecfications, ExportElements and GenerateDocument do not, so a prefix test on
        /// Export misses those three.
        /// </summary>
        public const string Export = "导出";
        public const string ExportRequirement = "导出需求";
        public const string ExportMdzip = "导出MagicDraw模型";
        /// <summary>
        /// These XMI export captions share the Export prefix and differ only after it.
        /// ExportSimconductorXmi writes Xmi in mixed case while the others use XMI, and since
        /// casing is part of the value, the two spellings do not compare equal.
        /// </summary>
        public const string ExportXmi = "导出XMI适配MagicDraw";
        public const string ExportUMLXmi = "导出UMLXMI";
        public const string ExportRhapsodyXmi = "导出XMI适配Rhapsody";
        public const string ExportSimconductorXmi = "导出Xmi适配SimConductor";
        public const string ExportReqIF = "导出ReqIF文件";
        public const string ExportModelica = "导出Modelica文件";
        public const string ExportSimulink = "导出Simulink"; 
        /// <summary>
        /// ExportSpecfications must be referenced with the field name spelled exactly as it is
        /// here. Its value, like that of ExportElements, is a two-character word with no Export
        /// prefix.
        /// </summary>
        public const string ExportSpecfications = "规范";
        public const string ExportElements = "元素";
        public const string ExportProjectTemplate = "导出为工程模板";
        public const string ExportHtml = "导出Html";
        public const string SavePicture = "导出为图片";
        public const string GenerateDocument = "文档生成";
        #endregion

        public const string ModelEncapsulation = "模型封装";
        /// <summary>
        /// Modelib is a Chinese caption, while btnModellib below, with a double l, holds ASCII
        /// text. They are separate values and one cannot stand for the other.
        /// </summary>
        public const string Modelib = "模型库";
        public const string CompareProject = "工程对比";
        public const string MergeProject = "工程合并";
        public const string CreateDiagraming = "新建视图";

        /// <summary>
        /// Undo and Redo are caption text. The matching control identifiers are BtnUndo and BtnRedo
        /// further down, which hold ASCII strings instead.
        /// </summary>
        public const string Undo = "撤销";
        public const string Redo = "恢复";
        public const string Copy = "复制";
        public const string Paste = "粘贴";

        #region Rhapsody相关
        /// <summary>
        /// TransformSCXml and ExportSCXml both contain SCXML but are different values, and only
        /// ExportSCXml starts with the Export text.
        /// </summary>
        public const string TransformSCXml = "转换成SCXML";

        public const string ExportSCXml = "导出SCXML";
        #endregion

        public const string CompileSimulation = "编译仿真";

        public const string SCD = "仿真配置图";
        public const string UID = "图形面板图";
        public const string BusConnect = "总线连接";

        public const string BusDisconnect = "总线断开";
          
        public const string BusArchPush = "体系架构推送";
        public const string ConnectServer = "连接服务器";
        /// <summary>
        /// TransferToTeamProject, CreateTeamProject, OpenTeamProject and DeleteTeamProject, and
        /// further down SaveLocal, SubmitTeamProject, UnLockTeamProject, UpdateTeamProject and
        /// PermissionSetting, each have a btn-prefixed counterpart below. ConnectServer has none.
        /// </summary>
        public const string TransferToTeamProject = "转为团队工程";
        public const string CreateTeamProject = "新建团队工程";
        public const string OpenTeamProject = "打开团队工程";
        public const string DeleteTeamProject = "删除团队工程";

        public const string SaveLocal = "保存本地更改";
        public const string SubmitTeamProject = "提交工程";

        public const string UnLockTeamProject = "解锁工程";
        public const string UpdateTeamProject = "更新工程";

        public const string PermissionSetting = "权限设置";

        /// <summary>
        /// LogOff, User and ConfigServer pair with btnLogOff, btnUser and btnConfigServer. UserInfo
        /// pairs with btnModifyUserInfo, whose name does not follow the same pattern.
        /// </summary>
        public const string LogOff = "注销";
        public const string UserInfo = "用户信息";
        public const string User = "用户";
        public const string ConfigServer = "服务端配置";

        public const string PackagePermission = "包权限";
        public const string ModelBrowse = "模型浏览";
        public const string AllocationProject = "任务分配";
        public const string CooperateProjectMerge = "项目整合";
        public const string ApplyManagement = "审批管理";

        public const string LogManagement = "日志管理";
        public const string ProjectBranch = "项目分支";

        public const string HistoricalTracing = "历史追溯";
        public const string BranchCompare = "版本对比";

        public const string BranchMerge = "版本合并";

        public const string DataAnalysis = "数据分析";

        public const string UseCooperatingProject = "使用协同工程";

        /// <summary>
        /// Most btn-prefixed fields hold an ASCII value equal to their own field name. For example,
        /// btnCreateTeamProject holds "btnCreateTeamProject". The exceptions are marked at their
        /// own lines.
        /// </summary>
        public const string btnTransferToTeamProject = "btnTransferToTeamProject";
        public const string btnCreateTeamProject = "btnCreateTeamProject";
        public const string btnOpenTeamProject = "btnOpenTeamProject";
        public const string btnDeleteTeamProject = "btnDeleteTeamProject";

        public const string btnSaveLocal = "btnSaveLocal";
        /// <summary>
        /// The value here is btnSubmitProject, without Team, so searching for the field name's text
        /// finds nothing. Any code matching this control must use the value.
        /// </summary>
        public const string btnSubmitTeamProject = "btnSubmitProject";

        public const string btnUnLockTeamProject = "btnUnLockTeamProject";
        public const string btnUpdateTeamProject = "btnUpdateTeamProject";

        /// <summary>
        /// The value is btnAuthorityConfig, not the field name. Matching is done on this text, so a
        /// control identified as btnPermissionSetting would not match.
        /// </summary>
        public const string btnPermissionSetting = "btnAuthorityConfig";

        public const string btnModellib = "btnModellib";
        public const string btnLogOff = "btnLogOff";
        public const string btnUser = "btnUser";
        public const string btnModifyUserInfo = "btnModifyUserInfo";
        /// <summary>
        /// The value is btnAdminConfig rather than the field name, in the same way as
        /// btnPermissionSetting above.
        /// </summary>
        public const string btnConfigServer = "btnAdminConfig";

        /// <summary>
        /// btnPackagePermission, btnAllocationProject, btnCooperateProjectMerge, btnApplyManagement
        /// and btnLogManagement hold exactly the same Chinese text as PackagePermission,
        /// AllocationProject, CooperateProjectMerge, ApplyManagement and LogManagement. Comparing a
        /// string with either member of a pair therefore gives the same result, and a lookup keyed
        /// by value cannot tell the two apart.
        /// </summary>
        public const string btnPackagePermission = "包权限";
        public const string btnModelBrowse = "btnModelBrowse";
        public const string btnAllocationProject = "任务分配";
        public const string btnCooperateProjectMerge = "项目整合";
        public const string btnApplyManagement = "审批管理";

        public const string btnLogManagement = "日志管理";
        /// <summary>
        /// The branch, history and data-analysis identifiers that follow each equal their own field
        /// name.
        /// </summary>
        public const string btnProjectBranch = "btnProjectBranch";

        public const string btnHistoricalTracing = "btnHistoricalTracing";
        public const string btnBranchCompare = "btnBranchCompare";

        public const string btnBranchMerge = "btnBranchMerge";

        public const string btnDataAnalysis = "btnDataAnalysis";

        /// <summary>
        /// The value is btnUseTeamProject, which does not match the field name. This is the last
        /// btn field whose value differs from its name.
        /// </summary>
        public const string btnUseCooperatingProject = "btnUseTeamProject";

        /// <summary>
        /// These window captions are Chinese text. The ASCII keys Central, Diagram and Structure in
        /// TreeKeys are different strings, so a caption never compares equal to a tree key.
        /// </summary>
        public const string TreeArea = "工程模型窗口";
        public const string DiagramTreeArea = "图表模型窗口";
        public const string StructureTreeArea = "结构模型窗口";

        public const string PropertyArea = "属性区窗口";
        public const string ThumbnailArea = "缩略图窗口";

        /// <summary>
        /// Office2010 and Office2016 hold caption text. The skin identifiers in SkinType are
        /// different strings, so neither caption equals a SkinType value.
        /// </summary>
        public const string Office2010 = "经典蓝";
        public const string Office2016 = "扁平灰";
        public const string ChineseDisplay = "模型中文显示";
        public const string EnglishDisplay = "模型英文显示";

        public const string ShortcutSetting = "快捷键";

        public const string ProjectOptions = "工程选项";

        public const string CustomDiagraming = "自定义图";

        public const string BackupSet = "备份设置";

        public const string BackupFiles = "备份文件";

        public const string ResourceManager = "资源插件管理";

        public const string ToolIntegration = "工具集成";

        /// <summary>
        /// ModelibSetting's caption begins with the full text of Modelib, so a prefix test on
        /// Modelib's value also matches this caption.
        /// </summary>
        public const string ModelibSetting = "模型库配置";

        public const string Privoder = "在线帮助";
        public const string About = "关于";

        /// <summary>
        /// The Status_ fields are named with an underscore, unlike the other captions. Their values
        /// are still plain Chinese text with no prefix.
        /// </summary>
        public const string Status_Grid = "网格";
        public const string Status_Zoom = "缩放";
        public const string Status_Scale = "比例";
        public const string Status_Expand = "铺满";

        public const string Status_Presentation = "演示模式";

        /// <summary>
        /// BtnUndo, BtnRedo and the Btn fields after them start with a capital B, and their values
        /// keep that casing. A case-sensitive search for "btnUndo" therefore does not find BtnUndo.
        /// </summary>
        public const string BtnUndo = "BtnUndo";
        public const string BtnRedo = "BtnRedo";
        //普通工程
        public const string BtnSave = "BtnSave";
        /// <summary>
        /// Each value in this block equals its field name. For example, BtnCloseAll holds
        /// "BtnCloseAll" and BtnCreateDiagram holds "BtnCreateDiagram".
        /// </summary>
        public const string BtnClose = "BtnClose";
        public const string BtnCreateNew = "BtnCreateNew";
        public const string BtnOpen = "BtnOpen";
        public const string BtnExportPic = "BtnExportPic";
        public const string BtnCloseAll = "BtnCloseAll";
        public const string BtnSwitchProject = "BtnSwitchProject";
        public const string BtnCompareProject = "BtnCompareProject";
        public const string BtnMergeProject = "BtnMergeProject";
        public const string BtnCreateDiagram = "BtnCreateDiagram";
    }



    /// <summary>
    /// Holds four distinct ASCII keys. C# string equality is case-sensitive, so "central" is not
    /// equal to Central.
    /// </summary>
    public class TreeKeys
    {
        public const string Central = "Central";
        public const string Diagram = "Diagram";
        public const string Structure = "Structure";

        public const string Modelink = "Modelink";
    }

    /// <summary>
    /// 数据关系类型
    /// </summary>
    public class DataRelationType
    {
        /// <summary>
        /// 普通关系
        /// </summary>
        public const string Normal = "normal";

        /// <summary>
        /// 拷贝引用
        /// </summary>
        public const string Ref = "ref";

        /// <summary>
        /// 新建引用
        /// </summary>
        public const string CreateRef = "createRef";

        /// <summary>
        /// 内部引用
        /// </summary>
        public const string InternalRef = "internalRef";

        /// <summary>
        /// 用于需求模块中的等价需求（实际上是引用）
        /// </summary>
        public const string EqualRef = "equalRef";

        /// <summary>
        /// 附着
        /// </summary>
        public const string AttachedRef = "attachedRef";

        /// <summary>
        /// 绑定引用
        /// </summary>
        public const string BindingRef = "BindingRef";

        /// <summary>
        /// 项目级引用
        /// </summary>
        public const string ProjectRef = "ProjectRef";

        /// <summary>
        /// 插槽对应引用
        /// </summary>
        public const string SlotRef = "SlotRef";

        /// <summary>
        /// 测绘固化关系
        /// </summary>
        public const string ParaAssociation = "ParaAssociation";

        /// <summary>
        /// 超链接引用关系，来访方项目从服务方项目中引用包
        /// </summary>
        public const string HyperlinkRef = "HyperlinkRef";


        /// <summary>
        /// 跳出当前模块新增的正常引用
        /// </summary>
        public const string SingleCreateRef = "SingleCreateRef";

        /// <summary>
        /// 数据类型新增的指向DataType关系
        /// </summary>
        public const string DataTypeCreateRef = "DataTypeCreateRef";
    }



    /// <summary>
    /// 引用关系的显示标记
    /// </summary>
    public class ReferenceMark
    {
        /// <summary>
        /// The marks form two pairs, LineStart/LineEnd and SourceAttach/TargetAttach. Each value is
        /// its field name with the first letter in lower case, e.g. LineStart holds "lineStart", so
        /// comparisons must use that casing.
        /// </summary>
        public const string LineStart = "lineStart";
        public const string LineEnd = "lineEnd";

        public const string SourceAttach = "sourceAttach";
        public const string TargetAttach = "targetAttach";
    }


    /// <summary>
    /// Holds six tool names. The values mostly follow the field names, except ORM, which holds
    /// ReqManager.
    /// </summary>
    public class IntegrationConst
    {
        //工具集成上下文
        public const string Matlab = "Matlab";
        public const string SyswareIDE = "SyswareIDE";
        /// <summary>
        /// The value here is all upper case, while MenuConst.DoorsImport holds the mixed-case form.
        /// The two strings differ in case, so they do not compare equal.
        /// </summary>
        public const string Doors = "DOORS";
        public const string ORM = "ReqManager";
        public const string RMS = "RMS";
        public const string OpenModelica = "OpenModelica";
    }

    public class HyperlinkConst
    {
        public const string File = "file://";

        public const string Http = "http://";

        public const string Https = "https://";

        public const string Model = "model://";
    }

    public class SkinType
    {
        /// <summary>
        /// Two ASCII skin identifiers that differ in their year digits and in their trailing word.
        /// The exact casing is part of each value.
        /// </summary>
        public const string Sydevik2016Colorful = "Sydevik2016Colorful";
        public const string Sydevik2010Blue = "Sydevik2010Blue";
    }


    /// <summary>
    /// The key names are PascalCase and equal their field names, so nameof(DiagramInfoConst.Author)
    /// gives the same text as Author.
    /// </summary>
    public class DiagramInfoConst
    {
        public const string Author = "Author";

        public const string DiagramName = "DiagramName";

        /// <summary>
        /// CreationDate and ModifyDate are only key names. Nothing here sets the format of the date
        /// text stored under them.
        /// </summary>
        public const string CreationDate = "CreationDate";
        public const string ModifyDate = "ModifyDate";
    }


    /// <summary>
    /// Maps view and table names to identifiers that are mostly in GUID form; the text itself is
    /// the identity, so changing any character makes a different id. Most values are lower case,
    /// but StrategicPhasing, PersonnelAvailabilityGanttChart, PersonnelEvolution, ResourceEvolution
    /// and ProjectRoadmap are upper case. Plain string equality is case-sensitive, so those must be
    /// matched with the same case or an ignore-case comparison. Guid.Parse gives the same Guid for
    /// either casing.
    /// </summary>
    public class UAFDiagramingConst
    {
        /// <summary>
        /// UAFGrid and UAFBHGuider put a readable tag in front of four GUID-like groups. Guid.Parse
        /// rejects text in that shape, so these two can only be handled as strings.
        /// </summary>
        public const string UAFGrid = "UAF_GRID-CF96-A0CB-9423-9E372B29C2C0";

        public const string UAFBHGuider = "UAF_BHGUIDER-F39D-9805-623F-83ED7AB892CF";
        /// <summary>
        /// UAFDiagram is a plain lower-case GUID string, unlike the two tagged entries above it.
        /// </summary>
        public const string UAFDiagram = "0601da90-0bbc-4253-9092-f86ec7564bcf";
        public const string OperationalConnectivityTable = "7055932d-77c7-416d-bde7-438a55fa9442";
        /// <summary>
        /// OperationalTaxonomy and OperationalConnectivity differ only in two hex digits of the
        /// first group, 95 against 58. When copying either one, compare the whole string rather
        /// than its start.
        /// </summary>
        public const string OperationalTaxonomy = "153b9b95-284f-4e59-86cb-575ac0d3dbd6";
        public const string OperationalConnectivity = "153b9b58-284f-4e59-86cb-575ac0d3dbd6";
        public const string ResourceTaxonomy = "00f148d5-99c6-4d84-8bc1-0e919cf0491f";
        public const string ResourceConnectivity = "2be3767d-ba24-4d51-94bb-4397b25ba984";
        public const string ServicesTaxonomy = "93e47014-9466-4315-850f-9a4025feee0b";
        public const string ServicesConnectivity = "2315c1cf-4a98-4a68-8c77-6a9ab9daa50d";
        /// <summary>
        /// Some field names in this class use Service and others Services, e.g.
        /// ServiceConnectivityTable next to ServicesConnectivity. Refer to each field exactly by
        /// its declared name.
        /// </summary>
        public const string ServiceConnectivityTable = "d6a5269e-0110-476f-b316-fdfc41eb21bf";
        public const string PersonnelConnectivityTable = "4dfed578-46d8-48e0-89e7-5475c581bd74";
        public const string PersonnelTaxonomy = "b6d35f6a-34c5-4d3e-a5cd-52e622b65ef9";
        public const string PersonnelConnectivity = "f948a4be-e664-41fc-8c68-70fbe3bb09b2";
        public const string ResourceConnectivityTable = "6415822f-ab47-44b9-8823-0705b4197511";
        public const string SecurityConnectivityTable = "210338a5-18c1-4b23-b25a-6b69182ae3d2";
        /// <summary>
        /// The role-based connectivity tables each have their own id. None of these ids can be
        /// worked out from the matching non-role table's id.
        /// </summary>
        public const string OperationalRolebasedConnectivityTable = "ad058222-ef1f-4377-9bd2-0324117fa3cd";
        public const string PersonnelRolebasedConnectivityTable = "46975c65-7f52-4efc-9ab9-99b065551240";
        public const string ServicesRolebasedConnectivityTable = "50e42604-a73c-4e4d-a192-ee69452e42da";
        public const string ResourceRolebasedConnectivityTable = "5a897897-0691-4efc-bea7-92d9dde217db";
        public const string SecurityRolebasedConnectivityTable = "4ab485eb-62b7-4132-afdb-e70d66660409";
        public const string StrategicActualStrategicPhaseTaxonomyTable = "1a75a726-0486-4a7d-a06e-1f44a820c928";
        /// <summary>
        /// Each typical-measurements view has a separate Table id. The two strings share no
        /// pattern, so a view's table id must be looked up by its own field and not derived from
        /// the view id.
        /// </summary>
        public const string StrategicTypicalMeasurements = "3c9561cb-4639-4c70-8f9e-6f2a5851eea8";
        public const string StrategicTypicalMeasurementsTable = "491fa08d-4f84-410c-a35e-b0c035b85f12";
        public const string OperationalTypicalMeasurements = "a4450175-b2d5-44b7-99a4-5c811342fe43";
        public const string OperationalTypicalMeasurementsTable = "4d792ca9-2edb-437f-8cbf-baa687419346";
        public const string ServiceTypicalMeasurements = "176acd3f-e6c8-4582-943c-8571e02afa6b";
        public const string ServiceTypicalMeasurementsTable = "e4d260f6-9066-4a1f-96fa-f2a57b2b39cf";
        public const string PersonnelTypicalMeasurements = "ff3026b9-6e2d-4dbf-b231-2bd888cc6bb1";
        public const string PersonnelTypicalMeasurementsTable = "3a065137-e45f-4485-b4f9-5d2546b7edfe";
        public const string ResourcesTypicalMeasurements = "360b7337-9f4b-4147-9add-b7ddd49e20d2";
        public const string ResourcesTypicalMeasurementsTable = "87e45725-c918-421b-85f3-923c9ff00184";
        public const string SecurityTypicalMeasurements = "3c219b4f-99cf-4486-b34d-23ee06ee7ae0";
        public const string SecurityTypicalMeasurementsTable = "39ecd321-2d0f-4179-b5fa-cb9bf6decc43";
        public const string ProjectTypicalMeasurements = "92d5534b-e453-41f0-9d3d-4b1b661580bf";
        public const string ProjectTypicalMeasurementsTable = "3965f553-c0e5-4bdc-a659-8cdb97a4f4b5";
        public const string StandardsTypicalMeasurements = "6ae447ad-00f9-4b14-8861-396ca97b9a1e";
        public const string StandardsTypicalMeasurementsTable = "ab8d5314-488a-4f5e-8795-e19376ef0386";
        public const string SummaryandOverviewTypicalMeasurements = "681cb4cb-cef6-4ea3-9ea4-4ea27ffc898e";
        public const string SummaryandOverviewTypicalMeasurementsTable = "fb336b91-d52e-4cd1-b129-60713f0820d6";
        /// <summary>
        /// AcutalResourceTypicalMeasurements and ActualResourcesActualMeasurements below have
        /// similar names but unrelated ids, so pick them by exact field name.
        /// </summary>
        public const string AcutalResourceTypicalMeasurements = "1ed87876-80a0-4231-ab98-ad91b214e81d";
        public const string AcutalResourceTypicalMeasurementsTable = "7c389a57-d3aa-4ff7-aedf-af3cb4a96a91";
        public const string ActualResourcesActualMeasurements = "36ffc6d0-b969-4e4e-852f-e89805370cb3";
        public const string ActualResourcesActualMeasurementsTable = "0e412347-8bb8-4b44-b80e-945facf61b8d";
        /// <summary>
        /// Each taxonomy table has its own id. None of them equals the id of the matching non-table
        /// entry above, such as OperationalTaxonomy.
        /// </summary>
        public const string StrategicTaxonomyTable = "6eca223d-1b6d-4227-aa84-233f3a55b176";
        public const string OperationalTaxonomyTable = "6f37270a-b78f-49b4-8e75-ea32b48e80c0";
        public const string ServicesTaxonomyTable = "a495f371-e364-484a-99e8-0ef0c86bb085";
        public const string ProjectsTaxonomyTable = "d15dddec-50ad-4b6a-bc9f-26782b545d10";
        public const string StandardsTaxonomyTable = "aeb6faa2-55c0-4d22-b94b-a8fdcf8ddcd2";
        public const string ResourcesTaxonomyTable = "2586e85f-90d0-4cae-b5db-2abb800a8986";
        public const string SecurityTaxonomyTable = "c9ae9e97-0ad5-4530-94ac-e82f0d3fbe3f";
        public const string PersonnelTaxonomyTable = "a16d0804-4d8e-4fd9-9785-3a55112f4fc5";
        /// <summary>
        /// Each actual-measurements pair again has a view id and a separate Table id with unrelated
        /// text.
        /// </summary>
        public const string ResourceActualMeasurements = "0ea6b673-02e9-4fe9-a9b5-7311db735ab1";
        public const string ResourceActualMeasurementsTable = "e27cb57b-a227-4154-830a-93ed4f9faeb2";
        public const string StrategicActualMeasurements = "31d545ff-0d9c-4e97-8601-8a1dbc80d36c";
        public const string StrategicActualMeasurementsTable = "8234e98e-2c73-46a5-be1d-e5a61b062dd9";
        public const string OperationalActualMeasurements = "07c44393-e3e7-4495-8d0a-4b18f0cdd620";
        public const string OperationalActualMeasurementsTable = "1b545230-8529-4659-aaea-6adbf1fb196e";
        public const string ProjectActualMeasurements = "e664f7b1-3e11-4ce6-9698-63d4205d910e";
        public const string ProjectActualMeasurementsTable = "e352ef85-b6f6-4797-825e-eee1e26295d1";
        public const string PersonnelActualMeasurements = "fc9430f7-b9d8-4ad0-be14-c41c1ab209a0";
        public const string PersonnelActualMeasurementsTable = "33a09f2d-f7e8-48cf-af4a-ce7754c23857";
        public const string ActualMeasurements = "b4c2fbc4-a8f0-4c68-9091-295bbf524113";
        public const string ActualMeasurementsTable = "b5d11f62-25e7-444d-a1fa-ea157b073b3f";
        public const string ServicesActualMeasurements = "5bf62acd-b475-42e6-a2ce-0b69438c8c68";
        public const string ServicesActualMeasurementsTable = "14c62b26-3553-4f07-87de-16137a9bbec5";
        public const string StandardsActualMeasurements = "f7f17bd6-0a50-49a2-a956-554304eaae15";
        public const string StandardsActualMeasurementsTable = "fbf63d79-db24-42cc-8666-40e683b13896";
        public const string SecurityActualMeasurements = "db20c80b-93aa-414f-bf41-d9db3a99a40d";
        public const string SecurityActualMeasurementsTable = "a6bea837-9925-4fd5-83ce-ba98e72c09ea";
        /// <summary>
        /// The summary tables, and the requirement, instance and ICD tables after them, are
        /// ordinary lower-case GUID strings.
        /// </summary>
        public const string ActualProjectMilestoneSummaryTable = "9190aa7c-9061-4c2a-90b1-3df2dcac4813";
        public const string DateandTimeSummaryTable = "93dc2da0-de5d-4192-97b9-655b805db39d";
        public const string RequirementTable = "fbdd02bf-f672-4592-a8a5-d96039b04a29";
        public const string InstanceTable = "08d914e5-1bd4-4fe7-8849-bbdd91c6b700";
        public const string BlackboxICDTable = "9a77043a-1e14-4435-80c5-e829dfc4c136";
        public const string WhiteboxICDTable = "33bdf8c5-fe12-4352-8082-0c1f7f6b719f";
        public const string ViewandViewpointDiagram = "485c9896-41b7-4abe-bdcb-14ae1156ca18";

        //Additional Tables 
        public const string StrategicPhasing = "52617D14-AB94-445B-B7AD-85012CA52BE4";
        /// <summary>
        /// ActualStrategicPhasesGanttChart is lower case, while StrategicPhasing just above it is
        /// upper case. Case-sensitive code must keep each one exactly as written.
        /// </summary>
        public const string ActualStrategicPhasesGanttChart = "1c05dedd-21ab-4ce6-af6a-d25edfb18e2a";

        public const string StandardTraceability = "646c0a52-43df-496a-bef0-ceee346d4fad";
        public const string StandardRoadMap = "617ca899-59e3-4c6c-bc4e-380e6284f641";
        public const string PersonnelForecast = "980d9166-6b24-4f19-a513-a5914b80583f";
        public const string ResourceForecast = "418cd9e4-053c-4a06-a547-669c91e78e63";
        public const string PersonnelAvailabilityGanttChart = "70BE8FA6-9F9E-4508-9BF4-3FAAAAC8B757";
        public const string StrategyActualDeployment = "445bb3cd-9363-4c71-b01c-fe7467baebb5";
        public const string StrategyTypicalDeployment = "c39bd91e-e5af-48bf-808a-56ed528ede6e";
        public const string PersonnelConstraints = "a514af47-5572-4296-b37d-e0e12f7cb8bf";
        public const string OperationalConstraints = "825bce4f-c60a-491c-a620-42bd0bbbfbd7";
        public const string ServicesConstraints = "944c261e-b817-47b8-b61e-07c94a46353c";
        public const string ResourceConstraints = "bb6b7e42-8054-47bc-b5fe-2678a10619ab";
        public const string ServicesRoadmap = "43b741a7-9be0-4bcb-9c05-7cbf391ee458";
        /// <summary>
        /// PersonnelEvolution, ResourceEvolution and ProjectRoadmap are upper-case GUID strings.
        /// Case-sensitive comparisons against lower-case text of the same GUID fail.
        /// </summary>
        public const string PersonnelEvolution = "A837502A-D4B8-4FFC-AB82-687EF053B975";
        public const string ResourceEvolution = "D6288B47-FE51-4E34-8CC2-C4112AC46F1C";
        public const string ProjectRoadmap = "C108E8E0-81C3-425D-AD32-94DA89C3A4E4";

        //未知的表格
        public const string Dictionary = "49fc7e35-5c88-498e-9617-91e038c1e644";
        /// <summary>
        /// ResourcesConnectivityMatrix and GeneralTable are lower-case GUID strings, like most of
        /// the ids in this class.
        /// </summary>
        public const string ResourcesConnectivityMatrix = "8398650c-e9cf-4fe7-914e-d18f935b5e7e";
        public const string GeneralTable = "5e0f9996-8780-4a96-a9e8-09cbbf603942";

        /// <summary>
        /// SV-8系统演进描述
        /// </summary>
        public const string SV_8SystemsEvolutionDescription = "b39a22e5-133b-1992-3b3e-982c905ebefc";

        /// <summary>
        /// SvcV-8服务演进描述
        /// </summary>
        public const string SvcV_8ServicesEvolutionDescription = "25bb0ee1-c5b0-e4c2-ef84-c4862192ea7b";

        /// <summary>
        /// AV-2综合词典
        /// </summary>
        public const string AV_2IntegratedDictionary = "6a287abd-89cb-0ff0-2900-d9482418ffdd";

        /// <summary>
        /// CV-5 能力配属组织映射图（类属）
        /// </summary>
        public const string CV_5CapabilitytoOrganizationalDeploymentMapping = "7d0ed194-9f47-7aa3-b4e4-c656696de8be";

        /// <summary>
        /// CV-5 能力配属组织映射图（典型）
        /// </summary>
        public const string CV_5CapabilitytoOrganizationalDeploymentMappingTypical = "c1f47d5d-dcc1-df38-e610-a93b9fecdb9e";

        /// <summary>
        /// OV-3 作战资源流矩阵（类属）
        /// </summary>
        public const string OV_3OperationalResourceFlowMatrix = "1dcaa92d-9b76-f5ad-4b5f-48fd1d81a454";

        /// <summary>
        /// OV-3 作战资源流矩阵（角色）
        /// </summary>
        public const string OV_3RolebasedOperationalResourceFlowMatrix = "bb472126-6148-ad5e-d545-19b5e5d77ab7";

        /// <summary>
        /// OV-6a作战规则模型（典型）
        /// </summary>
        public const string OV_6aOperationalRulesModel = "f2b236d6-bfd2-d8d8-4624-10237eef0dda";

        /// <summary>
        /// SvcV-6 服务资源流矩阵（类属）
        /// </summary>
        public const string SvcV_6ServicesResourceFlowMatrix = "31fc541a-f0cf-dce5-912e-52bd584182de";

        /// <summary>
        /// SvcV-6 服务资源流矩阵（角色）
        /// </summary>
        public const string SvcV_6RolebasedServicesResourceFlowMatrix = "b7892a7d-a18c-35d8-6659-8af422c38585";

        /// <summary>
        /// SvcV-7 服务度量信息矩阵over（典型，分层）
        /// </summary>
        public const string SvcV_7ServicesTypicalMeasuresMatrixHierarchical = "eb1605be-eb8a-6cc7-e6f0-c2fedb2f1468";

        /// <summary>
        /// SvcV-7 服务度量信息矩阵（典型， 多维）
        /// </summary>
        public const string SvcV_7ServicesTypicalMeasuresMatrix = "e76602ab-2b7b-f70f-ccb5-8d32ca5543ae";

        /// <summary>
        /// SvcV-7 服务度量信息矩阵over（实测，分层）
        /// </summary>
        public const string SvcV_7ServicesActualMeasuresMatrixHierarchical = "9117d797-a88a-c3df-9a45-2940f6839260";

        
        /// <summary>
        /// SvcV-7 服务度量信息矩阵（实测， 多维）
        /// </summary>
        public const string SvcV_7ServicesActualMeasuresMatrix = "7684a7ee-602d-d044-a220-1fdf11d91119";

        /// <summary>
        /// SvcV-10a服务规则模型（典型）
        /// </summary>
        public const string SvcV_10aServicesRulesModel = "9667e58c4-37bf-5bba-853c-12c2a29fcb4c";

        /// <summary>
        /// SV-6 系统资源流矩阵（类属）
        /// </summary>
        public const string SV_6SystemsResourceFlowMatrix = "74c55a40-e117-3441-22c7-034432b3cab7";

        /// <summary>
        /// SV-6 系统资源流矩阵（角色）
        /// </summary>
        public const string SV_6Role_basedSystemsResourceFlowMatrix = "4f2a7b91-8ca8-c46b-c24d-1b62aec6c237";

        /// <summary>
        /// SV-7 系统度量矩阵（实测， 多维）
        /// </summary>
        public const string SV_7SystemsActualMeasuresMatrix = "31da6897-719b-c7c0-bcee-2be2871ccabb";

        /// <summary>
        /// SV-7 系统度量矩阵（实测，分层）
        /// </summary>
        public const string SV_7SystemsActualMeasuresMatrixHierarchical = "ca062278-43f3-244d-ff3f-e870f98bbc37";

        /// <summary>
        /// SV-7 系统度量矩阵（类属，多维）
        /// </summary>
        public const string SV_7SystemsTypicalMeasuresMatrix = "afb65964-aede-fe33-cd50-25e7b9303264";

        /// <summary>
        ///  SV-7 系统度量矩阵（类属，分层）
        /// </summary>
        public const string SV_7SystemsTypicalMeasuresMatrixHierarchical = "19df7057-b092-f0ca-1d7a-386248cfa993";

        /// <summary>
        /// SV-9 系统技术和技能预测
        /// </summary>
        public const string SV_9SystemsTechnologyandSkillsForecast = "228ffd20-cd50-0666-126d-c79be65c21b6";

        /// <summary>
        /// SvcV-9 服务技术和技能预测
        /// </summary>
        public const string SvcV_9ServicesTechnologyandSkillsForecast = "79ca4514-0e0c-6c2e-9722-5cfe6712e081";

        /// <summary>
        /// SV-10a系统规则模型（典型）
        /// </summary>
        public const string SV_10aSystemsRulesModel = "484fa75c-2d6a-e33b-33e3-f77c5ab4bd4f";

        /// <summary>
        /// StdV-1标准概览
        /// </summary>
        public const string StdV_1StandardsProfile = "91af9612-f1af-58a9-77ed-4dd9bfc4a584";

        /// <summary>
        /// StdV-2标准预测
        /// </summary>
        public const string StdV_2StandardsForecast = "b777a2b8-2393-b2d9-bd56-5ea861d3c170";

        /// <summary>
        /// CV-3能力分期
        /// </summary>
        public const string CV_3CapabilityPhasing = "3e7df40d-67b6-3136-6cda-ef04c8ba16e8";

        /// <summary>
        /// PV-2工程进度表
        /// </summary>
        public const string PV_2ProjectTimelines = "f91780ce-7c05-d9f9-c170-4be6bcd0cae3";

        /// <summary>
        /// OV-1高层作战概念图（图形）
        /// </summary>
        public const string OV_1High_LevelOperationalConceptGraphic = "f7e31f71-fa37-4bf2-920f-2658eb14aa37";

        /// <summary>
        /// OV-5a作战活动分解树
        /// </summary>
        public const string OV_5aOperationalActivityDecompositionTree = "b9bd14ba-7526-44e6-8f10-8f37b8172951";

        /// <summary>
        /// CV-1 设想
        /// </summary>
        public const string CV_1Vision = "ffcc9074-8209-42e0-853a-8599067354e0";

        /// <summary>
        /// SV-4系统功能描述
        /// </summary>
        public const string SV_4SystemsFunctionalityDescription = "eaeaa796-b14d-4a87-a000-ac6fb29e8d4a";

        /// <summary>
        /// SV-1系统接口描述
        /// </summary>
        public const string SV_1SystemsInterfaceDescription = "235dd5ea-a02c-40f1-9959-12d007cd0944";
    }
}
