/*
 * Defines a MessagePack-serializable role that adds description and rights text to FirstModel, and
 * shows its Name as its string form.
 */
using MessagePack;
using System;
namespace MelveRel.Collaboration.Model
{
    [MessagePackObject]
    public class CooperationRoleModel : FirstModel
    {
        /// <summary>
        /// Key indexes fix each field's serialized position, so changing them breaks reading
        /// previously stored data.
        /// </summary>
        [Key(4)]
        public String Description { get; set; } = String.Empty;
        [Key(5)]
        public String Rights { get; set; } = String.Empty;

        public CooperationRoleModel()
        {
            
        }

        public override String ToString()
        {
            return Name;
        }
    }
}
