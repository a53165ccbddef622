/*
 * Describes a platform resource as an XML document read and written by XmlSerializer.
 * ResourceDescriptor is the root element: attributes carry identity, versions, date, type and
 * provider, and child elements carry one required resource, an installation list and a file name.
 * Installation owns a list of InstallItem source-to-target path pairs, and RequiredResource names
 * one dependency by key, name and minimum version.
 */
using System.Xml.Serialization;

namespace GARVELIO.MelveRel.CommonClass;

/// <summary>
/// 资源描述符-用于描述平台资源
/// </summary>
[XmlRoot("resourceDescriptor")]
public sealed class ResourceDescriptor
{
    /// <summary>
    /// XmlSerializer reads this attribute as an xsd boolean, so only true, false, 1 or 0 parse; any
    /// other text makes deserialization throw.
    /// </summary>
    [XmlAttribute("available")]
    public bool Available { get; set; }

    /// <summary>
    /// 资源的Key，唯一
    /// </summary>
    [XmlAttribute("id")]
    public string? ResourceKey { get; set; }

    /// <summary>
    /// 资源的名称（直接显示给用户看）
    /// </summary>
    [XmlAttribute("name")]
    public string Name { get; set; }

    /// <summary>
    /// 资源发行时间
    /// </summary>
    [XmlAttribute("date")]
    public DateTime Date { get; set; }

    /// <summary>
    /// 资源描述
    /// </summary>
    [XmlAttribute("description")]
    public string Description { get; set; }

    /// <summary>
    /// 资源最低兼容版本
    /// </summary>
    [XmlAttribute("minVersion")]
    public string MinVersion { get; set; }

    /// <summary>
    /// 资源最高兼容版本
    /// </summary>
    [XmlAttribute("maxVersion")]
    public string MaxVersion { get; set; }

    /// <summary>
    /// 表示供应商,缺省值是 "Sydevik"
    /// </summary>
    [XmlAttribute("provider")]
    public string Provider { get; set; } = "Sydevik";

    /// <summary>
    /// 表示该资源属于的资源类型
    /// </summary>
    [XmlAttribute("type")]
    public ResourceType Type { get; set; }

    /// <summary>
    /// Holds a single dependency; when the element is absent from the XML the property stays null.
    /// </summary>
    [XmlElement("requiredResource")]
    public RequiredResource RequiredResource { get; set; }

    /// <summary>
    /// 安装副本数据
    /// </summary>
    [XmlElement("installation")]
    public Installation Installation { get; set; }

    /// <summary>
    /// 文件名
    /// </summary>
    [XmlElement("fileName")]
    public string FileName { get; set; }
}

public sealed class Installation
{
    public Installation()
    {
        // Creating the list here means a document with no file elements still yields an empty list
        // rather than null.
        InstallItems = new List<InstallItem>();
    }

    /// <summary>
    /// XmlElement on a list writes each item as a repeated file element directly under
    /// installation, with no wrapper element.
    /// </summary>
    [XmlElement("file")]
    public List<InstallItem> InstallItems { get; set; }
}

public sealed class InstallItem
{
    /// <summary>
    /// 源文件
    /// </summary>
    [XmlAttribute("from")]
    public string From { get; set; }

    /// <summary>
    /// 目标文件
    /// </summary>
    [XmlAttribute("to")]
    public string To { get; set; }
}

public sealed class RequiredResource
{
    [XmlAttribute("id")]
    public string ResourceKey { get; set; }

    [XmlAttribute("name")]
    public string Name { get; set; }

    [XmlAttribute("minVersion")]
    public string MinVersion { get; set; }
}
