/*
 * Edits the current user's permission mask on one collaborative space and saves it to the
 * collaboration service. SpaceNode must be set before InitData runs. InitData loads the stored
 * permission, or prepares a new one if the server has none, and turns its bits into the four bound
 * flags. Saving folds the flags back into one mask and sends the record either as an update or as
 * a new record, depending on what loading found. Both commands close the window through SysWindow:
 * true after a successful save, false on cancel.
 */
using ReactiveUI;
using System.Reactive;
using GARVELIO.MelveRel.CommonClass;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.Collaboration.Model;

namespace MelveRel.Collaboration.Impl.ViewModels
{
    public class TeamAuthorityModel : SysWindow
    {
        public MTreeNodeEntity SpaceNode { get; set; }

        /// <summary>
        /// Record loaded or created by InitData. Saving does nothing while this is null, so
        /// InitData must have completed before the save command can have any effect.
        /// </summary>
        private CooperationPermissionModel spacePermission;

        private bool canView;
        public bool CanView
        {
            get { return canView; }
            set { this.RaiseAndSetIfChanged(ref canView, value); }
        }

        private bool canEdit;

        public bool CanEdit
        {
            get { return canEdit; }
            set { this.RaiseAndSetIfChanged(ref canEdit, value); }
        }

        private bool canDelete;

        public bool CanDelete
        {
            get { return canDelete; }
            set { this.RaiseAndSetIfChanged(ref canDelete, value); }
        }

        private bool canSet;
        public bool CanSet
        {
            get { return canSet; }
            set { this.RaiseAndSetIfChanged(ref canSet, value); }
        }

        public ReactiveCommand<Unit, Unit> SaveCommand { get; }

        public ReactiveCommand<Unit, Unit> CancelCommand { get; }

        /// <summary>
        /// Starts true and is set false only by GetData when the server has no record. In that case
        /// OnSave sends the record as a new one instead of as an update.
        /// </summary>
        private bool IsExist = true;

        public TeamAuthorityModel()
        {
            SaveCommand = ReactiveCommand.Create(OnSave);
            CancelCommand = ReactiveCommand.Create(OnCancel);
        }

        private void OnCancel()
        {
            this.CloseWindow(false);
        }

        /// <summary>
        /// Builds the mask by OR-ing one bit for each checked flag. For example, view, edit and
        /// delete checked give 1|2|8 = 11.
        /// </summary>
        private async void OnSave()
        {
            //权限设置： 1.查看 2.编辑 4.配置 8.删除
            int saveType = 0;

            if (canView)
            {
                saveType = saveType | 1;
            }

            if (canEdit)
            {
                saveType = saveType | 2;
            }

            if (canSet)
            {
                saveType = saveType | 4;
            }

            if (canDelete)
            {
                saveType = saveType | 8;
            }

            if (spacePermission == null)
            {
                return;
            }
            spacePermission.PermissionType = saveType;

            var ser = CooperationProxy.GetClientService(CooperationProxy.GetInstance().ServerAddress);

            if (IsExist)
            {
                // An existing record is passed in the third argument, the update list. The window
                // closes with true only on success; on failure the server message is shown and the
                // dialog stays open.
                var res1 = await ser.BatchExecutePermission(CooperationProxy.GetInstance().CurrentUser.Id, null, new List<CooperationPermissionModel>() { spacePermission }, null);
                if (res1.Flag != ResultFlag.Success)
                {
                    SysMessageBox.Show(res1.MsgValue, "提示");
                    return;
                }
                this.CloseWindow(true);
            }
            else
            {
                // A record prepared by GetData is passed in the second argument, the build list,
                // so the server creates it.
                var res2 = await ser.BatchExecutePermission(CooperationProxy.GetInstance().CurrentUser.Id, new List<CooperationPermissionModel>() { spacePermission }, null, null);
                if (res2.Flag != ResultFlag.Success)
                {
                    SysMessageBox.Show(res2.MsgValue, "提示");
                    return;
                }
                this.CloseWindow(true);
            }
        }

        /// <summary>
        /// Returns null only when the server reports failure. If no client service is available, it
        /// returns an empty new model and IsExist stays true.
        /// </summary>
        private async Task<CooperationPermissionModel> GetData()
        {
            CooperationPermissionModel model = new CooperationPermissionModel();
            var ser = CooperationProxy.GetClientService(CooperationProxy.GetInstance().ServerAddress);
            if (ser != null)
            {
                var res = await ser.TryGetSpacePermission(CooperationProxy.GetInstance().CurrentUser.Id, SpaceNode.Id);

                // A failed result is reported and no model is returned; on success a null Target
                // is treated as a missing record.
                if (res.Flag != ResultFlag.Success)
                {
                    SysMessageBox.Show(res.MsgValue, "提示");
                    return null;
                }

                model = res.Target;
                if (model==null)
                {
                    //如果空间权限不存在，走新增流程
                    IsExist = false;

                    // The same new GUID is used for both ID and ObjectID, and the space id fills
                    // both DataID and CollaborativeSpace. PermissionType is not set here; OnSave
                    // assigns it.
                    string dataId = Guid.NewGuid().ToString();
                    model = new CooperationPermissionModel
                    {
                        ID = dataId,
                        DataID = SpaceNode.Id,
                        CollaborativeSpace = SpaceNode.Id,
                        ObjectID = dataId,
                        Owner = CooperationProxy.GetInstance().CurrentUser.Account,
                    };
                }
            }

            return model;
        }

        /// <summary>
        /// Flags are only ever set to true here, so a bit absent from the mask leaves its flag at
        /// its current value, which is false on a fresh instance. For example, a mask of 5 checks
        /// view and configure.
        /// </summary>
        public async void InitData()
        {
            spacePermission = await GetData();
            if (spacePermission == null)
            {
                return;
            }

            //权限设置： 1.查看 2.编辑 4.配置 8.删除
            if ((spacePermission.PermissionType & 1) == 1)
            {
                CanView = true;
            }

            if ((spacePermission.PermissionType & 2) == 2)
            {
                CanEdit = true;
            }

            if ((spacePermission.PermissionType & 4) == 4)
            {
                CanSet = true;
            }

            if ((spacePermission.PermissionType & 8) == 8)
            {
                CanDelete = true;
            }           
        }
    }
}
