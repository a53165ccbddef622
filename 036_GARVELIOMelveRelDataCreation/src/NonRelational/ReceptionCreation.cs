/*
 * Creates a reception. Unless the creation is marked user-set, the user picks a signal in a modal
 * project-tree dialog and the chosen id goes into the "signal" property. A nested dispatcher loop
 * keeps CreateNew synchronous until the dialog closes.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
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

public class ReceptionCreation : NonRelationalDataCreation
{
    public override DataItem CreateNew(string ownerId, string name = "", LogicalMark logicType = LogicalMark.NullValue)
    {
        DataItem data = base.CreateNew(ownerId, name);

        // UserSet skips the prompt and only marks the node modified. logicType is not forwarded,
        // so base.CreateNew runs with its default.
        if (logicType != LogicalMark.UserSet)
        {
            SetSignalProperty(data);
        }
        else
        {
            ProductTreeServiceProxyer.Instance()
                .ResetTreeNodeStatus(data, TreeNodeStatus.Modify);
        }

        return data;
    }

    private void SetSignalProperty(DataItem data)
    {
        // The selection tree only offers items of the Signal schema.
        var filterCls = new SingleSelectionViewModel()
        {
            FilterSchemaIds = new List<string>() { CustomizationExtend.ToSchemaId("Signal") }
        };
        var frm = new ProjectTreeSingleSelectionView(filterCls) { Title = "选择信号" };

        Window? mainWindow = (Application.Current?.ApplicationLifetime as
            IClassicDesktopStyleApplicationLifetime)?.MainWindow;
        
        string result = null;
        using (var cts = new CancellationTokenSource())
        {
            // Off the UI thread no dialog is shown and result stays null, so no signal is set.
            if (Dispatcher.UIThread.CheckAccess())
            {
                Dispatcher.UIThread.Post(() => frm.ShowDialog<string>(mainWindow).ContinueWith(t =>
                {
                    if (t.Result != null) result = t.Result;
                    cts.Cancel();
                }));
                // Blocks here, pumping UI messages, until the dialog continuation cancels the
                // token.
                Dispatcher.UIThread.MainLoop(cts.Token);
            }
        }

        if (result != null)
        {
            data.TrySetDataPropertyValue("signal", result);
            ProductTreeServiceProxyer.Instance().ModifyTreeNode(data);
        }
    }
}
