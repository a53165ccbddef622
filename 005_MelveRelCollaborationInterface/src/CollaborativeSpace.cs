/*
 * Holds a collaboration workspace's name, id and permission code; ToString returns only the name,
 * so lists display it.
 */
using System;
using System.Text.Json.Serialization;

namespace MelveRel.Collaboration.Interface
{
    [Serializable]
    public class CollaborativeSpace
    {
        public string SpaceName { get; set; }

        public string SpaceId { get; set; }

        public int PermissionType {  get; set; }    
        public override string ToString()
        {
            return SpaceName;
        }
    }
}
