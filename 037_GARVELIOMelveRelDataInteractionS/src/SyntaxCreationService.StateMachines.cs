/*
 * Turns data items of the current work into UML state-machine syntax nodes: regions, transitions,
 * vertices, states, connection point references, final states, protocol conformances, protocol
 * state machines and protocol transitions. Every Create method builds its node and copies base
 * attributes through SetBaseAttribute. When isSimple is true, it records the id with
 * AddSimpleCreateData and returns a shallow node. Otherwise, unless DecideIsFullCreatedData
 * returns true for the id, it fills the members inherited from base kinds through the
 * FillChildItemsFor helpers. It then resolves properties that name other data items by id,
 * creating those nodes recursively. Owned children are found through the owner id, and a vertex's
 * transitions through their target and source. Multi-valued properties are ';'-separated id lists,
 * and a created node is attached only when IsNotNullNodeElement accepts it.
 */
#nullable disable
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.UMLSyntax.Classification;
using GARVELIO.MelveRel.UMLSyntax.CommonBehavior;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;
using GARVELIO.MelveRel.UMLSyntax.StateMachines;
using System.Collections.Generic;
using System.Linq;

namespace GARVELIO.MelveRel.DataInteraction.SyntaxCreation
{
    public partial class SyntaxCreationService
    {
        /// <summary>
        /// Builds a Region. In full mode it fills redefinable-element members, then the extended
        /// region, the owning state or state machine, the subvertices and transitions found among
        /// owned children, and the redefinition context.
        /// </summary>
        private Region CreateRegion(DataItem dataItem, bool isSimple = false)
        {
            Region node = new Region();

            // Base attributes are copied before either early return, so shallow nodes and nodes
            // returned by the DecideIsFullCreatedData check still carry them.
            SetBaseAttribute(node, dataItem);

            if (isSimple)
            {
                // Only shallow builds are recorded here. The following check returns at once in
                // that case, so a simple region gets no children, transitions or references.
                AddSimpleCreateData(dataItem.Id);
            }

            if (isSimple)
            {
                return node;
            }

            // The fill steps below run only when DecideIsFullCreatedData returns false for this
            // id. Otherwise the node comes back with base attributes alone.
            if (DecideIsFullCreatedData(dataItem.Id))
            {
                return node;
            }

            FillChildItemsForRedefinableElement(node, dataItem);

            //extendedRegion
            if (ExtendMethodService.TryGetDataProperty(dataItem, "extendedRegion", out DataProperty property)
                && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, property.Value, out DataItem extendedRegion))
            {
                // The extended region is built in full mode, so its own subvertices, transitions
                // and references are expanded through this same method.
                Region extendedRegionNode = CreateRegion(extendedRegion);

                if (IsNotNullNodeElement(extendedRegionNode))
                {
                    node.setExtendedRegion(extendedRegionNode);
                }
            }

            //state
            if (TryGetPropertyDataByDataSpecification(dataItem, "state", out string stateId)
                && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, stateId, out DataItem state))
            {
                // The owning state and state machine are requested with isSimple true. They are
                // only referenced from the region here, not expanded through it.
                State stateNode = CreateState(state, true);

                if (IsNotNullNodeElement(stateNode))
                {
                    node.setState(stateNode);
                }
            }

            //stateMachine
            if (TryGetPropertyDataByDataSpecification(dataItem, "stateMachine", out string stateMachineId)
                && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, stateMachineId, out DataItem stateMachineData))
            {
                StateMachine stateMachine = CreateStateMachine(stateMachineData, true);

                if (IsNotNullNodeElement(stateMachine))
                {
                    node.setStateMachine(stateMachine);
                }
            }

            // Each owned child is tested against Vertex and against Transition with two separate
            // checks rather than an else-if. A child whose schema generalizes from both would be
            // created and attached once under each.
            if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, dataItem.Id, out List<DataItem> children))
            {
                foreach (DataItem childItem in children)
                {
                    //Vertex
                    if (CustomizationExtend.IsGeneralizationFrom(childItem.SchemaId, CustomizationExtend.ToSchemaId("Vertex", SchemaOrigin.UML), false, false))
                    {
                        // CreateVertex picks State, Pseudostate or ConnectionPointReference by
                        // schema, so every vertex subtype lands in the subvertex list through this
                        // one call.
                        Vertex childNode = CreateVertex(childItem);

                        if (IsNotNullNodeElement(childNode))
                        {
                            node.addSubvertex(childNode);
                        }
                    }

                    //Transition
                    if (CustomizationExtend.IsGeneralizationFrom(childItem.SchemaId, CustomizationExtend.ToSchemaId("Transition", SchemaOrigin.UML), false, false))
                    {
                        Transition childNode = CreateTransition(childItem);

                        if (IsNotNullNodeElement(childNode))
                        {
                            // Transitions are appended straight to the transition collection,
                            // whereas vertices go through addSubvertex. A transition lacking a
                            // source or target comes back null from CreateTransition and is not
                            // attached.
                            node.transition.Add(childNode);
                        }
                    }
                }
            }

            //redefinitionContext
            if (ExtendMethodService.TryGetDataProperty(dataItem, "redefinitionContext", out DataProperty redefinitionContextProperty)
                  && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, redefinitionContextProperty.Value, out DataItem redefinitionContext))
            {
                // The region's redefinitionContext is read as a single id. FillChildItemsForVertex
                // reads the same property name as a ';'-separated list.
                Classifier redefinitionContextNode = CreateClassifier(redefinitionContext);

                if (IsNotNullNodeElement(redefinitionContextNode))
                {
                    node.setRedefinitionContext(redefinitionContextNode);
                }
            }

            return node;
        }

        /// <summary>
        /// Builds a Transition, or a ProtocolTransition when the schema derives from it. Returns
        /// null when the filled node has no source or no target, in both simple and full mode.
        /// </summary>
        private Transition CreateTransition(DataItem dataItem, bool isSimple = false)
        {
            // This dispatch runs before any Transition is created and passes isSimple on. Protocol
            // transitions therefore get their condition and referred-operation handling even when
            // reached through a plain Transition lookup.
            if (CustomizationExtend.IsGeneralizationFrom(dataItem.SchemaId, CustomizationExtend.ToSchemaId("ProtocolTransition", SchemaOrigin.UML), false, false))
            {
                return CreateProtocolTransition(dataItem, isSimple);
            }

            Transition node = new Transition();

            SetBaseAttribute(node, dataItem);

            if (isSimple)
            {
                AddSimpleCreateData(dataItem.Id);
            }

            if (isSimple)
            {
                // Unlike the other simple builds in this file, a simple transition is still filled
                // by SimpleFillChildItemsForTransition. That fill is what makes the source and
                // target check below meaningful.
                SimpleFillChildItemsForTransition(node, dataItem);

                if (node.source == null || node.target == null)
                {
                    return null;
                }

                return node;
            }

            // This return skips the source and target check. In full mode, a node for an id that
            // DecideIsFullCreatedData accepts is returned as is, with whatever source and target
            // it holds.
            if (DecideIsFullCreatedData(dataItem.Id))
            {
                return node;
            }

            FillChildItemsForTransition(node, dataItem);

            // A null result tells callers the transition could not be built. Vertices and regions
            // in this file attach transitions only after the IsNotNullNodeElement test.
            if (node.source == null || node.target == null)
            {
                return null;
            }

            return node;
        }

        /// <summary>
        /// Builds a ConnectionPointReference. In full mode it adds vertex members, then entry and
        /// exit pseudostates listed by id, and the owning state as a simple node.
        /// </summary>
        private ConnectionPointReference CreateConnectionPointReference(DataItem dataItem, bool isSimple = false)
        {
            ConnectionPointReference node = new ConnectionPointReference();

            SetBaseAttribute(node, dataItem);

            if (isSimple)
            {
                AddSimpleCreateData(dataItem.Id);
            }

            if (isSimple)
            {
                return node;
            }

            if (DecideIsFullCreatedData(dataItem.Id))
            {
                return node;
            }

            FillChildItemsForVertex(node, dataItem);

            //entry
            if (ExtendMethodService.TryGetDataProperty(dataItem, "entry", out DataProperty entryProperty))
            {
                // Entry and exit each hold a ';'-separated id list. Ids that do not resolve to a
                // data item are skipped, and each resolved one is built in full mode through
                // CreatePseudostate.
                List<string> entryDataItemIds = entryProperty.Value.ToListBySplit(";").ToList();

                foreach (string entryDataItemId in entryDataItemIds)
                {
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, entryDataItemId, out DataItem entryDataItem))
                    {
                        Pseudostate entryNode = CreatePseudostate(entryDataItem);

                        if (IsNotNullNodeElement(entryNode))
                        {
                            node.addEntry(entryNode);
                        }
                    }
                }
            }


            //exit
            if (ExtendMethodService.TryGetDataProperty(dataItem, "exit", out DataProperty exitProperty))
            {
                List<string> exitDataItemIds = exitProperty.Value.ToListBySplit(";").ToList();

                foreach (string entryDataItemId in exitDataItemIds)
                {
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, entryDataItemId, out DataItem exitDataItem))
                    {
                        // Exit ids are resolved the same way as entry ids, but the pseudostates
                        // are attached with addExit.
                        Pseudostate entryNode = CreatePseudostate(exitDataItem);

                        if (IsNotNullNodeElement(entryNode))
                        {
                            node.addExit(entryNode);
                        }
                    }
                }
            }

            //state
            if (TryGetPropertyDataByDataSpecification(dataItem, "state", out string stateId)
                 && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, stateId, out DataItem state))
            {
                // The owning state is requested with isSimple true, as in CreateRegion, so the
                // reference points up to its state without expanding it here.
                State stateNode = CreateState(state, true);

                if (IsNotNullNodeElement(stateNode))
                {
                    node.setState(stateNode);
                }
            }

            return node;
        }

        /// <summary>
        /// Builds a FinalState. It reads no properties of its own, and everything beyond base
        /// attributes comes from FillChildItemsForState.
        /// </summary>
        private FinalState CreateFinalState(DataItem dataItem, bool isSimple = false)
        {
            FinalState node = new FinalState();

            SetBaseAttribute(node, dataItem);

            if (isSimple)
            {
                AddSimpleCreateData(dataItem.Id);
            }

            if (isSimple)
            {
                return node;
            }

            if (DecideIsFullCreatedData(dataItem.Id))
            {
                return node;
            }

            FillChildItemsForState(node, dataItem);

            return node;
        }


        /// <summary>
        /// Builds a ProtocolConformance from directed-relationship members plus a single general
        /// machine and a single specific machine, each named by id.
        /// </summary>
        private ProtocolConformance CreateProtocolConformance(DataItem dataItem, bool isSimple = false)
        {
            ProtocolConformance node = new ProtocolConformance();

            SetBaseAttribute(node, dataItem);

            if (isSimple)
            {
                AddSimpleCreateData(dataItem.Id);
            }

            if (isSimple)
            {
                return node;
            }

            if (DecideIsFullCreatedData(dataItem.Id))
            {
                return node;
            }

            FillChildItemsForDirectedRelationship(node, dataItem);

            //generalMachine
            if (ExtendMethodService.TryGetDataProperty(dataItem, "generalMachine", out DataProperty generalMachineProperty)
                  && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, generalMachineProperty.Value, out DataItem generalMachine))
            {
                // Both machines are built in full mode. CreateProtocolStateMachine builds its
                // conformances through this method, so the two methods call each other. For any
                // repeated id, the DecideIsFullCreatedData check at the start of each decides
                // whether it is expanded again.
                ProtocolStateMachine generalMachineNode = CreateProtocolStateMachine(generalMachine);

                if (IsNotNullNodeElement(generalMachineNode))
                {
                    node.setGeneralMachine(generalMachineNode);
                }
            }

            //specificMachine
            if (ExtendMethodService.TryGetDataProperty(dataItem, "specificMachine", out DataProperty specificMachineProperty)
                  && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, specificMachineProperty.Value, out DataItem specificMachine))
            {
                ProtocolStateMachine specificMachineNode = CreateProtocolStateMachine(specificMachine);

                if (IsNotNullNodeElement(specificMachineNode))
                {
                    node.setSpecificMachine(specificMachineNode);
                }
            }

            return node;
        }

        /// <summary>
        /// Builds a ProtocolStateMachine. It fills state-machine members, then adds one
        /// ProtocolConformance for each resolvable id in the conformance list.
        /// </summary>
        private ProtocolStateMachine CreateProtocolStateMachine(DataItem dataItem, bool isSimple = false)
        {
            ProtocolStateMachine node = new ProtocolStateMachine();

            SetBaseAttribute(node, dataItem);

            if (isSimple)
            {
                AddSimpleCreateData(dataItem.Id);
            }

            if (isSimple)
            {
                return node;
            }

            if (DecideIsFullCreatedData(dataItem.Id))
            {
                return node;
            }

            FillChildItemsForStateMachine(node, dataItem);

            //conformance
            if (ExtendMethodService.TryGetDataProperty(dataItem, "conformance", out DataProperty conformanceProperty))
            {
                // Conformance is a ';'-separated id list. Unresolvable ids are skipped, and each
                // conformance is built in full mode.
                List<string> conformanceDataItemIds = conformanceProperty.Value.ToListBySplit(";").ToList();

                foreach (string conformanceDataItemId in conformanceDataItemIds)
                {
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, conformanceDataItemId, out DataItem conformanceDataItem))
                    {
                        ProtocolConformance conformanceNode = CreateProtocolConformance(conformanceDataItem);

                        if (IsNotNullNodeElement(conformanceNode))
                        {
                            node.addConformance(conformanceNode);
                        }
                    }
                }
            }

            return node;
        }

        /// <summary>
        /// Builds a ProtocolTransition. In full mode it fills transition members, then single pre-
        /// and post-condition constraints and the list of referred operations.
        /// </summary>
        private ProtocolTransition CreateProtocolTransition(DataItem dataItem, bool isSimple = false)
        {
            ProtocolTransition node = new ProtocolTransition();

            SetBaseAttribute(node, dataItem);

            if (isSimple)
            {
                AddSimpleCreateData(dataItem.Id);
            }

            if (isSimple)
            {
                // In simple mode the node is returned after SimpleFillChildItemsForTransition
                // without a source and target check. A simple protocol transition is therefore
                // never null here, even when CreateTransition would have discarded a plain one.
                SimpleFillChildItemsForTransition(node, dataItem);

                return node;
            }

            if (DecideIsFullCreatedData(dataItem.Id))
            {
                return node;
            }

            // Unlike CreateTransition, the full path also returns the node whatever its source and
            // target, so callers get a ProtocolTransition even when an end is unset.
            FillChildItemsForTransition(node, dataItem);

            //postCondition
            if (ExtendMethodService.TryGetDataProperty(dataItem, "postCondition", out DataProperty postConditionProperty)
                 && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, postConditionProperty.Value, out DataItem postCondition))
            {
                // Post- and pre-conditions each hold one id and become a Constraint through
                // CreateConstraint. A value that does not resolve leaves the condition unset.
                Constraint postConditionNode = CreateConstraint(postCondition);

                if (IsNotNullNodeElement(postConditionNode))
                {
                    node.setPostCondition(postConditionNode);
                }
            }

            //preCondition
            if (ExtendMethodService.TryGetDataProperty(dataItem, "preCondition", out DataProperty preConditionProperty)
                  && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, preConditionProperty.Value, out DataItem preCondition))
            {
                Constraint preConditionNode = CreateConstraint(preCondition);

                if (IsNotNullNodeElement(preConditionNode))
                {
                    node.setPreCondition(preConditionNode);
                }
            }

            //referred
            if (ExtendMethodService.TryGetDataProperty(dataItem, "referred", out DataProperty referredProperty))
            {
                // Referred operations are a ';'-separated id list. Each resolvable id becomes an
                // Operation added in list order.
                List<string> referredDataItemIds = referredProperty.Value.ToListBySplit(";").ToList();

                foreach (string referredDataItemId in referredDataItemIds)
                {
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, referredDataItemId, out DataItem referredData))
                    {
                        Operation referredNode = CreateOperation(referredData);

                        if (IsNotNullNodeElement(referredNode))
                        {
                            node.addReferred(referredNode);
                        }
                    }
                }
            }

            return node;
        }

        /// <summary>
        /// Chooses the vertex kind by schema, checking State first and Pseudostate second, and
        /// passes isSimple on to the chosen builder.
        /// </summary>
        private Vertex CreateVertex(DataItem dataItem, bool isSimple = false)
        {
            if (CustomizationExtend.IsGeneralizationFrom(dataItem.SchemaId, CustomizationExtend.ToSchemaId("State", SchemaOrigin.UML), false, false))
            {
                return CreateState(dataItem, isSimple);
            }

            if (CustomizationExtend.IsGeneralizationFrom(dataItem.SchemaId, CustomizationExtend.ToSchemaId("Pseudostate", SchemaOrigin.UML), false, false))
            {
                return CreatePseudostate(dataItem, isSimple);
            }

            // Any item not derived from State or Pseudostate falls through to a
            // ConnectionPointReference, whatever its actual schema.
            return CreateConnectionPointReference(dataItem, isSimple);
        }

        /// <summary>
        /// Fills the members shared by state kinds. It starts with vertex members, then owned
        /// connection points, deferrable triggers and regions, then single-id references to an
        /// invariant, a submachine and behaviors, then four boolean flags.
        /// </summary>
        private void FillChildItemsForState(State state, DataItem dataItem)
        {
            FillChildItemsForVertex(state, dataItem);

            // The else-if chain tests ConnectionPointReference, Pseudostate, Trigger and Region in
            // that order. Only the first match applies, and children of any other kind are
            // ignored.
            if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, dataItem.Id, out List<DataItem> children))
            {
                foreach (DataItem childItem in children)
                {
                    if (CustomizationExtend.IsGeneralizationFrom(childItem.SchemaId, CustomizationExtend.ToSchemaId("ConnectionPointReference", SchemaOrigin.UML), false, false))
                    {
                        ConnectionPointReference childNode = CreateConnectionPointReference(childItem);

                        if (IsNotNullNodeElement(childNode))
                        {
                            state.addConnection(childNode);
                        }
                    }
                    else if (CustomizationExtend.IsGeneralizationFrom(childItem.SchemaId, CustomizationExtend.ToSchemaId("Pseudostate", SchemaOrigin.UML), false, false))
                    {
                        Pseudostate childNode = CreatePseudostate(childItem);

                        if (IsNotNullNodeElement(childNode))
                        {
                            // Owned pseudostates become the state's connection points. Owned
                            // connection point references go to addConnection instead.
                            state.addConnectionPoint(childNode);
                        }
                    }
                    else if (CustomizationExtend.IsGeneralizationFrom(childItem.SchemaId, CustomizationExtend.ToSchemaId("Trigger", SchemaOrigin.UML), false, false))
                    {
                        Trigger childNode = CreateTrigger(childItem);

                        if (IsNotNullNodeElement(childNode))
                        {
                            state.addDeferrableTrigger(childNode);
                        }
                    }
                    else if (CustomizationExtend.IsGeneralizationFrom(childItem.SchemaId, CustomizationExtend.ToSchemaId("Region", SchemaOrigin.UML), false, false))
                    {
                        // Nested regions are built in full mode, and their subvertices come back
                        // through CreateVertex. That is how a composite state's whole inner
                        // structure gets expanded.
                        Region childNode = CreateRegion(childItem);

                        if (IsNotNullNodeElement(childNode))
                        {
                            state.addRegion(childNode);
                        }
                    }
                }
            }

            //stateInvariant
            if (ExtendMethodService.TryGetDataProperty(dataItem, "stateInvariant", out DataProperty stateInvariantProperty)
                  && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, stateInvariantProperty.Value, out DataItem stateInvariantData))
            {
                // The state invariant is one id resolved to a Constraint. If the property is
                // missing or its id does not resolve, the invariant stays unset.
                Constraint stateInvariant = CreateConstraint(stateInvariantData);

                if (IsNotNullNodeElement(stateInvariant))
                {
                    state.setStateInvariant(stateInvariant);
                }
            }

            //submachine
            if (ExtendMethodService.TryGetDataProperty(dataItem, "submachine", out DataProperty submachineProperty)
                && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, submachineProperty.Value, out DataItem submachine))
            {
                // The submachine is built in full mode through CreateStateMachine, unlike the
                // simple owning-machine references taken in CreateRegion.
                StateMachine submachineNode = CreateStateMachine(submachine);

                if (IsNotNullNodeElement(submachineNode))
                {
                    state.setSubmachine(submachineNode);
                }
            }

            //doActivity
            if (ExtendMethodService.TryGetDataProperty(dataItem, "doActivity", out DataProperty DoActivityProperty)
                  && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, DoActivityProperty.Value, out DataItem DoActivityData))
            {
                // The doActivity, entry and exit properties each hold one id that becomes a
                // Behavior. These differ from the ';'-separated entry and exit lists of a
                // ConnectionPointReference.
                Behavior DoActivity = CreateBehavior(DoActivityData);

                if (IsNotNullNodeElement(DoActivity))
                {
                    state.setDoActivity(DoActivity);
                }
            }

            //entry
            if (ExtendMethodService.TryGetDataProperty(dataItem, "entry", out DataProperty entryProperty)
                  && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, entryProperty.Value, out DataItem entryData))
            {
                Behavior entry = CreateBehavior(entryData);

                if (IsNotNullNodeElement(entry))
                {
                    state.setEntry(entry);
                }
            }

            //exit
            if (ExtendMethodService.TryGetDataProperty(dataItem, "exit", out DataProperty exitProperty)
                  && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, exitProperty.Value, out DataItem exitData))
            {
                Behavior exit = CreateBehavior(exitData);

                if (IsNotNullNodeElement(exit))
                {
                    state.setExit(exit);
                }
            }

            //isComposite
            if (ExtendMethodService.TryGetDataProperty(dataItem, "isComposite", out DataProperty isCompositeProperty)
                && bool.TryParse(isCompositeProperty.Value, out bool isCompositeValue))
            {
                // Each flag is assigned only when bool.TryParse succeeds, which accepts "true" or
                // "False" in any letter case. A value such as "yes" or "1" fails, and the flag
                // keeps whatever value the node already had.
                state.isComposite = isCompositeValue;
            }

            //isOrthogonal
            if (ExtendMethodService.TryGetDataProperty(dataItem, "isOrthogonal", out DataProperty isOrthogonalProperty)
                && bool.TryParse(isOrthogonalProperty.Value, out bool isOrthogonalValue))
            {
                state.isOrthogonal = isOrthogonalValue;
            }

            //isSimple
            if (ExtendMethodService.TryGetDataProperty(dataItem, "isSimple", out DataProperty isSimpleProperty)
                && bool.TryParse(isSimpleProperty.Value, out bool isSimpleValue))
            {
                state.isSimple = isSimpleValue;
            }

            //isSubmachineState
            if (ExtendMethodService.TryGetDataProperty(dataItem, "isSubmachineState", out DataProperty isSubmachineStateProperty)
                && bool.TryParse(isSubmachineStateProperty.Value, out bool isSubmachineStateValue))
            {
                state.isSubmachineState = isSubmachineStateValue;
            }
        }

        /// <summary>
        /// Fills the members every vertex kind shares. It adds redefinable-element members, the
        /// owning region, and incoming and outgoing transitions. It then adds the redefined vertex
        /// and the redefinition contexts.
        /// </summary>
        private void FillChildItemsForVertex(Vertex node, DataItem dataItem)
        {
            FillChildItemsForRedefinableElement(node, dataItem);

            // The owner item is always built as a simple Region, whatever its schema. The
            // container is only referenced here and not expanded.
            if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataItem.OwnerId, out DataItem container))
            {
                Region containerNode = CreateRegion(container, true);

                if (IsNotNullNodeElement(containerNode))
                {
                    node.setContainer(containerNode);
                }
            }

            // Incoming transitions are the items whose target is this vertex, and outgoing ones
            // those whose source is. Only items derived from Transition are kept, and each is
            // built with isSimple true.
            if (DataExtends.TryGetDataItemByTarget(SingleApp.Instance().CurrentWork, dataItem.Id, out List<DataItem> incomings))
            {
                foreach (DataItem childItem in incomings)
                {
                    //Transition
                    if (CustomizationExtend.IsGeneralizationFrom(childItem.SchemaId, CustomizationExtend.ToSchemaId("Transition", SchemaOrigin.UML), false, false))
                    {
                        Transition childNode = CreateTransition(childItem, true);

                        // A transition without both ends comes back null from CreateTransition.
                        // This test keeps such transitions off the incoming list.
                        if (IsNotNullNodeElement(childNode))
                        {
                            node.addIncoming(childNode);
                        }
                    }
                }
            }

            if (DataExtends.TryGetDataItemBySource(SingleApp.Instance().CurrentWork, dataItem.Id, out List<DataItem> outcomings))
            {
                foreach (DataItem childItem in outcomings)
                {
                    //Transition
                    if (CustomizationExtend.IsGeneralizationFrom(childItem.SchemaId, CustomizationExtend.ToSchemaId("Transition", SchemaOrigin.UML), false, false))
                    {
                        Transition childNode = CreateTransition(childItem, true);

                        if (IsNotNullNodeElement(childNode))
                        {
                            // Outgoing transitions are attached with addOutcoming, mirroring the
                            // addIncoming step above.
                            node.addOutcoming(childNode);
                        }
                    }
                }
            }

            //redefinedVertex
            if (ExtendMethodService.TryGetDataProperty(dataItem, "redefinedVertex", out DataProperty redefinedVertexProperty)
                  && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, redefinedVertexProperty.Value, out DataItem redefinedVertex))
            {
                // The redefined vertex goes through CreateVertex in full mode, so it gets the
                // State, Pseudostate or ConnectionPointReference node its schema selects.
                Vertex redefinedVertexNode = CreateVertex(redefinedVertex);

                if (IsNotNullNodeElement(redefinedVertexNode))
                {
                    node.setRedefinedVertex(redefinedVertexNode);
                }
            }

            //redefinitionContext
            if (ExtendMethodService.TryGetDataProperty(dataItem, "redefinitionContext", out DataProperty redefinitionContextProperty))
            {
                // Here redefinitionContext is a ';'-separated id list. Each resolvable id becomes
                // a Classifier added through addRedefinitionContext.
                List<string> redefinitionContextDataItemIds = redefinitionContextProperty.Value.ToListBySplit(";").ToList();

                foreach (string redefinitionContextDataItemId in redefinitionContextDataItemIds)
                {
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, redefinitionContextDataItemId, out DataItem redefinitionContextData))
                    {
                        Classifier redefinitionContextNode = CreateClassifier(redefinitionContextData);

                        if (IsNotNullNodeElement(redefinitionContextNode))
                        {
                            node.addRedefinitionContext(redefinitionContextNode);
                        }
                    }
                }
            }
        }
    }
}
