/*
 * Creates dependency relationships and, for lines whose type code is "10690", lets the user pick a
 * role before retargeting the line. CreateNewByToolbutton builds the item, names it, wires source
 * and target, settles its owner, attaches any extra stereotypes, fills defaults, stores it and
 * adds its tree node. It then runs the after-creation hook with tree focus switched off. For
 * "10690" lines, SpecialProcessingAfterToolbuttonCreation lists the Property children of the
 * target's "type". It blocks in a nested dispatcher loop until the selection dialog closes, then
 * remounts the item under the original target and labels the line with the current target's Value.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Interface.DataAccess;

namespace GARVELIO.MelveRel.DataCreation.Relational
{
    /// <summary>
    /// 依赖关系的创建
    /// </summary>
    public class DependencyCreation : RelationalDataCreation
    {
        public override DataItem CreateNewByToolbutton(string ownerId, string sourceId, string targetId, ToolBarButton toolBarButton, params string[] additionalSters)
        {
            // The item is created in the current work under ownerId with this class's SchemaId;
            // the fields set below replace its defaults.
            var newCreateData = SingleApp.Instance().CurrentWork.CreateInstance(SchemaId, ownerId);
            newCreateData.Value = GetIncrementName(newCreateData); //默认値
            newCreateData.SourceId = sourceId;
            newCreateData.TargetId = targetId;
            // Whatever GetMountedOwnerId returns for the wired item replaces the ownerId argument.
            newCreateData.OwnerId = GetMountedOwnerId(newCreateData);
            // For buttons other than map type "10690", a source derived from CollaborationUse
            // takes ownership over the mounted owner; an unknown sourceId leaves the owner as it
            // is.
            if (toolBarButton.MapType != "10690" && SingleApp.Instance().CurrentWork.TryGetDataItem(sourceId, out var sourceData))
            {
                if (sourceData.SchemaId.IsGeneralizationFrom("CollaborationUse".ToSchemaId()))
                {
                    newCreateData.OwnerId = sourceId;
                }
            }
            // Because additionalSters is a params array, it is null only when a caller passes null
            // explicitly; an empty array still reaches TryAttachExtraStereotypes.
            if (additionalSters != null)
            {
                SingleApp.Instance().CurrentWork.TryAttachExtraStereotypes(newCreateData, additionalSters);
            }
            FillDefaultPropertyBy(newCreateData, toolBarButton);
            // The item is stored under its final OwnerId before the tree node is added, so the
            // tree sees the settled owner.
            AddNewData(newCreateData, newCreateData.OwnerId);
            ProductTreeServiceProxyer.Instance().AddTreeNode(newCreateData);
            //禁止树视图自动选中新创建的节点,否则会导致属性操作菜单的选中内容错误
            TreeViewState.IsAllowFocused = false;
            SpecialProcessingAfterCreation(newCreateData);
            TreeViewState.IsAllowFocused = true;
            return newCreateData;
        }

        public override void SpecialProcessingAfterCreation(DataItem data)
        {
        }

        /// <summary>
        /// 工具箱创建元素特殊处理
        /// </summary>
        /// <param name="data"></param>
        /// <param name="line"></param>
        /// <param name="source"></param>
        /// <param name="target"></param>
        public override void SpecialProcessingAfterToolbuttonCreation(DataItem data, IElement line, IElement source, IElement target)
        {
            // Only "10690" lines get role selection; any other line type gets no processing here,
            // not even line text.
            if (line.TypeID == "10690")
            {
                if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out var service))
                {
                    var targetId = data.TargetId;
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(targetId, out var targetData) && Extend.ExtendMethodService.TryGetDataProperty(targetData, "type", out var typeData))
                    {
                        var chlidDatas = service.GetChildDataItemsByGeneralSchemaId(typeData.Value, "Property".ToSchemaId()); //从数据库获取，可能该模型中没有装入第一层的属性，需要从数据库中获取
                        // A null or empty list skips the dialog and the remounting, but the line
                        // text below is still refreshed.
                        if (chlidDatas?.Count > 0)
                        {
                            var viewModel = new PubControl.ViewModels.SelectAndCreateViewModel
                            {
                                FormText = "选择角色",
                                Datasource = chlidDatas
                            };
                            var frm = new PubControl.Views.SelectAndCreateView(viewModel);
                            var mainWindow = (Avalonia.Application.Current?.ApplicationLifetime as Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime)?.MainWindow;
                            Ursa.Controls.DialogResult result = Ursa.Controls.DialogResult.None;

                            using CancellationTokenSource source1 = new();
                            // The dialog is posted and MainLoop then runs a nested dispatcher loop
                            // until the continuation cancels source1, so this method waits for the
                            // dialog to close. Off the UI thread no dialog is shown, and result
                            // stays None.
                            if (Avalonia.Threading.Dispatcher.UIThread.CheckAccess())
                            {
                                Avalonia.Threading.Dispatcher.UIThread.Post(() =>
                                {
                                    frm.ShowDialog<Ursa.Controls.DialogResult>(mainWindow).ContinueWith((t) =>
                                    {
                                        // Only an OK answer is copied; any other way of closing
                                        // leaves result as None.
                                        if (t.Result == Ursa.Controls.DialogResult.OK)
                                        {
                                            result = t.Result;
                                        }

                                        source1.Cancel();
                                    });
                                });

                                Avalonia.Threading.Dispatcher.UIThread.MainLoop(source1.Token);
                            }
                            if (result == Ursa.Controls.DialogResult.OK) //记录返回值
                            {
                                // The first selected entry's Key becomes the new TargetId, so the
                                // line text below names the chosen role rather than the original
                                // target.
                                data.TargetId = viewModel.Result.FirstOrDefault().Key;
                            }
                            // 重新放置/挂载
                            SingleApp.Instance().CurrentWork.SetDataItemOwnership(data.Id, targetId);
                            // Ownership goes to the target id captured before the dialog, whether
                            // or not a role was chosen, and the tree node is then moved to match.
                            ProductTreeServiceProxyer.Instance().RefreshTreeNodeLocation(data);

                        }
                    }
                }

                //依赖的线上标记<<xxx>>
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(data.TargetId, out var targetData1))
                {
                    // The text is read from the TargetId as it stands after any retargeting; if
                    // that id isn't found in the current work, no text is set.
                    Extend.ExtendMethodService.RefreshMapElement(data, Extend.MapRefreshFirstType.LINE, Extend.MapRefreshSecondType.TEXT, new PropertyItem("", targetData1.Value, targetData1.Value));
                }
            }
        }
    }
}
