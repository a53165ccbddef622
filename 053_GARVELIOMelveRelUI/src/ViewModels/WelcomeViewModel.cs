/*
 * Backs the start page. Three commands create or open projects through the global MainFuncOperate,
 * a recent-project list is built from LocalConfiger's records, and a sample list is built from the
 * cached resource view. The constructor only creates empty collections, so InitUI must be called
 * to fill both. Picking an entry in the recent list opens it at once through the SelectedProject
 * setter. Closing the page asks MainViewOperate to reset both side panels, depending on whether a
 * project is loaded.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reactive;
using Avalonia.Media.Imaging;
using DynamicData;
using ReactiveUI;
using GARVELIO.MelveRel.ConfigurationCache;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.UI.Models;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.AppFrame.Interface;

namespace GARVELIO.MelveRel.UI.ViewModels
{
    public class WelcomeViewModel : BaseChildViewModel
    {
        /// <summary>
        /// Upper bound on the recent projects shown; records are trimmed to this many of the newest
        /// before missing files are dropped.
        /// </summary>
        private const int MAX_ITEM_COUNT = 8;

        private RecentProjectModel selectedProject;

        public ReactiveCommand<Unit, Unit> CreateNewCommand { get; }
        public ReactiveCommand<Unit, Unit> OpenCommand { get; }
        public ReactiveCommand<string, Unit> OpenSampleCommand { get; }

        public WelcomeViewModel()
        {
            CreateNewCommand = ReactiveCommand.Create(()=> {
                GlobalInterfaceController.Instance().MainFuncOperate.CreateProject();
            });
            OpenCommand = ReactiveCommand.Create(() => {
                GlobalInterfaceController.Instance().MainFuncOperate.OpenProject("", false);
            });
            OpenSampleCommand = ReactiveCommand.Create<string>(filePath => {
                GlobalInterfaceController.Instance().MainFuncOperate.OpenProject(filePath, false);
            });
            RecentProjects = new ObservableCollection<RecentProjectModel>();
            SampleGroups = new ObservableCollection<SampleGroup>();
        }

        public override void OnClosed()
        {
            // Passes true when DataStorageService holds a project instance, and runs before the
            // base close logic.
            GlobalInterfaceController.Instance().MainViewOperate.
                ResetBothSides(DataStorageService.Instance().ProjectInstance!=null);
            base.OnClosed();
        }

        public ObservableCollection<RecentProjectModel> RecentProjects { get; set; }

        public ObservableCollection<SampleGroup> SampleGroups { get; set; }

        public RecentProjectModel SelectedProject
        {
            get { return this.selectedProject; }
            set
            {
                this.RaiseAndSetIfChanged(ref this.selectedProject, value);
                // Every non-null assignment opens the project, including setting the same item
                // again. Null opens nothing.
                if (value != null)
                    this.OnSelectedProject();
            }
        }

        public void InitUI()
        {
            this.InitRecentProjects();
            this.InitSamples();
        }

        private void InitRecentProjects()
        {
            var recentProjects = new List<RecentProjectModel>();

            // OrderByDescending builds a new sequence, so trimming this list never alters
            // LocalConfiger's records; OpenTime goes through Convert.ToDateTime, and the newest
            // record comes first.
            var projectRecords = new List<ProjectRecord>(LocalConfiger.Instance().ProjectRecords.OrderByDescending(o => Convert.ToDateTime(o.OpenTime)));
            // Example: 11 records give RemoveRange(8, 3), which keeps the 8 newest.
            if (projectRecords.Count > MAX_ITEM_COUNT)
                projectRecords.RemoveRange(MAX_ITEM_COUNT, projectRecords.Count - MAX_ITEM_COUNT);
            foreach (ProjectRecord projectRecord in projectRecords)
            {
                if (projectRecords.IndexOf(projectRecord) >= MAX_ITEM_COUNT)
                    break;
                var recentProjectModel = new RecentProjectModel();
                recentProjectModel.FullPath = projectRecord.FullPath;
                FileInfo fileInfo = new FileInfo(projectRecord.FullPath);
                if (fileInfo != null)
                {
                    // Missing files are skipped after the trim, so if 2 of the 8 newest are gone
                    // only 6 rows appear; older records do not fill the gap.
                    if (!fileInfo.Exists)
                        continue;
                    // The size text comes from CountSize, computed from the file's length on disk
                    // at load time.
                    recentProjectModel.FileSize = CountSize(fileInfo.Length);
                }

                // Any type other than the three exact strings in GetProjectPerspective falls back
                // to the UML image.
                switch (GetProjectPerspective(projectRecord.ProjectType))
                {
                    case ProjectPerspective.DoDAF:
                        recentProjectModel.Image = new Bitmap("Images/Assets/DoDAF工程.png");
                        break;
                    case ProjectPerspective.SysML:
                        recentProjectModel.Image = new Bitmap("Images/Assets/SysML工程.png");
                        break;
                    case ProjectPerspective.UAF:
                        recentProjectModel.Image = new Bitmap("Images/Assets/UAF工程.png");
                        break;
                    case ProjectPerspective.PAF:
                        recentProjectModel.Image = new Bitmap("Images/Assets/UAF工程.png");
                        break;
                    case ProjectPerspective.UML:
                        recentProjectModel.Image = new Bitmap("Images/Assets/UML工程.png");
                        break;
                }
                recentProjectModel.Name = projectRecord.Name;
                recentProjectModel.ModifyDate = projectRecord.ModifyTime.ToString("yyyy/MM/dd hh:mm:ss");

                recentProjects.Add(recentProjectModel);
            }

            // Appends without clearing, so calling InitUI again duplicates the list.
            this.RecentProjects.AddRange(recentProjects);
        }

        private void InitSamples()
        {
            var sampleGroups = new List<SampleGroup>();
            if (ResourceViewCacheService.Instance().ResourceView.SampleSetDescriptors.Count > 0)
            {
                foreach (var sampleSetDescriptor in ResourceViewCacheService.Instance().ResourceView.SampleSetDescriptors)
                {

                    // Descriptors that share a Category are merged into one group by a linear
                    // caption lookup, in order of first appearance.
                    var sampleGroup = sampleGroups.Find(o => o.Caption == sampleSetDescriptor.Category);
                    if (sampleGroup == null)
                    {
                        sampleGroup = new SampleGroup();
                        sampleGroup.Caption = sampleSetDescriptor.Category;
                        sampleGroups.Add(sampleGroup);
                    }

                    var sampleItems = new List<SampleItem>();
                    foreach (var sampleDescriptor in sampleSetDescriptor.SampleDescriptors)
                    {

                        var sampleItem = new SampleItem
                        {
                            Name = sampleDescriptor.Name.Replace("\n\t", ""),
                            FilePath = sampleDescriptor.FilePath,
                            Image = new Bitmap(sampleDescriptor.Icon)
                        };
                        sampleItems.Add(sampleItem);
                    }
                    sampleGroup.SampleItems.AddRange(sampleItems);
                }
            }

            // Reverse flips only the group order; items within each group keep descriptor order.
            // Example: categories A, B, A produce groups [B, A], with A holding the items of both
            // A descriptors.
            sampleGroups.Reverse();
            this.SampleGroups.AddRange(sampleGroups);
        }

        private void OnSelectedProject()
        {
            GlobalInterfaceController.Instance().MainFuncOperate.OpenProject(this.selectedProject.FullPath, true);
        }

        /// <summary>
        /// 计算大小
        /// </summary>
        /// <param name="Size"></param>
        /// <returns></returns>
        private string CountSize(long Size)
        {
            string strSize = "";
            long Factsize = 0;
            Factsize = Size;
            // The thresholds are 1024, 1024² and 1024³ bytes. Example: 1536 falls in the second
            // branch, 1536 / 1024.00 = 1.5, giving "1.50 Kb"; 500 gives "500.00 Byte" and 1048576
            // gives "1.00 Mb".
            if (Factsize < 1024.00)
                strSize = Factsize.ToString("F2") + " Byte";
            else if (Factsize >= 1024.00 && Factsize < 1048576)
                strSize = (Factsize / 1024.00).ToString("F2") + " Kb";
            else if (Factsize >= 1048576 && Factsize < 1073741824)
                strSize = (Factsize / 1024.00 / 1024.00).ToString("F2") + " Mb";
            else if (Factsize >= 1073741824)
                strSize = (Factsize / 1024.00 / 1024.00 / 1024.00).ToString("F2") + " Gb";
            return strSize;
        }

        private ProjectPerspective GetProjectPerspective(string projectType)
        {
            // This is an exact, case-sensitive match that includes the version suffix; any other
            // string, null included, maps to UML.
            switch (projectType)
            {
                case "UAF 1.2":
                    return ProjectPerspective.UAF;               
                case "SysML 1.6":
                    return ProjectPerspective.SysML;
                case "DoDAF 2.0":
                    return ProjectPerspective.DoDAF;
            }
            return ProjectPerspective.UML;
        }

        public override void InitData(DataItem dataItem, bool readOnly)
        {
            // Caption and ID come straight from the data item, and the page image is loaded from a
            // fixed relative path.
            Caption = dataItem.Value;
            ID = dataItem.Id;
            Image = new Bitmap("Images/Assets/初始页.png");
        }
    }
}
