/*
 * Models the new-project dialog's groups of project templates: each ProjectModelGroup owns an
 * observable list of ProjectModelItem entries, so bound views see additions and removals. Only an
 * item's IsSelected raises change notification through ReactiveUI; its other properties are plain.
 * ConfigItem is a separate name-and-flag pair.
 */
using MelveRel.AppFrame.Interface;
using Avalonia.Media.Imaging;
using ReactiveUI;
using System.Collections.ObjectModel;

namespace GARVELIO.MelveRel.UI.Models;

/// <summary>
/// 「新建项目」支持的项目模型组信息。
/// </summary>
public class ProjectModelGroup
{
    public ProjectModelGroup()
    {
        ProjectItems = new ObservableCollection<ProjectModelItem>();
    }

    /// <summary>
    /// 项目模型组名称（公共模型组、企业体系模型组……）。
    /// </summary>
    public string Group { get; set; }

    /// <summary>
    /// 项目模型组内子元素。
    /// </summary>
    public ObservableCollection<ProjectModelItem> ProjectItems { get; set; }
}

public class ProjectModelItem : ReactiveObject
{
    private bool isSelected;
    public bool IsSelected
    {
        get
        {
            return isSelected;
        }
        set
        {
            // RaiseAndSetIfChanged assigns and notifies only when the value differs, so setting
            // the same selection twice raises no second event.
            this.RaiseAndSetIfChanged(ref isSelected, value);
        }
    }
    public string DataId { get; set; }

    public string Name { get; set; }

    public Bitmap Image { get; set; }

    public string Group { get; set; }

    public ProjectPerspective Perspective { get; set; }

    public int TemplateKind { get; set; }

    public string BindingFile { get; set; }
}
public class ConfigItem
{
    public ConfigItem(string name, bool isCheck)
    {
        this.Name = name;
        this.IsCheck = isCheck;
    }
    public string Name { get; set; }
    public bool IsCheck { get; set; }
}
