namespace MelveRel.AppFrame.Core
{
    /// <summary>
    /// 插件注入菜单内容
    /// </summary>
    public class PluginEntry
    {
        /// <summary>
        /// 插件key
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("key")]
        public string Key { get; set; }

        /// <summary>
        /// 插件名称
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("name")]
        public string Name { get; set; }

        /// <summary>
        /// 插件图标地址
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("imgPath")]
        public string ImagePath { get; set; }

        /// <summary>
        /// 插件菜单地址
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("menuPath")]
        public string MenuPath { get; set; }

        /// <summary>
        /// 插件版本
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("version")]
        public string Version { get; set; }

        /// <summary>
        /// 插件提供商
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("provider")]
        public string Provider { get; set; }

        /// <summary>
        /// 实现类的完整限定名
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("impl")]
        public string Implementation { get; set; }
    }
}
