/*
 * Revision record serialized by MessagePack at keys 0 to 14, with no base class and no copy
 * constructor. The default constructor sets every string, HeadFile included, to empty and stamps
 * ModifyTime with the local clock, so no property starts null.
 */
using MessagePack;
using System;

namespace MelveRel.Collaboration.Model
{
    [MessagePackObject(false)]
    public class CooperationRevisionModel
    {
        public CooperationRevisionModel()
        {
            ID = string.Empty;
            MainLineProjectId = string.Empty;
            ProjectId = string.Empty;
            Name = string.Empty;
            Comment = string.Empty;
            BranchId = string.Empty;
            Modifier = string.Empty;
            ModifyTime = DateTime.Now;
            FromBranchId = string.Empty;
            FromBranch = string.Empty;
            FromRevisionId = string.Empty;
            FromRevision = string.Empty;
            FromIterationId = string.Empty;
            FromIteration = string.Empty;
            HeadFile = string.Empty;
        }

        [Key(0)]
        public string ID { get; set; }
        /// <summary>
        /// 主线项目ID
        /// </summary>
        [Key(1)]
        public string MainLineProjectId { get; set; }
        /// <summary>
        /// 分支项目ID
        /// </summary>
        [Key(2)]
        public string ProjectId { get; set; }
        [Key(3)]
        public string Name { get; set; }
        [Key(4)]
        public string Comment { get; set; }
        [Key(5)]
        public string BranchId { get; set; }
        [Key(6)]
        public string Modifier { get; set; }
        [Key(7)]
        public DateTime ModifyTime { get; set; }

        /// <summary>
        /// Keys 8 to 13 match CooperationBranchModel's From fields key for key, so the same From
        /// values sit at the same serialized positions in both types.
        /// </summary>
        [Key(8)]
        public string FromBranchId { get; set; }
        [Key(9)]
        public string FromBranch { get; set; }
        [Key(10)]
        public string FromRevisionId { get; set; }
        [Key(11)]
        public string FromRevision { get; set; }
        [Key(12)]
        public string FromIterationId { get; set; }
        [Key(13)]
        public string FromIteration { get; set; }
        /// <summary>
        /// HeadFile at key 14 is the only key past the From block; CooperationIterationModel also
        /// has a HeadFile, but at key 6.
        /// </summary>
        [Key(14)]
        public string HeadFile { get; set; }
    }
}
