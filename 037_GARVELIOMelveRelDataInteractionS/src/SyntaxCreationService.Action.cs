/*
 * Builds UML syntax-tree action nodes from the DataItem records of the current work. Each builder
 * creates a node, copies base attributes with SetBaseAttribute, and then takes one of two paths.
 * On the simple path it records the id and returns. Otherwise, unless DecideIsFullCreatedData
 * reports the id, it fills inherited members through a FillChildItemsFor* helper and then its own
 * properties. A reference property holds the id of another item, which is looked up in
 * SingleApp.Instance().CurrentWork, built by the matching Create* method and attached only when
 * IsNotNullNodeElement accepts it. Dispatchers such as CreateAction test the schema against each
 * subtype in order: the first match wins and the last builder takes everything else.
 */
using System;
using System.Collections.Generic;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.UMLParser.MDElement;
using GARVELIO.MelveRel.UMLSyntax.Actions;
using GARVELIO.MelveRel.UMLSyntax.Additional;
using GARVELIO.MelveRel.UMLSyntax.CommonBehavior;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;
using GARVELIO.MelveRel.UMLSyntax.SimpleClassifiers;
using GARVELIO.MelveRel.UMLSyntax.StateMachines;
using GARVELIO.MelveRel.UMLSyntax.Values;
using GARVELIO.MelveRel.UMLParser;
using ExtendMethodService = GARVELIO.MelveRel.Extend.ExtendMethodService;
using PackageableElement = GARVELIO.MelveRel.UMLSyntax.CommonStructure.PackageableElement;

namespace GARVELIO.MelveRel.DataInteraction.SyntaxCreation
{
    /// <summary>
    /// 采用父转子语法创建代码的语法树元素服务
    ///     元素层级：
    ///         1：直接属性
    ///         2：有联系的间接属性
    ///         3:逻辑上的属性
    /// </summary>
    public partial class SyntaxCreationService
    {
        public bool IsExportUmlStandard;
        private static SyntaxCreationService instance;
        private List<AdditionalStereotypeNode> stereotypeNodes;
        public ProjectType CurrentProjectType;
        private UMLParser.MDElement.Diagram CurrentDiagramMD;
        private int MainSwimWidth;
        private int SwimNestNum;

        #region Action相关

        /// <summary>
        /// Builds a ValueSpecificationAction. With isSimple true it sets only the base attributes
        /// and records the id. Otherwise it also fills the inherited Action members and the value
        /// and result references.
        /// </summary>
        private ValueSpecificationAction CreateValueSpecificationAction(DataItem dataItem, bool isSimple = false)
        {
            var node = new ValueSpecificationAction();
            //ValueSpecificationAction : Element,NamedElement,RedefinableElement,Action
            //  属性： value:ValueSpecification , result:OutputPin
            //  Element直接属性
            SetBaseAttribute(node, dataItem);
            //是否简单创建
            if (isSimple)
            {
                //创建进行记录
                AddSimpleCreateData(dataItem.Id);
                // The simple path stops before any referenced element is built, so the caller gets
                // a light node whose id has been logged through AddSimpleCreateData.
                return node;
            }
            // When DecideIsFullCreatedData reports the id, the node goes back carrying only what
            // SetBaseAttribute set, and no child members or references are built for it on this
            // call.
            if (DecideIsFullCreatedData(dataItem.Id)) return node;

            //_Element_Owner
            //_NamedElement_Namespace
            //_NamedElement_ClientDependency
            //_RedefinableElement_RedefinitionContext
            //_Action_InPartition
            //_Action_Handler
            FillChildItemsForAction(node, dataItem);
            // The value property holds the id of another item, not an element. If the property is
            // missing or the id is not found in the current work, value stays unset and no error
            // is raised.
            if (ExtendMethodService.TryGetDataProperty(dataItem, "value", out var valueItem))//_ValueSpecificationAction_Value
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, valueItem.Value, out var valueData))
                {
                    // The referenced item is built through CreateValueSpecification with no simple
                    // flag, so its own contents are built as well.
                    var valueSpace = CreateValueSpecification(valueData);
                    // A built element is attached only when IsNotNullNodeElement accepts it;
                    // otherwise the property keeps the node's default.
                    if (IsNotNullNodeElement(valueSpace))
                        node.value = valueSpace;
                }

            // The result reference follows the same two-step lookup and is built as an OutputPin,
            // then attached through setResult rather than by direct assignment.
            if (ExtendMethodService.TryGetDataProperty(dataItem, "result", out var resultItem))//_ValueSpecificationAction_Result
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, resultItem.Value, out var resultData))
                {
                    var resultSpace = CreateOutputPin(resultData);
                    if (IsNotNullNodeElement(resultSpace))
                        node.setResult(resultSpace);
                }
            return node;
        }

        #region VariableAction
        /// <summary>
        /// Only ReadVariableAction and WriteVariableAction are tested. Any other schema, including
        /// one matching neither, is built as a ClearVariableAction.
        /// </summary>
        private VariableAction CreateVariableAction(DataItem dataItem, bool isSimple = false)
        {
            if (dataItem.SchemaId.IsGeneralizationFrom("ReadVariableAction".ToSchemaId()))
                return CreateReadVariableAction(dataItem, isSimple);
            if (dataItem.SchemaId.IsGeneralizationFrom("WriteVariableAction".ToSchemaId()))
                return CreateWriteVariableAction(dataItem, isSimple);
            return CreateClearVariableAction(dataItem, isSimple);
        }
        #endregion

        #region WriteLinkAction
        /// <summary>
        /// Schemas generalizing from CreateLinkAction become create-link actions. Every other
        /// schema reaching this method is built as a DestroyLinkAction.
        /// </summary>
        private WriteLinkAction CreateWriteLinkAction(DataItem dataItem, bool isSimple = false)
        {
            if (dataItem.SchemaId.IsGeneralizationFrom("CreateLinkAction".ToSchemaId()))
                return CreateCreateLinkAction(dataItem, isSimple);
            return CreateDestroyLinkAction(dataItem, isSimple);
        }

        #endregion

        #region WriteStructuralFeatureAction

        /// <summary>
        /// A schema generalizing from AddStructuralFeatureValueAction takes the first branch.
        /// Anything else that arrives here is built as a RemoveStructuralFeatureValueAction.
        /// </summary>
        private WriteStructuralFeatureAction CreateWriteStructuralFeatureAction(DataItem dataItem, bool isSimple = false)
        {
            if (dataItem.SchemaId.IsGeneralizationFrom("AddStructuralFeatureValueAction".ToSchemaId()))
                return CreateAddStructuralFeatureValueAction(dataItem, isSimple);
            return CreateRemoveStructuralFeatureValueAction(dataItem, isSimple);
        }

        #endregion

        #region WriteVariableAction

        /// <summary>
        /// For example, a schema generalizing from AddVariableValueAction takes the first branch. A
        /// RemoveVariableValueAction schema, or any schema matching nothing, falls to the remove
        /// builder.
        /// </summary>
        private WriteVariableAction CreateWriteVariableAction(DataItem dataItem, bool isSimple = false)
        {
            if (dataItem.SchemaId.IsGeneralizationFrom("AddVariableValueAction".ToSchemaId()))
                return CreateAddVariableValueAction(dataItem, isSimple);
            return CreateRemoveVariableValueAction(dataItem, isSimple);
        }

        #endregion

        #region AcceptEventAction

        /// <summary>
        /// 创建一个接受调用动作
        /// </summary>
        private AcceptCallAction CreateAcceptCallAction(DataItem dataItem, bool isSimple = false)
        {
            // Reached from CreateAcceptEventAction when the schema generalizes from
            // AcceptCallAction. The same simple and fully-created gates apply here as in the other
            // builders.
            var node = new AcceptCallAction();
            //AcceptCallAction : Element,AcceptEventAction
            //  属性： returnInformation:OutputPin
            //  Element直接属性
            SetBaseAttribute(node, dataItem);
            //是否简单创建
            if (isSimple)
            {
                //创建进行记录
                AddSimpleCreateData(dataItem.Id);
                return node;
            }
            if (DecideIsFullCreatedData(dataItem.Id)) return node;

            //_Element_Owner
            //_NamedElement_Namespace
            //_NamedElement_ClientDependency
            //_RedefinableElement_RedefinitionContext
            //_Action_InPartition
            //_Action_Handler
            //_AcceptEventAction_Trigger
            FillChildItemsForAcceptEventAction(node, dataItem);
            // This builder hands inherited members to FillChildItemsForAcceptEventAction, whereas
            // CreateAcceptEventAction uses FillChildItemsForAction. returnInformation is then read
            // as an id and built in full as an OutputPin.
            if (ExtendMethodService.TryGetDataProperty(dataItem, "returnInformation", out var returnItem))//_AcceptCallAction_ReturnInformation
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, returnItem.Value, out var returnData))
                {
                    var returnSpace = CreateOutputPin(returnData);
                    if (IsNotNullNodeElement(returnSpace))
                        node.setReturnInformation(returnSpace);
                }

            return node;
        }

        /// <summary>
        /// 创建一个接受事件动作
        /// </summary>
        private AcceptEventAction CreateAcceptEventAction(DataItem dataItem, bool isSimple = false)
        {
            // This check runs before any node is made, so an item whose schema generalizes from
            // AcceptCallAction always gets its own type rather than a plain AcceptEventAction.
            if (dataItem.SchemaId.IsGeneralizationFrom("AcceptCallAction".ToSchemaId()))
                return CreateAcceptCallAction(dataItem, isSimple);
            var node = new AcceptEventAction();
            //AcceptEventAction : Element,Action
            //  属性： result:[]OutputPin , trigger:[]Trigger ， isUnmarshall:boolean
            //  Element直接属性
            SetBaseAttribute(node, dataItem);
            //是否简单创建
            if (isSimple)
            {
                //创建进行记录
                AddSimpleCreateData(dataItem.Id);
                return node;
            }
            if (DecideIsFullCreatedData(dataItem.Id)) return node;

            //_Element_Owner
            //_NamedElement_Namespace
            //_NamedElement_ClientDependency
            //_RedefinableElement_RedefinitionContext
            //_Action_InPartition
            //_Action_Handler
            FillChildItemsForAction(node, dataItem);

            //_AcceptEventAction_Result
            if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, dataItem.Id,
                out var resultItems))
            {
                // Children are all items owned by this item. Only those whose schema generalizes
                // from OutputPin become results; other owned items, such as triggers, are skipped
                // here and picked up by the second scan below.
                foreach (var item in resultItems)
                {
                    //OutputPin
                    if (item.SchemaId.IsGeneralizationFrom("OutputPin".ToSchemaId()))
                    {
                        var space = CreateOutputPin(item);
                        if (IsNotNullNodeElement(space))
                        {
                            node.addResult(space);
                        }
                    }
                }
            }
            //_AcceptEventAction_IsUnmarshall
            if (ExtendMethodService.TryGetDataProperty(dataItem, "isUnmarshall", out var isItem))
                if (bool.TryParse(isItem.Value, out var @bool))
                    node.setIsUnmarshall(@bool);
            //_AcceptEventAction_Trigger
            if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, dataItem.Id,
                out var triggerItems))
            {
                // Owned children are fetched a second time and filtered for Trigger schemas.
                // isUnmarshall above is set only when its text parses with bool.TryParse, which
                // accepts "true" or "false" in any case; a missing or unparsable value leaves the
                // node's default.
                foreach (var item in triggerItems)
                {
                    //Trigger
                    if (item.SchemaId.IsGeneralizationFrom("Trigger".ToSchemaId()))
                    {
                        // Each trigger is built with no simple flag and added through addTrigger
                        // only after the null check passes.
                        var space = CreateTrigger(item);
                        if (IsNotNullNodeElement(space))
                        {
                            node.addTrigger(space);
                        }
                    }
                }
            }

            return node;
        }

        #endregion


        /// <summary>
        /// Central dispatcher for all action kinds. Tests run top to bottom and the first schema
        /// match chooses the builder, so a type listed after a more general test that it also
        /// satisfies is never reached by its own branch. Every call passes isSimple through
        /// unchanged.
        /// </summary>
        private Action_ CreateAction(DataItem dataItem, bool isSimple = false)
        {
            if (dataItem.SchemaId.IsGeneralizationFrom("ValueSpecificationAction".ToSchemaId()))
                return CreateValueSpecificationAction(dataItem, isSimple);
            if (dataItem.SchemaId.IsGeneralizationFrom("VariableAction".ToSchemaId()))
                return CreateVariableAction(dataItem, isSimple);
            // AcceptEventAction subtypes, including AcceptCallAction, all enter here;
            // CreateAcceptEventAction then splits them.
            if (dataItem.SchemaId.IsGeneralizationFrom("AcceptEventAction".ToSchemaId()))
                return CreateAcceptEventAction(dataItem, isSimple);
            if (dataItem.SchemaId.IsGeneralizationFrom("ClearAssociationAction".ToSchemaId()))
                return CreateClearAssociationAction(dataItem, isSimple);
            if (dataItem.SchemaId.IsGeneralizationFrom("CreateObjectAction".ToSchemaId()))
                return CreateCreateObjectAction(dataItem, isSimple);
            if (dataItem.SchemaId.IsGeneralizationFrom("DestroyObjectAction".ToSchemaId()))
                return CreateDestroyObjectAction(dataItem, isSimple);
            // Every schema that generalizes from InvocationAction leaves through this single
            // branch.
            if (dataItem.SchemaId.IsGeneralizationFrom("InvocationAction".ToSchemaId()))
                return CreateInvocationAction(dataItem, isSimple);
            if (dataItem.SchemaId.IsGeneralizationFrom("LinkAction".ToSchemaId()))
                return CreateLinkAction(dataItem, isSimple);
            if (dataItem.SchemaId.IsGeneralizationFrom("OpaqueAction".ToSchemaId()))
                return CreateOpaqueAction(dataItem, isSimple);
            if (dataItem.SchemaId.IsGeneralizationFrom("RaiseExceptionAction".ToSchemaId()))
                return CreateRaiseExceptionAction(dataItem, isSimple);
            if (dataItem.SchemaId.IsGeneralizationFrom("ReadExtentAction".ToSchemaId()))
                return CreateReadExtentAction(dataItem, isSimple);
            if (dataItem.SchemaId.IsGeneralizationFrom("ReadIsClassifiedObjectAction".ToSchemaId()))
                return CreateReadIsClassifiedObjectAction(dataItem, isSimple);
            // ReadLinkObjectEndAction is tested before ReadLinkObjectEndQualifierAction. A schema
            // generalizing from both would therefore take this branch.
            if (dataItem.SchemaId.IsGeneralizationFrom("ReadLinkObjectEndAction".ToSchemaId()))
                return CreateReadLinkObjectEndAction(dataItem, isSimple);
            if (dataItem.SchemaId.IsGeneralizationFrom("ReadLinkObjectEndQualifierAction".ToSchemaId()))
                return CreateReadLinkObjectEndQualifierAction(dataItem, isSimple);
            if (dataItem.SchemaId.IsGeneralizationFrom("ReadSelfAction".ToSchemaId()))
                return CreateReadSelfAction(dataItem, isSimple);
            if (dataItem.SchemaId.IsGeneralizationFrom("ReclassifyObjectAction".ToSchemaId()))
                return CreateReclassifyObjectAction(dataItem, isSimple);
            if (dataItem.SchemaId.IsGeneralizationFrom("ReduceAction".ToSchemaId()))
                return CreateReduceAction(dataItem, isSimple);
            if (dataItem.SchemaId.IsGeneralizationFrom("ReplyAction".ToSchemaId()))
                return CreateReplyAction(dataItem, isSimple);
            if (dataItem.SchemaId.IsGeneralizationFrom("StartClassifierBehaviorAction".ToSchemaId()))
                return CreateStartClassifierBehaviorAction(dataItem, isSimple);
            if (dataItem.SchemaId.IsGeneralizationFrom("StructuralFeatureAction".ToSchemaId()))
                return CreateStructuralFeatureAction(dataItem, isSimple);
            if (dataItem.SchemaId.IsGeneralizationFrom("StructuredActivityNode".ToSchemaId()))
                return CreateStructuredActivityNode(dataItem, isSimple);
            if (dataItem.SchemaId.IsGeneralizationFrom("TestIdentityAction".ToSchemaId()))
                return CreateTestIdentityAction(dataItem, isSimple);

            // Fallback with no schema test: whatever its schema, any item reaching this line is
            // built as an UnmarshallAction.
            return CreateUnmarshallAction(dataItem, isSimple);
        }

        /// <summary>
        /// 创建一个输入管脚（ActionInputPin）
        /// </summary>
        private ActionInputPin CreateActionInputPin(DataItem dataItem, bool isSimple = false)
        {
            var node = new ActionInputPin();
            //ActionInputPin : Element,NamedElement,TypedElement,RedefinableElement,Pin
            //  属性： fromAction:Action
            //  Element直接属性
            SetBaseAttribute(node, dataItem);
            //是否简单创建
            if (isSimple)
            {
                //创建进行记录
                AddSimpleCreateData(dataItem.Id);
                return node;
            }
            // Pins use FillChildItemsForPin rather than an action filler, which covers the
            // typed-element and multiplicity members listed below.
            if (DecideIsFullCreatedData(dataItem.Id)) return node;

            //_Element_Owner
            //_NamedElement_Namespace
            //_NamedElement_ClientDependency
            //_TypedElement_Type
            //_RedefinableElement_RedefinitionContext
            //_Pin__Pin_MultiplicityElement
            FillChildItemsForPin(node, dataItem);

            //_ActionInputPin_FromAction
            if (ExtendMethodService.TryGetDataProperty(dataItem, "fromAction", out var fromActionItem))
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, fromActionItem.Value, out var fromActionData))
                {
                    // fromAction goes to CreateAction with isSimple left false. The referenced
                    // action is therefore dispatched by schema and built in full, which can in
                    // turn build its own pins and references. An id that DecideIsFullCreatedData
                    // reports is returned without being filled again.
                    var fromActionSpace = CreateAction(fromActionData);
                    if (IsNotNullNodeElement(fromActionSpace))
                        node.setFromAction(fromActionSpace);
                }

            return node;
        }


        /// <summary>
        /// 创建添加结构特征的值的动作(AddStructuralFeatureValueAction)
        /// </summary>
        private AddStructuralFeatureValueAction CreateAddStructuralFeatureValueAction(DataItem dataItem, bool isSimple = false)
        {
            // Builds an AddStructuralFeatureValueAction. Its inherited value, result, argument and
            // Action members come from FillChildItemsForWriteStructuralFeatureAction before
            // insertAt and isReplaceAll are read.
            var node = new AddStructuralFeatureValueAction();
            //AddStructuralFeatureValueAction : Element,WriteStructuralFeatureAction
            //  属性： insertAt:InputPin , isReplaceAll:Boolean
            //  Element直接属性
            SetBaseAttribute(node, dataItem);
            //是否简单创建
            if (isSimple)
            {
                //创建进行记录
                AddSimpleCreateData(dataItem.Id);
                return node;
            }
            if (DecideIsFullCreatedData(dataItem.Id)) return node;

            //_Element_Owner
            //_NamedElement_Namespace
            //_NamedElement_ClientDependency
            //_RedefinableElement_RedefinitionContext
            //_Action_InPartition
            //_Action_Handler
            //_InvocationAction_Argument
            //_StructuralFeatureAction_Result
            //_WriteStructuralFeatureAction_Value
            FillChildItemsForWriteStructuralFeatureAction(node, dataItem);

            //_AddStructuralFeatureValueAction_InsertAt
            if (ExtendMethodService.TryGetDataProperty(dataItem, "insertAt", out var insertAtItem))
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, insertAtItem.Value, out var insertAtData))
                {
                    // insertAt must name an existing item. It is built as a plain InputPin through
                    // CreateInputPin and attached through setInsertAt.
                    var insertAtSpace = CreateInputPin(insertAtData);
                    if (IsNotNullNodeElement(insertAtSpace))
                        node.setInsertAt(insertAtSpace);
                }

            //_AddStructuralFeatureValueAction_IsReplaceAll
            if (ExtendMethodService.TryGetDataProperty(dataItem, "isReplaceAll", out var isReplaceAllItem))
                if (bool.TryParse(isReplaceAllItem.Value, out var isReplaceAllValue))
                    node.setIsReplaceAll(isReplaceAllValue);
            // isReplaceAll has been applied only if its stored text parsed as a boolean; otherwise
            // the node keeps its default.
            return node;
        }

        /// <summary>
        /// 创建向变量添加值的动作(AddVariableValueAction)
        /// </summary>
        private AddVariableValueAction CreateAddVariableValueAction(DataItem dataItem, bool isSimple = false)
        {
            // Mirrors the structural-feature variant above but fills inherited members through
            // FillChildItemsForWriteVariableAction, which covers the variable and value members
            // instead of structural-feature ones.
            var node = new AddVariableValueAction();
            //AddVariableValueAction : Element,WriteVariableAction
            //  属性： insertAt:InputPin , isReplaceAll:Boolean
            //  Element直接属性
            SetBaseAttribute(node, dataItem);
            //是否简单创建
            if (isSimple)
            {
                //创建进行记录
                AddSimpleCreateData(dataItem.Id);
                return node;
            }
            if (DecideIsFullCreatedData(dataItem.Id)) return node;

            //_Element_Owner
            //_NamedElement_Namespace
            //_NamedElement_ClientDependency
            //_RedefinableElement_RedefinitionContext
            //_Action_InPartition
            //_Action_Handler
            //_VariableAction_Variable
            //_WriteVariableAction_Value
            FillChildItemsForWriteVariableAction(node, dataItem);

            //_AddVariableValueAction_InsertAt
            if (ExtendMethodService.TryGetDataProperty(dataItem, "insertAt", out var insertAtItem))
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, insertAtItem.Value, out var insertAtData))
                {
                    // The insertAt pin is resolved and built in full, exactly as in
                    // CreateAddStructuralFeatureValueAction.
                    var insertAtSpace = CreateInputPin(insertAtData);
                    if (IsNotNullNodeElement(insertAtSpace))
                        node.setInsertAt(insertAtSpace);
                }

            //_AddVariableValueAction_IsReplaceAll
            if (ExtendMethodService.TryGetDataProperty(dataItem, "isReplaceAll", out var isReplaceAllItem))
                if (bool.TryParse(isReplaceAllItem.Value, out var isReplaceAllValue))
                    node.setIsReplaceAll(isReplaceAllValue);

            // As in the structural-feature variant, isReplaceAll changes only on a successful
            // bool.TryParse.
            return node;
        }

        /// <summary>
        /// 广播信标动作(BroadcastSignalAction)
        /// </summary>
        private BroadcastSignalAction CreateBroadcastSignalAction(DataItem dataItem, bool isSimple = false)
        {
            // Builds a BroadcastSignalAction; its argument pins come from
            // FillChildItemsForInvocationAction.
            var node = new BroadcastSignalAction();
            //BroadcastSignalAction : Element,InvocationAction
            //  属性： signal:Signal
            //  Element直接属性
            SetBaseAttribute(node, dataItem);
            //是否简单创建
            if (isSimple)
            {
                //创建进行记录
                AddSimpleCreateData(dataItem.Id);
                return node;
            }
            if (DecideIsFullCreatedData(dataItem.Id)) return node;

            //_Element_Owner
            //_NamedElement_Namespace
            //_NamedElement_ClientDependency
            //_RedefinableElement_RedefinitionContext
            //_Action_InPartition
            //_Action_Handler
            //_InvocationAction_Argument
            FillChildItemsForInvocationAction(node, dataItem);

            //_BroadcastSignalAction_Signal
            if (ExtendMethodService.TryGetDataProperty(dataItem, "signal", out var signalItem))
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, signalItem.Value, out var signalData))
                {
                    // The signal is built in full by CreateSignal. If the id does not resolve in
                    // the current work, the action is returned without a signal.
                    var signalSpace = CreateSignal(signalData);
                    if (IsNotNullNodeElement(signalSpace))
                        node.setSignal(signalSpace);
                }

            return node;
        }

        /// <summary>
        /// 调用动作(CallAction)
        /// </summary>
        private CallAction CreateCallAction(DataItem dataItem, bool isSimple = false)
        {
            // For example, a schema generalizing from CallOperationAction fails the first test and
            // matches the second. A schema matching neither is built as a
            // StartObjectBehaviorAction.
            if (dataItem.SchemaId.IsGeneralizationFrom("CallBehaviorAction".ToSchemaId()))
                return CreateCallBehaviorAction(dataItem, isSimple);
            if (dataItem.SchemaId.IsGeneralizationFrom("CallOperationAction".ToSchemaId()))
                return CreateCallOperationAction(dataItem, isSimple);
            return CreateStartObjectBehaviorAction(dataItem, isSimple);
        }

        /// <summary>
        /// 呼叫行为动作（CallBehaviorAction）
        /// </summary>
        private CallBehaviorAction CreateCallBehaviorAction(DataItem dataItem, bool isSimple = false)
        {
            // Builds a CallBehaviorAction. FillChildItemsForCallAction supplies the argument and
            // isSynchronous members before the behavior reference is read.
            var node = new CallBehaviorAction();
            //CallBehaviorAction : Element,CallAction
            //  属性： behavior:Behavior
            //  Element直接属性
            SetBaseAttribute(node, dataItem);
            //是否简单创建
            if (isSimple)
            {
                //创建进行记录
                AddSimpleCreateData(dataItem.Id);
                return node;
            }
            if (DecideIsFullCreatedData(dataItem.Id)) return node;

            //_Element_Owner
            //_NamedElement_Namespace
            //_NamedElement_ClientDependency
            //_RedefinableElement_RedefinitionContext
            //_Action_InPartition
            //_Action_Handler
            //_InvocationAction_Argument
            //_CallAction_IsSynchronous
            FillChildItemsForCallAction(node, dataItem);

            //_CallBehaviorAction_Behavior
            if (ExtendMethodService.TryGetDataProperty(dataItem, "behavior", out var behaviorItem))
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, behaviorItem.Value, out var behaviorData))
                {
                    // Unlike the other references in this file, the behavior is built with the
                    // simple flag true. Only its base attributes are set and its id is recorded
                    // through AddSimpleCreateData, so the behavior's contents are not built here.
                    var behaviorSpace = CreateBehavior(behaviorData, true);
                    if (IsNotNullNodeElement(behaviorSpace))
                        node.setBehavior(behaviorSpace);
                }

            // The node is returned whether or not a behavior was attached; a missing or unresolved
            // behavior id leaves it unset.
            return node;
        }
        #endregion
    }
}
