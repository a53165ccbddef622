/*
 * Branch record for MessagePack serialization with integer keys 0 to 13, so each property lands at
 * a fixed array position and renumbering a key breaks reading data written before. The default
 * constructor fills every string with empty so nothing starts null, stamps ModifyTime with the
 * local clock and starts BranchIndex at 1. It has no copy constructor and no base class.
 */
using MessagePack;
using System;

namespace MelveRel.Collaboration.Model
{
    [MessagePackObject(false)]
    public class CooperationBranchModel
    {
        public CooperationBranchModel()
        {
            ID = string.Empty;
            ProjectId = string.Empty;
            MainLineProjectId = string.Empty;
            Name = string.Empty;
            // Branch numbering starts at 1 here, unlike CooperationIterationModel, whose
            // IterationIndex starts at 0.
            BranchIndex = 1;
            Comment = string.Empty;
            Modifier = string.Empty;
            ModifyTime = DateTime.Now;

            FromBranchId = string.Empty;
            FromBranch = string.Empty;
            FromRevisionId = string.Empty;
            FromRevision = string.Empty;
            FromIterationId = string.Empty;
            FromIteration = string.Empty;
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
        /// <summary>
        /// 分支索引
        /// </summary>
        [Key(3)]
        public int BranchIndex { get; set; }
        [Key(4)]
        public string Name { get; set; }
        [Key(5)]
        public string Comment { get; set; }
        [Key(6)]
        public string Modifier { get; set; }
        [Key(7)]
        public DateTime ModifyTime { get; set; }

        /// <summary>
        /// Keys 8 to 13 pair each From…Id with its display value in exactly the layout
        /// CooperationRevisionModel uses at the same keys, so the same From values sit at the same
        /// serialized positions in both types.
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
    }
}
