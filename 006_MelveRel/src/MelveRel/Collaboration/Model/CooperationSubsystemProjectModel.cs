/*
 * Subsystem project record with no base class, serialized by MessagePack at keys 0 to 7. Its only
 * constructor sets all eight string properties to empty, so a fresh instance never holds null, and
 * there is no copy constructor.
 */
using MessagePack;

namespace MelveRel.Collaboration.Model
{
    [MessagePackObject(false)]
    public class CooperationSubsystemProjectModel
    {
        public CooperationSubsystemProjectModel()
        {
            Id = string.Empty;
            ProjectId = string.Empty;
            Name = string.Empty;
            ProjectNumber = string.Empty;
            AllocationPackage = string.Empty;
            MasterProject = string.Empty;
            SubItem = string.Empty;
            SubItemName = string.Empty;
        }

        [Key(0)]
        public string Id { get; set; }
        [Key(1)]
        public string ProjectId { get; set; }
        [Key(2)]
        public string Name { get; set; }
        [Key(3)]
        public string ProjectNumber { get; set; }
        [Key(4)]
        public string AllocationPackage { get; set; }
        [Key(5)]
        public string MasterProject { get; set; }

        [Key(6)]
        public string SubItem { get; set; }

        [Key(7)]
        public string SubItemName { get; set; }
    }
}
