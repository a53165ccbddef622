/*
 * A SchemaItem that links a source and a target by id, with a relation type string, at MessagePack
 * keys 8 to 10. Nothing here checks that either id matches an existing item.
 */
using MessagePack;
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace MelveRel.AppFrame.Interface
{
    /// <summary>
    /// schema关联项
    /// </summary>

    [Serializable]
    [MessagePackObject(false)]
    [JsonSerializable(typeof(SchemaRelationItem))]
    public sealed class SchemaRelationItem : SchemaItem
    {
        #region 属性

        [Key(8)]
        public string SourceId { get; set; }

        [Key(9)]
        public string TargetId { get; set; }
        [Key(10)]
        public string RelationType { get; set; }


		#endregion
	}
}
