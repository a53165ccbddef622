/*
 * Creates the UML events at both ends of a newly drawn message and links them to that message.
 * SpecialProcessingAfterToolbuttonCreation inspects the diagram line's source and target and, for
 * each end, picks a Gate, a MessageOccurrenceSpecification or a
 * DestructionOccurrenceSpecification. CreateEvent then builds that item through the schema's
 * creation service and stores it as the message's sendEvent or receiveEvent. It also records the
 * covered lifeline and adds a createRef relation in the message's package. When the target is an
 * InteractionUse whose referenced interaction has gates, the user picks one in a modal dialog, and
 * the message takes its name and formal-gate link from that choice.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Activation;
using MelveRel.DiagramMap.Core.Interface;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Interface.DataCreation;
using GARVELIO.MelveRel.PubControl.ViewModels;
using GARVELIO.MelveRel.PubControl.Views;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input;
using Avalonia.Threading;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Ursa.Controls;

namespace GARVELIO.MelveRel.DataCreation.NonRelational;

/// <summary>
/// Message-specific creation behaviour on top of NonRelationalDataCreation; only the post-creation
/// hook is overridden.
/// </summary>
public class MessageCreation : NonRelationalDataCreation
{
    /// <summary>
    /// Non-line elements return at once, so neither events nor the tree status change. Lost
    /// messages get only a send event and found messages only a receive event, each covering the
    /// element attached to that end of the line; all other kinds resolve both ends below.
    /// </summary>
    public override void SpecialProcessingAfterToolbuttonCreation(DataItem data, IElement element)
    {
        if (element is not ILine line) return;
        var messageType = data.GetMessageType();
        switch (messageType)
        {
            case "LostMessage":
                this.CreateEvent(data, "MessageOccurrenceSpecification".ToSchemaId(), data.Id, true, line.Start.AttachElem);
                break;
            case "FoundMessage":
                this.CreateEvent(data, "MessageOccurrenceSpecification".ToSchemaId(), data.Id, false, line.End.AttachElem);
                break;
            default:
                {
                    // Either end may be null; a null source creates no send event, and the target
                    // has its own null check.
                    var source = line.GetSourceElement();
                    var target = line.GetTargetElement();
                    // A message leaving the diagram canvas starts at a Gate owned by the message's
                    // own owner, and no covered item is recorded because no element is passed.
                    if (source?.ID == "Canvas")
                    {
                        this.CreateEvent(data, "Gate".ToSchemaId(), data.OwnerId, true);
                    }
                    else if (source?.TypeID == "2415")
                    {
                        this.CreateEvent(data, "MessageOccurrenceSpecification".ToSchemaId(), data.Id, true, source);
                    }
                    else if (source != null && source.TryGetDataItem(out var sourceData))
                    {
                        // Ends on a CombinedFragment or InteractionUse, or anything generalized
                        // from them, become Gates owned by that fragment; any other data-backed
                        // element gets an occurrence that covers it.
                        if (sourceData.SchemaId.IsGeneralizationFrom("CombinedFragment".ToSchemaId()) || sourceData.SchemaId.IsGeneralizationFrom("InteractionUse".ToSchemaId()))
                        {
                            this.CreateEvent(data, "Gate".ToSchemaId(), sourceData.Id, true);
                        }
                        else
                        {
                            this.CreateEvent(data, "MessageOccurrenceSpecification".ToSchemaId(), data.Id, true, source);
                        }
                    }
                    if (target != null)
                    {
                        if (target.ID == "Canvas")
                        {
                            this.CreateEvent(data, "Gate".ToSchemaId(), data.OwnerId, false);
                        }
                        else if (target.TypeID == "2415")
                        {
                            // A DeleteMessage ends in a destruction occurrence instead of a plain
                            // message occurrence; the same split is repeated for other data-backed
                            // targets below.
                            if (messageType == "DeleteMessage")
                            {
                                this.CreateEvent(data, "DestructionOccurrenceSpecification".ToSchemaId(), data.Id, false, target);
                            }
                            else
                            {
                                this.CreateEvent(data, "MessageOccurrenceSpecification".ToSchemaId(), data.Id, false, target);
                            }
                        }
                        else if (target.TryGetDataItem(out var targetData))
                        {
                            if (targetData.SchemaId.IsGeneralizationFrom("CombinedFragment".ToSchemaId()) || targetData.SchemaId.IsGeneralizationFrom("InteractionUse".ToSchemaId()))
                            {
                                this.CreateEvent(data, "Gate".ToSchemaId(), targetData.Id, false);
                                // By this point CreateEvent has stored the new Gate as this
                                // message's receiveEvent, and the formal-gate step below relies on
                                // that.
                                if (targetData.SchemaId.IsGeneralizationFrom("InteractionUse".ToSchemaId()) && targetData.TryGetDataProperty("refersTo", out var refersToProperty))
                                {
                                    var formalGates = new List<DataItem>();
                                    var gates = new List<DataItem>();
                                    if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out var dataItemAccess))
                                    {
                                        // Takes the Gate children of the interaction named by
                                        // refersTo, found by general schema id; if the access
                                        // service is unavailable, the list stays empty.
                                        gates = dataItemAccess.GetChildDataItemsByGeneralSchemaId(refersToProperty.Value, "Gate".ToSchemaId(), false, false);
                                    }
                                    if (gates?.Count > 0)
                                    {
                                        foreach (var gate in gates)
                                        {
                                            // The candidates are the messages the gates point to
                                            // through their message property; gates without a
                                            // resolvable message are dropped.
                                            if (gate.TryGetDataProperty("message", out var messageProperty) && SingleApp.Instance().CurrentWork.TryGetDataItem(messageProperty.Value, out var md))
                                            {
                                                formalGates.Add(md);
                                            }
                                        }
                                    }
                                    if (formalGates?.Count > 0)
                                    {
                                        var vm = new SelectAndCreateViewModel();
                                        vm.FormText = "选择形式门";
                                        vm.Datasource = formalGates;
                                        vm.IsSingleSelection = true;
                                        var frm = new SelectAndCreateView(vm);
                                        var lifetime = Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime;
                                        var mainWindow = lifetime?.MainWindow;
                                        DialogResult result = DialogResult.None;
                                        using var cts = new CancellationTokenSource();
                                        // The dialog runs only when this is called on the UI
                                        // thread. The show is posted to the dispatcher, and
                                        // MainLoop pumps a nested loop until the continuation
                                        // cancels the token, so this method waits for the user
                                        // while the UI keeps responding. Off the UI thread, result
                                        // stays None and the selection is skipped.
                                        if (Dispatcher.UIThread.CheckAccess())
                                        {
                                            Dispatcher.UIThread.Post(() =>
                                            {
                                                frm.ShowDialog<DialogResult>(mainWindow).ContinueWith(t =>
                                                {
                                                    // Only OK is kept, and any other close leaves result
                                                    // at None. The token is cancelled either way, so the
                                                    // nested loop always ends.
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
                                            // With single selection, the first entry's key is the
                                            // id of the chosen message.
                                            var formalGateId = vm.Result.FirstOrDefault().Key;
                                            if (SingleApp.Instance().CurrentWork.TryGetDataItem(formalGateId, out var formalGate))
                                            {
                                                // Example: after the Gate was stored as
                                                // receiveEvent, picking message M renames this
                                                // message to M's value and sets that Gate's
                                                // formalGate to M's sendEvent id.
                                                data.Value = formalGate.Value;
                                                if (data.TryGetDataProperty("receiveEvent", out var receiveEventProperty) && SingleApp.Instance().CurrentWork.TryGetDataItem(receiveEventProperty.Value, out var receiveEvent))
                                                {
                                                    if (formalGate.TryGetDataProperty("sendEvent", out var sendEventProperty))
                                                    {
                                                        receiveEvent.TrySetDataPropertyValue("formalGate", sendEventProperty.Value);
                                                    }
                                                }
                                                // Refreshes this element's caption for the copied
                                                // name, and the tree node name of the chosen
                                                // message.
                                                element.RefreshCaptionOfMapElement(MapRefreshFirstType.Caption);
                                                ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(formalGate);
                                            }
                                        }

                                    }
                                }
                            }
                            else
                            {
                                if (messageType == "DeleteMessage")
                                {
                                    this.CreateEvent(data, "DestructionOccurrenceSpecification".ToSchemaId(), data.Id, false, target);
                                }
                                else
                                {
                                    this.CreateEvent(data, "MessageOccurrenceSpecification".ToSchemaId(), data.Id, false, target);
                                }
                            }

                        }
                    }
                }
                break;
        }
        // Runs for every line-backed message, whichever branch was taken.
        ProductTreeServiceProxyer.Instance().ResetTreeNodeStatus(data, TreeNodeStatus.Connected);
    }

    /// <summary>
    /// Builds one event item owned by ownerId through the creation service registered for schemaId,
    /// and does nothing further if that service returns null. isSend chooses whether the message's
    /// sendEvent or receiveEvent points at the new item; element, when given, supplies the covered
    /// item.
    /// </summary>
    private void CreateEvent(DataItem message, string schemaId, string ownerId, bool isSend, IElement element = null)
    {
        var service = DataCreationService.GetService<INonRelationalDataCreation>(schemaId);
        var data = service.CreateNew(ownerId);
        if (data != null)
        {
            data.TrySetDataPropertyValue("message", message.Id);
            if (element != null)
            {
                var targetElement = element;
                // A TypeID "2415" element is cast to Activation and its Lifeline is used, so the
                // event covers the lifeline's data item, not the element's own.
                if (element.TypeID == "2415")
                {
                    targetElement = (element as Activation).Lifeline;
                }
                if (targetElement != null && targetElement.TryGetDataItem(out var element1))
                {
                    data.TrySetDataPropertyValue("covered", element1.Id);
                }
            }

            if (isSend)
            {
                message.TrySetDataPropertyValue("sendEvent", data.Id);
            }
            else
            {
                message.TrySetDataPropertyValue("receiveEvent", data.Id);
            }
            // The createRef relation from message to event is stored only when the message has a
            // package owner, and it is added in that package.
            if (SingleApp.Instance().CurrentWork.TryGetPackageOwner(message.Id, out var packageData))
            {
                var relationData = new DataRelation()
                {
                    SourceId = message.Id,
                    TargetId = data.Id,
                    RelationType = "createRef",
                };
                SingleApp.Instance().CurrentWork.AddNew(packageData.Id, relationData);
            }
        }
    }
}
