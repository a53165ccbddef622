/*
 * Converts a DataItem tree from the current work into a sequence-engine Interaction object graph.
 * Generate reads the interaction item's owned children and sends each one, by schema, to
 * CreateMessage, CreateLifeline or CreateDurationConstraint. Those builders follow property values
 * that hold item ids through SingleApp.Instance().CurrentWork to build signatures, message ends,
 * properties, parameters, classes, behaviors and literal value specifications. Every builder
 * creates new objects on each call and keeps no cache, so an item reached by two paths becomes two
 * separate objects. Most failed lookups are skipped silently and leave the field at its default.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using MelveRel.Engine.SequenceEngine.Semantics;
using System;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Extend;

namespace MelveRel.Sim.DataService
{
    /// <summary>
    /// A stateless builder with no fields that reads all model data through the SingleApp
    /// singleton, so its results depend on whichever work is current when a method runs.
    /// </summary>
    public class InteractionGenerateService
    {
        /// <summary>
        /// Only direct children owned by data.Id are considered. Children matching none of the
        /// three schemas are ignored, and an item without children yields an Interaction carrying
        /// just its name and id.
        /// </summary>
        public Interaction Generate(DataItem data)
        {
            Interaction interaction = new();
            interaction.setName(data.Value);
            interaction.setXmiId(data.Id);
            if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(data.Id, out var children))
            {
                foreach (var item in children)
                {
                    // The else-if order matters: a schema that generalizes from more than one of
                    // these bases goes only to the first branch that matches.
                    if (item.SchemaId.IsGeneralizationFrom("Message".ToSchemaId(SchemaOrigin.FML)))
                    {
                        // List position follows the order in which the children are enumerated;
                        // the SequenceNum index is stored separately on each message as SortIndex.
                        interaction.message.Add(CreateMessage(item));
                    }
                    else if (item.SchemaId.IsGeneralizationFrom("Lifeline".ToSchemaId(SchemaOrigin.FML)))
                    {
                        interaction.lifeline.Add(CreateLifeline(item));
                    }
                    else if (item.SchemaId.IsGeneralizationFrom("DurationConstraint".ToSchemaId(SchemaOrigin.FML)))
                    {
                        // CreateDurationConstraint builds its own Message objects for the messages
                        // it constrains, so those are distinct instances from the ones added to
                        // interaction.message.
                        interaction.ownedRule.Add(CreateDurationConstraint(item));
                    }
                }
            }
            return interaction;
        }

        /// <summary>
        /// CreateMessage
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private Message CreateMessage(DataItem data)
        {
            // Fills in the name, id, kinds, signature, send and receive ends, sort index and
            // arguments from the item. Each is optional and keeps its default when its property or
            // referenced item is missing.
            Message message = new();
            message.setName(data.Value);
            message.setXmiId(data.Id);
            if (data.TryGetDataProperty("messageKind", out var messageKindProperty))
            {
                // Enum.Parse is case-sensitive and throws if the stored text names no MessageKind
                // member. That exception propagates out of Generate, and the same holds for
                // messageSort below.
                message.messageKind = (MessageKind)Enum.Parse(typeof(MessageKind), messageKindProperty.Value);
            }
            if (data.TryGetDataProperty("messageSort", out var messageSortProperty))
            {
                message.messageSort = (MessageSort)Enum.Parse(typeof(MessageSort), messageSortProperty.Value);
            }
            if (data.TryGetDataProperty("signature", out var signatureProperty))
            {
                // The property value is an item id. The referenced item becomes a Signal or an
                // Operation according to its schema, and any other kind leaves signature unset.
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(signatureProperty.Value, out var signatureItem))
                {
                    if (signatureItem.SchemaId.IsGeneralizationFrom("Signal".ToSchemaId(SchemaOrigin.FML)))
                    {
                        message.signature = CreateSignal(signatureItem);
                    }
                    else if (signatureItem.SchemaId.IsGeneralizationFrom("Operation".ToSchemaId(SchemaOrigin.FML)))
                    {
                        message.signature = CreateOperation(signatureItem);
                    }
                }
            }
            if (data.TryGetDataProperty("sendEvent", out var sendEventProperty))
            {
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(sendEventProperty.Value, out var eventItem))
                {
                    // CreateMessageEnd builds a MessageOccurrenceSpecification covering the
                    // conveyed lifeline. That lifeline is a fresh Lifeline object, distinct from
                    // the interaction's own lifelines.
                    message.sendEvent = CreateMessageEnd(eventItem);
                }
            }
            if (data.TryGetDataProperty("receiveEvent", out var receiveEventProperty))
            {
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(receiveEventProperty.Value, out var eventItem))
                {
                    message.receiveEvent = CreateMessageEnd(eventItem);
                }
            }
            // Scans the main element items for a SequenceNum marker inside ElementInfo. When
            // several items carry one, the last parsable value wins, because each match overwrites
            // SortIndex.
            if (data.TryGetMainElementItems(out var mainElementItems))
            {
                foreach (var item in mainElementItems)
                {
                    // 在ElementMode字段下添加ElementInfo字段记录序列的下标索引（暂时自己规定的）
                    if (item.ElementInfo.Contains("SequenceNum=\""))
                    {
                        // 13 is the length of the marker text SequenceNum=" including its opening
                        // quote, so strIndex points at the first character of the number. Example:
                        // ElementInfo a SequenceNum="7" b gives a slice ending at the next quote,
                        // so subStr is 7 and SortIndex becomes 7.
                        int strIndex = item.ElementInfo.IndexOf("SequenceNum=\"") + 13;
                        // A closing quote must follow the number. Without one, IndexOf returns -1,
                        // the computed length turns negative and Substring throws.
                        string subStr = item.ElementInfo.Substring(strIndex, item.ElementInfo.IndexOf('"', strIndex) - strIndex);
                        // Non-numeric text such as SequenceNum="x" fails TryParse and leaves
                        // SortIndex unchanged.
                        if (int.TryParse(subStr, out int result))
                        {
                            message.SortIndex = result; // 数值
                        }
                    }
                }
            }
            if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(data.Id, out var children))
            {
                foreach (var item in children)
                {
                    // Only ValueSpecification children become arguments, in enumeration order.
                    // CreateValueSpecification handles just four literal kinds and returns null
                    // for other ValueSpecification subtypes, and that null is passed to
                    // addArgument as it is.
                    if (!item.SchemaId.IsGeneralizationFrom("ValueSpecification".ToSchemaId(SchemaOrigin.FML)))
                    {
                        continue;
                    }
                    message.addArgument(CreateValueSpecification(item));
                }
            }
            return message;
        }

        /// <summary>
        /// CreateLifeline
        /// </summary>
        /// <param name="data"></param>
        private Lifeline CreateLifeline(DataItem data)
        {
            // Used both for the interaction's lifelines and for lifelines covered by message ends.
            // When the represents id resolves, it becomes a Property built by CreateProperty,
            // including that property's type and default value.
            Lifeline lifeline = new();
            lifeline.setName(data.Value);
            lifeline.setXmiId(data.Id);
            if (data.TryGetDataProperty("represents", out var representsProperty))
            {
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(representsProperty.Value, out var representsItem))
                {
                    lifeline.represents = CreateProperty(representsItem);
                }
            }
            return lifeline;
        }

        private Signal CreateSignal(DataItem data)
        {
            Signal signal = new();
            signal.setName(data.Value);
            signal.setXmiId(data.Id);
            // Only Property children are taken as owned attributes; the signal's other children
            // are ignored.
            if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(data.Id, out var children))
            {
                foreach (var item in children)
                {
                    if (item.SchemaId.IsGeneralizationFrom("Property".ToSchemaId(SchemaOrigin.FML)))
                    {
                        signal.addOwnedAttribute(CreateProperty(item));
                    }
                }
            }
            return signal;
        }

        private Operation CreateOperation(DataItem data)
        {
            // Only the XMI id is copied from the item. The method property may list several
            // behavior ids parsed by IsGuids, and each id that resolves adds one behavior through
            // CreateBehavior.
            Operation operation = new();
            operation.setXmiId(data.Id);
            if (data.TryGetDataProperty("method", out var methodProperty))
            {
                if (GeneralExtensionClass.IsGuids(methodProperty.Value, out var guids))
                {
                    foreach (var item in guids)
                    {
                        if (SingleApp.Instance().CurrentWork.TryGetDataItem(item, out var behaviorItem))
                        {
                            // CreateBehavior returns null for any schema other than Activity,
                            // StateMachine, Interaction or OpaqueBehavior, and that result goes to
                            // addMethod unchanged.
                            operation.addMethod(CreateBehavior(behaviorItem));
                        }
                    }
                }
            }
            if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(data.Id, out var children))
            {
                foreach (var item in children)
                {
                    // Owned parameters are read from children with the Parameter schema and
                    // converted with CreateParameter, so direction and default value come from the
                    // Parameter properties.
                    if (item.SchemaId.IsGeneralizationFrom("Parameter".ToSchemaId(SchemaOrigin.FML)))
                    {
                        operation.addOwnedParameter(CreateParameter(item));
                    }
                }
            }
            return operation;
        }

        private MessageEnd CreateMessageEnd(DataItem data)
        {
            // The end gets no name or id of its own. Only its covered lifeline is filled in, from
            // the conveyed property when that id resolves.
            MessageOccurrenceSpecification end = new MessageOccurrenceSpecification();
            if (data.TryGetDataProperty("conveyed", out var conveyedProperty))
            {
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(conveyedProperty.Value, out var conveyedItem))
                {
                    end.addCovered(CreateLifeline(conveyedItem));
                }
            }
            return end;
        }

        private Property CreateProperty(DataItem data)
        {
            // The type id resolves to a Class_ carrying only name and id. The defaultValue id
            // resolves to a literal through CreateValueSpecification, and a defaultValue item of
            // an unhandled kind yields null.
            Property property = new();
            property.setName(data.Value);
            property.setXmiId(data.Id);
            if (data.TryGetDataProperty("type", out var typeProperty))
            {
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(typeProperty.Value, out var typeItem))
                {
                    property.type = CreateClass(typeItem);
                }
            }
            if (data.TryGetDataProperty("defaultValue", out var defaultValueProperty))
            {
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(defaultValueProperty.Value, out var defaultValueItem))
                {
                    property.defaultValue = CreateValueSpecification(defaultValueItem);
                }
            }
            return property;
        }


        private Parameter CreateParameter(DataItem data)
        {
            // Shares the type and defaultValue handling of CreateProperty. It is also reached from
            // literal values through their Sync Element property.
            Parameter parameter = new Parameter();
            parameter.setName(data.Value);
            parameter.setXmiId(data.Id);
            if (data.TryGetDataProperty("type", out var typeProperty))
            {
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(typeProperty.Value, out var typeItem))
                {
                    parameter.type = CreateClass(typeItem);
                }
            }
            if (data.TryGetDataProperty("direction", out var directionProperty))
            {
                // Direction strings are matched exactly and case-sensitively. Any other value,
                // such as IN, leaves direction at the Parameter default.
                if (directionProperty.Value == "in")
                {
                    parameter.direction = ParameterDirectionKind.in_;
                }
                else if (directionProperty.Value == "out")
                {
                    parameter.direction = ParameterDirectionKind.out_;
                }
                else if (directionProperty.Value == "inout")
                {
                    parameter.direction = ParameterDirectionKind.@inout;
                }
                else if (directionProperty.Value == "return")
                {
                    parameter.direction = ParameterDirectionKind.return_;
                }
            }
            if (data.TryGetDataProperty("defaultValue", out var defaultValueProperty))
            {
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(defaultValueProperty.Value, out var defaultValueItem))
                {
                    parameter.defaultValue = CreateValueSpecification(defaultValueItem);
                }
            }
            return parameter;
        }

        private Class_ CreateClass(DataItem data)
        {
            // Shallow: only name and id are copied, so following a type reference stops here.
            Class_ classItem = new Class_();
            classItem.setName(data.Value);
            classItem.setXmiId(data.Id);
            return classItem;
        }

        private Behavior CreateBehavior(DataItem data)
        {
            // Kinds are checked in this order and the first match wins. Each behavior is a shallow
            // object with name and id; only OpaqueBehavior also copies its body and language texts
            // when they are present.
            if (data.SchemaId.IsGeneralizationFrom("Activity".ToSchemaId(SchemaOrigin.FML)))
            {
                Activity activity = new Activity();
                activity.setXmiId(data.Id);
                activity.setName(data.Value);
                return activity;
            }
            else if (data.SchemaId.IsGeneralizationFrom("StateMachine".ToSchemaId(SchemaOrigin.FML)))
            {
                StateMachine stateMachine = new StateMachine();
                stateMachine.setXmiId(data.Id);
                stateMachine.setName(data.Value);
                return stateMachine;
            }
            else if (data.SchemaId.IsGeneralizationFrom("Interaction".ToSchemaId(SchemaOrigin.FML)))
            {
                Interaction interaction = new Interaction();
                interaction.setXmiId(data.Id);
                interaction.setName(data.Value);
                return interaction;
            }
            else if (data.SchemaId.IsGeneralizationFrom("OpaqueBehavior".ToSchemaId(SchemaOrigin.FML)))
            {
                OpaqueBehavior opaqueBehavior = new OpaqueBehavior();
                if (data.TryGetDataProperty("body", out var bodyProperty))
                {
                    opaqueBehavior.Body = bodyProperty.Value;
                }
                if (data.TryGetDataProperty("language", out var languageProperty))
                {
                    opaqueBehavior.Language = languageProperty.Value;
                }
                opaqueBehavior.setXmiId(data.Id);
                opaqueBehavior.setName(data.Value);
                return opaqueBehavior;
            }
            else
            {
                // Any other behavior kind yields null rather than an exception.
                return null;
            }
        }
        private ValueSpecification CreateValueSpecification(DataItem data)
        {
            // Each literal branch reads value and an optional Sync Element parameter. Numeric and
            // boolean parsing uses TryParse, so text that fails to parse leaves the literal's
            // default. Example: a LiteralInteger with value 12 gives 12, and with value 1.5 it
            // stays at the default.
            if (data.SchemaId.IsGeneralizationFrom("LiteralString".ToSchemaId(SchemaOrigin.FML)))
            {
                LiteralString literalString = new LiteralString();
                if (data.TryGetDataProperty("value", out var valueProperty))
                {
                    // LiteralString takes the text unchanged, with no parsing.
                    literalString.value = valueProperty.Value;
                }
                if (data.TryGetDataProperty("Sync Element", out var syncElementDataProperty))
                {
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(syncElementDataProperty.Value, out var syncElementItem))
                    {
                        // The Sync Element property name contains a space and must match exactly.
                        // The referenced item is built as a Parameter, which may carry its own
                        // defaultValue literal.
                        literalString.SyncElement = CreateParameter(syncElementItem);
                    }
                }
                return literalString;
            }
            else if (data.SchemaId.IsGeneralizationFrom("LiteralBoolean".ToSchemaId(SchemaOrigin.FML)))
            {
                LiteralBoolean literalBoolean = new LiteralBoolean();
                if (data.TryGetDataProperty("value", out var valueProperty))
                {
                    if (bool.TryParse(valueProperty.Value, out var result))
                    {
                        literalBoolean.value = result;
                    }
                }
                if (data.TryGetDataProperty("Sync Element", out var syncElementDataProperty))
                {
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(syncElementDataProperty.Value, out var syncElementItem))
                    {
                        literalBoolean.SyncElement = CreateParameter(syncElementItem);
                    }
                }
                return literalBoolean;
            }
            else if (data.SchemaId.IsGeneralizationFrom("LiteralInteger".ToSchemaId(SchemaOrigin.FML)))
            {
                LiteralInteger literalInteger = new LiteralInteger();
                if (data.TryGetDataProperty("value", out var valueProperty))
                {
                    if (int.TryParse(valueProperty.Value, out int result))
                    {
                        literalInteger.value = result;
                    }
                }
                if (data.TryGetDataProperty("Sync Element", out var syncElementDataProperty))
                {
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(syncElementDataProperty.Value, out var syncElementItem))
                    {
                        literalInteger.SyncElement = CreateParameter(syncElementItem);
                    }
                }
                return literalInteger;
            }
            else if (data.SchemaId.IsGeneralizationFrom("LiteralReal".ToSchemaId(SchemaOrigin.FML)))
            {
                LiteralReal literalReal = new LiteralReal();
                if (data.TryGetDataProperty("value", out var valueProperty))
                {
                    // float.TryParse uses the current culture, so a decimal separator that differs
                    // from that culture's may fail to parse or be read differently.
                    if (float.TryParse(valueProperty.Value, out float result))
                    {
                        literalReal.value = result;
                    }
                }
                if (data.TryGetDataProperty("Sync Element", out var syncElementDataProperty))
                {
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(syncElementDataProperty.Value, out var syncElementItem))
                    {
                        literalReal.SyncElement = CreateParameter(syncElementItem);
                    }
                }
                return literalReal;
            }
            else
            {
                return null;
            }
        }

        private DurationConstraint CreateDurationConstraint(DataItem data)
        {
            // constrainedElement may list several ids, and each resolved one is built with
            // CreateMessage. The constraint therefore holds fresh Message objects, with their own
            // ends and arguments, rather than references to the messages in Generate's result.
            DurationConstraint durationConstraint = new DurationConstraint();
            if (data.TryGetDataProperty("constrainedElement", out var constrainedElementProperty))
            {
                if (GeneralExtensionClass.IsGuids(constrainedElementProperty.Value, out var guids))
                {
                    foreach (var item in guids)
                    {
                        if (SingleApp.Instance().CurrentWork.TryGetDataItem(item, out var constrainedElementItem))
                        {
                            durationConstraint.constrainedElement.Add(CreateMessage(constrainedElementItem));
                        }
                    }
                }
            }
            if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(data.Id, out var children))
            {
                foreach (var item in children)
                {
                    if (!item.SchemaId.IsGeneralizationFrom("DurationInterval".ToSchemaId(SchemaOrigin.FML)))
                    {
                        continue;
                    }
                    // A new interval is built and passed to setSpecification for every
                    // DurationInterval child, so a constraint with two such children makes two
                    // calls.
                    DurationInterval durationInterval = new DurationInterval();
                    if (item.TryGetDataProperty("max", out var maxProperty))
                    {
                        // max starts as the raw property text. If that text resolves to an item
                        // whose expr property points at an item with a value property, that value
                        // replaces it. Example: max holds id A, A's expr holds id B and B's value
                        // is 5, so max ends as 5; if any step fails, max keeps A.
                        durationInterval.max = maxProperty.Value;
                        if (SingleApp.Instance().CurrentWork.TryGetDataItem(maxProperty.Value, out var maxEleItem))
                        {
                            if (maxEleItem.TryGetDataProperty("expr", out var exprProperty))
                            {
                                if (SingleApp.Instance().CurrentWork.TryGetDataItem(exprProperty.Value, out var exprMaxLiteralItem))
                                {
                                    if (exprMaxLiteralItem.TryGetDataProperty("value", out var valueProperty))
                                    {
                                        durationInterval.max = valueProperty.Value;
                                    }
                                }
                            }
                        }
                    }
                    if (item.TryGetDataProperty("min", out var minProperty))
                    {
                        // min follows the same two-step resolution as max and falls back to the
                        // raw text at the first lookup that fails.
                        durationInterval.min = minProperty.Value;
                        if (SingleApp.Instance().CurrentWork.TryGetDataItem(minProperty.Value, out var minEleItem))
                        {
                            if (minEleItem.TryGetDataProperty("expr", out var exprProperty))
                            {
                                if (SingleApp.Instance().CurrentWork.TryGetDataItem(exprProperty.Value, out var exprMinLiteralItem))
                                {
                                    if (exprMinLiteralItem.TryGetDataProperty("value", out var valueProperty))
                                    {
                                        durationInterval.min = valueProperty.Value;
                                    }
                                }
                            }
                        }
                    }
                    durationConstraint.setSpecification(durationInterval);
                }
            }
            // Returned even when no property or child resolved, as an empty constraint.
            return durationConstraint;
        }
    }
}
