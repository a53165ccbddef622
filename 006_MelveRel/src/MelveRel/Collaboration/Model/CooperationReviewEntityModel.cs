/*
 * Review request record with keys 0 to 8 on its properties. The default constructor empties every
 * string, sets Status to 0, and stamps CreateTime and UpdateTime with separate local DateTime.Now
 * calls.
 */
using MessagePack;
using System;

namespace MelveRel.Collaboration.Model
{
    /// <summary>
    /// Has no copy constructor and no base class; instances are built field by field.
    /// </summary>
    public class CooperationReviewEntityModel
    {
        public CooperationReviewEntityModel()
        {
            Id = string.Empty;
            Initiator = string.Empty;
            Reviewer = string.Empty;
            Description = string.Empty;
            ProjectId = string.Empty;
            VersionId = string.Empty;
            Status = 0;
            CreateTime = DateTime.Now;
            UpdateTime = DateTime.Now;
        }
        [Key(0)] 
        public string Id { get; set; }
        [Key(1)] 
        public string Initiator{ get; set; }
        [Key(2)] 
        public string Reviewer{ get; set; }
        [Key(3)] 
        public string Description{ get; set; }
        [Key(4)] 
        public string ProjectId{ get; set; }
        [Key(5)]
        public string VersionId { get; set; }
        [Key(6)]
        public int Status { get; set; }
        [Key(7)]
        public DateTime CreateTime { get; set; }
        [Key(8)]
        public DateTime UpdateTime { get; set; }
    }
}
