/*
 * A plain record for one project perspective. It holds a name, the ProjectPerspective value that
 * PerspectiveMode's indexer matches on, and three string arrays for required resources, hidden
 * types and hidden diagrams, all null until set.
 */
using System;
using MessagePack;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace MelveRel.AppFrame.Interface
{
    [Serializable]
    [MessagePackObject(false)]
    [JsonSerializable(typeof(PerspectiveItem))]
    public sealed class PerspectiveItem
    {
        [Key(0)]
        public string Name { get; set; }

        [Key(1)]
        public ProjectPerspective ProjectPerspective { get; set; }

        [Key(2)]
        public string[] RequiredResources { get; set; }
        [Key(3)]
        public string[] HiddenTypes { get; set; }
        [Key(4)]
        public string[] HiddenDiagrams { get; set; }


    }
}
