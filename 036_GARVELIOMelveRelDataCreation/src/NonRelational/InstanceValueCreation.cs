/*
 * Asks for an InstanceSpecification after an item is created through the general path, and stores
 * the chosen id in the item's "instance" property. A single-selection dialog runs inside a nested
 * dispatcher loop, so the method returns only after the dialog closes.
 */
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.PubControl.ViewModels;
using GARVELIO.MelveRel.PubControl.Views;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;

namespace GARVELIO.MelveRel.DataCreation.NonRelational
{
    public class InstanceValueCreation : NonRelationalDataCreation
    {
        public override void SpecialProcessingAfterGeneralCreation(DataItem data)
        {
            SingleSelectionViewModel viewModel = new SingleSelectionViewModel();
            viewModel.FilterSchemaIds = new List<string>() { "InstanceSpecification".ToSchemaId() };
            ProjectTreeSingleSelectionView frm = new ProjectTreeSingleSelectionView(viewModel);
            frm.Title = "选择实例规约";
            IClassicDesktopStyleApplicationLifetime desktop = Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;
            Window mainWindow = desktop?.MainWindow;
            using CancellationTokenSource cts = new CancellationTokenSource();
            // Written by the dialog continuation and read only after MainLoop returns, once cts
            // has been cancelled.
            string result = null;
            if (Dispatcher.UIThread.CheckAccess())
            {
                Dispatcher.UIThread.Post(() =>
                {
                    frm.ShowDialog<string>(mainWindow).ContinueWith(t =>
                    {
                        if (t.Result != null)
                        {
                            result = t.Result;
                        }
                        // Cancels whether or not an element was chosen, so dismissing the dialog
                        // also ends the loop.
                        cts.Cancel();
                    });
                });
                Dispatcher.UIThread.MainLoop(cts.Token);
            }
            // Nothing is set when the dialog is dismissed or the call is made off the UI thread.
            if (result != null)
            {
                data.TrySetDataPropertyValue("instance", result);
            }
        }
    }
}
