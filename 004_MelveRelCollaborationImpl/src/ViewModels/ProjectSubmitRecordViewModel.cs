/*
 * Shows one project's operation log in a window. Assigning Project fetches that project's logs
 * from the collaboration server, and the logs are sorted and exposed through SubmitSource.
 * CancelCommand closes the window with false.
 */
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.Collaboration.Model;
using Avalonia.Controls;
using ReactiveUI;
using Sydevik.Qualera.Collaboration.Client.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Extend;
using static Sydevik.Qualera.Collaboration.Client.ViewModels.CooperationAdminConfigViewModel;

namespace MelveRel.Collaboration.Impl.ViewModels
{
    /// <summary>
    /// 工程提交记录界面
    /// </summary>
    public class ProjectSubmitRecordViewModel : SysWindow
    {
        public ProjectSubmitRecordViewModel()
        {

            CancelCommand = ReactiveCommand.Create(() =>
            {
                CloseWindow(false);
            });

        }

        private ObservableCollection<CooperationOperationLogModel> submitSource;
        /// <summary>
        /// 提交记录表
        /// </summary>
        public ObservableCollection<CooperationOperationLogModel> SubmitSource
        {
            get => submitSource;
            set { this.RaiseAndSetIfChanged(ref submitSource, value); }
        }

        private ProjectDataSource project;
        /// <summary>
        /// 工程
        /// </summary>
        public ProjectDataSource Project
        {
            get => project;
            // The setter raises no change notification. Every assignment, even of the same value,
            // starts a new fire-and-forget load, and a null Project ends in the catch with its
            // message shown.
            set
            {
                project = value;
                InitData();
            }
        }

        /// <summary>
        /// 取消命令
        /// </summary>
        public ReactiveCommand<Unit, Unit> CancelCommand { get; }

        /// <summary>
        /// 初始化数据
        /// </summary>
        private async void InitData()
        {
            try
            {
                CooperationResult<List<CooperationOperationLogModel>>? rtn = null;

                var ser = CooperationProxy.GetClientService(CooperationProxy.GetInstance().ServerAddress);
                if (ser != null)
                {
                    // A failed fetch shows the server message and closes the window with false,
                    // instead of showing an empty list.
                    rtn = await ser.TryGetOperationLogs(CooperationProxy.GetInstance().CurrentUser.Id, Project.ID);
                } if (rtn.Flag != ResultFlag.Success)
                {
                    SysMessageBox.Show(rtn.MsgValue);
                    CloseWindow(false);
                    return;
                }

                var submitLogs = rtn?.Target;
                // Comparing y to x sorts in descending SubmitLabel order, so the largest label is
                // listed first.
                submitLogs.Sort((x, y) => y.SubmitLabel.CompareTo(x.SubmitLabel));
                SubmitSource = new ObservableCollection<CooperationOperationLogModel>(submitLogs);
            }
            catch (Exception ex)
            {
                // Exceptions are handled here because the method is async void, and the Project
                // setter that starts it never observes them.
                SysMessageBox.Show(ex.Message);
            }
        }

    }
}
