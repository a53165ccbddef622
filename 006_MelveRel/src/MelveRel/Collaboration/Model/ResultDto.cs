using System;
using System.Collections.Generic;

namespace MelveRel.Collaboration.Model
{
    /// <summary>
    /// 登录信息
    /// </summary>
    [Serializable]
    public class LoginInfo
    {
        /// <summary>
        /// 用户ID
        /// </summary>
        public string UserCode { get; set; }
        /// <summary>
        /// 账户
        /// </summary>
        public string Account { get; set; }
        /// <summary>
        /// 姓名
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 是否具有创建项目权限
        /// </summary>
        public bool CreateProjectFlag { get; set; }
    }
    /// <summary>
    /// 权限项目返回结果
    /// </summary>
    [Serializable]
    public class PermissionsProject
    {
        /// <summary>
        /// 项目ID
        /// </summary>
        public string ProjectId { get; set; }
        /// <summary>
        /// 项目名称
        /// </summary>
        public string ProjectName { get; set; }
        /// <summary>
        /// 团队ID
        /// </summary>
        public string TeamId { get; set; }
        /// <summary>
        /// 团队名称
        /// </summary>
        public string TeamName { get; set; }
    }
    /// <summary>
    /// 项目树节点
    /// </summary>
    [Serializable]
    public class ProjectDto
    {
        /// <summary>
        /// 项目对象ID
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// 项目名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 数据ID
        /// </summary>
        public string DataId { get; set; }
        /// <summary>
        /// 所有者ID
        /// </summary>
        public string OwnerId { get; set; }
        /// <summary>
        /// 数据类型ID
        /// </summary>
        public string KindId { get; set; }
        /// <summary>
        /// 图标路径
        /// </summary>
        public string Icon { get; set; }
        /// <summary>
        /// 是否虚拟节点
        /// </summary>
        public bool VirtualNode { get; set; }
        /// <summary>
        /// 子节点列表
        /// </summary>
        public List<ProjectDto> Children 
        {
            // The getter creates the list on first read, so Children never returns null.
            // Serializers or callers that only read the property still allocate an empty list.
            get {
                if (_children == null)
                    _children = new List<ProjectDto>();
                return _children;
            }
            // Null may be assigned, but the next read replaces it with a new empty list. The
            // getter therefore never returns the null that was stored.
            set => _children = value;
        }
        /// <summary>
        /// The field stays null until the first read, so unread nodes do not allocate a list.
        /// </summary>
        private List<ProjectDto> _children = null;
    }
    /// <summary>
    /// 数据属性
    /// </summary>
    [Serializable]
    public class DataItemProperty
    {
        /// <summary>
        /// 数据实体ID
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// 数据项名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 数据项名字
        /// </summary>
        public string Caption { get; set; }
        /// <summary>
        /// 数据项数值
        /// </summary>
        public object Value { get; set; }
        /// <summary>
        /// 数据项分组
        /// </summary>
        public string Group { get; set; }
        /// <summary>
        /// 数据项所在分组的排序索引
        /// </summary>
        public int GroupIndex { get; set; }
        /// <summary>
        /// 控件类型
        /// </summary>
        public string ControlType { get; set; }
        /// <summary>
        /// 标准模式Id
        /// </summary>
        public string SchemaId { get; set; }
        /// <summary>
        /// 是否是附加属性
        /// </summary>
        public bool IsAdditional { get; set; }
        /// <summary>
        /// 如果是附加属性，那么附加属性附属的目标项
        /// </summary>
        public string AdditionalTarget { get; set; }
        
    }
    /// <summary>
    /// 系统项
    /// </summary>
    public class SysItem
    {
        /// <summary>
        /// ID
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 标题
        /// </summary>
        public string Caption { get; set; }
        /// <summary>
        /// 图标ID/路径
        /// </summary>
        public string Icon { get; set; }
        /// <summary>
        /// 标记
        /// </summary>
        public object Tag { get; set; }
    }
    /// <summary>
    /// 项目信息
    /// </summary>
    public class ProjectInfo
    {
        /// <summary>
        /// 项目ID
        /// </summary>
        public string ProjectId { get; set; }
        /// <summary>
        /// 项目名称
        /// </summary>
        public string ProjectName { get; set; }
        /// <summary>
        /// 团队ID
        /// </summary>
        public string TeamId { get; set; }
        /// <summary>
        /// 团队名称
        /// </summary>
        public string TeamName { get; set; }
        /// <summary>
        /// 用户ID
        /// </summary>
        public string UserID { get; set; }
        /// <summary>
        /// 用户账户
        /// </summary>
        public string UserAccount { get; set; }
        /// <summary>
        /// 用户姓名
        /// </summary>
        public string UserName { get; set; }
        /// <summary>
        /// 创建时间
        /// </summary>
        public string CreateTime { get; set; }
        /// <summary>
        /// 当前版本号
        /// </summary>
        public string CurrentVersion { get;set; }
    }
    /// <summary>
    /// 项目版本修改历史
    /// </summary>
    public class ProjectUpdataHistory {
        /// <summary>
        /// 操作人ID
        /// </summary>
        public string OperatorID { get; set; }
        /// <summary>
        /// 操作人账号
        /// </summary>
        public string OperatorAccount { get; set; }
        /// <summary>
        /// 操作人名称
        /// </summary>
        public string Operator { get; set; }
        /// <summary>
        /// 操作时间
        /// </summary>
        public string OperationTime { get; set; }
        /// <summary>
        /// 操作描述
        /// </summary>
        public string Description { get; set; }
    }
    /// <summary>
    /// 权限信息
    /// </summary>
    public class Permission
    {
        /// <summary>
        /// 用户ID
        /// </summary>
        public string UserID { get; set; }
        /// <summary>
        /// 用户账户
        /// </summary>
        public string UserAccount { get; set; }
        /// <summary>
        /// 用户名称
        /// </summary>
        public string UserName { get; set; }
        /// <summary>
        /// 权限类型
        /// </summary>
        public int PermissionType { get; set; }
    }
    /// <summary>
    /// 元素信息
    /// </summary>
    public class ElementInfo
    {
        /// <summary>
        /// 用户ID
        /// </summary>
        public string UserCode { get; set; }
        /// <summary>
        /// 项目ID
        /// </summary>
        public string ProjectId { get; set; }
        /// <summary>
        /// 元素ID
        /// </summary>
        public string ElementId { get; set; }
    }
    /// <summary>
    /// 项目信息
    /// </summary>
    public class ParameterProjectInfo
    {
        /// <summary>
        /// 用户ID
        /// </summary>
        public string UserCode { get; set; }
        /// <summary>
        /// 项目ID
        /// </summary>
        public string ProjectId { get; set; }
    }
    /// <summary>
    /// 批注参数添加
    /// </summary>
    public class NoteInfo
    {
        /// <summary>
        /// 用户ID
        /// </summary>
        public string UserCode { get; set; }
        /// <summary>
        /// 项目ID
        /// </summary>
        public string ProjectId { get; set; }
        /// <summary>
        /// 数据ID
        /// </summary>
        public string DataId { get; set; }
        /// <summary>
        /// 属性ID
        /// </summary>
        public string PropertyId { get; set; }
    }
    /// <summary>
    /// 批注参数添加
    /// </summary>
    public class NoteAddInfo:NoteInfo
    {
        /// <summary>
        /// 内容
        /// </summary>
        public string Context { get; set; }
    }
    /// <summary>
    /// 批注参数删除
    /// </summary>
    public class NoteDelInfo
    {
        /// <summary>
        /// 用户ID
        /// </summary>
        public string UserCode { get; set; }
        /// <summary>
        /// 批注ID
        /// </summary>
        public string NodeId { get; set; }
    }
    /// <summary>
    /// 版本参数
    /// </summary>
    public class VersionAddInfo
    {
        /// <summary>
        /// 用户ID
        /// </summary>
        public string UserCode { get; set; }
        /// <summary>
        /// 项目ID
        /// </summary>
        public string ProjectId { get; set; }
        /// <summary>
        /// 版本号
        /// </summary>
        public string VersionId { get; set; }
        /// <summary>
        /// 检视人
        /// </summary>
        public string Reviewer { get; set; }
        /// <summary>
        /// 描述
        /// </summary>
        public string Description { get; set; }
    }
    /// <summary>
    /// This is the parameter pair that identifies a review entity for a given user.
    /// </summary>
    public class VersionInfo
    {
        /// <summary>
        /// 用户ID
        /// </summary>
        public string UserCode { get; set; }
        /// <summary>
        /// 检视ID
        /// </summary>
        public string EntityId { get; set; }
    }
    /// <summary>
    /// 检视
    /// </summary>
    public  class ReviewInfo
    {
        /// <summary>
        /// 账户
        /// </summary>
        public string UserCode { get; set; }
        /// <summary>
        /// 检视ID
        /// </summary>
        public string ReviewId { get; set; }
        /// <summary>
        /// 检视结果
        /// </summary>
        public bool IsPass { get; set; }
        /// <summary>
        /// 检视描述
        /// </summary>
        public string Description { get; set; }
    }
    /// <summary>
    /// 检视进度实体
    /// </summary>
    public class ReviewProgressModel
    {
        /// <summary>
        /// 检视人账号
        /// </summary>
        public string UserAccount { get; set; }
        /// <summary>
        /// 检视人姓名
        /// </summary>
        public string UserName { get; set; }
        /// <summary>
        /// 检视描述
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// 检视时间
        /// </summary>
        public string ReviewTime { get; set; }
    }
    /// <summary>
    /// 检视历史追溯
    /// </summary>
    public class VersionDetails
    {
        /// <summary>
        /// 操作ID
        /// </summary>
        public string VersionId { get; set; }
        /// <summary>
        /// 检视描述
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// 检视人
        /// </summary>
        public string Reviewer { get; set; }
        /// <summary>
        /// 审批人集合账户
        /// </summary>
        public List<ReviewDetails> ReviewDetails {get;set;}
    }
    /// <summary>
    /// 审批人集合
    /// </summary>
    public class ReviewDetails
    {
        /// <summary>
        /// 审批人账户
        /// </summary>
        public string ReviewAccount { get; set; }
        /// <summary>
        /// 审批人姓名
        /// </summary>
        public string Reviewer { get; set; }
        /// <summary>
        /// 审批状态
        /// </summary>
        public string ReviewState { get; set; }
  
    }
    /// <summary>
    /// 图形参数
    /// </summary>
    public class DiagramInfo
    {
        /// <summary>
        /// 用户名称
        /// </summary>
        public string UserName { get; set; }
        /// <summary>
        /// 用户ID
        /// </summary>
        public string UserCode { get; set; }
        /// <summary>
        /// 项目ID
        /// </summary>
        public string ProjectId { get; set; }
        /// <summary>
        /// 数据ID
        /// </summary>
        public string DataId { get; set; }
    }
    /// <summary>
    /// This is the parameter set of user, project and data identifiers used to address one data
    /// item.
    /// </summary>
    public class DataInfo
    {
        /// <summary>
        /// 用户ID
        /// </summary>
        public string UserCode { get; set; }
        /// <summary>
        /// 项目ID
        /// </summary>
        public string ProjectId { get; set; }
        /// <summary>
        /// 数据ID
        /// </summary>
        public string DataId { get; set; }
    }
    /// <summary>
    /// 批注模型
    /// </summary>
    public class NoteModel
    {
        /// <summary>
        /// Every field, including the times, starts as an empty string. An empty DeleteTime or
        /// Deleter means those values were never set.
        /// </summary>
        public NoteModel()
        {
            Id = String.Empty;
            ProjectId = String.Empty;
            DataId = String.Empty;
            PropertyId =String.Empty;
            Title = String.Empty;
            Content = String.Empty;
            Noter = String.Empty;
            CreateTime = String.Empty;
            Deleter = String.Empty;
            DeleteTime = String.Empty;
        }
        /// <summary>
        /// ID
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// 项目ID
        /// </summary>
        public string ProjectId { get; set; }
        /// <summary>
        /// 数据ID
        /// </summary>
        public string DataId { get; set; }
        /// <summary>
        /// 数据项ID
        /// </summary>
        public string PropertyId { get; set; }
        /// <summary>
        /// 批注标题
        /// </summary>
        public string Title { get; set; }
        /// <summary>
        /// 批注内容
        /// </summary>
        public string Content { get; set; }
        /// <summary>
        /// 创建人
        /// </summary>
        public string Noter { get; set; }
        /// <summary>
        /// 创建时间
        /// </summary>
        public string CreateTime { get; set; }
        /// <summary>
        /// 删除人
        /// </summary>
        public string Deleter { get; set; }
        /// <summary>
        /// 删除时间
        /// </summary>
        public string DeleteTime { get; set; }
    }

    /// <summary>
    /// 搜索项目信息
    /// </summary>
    public class SearchInfo
    {
        /// <summary>
        /// 用户ID
        /// </summary>
        public string UserCode { get; set; }
        /// <summary>
        /// 创建时间下限
        /// </summary>
        public System.DateTime CreateDateStart { get; set; }
        /// <summary>
        /// 创建时间上限
        /// </summary>
        public System.DateTime CreateDateEnd { get; set; }
        /// <summary>
        /// 创建人
        /// </summary>
        public string Creator { get; set; }
        /// <summary>
        /// 关键字
        /// </summary>
        public string Keyword { get; set; }
    }
    /// <summary>
    /// 团队信息
    /// </summary>
    public class TeamInfo
    {
        /// <summary>
        /// 账户
        /// </summary>
        public string UserCode { get; set; }
        /// <summary>
        /// 分组ID
        /// </summary>
        public string TeamId { get; set; }
        /// <summary>
        /// 分组名称
        /// </summary>
        public string TeamName { get; set; }
    }
    /// <summary>
    /// 团队信息
    /// </summary>
    public class TeamManageData
    {
        /// <summary>
        /// 团队Id
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// 团队名字
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 创建者账户
        /// </summary>
        public string Creator { get; set; }
        /// <summary>
        /// 创建者姓名
        /// </summary>
        public string CreateName { get; set; }
        /// <summary>
        /// 创建时间
        /// </summary>
        public string CreateTime { get; set; }
        /// <summary>
        /// 该组拥有的项目ID连接字符串
        /// </summary>
        public string  projectIds { get; set; }
        /// <summary>
        /// 该组拥有的项目名称连接字符串
        /// </summary>
        public string ProjectNames { get; set; }
        /// <summary>
        /// 账户连接串
        /// </summary>
        public string UserCodes { get; set; }
        /// <summary>
        /// 姓名连接串
        /// </summary>
        public string UserNames { get; set; }
    }
    /// <summary>
    /// 团队关系
    /// </summary>
    public class TeamRelation
    {
        /// <summary>
        /// 团队ID
        /// </summary>
        public string TeamId { get; set; }
        /// <summary>
        /// 记录ID
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// 关系名字
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 账户
        /// </summary>
        public string Account { get; set; }
    }
    /// <summary>
    /// 团队与用户的关系
    /// </summary>
    public class TeamUserRel
    {
        /// <summary>
        /// 用户ID
        /// </summary>
        public string UserCode { get; set; }
        /// <summary>
        /// 团队ID
        /// </summary>
        public string TeamId { get; set; }
        /// <summary>
        /// 团队信息
        /// </summary>
        public List<TeamRelation> TeamRelations { get; set; }
    }
    /// <summary>
    /// 组与项目的关系
    /// </summary>
    public class TeamProjectRel
    {
        /// <summary>
        /// 用户ID
        /// </summary>
        public string UserCode { get; set; }
        /// <summary>
        /// 团队ID
        /// </summary>
        public string TeamId { get; set; }
        /// <summary>
        /// 团队信息
        /// </summary>
        public List<TeamRelation> TeamRelations { get; set; }
    }
    /// <summary>
    /// 用户信息
    /// </summary>
    [Serializable]
    public class UserManageData : CooperationUserModel
    {
        /// <summary>
        /// 创建者姓名
        /// </summary>
        public string CreateName { get; set; }
        /// <summary>
        /// 角色ID
        /// </summary>
        public string RoleIds { get; set; }
        /// <summary>
        /// 角色名字
        /// </summary>
        public string RoleNames { get; set; }
        /// <summary>
        /// 团队ID集合
        /// </summary>
        public string TeamIds { get; set; }
        /// <summary>
        /// 团队名字集合
        /// </summary>
        public string TeamNames { get; set; }

        /// <summary>
        /// Reading gives only the date part in yyyy-MM-dd format. Writing the value back sets
        /// CreateTime to midnight of that date, so a round trip drops the time of day. For example,
        /// 2021-03-04 15:20 reads as "2021-03-04", which sets CreateTime to 2021-03-04 00:00.
        /// </summary>
        public string CreateData { get { return CreateTime.ToString("yyyy-MM-dd"); }
            // A string that cannot be parsed sets CreateTime to DateTime.MinValue rather than
            // throwing.
            set { CreateTime = DeserializeColor(value); }
        }
        /// <summary>
        /// DeserializeColor parses a date string with the current culture. On failure it returns
        /// default(DateTime), which is DateTime.MinValue.
        /// </summary>
        public DateTime DeserializeColor(string dateStr)
        {
            DateTime t;
            // The TryParse result is ignored, so an invalid, empty or null input yields
            // DateTime.MinValue instead of an exception.
            DateTime.TryParse(dateStr, out t);
            return t;
        }
    }
    /// <summary>
    /// 用户信息
    /// </summary>
    public class UserInfo: UserManageData
    {
        /// <summary>
        /// 添加人ID
        /// </summary>
        public string UserCode { get; set; }
    }
    /// <summary>
    /// package权限信息
    /// </summary>
    [Serializable]
    public class PackagePermissionInfo
    {
        /// <summary>
        /// 用户ID
        /// </summary>
        public string UserCode { get; set; }
        /// <summary>
        /// 项目ID
        /// </summary>
        public string ProjectId { get; set; }
        /// <summary>
        /// PACKAGEID
        /// </summary>
        public string PackageId { get; set; }
        /// <summary>
        /// package权限
        /// </summary>
        public List<CooperationPackagePermissionModel> PackagePermissions { get; set; }
    }
    /// <summary>
    /// 项目权限
    /// </summary>
    public class ProjectPermission
    {
        /// <summary>
        /// 用户ID
        /// </summary>
        public string UserCode { get; set; }
        /// <summary>
        /// 项目ID
        /// </summary>
        public string ProjectId { get; set; }
        /// <summary>
        /// 权限
        /// </summary>
        public List<Permission> Permissions { get; set; }
    }
    /// <summary>
    /// 用户权限
    /// </summary>
    public class UserPermission : Permission 
    {
        /// <summary>
        /// 用户ID
        /// </summary>
        public string UserCode { get; set; }
        /// <summary>
        /// 项目ID
        /// </summary>
        public string ProjectId { get; set; }
    }
    /// <summary>
    /// 操作日志
    /// </summary>
    public class OperationLog
    {
        /// <summary>
        /// 项目ID
        /// </summary>
        public string ProjectId { get; set; }
        /// <summary>
        /// 项目名称
        /// </summary>
        public string ProjectName { get; set; }
        /// <summary>
        /// 提交文本
        /// </summary>
        public string SubmitText { get; set; }
        /// <summary>
        /// 提交时间
        /// </summary>
        public DateTime SubmitTime { get; set; }
        /// <summary>
        /// 提交时间
        /// </summary>
        public string SubmitTimeText { get; set; }
        /// <summary>
        /// 用户账户
        /// </summary>
        public string UserAccount { get; set; }
        /// <summary>
        /// 用户名称
        /// </summary>
        public string UserName { get; set; }
    }
    /// <summary>
    /// 待审核项目
    /// </summary>
    public class PendingReview
    {
        /// <summary>
        /// 项目ID
        /// </summary>
        public string ProjectId { get; set; }
        /// <summary>
        /// 项目名称
        /// </summary>
        public string ProjectName { get; set; }
        /// <summary>
        /// 实体ID
        /// </summary>
        public string EntityId { get; set; }
        /// <summary>
        /// 流程ID
        /// </summary>
        public string FlowId { get; set; }
        /// <summary>
        /// 检视描述
        /// </summary>
        public string PendingContent { get; set; }
        /// <summary>
        /// 检视时间
        /// </summary>
        public DateTime ReviewTime { get; set; }
        /// <summary>
        /// 检视时间
        /// </summary>
        public string ReviewTimeText { get; set; }

    }
}
