/*
 * Turns stored DataItem records from the current work into UML syntax objects for several action
 * types, clauses, expansion nodes and regions, and input pins. Each Create method makes a new
 * object and applies base attributes. It stops early when isSimple is true, after recording the id
 * through AddSimpleCreateData, or when DecideIsFullCreatedData reports true for the id. Otherwise
 * it runs a fill helper for the inherited part, then reads its own properties, each holding one id
 * or a ';'-separated id list, resolves each id in SingleApp.Instance().CurrentWork and passes it
 * to another Create method. Some references that would lead back to the caller are built with
 * isSimple true so the chain ends there, and subtype records are routed to a more specific builder
 * before any object is made.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using System;
using System.Linq;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.DataService;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataAccess;
using GARVELIO.MelveRel.UMLSyntax.Actions;
using GARVELIO.MelveRel.UMLSyntax.Activities;
using GARVELIO.MelveRel.UMLSyntax.Classification;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;
using GARVELIO.MelveRel.UMLSyntax.Interactions;
using GARVELIO.MelveRel.UMLSyntax.Packages;
using GARVELIO.MelveRel.UMLSyntax.StateMachines;
using GARVELIO.MelveRel.UMLSyntax.StructuredClassifiers;
using GARVELIO.MelveRel.UMLSyntax.UseCases;
using GARVELIO.MelveRel.UMLSyntax.Values;

namespace GARVELIO.MelveRel.DataInteraction.SyntaxCreation
{
    /// <summary>
    /// 创建定制类型的处理
    /// 返回类型为<see cref="GARVELIO.MelveRel.UMLSyntax.CommonStructure.Element"/>
    /// </summary>
    public partial class SyntaxCreationService
    {
        #region Custom class

        #region Actions

        /// <summary>
        /// Builds a CallOperationAction. With isSimple true, only the base attributes are
        /// set and the id is recorded as simple-created. Otherwise the operation and the target pin
        /// are resolved from the current work.
        /// </summary>
        private CallOperationAction CreateCallOperationAction(DataItem dataItem, bool isSimple = false)
        {
            var data = new CallOperationAction();
            // Base attributes are set through SetBaseAttribute before any early return, so they
            // are applied on both simple and full builds.
            SetBaseAttribute(data, dataItem);

            // The two isSimple checks run one after the other: the first records the id through
            // AddSimpleCreateData, the second returns. A simple build therefore carries base
            // attributes only and resolves no referenced items.
            if (isSimple)
            {
                AddSimpleCreateData(dataItem.Id);
            }

            if (isSimple)
            {
                return data;
            }

            // When DecideIsFullCreatedData reports true for this id, the object is returned with
            // base attributes only. None of its references are resolved again, and
            // FillChildItemsForCallAction is not run.
            if (DecideIsFullCreatedData(dataItem.Id))
            {
                return data;
            }

            // The call-action fill helper runs before the operation and target are read, so
            // whatever it adds is already in place when those two references are set.
            FillChildItemsForCallAction(data, dataItem);

            DataProperty? o;
            DataProperty? target;

            // Both steps must succeed for the operation to be set. A missing property, or an id
            // that is not found in the current work, leaves the operation unset without an error.
            // The operation itself is built fully, with isSimple false.
            if (ExtendMethodService.TryGetDataProperty(dataItem, ExchangeAttrConstant.operation, out o) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, o.Value, out var operationData))
            {
                var operation = CreateOperation(operationData, false);

                if (IsNotNullNodeElement(operation))
                {
                    data.setOperation(operation);
                }
            }

            if (ExtendMethodService.TryGetDataProperty(dataItem, ExchangeAttrConstant.target, out target) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, target.Value, out var targetData))
            {
                // The target goes through CreateInputPin, so a record whose schema is a ValuePin
                // or ActionInputPin yields that subtype. A plain input pin also gets its
                // SyncElement extension there.
                var targetElement = CreateInputPin(targetData, false);
                if (IsNotNullNodeElement(targetElement))
                {
                    data.setTarget(targetElement);
                }
            }

            // The object is returned even when neither property resolved, so callers always get an
            // object carrying at least its base attributes and whatever the fill step added.
            return data;
        }

        /// <summary>
        /// Builds a Clause. Unlike the action builders, it sets only the XMI id and the stereotype
        /// nodes instead of calling SetBaseAttribute. It then follows the same simple and
        /// already-built early returns before resolving body, outputs, decider, neighbouring
        /// clauses and tests.
        /// </summary>
        private Clause CreateClause(DataItem dataItem, bool isSimple = false)
        {
            var data = new Clause();
            data.setXmiId(dataItem.Id);
            SetStereotypeNodes(dataItem);

            if (isSimple)
            {
                AddSimpleCreateData(dataItem.Id);
            }

            if (isSimple)
            {
                return data;
            }

            if (DecideIsFullCreatedData(dataItem.Id))
            {
                return data;
            }

            // A clause is filled as a plain element, so only the properties read below give it its
            // structure.
            FillChildItemsForElement(data, dataItem);

            DataProperty? body;
            DataProperty? bodyOutput;
            DataProperty? decider;
            DataProperty? predecessorClause;
            DataProperty? successorClause;
            DataProperty? test;
            if (ExtendMethodService.TryGetDataProperty(dataItem, ExchangeAttrConstant.body, out body))
            {
                // The body property holds ids separated by ';'. For example "n1;n2" gives two
                // lookups and, at most, two added nodes in that order. An id not found in the
                // current work, or a built element that IsNotNullNodeElement rejects, is skipped,
                // and the remaining ids are still processed.
                var bodyIdList = body.Value.ToListBySplit(';');
                foreach (var bodyId in bodyIdList)
                {
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, bodyId, out var bodyData))
                    {
                        var bodyElement = CreateExecutableNode(bodyData, false);
                        if (IsNotNullNodeElement(bodyElement))
                        {
                            data.addBody(bodyElement);
                        }

                    }
                }

            }
            if (ExtendMethodService.TryGetDataProperty(dataItem, ExchangeAttrConstant.bodyOutput, out bodyOutput))
            {
                // Uses the same split-and-resolve pattern as body, but each id is built as an
                // OutputPin and added as a body output.
                var bodyOutputIdList = bodyOutput.Value.ToListBySplit(';');
                foreach (var bodyOutputId in bodyOutputIdList)
                {
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, bodyOutputId, out var bodyOutputData))
                    {
                        var bodyOutputElement = CreateOutputPin(bodyOutputData, false);
                        if (IsNotNullNodeElement(bodyOutputElement))
                        {
                            data.addBodyOutput(bodyOutputElement);
                        }
                    }
                }
            }
            // The decider holds a single id rather than a list, so the whole value is looked up as
            // one id and built as an output pin.
            if (ExtendMethodService.TryGetDataProperty(dataItem, ExchangeAttrConstant.decider, out decider) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, decider.Value, out var deciderData))
            {
                var deciderElement = CreateOutputPin(deciderData, false);
                if (IsNotNullNodeElement(deciderElement))
                {
                    data.setDecider(deciderElement);
                }
            }
            if (ExtendMethodService.TryGetDataProperty(dataItem, ExchangeAttrConstant.predecessorClause, out predecessorClause))
            {
                var predecessorClauseIdList = predecessorClause.Value.ToListBySplit(';');
                foreach (var predecessorClauseId in predecessorClauseIdList)
                {
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, predecessorClauseId, out var predecessorClauseData))
                    {
                        // Neighbouring clauses are built with isSimple true, so they return before
                        // resolving their own predecessors and successors. Two clauses that list
                        // each other therefore do not call back into each other through this
                        // method.
                        var predecessorClauseElement = CreateClause(predecessorClauseData, true);
                        if (IsNotNullNodeElement(predecessorClauseElement))
                        {
                            data.addPredecessorClause(predecessorClauseElement);
                        }
                    }
                }
            }
            if (ExtendMethodService.TryGetDataProperty(dataItem, ExchangeAttrConstant.successorClause, out successorClause))
            {
                var successorClauseIdList = successorClause.Value.ToListBySplit(';');
                foreach (var successorClauseId in successorClauseIdList)
                {
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, successorClauseId, out var successorClauseData))
                    {
                        // As with predecessors, the simple build keeps a successor reference from
                        // expanding into that clause's own links.
                        var successorClauseElement = CreateClause(successorClauseData, true);
                        if (IsNotNullNodeElement(successorClauseElement))
                        {
                            data.addSuccessorClause(successorClauseElement);
                        }
                    }
                }
            }
            if (ExtendMethodService.TryGetDataProperty(dataItem, ExchangeAttrConstant.test, out test))
            {
                var testIdList = test.Value.ToListBySplit(';');
                foreach (var testId in testIdList)
                {
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, testId, out var testData))
                    {
                        // Test entries are built as executable nodes, like the body, and are added
                        // in the order their ids appear.
                        var testElement = CreateExecutableNode(testData, false);
                        if (IsNotNullNodeElement(testElement))
                        {
                            data.addTest(testElement);
                        }
                    }
                }
            }

            return data;
        }

        /// <summary>
        /// Builds a ClearAssociationAction. It resolves the association fully through
        /// CreateAssociation and the object pin through CreateInputPin, each only when its id is
        /// found in the current work.
        /// </summary>
        private ClearAssociationAction CreateClearAssociationAction(DataItem dataItem, bool isSimple = false)
        {
            var data = new ClearAssociationAction();
            SetBaseAttribute(data, dataItem);

            if (isSimple)
            {
                AddSimpleCreateData(dataItem.Id);
            }

            if (isSimple)
            {
                return data;
            }

            if (DecideIsFullCreatedData(dataItem.Id))
            {
                return data;
            }

            FillChildItemsForAction(data, dataItem);

            DataProperty? a;
            DataProperty? o;
            if (ExtendMethodService.TryGetDataProperty(dataItem, ExchangeAttrConstant.association, out a) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, a.Value, out var associationData))
            {
                var association = CreateAssociation(associationData, false);

                if (IsNotNullNodeElement(association))
                {
                    data.setAssociation(association);
                }
            }

            // The object pin is looked up with the literal key "object", not with an
            // ExchangeAttrConstant member like the other properties in this file.
            if (ExtendMethodService.TryGetDataProperty(dataItem, "object", out o) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, o.Value, out var objectData))
            {
                var objectElement = CreateInputPin(objectData, false);
                if (IsNotNullNodeElement(objectElement))
                {
                    data.setObject(objectElement);
                }
            }

            return data;
        }

        /// <summary>
        /// Builds a ClearStructuralFeatureAction. Only the result pin is read here; inherited parts
        /// are left to FillChildItemsForStructuralFeatureAction, which runs first.
        /// </summary>
        private ClearStructuralFeatureAction CreateClearStructuralFeatureAction(DataItem dataItem, bool isSimple = false)
        {
            var data = new ClearStructuralFeatureAction();
            SetBaseAttribute(data, dataItem);

            if (isSimple)
            {
                AddSimpleCreateData(dataItem.Id);
            }

            if (isSimple)
            {
                return data;
            }

            if (DecideIsFullCreatedData(dataItem.Id))
            {
                return data;
            }

            FillChildItemsForStructuralFeatureAction(data, dataItem);

            DataProperty? r;
            // The result holds a single id and is built as a full output pin. An id that does not
            // resolve leaves the result unset.
            if (ExtendMethodService.TryGetDataProperty(dataItem, ExchangeAttrConstant.result, out r) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, r.Value, out var resultData))
            {
                var result = CreateOutputPin(resultData, false);
                if (IsNotNullNodeElement(result))
                {
                    data.setResult(result);
                }
            }

            return data;
        }

        /// <summary>
        /// Builds a ClearVariableAction. It reads no properties of its own, so a full build ends
        /// right after FillChildItemsForVariableAction.
        /// </summary>
        private ClearVariableAction CreateClearVariableAction(DataItem dataItem, bool isSimple = false)
        {
            var data = new ClearVariableAction();
            SetBaseAttribute(data, dataItem);

            if (isSimple)
            {
                AddSimpleCreateData(dataItem.Id);
            }

            if (isSimple)
            {
                return data;
            }

            if (DecideIsFullCreatedData(dataItem.Id))
            {
                return data;
            }

            FillChildItemsForVariableAction(data, dataItem);

            return data;
        }

        /// <summary>
        /// Builds a ConditionalNode. It reads two flags from properties, but takes its clauses and
        /// result pins from the items that this node owns rather than from id properties.
        /// </summary>
        private ConditionalNode CreateConditionalNode(DataItem dataItem, bool isSimple = false)
        {
            var data = new ConditionalNode();
            SetBaseAttribute(data, dataItem);

            if (isSimple)
            {
                AddSimpleCreateData(dataItem.Id);
            }

            if (isSimple)
            {
                return data;
            }

            if (DecideIsFullCreatedData(dataItem.Id))
            {
                return data;
            }

            // Uses the same structured-activity-node fill helper as CreateExpansionRegion.
            FillChildItemsForStructuredActivityNode(data, dataItem);

            DataProperty? isAssured;
            DataProperty? isDeterminate;
            // bool.TryParse accepts "true" or "false" in any letter case, with surrounding white
            // space trimmed. A value like "1" or "yes" fails, and the flag is then not set here.
            if (ExtendMethodService.TryGetDataProperty(dataItem, ExchangeAttrConstant.isAssured, out isAssured) && bool.TryParse(isAssured.Value, out var isA))
            {
                data.setIsAssured(isA);
            }
            if (ExtendMethodService.TryGetDataProperty(dataItem, ExchangeAttrConstant.isDeterminate, out isDeterminate) && bool.TryParse(isDeterminate.Value, out var isD))
            {
                data.setIsDeterminate(isD);
            }

            // Children are found by owner in the current work. When none are found, the node keeps
            // no clauses or results.
            if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, dataItem.Id, out var childList))
            {
                foreach (var childData in childList)
                {
                    // The Clause check and the OutputPin check are separate if blocks, not
                    // else-if. A child whose schema matches neither, such as a nested action, is
                    // ignored here.
                    if (childData.SchemaId.IsGeneralizationFrom("Clause".ToSchemaId(), false, false))
                    {
                        // Owned clauses are built fully, unlike the predecessor and successor
                        // references inside CreateClause, which are built in simple form.
                        var childElement = CreateClause(childData, false);
                        if (IsNotNullNodeElement(childElement))
                        {
                            data.addClause(childElement);
                        }
                    }
                    
                    if (childData.SchemaId.IsGeneralizationFrom("OutputPin".ToSchemaId(), false, false))
                    {
                        var childElement = CreateOutputPin(childData, false);
                        if (IsNotNullNodeElement(childElement))
                        {
                            data.addResult(childElement);
                        }
                    }
                }
            }

            return data;
        }

        private CreateLinkAction CreateCreateLinkAction(DataItem dataItem, bool isSimple = false)
        {
            // A CreateLinkObjectAction record is handed to its own builder before anything else is
            // made, so the returned CreateLinkAction may be that subtype. Both builders share
            // FillChildItemsForCreateLinkAction.
            if (dataItem.SchemaId.IsGeneralizationFrom("CreateLinkObjectAction".ToSchemaId(), false, false))
            {
                return CreateCreateLinkObjectAction(dataItem, isSimple);
            }

            var data = new CreateLinkAction();
            SetBaseAttribute(data, dataItem);

            if (isSimple)
            {
                AddSimpleCreateData(dataItem.Id);
            }

            if (isSimple)
            {
                return data;
            }

            if (DecideIsFullCreatedData(dataItem.Id))
            {
                return data;
            }

            // A plain CreateLinkAction reads nothing beyond what its fill helper provides.
            FillChildItemsForCreateLinkAction(data, dataItem);

            return data;
        }

        /// <summary>
        /// Builds a CreateLinkObjectAction. It uses the same link-action fill as its base, then
        /// adds the result pin.
        /// </summary>
        private CreateLinkObjectAction CreateCreateLinkObjectAction(DataItem dataItem, bool isSimple = false)
        {
            var data = new CreateLinkObjectAction();
            SetBaseAttribute(data, dataItem);

            if (isSimple)
            {
                AddSimpleCreateData(dataItem.Id);
            }

            if (isSimple)
            {
                return data;
            }

            if (DecideIsFullCreatedData(dataItem.Id))
            {
                return data;
            }

            FillChildItemsForCreateLinkAction(data, dataItem);

            DataProperty? r;
            // The result pin is the only property that this subtype reads on top of the plain
            // CreateLinkAction build.
            if (ExtendMethodService.TryGetDataProperty(dataItem, ExchangeAttrConstant.result, out r) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, r.Value, out var resultData))
            {
                var result = CreateOutputPin(resultData, false);
                if (IsNotNullNodeElement(result))
                {
                    data.setResult(result);
                }
            }

            return data;
        }

        /// <summary>
        /// Builds a CreateObjectAction. The classifier is built fully through CreateClassifier and
        /// the result as an output pin, each set only when its id resolves and the built element
        /// passes IsNotNullNodeElement.
        /// </summary>
        private CreateObjectAction CreateCreateObjectAction(DataItem dataItem, bool isSimple = false)
        {
            var data = new CreateObjectAction();
            SetBaseAttribute(data, dataItem);

            if (isSimple)
            {
                AddSimpleCreateData(dataItem.Id);
            }

            if (isSimple)
            {
                return data;
            }

            if (DecideIsFullCreatedData(dataItem.Id))
            {
                return data;
            }

            FillChildItemsForAction(data, dataItem);

            DataProperty? c;
            DataProperty? r;
            if (ExtendMethodService.TryGetDataProperty(dataItem, ExchangeAttrConstant.classifier, out c) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, c.Value, out var classifierData))
            {
                var classifier = CreateClassifier(classifierData, false);
                if (IsNotNullNodeElement(classifier))
                {
                    data.setClassifier(classifier);
                }
            }

            if (ExtendMethodService.TryGetDataProperty(dataItem, ExchangeAttrConstant.result, out r) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, r.Value, out var resultData))
            {
                var result = CreateOutputPin(resultData, false);
                if (IsNotNullNodeElement(result))
                {
                    data.setResult(result);
                }
            }

            return data;
        }

        /// <summary>
        /// Builds a DestroyLinkAction. The write-link fill helper runs first, then the single
        /// endData id is built as link end destruction data.
        /// </summary>
        private DestroyLinkAction CreateDestroyLinkAction(DataItem dataItem, bool isSimple = false)
        {
            var data = new DestroyLinkAction();
            SetBaseAttribute(data, dataItem);

            if (isSimple)
            {
                AddSimpleCreateData(dataItem.Id);
            }

            if (isSimple)
            {
                return data;
            }

            if (DecideIsFullCreatedData(dataItem.Id))
            {
                return data;
            }

            FillChildItemsForWriteLinkAction(data, dataItem);

            DataProperty? endData;
            if (ExtendMethodService.TryGetDataProperty(dataItem, ExchangeAttrConstant.endData, out endData) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, endData.Value, out var endDataData))
            {
                var endDataElement = CreateLinkEndDestructionData(endDataData, false);
                if (IsNotNullNodeElement(endDataElement))
                {
                    data.setEndData(endDataElement);
                }
            }

            return data;
        }

        /// <summary>
        /// Builds a DestroyObjectAction from two boolean flags and a target pin.
        /// </summary>
        private DestroyObjectAction CreateDestroyObjectAction(DataItem dataItem, bool isSimple = false)
        {
            var data = new DestroyObjectAction();
            SetBaseAttribute(data, dataItem);

            if (isSimple)
            {
                AddSimpleCreateData(dataItem.Id);
            }

            if (isSimple)
            {
                return data;
            }

            if (DecideIsFullCreatedData(dataItem.Id))
            {
                return data;
            }

            FillChildItemsForAction(data, dataItem);

            DataProperty? isDestroyLinks;
            DataProperty? isDestroyOwnedObjects;
            DataProperty? target;
            // These flags parse like the ConditionalNode flags: only "true" or "false" text, in
            // any case, sets them, and any other text leaves them unset.
            if (ExtendMethodService.TryGetDataProperty(dataItem, ExchangeAttrConstant.isDestroyLinks, out isDestroyLinks) && bool.TryParse(isDestroyLinks.Value, out var isDL))
            {
                data.setIsDestroyLinks(isDL);
            }
            if (ExtendMethodService.TryGetDataProperty(dataItem, ExchangeAttrConstant.isDestroyOwnedObjects, out isDestroyOwnedObjects) && bool.TryParse(isDestroyOwnedObjects.Value, out var isDOO))
            {
                data.setIsDestroyOwnedObjects(isDOO);
            }

            // The target goes through CreateInputPin, so value pins and action input pins come
            // back as their subtypes.
            if (ExtendMethodService.TryGetDataProperty(dataItem, ExchangeAttrConstant.target, out target) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, target.Value, out var targetData))
            {
                var targetElement = CreateInputPin(targetData, false);
                if (IsNotNullNodeElement(targetElement))
                {
                    data.setTarget(targetElement);
                }
            }

            return data;
        }

        /// <summary>
        /// Builds an ExpansionNode. It is filled as an object node, then linked to the region that
        /// uses it as input or output.
        /// </summary>
        private ExpansionNode CreateExpansionNode(DataItem dataItem, bool isSimple = false)
        {
            var data = new ExpansionNode();
            SetBaseAttribute(data, dataItem);

            if (isSimple)
            {
                AddSimpleCreateData(dataItem.Id);
            }

            if (isSimple)
            {
                return data;
            }

            if (DecideIsFullCreatedData(dataItem.Id))
            {
                return data;
            }

            FillChildItemsForObjectNode(data, dataItem);

            DataProperty? regionAsInput;
            DataProperty? regionAsOutput;
            if (ExtendMethodService.TryGetDataProperty(dataItem, ExchangeAttrConstant.regionAsInput, out regionAsInput) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, regionAsInput.Value, out var regionAsInputData))
            {
                // The region is built with isSimple true. CreateExpansionRegion builds its input
                // and output nodes fully, so the node-to-region direction is where the
                // back-and-forth between the two builders stops.
                var regionAsInputElement = CreateExpansionRegion(regionAsInputData, true);
                if (IsNotNullNodeElement(regionAsInputElement))
                {
                    data.setRegionAsInput(regionAsInputElement);
                }
            }

            if (ExtendMethodService.TryGetDataProperty(dataItem, ExchangeAttrConstant.regionAsOutput, out regionAsOutput) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, regionAsOutput.Value, out var regionAsOutputData))
            {
                // The output region is built in simple form for the same reason as the input
                // region.
                var regionAsOutputElement = CreateExpansionRegion(regionAsOutputData, true);
                if (IsNotNullNodeElement(regionAsOutputElement))
                {
                    data.setRegionAsOutput(regionAsOutputElement);
                }
            }

            return data;
        }

        /// <summary>
        /// Builds an ExpansionRegion. It is filled as a structured activity node, then given its
        /// input element, its mode and its output element.
        /// </summary>
        private ExpansionRegion CreateExpansionRegion(DataItem dataItem, bool isSimple = false)
        {
            var data = new ExpansionRegion();
            SetBaseAttribute(data, dataItem);

            if (isSimple)
            {
                AddSimpleCreateData(dataItem.Id);
            }

            if (isSimple)
            {
                return data;
            }

            if (DecideIsFullCreatedData(dataItem.Id))
            {
                return data;
            }

            FillChildItemsForStructuredActivityNode(data, dataItem);

            DataProperty? inputElement;
            DataProperty? mode;
            DataProperty? outputElement;
            if (ExtendMethodService.TryGetDataProperty(dataItem, ExchangeAttrConstant.inputElement, out inputElement) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, inputElement.Value, out var inputElementData))
            {
                // Input and output elements are built fully as expansion nodes. Each of those
                // nodes builds its region references only in simple form.
                var inputElementElement = CreateExpansionNode(inputElementData, false);
                if (IsNotNullNodeElement(inputElementElement))
                {
                    data.setInputElement(inputElementElement);
                }
            }
            // Enum.TryParse matches ExpansionKind member names case-sensitively and also accepts
            // numeric text. Text it cannot parse leaves the mode unset.
            if (ExtendMethodService.TryGetDataProperty(dataItem, ExchangeAttrConstant.mode, out mode) && Enum.TryParse(mode.Value, out ExpansionKind m))
            {
                data.setMode(m);
            }
            if (ExtendMethodService.TryGetDataProperty(dataItem, ExchangeAttrConstant.outputElement, out outputElement) && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, outputElement.Value, out var outputElementData))
            {
                var outputElementElement = CreateExpansionNode(outputElementData, false);
                if (IsNotNullNodeElement(outputElementElement))
                {
                    data.setOutputElement(outputElementElement);
                }
            }

            return data;
        }

        #endregion

        #region Pins

        /// <summary>
        /// Builds an InputPin, or hands the record to a more specific pin builder when its schema
        /// calls for one.
        /// </summary>
        private InputPin CreateInputPin(DataItem dataItem, bool isSimple = false)
        {
            // ValuePin is tested before ActionInputPin. A record matching either one is handed off
            // entirely, and none of the code below runs for it.
            if (dataItem.SchemaId.IsGeneralizationFrom("ValuePin".ToSchemaId(), false, false))
            {
                return CreateValuePin(dataItem, isSimple);
            }

            if (dataItem.SchemaId.IsGeneralizationFrom("ActionInputPin".ToSchemaId(), false, false))
            {
                return CreateActionInputPin(dataItem, isSimple);
            }

            var data = new InputPin();
            SetBaseAttribute(data, dataItem);

            // Looks up the items associated with this pin as target under SyntaxConstant.equalRef.
            // This happens before the isSimple check, so simple pins carry the result too.
            DataAccessService.GetProxy().GetService<IDataItemAccess>(out var consumingAccess);
            var extensionList = consumingAccess.GetAssociatedDataItemByTarget(dataItem.Id, SyntaxConstant.equalRef);
            if (extensionList.Count > 0)
            {
                // Only the first associated item is used: its id becomes the XMI id of a new
                // Extension that is attached as SyncElement. With two or more matches, the others
                // are ignored.
                var extension = new Extension();
                extension.setXmiId(extensionList.FirstOrDefault()?.Id);

                data.SyncElement = extension;
            }

            if (isSimple)
            {
                AddSimpleCreateData(dataItem.Id);
            }

            if (isSimple)
            {
                return data;
            }

            if (DecideIsFullCreatedData(dataItem.Id))
            {
                return data;
            }
            // Pin-level children are filled only on a full build; nothing else is read for a plain
            // InputPin.
            FillChildItemsForPin(data, dataItem);

            return data;
        }

        #endregion
        #endregion
    }
}
