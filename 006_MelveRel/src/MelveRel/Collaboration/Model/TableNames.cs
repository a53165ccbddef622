namespace MelveRel.Collaboration.Model
{
    /// <summary>
    /// 表名字
    /// </summary>
    public class TableNames
    {
        /// <summary>
        /// 项目信息表
        /// </summary>
        public static readonly string Project = "T_Project";
        /// <summary>
        /// 包信息表
        /// </summary>
        public static readonly string Package = "T_Package";
        /// <summary>
        /// 数据锁表
        /// </summary>
        public static readonly string DataLock = "T_DataLock";
        /// <summary>
        /// 权限信息表
        /// </summary>
        public static readonly string Permission = "T_Permission";
        /// <summary>
        /// 业务表
        /// </summary>
        public static readonly string Business = "T_Business";
        /// <summary>
        /// 图形信息表
        /// </summary>
        public static readonly string Diagram = "T_Diagram";
        /// <summary>
        /// 用户信息表
        /// </summary>
        public static readonly string User = "T_User";
        /// <summary>
        /// 协同空间表
        /// </summary>
        public static readonly string CollaborativeSpace = "T_CollaborativeSpace";
        /// <summary>
        /// 项目用户权限关系表
        /// </summary>
        public static readonly string ProjectUserRightsRelation = "T_ProjectUserRightsRelation";
        /// <summary>
        /// 用户在线信息表
        /// </summary>
        public static readonly string UserOnline = "T_UserOnline";
        /// <summary>
        /// 分组信息表
        /// </summary>
        public static readonly string Team = "T_Team";
        /// <summary>
        /// 用户分组关系表
        /// </summary>
        public static readonly string TeamUserRelation = "T_TeamUserRelation";
        /// <summary>
        /// 项目模板表
        /// </summary>
        public static readonly string Template = "T_Template";
        /// <summary>
        /// 操作日志表
        /// </summary>
        public static readonly string OperationLog = "T_OperationLog";
        /// <summary>
        /// 批注信息表
        /// </summary>
        public static readonly string Note = "T_Note";
        /// <summary>
        /// 检视信息表
        /// </summary>
        public static readonly string ReviewEntity = "T_ReviewEntity";
        /// <summary>
        /// 检视进度表
        /// </summary>
        public static readonly string ReviewFlow = "T_ReviewFlow";
        /// <summary>
        /// Package权限表
        /// </summary>
        public static readonly string PackagePermission = "T_PackagePermission";
        /// <summary>
        /// 补充内容表
        /// </summary>
        public static readonly string ProjectReferFile = "T_ProjectReferFile";
        /// <summary>
        /// 子系统速览表
        /// </summary>
        public static readonly string SubsystemProject = "T_SubsystemProject";
        /// <summary>
        /// 互锁申请主表  每个提交申请操作对应一条记录
        /// </summary>
        public static readonly string OperationApply = "T_OperationApply";
        /// <summary>
        /// 互锁申请详情  每一个列表为一条记录，具体为PackageId,DataKind等...
        /// </summary>
        public static readonly string OperationApplyDetail = "T_OperationApplyDetail";
        /// <summary>
        /// 项目版本分支表
        /// </summary>
        public static readonly string Branch = "T_Branch";
        /// <summary>
        /// 项目版本表
        /// </summary>
        public static readonly string Revision = "T_Revision";
        /// <summary>
        /// 项目初始表
        /// </summary>                       
        public static readonly string Iteration = "T_Iteration";
        /// <summary>
        /// 部门信息表
        /// </summary>
        public static readonly string Department = "T_Department";
        /// <summary>
        /// 角色信息表
        /// </summary>
        public static readonly string Role = "T_Role";
    }
}
