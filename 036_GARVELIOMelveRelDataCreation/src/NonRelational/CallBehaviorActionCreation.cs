/*
 * Completes a call-behavior action after it is placed from the toolbar. For one element type,
 * identified by a fixed type id, it shows a modal project-tree picker limited to Interaction
 * items. It stores the picked id in the action's "behavior" property and then calls
 * UpdateActionByChangeProperty. For any other element type, when Global.BehaviorCreateMode is set,
 * it creates a new Activity and binds that instead. FindContext supplies the namespace for that
 * new Activity by walking up the owner chain.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.Core.Interface;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;
using System.Collections.Generic;
using System.Threading;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.PubControl.ViewModels;
using GARVELIO.MelveRel.PubControl.Views;

namespace GARVELIO.MelveRel.DataCreation.NonRelational;

    public class CallBehaviorActionCreation : NonRelationalDataCreation
    {
        public override void SpecialProcessingAfterToolbuttonCreation(DataItem data, IElement element)
        {
            // Only this element type gets the picker; every other type falls through to the
            // automatic-creation branch below.
            if (element.TypeID == "12bf215c-94d9-43ae-8429-d6c9bb01533d")
            {
                SingleSelectionViewModel ssViewModel = new SingleSelectionViewModel();
                ssViewModel.FilterSchemaIds = new List<string>() { "Interaction".ToSchemaId() };
                ProjectTreeSingleSelectionView projectTreeSingleSelectionView1 = new ProjectTreeSingleSelectionView(ssViewModel);
                projectTreeSingleSelectionView1.Title = "选择交互";

                IClassicDesktopStyleApplicationLifetime? desktop = Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;
                var owner = desktop?.MainWindow;
                string result = null;
                using var cts = new CancellationTokenSource();
                // The dialog is posted, and a nested dispatcher loop then runs until the
                // continuation cancels cts. This makes the method wait until the dialog closes
                // while the UI keeps processing events. Off the UI thread the whole block is
                // skipped and result stays null, so nothing is bound.
                if (Dispatcher.UIThread.CheckAccess())
                {
                    Dispatcher.UIThread.Post(() =>
                    {
                        projectTreeSingleSelectionView1.ShowDialog<string>(owner).ContinueWith(t =>
                        {
                            // A dialog closed without a choice yields null; cts is still cancelled
                            // so the nested loop ends either way.
                            if (t.Result != null)
                            {
                                result = t.Result;
                            }
                            cts.Cancel();
                        });
                    });
                    Dispatcher.UIThread.MainLoop(cts.Token);
                }
                if (result != null)
                {
                    data.TrySetDataPropertyValue("behavior", result);
                    UpdateActionByChangeProperty(data, result);
                } 
            }
            else
            {
                if (Global.BehaviorCreateMode)
                {
                    // The namespace for the new Activity is the found context's id; with no
                    // context it falls back to the OwnerId of the action's owner.
                    var context = FindContext(data);
                    string namespaceID = string.Empty;
                    if (context != null)
                    {
                        namespaceID = context.Id;
                    }
                    else
                    {
                        DataItem? userModel;
                        if (SingleApp.Instance().CurrentWork.TryGetDataItem(data.OwnerId, out userModel))
                        {
                            namespaceID = userModel.OwnerId;
                        }
                    }
                    {
                        // The new Activity is created under that namespace and its id becomes the
                        // action's behavior. The diagram caption and the tree node name are then
                        // refreshed so both show the binding.
                        var behavior = DataCreationService.GetService<INonRelationalDataCreation>(MetaClassConst.Activity.ToSchemaId()).CreateNew(namespaceID);
                        data.TrySetDataPropertyValue("behavior", behavior.Id);
                        element.RefreshCaptionOfMapElement();
                        ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(new DataItem[] { data });
                    }
                }
            }
        }
        /// <summary>
        /// Starts at the item's owner and climbs the OwnerId chain until it reaches an item whose
        /// schema derives from Class or a lookup fails. On the way up it records the first ancestor
        /// above the starting owner whose schema derives from Classifier. A non-null parent after
        /// the loop is returned before that recorded Classifier; if the item's owner is not found
        /// at all, the result is null.
        /// </summary>
        private  DataItem? FindContext(DataItem dataItem)
        {
            DataItem? findcontext = null;
            DataItem? parent;
            if (SingleApp.Instance().CurrentWork.TryGetDataItem(dataItem.OwnerId, out parent))
            {
                while (!parent.SchemaId.IsGeneralizationFrom("Class".ToSchemaId(), false, true))
                {
                    if (!SingleApp.Instance().CurrentWork.TryGetDataItem(parent.OwnerId, out parent))
                    {
                        break;
                    }
                    if (parent.SchemaId.IsGeneralizationFrom("Classifier".ToSchemaId()) && findcontext == null)
                    {
                        findcontext = parent;
                    }
                }

                if (parent != null) return parent;
                if (findcontext != null)
                    return findcontext;
            }
            return null;
        }

    }
