using System.Xml.Serialization;

namespace GARVELIO.MelveRel.CommonClass;

/// <summary>
/// 模板描述
/// </summary>
[XmlRoot("templateDescriptor")]
public sealed class TemplateDescriptor
{
    /// <summary>
    /// 类别
    /// </summary>
    [XmlElement("category")]
    public string Category { get; set; }

    /// <summary>
    /// 类别序号
    /// </summary>
    [XmlElement("categoryIndex")]
    public int CategoryIndex { get; set; }

    /// <summary>
    /// 模板序号
    /// </summary>
    [XmlElement("templateIndex")]
    public int TemplateIndex { get; set; }

    /// <summary>
    /// 模板名
    /// </summary>
    [XmlElement("name")]
    public string Name { get; set; }

    /// <summary>
    /// 模板图标
    /// </summary>
    [XmlElement("icon")]
    public string Icon { get; set; }

    /// <summary>
    /// 用于模板显示分组
    /// </summary>
    [XmlElement("perspective")]
    public string Perspective { get; set; }

    /// <summary>
    /// 模板种类
    /// </summary>
    [XmlElement("templateKind")]
    public int TemplateKind { get; set; }

    /// <summary>
    /// 模板文件路径
    /// </summary>
    [XmlElement("file")]
    public string FilePath { get; set; }
}
