/*
 * A SchemaItem that adds a constraint expression and the name of its language, at MessagePack keys
 * 8 and 9 after the base keys 0 to 7. SchemaDataItem holds these in its Constraints list.
 */
using MessagePack;
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace MelveRel.AppFrame.Interface
{
    /// <summary>
    /// 约束项
    /// </summary>
   
    [Serializable]
    [MessagePackObject(false)]
    [JsonSerializable(typeof(SchemaConstraintItem))]
    public sealed class  SchemaConstraintItem : SchemaItem
	{
		#region 属性

		[Key(8)]
		public string Expression { get; set; }

        [Key(9)]
        public string Language { get; set; }


		#endregion
	}
}
