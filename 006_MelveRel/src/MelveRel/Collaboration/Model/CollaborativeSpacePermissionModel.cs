/*
 * Permission entry for a collaborative space: FirstModel's fields plus a PermissionType integer,
 * stored at key 4 right after the base keys 0 to 3.
 */
using MessagePack;

namespace MelveRel.Collaboration.Model
{
    [MessagePackObject]
    public class CollaborativeSpacePermissionModel : FirstModel
    {
        public CollaborativeSpacePermissionModel()
            : base()
        {
            PermissionType = 0;
        }

        public CollaborativeSpacePermissionModel(CollaborativeSpacePermissionModel model)
            : base(model)
        {
            PermissionType = model.PermissionType;
        }

        [Key(4)]
        public int PermissionType { get; set; }
    }
}
