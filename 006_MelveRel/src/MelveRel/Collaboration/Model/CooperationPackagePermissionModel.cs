/*
 * Package-level permission row with no base class, serialized by MessagePack at keys 0 to 9 and
 * compared by PackagePermissionEqualityCompare, which looks only at ID. The default constructor
 * empties all strings, sets PermissionType to 0 and IsAllChild to false, and stamps CreateTime and
 * ModifyTime from two separate DateTime.Now calls.
 */
using MessagePack;
using System;

namespace MelveRel.Collaboration.Model
{
    [MessagePackObject]
    public class CooperationPackagePermissionModel
    {
        public CooperationPackagePermissionModel()
        {
            ID = string.Empty;
            ProjectId = string.Empty;
            PackageId = string.Empty;
            UserId = string.Empty;
            PermissionType = 0;
            IsAllChild = false;
            Creator = string.Empty;
            CreateTime = DateTime.Now;
            Modifier = string.Empty;
            ModifyTime = DateTime.Now;
        }
        [Key(0)]
        public string ID { get; set; }
        [Key(1)]
        public string ProjectId { get; set; }
        [Key(2)]
        public string PackageId { get; set; }
        [Key(3)]
        public string UserId { get; set; }
        [Key(4)]
        public int PermissionType { get; set; }
        [Key(5)]
        public bool IsAllChild { get; set; }
        [Key(6)]
        public string Creator { get; set; }
        [Key(7)]
        public DateTime CreateTime { get; set; }
        [Key(8)]
        public string Modifier { get; set; }
        [Key(9)]
        public DateTime ModifyTime { get; set; }
    }
}
