/*
 * Links a newly drawn extend line to extension points of its target use case. When the target has
 * no ExtensionPoint children, a yes/no prompt offers to create one and record it. Otherwise a
 * selection dialog, which can also create points, stores the chosen ids in extensionLocation and
 * shows their names as line text. Each branch blocks in a nested dispatcher loop until its dialog
 * continuation cancels the token.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Interface.DataCreation;

namespace GARVELIO.MelveRel.DataCreation.Relational
{
    public class ExtendCreation : RelationalDataCreation
    {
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
            // Without an IDataItemAccess service nothing is done.
            if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out var service))
            {
                // Children are looked up under data.TargetId itself, the use case the line points
                // at.
                var chlidDatas = service.GetChildDataItemsByGeneralSchemaId(data.TargetId, "ExtensionPoint".ToSchemaId()); //从数据库获取，可能该模型中没有装入第一层的属性，需要从数据库中获取
                if (chlidDatas == null || chlidDatas.Count == 0)
                {
                    using CancellationTokenSource source1 = new();
                    // Off the UI thread no prompt is shown and the method returns straight away.
                    if (Avalonia.Threading.Dispatcher.UIThread.CheckAccess())
                    {
                        Avalonia.Threading.Dispatcher.UIThread.Post(() =>
                        {
                            SysMessageBox.Show(text: "用例没有扩展点。您想添加新的吗?？", caption: "询问", buttons: SysMessageBoxButtons.YesNo).ContinueWith((t) =>
                            {
                                if (t.Result == SysDialogResult.Yes)
                                {
                                    // The continuation may run off the UI thread, so creation and
                                    // refresh are marshalled back with Invoke.
                                    Avalonia.Threading.Dispatcher.UIThread.Invoke(() =>
                                    {
                                        var createData = DataCreationService.GetService<INonRelationalDataCreation>("ExtensionPoint".ToSchemaId()).CreateNew(data.TargetId);
                                        // In this branch extensionLocation holds the id of one
                                        // point, with no ";" list.
                                        Extend.ExtendMethodService.TrySetDataPropertyValue(data, "extensionLocation", createData.Id);
                                        // For a new point with Value "EP1", the line text becomes
                                        // "(EP1)".
                                        Extend.ExtendMethodService.RefreshMapElement(data, Extend.MapRefreshFirstType.LINE_TEXT, Extend.MapRefreshSecondType.None, new PropertyItem("", "(" + createData.Value + ")", "(" + createData.Value + ")"));
                                    });
                                }

                                // Cancelling on either answer ends the nested MainLoop below, so
                                // the method can return.
                                source1.Cancel();
                            });
                        });

                        Avalonia.Threading.Dispatcher.UIThread.MainLoop(source1.Token);
                    }
                }
                else
                {
                    var viewModel = new PubControl.ViewModels.SelectAndCreateViewModel();
                    viewModel.FormText = "选择扩展点";
                    viewModel.Datasource = chlidDatas;
                    viewModel.IsVisibleCreate = true;
                    // The dialog's create action adds a new ExtensionPoint under the target use
                    // case, the same way as the prompt branch.
                    viewModel.createFunc += () => DataCreationService.GetService<INonRelationalDataCreation>("ExtensionPoint".ToSchemaId()).CreateNew(data.TargetId);
                    var frm = new PubControl.Views.SelectAndCreateView(viewModel);
                    var mainWindow = (Avalonia.Application.Current?.ApplicationLifetime as Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime)?.MainWindow;
                    using CancellationTokenSource source2 = new();
                    if (Avalonia.Threading.Dispatcher.UIThread.CheckAccess())
                    {
                        Avalonia.Threading.Dispatcher.UIThread.Post(() =>
                        {
                            frm.ShowDialog<Ursa.Controls.DialogResult>(mainWindow).ContinueWith((t) =>
                            {
                                if (t.Result == Ursa.Controls.DialogResult.OK)
                                {
                                    Avalonia.Threading.Dispatcher.UIThread.Invoke(() =>
                                    {
                                        // For selected keys a and b with values X and Y,
                                        // extensionLocation becomes "a;b" and the line text
                                        // becomes "(X,Y)".
                                        Extend.ExtendMethodService.TrySetDataPropertyValue(data, "extensionLocation", string.Join(";", viewModel.Result.Select(o => o.Key)));
                                        var retrunText = "(" + string.Join(",", viewModel.Result.Select(o => o.Value)) + ")";
                                        Extend.ExtendMethodService.RefreshMapElement(data, Extend.MapRefreshFirstType.LINE_TEXT, Extend.MapRefreshSecondType.None, new PropertyItem("", retrunText, retrunText));

                                    });
                                }

                                source2.Cancel();
                            });
                        });

                        // MainLoop returns only once source2 is cancelled, which happens whatever
                        // the dialog result.
                        Avalonia.Threading.Dispatcher.UIThread.MainLoop(source2.Token);
                    }
                }
            }
        }
    }
}
