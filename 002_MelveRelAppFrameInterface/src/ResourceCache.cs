/*
 * Holds loaded resources in one object: mode objects, lists of diagram objects, tables, matrices,
 * relation maps and gantts, image bytes keyed by string, template descriptors and a
 * string-to-string project list. The class has no constructor, so every collection and mode
 * property stays null until assigned, unlike ResourceView, which creates its lists.
 */
using System.Collections.Generic;

namespace MelveRel.AppFrame.Interface
{
    public class ResourceCache
    {
        public SchemaModelItem SchemaMode { get; set; }

        public PerspectiveMode PerspectiveMode { get; set; }

        public CustomizationMode CustomizationMode { get; set; }

        public ValidationMode ValidationMode { get; set; }

        public OrderMode OrderMode { get; set; }

        /// <summary>
        /// 图形对象：图标、向导面板、设计器面板
        /// </summary>
        public List<DiagramObject> DiagramObjects { get; set; }

        /// <summary>
        /// 表格对话框
        /// </summary>
        public List<DiagramTable> DiagramTables { get; set; }

        /// <summary>
        /// 矩阵对话框
        /// </summary>
        public List<DiagramMatrix> DiagramMatrixs { get; set; }

        /// <summary>
        /// 关系对话框
        /// </summary>
        public List<DiagramRelationMap> DiagramRelationMaps { get; set; }

        /// <summary>
        /// 时间表对话框
        /// </summary>
        public List<DiagramGantt> DiagramGantts { get; set; }

        /// <summary>
        /// 系统图标
        /// </summary>
        public Dictionary<string, byte[]> Images { get; set; }

        /// <summary>
        /// 模板描述
        /// </summary>
        public List<TemplateDescriptor> TemplateDescriptors { get; set; }

        public Dictionary<string, string> ProjectList { get; set; }
    }
}
