/*
 * Backs the dialog that turns the current work into a team project. The constructor starts filling
 * the space list and makes OKCommand's enablement depend on a non-empty name and a selected space.
 * InitData must supply the perspective before OK is used. On OK the name is checked locally and
 * then against the server's projects in the chosen space. Only after both checks is the project
 * created, given the space id as its work directory, and the space recorded on the shared
 * CooperationProxy.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.Collaboration.Interface;
using MelveRel.Collaboration.Model;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using Ursa.Controls;
namespace MelveRel.Collaboration.Impl.ViewModels
{
    public class TransferToTeamProjectViewModel : SysWindow
    {
        /// <summary>
        /// 工程实例
        /// </summary>
        public ProjectInstance ProjectInstance { get; private set; }

        /// <summary>
        /// Stored by InitData and passed unchanged to CreateProject.
        /// </summary>
        private ProjectPerspective _perspective;
        /// <summary>
        /// 工程名称
        /// </summary>
        public string PrjName
        {
            get => name;
            set
            {
                this.RaiseAndSetIfChanged(ref name, value);
            }
        }
        /// <summary>
        /// 工程描述
        /// </summary>
        public string PrjDescription { get; set; }
        private ObservableCollection<CollaborativeSpace> projectSpaceSource = new ObservableCollection<CollaborativeSpace>();
        string name;
        /// <summary>
        /// 选中的工程空间
        /// </summary>
        CollaborativeSpace selectProjectSpace;
        /// <summary>
        /// 选中的工程空间
        /// </summary>
        public CollaborativeSpace SelectProjectSpace
        {
            get => selectProjectSpace;
            set
            {
                this.RaiseAndSetIfChanged(ref selectProjectSpace, value);
            }
        }
        /// <summary>
        /// 工程空间数据源
        /// </summary>
        public ObservableCollection<CollaborativeSpace> ProjectSpaceSource
        {
            get => projectSpaceSource;
            set
            {
                this.RaiseAndSetIfChanged(ref projectSpaceSource, value);
            }
        }
        /// <summary>
        /// 确定
        /// </summary>
        public ReactiveCommand<Unit, Unit> OKCommand { get; set; }
        /// <summary>
        /// 取消
        /// </summary>
        public ReactiveCommand<Unit, Unit> CancelCommand { get; set; }
        public TransferToTeamProjectViewModel()
        {
            //将项目名称、工程空间绑定到确定按钮的是否允许执行
            IObservable<bool> canOK =
             this.WhenAnyValue(o => o.PrjName, o => o.SelectProjectSpace,
             (a, b) =>
             {
                 // Re-evaluated on every change of either value, so OK is enabled only while the
                 // name is non-empty and a space is chosen; the character rules in IsValid are not
                 // part of this test.
                 return !string.IsNullOrEmpty(a) && b != null;
             });

            OKCommand = ReactiveCommand.Create(CreateNewProject, canOK);
            CancelCommand = ReactiveCommand.Create(() =>
            {
                this.CloseWindow(false);
            });
            // InitCombobox is async void, so the constructor returns before the spaces arrive, and
            // the list fills in later.
            InitCombobox();
        }

        public void InitData(ProjectPerspective perspective)
        {
            _perspective = perspective;
        }


        /// <summary>
        /// 获取工程空间
        /// </summary>
        private async void InitCombobox()
        {
            try
            {
                //获取所有工程空间
                var response = await CooperationProxy.GetInstance().GetAllTeam();
                //赋值工程空间选项
                ProjectSpaceSource = new ObservableCollection<CollaborativeSpace>(response);
                // The first space is preselected, which lets OK become enabled as soon as a name
                // is typed; an empty response leaves no selection.
                if (ProjectSpaceSource.Count > 0)
                {
                    SelectProjectSpace = ProjectSpaceSource[0];
                }
            }
            catch (Exception ex)
            {
                // On failure the list keeps its previous contents, which are empty on the first
                // load, so OK stays disabled.
                SysMessageBox.Show(ex.Message, "提示", null);
            }
        }
        /// <summary>
        /// 创建新的工程
        /// </summary>
        private async void CreateNewProject()
        {
            if (string.IsNullOrEmpty(PrjName)
                    || !IsValid(PrjName))
            {
                SysMessageBox.Show("工程名称无效，请重新输入", "提示");
                return;
            }
            if (SelectProjectSpace == null)
            {
                SysMessageBox.Show("请选择工程分类", "提示");
                return;
            }

            // Every false result is treated as a taken name, including the false that CheckName
            // returns after showing its own error message.
            bool complete = await CheckName(PrjName);// check project is exist
            if (!complete)
            {
                SysMessageBox.Show("工程名称已经存在，请重新输入", "提示");
                return;
            }

            ProjectInstance = SingleApp.Instance().CurrentWork.CreateProject(PrjName, _perspective);

            // If the created instance has no ProjectService, the window stays open and no message
            // is shown.
            if (ProjectInstance.ProjectService != null)
            {
                // The selected space's id becomes the project's WorkDir, and the proxy's space is
                // overwritten with the selection even if CheckName kept an earlier one.
                ProjectInstance.ProjectService.WorkDir = SelectProjectSpace.SpaceId;
                CooperationProxy.GetInstance().CollaborativeSpace = SelectProjectSpace;
                this.CloseWindow(true);
            }
        }

        /// <summary>
        /// 验证名称是否合法
        /// </summary>
        /// <param name="name">工程名称</param>
        /// <returns>验证结果</returns>
        private bool IsValid(string name)
        {
            // A name containing a backslash or a dot is rejected, so "Model.v2" fails on the dot
            // while "Model_v2" passes; all other characters are allowed.
            List<string> InvalidStr = new List<string>();
            InvalidStr.Add("\\");
            InvalidStr.Add(".");

            foreach (string str in InvalidStr)
            {
                if (name.Contains(str))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 检查工程名称是否已经存在
        /// </summary>
        /// <param name="name">工程名称</param>
        /// <returns>检查结果</returns>
        private async Task<bool> CheckName(string name)
        {
            try
            {
                //设置工程空间
                if (CooperationProxy.GetInstance().CollaborativeSpace == null)
                {
                    // The selection is copied only when the proxy has no space yet. Duplicates
                    // are always checked in the selected space.
                    CooperationProxy.GetInstance().CollaborativeSpace = SelectProjectSpace;
                }
                // Fetches every project of the current user from the server address held by the
                // proxy.
                var projectResult = await CooperationProxy.GetClientService(CooperationProxy.GetInstance().ServerAddress).TryGetAllProjects(CooperationProxy.GetInstance().CurrentUser.Id);
                if (projectResult.Flag != ResultFlag.Success)
                {
                    SysMessageBox.Show(projectResult.MsgValue, "提示");
                    return false;
                }
                // Only projects whose CollaborativeSpace equals the selected SpaceId are compared,
                // and names must match exactly and case-sensitively: "Alpha" in space A blocks
                // "Alpha" in A, but not in space B, and not "alpha". A null Target throws, and the
                // catch then returns false.
                if (projectResult?.Target.FindAll(a => a.CollaborativeSpace == SelectProjectSpace.SpaceId).FirstOrDefault(o => o.ProjectName == name) != null)
                {
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                SysMessageBox.Show(ex.Message, "提示", null);
                return false;
            }
        }
    }
}
