/*
 * Serializable shapes for four exports: a Block package and three flat model views. Each view
 * holds a list of records that point to one another by string ids (OwnerId, SourceId, TargetId,
 * RefId) instead of nesting, so a receiver rebuilds the hierarchy and the links by matching ids.
 * Every list property starts as an empty list, so a fresh object carries empty collections rather
 * than null ones.
 */
using System;
using System.Collections.Generic;
using GARVELIO.MelveRel.CommonClass;

namespace GARVELIO.MelveRel.Interface.Proxyer
{
    /// <summary>
    /// Block模型导出（ImportExportService.ExportXML）：一个包，内含若干元素及其属性
    /// </summary>
    [Serializable]
    public class ElementPackage
    {
        /// <summary>
        /// An empty package therefore has an empty list, not a null one.
        /// </summary>
        public List<PackagedElement> Elements { get; set; } = new List<PackagedElement>();
    }

    [Serializable]
    public class PackagedElement
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public List<OwnedAttribute> Attributes { get; set; } = new List<OwnedAttribute>();
    }

    [Serializable]
    public class OwnedAttribute
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public string Visibility { get; set; }
        /// <summary>
        /// The default is carried as a type name plus a text value, so any kind of value travels as
        /// a string.
        /// </summary>
        public DefaultValue DefaultValue { get; set; }
    }

    [Serializable]
    public class DefaultValue
    {
        public string Type { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// 导出到JH的模型视图：浏览器树上每个非虚拟节点一条
    /// </summary>
    [Serializable]
    public class JHModelView
    {
        /// <summary>
        /// Records are flat; the tree shape comes back by matching each OwnerId with another
        /// record's Id.
        /// </summary>
        public List<JHDataModel> JHDataModels { get; set; } = new List<JHDataModel>();
    }

    [Serializable]
    public class JHDataModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string OwnerId { get; set; }
        public string SourceId { get; set; }
        public string TargetId { get; set; }
        /// <summary>
        /// Marks relation records, whose two ends are named by SourceId and TargetId.
        /// </summary>
        public bool IsRelation { get; set; }
        public string Type { get; set; }
        /// <summary>
        /// 应用的构造型名称，以','分隔
        /// </summary>
        public string ApplyStereotypes { get; set; }
        public List<JHPropertyModel> JHPropertyModels { get; set; } = new List<JHPropertyModel>();
    }

    /// <summary>
    /// JH导出的一个属性：名称和值
    /// </summary>
    [Serializable]
    public class JHPropertyModel : PropertyModel
    {
    }

    /// <summary>
    /// 导出到SYSDM的模型视图
    /// </summary>
    [Serializable]
    public class SYSDMModelView
    {
        /// <summary>
        /// Same flat, id-linked layout as JHModelView, with kind flags and an icon per record.
        /// </summary>
        public List<SYSDMDataModel> DataModels { get; set; } = new List<SYSDMDataModel>();
    }

    [Serializable]
    public class SYSDMDataModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string OwnerId { get; set; }
        public string ProjectId { get; set; }
        public string SourceId { get; set; }
        public string TargetId { get; set; }
        public bool IsRelation { get; set; }
        public bool IsDiagram { get; set; }
        public bool IsMatrix { get; set; }
        public bool IsRequirement { get; set; }
        public string Type { get; set; }
        public string TypeId { get; set; }
        public string Icon { get; set; }
        /// <summary>
        /// Uses PropertyModel, the same type JHPropertyModel extends, so both exports carry
        /// properties of one shape.
        /// </summary>
        public List<PropertyModel> PropertyModels { get; set; } = new List<PropertyModel>();
    }

    /// <summary>
    /// 导出到IDE的系统模型：包下每个Block一个系统
    /// </summary>
    [Serializable]
    public class IDESystemModel
    {
        /// <summary>
        /// Systems are flat; one system points at another only through IDESubSystem.RefId.
        /// </summary>
        public List<IDESystem> Systems { get; set; } = new List<IDESystem>();
    }

    [Serializable]
    public class IDESystem
    {
        public string Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// 值属性
        /// </summary>
        public List<IDEParameter> Parameters { get; set; } = new List<IDEParameter>();
        /// <summary>
        /// 类型为Block的部件/引用属性
        /// </summary>
        public List<IDESubSystem> SubSystems { get; set; } = new List<IDESubSystem>();
    }

    [Serializable]
    public class IDEParameter
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public string Value { get; set; }
    }

    [Serializable]
    public class IDESubSystem
    {
        /// <summary>
        /// 被引用的Block的Id
        /// </summary>
        public string RefId { get; set; }
    }
}
