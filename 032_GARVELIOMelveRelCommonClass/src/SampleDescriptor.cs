using System.Xml.Serialization;

namespace GARVELIO.MelveRel.CommonClass;

/// <summary>
/// 样例集描述
/// </summary>
[XmlRoot("sampleSetDescriptor")]
public sealed class SampleSetDescriptor
{
    /// <summary>
    /// The list is created up front so a sample set with no sampleDescriptor children gives an
    /// empty list, not null.
    /// </summary>
    public SampleSetDescriptor()
    {
        SampleDescriptors = new List<SampleDescriptor>();
    }

    /// <summary>
    /// 类别
    /// </summary>
    [XmlAttribute("category")]
    public string Category { get; set; }

    /// <summary>
    /// 序号
    /// </summary>
    [XmlAttribute("index")]
    public string Index { get; set; }

    /// <summary>
    /// 样例集中的样例
    /// </summary>
    [XmlElement("sampleDescriptor")]
    public List<SampleDescriptor> SampleDescriptors { get; set; }
}

/// <summary>
/// Elements, not attributes, so name, icon and file appear as child elements of each
/// sampleDescriptor.
/// </summary>
public sealed class SampleDescriptor
{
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
    /// 文件路径
    /// </summary>
    [XmlElement("file")]
    public string FilePath { get; set; }
}
