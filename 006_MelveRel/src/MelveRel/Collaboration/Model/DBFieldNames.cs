using System;

namespace MelveRel.Collaboration.Model
{
    /// <summary>
    /// 数据库字段
    /// </summary>
    public class DBFieldNames
    {
        /// <summary>
        /// ID
        /// </summary>
        public static readonly string ID = "ID";
        /// <summary>
        /// 映射集名称
        /// </summary>
        public static readonly string Name = "Name";
        /// <summary>
        /// 映射集类型
        /// </summary>
        public static readonly string Type = "Type";
        /// <summary>
        /// Recision登陆名
        /// </summary>
        public static readonly string Recision = "Recision";
        /// <summary>
        /// 签名
        /// </summary>
        public static readonly string Title = "Title";
        /// <summary>
        /// 协同空间
        /// </summary>
        public static readonly string CollaborativeSpace = "CollaborativeSpace";
        /// <summary>
        /// 对象ID
        /// </summary>
        public static readonly string ObjectID = "ObjectID";
        /// <summary>
        /// 项目名称
        /// </summary>
        public static readonly string ProjectName = "ProjectName";
        /// <summary>
        /// 项目简称
        /// </summary>
        public static readonly string ShortName = "ShortName";
        /// <summary>
        /// 数据类型
        /// </summary>
        public static readonly string DataType = "DataType";
        /// <summary>
        /// 映射文件
        /// </summary>
        public static readonly string MapFile = "MapFile";
        /// <summary>
        /// 数据名称
        /// </summary>
        public static readonly string DataName = "DataName";
        /// <summary>
        /// 数据详情
        /// </summary>
        public static readonly string DataDetail = "DataDetail";
        /// <summary>
        /// 项目ID
        /// </summary>
        public static readonly string ProjectID = "ProjectID";
        /// <summary>
        /// 所有者ID
        /// </summary>
        public static readonly string OwnerID = "OwnerID";
        /// <summary>
        /// 图片路径
        /// </summary>
        public static readonly string PictureFile = "PictureFile";
        /// <summary>
        /// 修改时间
        /// </summary>
        public static readonly string Modified = "Modified";
        /// <summary>
        /// 所有者账户
        /// </summary>
        public static readonly string Owner = "Owner";
        /// <summary>
        /// 账户名称
        /// </summary>
        public static readonly string AccName = "AccName";
        /// <summary>
        /// 权限类型
        /// </summary>
        public static readonly string PermissionType = "PermissionType";
        /// <summary>
        /// 包ID
        /// </summary>
        public static readonly string PkgID = "PkgID";
        /// <summary>
        /// 项目类型
        /// </summary>
        public static readonly string ItemType = "ItemType";
        /// <summary>
        /// 密码
        /// </summary>
        public static readonly string Password = "Password";
        /// <summary>
        /// 权限
        /// </summary>
        public static readonly string Rights = "Rights";
        /// <summary>
        /// IP地址
        /// </summary>
        public static readonly string IP = "IP";
        /// <summary>
        /// MAC地址
        /// </summary>
        public static readonly string MAC = "MAC";
        /// <summary>
        /// 连接时间
        /// </summary>
        public static readonly string ConnectTime = "ConnectTime";
        /// <summary>
        /// 管理员账户
        /// </summary>
        public static readonly string Manager = "Manager";
        /// <summary>
        /// 团队ID
        /// </summary>
        public static readonly string TeamID = "TeamID";
        /// <summary>
        /// 数据ID
        /// </summary>
        public static readonly string DataID = "DataID";
        /// <summary>
        /// 账户
        /// </summary>
        public static readonly string Account = "Account";
        /// <summary>
        /// 提交文本
        /// </summary>
        public static readonly string SubmitText = "SubmitText";
        /// <summary>
        /// 提交时间
        /// </summary>
        public static readonly string SubmitTime = "SubmitTime";
        /// <summary>
        /// 标签
        /// </summary>
        public static readonly string SubmitLabel = "SubmitLabel";
        /// <summary>
        /// 项目Id
        /// </summary>
        public static readonly string ProjectId = "ProjectId";
        /// <summary>
        /// 母项目ID
        /// </summary>
        public static readonly string MasterProject = "MasterProject";
        /// <summary>
        /// 支线ID
        /// </summary>
        public static readonly string BranchId = "BranchId";
        /// <summary>
        /// 版本ID
        /// </summary>
        public static readonly string RevisionId = "RevisionId";
        /// <summary>
        /// 主线项目Id
        /// </summary>
        public static readonly string MainLineProjectId = "MainLineProjectId";

        /// <summary>
        /// 需要存储BLOB字段
        /// </summary>
        public static readonly string[] ByteArrayFields = new string[] { MapFile, PictureFile };
        /// <summary>
        /// 进行删除操作需要的where条件字段
        /// </summary>
        public static readonly string[] DeleteWhereFields = new string[] { ObjectID, CollaborativeSpace, ProjectID, OwnerID, PkgID, AccName, ID };
    }
}
