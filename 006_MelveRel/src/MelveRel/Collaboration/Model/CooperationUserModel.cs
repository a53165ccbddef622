/*
 * Describes a user account with its contact details, creation metadata, department and role,
 * serialized by MessagePack under integer keys 4 to 13 alongside the base class. It can be built
 * empty, with every string declared here set to empty and both times set to the current local
 * time, or copied field by field from another instance.
 */
using MessagePack;
using System;

namespace MelveRel.Collaboration.Model
{
    /// <summary>
    /// 用户信息类
    /// </summary>
    [MessagePackObject(false)]
    public class CooperationUserModel : FirstModel
    {
        public CooperationUserModel() 
        {
            AccName = string.Empty;
            Password = string.Empty;
            Email = string.Empty;
            Tel = string.Empty;
            CreateProjectFlag = false;
            Creator = string.Empty;
            // Each time comes from its own DateTime.Now call, so CreateTime and ModifyTime can
            // differ by a few ticks.
            CreateTime = DateTime.Now;
            ModifyTime = DateTime.Now;
            DepartmentID = string.Empty;
        }
        /// <summary>
        /// Copies every property declared here, RoleID included, after the base constructor has
        /// run; since strings are immutable and DateTime is a value type, later changes to these
        /// properties on the copy do not affect the source.
        /// </summary>
        public CooperationUserModel(CooperationUserModel model)
            :base(model)
        {
            AccName = model.AccName;
            Password = model.Password;
            Email = model.Email;
            Tel = model.Tel;
            CreateProjectFlag = model.CreateProjectFlag;
            Creator = model.Creator;
            CreateTime = model.CreateTime;
            ModifyTime = model.ModifyTime;
            DepartmentID = model.DepartmentID;
            RoleID = model.RoleID;
        }
        /// <summary>
        /// 用户账户
        /// </summary>
        [Key(4)]
        public string AccName { get; set; }
        /// <summary>
        /// 密码
        /// </summary>
        [Key(5)]
        public string Password { get; set; }
        /// <summary>
        /// 邮箱
        /// </summary>
        [Key(6)]
        public string Email { get; set; }
        /// <summary>
        /// 电话
        /// </summary>
        [Key(7)]
        public string Tel { get; set; }
        /// <summary>
        /// 是否拥有创建项目权限
        /// </summary>
        [Key(8)]
        public bool CreateProjectFlag { get; set; }
        /// <summary>
        /// 创建者
        /// </summary>
        [Key(9)]
        public string Creator { get; set; }
        /// <summary>
        /// 创建时间
        /// </summary>
        [Key(10)]
        public DateTime CreateTime { get; set; }
        /// <summary>
        /// 修改时间
        /// </summary>
        [Key(11)]
        public DateTime ModifyTime { get; set; }

        /// <summary>
        /// 部门ID
        /// </summary>
        [Key(12)]
        public string DepartmentID { get; set; }
        /// <summary>
        /// 角色ID
        /// </summary>
        [Key(13)]
        public string RoleID { get;set;} = string.Empty;
    }
}
