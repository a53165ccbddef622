/*
 * Turns stored data items into UML action and activity-node objects by choosing a concrete builder
 * from each item's schema generalization, then filling attributes and references through layered
 * FillChildItemsFor… helpers. Every Create method calls SetBaseAttribute first; when isSimple is
 * set it records the id with AddSimpleCreateData and returns the bare node. Otherwise it returns
 * early when DecideIsFullCreatedData reports true for the id, and only then fills children.
 * Referenced elements are stored as id strings in properties and looked up in
 * SingleApp.Instance().CurrentWork. Each fill helper calls the helper for its parent type first,
 * so inherited parts are set before subtype-specific ones.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataCreation;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.UMLSyntax;
using GARVELIO.MelveRel.UMLSyntax.Activities;
using GARVELIO.MelveRel.UMLSyntax.Actions;
using GARVELIO.MelveRel.UMLSyntax.Classification;
using GARVELIO.MelveRel.UMLSyntax.TempClass;
using GARVELIO.MelveRel.UMLSyntax.Values;
using Actions = GARVELIO.MelveRel.UMLSyntax.Actions;

namespace GARVELIO.MelveRel.DataInteraction.SyntaxCreation;

public partial class SyntaxCreationService
{
    /// <summary>
    /// Picks the concrete structural-feature action from the schema: read and clear are tested in
    /// that order, and any other schema, including one matching neither, is built as a write
    /// action.
    /// </summary>
    private Actions.StructuralFeatureAction CreateStructuralFeatureAction(
        DataItem dataItem, bool isSimple = default)
    {
        if (dataItem.SchemaId.IsGeneralizationFrom("ReadStructuralFeatureAction".ToSchemaId()))
            return CreateReadStructuralFeatureAction(dataItem, isSimple);
        if (dataItem.SchemaId.IsGeneralizationFrom("ClearStructuralFeatureAction".ToSchemaId()))
            return CreateClearStructuralFeatureAction(dataItem, isSimple);
        return CreateWriteStructuralFeatureAction(dataItem, isSimple);
    }

    /// <summary>
    /// The four specialised kinds are tested in a fixed order and the first match wins, so a schema
    /// generalizing from several of them goes to the earliest. Only a schema matching none of them
    /// reaches the generic node built below.
    /// </summary>
    private Actions.StructuredActivityNode CreateStructuredActivityNode(
        DataItem dataItem, bool isSimple = default)
    {
        if (dataItem.SchemaId
            .IsGeneralizationFrom("ConditionalNode".ToSchemaId()))
            return CreateConditionalNode(dataItem, isSimple);

        if (dataItem.SchemaId.IsGeneralizationFrom(
                "LoopNode".ToSchemaId()))
            return CreateLoopNode(dataItem, isSimple);

        if (dataItem.SchemaId.IsGeneralizationFrom(
                "SequenceNode".ToSchemaId()))
            return CreateSequenceNode(dataItem, isSimple);

        if (dataItem.SchemaId.IsGeneralizationFrom(
                "ExpansionRegion".ToSchemaId()))
            return CreateExpansionRegion(dataItem, isSimple);

        var node = new Actions.StructuredActivityNode();
        SetBaseAttribute(node, dataItem);
        // The simple marker is recorded before returning, so the id is tracked even though no
        // children are filled.
        if (isSimple) AddSimpleCreateData(dataItem.Id);

        if (isSimple) return node;
        // When DecideIsFullCreatedData reports true for this id, the node keeps only its base
        // attributes and no children are added.
        if (DecideIsFullCreatedData(dataItem.Id)) return node;

        FillChildItemsForStructuredActivityNode(node, dataItem);

        return node;
    }

    /// <summary>
    /// Wraps whichever structured node the schema selects in a temporary activity-group holder,
    /// keeping the built object in Tag and its runtime type name in DataType.
    /// </summary>
    private TEMPStructuredActivityNodeForActivityGroup CreateTempStructuredActivityNodeForActivityGroup(
        DataItem dataItem, bool isSimple = default)
    {
        TEMPStructuredActivityNodeForActivityGroup node = new();
        if (dataItem.SchemaId
            .IsGeneralizationFrom("ConditionalNode".ToSchemaId()))
            node.Tag = CreateConditionalNode(dataItem, isSimple);
        else if (dataItem.SchemaId.IsGeneralizationFrom(
                     "LoopNode".ToSchemaId()))
            node.Tag = CreateLoopNode(dataItem, isSimple);
        else if (dataItem.SchemaId.IsGeneralizationFrom(
                     "SequenceNode".ToSchemaId()))
            node.Tag = CreateSequenceNode(dataItem, isSimple);
        else if (dataItem.SchemaId.IsGeneralizationFrom(
                     "ExpansionRegion".ToSchemaId()))
            node.Tag = CreateExpansionRegion(dataItem, isSimple);
        else
            node.Tag = CreateStructuredActivityNode(dataItem, isSimple);

        // When TryGetRealDataAndType succeeds, Tag is replaced by the value it returns, so
        // DataType describes that value rather than the node first built.
        if (TryGetRealDataAndType(node.Tag, out var tag)) node.Tag = tag;
        // DataType is null when Tag is null, because of the null-conditional access.
        node.DataType = node.Tag?.GetType().Name;
        return node;
    }

    /// <summary>
    /// Builds a test-identity action whose two compared inputs and boolean output are each resolved
    /// from a single id property.
    /// </summary>
    private Actions.TestIdentityAction CreateTestIdentityAction(
        DataItem dataItem, bool isSimple = default)
    {
        Actions.TestIdentityAction node = new();
        SetBaseAttribute(node, dataItem);
        if (isSimple) AddSimpleCreateData(dataItem.Id);

        if (isSimple) return node;
        if (DecideIsFullCreatedData(dataItem.Id)) return node;

        FillChildItemsForAction(node, dataItem);

        // Each pin is set only when the property exists, its id resolves in the current work, and
        // the created pin passes IsNotNullNodeElement; a failure at any step leaves that slot
        // unset without an error.
        if (dataItem.TryGetDataProperty("first", out var firstProperty)
            && SingleApp.Instance().CurrentWork.TryGetDataItem(firstProperty.Value, out var first))
        {
            var childNode = CreateInputPin(first);
            if (IsNotNullNodeElement(childNode)) node.setFirst(childNode);
        }

        if (dataItem.TryGetDataProperty("second", out var secondProperty)
            && SingleApp.Instance().CurrentWork.TryGetDataItem(secondProperty.Value, out var second))
        {
            var childNode = CreateInputPin(second);
            if (IsNotNullNodeElement(childNode)) node.setSecond(childNode);
        }

        if (dataItem.TryGetDataProperty("result", out var resultProperty)
            && SingleApp.Instance().CurrentWork.TryGetDataItem(resultProperty.Value, out var result))
        {
            var childNode = CreateOutputPin(result);
            if (IsNotNullNodeElement(childNode)) node.setResult(childNode);
        }

        return node;
    }

    /// <summary>
    /// Builds an unmarshall action from an object input pin, any number of result output pins and
    /// the classifier to unpack.
    /// </summary>
    private Actions.UnmarshallAction CreateUnmarshallAction(
        DataItem dataItem, bool isSimple = default)
    {
        Actions.UnmarshallAction node = new();
        SetBaseAttribute(node, dataItem);
        if (isSimple) AddSimpleCreateData(dataItem.Id);

        if (isSimple) return node;
        if (DecideIsFullCreatedData(dataItem.Id)) return node;

        FillChildItemsForAction(node, dataItem);

        if (dataItem.TryGetDataProperty("object", out var objectProperty)
            && SingleApp.Instance().CurrentWork.TryGetDataItem(objectProperty.Value, out var @object))
        {
            var childNode = CreateInputPin(@object);
            if (IsNotNullNodeElement(childNode)) node.setObject(childNode);
        }

        // Results are read through TryGetPropertyDataByDataSpecification rather than a plain
        // property and may hold several ids separated by ';'. For example "p1;p2" gives two
        // lookups, and an id that does not resolve is skipped while the others are still added.
        if (TryGetPropertyDataByDataSpecification(dataItem, "result", out var resultIds))
            foreach (var resultId in resultIds.ToListBySplit(';'))
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(resultId, out var result))
                {
                    var childNode = CreateOutputPin(result);
                    if (IsNotNullNodeElement(childNode)) node.addResult(childNode);
                }

        if (dataItem.TryGetDataProperty("unmarshallType", out var unmarshallTypeProperty)
            && SingleApp.Instance().CurrentWork.TryGetDataItem(unmarshallTypeProperty.Value, out var unmarshallType))
        {
            var childNode = CreateClassifier(unmarshallType);
            if (IsNotNullNodeElement(childNode)) node.setUnmarshallType(childNode);
        }

        return node;
    }

    /// <summary>
    /// Builds a value pin as an input pin whose value specification comes from the "value"
    /// property.
    /// </summary>
    private Actions.ValuePin CreateValuePin(DataItem dataItem, bool isSimple = default)
    {
        Actions.ValuePin node = new();
        SetBaseAttribute(node, dataItem);
        if (isSimple) AddSimpleCreateData(dataItem.Id);

        if (isSimple) return node;
        if (DecideIsFullCreatedData(dataItem.Id)) return node;

        // Input-pin filling runs first, so pin, object-node and base data are present before the
        // value is attached.
        FillChildItemsForInputPin(node, dataItem);

        if (dataItem.TryGetDataProperty("value", out var valueProperty)
            && SingleApp.Instance().CurrentWork.TryGetDataItem(valueProperty.Value, out var value))
        {
            var childNode = CreateValueSpecification(value);
            if (IsNotNullNodeElement(childNode)) node.setValue(childNode);
        }

        return node;
    }

    /// <summary>
    /// Shared filler for every action kind: executable-node data, owned pins, context, reentrancy
    /// flag and local pre- and postconditions.
    /// </summary>
    private void FillChildItemsForAction(
        Actions.Action_ action, DataItem dataItem)
    {
        FillChildItemsForExecutableNode(action, dataItem);

        // Pins are split by schema: only those generalizing from InputPin become inputs, and every
        // other child under the Pin schema is built as an output pin.
        if (TryGetChildDataItems(dataItem, "Pin".ToSchemaId(), out var pinDataItems))
            foreach (var pinDataItem in pinDataItems)
                if (pinDataItem.SchemaId.IsGeneralizationFrom("InputPin".ToSchemaId()))
                {
                    var childNode = CreateInputPin(pinDataItem);
                    if (IsNotNullNodeElement(childNode)) action.input.Add(childNode);
                }
                else
                {
                    var childNode = CreateOutputPin(pinDataItem);
                    if (IsNotNullNodeElement(childNode)) action.output.Add(childNode);
                }

        if (dataItem.TryGetDataProperty("context", out var contextProperty)
            && SingleApp.Instance().CurrentWork.TryGetDataItem(contextProperty.Value, out var context))
        {
            var childNode = CreateClassifier(context);
            if (IsNotNullNodeElement(childNode)) action.setContext(childNode);
        }

        // The flag is applied only when the text parses as a bool ("true" or "false",
        // case-insensitive); missing or unparsable text leaves the action's current value
        // untouched.
        if (dataItem.TryGetDataProperty("isLocallyReentrant", out var isLocallyReentrantProperty)
            && bool.TryParse(isLocallyReentrantProperty.Value, out var isLocallyReentrant))
            action.setIsLocallyReentrant(isLocallyReentrant);

        // Postconditions are ';'-separated constraint ids; each resolved constraint is built in
        // simple mode, so only its base attributes are set here.
        if (dataItem.TryGetDataProperty("localPostcondition", out var localPostconditionProperty))
            foreach (var constraintId in localPostconditionProperty.Value.ToListBySplit(';'))
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(constraintId, out var constraint))
                {
                    var childNode = CreateConstraint(constraint, isSimple: true);
                    if (IsNotNullNodeElement(childNode)) action.addLocalPostcondition(childNode);
                }

        // Preconditions follow the same rule as postconditions: ids separated by ';', unresolved
        // ids skipped, and each constraint built in simple mode.
        if (dataItem.TryGetDataProperty("localPrecondition", out var localPreconditionProperty))
            foreach (var constraintId in localPreconditionProperty.Value.ToListBySplit(';'))
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(constraintId, out var constraint))
                {
                    var childNode = CreateConstraint(constraint, isSimple: true);
                    if (IsNotNullNodeElement(childNode)) action.addLocalPrecondition(childNode);
                }
    }

    /// <summary>
    /// Adds call-specific data on top of the invocation data: the synchronous flag and results
    /// taken from the item's owned children.
    /// </summary>
    private void FillChildItemsForCallAction(Actions.CallAction action, DataItem dataItem)
    {
        FillChildItemsForInvocationAction(action, dataItem);

        if (dataItem.TryGetDataProperty("isSynchronous", out var isSynchronousProperty)
            && bool.TryParse(isSynchronousProperty.Value, out var isSynchronous))
            action.setIsSynchronous(isSynchronous);

        // Results come from children found by owner id, and only those generalizing from OutputPin
        // are added; other owned children are ignored here.
        if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(
                dataItem.Id, out var childDataItems))
            foreach (var child in childDataItems)
                if (child.SchemaId.IsGeneralizationFrom("OutputPin".ToSchemaId()))
                {
                    var childNode = CreateOutputPin(child);
                    if (IsNotNullNodeElement(childNode)) action.addResult(childNode);
                }
    }

    /// <summary>
    /// Input pins add nothing beyond the shared pin data, so this only forwards to the pin filler.
    /// </summary>
    private void FillChildItemsForInputPin(Actions.InputPin inputPin, DataItem dataItem)
    {
        FillChildItemsForPin(inputPin, dataItem);
    }

    /// <summary>
    /// Fills pin data after the object-node data: the control flag when it parses as a bool, and
    /// the type built in simple mode from the "type" id.
    /// </summary>
    private void FillChildItemsForPin(Actions.Pin pin, DataItem dataItem)
    {
        FillChildItemsForObjectNode(pin, dataItem);

        if (dataItem.TryGetDataProperty("isControl", out var isControlProperty)
            && bool.TryParse(isControlProperty.Value, out var isControl))
            pin.setIsControl(isControl);

        if (dataItem.TryGetDataProperty("type", out var typeProperty)
            && SingleApp.Instance().CurrentWork.TryGetDataItem(typeProperty.Value, out var type))
        {
            var childNode = CreateType(type, isSimple: true);
            if (IsNotNullNodeElement(childNode)) pin.setType(childNode);
        }
    }

    /// <summary>
    /// Fills a structured node: action data, the owning activity, contained edges, nodes, pins and
    /// variables, and the isolation flag.
    /// </summary>
    private void FillChildItemsForStructuredActivityNode(
        Actions.StructuredActivityNode structure, DataItem dataItem)
    {
        FillChildItemsForAction(structure, dataItem);

        if (dataItem.TryGetDataProperty("activity", out var activityProperty)
            && SingleApp.Instance().CurrentWork.TryGetDataItem(activityProperty.Value, out var activity))
        {
            var childNode = CreateActivity(activity);
            if (IsNotNullNodeElement(childNode)) structure.setActivity(childNode);
        }

        // Children are found by owner id and tested with separate ifs, not else-if, so a child
        // whose schema generalizes from more than one listed type is created and added once for
        // each match.
        if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(
                dataItem.Id, out var childDataItems))
            foreach (var child in childDataItems)
            {
                if (child.SchemaId.IsGeneralizationFrom("ActivityEdge".ToSchemaId()))
                {
                    var childNode = CreateActivityEdge(child);
                    if (IsNotNullNodeElement(childNode)) structure.addEdge(childNode);
                }

                if (child.SchemaId.IsGeneralizationFrom("ActivityNode".ToSchemaId()))
                {
                    var childNode = CreateActivityNode(child);
                    if (IsNotNullNodeElement(childNode)) structure.addNode(childNode);
                }

                if (child.SchemaId.IsGeneralizationFrom("InputPin".ToSchemaId()))
                {
                    var childNode = CreateInputPin(child);
                    if (IsNotNullNodeElement(childNode)) structure.addStructuredNodeInput(childNode);
                }

                if (child.SchemaId.IsGeneralizationFrom("OutputPin".ToSchemaId()))
                {
                    var childNode = CreateOutputPin(child);
                    if (IsNotNullNodeElement(childNode)) structure.addStructuredNodeOutput(childNode);
                }

                if (child.SchemaId.IsGeneralizationFrom("Variable".ToSchemaId()))
                {
                    var childNode = CreateVariable(child);
                    if (IsNotNullNodeElement(childNode)) structure.addVariable(childNode);
                }
            }


        // The isolation flag is set only when the property parses as a bool; otherwise it keeps
        // its existing value.
        if (dataItem.TryGetDataProperty("mustIsolate", out var mustIsolateProperty)
            && bool.TryParse(mustIsolateProperty.Value, out var mustIsolate))
            structure.setMustIsolate(mustIsolate);
    }

    /// <summary>
    /// Adds the target object pin and the referenced structural feature on top of the common action
    /// data.
    /// </summary>
    private void FillChildItemsForStructuralFeatureAction(
        Actions.StructuralFeatureAction action, DataItem dataItem)
    {
        FillChildItemsForAction(action, dataItem);
        if (dataItem.TryGetDataProperty("object", out var objectProperty)
            && SingleApp.Instance().CurrentWork.TryGetDataItem(objectProperty.Value, out var @object))
        {
            var childNode = CreateInputPin(@object);
            if (IsNotNullNodeElement(childNode)) action.setObject(childNode);
        }

        if (dataItem.TryGetDataProperty("structuralFeature", out var structuralFeatureProperty)
            && SingleApp.Instance().CurrentWork.TryGetDataItem(structuralFeatureProperty.Value, out var structuralFeature))
        {
            var childNode = CreateStructuralFeature(structuralFeature);
            if (IsNotNullNodeElement(childNode)) action.setStructuralFeature(childNode);
        }
    }

    /// <summary>
    /// Write actions extend the structural-feature data with a result output pin and a value input
    /// pin, each resolved from one id.
    /// </summary>
    private void FillChildItemsForWriteStructuralFeatureAction(
        Actions.WriteStructuralFeatureAction write, DataItem dataItem)
    {
        FillChildItemsForStructuralFeatureAction(write, dataItem);
        if (dataItem.TryGetDataProperty("result", out var resultProperty)
            && SingleApp.Instance().CurrentWork.TryGetDataItem(resultProperty.Value, out var result))
        {
            var childNode = CreateOutputPin(result);
            if (IsNotNullNodeElement(childNode)) write.setResult(childNode);
        }

        if (dataItem.TryGetDataProperty("value", out var valueProperty)
            && SingleApp.Instance().CurrentWork.TryGetDataItem(valueProperty.Value, out var value))
        {
            var childNode = CreateInputPin(value);
            if (IsNotNullNodeElement(childNode)) write.setValue(childNode);
        }
    }

    /// <summary>
    /// Adds invocation arguments and the target port on top of the common action data.
    /// </summary>
    private void FillChildItemsForInvocationAction(
        Actions.InvocationAction action, DataItem dataItem)
    {
        FillChildItemsForAction(action, dataItem);

        // Arguments are ';'-separated ids read through TryGetPropertyDataByDataSpecification. Each
        // is built as an input pin in simple mode and added in the order its id appears.
        if (TryGetPropertyDataByDataSpecification(dataItem, "argument", out var argumentIds))
            foreach (var argumentId in argumentIds.ToListBySplit(';'))
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(argumentId, out var argument))
                {
                    var childNode = CreateInputPin(argument, isSimple: true);
                    if (IsNotNullNodeElement(childNode)) action.addArgument(childNode);
                }

        if (dataItem.TryGetDataProperty("onPort", out var onPortProperty)
            && SingleApp.Instance().CurrentWork.TryGetDataItem(onPortProperty.Value, out var onPort))
            action.setOnPort(CreatePort(onPort, isSimple: true));
    }

    /// <summary>
    /// Adds the value pin after the shared variable-action data.
    /// </summary>
    private void FillChildItemsForWriteVariableAction(
        Actions.WriteVariableAction action, DataItem dataItem)
    {
        FillChildItemsForVariableAction(action, dataItem);

        // The value is built as an input pin of its recorded kind.
        if (dataItem.TryGetDataProperty("value", out var valueProperty)
            && SingleApp.Instance().CurrentWork.TryGetDataItem(valueProperty.Value, out var value))
        {
            var childNode = CreateInputPin(value);
            if (IsNotNullNodeElement(childNode)) action.setValue(childNode);
        }
    }

    /// <summary>
    /// Write link actions add nothing beyond the link-action data, so this only forwards to
    /// FillChildItemsForLinkAction.
    /// </summary>
    private void FillChildItemsForWriteLinkAction(
        Actions.WriteLinkAction linkAction, DataItem dataItem)
    {
        FillChildItemsForLinkAction(linkAction, dataItem);
    }
}
