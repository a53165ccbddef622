/*
 * Annotation record serialized by MessagePack at keys 0 to 10, with no base class. The default
 * constructor sets every string to empty, CreateTime to the local clock and State to 0, the value
 * the State comment lists as normal. DeleteTime is never set there, so a new note carries
 * default(DateTime), that is DateTime.MinValue, until assigned.
 */
using MessagePack;
using System;

namespace MelveRel.Collaboration.Model
{
    [MessagePackObject(false)]
    public class CooperationNoteModel
    {
        public CooperationNoteModel()
        {
            Id = string.Empty;

            ProjectId = string.Empty;

            DataId = string.Empty;

            PropertyId = string.Empty;

            Title = string.Empty;

            Content = string.Empty;

            Noter = string.Empty;

            // Local time from DateTime.Now, not UTC.
            CreateTime = DateTime.Now;

            State = 0;

            // Nothing in this class keeps Deleter, DeleteTime and State in step; each one is set
            // independently of the others.
            Deleter = string.Empty;
        }
        /// <summary>
        /// 批注标识
        /// </summary>
        [Key(0)]
        public string Id { get; set; }
        /// <summary>
        /// 项目标识
        /// </summary>
        [Key(1)]
        public string ProjectId { get; set; }
        /// <summary>
        /// 对象标识
        /// </summary>
        [Key(2)]
        public string DataId { get; set; }
        /// <summary>
        /// 属性标识
        /// </summary>
        [Key(3)]
        public string PropertyId { get; set; }
        /// <summary>
        /// 标题
        /// </summary>
        [Key(4)] 
        public string Title { get; set; }
        /// <summary>
        /// 批注内容
        /// </summary>
        [Key(5)] 
        public string Content { get; set; }
        /// <summary>
        /// 批注人账号
        /// </summary>
        [Key(6)]
        public string Noter { get; set; }
        /// <summary>
        /// 发起时间
        /// </summary>
        [Key(7)]
        public DateTime CreateTime { get; set; }
        /// <summary>
        /// 状态（0正常，1 删除状态）
        /// </summary>
        [Key(8)]  
        public int State { get; set; }
        /// <summary>
        /// 删除人账号
        /// </summary>
        [Key(9)]
        public string Deleter { get; set; }
        /// <summary>
        /// 删除时间
        /// </summary>
        [Key(10)]
        public DateTime DeleteTime { get; set; }
      
    }
}
