/*
 * Plain data holders for tool settings and model libraries. ToolIntegrationView wraps a list of
 * IntegrationEntity records, and every field of those records is held as a string. ModelibView is
 * the XML root of a classification tree. ModelibClassifyEntity nests itself through repeated
 * ModelibClassify elements and also carries ModelibEntity items, so XmlSerializer can read a tree
 * of any depth.
 */
using MelveRel.Modelib.Common;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace GARVELIO.MelveRel.CommonClass
{
    /// <summary>
    /// 改版的外部工具集成配置实体对象
    /// </summary>
    [Serializable]
    public class ToolIntegrationView {
        List<IntegrationEntity> integrationEntities;
        public List<IntegrationEntity> IntegrationEntities
        {
            get
            {
                // The list is created on first read, so callers never get null, even after the
                // setter stored null.
                if (integrationEntities == null)
                {
                    integrationEntities = new List<IntegrationEntity>();
                }
                return integrationEntities;
            }
            set
            {
                integrationEntities = value;
            }
        }

    }
    /// <summary>
    /// 外部工具集成实体
    /// </summary>
    [Serializable]
    public class IntegrationEntity {
        public string ToolName { get; set; }
        public string Version { get; set; }
        public string IsIntegration { get; set; }
        public string Path { get; set; }
        public string Account { get; set; }
        public string Pwd { get; set; }
    }
    /// <summary>
    /// 快捷键记录
    /// </summary>
    [Serializable]
    public class ShortcutRecord
    {
        public int ID { get; set; }
    }

    /// <summary>
    /// 模型件库数据实体
    /// </summary>
    [Serializable]
    [XmlRoot("Modelib")]
    public class ModelibView
    {
        /// <summary>
        /// This element name is the same one ModelibClassifyEntity uses for its children, so the
        /// tag is the same at every level of the tree.
        /// </summary>
        [XmlElement("ModelibClassify")]
        public ModelibClassifyEntity ModelibClassify { get; set; }
    }

    /// <summary>
    /// id, name and pid are XML attributes. Both lists start empty, so a node with no child
    /// elements still has non-null lists after deserialisation.
    /// </summary>
    [Serializable]
    public class ModelibClassifyEntity {
        /// <summary>
        /// 主键
        /// </summary>
        [XmlAttribute("id")]
        public string Id { get; set; }
        [XmlAttribute("name")]
        public string Name { get; set; }
        [XmlAttribute("pid")]
        public string Pid { get; set; }
        /// <summary>
        /// 子分类目录列表
        /// </summary>
        [XmlElement("ModelibClassify")]
        public List<ModelibClassifyEntity> ChildrenClassifies { get; set; } = new List<ModelibClassifyEntity>();
        /// <summary>
        /// 模型件仓库数据列表
        /// </summary>
        [XmlElement("ModelibEntity")]
        public List<ModelibEntity> ModelibEntities { get; set; } = new List<ModelibEntity>();
    }
}
