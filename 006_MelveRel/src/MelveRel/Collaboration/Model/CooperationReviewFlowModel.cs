/*
 * One review step holding an EntityId, a reviewer and a pass flag, with keys 0 to 7 and SortIndex
 * starting at 0.
 */
using MessagePack;
using System;

namespace MelveRel.Collaboration.Model
{
    public class CooperationReviewFlowModel
    {
        public CooperationReviewFlowModel()
        {
            Id = string.Empty;
            EntityId = string.Empty;
            Reviewer = string.Empty;
            IsPass = false;
            Description = string.Empty;
            ReviewTime = DateTime.Now;
            State= false;
            SortIndex = 0;
            // This second assignment wins, so a new step ends with ReviewTime at DateTime.MinValue
            // rather than the current time set a few lines up.
            ReviewTime = DateTime.MinValue;
        }

        [Key(0)]
        public string Id { get; set; }
        [Key(1)]
        public string EntityId { get; set; }
        [Key(2)]
        public string Reviewer { get; set; }
        [Key(3)]
        public bool IsPass { get; set; }
        [Key(4)]
        public string Description { get; set; }
        [Key(5)]
        public DateTime ReviewTime { get; set; }
        [Key(6)]
        public bool State { get; set; }
        [Key(7)]
        public int SortIndex { get; set; }
    }
}
