using System.Collections.Generic;
using System.Xml.Serialization;

namespace MelveRel.AppFrame.Core
{
    /// <summary>
    /// 插件描述：the plugin.xml of one plugin folder, with the menu entries the plugin adds.
    /// Example: &lt;plugin key="k" name="n"&gt;&lt;entry key="e" name="m" impl="A.B"/&gt;&lt;/plugin&gt;
    /// </summary>
    [XmlRoot("plugin")]
    public class PluginDescription
    {
        /// <summary>
        /// 插件key
        /// </summary>
        [XmlAttribute("key")]
        public string Key { get; set; }

        /// <summary>
        /// 插件名称
        /// </summary>
        [XmlAttribute("name")]
        public string Name { get; set; }

        /// <summary>
        /// 插件注入的菜单项
        /// </summary>
        [XmlElement("entry")]
        public List<PluginEntry> Entries { get; set; } = new List<PluginEntry>();
    }
}
