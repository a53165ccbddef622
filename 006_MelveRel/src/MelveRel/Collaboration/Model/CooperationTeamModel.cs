/*
 * Team record extending FirstModel with keys 4 to 7. The default constructor empties Manager and
 * Creator and stamps both times with separate DateTime.Now calls; there is no copy constructor.
 */
using MessagePack;
using System;

namespace MelveRel.Collaboration.Model
{
    [MessagePackObject]
    public class CooperationTeamModel : FirstModel
    {
        public CooperationTeamModel()
            : base()
        {
            Manager = string.Empty;
            Creator = string.Empty;
            CreateTime = DateTime.Now;
            ModifyTime = DateTime.Now;
        }

        [Key(4)]
        public string Manager { get; set; }
        [Key(5)]
        public string Creator { get; set; }
        [Key(6)]
        public DateTime CreateTime { get; set; }
        [Key(7)]
        public DateTime ModifyTime { get; set; }
    }
}
