/*
 * Iteration record serialized by MessagePack at keys 0 to 8, with no base class and no copy
 * constructor. The default constructor leaves no string null, starts IterationIndex at 0 and
 * stamps ModifyTime with the local clock at construction.
 */
using MessagePack;
using System;

namespace MelveRel.Collaboration.Model
{
    /// <summary>
    /// Each Key index fixes the property's array position in the serialized form, so reordering the
    /// property declarations is harmless but renumbering keys breaks reading data written before.
    /// </summary>
    [MessagePackObject(false)]
    public class CooperationIterationModel
    {
        /// <summary>
        /// 默认构造函数
        /// </summary>
        public CooperationIterationModel()
        {
            ID = string.Empty;
            MainLineProjectId = string.Empty;
            ProjectId = string.Empty;
            Comment = string.Empty;
            RevisionId = string.Empty;
            // Counting starts at 0 here, while CooperationBranchModel starts BranchIndex at 1.
            IterationIndex = 0;
            // HeadFile is a string and starts empty rather than null.
            HeadFile = string.Empty;
            Modifier = string.Empty;
            ModifyTime = DateTime.Now;
        }

        /// <summary>
        /// 迭代ID
        /// </summary>
        [Key(0)]
        public string ID { get; set; }
        /// <summary>
        /// 主线项目ID
        /// </summary>
        [Key(1)]
        public string MainLineProjectId { get; set; }
        /// <summary>
        /// 项目ID
        /// </summary>
        [Key(2)]
        public string ProjectId { get; set; }

        /// <summary>
        /// 注释
        /// </summary>
        [Key(3)]
        public string Comment { get; set; }

        /// <summary>
        /// 版本ID
        /// </summary>
        [Key(4)]
        public string RevisionId { get; set; }
        /// <summary>
        /// 迭代索引编号
        /// </summary>
        [Key(5)]
        public int IterationIndex { get; set; }
        /// <summary>
        /// 是否为当前迭代
        /// </summary>
        [Key(6)]
        public string HeadFile { get; set; }
        /// <summary>
        /// 修改人
        /// </summary>
        [Key(7)]
        public string Modifier { get; set; }
        /// <summary>
        /// 修改时间
        /// </summary>
        [Key(8)]
        public DateTime ModifyTime { get; set; }
    }
}
