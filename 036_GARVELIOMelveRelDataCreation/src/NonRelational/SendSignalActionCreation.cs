/*
 * After a send-signal action is placed from the toolbar, the user chooses a signal in a modal
 * project-tree dialog. The chosen id is stored in the action's "signal" property, and the action
 * is updated from that choice as a user-set change. The tree node is marked modified whether or
 * not a signal was chosen.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Interface;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.PubControl.Views;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.PubControl.ViewModels;
using GARVELIO.MelveRel.Extend;

namespace GARVELIO.MelveRel.DataCreation.NonRelational;

public class SendSignalActionCreation : NonRelationalDataCreation
{
    public override void SpecialProcessingAfterToolbuttonCreation(DataItem data, IElement element)
    {
        var filterCls = new SingleSelectionViewModel()
        {
            FilterSchemaIds = new List<string>() { CustomizationExtend.ToSchemaId("Signal") }
        };
        var frm = new ProjectTreeSingleSelectionView(filterCls) { Title = "选择信号" };
        
        Window? mainWindow = (Application.Current?.ApplicationLifetime as
            IClassicDesktopStyleApplicationLifetime)?.MainWindow;
        
        string result = null;
        // The dialog is posted to the UI thread, and a nested MainLoop pumps messages until the
        // continuation cancels the token, so the method returns only after the dialog closes. Off
        // the UI thread nothing is shown and result stays null, so neither the property nor the
        // action is updated.
        using (var cts = new CancellationTokenSource())
        {
            if (Dispatcher.UIThread.CheckAccess())
            {
                Dispatcher.UIThread.Post(() => frm.ShowDialog<string>(mainWindow).ContinueWith(t =>
                {
                    if (t.Result != null) result = t.Result;
                    cts.Cancel();
                }));
                Dispatcher.UIThread.MainLoop(cts.Token);
            }
        }

        if (result != null)
        {
            data.TrySetDataPropertyValue("signal", result);
            this.UpdateActionByChangeProperty(data, result, LogicalMark.UserSet);
        }

        ProductTreeServiceProxyer.Instance().ResetTreeNodeStatus(data, TreeNodeStatus.Modify);
    }
}
