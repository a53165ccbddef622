using Avalonia.Media.Imaging;
using ReactiveUI;
using System.Collections.ObjectModel;

namespace GARVELIO.MelveRel.UI.Models;

/// <summary>
/// 「新建项目」界面左侧的工程项目。
/// </summary>
public class SampleGroup
{
    /// <summary>
    /// SampleItems starts empty; replacing it raises no change notice to bound views.
    /// </summary>
    public SampleGroup()
    {
        SampleItems = new ObservableCollection<SampleItem>();
    }

    /// <summary>
    /// 项目名称。
    /// </summary>
    public string Caption { get; set; }

    /// <summary>
    /// 项目内模型。
    /// </summary>
    public ObservableCollection<SampleItem> SampleItems { get; set; }
}

/// <summary>
/// 「新建项目」界面左侧的工程项目内子模型。
/// </summary>
public class SampleItem
{
    /// <summary>
    /// 模型名称。
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// 模型图像。
    /// </summary>
    public Bitmap Image { get; set; }

    /// <summary>
    /// 模型文件路径。
    /// </summary>
    public string FilePath { get; set; }
}
