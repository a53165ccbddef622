using Avalonia.Media.Imaging;

namespace GARVELIO.MelveRel.UI.Models;

/// <summary>
/// 最近工程的model类
/// </summary>
public class RecentProjectModel
{
    /// <summary>
    /// 工程名称
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// FileSize and ModifyDate are plain text; nothing here parses or formats them.
    /// </summary>
    public Bitmap Image { get; set; }

    /// <summary>
    /// 工程全路径
    /// </summary>
    public string FullPath { get; set; }

    /// <summary>
    /// 工程大小
    /// </summary>
    public string FileSize { get; set; }

    /// <summary>
    /// 工程最后修改日期
    /// </summary>
    public string ModifyDate { get; set; }

}
