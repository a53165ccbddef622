/*
 * A control definition with a read-only flag, a visibility code, the control type, the data source
 * type, specification text and its purpose code, at MessagePack keys 0 to 5. SchemaPropertyItem
 * refers to one through its Control member.
 */
using MessagePack;
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace MelveRel.AppFrame.Interface
{
    /// <summary>
    /// 控件定义
    /// </summary>
   
    [Serializable]
    [MessagePackObject(false)]
    [JsonSerializable(typeof(SchemaControl))]
    public sealed class SchemaControl
    {
		#region 属性
		[Key(0)]
		public bool IsReadOnly { get; set; }
		
        /// <summary>
        /// Visblity and SpecPurpose are plain integers, and nothing here limits them to a set of
        /// values.
        /// </summary>
        [Key(1)]
		public int Visblity { get; set; }


		/// <summary>
		/// 控件类型
		/// </summary>
        [Key(2)]
		public string ControlType { get; set; }
        /// <summary>
        /// 数据来源类型
        /// </summary>
        [Key(3)]

        public string DataSourceType { get; set; }
        /// <summary>
        /// 规范内容
        /// </summary>
        [Key(4)]
        public string Specification { get; set; }
        /// <summary>
        /// 规范用途
        /// </summary>
		[Key(5)]
		public int SpecPurpose { get; set; }
        #endregion
    }
}
