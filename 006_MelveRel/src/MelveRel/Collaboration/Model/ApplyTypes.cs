using System.ComponentModel;

namespace MelveRel.Collaboration.Model
{
    /// <summary>
    /// The numbers are set explicitly, in steps of 10. Keep them fixed, because casting to int
    /// yields these values, not the member order. The Description texts give the display labels.
    /// </summary>
    public enum ApplyTypes
    {
        /// <summary>
        /// 新建
        /// </summary>
        [Description("新建")]
        Create = 10,

        /// <summary>
        /// 修改
        /// </summary>
        [Description("修改")]
        Update = 20,

        /// <summary>
        /// 删除
        /// </summary>
        [Description("删除")]
        Delete = 30,

        /// <summary>
        /// 启用
        /// </summary>
        [Description("启用")]
        Enable = 40,

        /// <summary>
        /// 禁用
        /// </summary>
        [Description("禁用")]
        Disable = 50,

        /// <summary>
        /// 设置
        /// </summary>
        [Description("设置")]
        Setting = 60
    }
}
