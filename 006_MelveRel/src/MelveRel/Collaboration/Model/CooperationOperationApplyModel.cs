using MessagePack;
using System;

namespace MelveRel.Collaboration.Model
{
    /// <summary>
    /// Keys start at 4 after the base's 0 to 3.
    /// </summary>
    [MessagePackObject]
    public class CooperationOperationApplyModel : FirstModel
    {
        /// <summary>
        /// 流程类型
        /// （1：协同空间脱管申请）
        /// （2：回收流程（协同空间下申请成品库））
        /// （4：回收流程（主线对象申请成品库））
        /// （8：回收流程（变型申请重新选型）
        /// （16：回收流程（弃用申请））
        /// </summary>
        [Key(4)] 
        public int ApplyType { get; set; } = 0;

        /// <summary>
        /// 表名
        /// </summary>
        [Key(5)] 
        public string TableName { get; set; } = string.Empty;

        /// <summary>
        /// 申请原因
        /// </summary>
        [Key(6)] 
        public string ApplyReason { get; set; } = string.Empty;

        /// <summary>
        /// 申请人账号
        /// </summary>
        [Key(7)] 
        public string Creator { get; set; } = string.Empty;

        /// <summary>
        /// 创建时间
        /// </summary>
        [Key(8)] 
        public DateTime CreateTime { get; set; } = DateTime.Now;

        /// <summary>
        /// 审批人账号
        /// </summary>
        [Key(9)] 
        public string SecurityAdmin { get; set; } = string.Empty;

        /// <summary>
        /// 审批原因
        /// </summary>
        [Key(10)] 
        public string ApproveReason { get; set; } = string.Empty;

        /// <summary>
        /// 修改人账号
        /// </summary>
        [Key(11)] 
        public string Modifier { get; set; } = string.Empty;

        /// <summary>
        /// 修改时间
        /// </summary>
        [Key(12)] 
        public DateTime ModifyTime { get; set; } = DateTime.Now;

        /// <summary>
        /// 项目ID
        /// </summary>
        [Key(13)]
        public string ProjectId { get; set; }
    }
}
