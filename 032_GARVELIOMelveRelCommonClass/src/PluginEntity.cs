using System;

namespace GARVELIO.MelveRel.CommonClass
{
    /// <summary>
    /// 插件实体类
    /// </summary>
    [Serializable]
    public class PluginEntity
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public PluginEntity()
        {
            // Every string starts empty rather than null. The only non-empty defaults are LibKind
            // = Server, Version "1.0.0" and not installed.
            Id = string.Empty;
            OwnerId = string.Empty;
            Name = string.Empty;
            FileName = string.Empty;
            URL = string.Empty;
            Description = string.Empty;
            LibType = string.Empty;
            ImageKey = string.Empty;
            LibKind = PluginDownloadKind.Server;
            IsInstall = false;
            Version = "1.0.0";
        }
        /// <summary>
        /// 插件ID
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// 插件名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 链接ID
        /// </summary>
        public string OwnerId { get; set; }
        /// <summary>
        /// 插件类型
        /// </summary>
        public string LibType { get; set; }
        /// <summary>
        /// 图像key值
        /// </summary>
        public string ImageKey { get; set; }
        /// <summary>
        /// 描述
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// 插件下载类型
        /// </summary>
        public PluginDownloadKind LibKind { get; set; }
        /// <summary>
        /// False by default; the constructor sets no other install state.
        /// </summary>
        public bool IsInstall { get; set; }
        /// <summary>
        /// 版本号
        /// </summary>
        public string Version { get; set; }
        /// <summary>
        /// 插件文件名称
        /// </summary>
        public string FileName { get; set; }
        /// <summary>
        /// 插件下载路径
        /// </summary>
        public string URL { get; set; }
    }
}
