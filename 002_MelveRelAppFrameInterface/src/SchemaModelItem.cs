/*
 * A SchemaItem that bundles a model's data items and the relations between them, at MessagePack
 * keys 8 and 9. The constructor creates both lists empty, so items can be added at once.
 */
using MessagePack;
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace MelveRel.AppFrame.Interface
{
    /// <summary>
    /// 模式的模型⽅式
    /// </summary>
    /// 

    [Serializable]
    [MessagePackObject(false)]
    [JsonSerializable(typeof(SchemaModelItem))]
    public sealed class SchemaModelItem : SchemaItem
    {
        #region 属性

        [Key(8)]
        public List<SchemaDataItem> SchemaDatas { get; set; }
        [Key(9)]
        public List<SchemaRelationItem> SchemaRelations { get; set; }
        public SchemaModelItem()
        {
            SchemaDatas = new List<SchemaDataItem>();
            SchemaRelations = new List<SchemaRelationItem>();
        }
        #endregion
    }
}
