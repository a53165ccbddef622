/*
 * Per-account permission row built on SecondModel, whose keys 0 to 8 leave this class keys 9 to
 * 13. PermissionEqualityCompare treats two rows as the same when DataID, ProjectID and Account
 * match, so ObjectID, PermissionType and every base field play no part in that equality. The copy
 * constructor chains to SecondModel's and then copies all five of its own fields.
 */
using MessagePack;

namespace MelveRel.Collaboration.Model
{
    [MessagePackObject]
    public class CooperationPermissionModel : SecondModel
    {
        public CooperationPermissionModel()
            : base()
        {
            ObjectID = string.Empty;
            DataID = string.Empty;
            Account = string.Empty;
            PermissionType = 0;
            ProjectID = string.Empty;
        }

        public CooperationPermissionModel(CooperationPermissionModel entity)
            : base(entity)
        {
            ObjectID = entity.ObjectID;
            DataID = entity.DataID;
            Account = entity.Account;
            PermissionType = entity.PermissionType;
            ProjectID = entity.ProjectID;
        }

        [Key(9)]
        public string ObjectID { get; set; }
        [Key(10)]
        public string DataID { get; set; }
        [Key(11)]
        public string Account { get; set; }
        [Key(12)]
        public int PermissionType { get; set; }
        [Key(13)]
        public string ProjectID { get; set; }
    }
}
