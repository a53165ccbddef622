/*
 * One detail row of an operation application, extending FirstModel with keys 4 to 9 after the base
 * keys 0 to 3. It has no explicit constructor, so the implicit one runs the property initializers
 * and then FirstModel's default constructor, leaving every string empty and OperaType at 0.
 */
using MessagePack;

namespace MelveRel.Collaboration.Model
{
    [MessagePackObject]
    public class CooperationOperationApplyDetailModel : FirstModel
    {
        /// <summary>
        /// 申请ID
        /// </summary>
        [Key(4)] 
        public string ApplyID { get; set; } = string.Empty;

        /// <summary>
        /// 操作类型（0：没有操作，1：脱管，2：回库, 4:回收，8：弃用）
        /// </summary>
        [Key(5)] 
        public int OperaType { get; set; } = 0;

        /// <summary>
        /// 表名
        /// </summary>
        [Key(6)] 
        public string TableName { get; set; } = string.Empty;

        /// <summary>
        /// 目标数据（对象、项目、迭代和版本的ID）
        /// </summary>
        [Key(7)] 
        public string TargetDataID { get; set; } = string.Empty;

        /// <summary>
        /// 申请数据（序列化操作后所有数据）
        /// </summary>
        [Key(8)] 
        public string ApplyData { get; set; } = string.Empty;

        /// <summary>
        /// 原始数据（字段原始和不能数据，主要列脱管时（和ApplyData的区别是ApplyData中未保留的数据））
        /// </summary>
        [Key(9)]
        public string OriginalData { get; set; } = string.Empty;
    }
}
