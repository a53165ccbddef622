/*
 * Turns stored data items of the current work into UML syntax nodes for behavioral and structural
 * features, events, triggers and behaviors. Each Create method builds a node and sets its base
 * attributes, then stops or fills it: it stops in simple mode, where the id is recorded through
 * AddSimpleCreateData, or when DecideIsFullCreatedData accepts the id, and otherwise it calls a
 * FillChildItemsFor method. Each fill first calls the fill for the more general element kind and
 * then reads named properties. A property holding an id is resolved with
 * DataExtends.TryGetDataItem against SingleApp.Instance().CurrentWork and handed to another Create
 * method, and owned children are found by owner id. Missing, unparsable or unresolved values leave
 * the node's setting untouched, and a built node is attached only when IsNotNullNodeElement
 * accepts it.
 */
using System;
using System.Linq;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Extend;
using Classification = GARVELIO.MelveRel.UMLSyntax.Classification;
using CommonBehavior = GARVELIO.MelveRel.UMLSyntax.CommonBehavior;

namespace GARVELIO.MelveRel.DataInteraction.SyntaxCreation;

public partial class SyntaxCreationService
{
    /// <summary>
    /// Fills a behavioral feature after the shared feature fill. It reads concurrency and
    /// abstractness from parsed text, methods from a ';'-separated list of ids, owned parameters
    /// and parameter sets from child items, and one raised exception type.
    /// </summary>
    private void FillChildItemsForBehavioralFeature(Classification.BehavioralFeature feature, DataItem dataItem)
    {
        this.FillChildItemsForFeature((Classification.Feature)feature, dataItem);

        Classification.BehavioralFeature node = feature;

        DataProperty? dataProperty;

        // This Enum.TryParse overload is case-sensitive and also accepts numeric text, so a name
        // whose case differs from the CallConcurrencyKind member is skipped and the node keeps its
        // current concurrency.
        if (dataItem.TryGetDataProperty("concurrency", out dataProperty) &&
            Enum.TryParse<CommonBehavior.CallConcurrencyKind>(dataProperty.Value, out CommonBehavior.CallConcurrencyKind concurrency))
        {
            node.setConcurrency(concurrency);
        }

        if (dataItem.TryGetDataProperty("isAbstract", out dataProperty) &&
            bool.TryParse(dataProperty.Value, out bool isAbstract))
        {
            node.setIsAbstract(isAbstract);
        }

        if (dataItem.TryGetDataProperty("method", out dataProperty))
        {
            // For a value like "a;b" each id is looked up on its own. An id not found in the
            // current work is skipped without ending the loop, and each found behavior is built in
            // full, not in simple mode, before it is added.
            foreach (String methodID in dataProperty.Value.ToListBySplit(';'))
            {
                if(DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, methodID, out var method))
                {
                    var method1 = this.CreateBehavior(method, false);
                    if(IsNotNullNodeElement(method1))
                        node.addMethod(method1!);
                }
            }
        }

        // Children are the items whose owner is this item's id. The two schema tests are separate
        // ifs, so a child whose schema generalizes from both Parameter and ParameterSet is added
        // under both.
        if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, ((DataProperty)dataItem).Id, out var childDataItems))
        {
            foreach (DataItem childDataItem in childDataItems)
            {
                if (childDataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Parameter")))
                {
                    var parameter = this.CreateParameter(childDataItem, false);
                    if(IsNotNullNodeElement(parameter))
                        node.addOwnedParameter(parameter!);
                }
                if (childDataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ParameterSet")))
                {
                    var ret = this.CreateParameterSet(childDataItem, false);
                    if(IsNotNullNodeElement(ret))
                        node.addOwnedParameterSet(ret!);
                }
            }
        }

        // Only one raised exception is read, because the whole property value is treated as a
        // single id and is not split like the method list.
        if (dataItem.TryGetDataProperty("raisedException", out dataProperty) &&
            DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataProperty.Value, out var dataItem2))
        {
            var raisedException = this.CreateType(dataItem2, false);
            if(IsNotNullNodeElement(raisedException))
                node.setRaisedException(raisedException!);
        }
    }

    /// <summary>
    /// Fills a structural feature after the shared feature fill: the read-only flag, the type, and
    /// the lower and upper bounds, each read both as a plain integer and as a referenced value
    /// specification.
    /// </summary>
    private void FillChildItemsForStructuralFeature(Classification.StructuralFeature feature, DataItem dataItem)
    {
        this.FillChildItemsForFeature((Classification.Feature)feature, dataItem);

        Classification.StructuralFeature node = feature;

        DataProperty? dataProperty;

        if (dataItem.TryGetDataProperty("isReadOnly", out dataProperty) &&
            bool.TryParse(dataProperty.Value, out bool isReadOnly))
        {
            node.setIsReadOnly(isReadOnly);
        }

        if (dataItem.TryGetDataProperty("type", out dataProperty) &&
            DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataProperty.Value, out var dataItem2))
        {
            // The type is built in simple mode, so only its base attributes are set and its id is
            // recorded as simple; its own children are not filled from here.
            var type = this.CreateType(dataItem2, true);
            if(IsNotNullNodeElement(type))
                node.setType(type!);
        }

        // When both lower and lowerValue are present, setLower runs first and setLowerValue
        // second, so what the node keeps depends on those two setters.
        if (dataItem.TryGetDataProperty("lower", out dataProperty) &&
            int.TryParse(dataProperty.Value, out int lower))
        {
            node.setLower(lower);
        }

        if (dataItem.TryGetDataProperty("lowerValue", out dataProperty) &&
            DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataProperty.Value, out var dataItem3))
        {
            var lowerValue = this.CreateValueSpecification(dataItem3, false);
            if(IsNotNullNodeElement(lowerValue))
                node.setLowerValue(lowerValue!);
        }

        // int.TryParse rejects text such as "*" or an empty value, so such an upper bound sets
        // nothing through setUpper; in this method only the upperValue item can then supply it.
        if (dataItem.TryGetDataProperty("upper", out dataProperty) &&
            int.TryParse(dataProperty.Value, out int upper))
        {
            node.setUpper(upper);
        }

        if (dataItem.TryGetDataProperty("upperValue", out dataProperty) &&
            DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataProperty.Value, out var dataItem4))
        {
            var upperValue = this.CreateValueSpecification(dataItem4, false);
            if(IsNotNullNodeElement(upperValue))
                node.setUpperValue(upperValue!);
        }
    }

    /// <summary>
    /// Builds the fallback event kind. It has no properties of its own, so a full build only runs
    /// the shared event fill.
    /// </summary>
    private CommonBehavior.AnyReceiveEvent CreateAnyReceiveEvent(DataItem dataItem, bool isSimple = false)
    {
        CommonBehavior.AnyReceiveEvent node = new CommonBehavior.AnyReceiveEvent();

        this.SetBaseAttribute(node, dataItem);

        // The two isSimple checks come in a row: the first records the id and the second returns,
        // so in simple mode DecideIsFullCreatedData is never consulted.
        if (isSimple)
        {
            this.AddSimpleCreateData(((DataProperty)dataItem).Id);
        }

        if (isSimple)
        {
            return node;
        }

        // For an id that DecideIsFullCreatedData accepts, the caller gets a new instance that
        // carries only base attributes. Only ids it rejects go through the fill steps.
        if (this.DecideIsFullCreatedData(((DataProperty)dataItem).Id))
        {
            return node;
        }

        this.FillChildItemsForEvent(node, dataItem);

        return node;
    }

    /// <summary>
    /// Picks the behavior builder by testing Activity, StateMachine, Interaction and TestCase in
    /// that order, so a schema that generalizes from more than one of them takes the first match.
    /// Any other schema goes to CreateOpaqueBehavior, which splits off FunctionBehavior itself.
    /// </summary>
    private CommonBehavior.Behavior? CreateBehavior(DataItem dataItem, bool isSimple = false)
    {
        if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Activity")))
        {
            return this.CreateActivity(dataItem, isSimple);
        }
        if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("StateMachine")))
        {
            return this.CreateStateMachine(dataItem, isSimple);
        }
        if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Interaction")))
        {
            return this.CreateInteraction(dataItem, isSimple);
        }
        if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("TestCase")))
        {
            // A TestCase is built as the kind its actual stereotype names: the Activity and
            // StateMachine stereotype ids pick those builders, and any other stereotype becomes an
            // Interaction. If the lookup fails this method returns null directly; callers in this
            // file pass the result through IsNotNullNodeElement.
            if (CustomizationExtend.TryGetActualMetaClassAndStereotype(SingleApp.Instance().CurrentWork, ((DataProperty)dataItem).Id, out var metaclass, out var schemaId, out var dataId))
            {
                if (schemaId == CustomizationExtend.ToStereotypeId("Activity"))
                    return this.CreateActivity(dataItem, isSimple);
                if (schemaId == CustomizationExtend.ToStereotypeId("StateMachine"))
                    return this.CreateStateMachine(dataItem, isSimple);

                return this.CreateInteraction(dataItem, isSimple);
            }
            return null;
        }

        return this.CreateOpaqueBehavior(dataItem, isSimple);
    }

    /// <summary>
    /// Builds a call event. A full build adds the event fill and then the referenced operation,
    /// which is built in full.
    /// </summary>
    private CommonBehavior.CallEvent CreateCallEvent(DataItem dataItem, bool isSimple = false)
    {
        CommonBehavior.CallEvent node = new CommonBehavior.CallEvent();

        this.SetBaseAttribute(node, dataItem);

        if (isSimple)
        {
            this.AddSimpleCreateData(((DataProperty)dataItem).Id);
        }

        if (isSimple)
        {
            return node;
        }

        if (this.DecideIsFullCreatedData(((DataProperty)dataItem).Id))
        {
            return node;
        }

        this.FillChildItemsForEvent(node, dataItem);

        DataProperty? dataProperty;

        // The operation id is read as one value. If it does not resolve, the event is left without
        // an operation.
        if (dataItem.TryGetDataProperty("operation", out dataProperty) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataProperty.Value, out var dataItem2))
        {
            var operation = this.CreateOperation(dataItem2, false);
            if (IsNotNullNodeElement(operation))
                node.operation = operation;
        }

        return node;
    }

    /// <summary>
    /// Builds a change event. A full build adds the event fill and the change expression, a value
    /// specification item referenced by id.
    /// </summary>
    private CommonBehavior.ChangeEvent CreateChangeEvent(DataItem dataItem, bool isSimple = false)
    {
        CommonBehavior.ChangeEvent node = new CommonBehavior.ChangeEvent();

        this.SetBaseAttribute(node, dataItem);

        if (isSimple)
        {
            this.AddSimpleCreateData(((DataProperty)dataItem).Id);
        }

        if (isSimple)
        {
            return node;
        }

        if (this.DecideIsFullCreatedData(((DataProperty)dataItem).Id))
        {
            return node;
        }

        this.FillChildItemsForEvent(node, dataItem);

        DataProperty? dataProperty;

        if (dataItem.TryGetDataProperty("changeExpression", out dataProperty) &&
            DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataProperty.Value, out var dataItem2))
        {
            var valueSpecification = this.CreateValueSpecification(dataItem2, false);
            if (IsNotNullNodeElement(valueSpecification))
                node.changeExpression = valueSpecification;
        }

        return node;
    }

    /// <summary>
    /// Any schema that matches none of the four kinds becomes an AnyReceiveEvent, so this never
    /// returns null.
    /// </summary>
    private CommonBehavior.Event? CreateEvent(DataItem dataItem, bool isSimple = false)
    {
        // The schema tests run CallEvent, SignalEvent, TimeEvent, then ChangeEvent, and the first
        // generalization that matches picks the builder.
        if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("CallEvent")))
        {
            return this.CreateCallEvent(dataItem, isSimple);
        }
        if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("SignalEvent")))
        {
            return this.CreateSignalEvent(dataItem, isSimple);
        }
        if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("TimeEvent")))
        {
            return this.CreateTimeEvent(dataItem, isSimple);
        }
        if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ChangeEvent")))
        {
            return this.CreateChangeEvent(dataItem, isSimple);
        }
        return this.CreateAnyReceiveEvent(dataItem, isSimple);
    }

    /// <summary>
    /// Builds a function behavior using the opaque behavior fill: body, language and everything a
    /// behavior and class carry. CreateOpaqueBehavior routes FunctionBehavior schemas here.
    /// </summary>
    private CommonBehavior.FunctionBehavior CreateFunctionBehavior(DataItem dataItem, bool isSimple = false)
    {
        CommonBehavior.FunctionBehavior node = new CommonBehavior.FunctionBehavior();

        this.SetBaseAttribute(node, dataItem);

        if (isSimple)
        {
            this.AddSimpleCreateData(((DataProperty)dataItem).Id);
        }

        if (isSimple)
        {
            return node;
        }

        if (this.DecideIsFullCreatedData(((DataProperty)dataItem).Id))
        {
            return node;
        }

        this.FillChildItemsForOpaqueBehavior(node, dataItem);

        return node;
    }

    /// <summary>
    /// Builds a signal event. A full build adds the event fill and then the referenced signal,
    /// which is built in full.
    /// </summary>
    private CommonBehavior.SignalEvent CreateSignalEvent(DataItem dataItem, bool isSimple = false)
    {
        CommonBehavior.SignalEvent node = new CommonBehavior.SignalEvent();

        this.SetBaseAttribute(node, dataItem);

        if (isSimple)
        {
            this.AddSimpleCreateData(((DataProperty)dataItem).Id);
        }

        if (isSimple)
        {
            return node;
        }

        if (this.DecideIsFullCreatedData(((DataProperty)dataItem).Id))
        {
            return node;
        }

        this.FillChildItemsForEvent(node, dataItem);

        DataProperty? dataProperty;

        if (dataItem.TryGetDataProperty("signal", out dataProperty) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataProperty.Value, out var dataItem2))
        {
            var signal = this.CreateSignal(dataItem2, false);
            if (IsNotNullNodeElement(signal))
                node.setSignal(signal);
        }

        return node;
    }

    /// <summary>
    /// Builds a time event. A full build adds the event fill, the relative flag and the referenced
    /// time expression used as when.
    /// </summary>
    private CommonBehavior.TimeEvent CreateTimeEvent(DataItem dataItem, bool isSimple = false)
    {
        CommonBehavior.TimeEvent node = new CommonBehavior.TimeEvent();

        this.SetBaseAttribute(node, dataItem);

        if (isSimple)
        {
            this.AddSimpleCreateData(((DataProperty)dataItem).Id);
        }

        if (isSimple)
        {
            return node;
        }

        if (this.DecideIsFullCreatedData(((DataProperty)dataItem).Id))
        {
            return node;
        }

        this.FillChildItemsForEvent(node, dataItem);

        DataProperty? dataProperty;

        // Unlike the bool.TryParse used elsewhere, this is an exact, case-sensitive match. "true"
        // sets isRelative, while "True", "1" or an empty value set it to false instead of leaving
        // it unchanged.
        if (dataItem.TryGetDataProperty("isRelative", out dataProperty))
        {
            if (dataProperty.Value == "true")
            {
                node.isRelative = true;
            }
            else
            {
                node.isRelative = false;
            }
        }

        if (dataItem.TryGetDataProperty("when", out dataProperty) &&
            DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataProperty.Value, out var dataItem2))
        {
            var timeExpression = this.CreateTimeExpression(dataItem2, false);
            if (IsNotNullNodeElement(timeExpression))
                node.when = timeExpression;
        }

        return node;
    }

    /// <summary>
    /// The FunctionBehavior test runs before the generic node is made, so a function behavior
    /// schema never gets a plain OpaqueBehavior instance from here.
    /// </summary>
    private CommonBehavior.OpaqueBehavior CreateOpaqueBehavior(DataItem dataItem, bool isSimple = false)
    {
        if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("FunctionBehavior")))
        {
            return this.CreateFunctionBehavior(dataItem, isSimple);
        }

        CommonBehavior.OpaqueBehavior node = new CommonBehavior.OpaqueBehavior();

        this.SetBaseAttribute(node, dataItem);

        if (isSimple)
        {
            this.AddSimpleCreateData(((DataProperty)dataItem).Id);
        }

        if (isSimple)
        {
            return node;
        }

        if (this.DecideIsFullCreatedData(((DataProperty)dataItem).Id))
        {
            return node;
        }

        this.FillChildItemsForOpaqueBehavior(node, dataItem);

        return node;
    }

    /// <summary>
    /// A trigger gets only the named-element fill plus its event. The event is built through
    /// CreateEvent, so an event schema matching none of the listed kinds still yields an
    /// AnyReceiveEvent.
    /// </summary>
    private CommonBehavior.Trigger CreateTrigger(DataItem dataItem, bool isSimple = false)
    {
        CommonBehavior.Trigger node = new CommonBehavior.Trigger();

        this.SetBaseAttribute(node, dataItem);

        if (isSimple)
        {
            this.AddSimpleCreateData(((DataProperty)dataItem).Id);
        }

        if (isSimple)
        {
            return node;
        }

        if (this.DecideIsFullCreatedData(((DataProperty)dataItem).Id))
        {
            return node;
        }

        this.FillChildItemsForNamedElement(node, dataItem);

        DataProperty? dataProperty;

        if (dataItem.TryGetDataProperty("event", out dataProperty) &&
            DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataProperty.Value, out var dataItem2))
        {
            var eventModel = this.CreateEvent(dataItem2, false);
            if (IsNotNullNodeElement(eventModel))
                node.eventModel = eventModel;
        }

        return node;
    }

    /// <summary>
    /// Fills what every behavior carries on top of the class fill. That covers the context from its
    /// owner, reentrancy, owned parameters and parameter sets, the specification, pre- and
    /// postconditions, and a redefined behavior.
    /// </summary>
    private void FillChildItemsForBehavior(CommonBehavior.Behavior node, DataItem dataItem)
    {
        this.FillChildItemsForClass(node, dataItem);

        DataItem? dataItem2;
        DataProperty? dataProperty;

        // The context comes from the owning item, not from a property, and only when the owner's
        // schema generalizes from BehavioredClassifier. It is built in simple mode, so the owner's
        // children are not filled from here.
        if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, ((DataProperty)dataItem).OwnerId, out dataItem2) &&
            dataItem2.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("BehavioredClassifier")))
        {
            var behavioredClassifier = this.CreateBehavioredClassifier(dataItem2, true);
            if (IsNotNullNodeElement(behavioredClassifier))
                node.setContext(behavioredClassifier);
        }

        if (dataItem.TryGetDataProperty("isReentrant", out dataProperty) &&
            bool.TryParse(dataProperty.Value, out bool isReentrant))
        {
            node.isReentrant = isReentrant;
        }

        if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, ((DataProperty)dataItem).Id, out var childDataItems))
        {
            foreach (DataItem childDataItem in childDataItems)
            {
                if (childDataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Parameter")))
                {
                    var parameter = this.CreateParameter(childDataItem, false);
                    if(IsNotNullNodeElement(parameter))
                        node.addOwnedParameter(parameter!);
                }
                if (childDataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ParameterSet")))
                {
                    var ret = this.CreateParameterSet(childDataItem, false);
                    if(IsNotNullNodeElement(ret))
                        node.addOwnedParameterSet(ret!);
                }
            }
        }

        if (dataItem.TryGetDataProperty("specification", out dataProperty) &&
            DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataProperty.Value, out var dataItem3))
        {
            // The specification is a single id that is built through CreateBehavioralFeature in
            // full, and it is attached only if that result passes IsNotNullNodeElement.
            var specification = this.CreateBehavioralFeature(dataItem3, false);
            if(IsNotNullNodeElement(specification))
                node.setSpecification(specification!);
        }

        // Conditions are ';'-separated constraint ids. Unresolved ids are skipped and the rest are
        // added in list order, which holds for preconditions below as well.
        if (dataItem.TryGetDataProperty("postCondition", out dataProperty))
        {
            foreach (String postConditionID in dataProperty.Value.ToListBySplit(";").ToList())
            {
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, postConditionID, out var postCondition))
                {
                    var postCondition1 = this.CreateConstraint(postCondition, false);
                    if(IsNotNullNodeElement(postCondition1))
                        node.addPostcondition(postCondition1!);
                }
            }
        }

        if (dataItem.TryGetDataProperty("preCondition", out dataProperty))
        {
            foreach (String preConditionID in dataProperty.Value.ToListBySplit(";").ToList())
            {
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, preConditionID, out var preCondition))
                {
                    var preCondition1 = this.CreateConstraint(preCondition, false);
                    if(IsNotNullNodeElement(preCondition1))
                        node.addPrecondition(preCondition1!);
                }
            }
        }

        // The redefined behavior goes through CreateBehavior, so it can be any behavior kind. It
        // can come back null for a TestCase without a resolved stereotype, and
        // IsNotNullNodeElement then keeps it off the node.
        if (dataItem.TryGetDataProperty("redefinedBehavior", out dataProperty) &&
            DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, dataProperty.Value, out var dataItem4))
        {
            var redefinedBehavior = this.CreateBehavior(dataItem4, false);
            if(IsNotNullNodeElement(redefinedBehavior))
                node.setRedefinedBehavior(redefinedBehavior!);
        }
    }

    /// <summary>
    /// Events carry nothing beyond a packageable element, so this only forwards to that fill. The
    /// concrete event builders add their own properties after calling it.
    /// </summary>
    private void FillChildItemsForEvent(CommonBehavior.Event node, DataItem dataItem)
    {
        this.FillChildItemsForPackageableElement(node, dataItem);
    }

    /// <summary>
    /// Runs the full behavior fill first and then adds one body and one language from the item's
    /// properties.
    /// </summary>
    private void FillChildItemsForOpaqueBehavior(CommonBehavior.OpaqueBehavior opaque, DataItem dataItem)
    {
        this.FillChildItemsForBehavior(opaque, dataItem);

        DataProperty? dataProperty;

        if (dataItem.TryGetDataProperty("body", out dataProperty))
        {
            // The body text is added as stored when the property exists, with no parsing and no
            // check for an empty value.
            opaque.addBody(dataProperty.Value);
        }

        if (dataItem.TryGetDataProperty("language", out dataProperty))
        {
            // Each occurrence of "SESL" in the stored language text is replaced with "English"
            // before the language is added, and other text passes through unchanged.
            String strType = dataProperty.Value.Replace("SESL", "English");
            opaque.addLanguage(strType);
        }
    }
}
