/*
 * Describes one database operation sent in MessagePack form: a table name, the condition and set
 * field-value maps, the operation type and a list for returned strings. A new instance is an
 * Insert with an empty table name and empty collections.
 */
using MessagePack;
using System.Collections.Generic;

namespace MelveRel.Collaboration.Model
{
    /// <summary>
    /// 数据库操作实体类
    /// </summary>
    [MessagePackObject]
    public class DataBaseOperateModel
    {
        public DataBaseOperateModel()
        {
            Results = new List<string>();
            OperaType = OperateType.Insert;
            ConditionDics = new Dictionary<string, object>();
            SetDics = new Dictionary<string, object>();
            TableName = string.Empty;
        }

        /// <summary>
        /// Builds a new list and new dictionaries, so adding or removing entries on the copy leaves
        /// the source unchanged, but the object values inside the dictionaries are still shared; a
        /// source with a null collection makes the List or Dictionary constructor throw
        /// ArgumentNullException.
        /// </summary>
        public DataBaseOperateModel(DataBaseOperateModel entity)
        {
            this.Results = new List<string>(entity.Results);
            this.OperaType = entity.OperaType;
            this.ConditionDics = new Dictionary<string, object>(entity.ConditionDics);
            this.SetDics = new Dictionary<string, object>(entity.SetDics);
            this.TableName = entity.TableName;
        }

        /// <summary>
        /// 表名称
        /// </summary>
        [Key(0)]
        public string TableName { get; set; }
        /// <summary>
        /// 条件的字段和数值
        /// </summary>
        [Key(1)]
        public Dictionary<string, object> ConditionDics { get; set; }
        /// <summary>
        /// 查询结果
        /// </summary>
        [Key(2)]
        public List<string> Results { get; set; }
        /// <summary>
        /// 修改的字段和数值
        /// </summary>
        [Key(3)]
        public Dictionary<string, object> SetDics { get; set; }
        /// <summary>
        /// 数据库操作类型
        /// </summary>
        [Key(4)]
        public OperateType OperaType { get; set; }
    }
}
