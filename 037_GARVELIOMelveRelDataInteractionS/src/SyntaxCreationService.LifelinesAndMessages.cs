/*
 * Builds interaction-model objects from stored data items: lifelines, messages, message ends,
 * occurrence specifications, part decompositions and state invariants. Each item's properties are
 * read, and the ids they hold are resolved through SingleApp.Instance().CurrentWork. Each Create
 * method makes the object and copies its base attributes. It then either stops (simple mode, or
 * when DecideIsFullCreatedData reports the id) or goes on to fill child items and resolve
 * references. Many references are built with isSimple true, so the referenced object is created
 * shallowly and not expanded in turn. The FillChildItemsFor methods stack on one another, each
 * calling the filler for the more general kind before adding its own properties.
 */
using System;
using System.Linq;
using GARVELIO.MelveRel.CommonClass;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using GARVELIO.MelveRel.UMLSyntax.Interactions;
using GARVELIO.MelveRel.Extend;

namespace GARVELIO.MelveRel.DataInteraction.SyntaxCreation
{
    public partial class SyntaxCreationService
    {
        /// <summary>
        /// Lifeline
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="isSimple"></param>
        /// <returns></returns>
        private Lifeline CreateLifeline(DataItem dataItem, bool isSimple = false)
        {
            // Builds a Lifeline from dataItem. In simple mode only base attributes are set and the
            // id is handed to AddSimpleCreateData. Otherwise, unless DecideIsFullCreatedData
            // reports the id, named-element children are filled and the coveredBy, decomposedAs,
            // interaction, represents and selector references are resolved. Each reference is set
            // only when its id resolves to a data item and the created object passes
            // IsNotNullNodeElement; otherwise that setter is skipped and the property stays as
            // constructed.
            Lifeline currentItem = new Lifeline();
            // Base attributes are copied before either early return, so even a shallow lifeline
            // carries them.
            SetBaseAttribute(currentItem, dataItem);

            // This check and the next work as one step: in simple mode the id goes to
            // AddSimpleCreateData and the method returns straight after.
            if (isSimple)
            {
                // Do_1
                AddSimpleCreateData(dataItem.Id);
            }
            // Returning here keeps a simple lifeline from resolving any reference. A lifeline
            // reached from an occurrence specification's covered list is built this way, so it
            // does not expand into its own coveredBy fragments.
            if (isSimple)
            {
                return currentItem;
            }

            // When DecideIsFullCreatedData reports the id, the lifeline comes back with base
            // attributes only, and none of the children or references below are filled.
            if (DecideIsFullCreatedData(dataItem.Id))
            {
                return currentItem;
            }

            // Do_3
            FillChildItemsForNamedElement(currentItem, dataItem);

            #region property

            #region coveredBy
            // coveredBy holds several ids separated by ';'. Example "f1;f2": both ids are looked
            // up, and if f2 has no data item only f1's fragment is added. Fragments are added in
            // list order.
            if (TryGetPropertyDataByDataSpecification(dataItem, "coveredBy", out string coveredByDataItemIds))
            {
                foreach (var dataItemId in coveredByDataItemIds.ToListBySplit(";").ToList())
                {
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(dataItemId, out var dI))
                    {
                        // Covering fragments are built in simple mode, so they are not expanded
                        // from here.
                        InteractionFragment obj = CreateInteractionFragment(dI, true);

                        if (IsNotNullNodeElement(obj))
                        {
                            // A null or failed fragment is skipped without stopping the loop, so
                            // one bad id does not drop the rest.
                            currentItem.addCoveredBy(obj);
                        }
                    }
                }
            }
            #endregion

            #region decomposedAs
            // decomposedAs, represents and selector are each a single id read through
            // TryGetDataProperty, while interaction and coveredBy are read through
            // TryGetPropertyDataByDataSpecification.
            if (ExtendMethodService.TryGetDataProperty(dataItem, "decomposedAs", out DataProperty decomposedAsDataProperty)
                && SingleApp.Instance().CurrentWork.TryGetDataItem(decomposedAsDataProperty.Value, out var decomposedAsDataItem))
            {
                // The decomposition is created shallow, so its gates, arguments and refersTo link
                // are not filled from here.
                PartDecomposition obj = CreatePartDecomposition(decomposedAsDataItem, true);

                if (IsNotNullNodeElement(obj))
                {
                    currentItem.setDecomposedAs(obj);
                }
            }
            #endregion

            #region interaction
            if (TryGetPropertyDataByDataSpecification(dataItem, "interaction", out string interactionDataItemId)
                && SingleApp.Instance().CurrentWork.TryGetDataItem(interactionDataItemId, out var interactionDataItem))
            {
                Interaction obj = CreateInteraction(interactionDataItem, true);

                if (IsNotNullNodeElement(obj))
                {
                    currentItem.setInteraction(obj);
                }
            }
            #endregion

            #region represents
            if (ExtendMethodService.TryGetDataProperty(dataItem, "represents", out DataProperty representsDataProperty)
                && SingleApp.Instance().CurrentWork.TryGetDataItem(representsDataProperty.Value, out var representsDataItem))
            {
                // represents and selector are requested with isSimple false, unlike the other
                // references of this lifeline, which are requested shallow.
                GARVELIO.MelveRel.UMLSyntax.StructuredClassifiers.ConnectableElement obj = CreateConnectableElement(representsDataItem, false);

                if (IsNotNullNodeElement(obj))
                {
                    currentItem.setRepresents(obj);
                }
            }
            #endregion

            #region selector
            if (ExtendMethodService.TryGetDataProperty(dataItem, "selector", out DataProperty selectorDataProperty)
                && SingleApp.Instance().CurrentWork.TryGetDataItem(selectorDataProperty.Value, out var selectorDataItem))
            {
                GARVELIO.MelveRel.UMLSyntax.Values.ValueSpecification obj = CreateValueSpecification(selectorDataItem, false);

                if (IsNotNullNodeElement(obj))
                {
                    currentItem.setSelector(obj);
                }
            }
            #endregion

            #endregion

            // A fully built lifeline is returned even when none of the properties above were
            // present.
            return currentItem;
        }

        /// <summary>
        /// Message
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="isSimple"></param>
        /// <returns></returns>
        private Message CreateMessage(DataItem dataItem, bool isSimple = false)
        {
            // Builds a Message with the same base, simple and full pattern as CreateLifeline.
            // Shallow messages carry only base attributes. Full ones also get named-element
            // children, arguments taken from owned children, and the connector, interaction, kind,
            // sort, receive and send events and signature.
            Message currentItem = new Message();
            SetBaseAttribute(currentItem, dataItem);

            if (isSimple)
            {
                // Do_1
                AddSimpleCreateData(dataItem.Id);
            }
            if (isSimple)
            {
                return currentItem;
            }

            // When DecideIsFullCreatedData reports the id, the message is returned with base
            // attributes only.
            if (DecideIsFullCreatedData(dataItem.Id))
            {
                return currentItem;
            }

            // Do_3
            FillChildItemsForNamedElement(currentItem, dataItem);

            #region property

            #region children
            // Arguments come from owned child items, not from a property. Each child whose schema
            // generalizes from ValueSpecification becomes an argument, in the order the children
            // are returned; all other children are ignored.
            if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(dataItem.Id, out var childDataItems))
            {
                foreach (var childItem in childDataItems)
                {
                    if (CustomizationExtend.IsGeneralizationFrom(childItem.SchemaId,
                    CustomizationExtend.ToSchemaId("ValueSpecification"), false))
                    {
                        // Argument values are built shallow.
                        GARVELIO.MelveRel.UMLSyntax.Values.ValueSpecification obj = CreateValueSpecification(childItem, true);

                        if (IsNotNullNodeElement(obj))
                        {
                            currentItem.addArgument(obj);
                        }
                    }
                }
            }
            #endregion

            #region connector
            if (ExtendMethodService.TryGetDataProperty(dataItem, "connector", out DataProperty connectorDataProperty)
                && SingleApp.Instance().CurrentWork.TryGetDataItem(connectorDataProperty.Value, out var connectorDataItem))
            {
                // The connector is built shallow and is set only when the id resolves and the
                // result passes IsNotNullNodeElement.
                GARVELIO.MelveRel.UMLSyntax.StructuredClassifiers.Connector obj = CreateConnector(connectorDataItem, true);

                if (IsNotNullNodeElement(obj))
                {
                    currentItem.setConnector(obj);
                }
            }
            #endregion

            #region interaction
            if (TryGetPropertyDataByDataSpecification(dataItem, "interaction", out string interactionDataItemId)
                && SingleApp.Instance().CurrentWork.TryGetDataItem(interactionDataItemId, out var interactionDataItem))
            {
                Interaction obj = CreateInteraction(interactionDataItem, true);

                if (IsNotNullNodeElement(obj))
                {
                    currentItem.setInteraction(obj);
                }
            }
            #endregion

            #region messageKind
            // messageKind and messageSort are stored as text and parsed by name with
            // Enum.TryParse, which is case-sensitive in this overload. A value that does not parse
            // leaves the message's kind or sort as constructed.
            if (ExtendMethodService.TryGetDataProperty(dataItem, "messageKind", out DataProperty messageKindDataProperty))
            {
                if (Enum.TryParse(messageKindDataProperty.Value, out MessageKind eMessageKind))
                {
                    currentItem.setMessageKind(eMessageKind);
                }
            }
            #endregion

            #region messageSort
            if (ExtendMethodService.TryGetDataProperty(dataItem, "messageSort", out DataProperty messageSortDataProperty))
            {
                if (Enum.TryParse(messageSortDataProperty.Value, out MessageSort eMessageSort))
                {
                    currentItem.setMessageSort(eMessageSort);
                }
            }
            #endregion

            #region receiveEvent
            // Receive and send events go through CreateMessageEnd, which picks between a gate and
            // a message occurrence specification by schema.
            if (ExtendMethodService.TryGetDataProperty(dataItem, "receiveEvent", out DataProperty receiveEventDataProperty)
                && SingleApp.Instance().CurrentWork.TryGetDataItem(receiveEventDataProperty.Value, out var receiveEventDataItem))
            {
                MessageEnd obj = CreateMessageEnd(receiveEventDataItem, true);

                if (IsNotNullNodeElement(obj))
                {
                    currentItem.setReceiveEvent(obj);
                }
            }
            #endregion

            #region sendEvent
            if (ExtendMethodService.TryGetDataProperty(dataItem, "sendEvent", out DataProperty sendEventDataProperty)
                && SingleApp.Instance().CurrentWork.TryGetDataItem(sendEventDataProperty.Value, out var sendEventDataItem))
            {
                MessageEnd obj = CreateMessageEnd(sendEventDataItem, true);

                if (IsNotNullNodeElement(obj))
                {
                    currentItem.setSendEvent(obj);
                }
            }
            #endregion

            #region signature
            if (ExtendMethodService.TryGetDataProperty(dataItem, "signature", out DataProperty signatureDataProperty)
                && SingleApp.Instance().CurrentWork.TryGetDataItem(signatureDataProperty.Value, out var signatureDataItem))
            {
                // The signature is created through CreateNamedElement, so its concrete kind is
                // decided there, shallow.
                GARVELIO.MelveRel.UMLSyntax.CommonStructure.NamedElement obj = CreateNamedElement(signatureDataItem, true);

                if (IsNotNullNodeElement(obj))
                {
                    currentItem.setSignature(obj);
                }
            }
            #endregion

            #endregion

            // A message returned here may lack any of the optional links above if their ids were
            // absent or unresolved.
            return currentItem;
        }

        /// <summary>
        /// MessageEnd
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="isSimple"></param>
        /// <returns></returns>
        private MessageEnd? CreateMessageEnd(DataItem dataItem, bool isSimple = false)
        {
            // Chooses the concrete message end by schema. Items that generalize from Gate become
            // gates, built with the caller's isSimple. Every other item goes to
            // CreateMessageOccurrenceSpecification with isSimple true. The nullable return lets
            // the gate branch yield null, and every caller here checks the result with
            // IsNotNullNodeElement before setting it.
            if (CustomizationExtend.IsGeneralizationFrom(dataItem.SchemaId,
                CustomizationExtend.ToSchemaId("Gate"), false))
            {
                return CreateGate(dataItem, isSimple);
            }
            else
            {
                return CreateMessageOccurrenceSpecification(dataItem, true);
            }
        }

        /// <summary>
        /// MessageOccurrenceSpecification
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="isSimple"></param>
        /// <returns></returns>
        private MessageOccurrenceSpecification CreateMessageOccurrenceSpecification(DataItem dataItem, bool isSimple = false)
        {
            // Builds a MessageOccurrenceSpecification. Unlike most creators here, the covered
            // lifelines are resolved before the simple check, so even a shallow result links to
            // the lifelines it covers. Those lifelines are built shallow, which stops the chain at
            // them.
            MessageOccurrenceSpecification currentItem = new MessageOccurrenceSpecification();
            SetBaseAttribute(currentItem, dataItem);

            #region property

            #region covered
            if (ExtendMethodService.TryGetDataProperty(dataItem, "covered", out DataProperty coveredDataProperty))
            {
                // covered is a ';'-separated id list; ids with no data item are skipped, and the
                // rest are added in list order.
                foreach (var dataItemId in coveredDataProperty.Value.ToListBySplit(";").ToList())
                {
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(dataItemId, out var dI))
                    {
                        Lifeline obj = CreateLifeline(dI, true);

                        if (IsNotNullNodeElement(obj))
                        {
                            currentItem.addCovered(obj);
                        }
                    }
                }
            }
            #endregion

            #endregion

            // From here on the pattern matches the other creators: in simple mode, record the id
            // and return.
            if (isSimple)
            {
                // Do_1
                AddSimpleCreateData(dataItem.Id);
            }
            // A simple result therefore has base attributes plus covered lifelines, and nothing
            // filled by FillChildItemsForMessageOccurrenceSpecification.
            if (isSimple)
            {
                return currentItem;
            }

            // When DecideIsFullCreatedData reports the id, the result keeps its covered lifelines
            // but skips the child fill.
            if (DecideIsFullCreatedData(dataItem.Id))
            {
                return currentItem;
            }

            // Do_3
            FillChildItemsForMessageOccurrenceSpecification(currentItem, dataItem);

            return currentItem;
        }

        /// <summary>
        /// OccurrenceSpecification
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="isSimple"></param>
        /// <returns></returns>
        private OccurrenceSpecification? CreateOccurrenceSpecification(DataItem dataItem, bool isSimple = false)
        {
            // Dispatches by schema. Execution occurrence specifications go to their own creator,
            // and message occurrence specifications are wrapped by
            // CreateTEMPOccurrenceSpecification. Only other items are built here as a plain
            // OccurrenceSpecification. The execution test runs first, so an item matching both
            // tests goes to the execution creator.
            if (CustomizationExtend.IsGeneralizationFrom(dataItem.SchemaId,
                CustomizationExtend.ToSchemaId("ExecutionOccurrenceSpecification"), false))
            {
                return CreateExecutionOccurrenceSpecification(dataItem, isSimple);
            }
            else if (CustomizationExtend.IsGeneralizationFrom(dataItem.SchemaId,
                CustomizationExtend.ToSchemaId("MessageOccurrenceSpecification"), false))
            {
                // The caller's isSimple is passed on, and the wrapper forwards it to whichever
                // concrete creator it picks.
                return CreateTEMPOccurrenceSpecification(dataItem, isSimple);
            }

            // The plain case follows the occurrence-specification pattern: lifeline references are
            // resolved before the simple check, so a shallow result still carries them.
            OccurrenceSpecification currentItem = new OccurrenceSpecification();
            SetBaseAttribute(currentItem, dataItem);

            #region property

            #region conveyed
            if (ExtendMethodService.TryGetDataProperty(dataItem, "conveyed", out DataProperty conveyedDataProperty))
            {
                // The property value is split on ';'; ids that do not resolve to a data item are
                // skipped.
                foreach (var dataItemId in conveyedDataProperty.Value.ToListBySplit(";").ToList())
                {
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(dataItemId, out var dI))
                    {
                        Lifeline obj = CreateLifeline(dI, true);

                        if (IsNotNullNodeElement(obj))
                        {
                            currentItem.addCovered(obj);
                        }
                    }
                }
            }
            #endregion

            #endregion

            // In simple mode the id is recorded and the object is returned without orderings or
            // fragment properties.
            if (isSimple)
            {
                // Do_1
                AddSimpleCreateData(dataItem.Id);
            }
            if (isSimple)
            {
                return currentItem;
            }

            // On the full path FillChildItemsForOccurrenceSpecification adds the fragment
            // properties and the toAfter and toBefore orderings.
            if (DecideIsFullCreatedData(dataItem.Id))
            {
                return currentItem;
            }

            // Do_3
            FillChildItemsForOccurrenceSpecification(currentItem, dataItem);

            return currentItem;
        }

        /// <summary>
        /// TEMPOccurrenceSpecification
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="isSimple"></param>
        /// <returns></returns>
        private GARVELIO.MelveRel.UMLSyntax.TempClass.TEMPOccurrenceSpecification CreateTEMPOccurrenceSpecification(DataItem dataItem, bool isSimple = false)
        {
            // Wraps the created occurrence specification in a TEMPOccurrenceSpecification. Tag
            // holds the created object, and DataType holds its runtime class name.
            // CreateOccurrenceSpecification sends only items already matching
            // MessageOccurrenceSpecification here, so the destruction test narrows within that
            // set.
            GARVELIO.MelveRel.UMLSyntax.TempClass.TEMPOccurrenceSpecification currentItem = new GARVELIO.MelveRel.UMLSyntax.TempClass.TEMPOccurrenceSpecification();

            if (CustomizationExtend.IsGeneralizationFrom(dataItem.SchemaId,
                            CustomizationExtend.ToSchemaId("DestructionOccurrenceSpecification"), false))
            {
                // Destruction items take this branch; all others fall to
                // CreateMessageOccurrenceSpecification, with the same isSimple.
                currentItem.Tag = CreateDestructionOccurrenceSpecification(dataItem, isSimple);
            }
            else
            {
                currentItem.Tag = CreateMessageOccurrenceSpecification(dataItem, isSimple);
            }

            // When Tag is null, DataType is left as the wrapper was constructed.
            if (currentItem.Tag != null)
            {
                // Example: if the else branch ran, GetType().Name gives
                // "MessageOccurrenceSpecification", the name of the runtime class and not the
                // declared type.
                currentItem.DataType = currentItem.Tag.GetType().Name;
            }

            return currentItem;
        }

        /// <summary>
        /// PartDecomposition
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="isSimple"></param>
        /// <returns></returns>
        private PartDecomposition CreatePartDecomposition(DataItem dataItem, bool isSimple = false)
        {
            // Builds a PartDecomposition, filled as an InteractionUse. Shallow builds stop after
            // base attributes. Full builds get fragment properties, actual gates, arguments,
            // refersTo and return-value links through FillChildItemsForInteractionUse.
            PartDecomposition currentItem = new PartDecomposition();
            SetBaseAttribute(currentItem, dataItem);

            if (isSimple)
            {
                // Do_1
                AddSimpleCreateData(dataItem.Id);
            }
            if (isSimple)
            {
                return currentItem;
            }

            // When DecideIsFullCreatedData reports the id, the decomposition is returned with base
            // attributes only.
            if (DecideIsFullCreatedData(dataItem.Id))
            {
                return currentItem;
            }

            // Do_3
            FillChildItemsForInteractionUse(currentItem, dataItem);

            return currentItem;
        }

        /// <summary>
        /// StateInvariant
        /// </summary>
        /// <param name="dataItem"></param>
        /// <param name="isSimple"></param>
        /// <returns></returns>
        private StateInvariant CreateStateInvariant(DataItem dataItem, bool isSimple = false)
        {
            // Builds a StateInvariant. Full builds fill the shared fragment properties first, then
            // add the covered lifelines through addRCovered and set the invariant constraint.
            // Covered is read only on the full path here, unlike in the occurrence-specification
            // creators.
            StateInvariant currentItem = new StateInvariant();
            SetBaseAttribute(currentItem, dataItem);

            if (isSimple)
            {
                // Do_1
                AddSimpleCreateData(dataItem.Id);
            }
            if (isSimple)
            {
                return currentItem;
            }

            if (DecideIsFullCreatedData(dataItem.Id))
            {
                return currentItem;
            }

            // Do_3
            FillChildItemsForInteractionFragment(currentItem, dataItem);

            #region property

            #region covered
            // covered is a ';'-separated id list. Each id that resolves becomes a shallow
            // lifeline; unresolved ids are skipped.
            if (ExtendMethodService.TryGetDataProperty(dataItem, "covered", out DataProperty coveredDataProperty))
            {
                foreach (var dataItemId in coveredDataProperty.Value.ToListBySplit(";").ToList())
                {
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(dataItemId, out var dI))
                    {
                        Lifeline obj = CreateLifeline(dI, true);

                        if (IsNotNullNodeElement(obj))
                        {
                            currentItem.addRCovered(obj);
                        }
                    }
                }
            }
            #endregion

            #region invariant
            if (ExtendMethodService.TryGetDataProperty(dataItem, "invariant", out DataProperty invariantDataProperty)
                && SingleApp.Instance().CurrentWork.TryGetDataItem(invariantDataProperty.Value, out var invariantDataItem))
            {
                // The invariant constraint is built shallow and set only when the id resolves and
                // the result passes IsNotNullNodeElement.
                GARVELIO.MelveRel.UMLSyntax.CommonStructure.Constraint obj = CreateConstraint(invariantDataItem, true);

                if (IsNotNullNodeElement(obj))
                {
                    currentItem.setInvariant(obj);
                }
            }
            #endregion

            #endregion

            return currentItem;
        }


        #region FillChild

        /// <summary>
        /// InteractionFragment
        /// </summary>
        /// <param name="dataItem"></param>
        private void FillChildItemsForInteractionFragment(InteractionFragment fragment, DataItem dataItem)
        {
            // Do_3
            FillChildItemsForNamedElement(fragment, dataItem);

            #region property

            #region conveyed
            // Fills the properties shared by interaction fragments, after the named-element
            // children. The StateInvariant, InteractionUse, OccurrenceSpecification and
            // ExecutionSpecification paths in this file all pass through here, so a change here
            // reaches each of them.
            if (ExtendMethodService.TryGetDataProperty(dataItem, "conveyed", out DataProperty conveyedDataProperty))
            {
                foreach (var dataItemId in conveyedDataProperty.Value.ToListBySplit(";").ToList())
                {
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(dataItemId, out var dI))
                    {
                        // Lifelines here are requested with isSimple false. A referenced lifeline
                        // can therefore go on to resolve its own references, with its coveredBy
                        // fragments built shallow, unless DecideIsFullCreatedData reports its id.
                        Lifeline obj = CreateLifeline(dI, false);

                        if (IsNotNullNodeElement(obj))
                        {
                            fragment.addCovered(obj);
                        }
                    }
                }
            }
            #endregion

            #region enclosingInteraction
            // The enclosing interaction and operand are each a single id and are built shallow, so
            // a fragment does not expand its container from here.
            if (TryGetPropertyDataByDataSpecification(dataItem, "enclosingInteraction", out string enclosingInteractionDataItemId)
                && SingleApp.Instance().CurrentWork.TryGetDataItem(enclosingInteractionDataItemId, out var enclosingInteractionDataItem))
            {
                Interaction obj = CreateInteraction(enclosingInteractionDataItem, true);

                if (IsNotNullNodeElement(obj))
                {
                    fragment.setEnclosingInteraction(obj);
                }
            }
            #endregion

            #region enclosingOperand
            if (TryGetPropertyDataByDataSpecification(dataItem, "enclosingOperand", out string enclosingOperandDataItemId)
                && SingleApp.Instance().CurrentWork.TryGetDataItem(enclosingOperandDataItemId, out var enclosingOperandDataItem))
            {
                InteractionOperand obj = CreateInteractionOperand(enclosingOperandDataItem, true);

                if (IsNotNullNodeElement(obj))
                {
                    fragment.setEnclosingOperand(obj);
                }
            }
            #endregion

            #region generalOrdering
            // generalOrdering is a ';'-separated list. Each id that resolves is built with
            // isSimple false and added in list order.
            if (ExtendMethodService.TryGetDataProperty(dataItem, "generalOrdering", out DataProperty generalOrderingDataProperty))
            {
                foreach (var dataItemId in generalOrderingDataProperty.Value.ToListBySplit(";").ToList())
                {
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(dataItemId, out var dI))
                    {
                        GeneralOrdering obj = CreateGeneralOrdering(dI, false);

                        if (IsNotNullNodeElement(obj))
                        {
                            fragment.addGeneralOrdering(obj);
                        }
                    }
                }
            }
            #endregion

            #endregion
        }

        /// <summary>
        /// MessageEnd
        /// </summary>
        /// <param name="end"></param>
        /// <param name="dataItem"></param>
        private void FillChildItemsForMessageEnd(MessageEnd end, DataItem dataItem)
        {
            // Do_3
            FillChildItemsForNamedElement(end, dataItem);

            #region property

            #region message
            // Fills a message end: named-element children first, then the message. The message is
            // built shallow, so it does not resolve its own send and receive events back to this
            // end.
            if (ExtendMethodService.TryGetDataProperty(dataItem, "message", out DataProperty messageDataProperty)
                && SingleApp.Instance().CurrentWork.TryGetDataItem(messageDataProperty.Value, out var messageDataItem))
            {
                Message obj = CreateMessage(messageDataItem, true);

                if (IsNotNullNodeElement(obj))
                {
                    end.setMessage(obj);
                }
            }
            #endregion

            #endregion
        }

        /// <summary>
        /// InteractionUse
        /// </summary>
        /// <param name="use"></param>
        /// <param name="dataItem"></param>
        private void FillChildItemsForInteractionUse(InteractionUse use, DataItem dataItem)
        {
            // Do_3
            FillChildItemsForInteractionFragment(use, dataItem);

            #region property

            #region children
            // Children of the use are sorted by schema: Gate kinds become actual gates and
            // ValueSpecification kinds become arguments. The two tests are separate ifs, so a
            // child matching both is added both ways, and a child matching neither is skipped.
            if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(dataItem.Id, out var childDataItems))
            {
                foreach (var childItem in childDataItems)
                {
                    if (CustomizationExtend.IsGeneralizationFrom(childItem.SchemaId,
                        CustomizationExtend.ToSchemaId("Gate"), false))
                    {
                        // Gates and argument values here are requested with isSimple false, not
                        // shallow as in CreateMessage.
                        GARVELIO.MelveRel.UMLSyntax.Interactions.Gate obj = CreateGate(childItem, false);

                        if (IsNotNullNodeElement(obj))
                        {
                            use.addActualGate(obj);
                        }
                    }
                    if (CustomizationExtend.IsGeneralizationFrom(childItem.SchemaId,
                        CustomizationExtend.ToSchemaId("ValueSpecification"), false))
                    {
                        GARVELIO.MelveRel.UMLSyntax.Values.ValueSpecification obj = CreateValueSpecification(childItem, false);

                        if (IsNotNullNodeElement(obj))
                        {
                            use.addArgument(obj);
                        }
                    }
                }
            }
            #endregion

            #region refersTo
            // refersTo, returnValue and returnValueRecipient each hold one id and are requested
            // with isSimple false. Each is set only when the id resolves and the result passes
            // IsNotNullNodeElement.
            if (ExtendMethodService.TryGetDataProperty(dataItem, "refersTo", out DataProperty refersToDataProperty)
                && SingleApp.Instance().CurrentWork.TryGetDataItem(refersToDataProperty.Value, out var refersToDataItem))
            {
                Interaction obj = CreateInteraction(refersToDataItem, false);

                if (IsNotNullNodeElement(obj))
                {
                    use.setRefersTo(obj);
                }
            }
            #endregion

            #region returnValue
            if (ExtendMethodService.TryGetDataProperty(dataItem, "returnValue", out DataProperty returnValueDataProperty)
                && SingleApp.Instance().CurrentWork.TryGetDataItem(returnValueDataProperty.Value, out var returnValueDataItem))
            {
                GARVELIO.MelveRel.UMLSyntax.Values.ValueSpecification obj = CreateValueSpecification(returnValueDataItem, false);

                if (IsNotNullNodeElement(obj))
                {
                    use.setReturnValue(obj);
                }
            }
            #endregion

            #region returnValueRecipient
            if (ExtendMethodService.TryGetDataProperty(dataItem, "returnValueRecipient", out DataProperty returnValueRecipientDataProperty)
                && SingleApp.Instance().CurrentWork.TryGetDataItem(returnValueRecipientDataProperty.Value, out var returnValueRecipientDataItem))
            {
                GARVELIO.MelveRel.UMLSyntax.Classification.Property obj = CreateProperty(returnValueRecipientDataItem, false, "");

                if (IsNotNullNodeElement(obj))
                {
                    use.setReturnValueRecipient(obj);
                }
            }
            #endregion

            #endregion
        }

        /// <summary>
        /// OccurrenceSpecification
        /// </summary>
        /// <param name="specification"></param>
        /// <param name="dataItem"></param>
        private void FillChildItemsForOccurrenceSpecification(OccurrenceSpecification specification, DataItem dataItem)
        {
            // Do_3
            FillChildItemsForInteractionFragment(specification, dataItem);

            #region property

            #region toAfter
            // Adds the orderings after the fragment properties. toAfter may hold several
            // ';'-separated ids, each added in order, while toBefore holds a single id and is set
            // once.
            if (ExtendMethodService.TryGetDataProperty(dataItem, "toAfter", out DataProperty toAfterDataProperty))
            {
                foreach (var dataItemId in toAfterDataProperty.Value.ToListBySplit(";").ToList())
                {
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(dataItemId, out var dI))
                    {
                        GeneralOrdering obj = CreateGeneralOrdering(dI, false);

                        if (IsNotNullNodeElement(obj))
                        {
                            specification.addToAfter(obj);
                        }
                    }
                }
            }
            #endregion

            #region toBefore
            if (ExtendMethodService.TryGetDataProperty(dataItem, "toBefore", out DataProperty toBeforeDataProperty)
                && SingleApp.Instance().CurrentWork.TryGetDataItem(toBeforeDataProperty.Value, out var toBeforeDataItem))
            {
                // The single toBefore ordering is built with isSimple false, like the toAfter
                // entries.
                GeneralOrdering obj = CreateGeneralOrdering(toBeforeDataItem, false);

                if (IsNotNullNodeElement(obj))
                {
                    specification.setToBefore(obj);
                }
            }
            #endregion

            #endregion
        }

        /// <summary>
        /// ExecutionSpecification
        /// </summary>
        /// <param name="specification"></param>
        /// <param name="dataItem"></param>
        private void FillChildItemsForExecutionSpecification(ExecutionSpecification specification, DataItem dataItem)
        {
            // Do_3
            FillChildItemsForInteractionFragment(specification, dataItem);

            #region property

            #region finish
            // start and finish each hold one id and go through CreateOccurrenceSpecification with
            // isSimple false. Its schema dispatch picks the execution, message-wrapped or plain
            // kind for each end.
            if (ExtendMethodService.TryGetDataProperty(dataItem, "finish", out DataProperty finishDataProperty)
                && SingleApp.Instance().CurrentWork.TryGetDataItem(finishDataProperty.Value, out var finishDataItem))
            {
                OccurrenceSpecification? obj = CreateOccurrenceSpecification(finishDataItem, false);

                // The nullable result is checked with IsNotNullNodeElement before setFinish, the
                // same way start is handled below.
                if (IsNotNullNodeElement(obj))
                {
                    specification.setFinish(obj);
                }
            }
            #endregion

            #region start
            if (ExtendMethodService.TryGetDataProperty(dataItem, "start", out DataProperty startDataProperty)
                && SingleApp.Instance().CurrentWork.TryGetDataItem(startDataProperty.Value, out var startDataItem))
            {
                OccurrenceSpecification? obj = CreateOccurrenceSpecification(startDataItem, false);

                if (IsNotNullNodeElement(obj))
                {
                    specification.setStart(obj);
                }
            }
            #endregion

            #endregion
        }
        #endregion
    }
}
