/*
 * Turns simulation run messages into a sequence diagram and keeps the model data in step with what
 * is drawn. GenerateSequence creates a new interaction diagram under the current project and
 * stores its map set and canvas. It then subscribes to the canvas's create and modify events and
 * to the scheduling engine's notification hub. Each hub message is handled on the UI thread and
 * draws a lifeline, state invariant or message through ElementCreator. Each element created on the
 * canvas is saved and turned into a model item by CreateDataInstanceBy, including signal binding
 * and message-sort checks. _partLiftKeyValue is the shared table from owner or sender id to
 * lifeline element id, and Close only unsubscribes from the hub.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.UI.ViewModels;
using MelveRel.DiagramMap.GarleRen.Business.Import;
using MelveRel.DiagramMap.GarleRen.Business.Sequence;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Activation;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Lifeline;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.Message;
using MelveRel.DiagramMap.GarleRen.Element.Sequence.OtherMap;
using MelveRel.DiagramMap.Core.Common;
using MelveRel.DiagramMap.Core.Interface;
using MelveRel.DiagramMap.Core.Views;
using MelveRel.Engine.SchedulingEngine;
using MelveRel.Engine.SchedulingEngine.MQ;
using static MelveRel.Engine.SchedulingEngine.MQ.ListenMessage;
using MelveRel.Sim.Interfaces;
using Avalonia.Controls;
using Avalonia.Threading;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.Interface.DataCreation;

namespace MelveRel.Sim.UI.Services;

internal class SequenceGenerator : ISequenceGenerator
{
    /// <summary>
    /// Maps an owner item id, a raw sender id or the literal "user" to the id of the lifeline
    /// element drawn for it. Message handlers read it to find the source and target lifelines of
    /// each message, so a lifeline must be recorded here before messages can attach to it. It is
    /// cleared at the start of every GenerateSequence.
    /// </summary>
    private readonly Dictionary<string, string> _partLiftKeyValue = new();
    /// <summary>
    /// Captured once when the instance is built, while other methods read
    /// SingleApp.Instance().CurrentWork afresh on every call.
    /// </summary>
    private readonly ICurrentService _currentService = SingleApp.Instance().CurrentWork;

    /// <summary>
    /// The canvas every hub handler draws into; it is null until GenerateSequence has run, so
    /// messages must not arrive before that.
    /// </summary>
    private Diagram _currentDiagram;
    /// <summary>
    /// The stored map set of the generated diagram; its Id owns new element models and its OwnerId
    /// is the fallback owner of new model items.
    /// </summary>
    internal MapSetModel _currentMapsetModel;
    /// <summary>
    /// Custom diagram definition whose toolbar GetCustomizationItemByTypeId searches; it keeps its
    /// earlier value if the lookup in GenerateSequence fails.
    /// </summary>
    private DiagramObject _diagramObject;

    /// <summary>
    /// Run instance id passed to the job manager when GetContext walks a behavior's call hierarchy,
    /// so it must be set before hub messages are handled.
    /// </summary>
    public string InstanceId { get; set; }

    /// <summary>
    /// Builds a new model folder (Block schema) under the project key, an Interaction inside it,
    /// and a diagram instance of a fixed schema id owned by that interaction, then wires the
    /// events. It must run before any hub message or canvas event is handled.
    /// </summary>
    public void GenerateSequence()
    {
        _partLiftKeyValue.Clear();
        var directoryModel = DataCreationService.GetService<INonRelationalDataCreation>(CustomizationExtend.ToSchemaId("Block", SchemaOrigin.Standard))
                .CreateNew(_currentService.ProjectMode.Key);
        var system = DataCreationService.GetService<IDiagramingDataCreation>(CustomizationExtend.ToSchemaId("Interaction", SchemaOrigin.Standard))
                .CreateNew(directoryModel.Id);
        var newItem = DataExtends.CreateInstance(SingleApp.Instance().CurrentWork, "dd088e22-e419-49b2-876d-3cee0eb4a2e3", system.Id);
        // The custom diagram definition is looked up by the new item's schema id so that toolbar
        // buttons can later be mapped to customization items.
        if (MetaDiagramExtend.TryGetCustomDiagram(SingleApp.Instance().CurrentWork, newItem.SchemaId, out var value) && value is DiagramObject diagramObject)
        {
            _diagramObject = diagramObject;
        }
        // Gives the new diagram a fixed display name before it is turned into a map set and
        // stored.
        newItem.Value = "仿真顺序图";
        var mapSet = newItem.Transform();
        // The map set is stored under the package that owns the interaction; if no such owner is
        // found it is not added here.
        if (DataExtends.TryGetPackageOwner(SingleApp.Instance().CurrentWork, system.Id, out var dataOwner))
        {
            DataExtends.AddNew(SingleApp.Instance().CurrentWork, dataOwner.Id, mapSet);
        }
        ProductTreeServiceProxyer.Instance().AddTreeNode(newItem);
        // Reloads the map set from the store, replacing the transformed copy, so later code works
        // on the stored instance.
        DataExtends.TryGetMapSet(SingleApp.Instance().CurrentWork, newItem.Id, out mapSet);
        _currentMapsetModel = mapSet;
        // The diagram taken here is whatever is current after the tree node is added; every later
        // draw call and event subscription uses it.
        _currentDiagram = GlobalInterfaceController.Instance().DiagramOperate.GetCurrentDiagram();

        // Drops every handler already on these events, including ones from an earlier
        // GenerateSequence call, so each canvas event reaches only the two handlers added next.
        ClearEvent(_currentDiagram, "CreatedElement");
        ClearEvent(_currentDiagram, "ModifiedElement");
        _currentDiagram.CreatedElement += _currentDiagram_CreatedElement;
        _currentDiagram.ModifiedElement += _currentDiagram_ModifiedElement;

        // This subscription is removed only by Close; ClearEvent is not applied to the hub.
        NotificationEventHub.MessageListened += NotificationEventHub_MessageListened;

    }

    /// <summary>
    /// Copies name, text, attachment and mark from each modified canvas element onto its stored
    /// element item; elements with no stored item are skipped.
    /// </summary>
    private void _currentDiagram_ModifiedElement(ElementArgs obj)
    {
        foreach (IElement ele in obj.Elements)
        {
            if (DataExtends.TryGetElementItem(SingleApp.Instance().CurrentWork, ele.ID, out var value))
            {
                value.Name = ele.Name;
                value.Caption = ele.Text;
                value.AttachId = (ele as IShape)?.AttachID;
                value.ElementInfo = ele.GetMark();
            }
        }
    }

    /// <summary>
    /// Saves each new canvas element as an element model under the current map set. Only elements
    /// with a TypeID also get a model item through CreateDataInstanceBy.
    /// </summary>
    private void _currentDiagram_CreatedElement(ElementArgs obj)
    {
        foreach (IElement ele in obj.Elements)
        {
            var elementModel = ele.Transform(_currentMapsetModel.Id);
            DataExtends.AddNew(SingleApp.Instance().CurrentWork, elementModel);
            if (ele.TypeID != null)
            {
                CreateDataInstanceBy(ele);
            }
        }
    }


    /// <summary>
    /// Removes all subscribers of a field-like event by nulling its private compiler-generated
    /// backing field of the same name. Only fields declared on the runtime type itself are
    /// searched. If no such instance field exists, for example for a custom add/remove event,
    /// nothing changes.
    /// </summary>
    public static void ClearEvent(object obj, string eventName)
    {
        // 获取编辑对象类型
        Type type = obj.GetType();

        // 获取成员变量对应的字段
        var field = type.GetField(eventName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
        if (field != null)
        {
            field.SetValue(obj, null);
        }
    }

    /// <summary>
    /// Stops hub handling; the canvas handlers stay attached.
    /// </summary>
    public void Close()
    {
        NotificationEventHub.MessageListened -= NotificationEventHub_MessageListened;
    }

    /// <summary>
    /// Creates the model item behind a new canvas element and links the two. Elements with no base
    /// type, the three skipped lifeline type ids, or type ids with no matching toolbar
    /// customization create nothing. Line-like relationship kinds need model items on both ends,
    /// and a relationship kind drawn as a non-line also yields nothing. After creation the item is
    /// named, linked to the element, validated and post-processed, with extra steps for lifelines,
    /// messages and state invariants.
    /// </summary>
    private void CreateDataInstanceBy(IElement ele)
    {
        // ele.BaseTypeID 为空表示 签名 及 签名集
        if (ele.BaseTypeID == null)
        {
            return;
        }
        switch (ele.TypeID)
        {
            case "2415":
            case "2434":
            case "30111"://StateMachineLifeline
                return;
        }

        // The tag is read before any processing; for messages it is used as the signal id and for
        // state invariants as the state id.
        var eventObj = ele.Tag;

        var customItem = GetCustomizationItemByTypeId(ele.TypeID);
        if (customItem is null)
        {
            return;
        }

        // The element's icon is set to the customization item found for its type.
        ele.IconID = customItem.Id;
        DataItem item = null;
        // The owner comes from the element's attachment: canvas or unattached shapes use the
        // diagram's owner, shapes on an element use that element's model item.
        var ownerId = GetOwnerByElement(ele);

        // Relationship kinds are created between the model items of the two attached ends; if an
        // end has no item, nothing is created.
        if (SingleApp.Instance().CurrentWork.IsRelationShip(customItem.CustomizationTarget[0]))
        {
            if (ele is ILine line)
            {
                line.Start.AttachElem.TryGetDataItem(out var line1);
                line.End.AttachElem.TryGetDataItem(out var line2);
                // Both ends must already carry model items; otherwise the method ends with nothing
                // created.
                if (line1 is null || line2 is null) return;
                item = DataCreationService.GetService<IRelationalDataCreation>(customItem.Id).CreateNew(ownerId, line1.Id, line2.Id);
            }
        }
        else if (ele.TypeID == "10656") //BehaviorExecutionSpecification
        {
            if (ele is ILine line)
            {
                line.Start.AttachElem.TryGetDataItem(out var line1);
                line.End.AttachElem.TryGetDataItem(out var line2);
                if (line1 is null || line2 is null) return;
                item = DataCreationService.GetService<IRelationalDataCreation>(customItem.Id).CreateNew(ownerId, line1.Id, line2.Id);
            }
        }
        else
        {
            item = DataCreationService.GetService<INonRelationalDataCreation>(customItem.Id).CreateNew(ownerId);
        }

        // Reached with null when a relationship kind was drawn as something other than a line.
        if (item is null) return;

        item.Value = ele.Name;

        // The item-to-element DataRelation stored here is what GetOwnerByElement later finds by
        // target id, so shapes attached to this element become owned by this item.
        if (DataExtends.TryGetPackageOwner(SingleApp.Instance().CurrentWork, item.Id, out var dataOwner))
        {
            var dataRelation = new DataRelation
            {
                SourceId = item.Id,
                TargetId = ele.ID
            };
            DataExtends.AddNew(SingleApp.Instance().CurrentWork, dataOwner.Id, dataRelation);
        }

        // Registers the new item with validation as an added item.
        GlobalInterfaceController.Instance().ValidationResultOperate.Refresh(item.Id, DataOperate.Add);

        // A lifeline gets a new Property, owned by the same owner, in its represents slot; the
        // element's Tag becomes that property's type.
        if (item.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Lifeline", SchemaOrigin.Standard)))
        {
            var valueSpecification = DataCreationService.GetService<INonRelationalDataCreation>(CustomizationExtend.ToSchemaId("Property", SchemaOrigin.Standard)).CreateNew(ownerId);
            // Only a lifeline named exactly "user" gives its property a value, matching the
            // lifeline CreateUserPartLife draws.
            if (item.Value == "user") valueSpecification.Value = "user";
            valueSpecification.TrySetDataPropertyValue("type", ele.Tag?.ToString());
            item.TrySetDataPropertyValue("represents", valueSpecification.Id);
        }

        //生成生命线 还是先创建消息
        switch (SingleApp.Instance().CurrentWork.IsRelationShip(customItem.CustomizationTarget[0]))
        {
            // Lines of a relationship kind get the relational post-processing with both attached
            // ends; everything else, including BehaviorExecutionSpecification lines, uses the
            // non-relational one.
            case true when ele is ILine line:
                DataCreationService.GetService<IRelationalDataCreation>(customItem.Id).SpecialProcessingAfterToolbuttonCreation(item,
                        ele, line.Start.AttachElem, line.End.AttachElem);
                break;
            default:
                DataCreationService.GetService<INonRelationalDataCreation>(customItem.Id).SpecialProcessingAfterToolbuttonCreation(item, ele);
                break;
        }

        // For messages the tag is bound as the signature, which may also change the message sort.
        if (item.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Message", SchemaOrigin.Standard)))
        {
            BandingSignalProperty(item, eventObj?.ToString());
        }

        if (item.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("StateInvariant", SchemaOrigin.Standard)))
        {
            // The invariant's first child item gets the item's value as its specification; with no
            // children the state is not set at all.
            if (!DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, item.Id, out var childrenItems))
            {
                return;
            }
            CommonMethodClass.TrySetValueSpecificationValue(childrenItems[0], "specification", item.Value, out var oldvalue);
            ProductTreeServiceProxyer.Instance().ModifyTreeNode(childrenItems[0]);

            // The name is written back after the child update and before the state is bound
            // through the tag.
            item.Value = ele.Name;
            StateInvariantSelectState(item, eventObj?.ToString());
        }

    }

    /// <summary>
    /// Finds the customization item for a canvas type id from the diagram's toolbar. Groups are
    /// scanned in order and only the first button with a matching MapType in each group is used. A
    /// non-standard button returns its first stereotype that resolves; otherwise its meta class is
    /// tried. If neither resolves, the search goes on to the next group, and the result is null
    /// when nothing matches or no diagram definition is loaded.
    /// </summary>
    private CustomizationItem GetCustomizationItemByTypeId(string typeId)
    {
        if (_diagramObject != null)
        {
            CustomizationItem item = null;
            foreach (var group in _diagramObject.ToolBarConfiguration.ToolBarGroups)
            {
                var button = group.ToolBarButtons.Find(o => o.MapType == typeId);
                if (button != null)
                {
                    if (!button.IsStandard)
                    {
                        foreach (var s in button.Stereotypes)
                        {

                            if (CustomizationExtend.TryGetCustomizationItemBy(SingleApp.Instance().CurrentWork, s,
                                        out var tempItem))
                            {
                                return tempItem;
                            }

                        }
                    }
                    if (item == null)
                        if (CustomizationExtend.TryGetCustomizationItemBy(SingleApp.Instance().CurrentWork, button.MetaClass, out item))
                        {
                            return item;
                        }
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Picks the owner for a new model item. The three lifeline type ids, shapes on the canvas,
    /// unattached shapes and all non-shape elements get the diagram's owner. Only a shape attached
    /// to an element that has a DataRelation by target uses the source of the first such relation.
    /// </summary>
    private string GetOwnerByElement(IElement ele)
    {
        //画布默认模型下画
        IShape shape = ele as IShape;
        if (shape != null)
        {
            if (ele.TypeID=="2415"|| ele.TypeID=="2434"|| ele.TypeID == "30111")
            {
                return _currentMapsetModel.OwnerId;
            }
            if (!string.IsNullOrEmpty(shape.AttachID))
            {
                if (shape.AttachID == "Canvas")
                {
                    return _currentMapsetModel.OwnerId;
                }
                else if (DataExtends.TryGetDataRelationByTarget(SingleApp.Instance().CurrentWork, shape.AttachID, out var list))
                {
                    return list[0].SourceId ?? _currentMapsetModel.OwnerId;
                }
            }
            return _currentMapsetModel.OwnerId;
        }
        return _currentMapsetModel.OwnerId;
    }

    /// <summary>
    /// Hub messages may arrive on any thread. Off the UI thread the call is posted back to itself
    /// and returns at once, so handling happens later and in post order.
    /// </summary>
    private void NotificationEventHub_MessageListened(string arg1, ListenMessageEventArg arg2)
    {
        if (!Dispatcher.UIThread.CheckAccess())
        {
            Dispatcher.UIThread.Post(() =>
            {
                NotificationEventHub_MessageListened(arg1, arg2);
            });
            return;
        }

        // Each message type maps to one drawing step; Statistics and unlisted types draw nothing.
        switch (arg2.Message.Type)
        {
            case MessageType.StateMachineCurrentState:
                AddPartLife(arg2.Message);
                break;
            case MessageType.FireStateInvariant:
                AddStateInvariant(arg2.Message);

                break;
            case MessageType.NormalMessageParamValues:
                // Parameter messages are drawn only when their content carries the "@@" separator
                // that AddNormalMessageParam splits on.
                if (arg2.Message.Content.ToString().Contains("@@"))
                    AddNormalMessageParam(arg2.Message);
                break;
            case MessageType.MessageToSelf:
                AddMessageToSelf(arg2.Message);
                break;
            case MessageType.SchedulerEnd:
                var owner = GetOwner(arg2.Message.Sender);
                if (owner == null || !_partLiftKeyValue.TryGetValue(owner.Id, out var endLifelineId))
                    break;
                var messageToSelfParam = new MessageToSelfParam
                {
                    TypeID = "10632",
                    SrcID = endLifelineId,
                    Text = arg2.Message.Content.ToString()
                };
                // The end-of-run note is drawn as a message to self on the sender owner's
                // lifeline; nothing is drawn if that owner never got a lifeline.
                ElementCreator.CreateElement<MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message>(_currentDiagram, messageToSelfParam);
                break;
            case MessageType.Statistics:
                break;
        }
    }

    /// <summary>
    /// Draws one lifeline for the owner of the item whose id is the message content. A second
    /// message for the same owner is ignored, so each owner gets at most one lifeline.
    /// </summary>
    private void AddPartLife(ListenMessage arg2)
    {
        var owner = GetOwner(arg2.Content.ToString());
        if (_partLiftKeyValue.ContainsKey(owner.Id))
        {
            return;
        }

        // The generated id is both the element id and the map value, which lets later messages set
        // SrcID or TrgID straight to it.
        var id = Guid.NewGuid().ToString();
        _partLiftKeyValue.Add(owner.Id, id);

        // The owner id goes into Tag; CreateDataInstanceBy uses an element's Tag as the type of
        // the represents property.
        var param = new LifelineParam
        {
            ID = id,
            TypeID = "10455",
            Tag = owner.Id
        };
        var lifeline = ElementCreator.CreateElement<Lifeline>(_currentDiagram, param);
    }

    /// <summary>
    /// Draws a state invariant on the sender owner's lifeline for the state whose id is the first
    /// "@@" part of the content. Content with no "@@" yields the whole string as that id.
    /// </summary>
    private void AddStateInvariant(ListenMessage arg2)
    {
        var parts = arg2.Content.ToString().Split(new[] { "@@" }, StringSplitOptions.None);
        _currentService.TryGetDataItem(parts[0], out var item);
        // States for which EqualType reports a match with "Initial" and StateType.Fork are not
        // drawn.
        if (item.EqualType("Initial", StateType.Fork))
        {
            return;
        }
        var owner = GetOwner(arg2.Sender);
        // Tag carries the state id, which CreateDataInstanceBy passes on to
        // StateInvariantSelectState as the invariant's state.
        var stateInvariantParam = new StateInvariantParam()
        {
            TypeID = "10461",
            Name = item.Value,
            Text = item.Value,
            Tag = item.Id,
            IsState = true,
            LifelineId = _partLiftKeyValue.GetValueOrEmpty(owner.Id)
        };
        // Text is set again after creation through the diagram.
        var stateInvariant = ElementCreator.CreateElement<StateInvariant>(_currentDiagram, stateInvariantParam);
        _currentDiagram.SetElementText(stateInvariant, item.Value, item.Value);
    }

    /// <summary>
    /// Draws a call for the first "@@" part of the content, the id of an item in the model. When
    /// the receiver's owner and the sender's owner are the same item, it is drawn as a message to
    /// self on that owner's lifeline; otherwise as a normal message from the sender side to the
    /// receiver side.
    /// </summary>
    private void AddNormalMessageParam(ListenMessage arg2)
    {
        var parts = arg2.Content.ToString().Split(new[] { "@@" }, StringSplitOptions.None);
        var returnId = parts[0];
        if (!_currentService.TryGetDataItem(returnId, out var returItem))
        {
            return;
        }

        // Both lookups go through GetContext, so a behavior resolves to its context class or its
        // context's context.
        var userOwner = GetOwner(arg2.Receiver);
        var classOwner = GetClassOwner(arg2.Sender);
        //用户来激活对象方法 是自己的情况
        if (userOwner != null && userOwner.Id == classOwner?.Id)
        {
            var messageToSelfParam = new MessageToSelfParam
            {
                TypeID = "10632",
                Text = returItem?.Value,
                Tag = returnId
            };
            // With no sender owner the raw sender id is used as source; with an owner but no
            // recorded lifeline, TryGetValue leaves the source null.
            if (classOwner?.Id != null)
            {
                _partLiftKeyValue.TryGetValue(classOwner.Id, out var classLiftId);
                messageToSelfParam.SrcID = classLiftId;
            }
            else
            {
                messageToSelfParam.SrcID = arg2.Sender;
            }

            var result = ElementCreator.CreateElement<MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message>(_currentDiagram, messageToSelfParam);
        }
        else
        {
            var normalMessage = new NormalMessageParam
            {
                TypeID = "10609",
                Name = returItem?.Value,
                Text = returItem?.Value,
                Tag = returnId
            };
            // Same source rule as the self case: owner's lifeline id, or raw sender id when there
            // is no owner.
            if (classOwner?.Id != null)
            {
                _partLiftKeyValue.TryGetValue(classOwner.Id, out var classLiftId);
                normalMessage.SrcID = classLiftId;
            }
            else
            {
                normalMessage.SrcID = arg2.Sender;
            }
            // The target stays unset when the receiver has no owner or no recorded lifeline.
            if (userOwner?.Id != null)
            {
                _partLiftKeyValue.TryGetValue(userOwner.Id, out var classLiftId);
                normalMessage.TrgID = classLiftId;
            }

            // SrcID is checked as a map key. A raw "user" id not seen before gets its own
            // lifeline; a raw id that is a key is swapped for its lifeline id; a null source gets
            // a lifeline keyed by the sender. Example: first message from "user" with no owner
            // item draws a "user" lifeline, and the next one finds the "user" key and reuses it.
            if (normalMessage.SrcID != null && !_partLiftKeyValue.ContainsKey(normalMessage.SrcID))
                CreateUserPartLife(normalMessage);
            else if (normalMessage.SrcID != null)
                normalMessage.SrcID = _partLiftKeyValue[normalMessage.SrcID];
            else if (string.IsNullOrWhiteSpace(normalMessage.SrcID))
            {
                // Creates the sender's lifeline unless one exists for the sender or its owner,
                // then reads it back by sender id.
                AddPartLifeByActivity(arg2);
                normalMessage.SrcID = _partLiftKeyValue[arg2.Sender];
            }

            var result = ElementCreator.CreateElement<MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message>(_currentDiagram, normalMessage);
        }
    }

    /// <summary>
    /// Draws a lifeline for a message sender that has none yet. It is skipped if either the owner
    /// id or the sender id is already a key.
    /// </summary>
    private void AddPartLifeByActivity(ListenMessage arg2)
    {
        var owner = GetOwner(arg2.Sender);
        if (_partLiftKeyValue.ContainsKey(owner.Id) || _partLiftKeyValue.ContainsKey(arg2.Sender))
        {
            return;
        }
        var id = Guid.NewGuid().ToString();
        // The entry is keyed by the sender id while the duplicate check above also covers the owner id;
        // the caller then looks up by sender id, so the key here must stay the sender.
        _partLiftKeyValue.Add(arg2.Sender, id);
        var param = new LifelineParam
        {
            ID = id,
            TypeID = "10455",
            Tag = owner.Id
        };
        var lifeline = ElementCreator.CreateElement<Lifeline>(_currentDiagram, param);
    }

    /// <summary>
    /// Draws a message to self on the sender owner's lifeline, labelled with the trigger events of
    /// the item named by the first "@@" part. Nothing is drawn if that item is missing or the owner
    /// has no lifeline.
    /// </summary>
    private void AddMessageToSelf(ListenMessage arg2)
    {
        var parts = arg2.Content.ToString().Split(new[] { "@@" }, StringSplitOptions.None);
        if (!_currentService.TryGetDataItem(parts[0], out var dataItem))
        {
            return;
        }
        var owner = GetOwner(arg2.Sender);
        if (owner == null || !_partLiftKeyValue.TryGetValue(owner.Id, out var lifelineId))
            return;
        // Event texts are joined with ";", so a signal "Sig1" and a relative time event of "5"
        // give "Sig1;after(5)". An item with no trigger events gives an empty label.
        string eventValue = string.Join(";", GetEventValues(dataItem));
        var messageToSelfParam = new MessageToSelfParam
        {
            TypeID = "10632",
            SrcID = lifelineId,
            Text = eventValue,
            Tag = parts[0]
        };
        var result = ElementCreator.CreateElement<MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message>(_currentDiagram, messageToSelfParam);
    }
    /// <summary>
    /// Resolves an id to its context item through GetContext; an id with no item gives null.
    /// </summary>
    private DataItem GetOwner(string ownerId)
    {
        if (_currentService.TryGetDataItem(ownerId, out var item))
        {
            return GetContext(item);
        }
        return null;
    }

    /// <summary>
    /// Does the same lookup as GetOwner; AddNormalMessageParam uses it for the sender side.
    /// </summary>
    private DataItem GetClassOwner(string ownerId)
    {
        if (_currentService.TryGetDataItem(ownerId, out var item))
        {
            return GetContext(item);
        }
        return null;
    }

    /// <summary>
    /// Returns the item named by the "context" property when it is set. Otherwise a Behavior walks
    /// its job's call hierarchy and returns the first other item that is a Class. Failing that, it
    /// uses the context of the last item looked up in the walk. Every other case returns the item
    /// itself.
    /// </summary>
    private DataItem GetContext(DataItem dataItem)
    {
        DataAccessService.GetProxy().GetService<IDataPropertyAccess>(out var dataPropertyAccess);
        var contextID = dataPropertyAccess.GetRealValueOfProperty(dataItem, "context");
        if (string.IsNullOrWhiteSpace(contextID))
        {
            DataItem contextItem = null;
            if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Behavior", SchemaOrigin.Standard)))
            {
                // The hierarchy is taken for the run set in InstanceId, so the result depends on
                // that id being current.
                var queue = Engine.SchedulingEngine.JobManager.GetCallHierarchyOfJob(InstanceId, dataItem.Id);
                while (queue.Count > 0)
                {
                    var dataId = queue.Dequeue();
                    // The item's own id is skipped so it cannot be chosen as its own context.
                    if (dataId == dataItem.Id)
                    {
                        //自己排除
                        continue;
                    }

                    if (_currentService.TryGetDataItem(dataId, out contextItem))
                    {
                        if (contextItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Class", SchemaOrigin.Standard), false, true))
                        {
                            return contextItem;
                        }

                    }

                }

                // After the loop contextItem holds the result of the last lookup made, which is
                // null if that lookup found nothing.
                if (contextItem != null)
                {
                    var ownerContext = dataPropertyAccess.GetRealValueOfProperty(contextItem, "context");
                    if (!string.IsNullOrEmpty(ownerContext))
                    {
                        if (_currentService.TryGetDataItem(ownerContext, out var ownerContextItem))
                            return ownerContextItem;
                    }
                }



            }

            return dataItem;

        }
        // Whatever this lookup yields is returned, so a context id that resolves to nothing gives
        // null.
        _currentService.TryGetDataItem(contextID, out var contextoItem);
        return contextoItem;
    }

    /// <summary>
    /// 获取所有事件类容
    /// </summary>
    /// <param name="dataItem"></param>
    /// <returns></returns>
    private IEnumerable<string> GetEventValues(DataItem dataItem)
    {
        // Only children that are Triggers count. A SignalEvent adds its signal's name, and a
        // TimeEvent adds its "when" value wrapped as after(...) or at(...). Triggers whose event
        // item is missing add nothing.
        List<string> eventValues = [];
        _currentService.TryGetChildDataItemsByOwner(dataItem.Id, out var children);
        foreach (var child in children.Where(child => child.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Trigger", SchemaOrigin.Standard))))
        {
            child.TryGetDataProperty("event", out var property1);
            if (!_currentService.TryGetDataItem(property1.Value, out var eventItem))
            {
                continue;
            }

            // A signal is added only when the "signal" property exists and names an item that can
            // be found.
            if (eventItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("SignalEvent", SchemaOrigin.Standard)))
            {
                if (eventItem.TryGetDataProperty("signal", out var property2))
                {
                    if (_currentService.TryGetDataItem(property2.Value, out var signalItem))
                        eventValues.Add(signalItem.Value);
                }
            }

            // Anything that is not a TimeEvent stops here, including a SignalEvent already handled
            // above.
            if (!eventItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("TimeEvent", SchemaOrigin.Standard)))
            {
                continue;
            }

            if (!eventItem.TryGetDisplayValueOfValueSpecification("when", out string value, out var resultType))
            {
                continue;
            }

            // isRelative is compared case-insensitively: "True" gives after(value), any other text
            // gives at(value), and a missing property adds nothing.
            if (eventItem.TryGetDataProperty("isRelative", out var property3))
                eventValues.Add(property3.Value.ToLower() == "true" ? $"after({value})" : $"at({value})");

        }

        return eventValues;


    }

    /// <summary>
    /// Draws the lifeline for the special "user" source and points the message at it. Other source
    /// ids are left as they are and get no lifeline.
    /// </summary>
    private void CreateUserPartLife(NormalMessageParam normalMessage)
    {
        if (normalMessage.SrcID != "user") return;
        var id = Guid.NewGuid().ToString();
        // Keyed by "user" itself, so later messages from "user" find the key and reuse this
        // lifeline.
        _partLiftKeyValue.Add(normalMessage.SrcID, id);
        ElementCreator.CreateElement<Lifeline>(_currentDiagram, new LifelineParam
        {
            ID = id,
            Name = normalMessage.SrcID,
            TypeID = "10455",
            Text = normalMessage.SrcID
        });
        normalMessage.SrcID = id;
    }

    /// <summary>
    /// Resolves the item named by a property holding a GUID. For a Constraint it returns the
    /// constraint's specification item when that resolves, and the constraint itself otherwise. The
    /// constraint is also handed out through the out parameter; a missing property, a non-GUID
    /// value or an unknown id give null.
    /// </summary>
    private DataItem GetAssociationData(DataItem dataItem, string propertyName, out DataItem constraint)
    {
        var associationItem = default(DataItem);
        constraint = null;
        if (dataItem.TryGetDataProperty(propertyName, out var dataProperty))
            if (GeneralExtensionClass.IsGuid(dataProperty.Value))
            {
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataProperty.Value, out var item))
                {
                    associationItem = item;
                    if (item.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Constraint", SchemaOrigin.Standard)))
                    {
                        constraint = item;
                        if (item.TryGetDataProperty("specification", out var specificationProperty))
                        {
                            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, specificationProperty.Value, out var valueSpecification))
                                associationItem = valueSpecification;
                        }
                    }
                }

            }
        return associationItem;
    }

    /// <summary>
    /// Sets the invariant's state and makes its constraint point to the state through an
    /// ElementValue specification. An existing ElementValue is updated in place. A Constraint
    /// without a specification, or any other specification, is given a new ElementValue. With no
    /// invariant at all, a new Constraint and ElementValue are built when a state id is given.
    /// </summary>
    private void StateInvariantSelectState(DataItem dataItem, string stateId)
    {
        dataItem.TrySetDataPropertyValue("state", stateId);
        var associationData = GetAssociationData(dataItem, "invariant", out var constraint);
        if (associationData != null)
        {
            // Reached when the constraint's specification could not be resolved, so a new
            // ElementValue is created only for a non-empty state id.
            if (associationData.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Constraint", SchemaOrigin.Standard)))
            {
                if (!string.IsNullOrEmpty(stateId))
                {
                    var isiItem = DataCreationService.GetService<INonRelationalDataCreation>(CustomizationExtend.ToSchemaId("ElementValue", SchemaOrigin.Standard))
                        .CreateNew(associationData.Id);
                    associationData.TrySetDataPropertyValue("specification", isiItem?.Id);
                    isiItem.TrySetDataPropertyValue("element", stateId);
                    ProductTreeServiceProxyer.Instance().ModifyTreeNode(isiItem);
                }
            }
            else if (!associationData.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ElementValue", SchemaOrigin.Standard)))
            {
                // Any other specification kind is removed from the tree. A new ElementValue is
                // made only when a constraint was found; a plain non-constraint item is removed
                // without replacement.
                ProductTreeServiceProxyer.Instance().DeleteTreeNode(associationData);

                if (constraint != null)
                {
                    var isiItem = DataCreationService.GetService<INonRelationalDataCreation>(CustomizationExtend.ToSchemaId("ElementValue", SchemaOrigin.Standard))
                        .CreateNew(constraint.Id);
                    constraint.TrySetDataPropertyValue("specification", isiItem?.Id);
                    isiItem.TrySetDataPropertyValue("element", stateId);
                    ProductTreeServiceProxyer.Instance().ModifyTreeNode(isiItem);
                }

            }
            else
            {
                associationData.TrySetDataPropertyValue("element", stateId);
                ProductTreeServiceProxyer.Instance().ModifyTreeNode(associationData);

            }
        }
        else
        {
            if (!string.IsNullOrEmpty(stateId))
            {
                // The new Constraint is created under the invariant itself and then linked through
                // the invariant property.
                var isiItem = DataCreationService.GetService<INonRelationalDataCreation>(CustomizationExtend.ToSchemaId("Constraint", SchemaOrigin.Standard))
                    .CreateNew(dataItem.Id);
                if (isiItem != null)
                {

                    dataItem.TrySetDataPropertyValue("invariant", isiItem.Id);
                    // Value specifications that come with the new constraint are removed so the
                    // ElementValue created next is its only specification.
                    if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, isiItem.Id, out var children))
                    {
                        foreach (var child in children)
                        {
                            if (child.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ValueSpecification", SchemaOrigin.Standard)))
                                ProductTreeServiceProxyer.Instance().DeleteTreeNode(child);
                        }
                    }

                    var valueSpecificationItem = DataCreationService.GetService<INonRelationalDataCreation>(CustomizationExtend.ToSchemaId("ElementValue", SchemaOrigin.Standard))
                        .CreateNew(isiItem.Id);
                    isiItem.TrySetDataPropertyValue("specification", valueSpecificationItem?.Id);
                    valueSpecificationItem.TrySetDataPropertyValue("element", stateId);
                    ProductTreeServiceProxyer.Instance().ModifyTreeNode(valueSpecificationItem);
                }

            }
        }

    }

    /// <summary>
    /// 绑定Event
    /// </summary>
    /// <param name="dataItem"></param>
    /// <param name="signalId"></param>
    private void BandingSignalProperty(DataItem dataItem, string signalId)
    {
        dataItem.TrySetDataPropertyValue("signature", signalId);
        ChangeSignatureOrRefersTo(dataItem, signalId);
        if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, signalId, out var signal))
        {
            var messageSort = string.Empty;
            if (dataItem.TryGetDataProperty("messageSort", out var messsageSort))
                messageSort = messsageSort.Value;

            if (signal.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Signal", SchemaOrigin.Standard)))
            {
                if (messageSort == "synchCall" || messageSort == "asynchCall")
                {
                    dataItem.TrySetDataPropertyValue("messageSort", "asynchSignal");
                    // The old sort is passed so MessageChange can revert to it if the change is
                    // refused. From here the new sort is only asynchSignal or synchCall, so in
                    // MessageChange only the messageKind check and the final refresh can take
                    // effect.
                    MessageChange(dataItem, "asynchSignal", messageSort);
                }
            }
            else if (signal.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Operation", SchemaOrigin.Standard)))
            {
                if (messageSort == "asynchSignal")
                {
                    dataItem.TrySetDataPropertyValue("messageSort", "synchCall");
                    MessageChange(dataItem, "synchCall", messageSort);
                }
            }

        }

    }


    /// <summary>
    /// Rebuilds the argument value specifications of a message for a signature or reference id. An
    /// empty id only clears the "Sync Element" link of the existing ones. Otherwise they are
    /// deleted, and one new value specification is made per parameter of an Operation or
    /// Interaction, or per property of a Signal. If the data item access service is missing,
    /// nothing is done, not even the final refresh.
    /// </summary>
    private void ChangeSignatureOrRefersTo(DataItem dataItem, string propertyId)
    {
        IDataItemAccess dataItemAccess;
        if (!DataAccessService.GetProxy().GetService<IDataItemAccess>(out dataItemAccess)) return;

        List<DataItem> values = dataItemAccess.GetChildDataItemsByGeneralSchemaId(dataItem.Id, CustomizationExtend.ToSchemaId("ValueSpecification", SchemaOrigin.Standard));
        if (string.IsNullOrEmpty(propertyId))
        {
            foreach (var value in values)
                value.TrySetDataPropertyValue("Sync Element", "");
        }
        else
        {
            foreach (var value in values)
                ProductTreeServiceProxyer.Instance().DeleteTreeNode(value);

            // Ids that are not an Operation, Interaction or Signal leave the schema id empty for
            // the child lookup below.
            string schemaId = string.Empty;
            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, propertyId, out var item))
            {
                if (item.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Operation", SchemaOrigin.Standard)) ||
                    item.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Interaction", SchemaOrigin.Standard)))
                    schemaId = CustomizationExtend.ToSchemaId("Parameter", SchemaOrigin.Standard);
                else if (item.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Signal", SchemaOrigin.Standard)))
                    schemaId = CustomizationExtend.ToSchemaId("Property", SchemaOrigin.Standard);
            }

            List<DataItem> parameters = dataItemAccess.GetChildDataItemsByGeneralSchemaId(propertyId, schemaId);
            if (parameters?.Count > 0)
            {
                foreach (var parameter in parameters)
                {
                    // Parameter types map to literal kinds: Integer to LiteralInteger, Hex to
                    // LiteralUnlimitedNatural, Bool, Float and String to their literals. Any other
                    // type, or no type property, stays an OpaqueExpression.
                    string metaType = CustomizationExtend.ToSchemaId("OpaqueExpression", SchemaOrigin.Standard);
                    if (parameter.TryGetDataProperty("type", out var dataProperty))
                    {
                        MetaDataType metaDataType = SchemaExtends.GetMetaDataType(SingleApp.Instance().CurrentWork, dataProperty.Value);
                        switch (metaDataType)
                        {
                            case MetaDataType.Integer:
                                metaType = CustomizationExtend.ToSchemaId("LiteralInteger", SchemaOrigin.Standard);
                                break;
                            case MetaDataType.Hex:
                                metaType = CustomizationExtend.ToSchemaId("LiteralUnlimitedNatural", SchemaOrigin.Standard);
                                break;
                            case MetaDataType.Bool:
                                metaType = CustomizationExtend.ToSchemaId("LiteralBoolean", SchemaOrigin.Standard);
                                break;
                            case MetaDataType.Float:
                                metaType = CustomizationExtend.ToSchemaId("LiteralReal", SchemaOrigin.Standard);
                                break;
                            case MetaDataType.String:
                                metaType = CustomizationExtend.ToSchemaId("LiteralString", SchemaOrigin.Standard);
                                break;
                        }
                    }

                    // Each new value specification is owned by the message and created without a
                    // logical mark.
                    DataItem opaqueExpression = DataCreationService.GetService<INonRelationalDataCreation>(metaType).
                        CreateNew(dataItem.Id, "", LogicalMark.HasNoMark);
                    if (opaqueExpression == null)
                        continue;

                    // The "Sync Element" link ties each argument to the parameter it was made for.
                    opaqueExpression.TrySetDataPropertyValue("Sync Element", parameter.Id);

                    // Only opaque expressions get the "-" body, and only their tree names are
                    // refreshed here.
                    if (opaqueExpression.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("OpaqueExpression", SchemaOrigin.Standard)))
                    {
                        opaqueExpression.TrySetDataPropertyValue("body", "-");
                        ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(opaqueExpression);
                    }
                }
            }
        }

        // The message's caption and tree name are refreshed after the arguments change, on both
        // branches.
        dataItem.RefreshCaptionOfMapElement();
        ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(dataItem);
    }

    /// <summary>
    /// 消息排序改变
    /// </summary>
    /// <param name="dataItem">消息数据</param>
    /// <param name="messageSort">变化后的值</param>
    /// <param name="oldMessageSort">变化前的值</param>
    protected void MessageChange(DataItem dataItem, string messageSort, string oldMessageSort)
    {
        // The option shown in warnings has "Message" removed, so "createMessage" shows as "create"
        // while "reply" stays "reply".
        var option = messageSort.Replace("Message", "");

        if (dataItem.TryGetDataProperty("messageKind", out var messageKind))
        {
            // Lost messages refuse every change, and found messages refuse only a change to
            // deleteMessage.
            if (messageKind.Value == "lost")
            {
                var message = "丢失消息不允许转换！";
                MessageTips(dataItem, message, oldMessageSort);
                return;
            }
            else if (messageKind.Value == "found")
            {
                if (messageSort == "deleteMessage")
                {
                    var message = "对于发现消息，不允许将消息排序更改为《" + option + "》。";
                    MessageTips(dataItem, message, oldMessageSort);
                    return;
                }
            }
        }

        //回复消息
        if (oldMessageSort == "reply")
        {
            ILine connectedLine4Reply = null;
            if (dataItem.TryGetMainElementItems(out var repElementItems))
            {
                // Only the first main element of the message is checked; if it is not a line, the
                // reply checks are skipped.
                var repMainElement = repElementItems[0].Transform();
                if (repMainElement != null)
                    connectedLine4Reply = repMainElement as ILine;
                if (connectedLine4Reply != null)
                {
                    var sourceEle = connectedLine4Reply.GetSourceElement();
                    var targetEle = connectedLine4Reply.GetTargetElement();
                    string message = string.Empty;

                    if (targetEle.ID == "Canvas")
                    {
                        message = "不允许将消息排序更改为《" + option + "》！";
                    }
                    else
                    {
                        if (sourceEle.TryGetDataItem(out var ownerElement))
                            if (ownerElement.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("CombinedFragment", SchemaOrigin.Standard)) ||
                            ownerElement.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("InteractionUse", SchemaOrigin.Standard)))
                                message = "不允许将消息排序更改为《" + option + "》！";
                    }
                    if (!string.IsNullOrEmpty(message))
                    {
                        MessageTips(dataItem, message, oldMessageSort);
                        return;
                    }
                }
            }
        }

        // Line checks for create, delete and reply apply only when the message's first main
        // element is a line.
        if (messageSort == "createMessage" || messageSort == "deleteMessage" || messageSort == "reply")
        {
            ILine connectedLine = null;
            if (dataItem.TryGetMainElementItems(out var elementItems))
            {
                var mainElement = elementItems[0].Transform();
                if (mainElement != null)
                    connectedLine = mainElement as ILine;
                if (connectedLine != null)
                {
                    // A message whose end attaches to a nested activation cannot become create,
                    // delete or reply.
                    if ((connectedLine.End.AttachElem as Activation)?.IsNested == true)
                    {
                        string message = "对于作为嵌套活动条的传入消息的消，不允许将消息排序更改为《" + option + "》。";
                        MessageTips(dataItem, message, oldMessageSort);
                        return;
                    }

                    // A create message must be the first incoming message on its target lifeline.
                    // Both an existing create on the target, directly or through an activation,
                    // and a message that is not uppermost on that lifeline are refused.
                    if (messageSort == "createMessage" && connectedLine is MelveRel.DiagramMap.GarleRen.Element.Sequence.Message.Message candidateMessage)
                    {
                        IElement connection = connectedLine.GetTargetElement();
                        switch (connection)
                        {
                            case Lifeline lifeline:
                                {
                                    if (lifeline.ExistsCreateMessage)
                                    {
                                        string tip = "《create》只能是生命线的第一个传入消息!";
                                        MessageTips(dataItem, tip, oldMessageSort);
                                        return;
                                    }

                                    break;
                                }
                            case Activation { Lifeline: { ExistsCreateMessage: true } }:
                                {
                                    string tip = "《create》只能是生命线的第一个传入消息!";
                                    MessageTips(dataItem, tip, oldMessageSort);
                                    return;
                                }
                        }

                        if (!candidateMessage.IsUppermostMessageOnTargetLifeline())
                        {
                            string tip = "《create》只能是生命线的第一个传入消息!";
                            MessageTips(dataItem, tip, oldMessageSort);
                            return;
                        }
                    }

                    // A lifeline, or the lifeline of a target activation, may carry only one
                    // delete message.
                    if (messageSort == "deleteMessage")
                    {
                        var target = connectedLine.GetTargetElement();
                        switch (target)
                        {
                            case Lifeline andLifeline when andLifeline.ExistsDeleteMessage:
                                {
                                    string tip = "生命线上不能有两条删除消息!";
                                    MessageTips(dataItem, tip, oldMessageSort);
                                    return;
                                }
                            case Activation { Lifeline: { ExistsDeleteMessage: true } }:
                                {
                                    string tip = "生命线上不能有两条删除消息!";
                                    MessageTips(dataItem, tip, oldMessageSort);
                                    return;
                                }
                        }
                    }

                    // A line that starts and ends on the same element cannot be a create or delete
                    // message.
                    if (connectedLine.Start.AttachElem == connectedLine.End.AttachElem
                        && messageSort is "createMessage" or "deleteMessage")
                    {
                        var message = "不允许有《" + option + "》动作的递归消息！";
                        MessageTips(dataItem, message, oldMessageSort);
                        return;
                    }

                    // Becoming reply is refused when the line starts on the canvas or its target's
                    // item is a CombinedFragment or InteractionUse, mirroring the check for
                    // leaving reply.
                    if (messageSort == "reply")
                    {
                        var sourceEle = connectedLine.GetSourceElement();
                        var targetEle = connectedLine.GetTargetElement();

                        string message = string.Empty;

                        if (sourceEle.ID == "Canvas")
                        {
                            message = "不允许将消息排序更改为《reply》！";
                        }
                        else
                        {
                            if (targetEle.TryGetDataItem(out var ownerElement))
                                if (ownerElement.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("CombinedFragment", SchemaOrigin.Standard)) ||
                                ownerElement.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("InteractionUse", SchemaOrigin.Standard)))
                                    message = "不允许将消息排序更改为《reply》！";
                        }

                        if (!string.IsNullOrEmpty(message))
                        {
                            MessageTips(dataItem, message, oldMessageSort);
                            return;
                        }
                    }
                }
            }
        }

        // Entering delete deletes the old receive event and creates a
        // DestructionOccurrenceSpecification under the message as its new receive event.
        if (messageSort == "deleteMessage")
        {
            if (dataItem.TryGetDataProperty("receiveEvent", out var receiveEventProperty))
            {
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, receiveEventProperty.Value, out var receiveEvent))
                    ProductTreeServiceProxyer.Instance().DeleteTreeNode(receiveEvent);
            }

            DataItem destructionOccurrenceSpecification = DataCreationService.GetService<INonRelationalDataCreation>(CustomizationExtend.ToSchemaId("DestructionOccurrenceSpecification", SchemaOrigin.Standard)).
                CreateNew(dataItem.Id, "", LogicalMark.HasNoMark);
            dataItem.TrySetDataPropertyValue("receiveEvent", destructionOccurrenceSpecification.Id);
        }

        // Leaving delete swaps a destruction receive event back to a new
        // MessageOccurrenceSpecification; other receive events are kept.
        if (oldMessageSort == "deleteMessage")
        {
            if (dataItem.TryGetDataProperty("receiveEvent", out var receiveEventProperty))
            {
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, receiveEventProperty.Value, out var receiveEvent))
                    if (receiveEvent.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("DestructionOccurrenceSpecification", SchemaOrigin.Standard)))
                    {
                        ProductTreeServiceProxyer.Instance().DeleteTreeNode(receiveEvent);

                        DataItem messageOccurrenceSpecification = DataCreationService.GetService<INonRelationalDataCreation>(CustomizationExtend.ToSchemaId("MessageOccurrenceSpecification", SchemaOrigin.Standard)).
                        CreateNew(dataItem.Id, "", LogicalMark.HasNoMark);
                        dataItem.TrySetDataPropertyValue("receiveEvent", messageOccurrenceSpecification.Id);
                    }
            }
        }

        // The new sort decides both the refresh kind and the canvas type id used to redraw the
        // message element.
        GetMessageInfo(messageSort, out var type, out var typeId);
        PropertyItem propertyItem = new PropertyItem(dataItem.Id, OperType.Modify) { TypeID = typeId };

        dataItem.RefreshMapElement(type, MapRefreshSecondType.Default, propertyItem);
        ProductTreeServiceProxyer.Instance().RefreshTreeNodeName(dataItem);
    }

    /// <summary>
    /// Shows a warning with the refusal reason, puts the previous sort back on the message, and
    /// reshows its properties so the panel displays the restored value.
    /// </summary>
    private void MessageTips(DataItem dataItem, string messageInfo, string oldMessageSort)
    {
        SysMessageBox.Show(messageInfo, "提示", SysMessageBoxButtons.OK, SysMessageBoxIcon.Warning, null);
        dataItem.TrySetDataPropertyValue("messageSort", oldMessageSort);
        GlobalInterfaceController.Instance().PropertyOperate.ShowProperty(dataItem);
    }

    /// <summary>
    /// 获取变化后的值信息
    /// </summary>
    /// <param name="messageSort"></param>
    /// <param name="type"></param>
    /// <param name="typeId"></param>
    private void GetMessageInfo(string messageSort, out MapRefreshFirstType type, out string typeId)
    {
        switch (messageSort)
        {
            case "synchCall":
                type = MapRefreshFirstType.SynchMessage;
                typeId = "10608";
                break;
            case "asynchCall":
                type = MapRefreshFirstType.AsynchMessage;
                typeId = "10609";
                break;
            case "asynchSignal":
                type = MapRefreshFirstType.AsynchMessage1;
                typeId = "10609";
                break;
            case "createMessage":
                type = MapRefreshFirstType.CreateMessage;
                typeId = "10611";
                break;
            case "deleteMessage":
                type = MapRefreshFirstType.DeleteMessage;
                typeId = "10612";
                break;
            case "reply":
                type = MapRefreshFirstType.ReplyMessage;
                typeId = "10610";
                break;
            default:
                type = MapRefreshFirstType.SynchMessage;
                typeId = "10608";
                break;
        }
    }
}
