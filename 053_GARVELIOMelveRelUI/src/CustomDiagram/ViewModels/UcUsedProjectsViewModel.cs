/*
 * Keeps the list of project files in use, plus a separate list of chosen diagram stereotypes.
 * Setting SelectProjects stores the path array and rebuilds the grid rows, one per entry whose
 * file name is non-empty. The add and remove commands change the private array and the row
 * collection together, without running InitUI again. Each row's Name is the file name and its
 * DataId is the name without extension, and removal finds the array entry by comparing file names
 * with the row's Name. Seletions is independent of the project list and is replaced by the
 * stereotype dialog's result.
 */
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using Avalonia.Threading;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reactive;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.UI.CustomDiagram.Views;
using GARVELIO.MelveRel.UI.ViewModels;
using GARVELIO.MelveRel.UI.Views;

namespace GARVELIO.MelveRel.UI.CustomDiagram.ViewModels
{
    /// <summary>
    /// 模型目录ViewModel
    /// </summary>
    public class UcUsedProjectsViewModel : ViewModelBase
    {
        /// <summary>
        /// 选择表的数据
        /// </summary>
        private string[] _Seletions;
        /// <summary>
        /// 本地管理器选择的模型目录
        /// </summary>
        private string[] _SelectProjects;
        /// <summary>
        /// 已选项目集合
        /// </summary>
        private ObservableCollection<MTreeNodeEntity> _ListProjectDatas;
        /// <summary>
        /// 已选项目选择值
        /// </summary>
        private MTreeNodeEntity _SelectedProjectData;
        /// <summary>
        /// 移除项目按钮是否可用
        /// </summary>
        private bool _RemoveIsEnable;
        /// <summary>
        /// 模型目录ViewModel
        /// </summary>
        public UcUsedProjectsViewModel()
        {
            // ListProjectDatas starts empty so that Add can append to it before SelectProjects is
            // ever set.
            ListProjectDatas = new ObservableCollection<MTreeNodeEntity>();
            InitCommand();
        }
        /// <summary>
        /// 选择表的数据
        /// </summary>
        public string[] Seletions
        {
            get { return _Seletions; }
            // Plain assignment, with no change notification.
            set { _Seletions = value; }
        }
        /// <summary>
        /// 本地管理器选择的模型目录
        /// </summary>
        public string[] SelectProjects
        {
            get { return _SelectProjects; }
            set {
                _SelectProjects = value;

                // Every assignment through this property rebuilds the rows. The commands write
                // _SelectProjects directly, so their own changes do not trigger a rebuild.
                InitUI(value);
            }
        }
        /// <summary>
        /// 已选项目集合
        /// </summary>
        public ObservableCollection<MTreeNodeEntity> ListProjectDatas
        {
            get { return _ListProjectDatas; }
            set { this.RaiseAndSetIfChanged(ref _ListProjectDatas, value); }
        }
        /// <summary>
        /// 已选项目选择值
        /// </summary>
        public MTreeNodeEntity SelectedProjectData
        {
            get { return _SelectedProjectData; }
            set { this.RaiseAndSetIfChanged(ref _SelectedProjectData, value); }
        }
        /// <summary>
        /// 移除项目按钮是否可用
        /// </summary>
        public bool RemoveIsEnable
        {
            get { return _RemoveIsEnable; }
            set { this.RaiseAndSetIfChanged(ref _RemoveIsEnable, value); }
        }

        /// <summary>
        /// 添加项目
        /// </summary>
        public ReactiveCommand<Unit, Unit> AddProjectCommand { get; set; }
        /// <summary>
        /// 移除项目
        /// </summary>
        public ReactiveCommand<Unit, Unit> RemoveProjectCommand { get; set; }
        /// <summary>
        /// 选择图类型版型
        /// </summary>
        public ReactiveCommand<Unit, Unit> SelectDiagramStereotypeCommand { get; set; }

        /// <summary>
        /// 初始化命令函数
        /// </summary>
        private void InitCommand()
        {
            AddProjectCommand = ReactiveCommand.Create(AddProject);
            RemoveProjectCommand = ReactiveCommand.Create(RemoveProject);
            SelectDiagramStereotypeCommand = ReactiveCommand.Create(SelectDiagramStereotype);
        }

        /// <summary>
        /// 初始化用户界面
        /// </summary>
        /// <param name="projects">项目目录集合</param>
        private void InitUI(string[] projects)
        {
            // A null or empty array returns early and leaves the current rows and RemoveIsEnable
            // unchanged.
            if (projects == null || projects.Length == 0)
            {
                return;
            }
            List<MTreeNodeEntity> projectDatas = new List<MTreeNodeEntity>();
            foreach (var project in projects)
            {

                string filePath, fileWithoutExtension;
                // Entries whose file name comes out empty are skipped, so there can be fewer rows
                // than array entries. For "dir/Model.xml" the row gets Name "Model.xml" and DataId
                // "Model".
                if (TryGetFileNameAndExtension(project, out filePath, out fileWithoutExtension))
                {
                    MTreeNodeEntity entity = new MTreeNodeEntity
                    {
                        Id = Guid.NewGuid().ToString(),
                        DataId = fileWithoutExtension,
                        Name = filePath,
                        KindID = "Package".ToSchemaId(SchemaOrigin.DCom)
                    };
                    projectDatas.Add(entity);
                }
            }
            // The collection is replaced rather than filled, so the property change notifies the
            // view of the new collection.
            ListProjectDatas = new ObservableCollection<MTreeNodeEntity>(projectDatas);
            // RemoveIsEnable tracks whether any rows exist, not whether one is selected.
            RemoveIsEnable = ListProjectDatas.Count > 0;
        }

        /// <summary>
        /// 添加项目信息
        /// </summary>
        /// <returns></returns>
        private async void AddProject()
        {
            try
            {
                UseLocalProjectViewModel vm = new UseLocalProjectViewModel();
                UseLocalProjectView window = new UseLocalProjectView(vm);
                if (await window.ShowDialog<Ursa.Controls.DialogResult>(
                      (Avalonia.Application.Current?.ApplicationLifetime
                      as Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime)?.MainWindow)
                        == Ursa.Controls.DialogResult.OK)
                {
                    // Takes a copy of the current array, or an empty list when SelectProjects was
                    // never set.
                    List<string?>? Seletions = SelectProjects?.ToList();
                    if (Seletions == null)
                    {
                        Seletions = new List<string?>();
                    }

                    string AddProject = string.Empty;
                    string fileWithoutExtension = string.Empty;
                    // Nothing changes when the dialog returns OK without a selected node.
                    if (vm.SelectNodeEntity != null)
                    {
                        string? nameText = vm.SelectNodeEntity.Name;
                        string filePath, fileWithoutExtension1;
                        if (TryGetFileNameAndExtension(nameText, out filePath, out fileWithoutExtension1))
                        {
                            fileWithoutExtension = fileWithoutExtension1;
                            // The value added to the array is the file name returned by
                            // TryGetFileNameAndExtension, not nameText itself.
                            AddProject = filePath;

                            // The duplicate check compares file names, so only an entry for the
                            // same project file blocks the add.
                            if (!Seletions.Exists(o => Path.GetFileName(o) == AddProject))
                            {
                                Seletions.Add(AddProject);
                                // The backing field is written so that InitUI does not run again;
                                // the matching row is added by hand just below.
                                _SelectProjects = Seletions.ToArray();

                                MTreeNodeEntity entity = new MTreeNodeEntity
                                {
                                    Id = Guid.NewGuid().ToString(),
                                    DataId = fileWithoutExtension,
                                    Name = filePath,
                                    KindID = "Package".ToSchemaId(SchemaOrigin.DCom)
                                };
                                ListProjectDatas.Add(entity);
                            }
                        }
                        // Recomputed even when the entry was a duplicate or its file name was
                        // empty.
                        RemoveIsEnable = ListProjectDatas.Count > 0;
                    }
                }
            }
            catch (Exception ex)
            {

                Console.WriteLine("AddProject()异常:" + ex.Message);
            }

        }
        /// <summary>
        /// 移除项目信息
        /// </summary>
        /// <returns></returns>
        private void RemoveProject()
        {
            if (_SelectedProjectData != null)
            {
                // Finds the first entry whose file name equals the row's name; it throws if
                // SelectProjects was never set, because nothing catches the error here.
                string? project = _SelectProjects.ToList().Find(o => Path.GetFileName(o) == _SelectedProjectData.Name);
                // When no array entry matches, both the array and the row stay as they are.
                if (project != null)
                {
                    List<string> projects = _SelectProjects.ToList();
                    // List.Remove drops only the first equal string, so if the same path appears
                    // twice, one copy stays in the array.
                    projects.Remove(project);
                    _SelectProjects = projects.ToArray();
                    ListProjectDatas.Remove(_SelectedProjectData);
                    RemoveIsEnable = ListProjectDatas.Count > 0;
                }
            }
            else
            {
                // Without a selected row, the user is shown a prompt; the returned task is
                // discarded, not awaited.
                _ = SysMessageBox.Show("请选择移除的项目数据！");
            }

        }
        /// <summary>
        /// 选择图类型版型
        /// </summary>
        /// <returns></returns>
        private async void SelectDiagramStereotype()
        {
            try
            {
                SelectStereotypeViewModel vm = new SelectStereotypeViewModel();
                // The dialog model receives the current stereotype selection, which is null if
                // none has been chosen or set yet.
                vm.InitData(Seletions);

                SelectStereotypeView window = new SelectStereotypeView(vm);
                List<string?>? returndata = await window.ShowDialog<List<string?>>(
                      (Avalonia.Application.Current?.ApplicationLifetime
                      as Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime)?.MainWindow);
                // A null result keeps the previous selection; any non-null list, even an empty
                // one, replaces it.
                if (returndata != null)
                {
                    _Seletions = returndata.ToArray();
                }
            }
            catch (Exception ex)
            {

                Console.WriteLine("SelectDiagramStereotype()异常:" + ex.Message);
            }

        }

        /// <summary>
        /// 获取文件名和文件后缀名
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="fileName"></param>
        /// <param name="fileWithoutExtension"></param>
        /// <returns></returns>
        private bool TryGetFileNameAndExtension(string filePath, out string fileName, out string fileWithoutExtension)
        {
            fileName = string.Empty;
            fileWithoutExtension = string.Empty;
            // For null or empty input, both outputs stay empty and the method returns false.
            if (!string.IsNullOrEmpty(filePath))
            {
                fileName = Path.GetFileName(filePath);
                fileWithoutExtension = Path.GetFileNameWithoutExtension(filePath);
            }
            // Success means a non-empty file name. "dir/Model.xml" gives "Model.xml" and "Model",
            // while a path ending in a separator gives an empty name and returns false.
            return !string.IsNullOrEmpty(fileName);
        }
    }
}
