using System;
using System.Collections.Generic;

namespace GARVELIO.MelveRel.DataService
{
    /// <summary>
    /// 自动生成图数据实体类
    /// </summary>
    public class AutoCreateViewCustomEntity 
    {
        /// <summary>
        /// Unlike the diagram entity, ModelIds and LineModelIds are left null here, so callers must
        /// create the lists before adding ids.
        /// </summary>
        public AutoCreateViewCustomEntity()
        {
            // Each view entity gets a new GUID string as its id when it is constructed.
            EntityId = Guid.NewGuid().ToString();
          
        }

        /// <summary>
        /// 实体Id
        /// </summary>
        public string EntityId { get; set; }

        /// <summary>
        /// 图的类型
        /// </summary>
        public SysMlDiagramType ViewType { get; set; }

        /// <summary>
        /// 图的拥有者
        /// </summary>
        public string ViewOwnerId { get; set; }

        /// <summary>
        /// 节点模型
        /// </summary>
        public List<string> ModelIds { get; set; }
        /// <summary>
        /// 连接线模型
        /// </summary>
        public List<string> LineModelIds { get; set; }
    }
}
