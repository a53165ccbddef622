/*
 * A SchemaItem for one property: access state, default value, a redefinition of an inherited
 * property, feature codes, additional-target settings and an optional SchemaControl, at
 * MessagePack keys 8 to 15. DefaultValue is kept as text whatever the property's type.
 */
using System;
using MessagePack;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace MelveRel.AppFrame.Interface
{
    /// <summary>
    /// 属性项
    /// </summary>
    [Serializable]
    [MessagePackObject(false)]
    [JsonSerializable(typeof(SchemaPropertyItem))]
    public class SchemaPropertyItem : SchemaItem
	{
		#region 属性
        /// <summary>
        /// 访问状态
        /// </summary>
		[Key(8)]
		public int State { get; set; }
        /// <summary>
        /// 默认值
        /// </summary>
        [Key(9)]

		public string DefaultValue { get; set; }
        /// <summary>
        /// 继承项重定义属性
        /// </summary>
        [Key(10)]
		public string Redefinition { get; set; }
		
        [Key(11)]
		public int Feature { get; set; }
        
        
        /// <summary>
        /// IsAdditional, AdditionalTarget and AdditionalFeature are stored independently, and
        /// nothing here requires a target when the flag is set.
        /// </summary>
        [Key(12)]
        public bool IsAdditional { get; set; }

        [Key(13)]
        public string AdditionalTarget { get; set; }
		
        [Key(14)]
        public int AdditionalFeature { get; set; }

        /// <summary>
        /// 控件定义
        /// </summary>

		[Key(15)]
		public SchemaControl Control { get; set; }


		#endregion
	}
}
