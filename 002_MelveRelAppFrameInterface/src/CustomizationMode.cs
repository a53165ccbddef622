using MessagePack;
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace MelveRel.AppFrame.Interface
{
    /// <summary>
    /// 自定义模式：全部自定义项及其之间的关系（如 generalization）。
    /// </summary>
    [Serializable]
    [MessagePackObject(false)]
    [JsonSerializable(typeof(CustomizationMode))]
    public sealed class CustomizationMode
    {
        /// <summary>
        /// Both lists start empty, not null.
        /// </summary>
        public CustomizationMode()
        {
            Customizations = new List<CustomizationItem>();
            Relations = new List<SchemaRelationItem>();
        }

        [Key(0)]
        public List<CustomizationItem> Customizations { get; set; }

        [Key(1)]
        public List<SchemaRelationItem> Relations { get; set; }
    }
}
