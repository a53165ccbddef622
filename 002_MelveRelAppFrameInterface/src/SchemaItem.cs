/*
 * Base of SchemaDataItem, SchemaPropertyItem, SchemaConstraintItem, SchemaRelationItem and
 * SchemaModelItem. It supplies identity, ownership, names, English and Chinese descriptions and a
 * version at MessagePack keys 0 to 7. Every subclass continues from key 8, so these eight
 * positions must stay fixed for stored data to load.
 */
using MessagePack;
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
namespace MelveRel.AppFrame.Interface
{
    /// <summary>
    /// shcema预设项
    /// </summary>
    [Serializable]
    [MessagePackObject(false)]
    [JsonSerializable(typeof(SchemaItem))]
	public class SchemaItem
    {
        #region  属性

        /// <summary>
        /// MarkId, OwnerId and Id are independent strings; nothing here links them or checks that
        /// they are unique.
        /// </summary>
        [Key(0)]
        public string MarkId { get; set; }

        [Key(1)]
        public string OwnerId { get; set; }
        [Key(2)]
        public string Id { get; set; }
        [Key(3)]
        public string Name { get; set; }
        [Key(4)]
        public string NameAs { get; set; }
        /// <summary>
        /// 英文简述
        /// </summary>
        [Key(5)]
        public string Description { get; set; }
        /// <summary>
        /// 中文简述
        /// </summary>
        [Key(6)]
        public string ChineseDescription { get; set; }
        /// <summary>
        /// 版本
        /// </summary>
        [Key(7)]
        public string Version { get; set; }
        #endregion

    }
}
