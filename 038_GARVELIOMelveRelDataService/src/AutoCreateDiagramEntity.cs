using MelveRel.AppFrame.Interface;
using System;
using System.Collections.Generic;

namespace GARVELIO.MelveRel.DataService
{
    /// <summary>
    /// 自动生成图数据实体类
    /// </summary>
    public class AutoCreateDiagramEntity
    {
        /// <summary>
        /// Every new instance gets its own id and two empty lists, so callers can add node and
        /// connector models straight away without checking for null.
        /// </summary>
        public AutoCreateDiagramEntity()
        {
            // A fresh GUID string per instance, so two entities built at the same moment never
            // share an id.
            EntityId = Guid.NewGuid().ToString();
            ModelDatas = new List<DataItem>();
            LineModelDatas = new List<DataItem>();
        }

        /// <summary>
        /// 实体Id
        /// </summary>
        public string EntityId { get; set; }

        /// <summary>
        /// 实体的Schema类型
        /// </summary>
        public string EntitySchemaId { get; set; }

        /// <summary>
        /// Diagram图的拥有者
        /// </summary>
        public string DiagramOwnerId { get; set; }

        /// <summary>
        /// 图的类型
        /// </summary>
        public SysMlDiagramType DiagramType { get; set; }

        /// <summary>
        /// 节点模型
        /// </summary>
        public List<DataItem> ModelDatas { get; set; }
        /// <summary>
        /// 连接线模型
        /// </summary>
        public List<DataItem> LineModelDatas { get; set; }
    }
}
