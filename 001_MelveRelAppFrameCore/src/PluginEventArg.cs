namespace MelveRel.AppFrame.Core
{
    /// <summary>
    /// 插件事件参数
    /// </summary>
    public class PluginEventArg : EventArgs
    {
        /// <summary>
        /// 插件名称
        /// </summary>
        public string Key { get; set; }
    }
}
