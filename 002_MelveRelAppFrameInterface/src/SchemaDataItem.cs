/*
 * A SchemaItem for one data item, holding its properties, constraints, abstract and relation
 * flags, origin code, specialization flag and icon at MessagePack keys 8 to 14. SchemaModelItem
 * collects these in SchemaDatas.
 */
using MessagePack;
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace MelveRel.AppFrame.Interface
{
    /// <summary>
    /// Schema数据项
    /// </summary>


    [Serializable]
    [MessagePackObject(false)]
    [JsonSerializable(typeof(SchemaDataItem))]
    public sealed class SchemaDataItem : SchemaItem
	{

		#region 属性
		/// <summary>
		/// Properties and Constraints start null because no constructor creates them, unlike the
		/// lists in SchemaModelItem.
		/// </summary>
		[Key(8)]
		public List<SchemaPropertyItem> Properties { get; set; }

        [Key(9)]
        public List<SchemaConstraintItem> Constraints { get; set; }
        [Key(10)]
        public bool IsAbstract { get; set; }
        [Key(11)]
        public bool IsRelation { get; set; }
        /// <summary>
        /// 0 预置 ，1 分类，2扩展，3特化
        /// </summary>
        [Key(12)]
        public int Origin { get; set; }
        [Key(13)]
        public bool IsSpecialized { get; set; }
        [Key(14)]
        public string Icon { get; set; }
        #endregion
    }
}
