/*
 * Turns stored data items from the current work into interaction model objects such as combined
 * fragments, operands, continuations, gates, orderings, interactions and interaction uses. Each
 * Create method builds an empty object, copies the shared attributes with SetBaseAttribute, and
 * then either stops early or fills in the rest. With isSimple set, the item's id is recorded
 * through AddSimpleCreateData and only the light object is returned; otherwise
 * DecideIsFullCreatedData can also cut the work short before the Fill and reference steps run.
 * References are stored as ids, several of them joined by ";", and each is resolved against
 * SingleApp.Instance().CurrentWork before the matching Create method is called on it.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.UMLSyntax.Actions;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;
using GARVELIO.MelveRel.UMLSyntax.Interactions;
using GARVELIO.MelveRel.UMLSyntax.TempClass;
using GARVELIO.MelveRel.UMLSyntax.Values;

namespace GARVELIO.MelveRel.DataInteraction.SyntaxCreation
{
    public partial class SyntaxCreationService
    {
        /// <summary>
        /// Builds a combined fragment, or passes the item on to CreateConsiderIgnoreFragment when
        /// its schema derives from ConsiderIgnoreFragment; in that case the covered lifelines below
        /// are not read here.
        /// </summary>
        private CombinedFragment CreateCombinedFragment(DataItem dataItem, bool isSimple = false)
        {
            if (dataItem.SchemaId.IsGeneralizationFrom("ConsiderIgnoreFragment".ToSchemaId(), false))
                return CreateConsiderIgnoreFragment(dataItem, isSimple);

            CombinedFragment combinedFragment = new();
            SetBaseAttribute(combinedFragment, dataItem);
            // The covered lifelines are attached before the isSimple check, so even a simple
            // fragment carries them. Each id in the ";"-joined value is resolved on its own, so
            // for "a;b;c" where only a and c resolve, two lifelines are added. Lifelines are built
            // in simple form to keep this step light.
            if (dataItem.TryGetDataProperty("conveyed", out DataProperty conveyed))
            {
                foreach (var item in conveyed.Value.ToListBySplit(";").ToList())
                {
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, item, out DataItem coveredItem))
                    {
                        Lifeline covered = CreateLifeline(coveredItem, true);
                        if (IsNotNullNodeElement(covered))
                        {
                            combinedFragment.addCovered(covered);
                        }
                    }
                }
            }

            // A simple request records the id and returns the fragment with only its base
            // attributes and covered lifelines.
            if (isSimple)
                AddSimpleCreateData(dataItem.Id);
            if (isSimple)
                return combinedFragment;

            // When DecideIsFullCreatedData returns true for this id, the child items are not
            // filled again.
            if (DecideIsFullCreatedData(dataItem.Id))
                return combinedFragment;

            FillChildItemsForCombinedFragment(combinedFragment, dataItem);
            return combinedFragment;
        }
        /// <summary>
        /// Unlike CreateCombinedFragment, this path attaches no covered lifelines; after the shared
        /// combined-fragment children it adds the elements listed in "message".
        /// </summary>
        private ConsiderIgnoreFragment CreateConsiderIgnoreFragment(DataItem dataItem, bool isSimple = false)
        {
            ConsiderIgnoreFragment considerIgnoreFragment = new();
            SetBaseAttribute(considerIgnoreFragment, dataItem);

            if (isSimple)
                AddSimpleCreateData(dataItem.Id);
            if (isSimple)
                return considerIgnoreFragment;

            if (DecideIsFullCreatedData(dataItem.Id))
                return considerIgnoreFragment;

            FillChildItemsForCombinedFragment(considerIgnoreFragment, dataItem);
            if (dataItem.TryGetDataProperty("message", out DataProperty message))
            {
                // Each message id is resolved and built in full (isSimple false); ids that do not
                // resolve, and results rejected by IsNotNullNodeElement, are skipped.
                foreach (var item in message.Value.ToListBySplit(";").ToList())
                {
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, item, out DataItem namedElementItem))
                    {
                        NamedElement namedElement = CreateNamedElement(namedElementItem, false);
                        if (IsNotNullNodeElement(namedElement))
                        {
                            considerIgnoreFragment.addMessage(namedElement);
                        }

                    }
                }
            }
            return considerIgnoreFragment;
        }
        /// <summary>
        /// Builds a continuation; the "setting" flag is read only on the full path, after the
        /// interaction-fragment children are filled.
        /// </summary>
        private GARVELIO.MelveRel.UMLSyntax.Interactions.Continuation CreateContinuation(DataItem dataItem, bool isSimple = false)
        {
            var continuation = new Continuation();
            SetBaseAttribute(continuation, dataItem);

            if (isSimple)
                AddSimpleCreateData(dataItem.Id);
            if (isSimple)
                return continuation;

            if (DecideIsFullCreatedData(dataItem.Id))
                return continuation;

            FillChildItemsForInteractionFragment(continuation, dataItem);

            // bool.TryParse accepts "true" or "false" in any letter case; any other text, or a
            // missing property, leaves setting at the value the new object already holds.
            if (dataItem.TryGetDataProperty("setting", out DataProperty setting) &&
               bool.TryParse(setting.Value, out bool isSetting))
            {
                continuation.setting = isSetting;
            }


            return continuation;
        }
        /// <summary>
        /// Builds a destruction occurrence, attaching covered lifelines first so that they are also
        /// present on the simple path.
        /// </summary>
        private GARVELIO.MelveRel.UMLSyntax.Interactions.DestructionOccurrenceSpecification
            CreateDestructionOccurrenceSpecification(DataItem dataItem, bool isSimple = false)
        {
            DestructionOccurrenceSpecification destructionOccurrenceSpecification = new();
            SetBaseAttribute(destructionOccurrenceSpecification, dataItem);
            if (dataItem.TryGetDataProperty("conveyed", out DataProperty conveyed))
            {
                foreach (var item in conveyed.Value.ToListBySplit(";").ToList())
                {
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, item, out DataItem coveredItem))
                    {
                        Lifeline covered = CreateLifeline(coveredItem, true);
                        if (IsNotNullNodeElement(covered))
                        {
                            destructionOccurrenceSpecification.addCovered(covered);
                        }
                    }
                }
            }

            if (isSimple)
                AddSimpleCreateData(dataItem.Id);
            if (isSimple)
                return destructionOccurrenceSpecification;

            if (DecideIsFullCreatedData(dataItem.Id))
                return destructionOccurrenceSpecification;

            // Children are filled with the message occurrence specification routine, the same one
            // the base type of a destruction occurrence uses.
            FillChildItemsForMessageOccurrenceSpecification(destructionOccurrenceSpecification, dataItem);
            return destructionOccurrenceSpecification;
        }
        /// <summary>
        /// Chooses the concrete fragment type from the item's schema. The checks run in a fixed
        /// order and the first match wins, so a schema deriving from two of these names is built as
        /// the earlier one. Any item that matches none of them, including one that is not a
        /// fragment at all, falls through to CreateStateInvariant.
        /// </summary>
        private GARVELIO.MelveRel.UMLSyntax.Interactions.InteractionFragment CreateInteractionFragment(DataItem dataItem, bool isSimple = false)
        {
            // An Interaction is built through a wrapper type so that it can be returned where an
            // InteractionFragment is expected.
            if (dataItem.SchemaId.IsGeneralizationFrom("Interaction".ToSchemaId(), false))
                return CreateTempInteractionForInteractionFragment(dataItem, isSimple);

            if (dataItem.SchemaId.IsGeneralizationFrom("CombinedFragment".ToSchemaId(), false))
                return CreateCombinedFragment(dataItem, isSimple);
            if (dataItem.SchemaId.IsGeneralizationFrom("Continuation".ToSchemaId(), false))
                return CreateContinuation(dataItem, isSimple);
            if (dataItem.SchemaId.IsGeneralizationFrom("ExecutionSpecification".ToSchemaId(), false))
                return CreateExecutionSpecification(dataItem, isSimple);
            if (dataItem.SchemaId.IsGeneralizationFrom("InteractionOperand".ToSchemaId(), false))
                return CreateInteractionOperand(dataItem, isSimple);
            if (dataItem.SchemaId.IsGeneralizationFrom("InteractionUse".ToSchemaId(), false))
                return CreateInteractionUse(dataItem, isSimple);
            if (dataItem.SchemaId.IsGeneralizationFrom("OccurrenceSpecification".ToSchemaId(), false))
                return CreateOccurrenceSpecification(dataItem, isSimple);

            return CreateStateInvariant(dataItem, isSimple);
        }
        /// <summary>
        /// Builds an execution occurrence; covered lifelines are attached before the isSimple check
        /// and the "execution" link is read only on the full path.
        /// </summary>
        private GARVELIO.MelveRel.UMLSyntax.Interactions.ExecutionOccurrenceSpecification
            CreateExecutionOccurrenceSpecification(DataItem dataItem, bool isSimple = false)
        {
            ExecutionOccurrenceSpecification executionOccurrenceSpecification = new();
            SetBaseAttribute(executionOccurrenceSpecification, dataItem);
            if (dataItem.TryGetDataProperty("conveyed", out DataProperty conveyed))
            {
                foreach (var item in conveyed.Value.ToListBySplit(";").ToList())
                {
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, item, out DataItem coveredItem))
                    {
                        Lifeline covered = CreateLifeline(coveredItem, true);
                        if (IsNotNullNodeElement(covered))
                        {
                            executionOccurrenceSpecification.addCovered(covered);
                        }
                    }
                }
            }

            if (isSimple)
                AddSimpleCreateData(dataItem.Id);
            if (isSimple)
                return executionOccurrenceSpecification;

            if (DecideIsFullCreatedData(dataItem.Id))
                return executionOccurrenceSpecification;

            FillChildItemsForOccurrenceSpecification(executionOccurrenceSpecification, dataItem);
            if (dataItem.TryGetDataProperty("execution", out DataProperty execution))
            {
                // The "execution" value is treated as one id, not a ";"-joined list, and its
                // target is built in full before it is set.
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, execution.Value, out DataItem executionItem))
                {
                    ExecutionSpecification execution_ = CreateExecutionSpecification(executionItem, false);
                    if (IsNotNullNodeElement(execution_))
                    {
                        executionOccurrenceSpecification.setExecution(execution_);
                    }
                }
            }

            return executionOccurrenceSpecification;
        }
        /// <summary>
        /// ActionExecutionSpecification is checked first; every other item is built as a behavior
        /// execution specification.
        /// </summary>
        private GARVELIO.MelveRel.UMLSyntax.Interactions.ExecutionSpecification CreateExecutionSpecification(DataItem dataItem, bool isSimple = false)
        {
            if (dataItem.SchemaId.IsGeneralizationFrom("ActionExecutionSpecification".ToSchemaId(), false))
                return CreateActionExecutionSpecification(dataItem, isSimple);

            return CreateBehaviorExecutionSpecification(dataItem, isSimple);
        }
        /// <summary>
        /// Builds a gate; beyond the base attributes, only the message-end children are filled, and
        /// only on the full path.
        /// </summary>
        private GARVELIO.MelveRel.UMLSyntax.Interactions.Gate CreateGate(DataItem dataItem, bool isSimple = false)
        {
            var gate = new Gate();
            SetBaseAttribute(gate, dataItem);

            if (isSimple)
                AddSimpleCreateData(dataItem.Id);
            if (isSimple)
                return gate;

            if (DecideIsFullCreatedData(dataItem.Id))
                return gate;

            FillChildItemsForMessageEnd(gate, dataItem);
            return gate;
        }
        /// <summary>
        /// Builds a general ordering; its "after" and "before" links are set only on the full path,
        /// once the named-element children are filled.
        /// </summary>
        private GARVELIO.MelveRel.UMLSyntax.Interactions.GeneralOrdering CreateGeneralOrdering(DataItem dataItem, bool isSimple = false)
        {
            GeneralOrdering generalOrdering = new();
            SetBaseAttribute(generalOrdering, dataItem);

            if (isSimple)
                AddSimpleCreateData(dataItem.Id);
            if (isSimple)
                return generalOrdering;

            if (DecideIsFullCreatedData(dataItem.Id))
                return generalOrdering;

            FillChildItemsForNamedElement(generalOrdering, dataItem);

            // Each link holds a single id; if the property is missing or the id does not resolve,
            // that end of the ordering stays unset while the other can still be set.
            if (dataItem.TryGetDataProperty("after", out DataProperty after) &&
                DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, after.Value, out DataItem afterItem))
            {
                OccurrenceSpecification after_ = CreateOccurrenceSpecification(afterItem, false);
                if (IsNotNullNodeElement(after_))
                {
                    generalOrdering.setAfter(after_);
                }
            }
            if (dataItem.TryGetDataProperty("before", out DataProperty before) &&
                DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, before.Value, out DataItem beforeItem))
            {
                OccurrenceSpecification before_ = CreateOccurrenceSpecification(beforeItem, false);
                if (IsNotNullNodeElement(before_))
                {
                    generalOrdering.setBefore(before_);
                }
            }

            return generalOrdering;
        }
        /// <summary>
        /// Builds a full interaction from four sources: the fragment ids named by the data
        /// specification, the items owned by this item, the ";"-joined "conveyed" and
        /// "generalOrdering" properties, and the single enclosing interaction and operand
        /// references.
        /// </summary>
        private Interaction CreateInteraction(DataItem dataItem, bool isSimple = false)
        {
            Interaction interaction = new();
            SetBaseAttribute(interaction, dataItem);

            if (isSimple)
                AddSimpleCreateData(dataItem.Id);
            if (isSimple)
                return interaction;

            if (DecideIsFullCreatedData(dataItem.Id))
                return interaction;

            FillChildItemsForBehavior(interaction, dataItem);

            // Fragments are read through TryGetPropertyDataByDataSpecification and must pass
            // IsGuids before they are used. Ids already in XmiExportFullDataIds are skipped, so a
            // fragment listed there is not built or added here.
            if (TryGetPropertyDataByDataSpecification(dataItem, "fragment", out string propertyDataFragment) &&
                GeneralExtensionClass.IsGuids(propertyDataFragment, out var fragmentIds))
            {
                foreach (var item in fragmentIds)
                {
                    if (XmiExportFullDataIds.Contains(item))
                        continue;
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, item, out DataItem fragmentItem))
                    {
                        InteractionFragment interactionFragment = CreateInteractionFragment(fragmentItem);
                        if (IsNotNullNodeElement(interactionFragment))
                        {
                            interaction.addFragment(interactionFragment);
                        }
                    }
                }
            }
            // Owned children are checked against four schemas with separate if statements, not
            // else-if, so a child whose schema derived from more than one of them would be added
            // to each matching list. Actions and gates are built simple, lifelines and messages in
            // full.
            if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, dataItem.Id, out var list))
            {
                foreach (var item in list)
                {
                    if (item.SchemaId.IsGeneralizationFrom("Action".ToSchemaId(), false))
                    {
                        Action_ action = CreateAction(item, true);
                        if (IsNotNullNodeElement(action))
                        {
                            interaction.addAction(action);
                        }
                    }
                    if (item.SchemaId.IsGeneralizationFrom("Gate".ToSchemaId(), false))
                    {
                        Gate formalGate = CreateGate(item, true);
                        if (IsNotNullNodeElement(formalGate))
                        {
                            interaction.addFormalGate(formalGate);
                        }
                    }
                    if (item.SchemaId.IsGeneralizationFrom("Lifeline".ToSchemaId(), false))
                    {
                        Lifeline lifeline = CreateLifeline(item, false);
                        if (IsNotNullNodeElement(lifeline))
                        {
                            interaction.addLifeline(lifeline);
                        }
                    }
                    if (item.SchemaId.IsGeneralizationFrom("Message".ToSchemaId(), false))
                    {
                        Message message = CreateMessage(item);
                        if (IsNotNullNodeElement(message))
                        {
                            interaction.addMessage(message);
                        }
                    }
                }
            }

            // Unlike the fragment Create methods above, which build covered lifelines in simple
            // form, this call uses the default isSimple of false, so each covered lifeline is
            // built in full.
            if (dataItem.TryGetDataProperty("conveyed", out DataProperty conveyed))
            {
                foreach (var item in conveyed.Value.ToListBySplit(";").ToList())
                {
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, item, out DataItem coveredItem))
                    {
                        Lifeline covered = CreateLifeline(coveredItem);
                        if (IsNotNullNodeElement(covered))
                        {
                            interaction.addCovered(covered);
                        }
                    }
                }
            }

            // The enclosing interaction is built with the same method, so this call recurses; it
            // runs through the isSimple and DecideIsFullCreatedData checks like any other call.
            if (TryGetPropertyDataByDataSpecification(dataItem, "enclosingInteraction", out string propertyDataEncloingInteraction) &&
                DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, propertyDataEncloingInteraction, out DataItem enclosingInteractionItem))
            {
                Interaction enclosingInteraction = CreateInteraction(enclosingInteractionItem);
                if (IsNotNullNodeElement(enclosingInteraction))
                {
                    interaction.setEnclosingInteraction(enclosingInteraction);
                }

            }
            // The enclosing operand is also built in full, and the local name enclosingInteraction
            // here holds that operand.
            if (TryGetPropertyDataByDataSpecification(dataItem, "enclosingOperand", out string propertyDataEncloingOperand) &&
               DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, propertyDataEncloingOperand, out DataItem enclosingOperandItem))
            {
                InteractionOperand enclosingInteraction = CreateInteractionOperand(enclosingOperandItem);
                if (IsNotNullNodeElement(enclosingInteraction))
                {
                    interaction.setEnclosingOperand(enclosingInteraction);
                }

            }

            // Each general ordering id is resolved and built in full; as with the other lists,
            // unresolved ids are skipped without an error.
            if (dataItem.TryGetDataProperty("generalOrdering", out DataProperty generalOrdering))
            {
                foreach (var item in generalOrdering.Value.ToListBySplit(";").ToList())
                {
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, item, out DataItem generalOrderingItem))
                    {
                        GeneralOrdering covered = CreateGeneralOrdering(generalOrderingItem);
                        if (IsNotNullNodeElement(covered))
                        {
                            interaction.addGeneralOrdering(covered);
                        }
                    }
                }
            }
            return interaction;
        }
        /// <summary>
        /// Wraps an interaction so that it can stand in the fragment tree: Tag first holds the
        /// built interaction and is replaced by the value from TryGetRealDataAndType when that call
        /// succeeds.
        /// </summary>
        private GARVELIO.MelveRel.UMLSyntax.TempClass.TEMPInteractionForInteractionFragment
            CreateTempInteractionForInteractionFragment(DataItem dataItem, bool isSimple = false)
        {
            TEMPInteractionForInteractionFragment tempInteraction = new();
            tempInteraction.Tag = CreateInteraction(dataItem, isSimple);
            if (TryGetRealDataAndType(tempInteraction.Tag, out object realData))
                tempInteraction.Tag = realData;
            // DataType records the runtime type name of whatever Tag ends up holding, and is null
            // when Tag is null.
            tempInteraction.DataType = tempInteraction.Tag?.GetType().Name;
            return tempInteraction;
        }
        /// <summary>
        /// Builds an operand; the guard is attached before the isSimple check, so even the simple
        /// form carries its guard constraint.
        /// </summary>
        private InteractionOperand CreateInteractionOperand(DataItem dataItem, bool isSimple = false)
        {
            InteractionOperand interactionOperand = new();
            SetBaseAttribute(interactionOperand, dataItem);



            // The guard is one id, and its constraint is built with the default isSimple of false.
            if (dataItem.TryGetDataProperty("guard", out DataProperty guard) &&
                DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, guard.Value, out DataItem guardItem))
            {
                InteractionConstraint guard_ = CreateInteractionConstraint(guardItem);
                if (IsNotNullNodeElement(guard_))
                {
                    interactionOperand.setGuard(guard_);
                }
            }


            if (isSimple)
                AddSimpleCreateData(dataItem.Id);
            if (isSimple)
                return interactionOperand;

            if (DecideIsFullCreatedData(dataItem.Id))
                return interactionOperand;

            FillChildItemsForInteractionFragment(interactionOperand, dataItem);

            // Only owned children whose schema derives from InteractionFragment become fragments
            // of the operand; each one is sent back through CreateInteractionFragment, so nested
            // fragments are built recursively.
            if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, dataItem.Id, out var list))
            {
                foreach (var item in list)
                {
                    if (item.SchemaId.IsGeneralizationFrom("InteractionFragment".ToSchemaId(), false))
                    {
                        InteractionFragment ownedElement = CreateInteractionFragment(item);
                        if (IsNotNullNodeElement(ownedElement))
                        {
                            interactionOperand.addFragment(ownedElement);
                        }
                    }
                }
            }

            return interactionOperand;
        }
        /// <summary>
        /// Builds an interaction constraint. SimpleChildItemsForConstraint runs before the isSimple
        /// check, so its data is present on both paths, while the full constraint children and the
        /// maxint and minint bounds are added only on the full path.
        /// </summary>
        private InteractionConstraint CreateInteractionConstraint(DataItem dataItem, bool isSimple = false)
        {
            InteractionConstraint interactionConstraint = new();
            SetBaseAttribute(interactionConstraint, dataItem);

            SimpleChildItemsForConstraint(interactionConstraint, dataItem);

            if (isSimple)
                AddSimpleCreateData(dataItem.Id);
            if (isSimple)
                return interactionConstraint;

            if (DecideIsFullCreatedData(dataItem.Id))
                return interactionConstraint;

            FillChildItemsForConstraint(interactionConstraint, dataItem);
            // Each bound is a single id whose value specification is built in full; a missing or
            // unresolved bound leaves that end unset, and the other bound is still read.
            if (dataItem.TryGetDataProperty("maxint", out DataProperty maxint) &&
               DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, maxint.Value, out DataItem dataItemmaxint))
            {
                ValueSpecification maxint_ = CreateValueSpecification(dataItemmaxint, false);
                if (IsNotNullNodeElement(maxint_))
                {
                    interactionConstraint.setMaxint(maxint_);
                }
            }
            if (dataItem.TryGetDataProperty("minint", out DataProperty minint) &&
                DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, minint.Value, out DataItem minintItem))
            {
                ValueSpecification minint_ = CreateValueSpecification(minintItem, false);
                if (IsNotNullNodeElement(minint_))
                {
                    interactionConstraint.setMinint(minint_);
                }
            }

            return interactionConstraint;
        }
        /// <summary>
        /// Builds an interaction use, or passes the item on to CreatePartDecomposition when its
        /// schema derives from PartDecomposition.
        /// </summary>
        private GARVELIO.MelveRel.UMLSyntax.Interactions.InteractionUse CreateInteractionUse(DataItem dataItem, bool isSimple = false)
        {
            if (dataItem.SchemaId.IsGeneralizationFrom("PartDecomposition".ToSchemaId(), false))
                return CreatePartDecomposition(dataItem, isSimple);

            GARVELIO.MelveRel.UMLSyntax.Interactions.InteractionUse interactionUse = new();
            SetBaseAttribute(interactionUse, dataItem);

            if (isSimple)
                AddSimpleCreateData(dataItem.Id);
            if (isSimple)
                return interactionUse;

            if (DecideIsFullCreatedData(dataItem.Id))
                return interactionUse;

            // Only the interaction-use children are filled here; this method reads no extra
            // properties itself.
            FillChildItemsForInteractionUse(interactionUse, dataItem);

            return interactionUse;

        }
    }
}
