using System;
using Avalonia.Controls;

namespace GARVELIO.MelveRel.UI.ProjectMerge
{
    /// <summary>
    /// All properties are plain settable fields without checks, so any may be null; ImageName holds
    /// an Image control, separate from the ImageKey string.
    /// </summary>
    [Serializable]
    public class ViewItem
    {
        /// <summary>
        /// id
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// 文本
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// 图片名称
        /// </summary>
        public Image ImageName { get; set; }

        /// <summary>
        /// 图片key
        /// </summary>
        public string ImageKey { get; set; }

    }
}
