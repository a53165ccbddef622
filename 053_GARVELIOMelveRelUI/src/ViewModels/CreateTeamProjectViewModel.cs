/*
 * Backs a dialog for creating a new team project from a template. The constructor builds template
 * groups from the cached template descriptors, subscribes to each item's selection, and starts an
 * asynchronous load of collaborative spaces that preselects the first one. Choosing a template
 * rebuilds ConfigItems. The OK command is enabled once a name, a space and a template are set.
 * CreateNewProject checks them again, creates and registers the project instance, fills in author
 * and description, imports the template file if it exists, and closes the window with true; Cancel
 * closes it with false.
 */
using Avalonia.Media.Imaging;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using GARVELIO.MelveRel.PubControl.ViewModels;
using GARVELIO.MelveRel.UI.Models;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.AppFrame.Core;
using GARVELIO.MelveRel.Property;
using MelveRel.Collaboration.Interface;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.DataInteraction;
using GARVELIO.MelveRel.Interface;
using MelveRel.AppFrame.Core.Extends;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.ConfigurationCache;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.ShortcutService;
using Ursa.Controls;
using DynamicData;
using Avalonia.Platform.Storage;
using Microsoft.Extensions.Configuration;
using Image = Avalonia.Controls.Image;
using Path = System.IO.Path;

namespace GARVELIO.MelveRel.UI.ViewModels;

public class CreateTeamProjectViewModel : SysWindow
{
    private ProjectModelItem selectProjectItem;
    private string name;
    private string path;
    private CollaborativeSpace selectProjectSpace;
    /// <summary>
    /// Becomes true only when CreateNewProject finds the architecture-view option checked. It is
    /// never reset to false, so callers read it after the window has closed.
    /// </summary>
    public bool IsSelectedFrameView { get; private set; } = false;
    /// <summary>
    /// Stays null until CreateNewProject runs, and is then set even if no ProjectService is
    /// attached.
    /// </summary>
    public ProjectInstance ProjectInstance { get; private set; }

    public ReactiveCommand<Unit, Unit> OKCommand { get; set; }
    public ReactiveCommand<Unit, Unit> CancelCommand { get; set; }
    public ReactiveCommand<Unit, Unit> SelectPathCommand { get; set; }

    public TitleViewModel TitleViewModel { get; set; } = new TitleViewModel()
    {
        Title = "新建工程",
        Description = "可基于下列预置的工程模板类型创建相应新工程。选择工程类型，定义工程名称，选择存储路径并配置相应工程模板选项后，单击确定创建新工程。",
        Image = new Bitmap("Images/Assets/L_新建工程.png"),
    };
    
    public CreateTeamProjectViewModel()
    {
        ProjectModelGroups = new ObservableCollection<ProjectModelGroup>();
        
        ConfigItems = new ObservableCollection<ConfigItem>();
        
        SelectPathCommand = ReactiveCommand.Create(() =>
        {
            SelectSavePath();
        });
        
        // 创建一个包含三个属性的 IObservable<bool>
        var canExecute = this.WhenAnyValue(o => o.PrjName,
            o => o.SelectProjectSpace,
            o => o.SelectProjectItem,
            (prjName, comboBoxItem,selectProjectItem) => !string.IsNullOrEmpty(prjName) && comboBoxItem != null && selectProjectItem != null);

        // The predicate does not apply IsValid. A name containing "\" or "." still enables the
        // button, and CreateNewProject then rejects it with a message.
        OKCommand = ReactiveCommand.Create(CreateNewProject, canExecute);
        CancelCommand = ReactiveCommand.Create(() =>
        {
            CloseWindow(false);
        });
        
        // InitCombobox returns at its first await, so the constructor finishes before any spaces
        // arrive.
        InitProjectModels();
       // 异步加载数据
      InitCombobox();
    }
    
    public ObservableCollection<ProjectModelGroup> ProjectModelGroups { get; private set; }
    public ObservableCollection<ConfigItem> ConfigItems { get; set; }

    public ProjectModelItem SelectProjectItem
    {
        get => selectProjectItem;
        set
        {
            // InitConfig runs on every assignment, even of the same item. This rebuilds
            // ConfigItems and discards any check state the user set.
            this.RaiseAndSetIfChanged(ref selectProjectItem, value);
            //生成特殊配置项
            InitConfig();
        }
    } 
    
    public string PrjName
    {
        get => name;
        set
        {
            this.RaiseAndSetIfChanged(ref name, value);
        }
    }

    public string PrjPath
    {
        get => path;
        set
        {
            this.RaiseAndSetIfChanged(ref path, value);
        }
    }

    /// <summary>
    /// Has no change notification. It is read only at creation time to fill the "To Do" property.
    /// </summary>
    public string? PrjDescription { get; set; }

    /// <summary>
    /// 选择
    /// </summary>
    public CollaborativeSpace SelectProjectSpace
    {
        get => selectProjectSpace;
        set => this.RaiseAndSetIfChanged(ref selectProjectSpace, value);
    }
    /// <summary>
    /// 协同空间
    /// </summary>
    private ObservableCollection<CollaborativeSpace> projectSpaceSource = new ObservableCollection<CollaborativeSpace>();
    public ObservableCollection<CollaborativeSpace> ProjectSpaceSource
    {
        get => projectSpaceSource;
        set => this.RaiseAndSetIfChanged(ref projectSpaceSource, value);
    }
    
    /// <summary>
    /// 初始化模版
    /// </summary>
    public void InitProjectModels()
    {
        // 加载工程模板配置
        if (ResourceViewCacheService.Instance().ResourceView.TemplateDescriptors.Count > 0)
        {
            // Groups by CategoryIndex in ascending order and sorts each group by TemplateIndex.
            // For example, descriptors with CategoryIndex 2, 1, 1 give group 1 first, holding its
            // two items in TemplateIndex order.
            var modelGroup = from item in ResourceViewCacheService.Instance().ResourceView.TemplateDescriptors
                group item by item.CategoryIndex into g
                orderby g.Key
                select new { GroupName = g.Key, Items = from item in g orderby item.TemplateIndex select item };
            // 记录当前工程模板讲过的组
            foreach (var group in modelGroup)
            {
                // Created on the group's first item, whose Category becomes the group name for
                // every item sharing that CategoryIndex. LINQ groups are never empty, so this is
                // non-null by the time it is added.
                ProjectModelGroup tempproject = null;
                foreach (var item in group.Items)
                {
                    if (tempproject == null)
                    {
                        tempproject = new ProjectModelGroup();
                        tempproject.Group = item.Category;
                    }
                    tempproject.ProjectItems.Add(new ProjectModelItem()
                    {
                        DataId = "UAF 1.2",
                        Name = item.Name,
                        Group = item.Category,
                        Image = new Bitmap(item.Icon),
                        Perspective = System.Enum.TryParse(item.Perspective, out ProjectPerspective perspective) ? perspective : ProjectPerspective.Unknown,
                        TemplateKind = item.TemplateKind,
                        BindingFile = item.FilePath
                    });
                }
                ProjectModelGroups.Add(tempproject);
            }
        }
        
        foreach (var group in ProjectModelGroups)
        {
            foreach (var item in group.ProjectItems)
            {
                // WhenAnyValue emits the current value at once, so an item that is already
                // selected becomes SelectProjectItem immediately. Deselecting an item never clears
                // SelectProjectItem, so the most recently selected item wins.
                item.WhenAnyValue(o => o.IsSelected).Subscribe(newValue =>
                {
                    if (newValue)
                    {
                        SelectProjectItem=item;
                    }
                });
            }
        }
    }
    
    private async void InitCombobox()
    {
        try
        {
            var pull = await CooperatingServiceProxyer.Instance().GetAllTeam();
            // Replaces the whole collection so the setter notifies the view. Preselecting the
            // first space satisfies one of the OK command's three conditions.
            ProjectSpaceSource = new ObservableCollection<CollaborativeSpace>(pull);
            if (ProjectSpaceSource.Count > 0)
            {
                SelectProjectSpace = ProjectSpaceSource[0];
            }
        }
        catch (Exception e)
        {
            // After a failure the space list stays empty, so SelectProjectSpace stays null and OK
            // stays disabled.
            SysMessageBox.Show(e.Message, "提示");
        }
    }
    /// <summary>
    /// 配置项
    /// </summary>
    private void InitConfig()
    {
        // Clearing first keeps options from the previous template from carrying over. Only the
        // three architecture perspectives get the architecture-view option, and it starts checked.
        ConfigItems.Clear();
        if (SelectProjectItem != null)
        {
            if (selectProjectItem.Perspective == ProjectPerspective.SystemArchitecture || selectProjectItem.Perspective == ProjectPerspective.EnterpriseArchitecture
                || selectProjectItem.Perspective == ProjectPerspective.ModelArchitecture )
            {
                ConfigItems.Add(new ConfigItem("是否选择架构视图内容", true));
            }
        }
    }
    
    /// <summary>
    /// 选择存盘路径
    /// </summary>
    private async void SelectSavePath()
    {
        var folder= await CommonServiceProvider.GetService<IFileOperateService>().OpenFolderDialogAsync();
        // A null or empty result, such as a cancelled dialog, leaves PrjPath unchanged.
        if (!string.IsNullOrEmpty(folder))
        {
            PrjPath = folder;
        }
    }
    private async void CreateNewProject()
    {
         if (SelectProjectItem == null)
         {
             await Ursa.Controls.MessageBox.ShowAsync("请选择模板", "提示", MessageBoxIcon.Information);
             return;
         }
        if (!IsValid(PrjName))
        {
            await Ursa.Controls.MessageBox.ShowAsync("工程名称无效，请重新输入", "提示", MessageBoxIcon.Information);
            return;
        }
        if (SelectProjectSpace == null)
        {
            await Ursa.Controls.MessageBox.ShowAsync("工程型号不能为空，请重新选择", "提示", MessageBoxIcon.Information);
            return;
        }
        // Requires a checked item with exactly this name, matching the text added in InitConfig.
        if (ConfigItems.ToList().FindAll(a => a.IsCheck).Exists(o => o.Name == "是否选择架构视图内容"))
        {
            IsSelectedFrameView = true;
        }

        ProjectInstance = SingleApp.Instance().CurrentWork.CreateProject(this.PrjName, SelectProjectItem.Perspective, "");
        // Without a ProjectService the configuration and template import are skipped, but the mode
        // is still reset and the window still closes with true.
        if (ProjectInstance.ProjectService != null)
        {
            ProjectInstance.ProjectService.TemplateKind = SelectProjectItem.TemplateKind;
            // The work directory is set to the selected space's SpaceId.
            ProjectInstance.ProjectService.WorkDir = SelectProjectSpace.SpaceId;
            CooperatingServiceProxyer.Instance().CollaborativeSpace = SelectProjectSpace;
            //设置当前工程实例
            DataStorageService.Instance().SetProjectInstance(ProjectInstance);
            // The project's own business model is keyed by ProjectService.Key. Author is always
            // written, while the description is written only if it is non-empty.
            if (ProjectInstance.ProjectBusiness.TryGetValue(ProjectInstance.ProjectService.Key, out BusinessModel pio))
            {
                pio.TrySetDataPropertyValue("Author", CooperatingServiceProxyer.Instance().CurrentUser);
                if (!string.IsNullOrEmpty(PrjDescription))
                    pio.TrySetDataPropertyValue("To Do", PrjDescription);
            }
            // If the template has no binding file, or the file is missing on disk, the project is
            // created without imported content.
            if (!string.IsNullOrEmpty(SelectProjectItem.BindingFile) && System.IO.File.Exists(SelectProjectItem.BindingFile))
            {
                CreatProjectByTemplate(SelectProjectItem.BindingFile);
            }
        }  

        //重置工程模式
        DataStorageService.Instance().ResetProjectMode(ProjectMode.Architecture);
        
        CloseWindow(true);
    }

    private void Cancel()
    {
        CloseWindow(false);
    }

    /// <summary>
    /// Rejects names containing a backslash or a dot. For example, "Plan.v2" gives false and
    /// "Plan_v2" gives true. The check throws on a null name, but the OK predicate has already
    /// required a non-empty one.
    /// </summary>
    private bool IsValid(string name)
    {
        List<string> invalidwords = new List<string>();
        invalidwords.Add(@"\");
        invalidwords.Add(@".");
        foreach (var item in invalidwords)
        {
            if (name.Contains(item))
            {
                return false;
            }
        }
        return true;
    }
    
    private void CreatProjectByTemplate(string templatefullPath)
    {
        // Imports the template file into the project registered in DataStorageService, under that
        // project's key and with new IDs.
        var md = ProjectMergeService.Instance().ImportProjectWithNewIds(templatefullPath, DataStorageService.Instance().ProjectInstance.ProjectService.Key, true, false);
    }
}
