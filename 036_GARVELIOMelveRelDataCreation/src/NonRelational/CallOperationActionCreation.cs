/*
 * Finishes call-operation actions. Both creation paths create an InputPin owned by the action,
 * name it "target" and store its id in the action's "target" property. The toolbar path also
 * refreshes the pin's caption and shows a modal picker of Operation items. It binds the chosen id
 * to "operation" through UpdateActionByChangeProperty, then marks the action's tree node as
 * modified whether or not anything was picked.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Interface;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;
using System.Collections.Generic;
using System.Threading;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.PubControl;
using GARVELIO.MelveRel.PubControl.ViewModels;
using GARVELIO.MelveRel.PubControl.Views;

namespace GARVELIO.MelveRel.DataCreation.NonRelational;

    public class CallOperationActionCreation : NonRelationalDataCreation
    {

        public override void SpecialProcessingAfterToolbuttonCreation(DataItem data, IElement element)
        {
            // The pin must exist before "target" is set, since that property holds the pin's id.
            var pinData = DataCreationService.GetService<INonRelationalDataCreation>(MetaClassConst.InputPin.ToSchemaId())
                .CreateNew(data.Id);
            pinData.Value = "target";
            pinData.RefreshCaptionOfMapElement();
            ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(new DataItem[] { pinData });
            data.TrySetDataPropertyValue("target", pinData.Id);

            //绑定操作
            SingleSelectionViewModel ssViewModel = new SingleSelectionViewModel();
            ssViewModel.FilterSchemaIds = new List<string>() { "Operation".ToSchemaId() };
            ProjectTreeSingleSelectionView projectTreeSingleSelectionView1 = new ProjectTreeSingleSelectionView(ssViewModel);
            projectTreeSingleSelectionView1.Title = "选择操作";

            IClassicDesktopStyleApplicationLifetime? desktop = Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;
            var owner = desktop?.MainWindow;
            string result = null;
            using var cts = new CancellationTokenSource();
            // The dialog is posted and a nested dispatcher loop is pumped until the continuation
            // cancels cts, so the call waits for the dialog. Off the UI thread no dialog appears
            // and result stays null.
            if (Dispatcher.UIThread.CheckAccess())
            {
                Dispatcher.UIThread.Post(() =>
                {
                    projectTreeSingleSelectionView1.ShowDialog<string>(owner).ContinueWith(t =>
                    {
                        if (t.Result != null)
                        {
                            result = t.Result;
                        }
                        cts.Cancel();
                    });
                });
                Dispatcher.UIThread.MainLoop(cts.Token);
            }
            // Cancelling the dialog leaves "operation" unset, but the pin and the target link
            // created above remain.
            if (result != null)
            {
                data.TrySetDataPropertyValue("operation", result);
                UpdateActionByChangeProperty(data, result);
            }
            //更改节点状态
            ProductTreeServiceProxyer.Instance().ResetTreeNodeStatus(data, TreeNodeStatus.Modified);
        }

        /// <summary>
        /// The non-toolbar path only adds the target pin; it neither refreshes the pin's map
        /// caption nor asks for an operation.
        /// </summary>
        public override void SpecialProcessingAfterGeneralCreation(DataItem data)
        {
            var pinData = DataCreationService.GetService<INonRelationalDataCreation>(MetaClassConst.InputPin.ToSchemaId())
                .CreateNew(data.Id);
            pinData.Value = "target";
            ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(new DataItem[] { pinData });

            data.TrySetDataPropertyValue("target", pinData.Id);
        }

    }
