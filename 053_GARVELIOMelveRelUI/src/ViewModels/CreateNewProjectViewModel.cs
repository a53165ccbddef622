/*
 * Drives the new-project dialog: it lists project templates by category, builds options for the
 * chosen template and creates the project, optionally filled from a template file.
 * InitProjectModels turns the cached template descriptors into ProjectModelGroups. It also
 * subscribes to each item's IsSelected, so picking an item sets SelectProjectItem, which rebuilds
 * ConfigItems. OKCommand is enabled only with a name, a path and a selected item. It validates the
 * name, confirms overwriting, creates the project through DataStorageService, merges the template
 * and closes with true. CancelCommand closes with false.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.DiagramMap.Core;
using Avalonia.Media.Imaging;
using Ursa.Controls;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.ConfigurationCache;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.PubControl;
using GARVELIO.MelveRel.PubControl.ViewModels;
using GARVELIO.MelveRel.UI.Models;

namespace GARVELIO.MelveRel.UI.ViewModels
{
    /// <summary>
    /// 构建CreateNewProjectViewModel视图模型
    /// </summary>
    public class CreateNewProjectViewModel : SysWindow
    {
        /// <summary>
        /// CreateNewProject sets this to true when the architecture-view option is checked; nothing
        /// in this class sets it back to false.
        /// </summary>
        public bool IsSelectFrameView;
        public ReactiveCommand<Unit, Unit> OKCommand { get; set; }

        public ReactiveCommand<Unit, Unit> CancelCommand { get; set; }

        public ReactiveCommand<Unit, Unit> SelectPathCommand { get; set; }

        /// <summary>
        /// The banner bitmap is loaded from a relative file path when the view model is
        /// constructed.
        /// </summary>
        public TitleViewModel TitleViewModel { get; set; } = new TitleViewModel()
        {
            Title = "新建工程",
             Description= "可基于下列预置的工程模板类型创建相应新工程。选择工程类型，定义工程名称，选择存储路径并配置相应工程模板选项后，单击确定创建新工程。",
             Image = new Bitmap("Images/Assets/L_新建工程.png")
        };
        public CreateNewProjectViewModel()
        {
            ProjectModelGroups = new ObservableCollection<ProjectModelGroup>();
            ConfigItems = new ObservableCollection<ConfigItem>();
            SelectPathCommand = ReactiveCommand.Create(() =>
            {
                SelectSavePath();
            });

            // WhenAnyValue re-evaluates on each change of PrjName, PrjPath or SelectProjectItem,
            // so OK turns on as soon as all three are non-empty or non-null.
            var isOkEnable = this.WhenAnyValue(o => o.PrjName,
                o => o.PrjPath,
                o => o.SelectProjectItem,
                (a, b, c) => (!string.IsNullOrEmpty(a) && !string.IsNullOrEmpty(b) && c != null));
            OKCommand = ReactiveCommand.Create(CreateNewProject, isOkEnable);
            CancelCommand = ReactiveCommand.Create(() =>
            {
                Cancel();
            });
        }

        public ObservableCollection<ProjectModelGroup> ProjectModelGroups { get; private set; }

        public ObservableCollection<ConfigItem> ConfigItems { get; set; }

        private ProjectModelItem selectProjectItem;

        public ProjectModelItem SelectProjectItem
        {
            get { return selectProjectItem; }
            // InitConfig runs after every set, even when the value did not change, so ConfigItems
            // always matches the current item.
            set
            {
                this.RaiseAndSetIfChanged(ref selectProjectItem, value);
                InitConfig();
            }
        }

        private string name;

        public string PrjName
        {
            get { return name; }
            set
            {
                this.RaiseAndSetIfChanged(ref name, value);
            }
        }

        private string path;

        public string PrjPath
        {
            get { return path; }
            set
            {
                this.RaiseAndSetIfChanged(ref path, value);
            }
        }

        //是否强制设置了工程存放位置,如果是外部平台链接，需要设置为
        public bool IsReadOnelySavePath
        {
            get
            {
                if (Global.IsPlatformProject)
                {
                    if(!string.IsNullOrEmpty(Global.PlatformProjectPath))
                    {
                        PrjPath = Global.PlatformProjectPath;
                    }
                }
                return Global.IsPlatformProject;
            }
        }

        public string PrjDescription { get; set; }

        /// <summary>
        /// Descriptors are grouped by CategoryIndex in ascending order and ordered by TemplateIndex
        /// within each group. Each group takes its caption from its first item's Category. Calling
        /// this again appends duplicate groups and subscriptions, since nothing is cleared.
        /// </summary>
        public void InitProjectModels()
        {
            if (ResourceViewCacheService.Instance().ResourceView.TemplateDescriptors.Count > 0)
            {
                var result = ResourceViewCacheService.Instance().ResourceView.TemplateDescriptors
                    .GroupBy(item => item.CategoryIndex)
                    .OrderBy(g => g.Key)
                    .Select
                    (group => new
                    {
                        Group = group,
                        // 对每个分组内的元素按templateIndex排序
                        SortedItems = group.OrderBy(item => item.TemplateIndex)
                    });
                
                // 遍历结果以使用排序后的分组和元素
                foreach (var categoryGroup in result)
                {
                    ProjectModelGroup projectModelGroup = null;
                    // 输出排序后的分组内的元素
                    foreach (var item in categoryGroup.SortedItems)
                    {
                        if (projectModelGroup == null)
                        {
                            projectModelGroup = new ProjectModelGroup();
                            projectModelGroup.Group = item.Category;
                        }

                        // An unrecognized Perspective string falls back to Enterprise.
                        if(!Enum.TryParse(item.Perspective,out ProjectPerspective p))
                        {
                            p = ProjectPerspective.Enterprise;
                        }
                        projectModelGroup.ProjectItems.Add(new ProjectModelItem()
                        {
                            DataId = "UAF 1.2",
                            Name = item.Name,
                            Group = item.Category,
                            Image = new Bitmap(item.Icon),
                            Perspective = p,
                            TemplateKind = item.TemplateKind,
                            BindingFile = item.FilePath
                        });
                    }
                    ProjectModelGroups.Add(projectModelGroup);
                }
            }
            

            // WhenAnyValue emits the current IsSelected at once, so an item that is already
            // selected becomes SelectProjectItem here. Deselecting does nothing, which leaves the
            // last selected item in place.
            foreach (var modelGroup in this.ProjectModelGroups)
            {
                foreach (var item in modelGroup.ProjectItems)
                {
                    item.WhenAnyValue(o => o.IsSelected).Subscribe(newValue =>
                    {
                        if (newValue)
                        {
                            SelectProjectItem = item;
                        }
                    });
                }
            }
        }

        private void InitConfig()
        {
            ConfigItems.Clear();
            if (SelectProjectItem != null)
            {
                // Only the three architecture perspectives get the architecture-view option; other
                // perspectives leave ConfigItems empty.
                if (selectProjectItem.Perspective == ProjectPerspective.系统架构 || 
                    selectProjectItem.Perspective == ProjectPerspective.能力架构 ||
                    selectProjectItem.Perspective == ProjectPerspective.企业架构)
                {
                    ConfigItems.Add(new ConfigItem("是否选择架构视图内容", true));
                }
            }
        }

        private async void SelectSavePath()
        {
            string path = await DataService.CommonServiceProvider.GetService<IFileOperateService>().OpenFolderDialogAsync();
            if (!string.IsNullOrEmpty(path))
            {
                PrjPath = path;
            }
        }

        private async void CreateNewProject()
        {
            // The flag is set before validation, so it stays set even if the name check or the
            // overwrite prompt then stops creation.
            List<ConfigItem> checkedConfigItems = ConfigItems.ToList().FindAll(a => a.IsCheck);
            if (checkedConfigItems.Exists(o => o.Name == "是否选择架构视图内容"))
            {
                IsSelectFrameView = true;
            }
            
            if (!IsValid(PrjName))
            {
                await Ursa.Controls.MessageBox.ShowAsync("工程名称无效，请重新输入", "提示", MessageBoxIcon.Information, MessageBoxButton.OK);
                return;
            }

            // The target file is PrjPath combined with PrjName plus Global.Suffix. Only a No
            // answer aborts; Yes goes on to create the project.
            if (System.IO.File.Exists(System.IO.Path.Combine(PrjPath, PrjName + Global.Suffix)))
            {
                MessageBoxResult resultType = await Ursa.Controls.MessageBox.ShowAsync("已存在同名的工程文件,是否需要覆盖？", "询问", MessageBoxIcon.Question, MessageBoxButton.YesNo);
                if (MessageBoxResult.No == resultType)
                {
                    return;
                }
            }
           
            DataStorageService.Instance().CreateNewProject(PrjName, PrjPath, SelectProjectItem.Perspective, string.Empty,SelectProjectItem.TemplateKind);

            // A missing or nonexistent BindingFile leaves the newly created empty project as it
            // is.
            if (!string.IsNullOrEmpty(SelectProjectItem.BindingFile))
            {
                if(System.IO.File.Exists(SelectProjectItem.BindingFile))
                {
                    // CreatProjectByTemplate is async void but contains no await, so the merge and
                    // save finish before the mode reset and close below.
                    CreatProjectByTemplate(SelectProjectItem.BindingFile);
                }
            }
           
            DataStorageService.Instance().ResetProjectMode(ProjectMode.Normal);

            CloseWindow(true);
        }

        private void Cancel()
        {
            CloseWindow(false);
        }

        /// <summary>
        /// Rejects any name containing a backslash or a dot: "Plan.v2" fails and "Plan v2" passes.
        /// A null name would throw, but the OK command's enable check requires a non-empty name.
        /// </summary>
        private bool IsValid(string name)
        {
            List<string> unValids = new List<string>();
            unValids.Add("\\");
            unValids.Add(".");
            foreach (string item in unValids)
            {
                if (name.Contains(item))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The progress message stays up from the import through the save.
        /// </summary>
        private async void CreatProjectByTemplate(string templatefullPath)
        {

            global::MelveRel.AppFrame.UI.ViewModels.ProgressService.Instance().Show("正在加载工程数据，请稍等...");

            // The template is imported with new ids into the project that was just created; its references to the
            // shipped profiles (IsPreset) are attached to the new project as a view needing them attaches them.
            var template = ProjectMergeService.Instance().ImportProjectWithNewIds(templatefullPath,
                        DataStorageService.Instance().ProjectInstance.ProjectService.Key, true, false);
            // If the import returns null, the profile step is skipped but the save still runs.
            // Each preset reference is matched by file name in the Profiles folder under the
            // application base directory.
            template?.ProjectService.ReferFiles.FindAll(o => o.IsPreset).ForEach(o => TreeListDataCacheService.Instance().UseLocalProject(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Profiles", Path.GetFileName(o.FullPath)), true));
            // The merged template is written to the project file, as CreateNewProject wrote the empty project.
            DataStorageService.Instance().SaveProjectData();

            global::MelveRel.AppFrame.UI.ViewModels.ProgressService.Instance().Close();
        }

    }
}
