/*
 * Holds one team-to-account pairing as two strings, serialized by MessagePack under integer keys 4
 * and 5; a new instance has both strings empty rather than null.
 */
using MessagePack;

namespace MelveRel.Collaboration.Model
{
    /// <summary>
    /// 团队成员关系类
    /// </summary>
    [MessagePackObject(false)]
    public class CooperationTeamUserRelationModel : FirstModel
    {
        public CooperationTeamUserRelationModel()
        {
            TeamID = string.Empty;
            Account = string.Empty;
        }
        [Key(4)]
        public string TeamID { get; set; }
        [Key(5)]
        public string Account { get; set; }
    }
}
