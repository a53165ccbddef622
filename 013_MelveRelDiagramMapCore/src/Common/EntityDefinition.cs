/*
 * A name/value node with a child list, forming the tree that CommonFun converts to and from XML.
 * The child Collection is created once per node and exposed directly, so callers fill it in place.
 * Its ReadValueFrom delegates to CommonFun.ReadValueFrom with the same exact-name matching.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelveRel.DiagramMap.Core.Common
{
    /// <summary>
    /// 存储实体：一个名称、一个文本值和下级实体表，是图元读写（WriteValueTo / ReadValueFrom）
    /// 和图文件 XML 之间的中间结构
    /// </summary>
    public class EntityDefinition
    {
        /// <summary>
        /// 实体表
        /// </summary>
        public class Collection : List<EntityDefinition>
        {
            public Collection()
            {
            }

            /// <summary>
            /// Copies the given entities into a new list; the entity objects themselves are shared,
            /// not cloned.
            /// </summary>
            public Collection(IEnumerable<EntityDefinition> items) : base(items)
            {
            }

            /// <summary>
            /// 把每个名为name的实体依次交给action处理；read为false或没有该实体时什么也不做
            /// </summary>
            public void ReadValueFrom(string name, Action<EntityDefinition> action, bool read = true)
            {
                CommonFun.ReadValueFrom(this, name, action, read);
            }
        }

        private readonly Collection m_entities = new Collection();

        public EntityDefinition(string name, string value)
        {
            Name = name;
            Value = value;
        }

        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 值
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// 下级实体
        /// </summary>
        public Collection Entities => m_entities;

        public override string ToString()
        {
            // Example: ("width", "12") prints width=12, and a null value prints width= because
            // string concatenation treats null as empty.
            return Name + "=" + Value;
        }
    }
}
