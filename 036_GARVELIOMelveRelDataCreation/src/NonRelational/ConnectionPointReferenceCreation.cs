/*
 * Binds a new connection point reference to the entry and exit points of its owner's submachine.
 * When the owner has a "submachine" property, its value is used as a parent id to fetch child
 * items whose schema derives from Pseudostate. If any exist, a modal selection dialog lists them.
 * After OK, the picked items are split by pseudostate type into the "entry" and "exit" properties.
 * The tree node is marked modified in every case.
 */
using ADK =MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Ursa.Controls;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.PubControl.ViewModels;
using GARVELIO.MelveRel.PubControl.Views;

namespace GARVELIO.MelveRel.DataCreation.NonRelational
{
    public  class ConnectionPointReferenceCreation: NonRelationalDataCreation
    {
        public override async void SpecialProcessingAfterToolbuttonCreation(DataItem data, IElement element)
        {
            //绑定部件的状态机
            if (SingleApp.Instance().CurrentWork.TryGetDataItem(data.OwnerId, out var dataItem)
                && dataItem.TryGetDataProperty("submachine", out DataProperty dataProperty))
            {
                var midlist = new List<DataItem>();
                // If the data-item access service cannot be obtained, midlist stays empty and no
                // dialog is shown.
                if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out var service))
                {
                    midlist = service.GetChildDataItemsByGeneralSchemaId(dataProperty.Value, MetaClassConst.Pseudostate.ToSchemaId());
                }
                if (midlist?.Count > 0)
                {
                    SelectAndCreateViewModel scViewModel = new SelectAndCreateViewModel();
                    scViewModel.FormText = "选择入口、出口点";
                    scViewModel.Datasource = midlist;
                    SelectAndCreateView selectAndCreateView = new SelectAndCreateView(scViewModel);

                    IClassicDesktopStyleApplicationLifetime? desktop = Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;
                    var owner = desktop?.MainWindow;

                    DialogResult result = DialogResult.None;
                    using var cts = new CancellationTokenSource();
                    // The dialog is posted and a nested dispatcher loop is pumped until the
                    // continuation cancels cts, so this call waits for the dialog. Off the UI
                    // thread the block is skipped and result stays None.
                    if (Dispatcher.UIThread.CheckAccess())
                    {
                        Dispatcher.UIThread.Post(() =>
                        {
                            selectAndCreateView.ShowDialog<DialogResult>(owner).ContinueWith(t =>
                            {
                                // Only OK is recorded; any other close leaves result as None, and
                                // cts is cancelled either way so the loop returns.
                                if (t.Result == DialogResult.OK)
                                {
                                    result = t.Result;
                                }
                                cts.Cancel();
                            });
                        });
                        Dispatcher.UIThread.MainLoop(cts.Token);
                    }
                    if (result == DialogResult.OK)
                    {
                        List<DataItem> enrtys = new List<DataItem>();//入口点
                        List<DataItem> exits = new List<DataItem>();//出口点
                        // Each key of the view model's result is looked up as an item id. Ids that
                        // are not found, and pseudostates of other kinds, are ignored.
                        foreach (var item in scViewModel.Result)
                        {
                            if (SingleApp.Instance().CurrentWork.TryGetDataItem(item.Key, out DataItem subdataItem))
                            {
                                var value = subdataItem.GetPseudostateType();
                                if (value == "EntryPoint")
                                {
                                    enrtys.Add(subdataItem);
                                }
                                else if (value == "ExitPoint")
                                {
                                    exits.Add(subdataItem);
                                }
                            }
                        }
                        if (enrtys?.Count > 0)
                        {
                            // Ids are joined with semicolons, so entry points with ids a and b
                            // give "a;b". An empty list leaves the property untouched.
                            data.TrySetDataPropertyValue("entry", string.Join(";", enrtys.Select(o => o.Id)));
                        }
                        if (exits?.Count > 0)
                        {
                            data.TrySetDataPropertyValue("exit", string.Join(";", exits.Select(o => o.Id)));
                            // Only the exit branch requests the connection-point graphic and text
                            // refresh. A selection with only entry points therefore sets "entry"
                            // without this redraw.
                            data.RefreshMapElement(MapRefreshFirstType.连接点图形 |
                                   MapRefreshFirstType.刷新连接点文本, MapRefreshSecondType.None, new PropertyItem("", "", "1"));
                        }
                    }
                }

            }
            ProductTreeServiceProxyer.Instance().ResetTreeNodeStatus(data, TreeNodeStatus.Modified);
        }
    }
}
