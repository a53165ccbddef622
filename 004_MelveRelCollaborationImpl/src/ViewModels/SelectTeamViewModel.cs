/*
 * Loads the teams available to the current user from the collaboration service and lets the user
 * pick one in a dialog. InitData fetches the teams, turns each one into a tree node of kind
 * "Space" and publishes them as TeamSource, and the view binds the chosen node to
 * SelectedTeamNode. The OK command closes the window with true only when a Space node is selected.
 * Cancel closes it with false. Both go through the RequestClose event inherited from SysWindow.
 */
using ReactiveUI;
using System.Collections.ObjectModel;
using System.Reactive;
using GARVELIO.MelveRel.CommonClass;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.Collaboration.Model;

namespace MelveRel.Collaboration.Impl.ViewModels
{
    public class SelectTeamViewModel: SysWindow
    {
        /// <summary>
        /// InitData replaces this collection as a whole instead of editing it in place, so the
        /// setter's change notification is what refreshes the bound view.
        /// </summary>
        private ObservableCollection<MTreeNodeEntity> teamSource;
        public ObservableCollection<MTreeNodeEntity> TeamSource
        {
            get { return teamSource; }
            set { this.RaiseAndSetIfChanged(ref teamSource, value); }
        }

        private MTreeNodeEntity selectedTeamNode;
        public MTreeNodeEntity SelectedTeamNode
        {
            get { return selectedTeamNode; }
            set 
            { 
                this.RaiseAndSetIfChanged(ref selectedTeamNode, value);

            }
        }

        public ReactiveCommand<Unit, Unit> OkCommand { get; }

        public ReactiveCommand<Unit, Unit>  CancelCommand { get; }

        public SelectTeamViewModel()
        {
            OkCommand = ReactiveCommand.Create(OnOkClick);
            CancelCommand = ReactiveCommand.Create(() =>
            {
                this.CloseWindow(false);                
            });
        }

        /// <summary>
        /// Does nothing while no node is selected, so the dialog stays open. Every node built by
        /// InitData has kind Space, so selecting any of them closes the dialog with true.
        /// </summary>
        private async void OnOkClick()
        {
            if (SelectedTeamNode == null)
            {
                return;
            }

            if (SelectedTeamNode.KindID=="Space")
            {
                this.CloseWindow(true);
            }
        }

        public async Task InitData()
        {
            try
            {
                List<MTreeNodeEntity> dataSource = new List<MTreeNodeEntity>();
                CooperationResult<List<CooperationTeamModel>> res = null;
                // If no client service is returned, res stays null and neither the server call nor
                // the result check runs.
                var ser = CooperationProxy.GetClientService(CooperationProxy.GetInstance().ServerAddress);
                if (ser != null)
                {
                    res = await ser.TryGetAllTeam(CooperationProxy.GetInstance().CurrentUser.Id);

                    // On a failed result, the server's message is shown and TeamSource keeps its
                    // previous value.
                    if (res.Flag != ResultFlag.Success)
                    {
                        SysMessageBox.Show(res.MsgValue, "提示");
                        return;
                    }
                }

                foreach (var te in res?.Target)
                {
                    var node = new MTreeNodeEntity
                    {
                        Id = te.ID,
                        Name = te.Name,
                        KindID = "Space",
                    };

                    dataSource.Add(node);
                }

                TeamSource = new ObservableCollection<MTreeNodeEntity>(dataSource);
            }
            catch (Exception ex)
            {
                // A connection timeout is recognised by its exact exception message and shown as a
                // localized text. Any other failure shows the exception message unchanged.
                string msg = ex.Message == "The host failed to connect. Timeout occured." ? "主机连接失败,超时。" : ex.Message;
                SysMessageBox.Show(msg, "提示");
            }
        }
    }
}
