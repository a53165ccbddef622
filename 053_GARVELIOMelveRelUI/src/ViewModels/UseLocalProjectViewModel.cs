/*
 * Lets the user pick a project file from two predefined folders under the application base
 * directory or from an explicit path, and hands the chosen path to TreeListDataCacheService.
 * InitData sets the title texts and adds the two folder nodes. Selecting a folder through
 * SelectedEntity lists its files into ProfilesDataSource as one package node with a child per
 * file, and records those files in ListFileInfos. For a predefined location, UseLocalProject maps
 * the chosen child node back to a full path through ListFileInfos, so a folder must be listed
 * before it is called.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using DynamicData;
using ReactiveUI;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface;
using GARVELIO.MelveRel.PubControl.ViewModels;

namespace GARVELIO.MelveRel.UI.ViewModels
{
    public class UseLocalProjectViewModel : ViewModelBase
    {
        /// <summary>
        /// Holds the files from the most recently listed folder. It is null until a folder has been
        /// selected, and it stays unchanged when a selected folder does not exist.
        /// </summary>
        private List<FileInfo> ListFileInfos;

        private TitleViewModel titleViewModel;

        private MTreeNodeEntity _SelectedEntity;

        private MTreeNodeEntity _SelectNodeEntity;

        public UseLocalProjectViewModel()
     {
            titleViewModel = new TitleViewModel();
            FolderDataSource = new ObservableCollection<MTreeNodeEntity>();
            ProfilesDataSource = new ObservableCollection<MTreeNodeEntity>();
        }

        public TitleViewModel TitleViewModel
        {
            get => titleViewModel;
            set => this.RaiseAndSetIfChanged(ref titleViewModel, value);
        }

        /// <summary>
        /// 工程文件路径
        /// </summary>
        public string SelectProjectFilePath { get; set; }

        /// <summary>
        /// 工程文件描述
        /// </summary>
        public string ProjectDescribe { get; set; }

        /// <summary>
        /// 是否使用系统工程的路径
        /// </summary>
        public bool IsPredefinedLocation { get; set; } = true;

        /// <summary>
        /// 是否选择文件
        /// </summary>
        public bool IsFileSystem { get; set; }

        public ObservableCollection<MTreeNodeEntity> FolderDataSource { get; set; }

        public MTreeNodeEntity SelectedEntity
        {
            get { return _SelectedEntity; }
            set
            {
                _SelectedEntity = value;
                // The list is cleared before the null check, so setting null leaves the profile
                // list empty; otherwise value.Id is treated as a directory path.
                ProfilesDataSource.Clear();
                if (value != null)
                {
                    ProfilesDataSource.AddRange(GetDataSource(value.Id));
                }
            }
        }

        public ObservableCollection<MTreeNodeEntity> ProfilesDataSource { get; set; }

        public MTreeNodeEntity SelectNodeEntity
        {
            get { return _SelectNodeEntity; }
            set
            {
                _SelectNodeEntity = value;
            }
        }

        #region 公共方法
        /// <summary>
        /// 初始化数据
        /// </summary>
        public void InitData()
        {
            InitTitleViewModel();
            InitFolderDataSource();
        }
        /// <summary>
        /// 使用本地工程
        /// </summary>
        public void UseLocalProject()
        {
            string projectPath = string.Empty;
            if (IsPredefinedLocation)
            {
                // A null node, or a virtual one such as the folder header built by GetDataSource,
                // leaves projectPath empty.
                if (SelectNodeEntity != null && !SelectNodeEntity.VirtualNode)
                {
                    // Matches by file name against the last listed folder only and takes the first
                    // hit; no match gives a null path, which is passed on unchanged.
                    projectPath = ListFileInfos.Find(o => o.Name == SelectNodeEntity.Name)?.FullName;
                }
            }
            else
            {
                projectPath = SelectProjectFilePath;
            }
            // The path reaching this call may be empty or null, and the predefined-location flag
            // is forwarded with it.
            TreeListDataCacheService.Instance().UseLocalProject(projectPath, IsPredefinedLocation, false);
        }
        #endregion

        #region 私有方法
        /// <summary>
        /// 初始化标题
        /// </summary>
        private void InitTitleViewModel()
        {
            TitleViewModel.Title = "选择要使用的工程";
            TitleViewModel.Description = "从文本系统或预定义位置选择一个工程，单击下一步预定义位置帮助超找默认应用程序配置文件和库。";
            try
            {
                var asm = System.Reflection.Assembly.GetExecutingAssembly();
                var uri = "Assets.文档生成94.png";
                using (var stream = asm.GetManifestResourceStream(uri))
                {
                }
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine("加载弹窗图标异常:" + ex.Message);
            }
        }
        /// <summary>
        /// 初始化目标库文件
        /// </summary>
        private void InitFolderDataSource()
        {
            // Id holds the absolute folder path that the SelectedEntity setter lists, while Name
            // is only the shortened caption. Each call appends, so running InitData twice shows
            // each folder twice.
            FolderDataSource.Add(new MTreeNodeEntity()
            {
                Id = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Profiles"),
                Name = "...\\Profiles",
                KindID = "Package".ToSchemaId()
            });
            FolderDataSource.Add(new MTreeNodeEntity()
            {
                Id = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ModelLibraries"),
                Name = "...\\ModelLibraries",
                KindID = "Package".ToSchemaId()
            });
        }
        /// <summary>
        /// 获取文件
        /// </summary>
        /// <param name="strPath"></param>
        /// <returns></returns>
        private List<MTreeNodeEntity> GetDataSource(string strPath)
        {
            List<MTreeNodeEntity> list = new List<MTreeNodeEntity>();
            List<FileInfo> listProjectDatas;
            // TryGetProfileDatas returns true in every case, so a folder that is missing or has no
            // matching files still yields one header node with no children.
            if (TryGetProfileDatas(strPath, out listProjectDatas))
            {
                // The header node is virtual and named by the full folder path; its fresh GUID Id
                // is what each child's Pid points to.
                MTreeNodeEntity subNode = new MTreeNodeEntity()
                {
                    Id = System.Guid.NewGuid().ToString(),
                    Name = strPath,
                    KindID = "Package".ToSchemaId(),
                    VirtualNode = true,
                    IsExpanded = true
                };
                list.Add(subNode);
                foreach (var p in listProjectDatas)
                {
                    // Child nodes carry only the file name, which is why UseLocalProject resolves
                    // them through ListFileInfos rather than through the node itself.
                    MTreeNodeEntity node = new MTreeNodeEntity()
                    {
                        Id = System.Guid.NewGuid().ToString(),
                        Name = p.Name,
                        KindID = "MODProjectFile",
                        VirtualNode = false,
                        Pid = subNode.Id
                    };
                    subNode.SubNodes.Add(node);
                }
            }
            return list;
        }
        /// <summary>
        /// 获取文件
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="fileInfos"></param>
        /// <returns></returns>
        private bool TryGetProfileDatas(string filePath, out List<FileInfo> fileInfos)
        {
            fileInfos = new List<FileInfo>();
            if (Directory.Exists(filePath))
            {
                DirectoryInfo dyf = new DirectoryInfo(filePath);
                FileInfo[] fif = dyf.GetFiles();
                // This is a substring test on the extension, so any extension containing
                // "garvelio" matches, and the test is case-sensitive.
                fileInfos =fif.Where(o => o.Extension.ToString().Contains("garvelio")).ToList();
                // This is reached only when the directory exists, so ListFileInfos reflects the
                // last existing folder that was listed.
                ListFileInfos = fileInfos;          
            }
            return true;
        }
        #endregion
    }
}
