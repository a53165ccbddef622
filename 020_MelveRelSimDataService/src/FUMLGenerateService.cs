/*
 * Turns one workspace activity data item, and the items it owns, into an in-memory fUML model and
 * saves that model as an XMI document. GenerateFumlFile first replaces the shared model field,
 * then calls CreateActivity. CreateActivity walks the child data items and picks a factory method
 * for each by schema generalization. Factory methods for signals, events, referenced behaviors and
 * operations also register what they build in the shared model, keyed by xmi id. GenerateXmiFile
 * then sorts the model's packaged elements by orderArr and writes each one: activities through
 * GenerateActivityNode, the listed other kinds through the PackageableElement overload of
 * GenerateSubXmlElementsFor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Fuml.Elbenix.Repository.Ext;
using Fuml.Syntax.Activities;
using Fuml.Syntax.Actions;
using Fuml.Syntax.Classification;
using Fuml.Syntax.CommonBehavior;
using Fuml.Syntax.CommonStructure;
using Fuml.Syntax.Packages;
using Fuml.Syntax.SimpleClassifiers;
using Fuml.Syntax.StateMachines;
using Fuml.Syntax.StructuredClassifiers;
using Fuml.Syntax.Values;
using BelreVan.ScriptExcute;
using System.Xml;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataAccess;
using Activity = Fuml.Syntax.Activities.Activity;
using Comment = Fuml.Syntax.CommonStructure.Comment;
using DataStoreNode = Fuml.Syntax.Activities.DataStoreNode;
using DecisionNode = Fuml.Syntax.Activities.DecisionNode;
using Event = Fuml.Syntax.CommonBehavior.Event;
using FlowFinalNode = Fuml.Syntax.Activities.FlowFinalNode;
using ForkNode = Fuml.Syntax.Activities.ForkNode;
using InitialNode = Fuml.Syntax.Activities.InitialNode;
using JoinNode = Fuml.Syntax.Activities.JoinNode;
using LiteralBoolean = Fuml.Syntax.Values.LiteralBoolean;
using LiteralInteger = Fuml.Syntax.Values.LiteralInteger;
using LiteralNull = Fuml.Syntax.Values.LiteralNull;
using LiteralReal = Fuml.Syntax.Values.LiteralReal;
using LiteralString = Fuml.Syntax.Values.LiteralString;
using MergeNode = Fuml.Syntax.Activities.MergeNode;
using Model = Fuml.Elbenix.Repository.Ext.Model;
using ObjectFlow = Fuml.Syntax.Activities.ObjectFlow;
using Parameter = Fuml.Syntax.Classification.Parameter;
using Property = Fuml.Syntax.Classification.Property;
using Trigger = Fuml.Syntax.CommonBehavior.Trigger;

namespace MelveRel.Sim.DataService
{
    /// <summary>
    /// Converter from workspace data items to fUML objects and then to XMI elements. The only state
    /// kept between calls is the model field, which GenerateFumlFile replaces on every run and
    /// which the factory methods below add referenced elements to.
    /// </summary>
    public class FUMLGenerateService
    {
        /// <summary>
        /// Filled in lazily by Instance on its first call. It then stays alive for the rest of the
        /// process, together with the model field of the last run.
        /// </summary>
        private static FUMLGenerateService instance = null;
        /// <summary>
        /// Milliseconds per second, used by ConvertTimeToMillisecond. For example "2s" becomes 2 *
        /// 1000 = 2000, written as "2000ms".
        /// </summary>
        private const int MillisecondScale = 1000;
        /// <summary>
        /// Seconds per minute. With MillisecondScale it turns "2min" into 2 * 1000 * 60 = 120000,
        /// written as "120000ms".
        /// </summary>
        private const int MinuteScale = 60;
        /// <summary>
        /// Minutes per hour. The hour case multiplies all three scales, so "1.5h" becomes 1.5 *
        /// 1000 * 60 * 60 = 5400000, written as "5400000ms".
        /// </summary>
        private const int HourScale = 60;
        //供内部调度Xmi生成的全局唯一的模型实例：一个MelveRel工作空间中所有Fuml图的根都是MelveRel工作实例
        Model model = null;
        /// <summary>
        /// Sort order for packaged elements in GenerateXmiFile. The sort key is the index of the
        /// runtime type name in this array, so "Signal" sorts first. Types that are not listed,
        /// such as Activity, get int.MaxValue and are written last.
        /// </summary>
        private string[] orderArr = new string[] { "Signal", "SignalEvent", "TimeEvent", "ChangeEvent", "StateMachine", "OpaqueBehavior" };



        /// <summary>
        /// Returns the single shared instance and creates it on the first call. Every caller
        /// therefore shares the same model field.
        /// </summary>
        public static FUMLGenerateService Instance()
        {
            // The instance is created only while the field is still null, so later calls return
            // the object built on the first call.
            if (instance == null) instance = new FUMLGenerateService();
            return instance;
        }

        /// <summary>
        /// Private, so Instance is the only way to get an object of this class.
        /// </summary>
        private FUMLGenerateService()
        {

        }

        /// <summary>
        /// 生成Fuml格式的输出文件
        /// </summary>
        public void GenerateFumlFile(DataItem activityItem, string fullPath)
        {
            //1. 从Artstusio元模型数据结构转换到FUML模型结构
            model = CreateModel();
            // The model must already be assigned at this point. CreateActivity's helpers
            // (CreateSignal, CreateOperation and the event and behavior factories) add elements to
            // it as they run.
            Activity fumlActivity = CreateActivity(activityItem);
            // The activity is added after any elements registered during CreateActivity. The
            // output order does not depend on this, because GenerateXmiFile sorts by orderArr.
            model.addPackagedElement(fumlActivity);

            //2. 生成Xmi文件
            GenerateXmiFile(model, fullPath);
        }
        //生成符合XMI2.5规范的文件 
        ///ref1: http://www.omg.org/spec/XMI/2.0/UML2.0-XMI-v3.0-20080205.dtd
        //ref2：http://www.omg.org/spec/XMI 20131001
        //生成格式参考XMI 文件示例.xmi
        private void GenerateXmiFile(Model model, string fullPath)
        {
            //步骤一：创建一个XmlDocument实例
            XmlDocument xmlDoc = new XmlDocument();

            //步骤二：创建XML声明部分 <? Xml version="1.0" encoding="UTF-8"?>
            XmlDeclaration xmlDecLine = xmlDoc.CreateXmlDeclaration("1.0", "UTF-8", null);
            // The XML declaration is appended before the root element so that it is the first node
            // of the saved file.
            xmlDoc.AppendChild(xmlDecLine);

            //步骤三：创建XMI根节点
            XmlElement xmiXmiRoot = xmlDoc.CreateElement("xmi", "XMI", "http://www.omg.org/spec/XMI/20131001");
            //此行设置结果：xmlns:uml="http://www.omg.org/spec/UML/20131001"
            xmiXmiRoot.SetAttribute("xmlns:uml", "http://www.omg.org/spec/UML/20131001");
            // The document has exactly one root element, xmi:XMI. Everything else is nested under
            // it through uml:Model.
            xmlDoc.AppendChild(xmiXmiRoot);

            //步骤四：在XMI根节点上创建uml:Model节点， 并且将Model对象数据添加到uml:Model节点的属性信息
            XmlElement umlModelRoot = xmlDoc.CreateElement("uml", "Model", "http://www.omg.org/spec/UML/20131001");
            // Writes xmi:type from the runtime class name, xmi:id from the project key set in
            // CreateModel, and the name and visibility attributes.
            FillBaseAttribute(umlModelRoot, model, xmlDoc);
            xmiXmiRoot.AppendChild(umlModelRoot);

            //步骤五：按照特定顺序创建uml:Model节点的子节点的自身属性信息 和特定关联信息,顺序为 Signal->SignalEvent->TimeEvent>ChangeEvent->SatetMachine->OpaqueBehavior->Activity
            var packageElementOrederList = ((Package)model).packagedElement.OrderBy(o => {
                int idx = 0;
                // Array.IndexOf compares the exact runtime type name and returns -1 when that name
                // is not in orderArr.
                idx = Array.IndexOf(orderArr, o.GetType().Name);
                if (idx != -1)
                {
                    return idx;
                }
                else
                {
                    // Unlisted types take the largest key, which places them after every listed
                    // type.
                    return int.MaxValue;
                }
            });
            // The loop walks the sorted sequence, so XML children are appended in orderArr order.
            foreach (PackageableElement element in packageElementOrederList)
            {
                // The switch compares the exact runtime type name. A subclass with a different
                // name falls into the default branch and is not written.
                switch (element.GetType().Name)
                {

                    //Activity类有自己特定的坐标
                    case "Activity":
                        // Activities get their own element builder because they also write
                        // comments, operations, parameters, edges and nodes.
                        Activity activity = element as Activity;
                        if (activity != null)
                        {
                            // A referenced activity made by CreateRefActivity has only base data,
                            // so it is written as an activity element without children.
                            umlModelRoot.AppendChild(GenerateActivityNode(activity, xmlDoc));
                        }
                        break;

                    // These six kinds share one path: a packagedElement with base attributes, then
                    // kind-specific children from the PackageableElement overload.
                    case "Signal":
                    case "SignalEvent":
                    case "TimeEvent":
                    case "ChangeEvent":
                    case "StateMachine":
                    case "OpaqueBehavior":
                        XmlElement umlPackageElementNode = GeneratePckageElementNode(element, xmlDoc);
                        // The static type of element is PackageableElement, so this call resolves
                        // to the PackageableElement overload, not the ActivityNode one.
                        GenerateSubXmlElementsFor(umlPackageElementNode, element, xmlDoc);
                        umlModelRoot.AppendChild(umlPackageElementNode);
                        break;
                    // Any other packaged element is skipped, and nothing is written for it.
                    default:
                        break;
                }
            }

            //步骤六：保存为Xmi文件
            xmlDoc.Save(fullPath);
        }

        /// <summary>
        /// 创建Model相关的Fuml模型实例
        /// </summary>
        Model CreateModel()
        {
            //Modol有如下特点：
            //1.只有工作目录有效
            //2.设置id： 使用MelveRel的WorkId
            //3.设置name ： 使用MelveRel的WorkName
            Model fumlModel = new Model();
            // The model's xmi id is the current project's key, read from the current work each
            // time CreateModel runs.
            fumlModel.setXmiId(SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.Key);
            // The model name is the project name, so the uml:Model element carries it as its name
            // attribute.
            fumlModel.setName(SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.ProjectName);
            return fumlModel;
        }

        /// <summary>
        /// 创建Activity相关的Fuml模型实例
        /// </summary>
        private Activity CreateActivity(DataItem dataItem)
        {


            // The root activity gets its id, name and visibility from the data item. Its children
            // are attached below.
            Activity activity = new Activity();
            SetBaseData(activity, dataItem);
            //创建Acticity的所有属性数据（所有实现UML元素接口）和关联数据（进行递归处理）
            if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, dataItem.Id, out List<DataItem> childItems))
            {
                // Each direct child goes through the first branch whose schema check matches, so
                // the order of these checks decides how a child that generalizes more than one
                // schema is treated.
                foreach (var childItem in childItems)
                {
                    //A)comment:构建图备注对象，并且将其加入activity的OnwComment列表中
                    if (childItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Comment")))
                    {
                        // A comment gets only an id and a body. CreateComment does not call
                        // SetBaseData, so the comment has no name or visibility.
                        Comment comment = CreateComment(childItem);
                        //父子关系处理
                        activity.ownedComment.addValue(comment);
                    }
                    //B)Operation
                    else if (childItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Operation")))
                    {
                        // Operations can also arrive through CallOperationAction nodes further
                        // down. Adding only when the xmi id is not yet present keeps
                        // ownedOperation free of duplicates.
                        Operation op = CreateOperation(childItem);
                        if (activity.ownedOperation.FirstOrDefault(c => c.getXmiId() == op.getXmiId()) == null)
                        {
                            activity.addOwnedOperation(op);
                        }
                    }
                    //C)Parm：构建输入参数对象，并且将其加入Behavior的参数列表中
                    else if (childItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Parameter")))
                    {
                        // Parameters are attached in the order the children come back, and
                        // GenerateActivityNode writes them in that order.
                        Parameter par = CreateParameter(childItem);
                        //父子关系处理
                        activity.addOwnedParameter(par);
                    }
                    //D）ActivityPartition对应泳道
                    else if (childItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ActivityPartition")))
                    {
                        // Partitions do not become fUML elements, so the loop moves straight to
                        // the next child.
                        continue;
                    }

                    //E）InterruptibleActivityRegion
                    else if ((childItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("InterruptibleActivityRegion"))
                        || childItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("StructuredActivityNode")))
                        || childItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("SequenceNode")))
                    {
                        // Interruptible regions, structured nodes and sequence nodes all become a
                        // StructuredActivityNode that holds its own nested nodes and edges.
                        StructuredActivityNode node = CreateStructuredActivityNode(childItem);
                        activity.addStructuredNode(node);
                    }



                    //L)构建节点对象，并且将其加入Activity的Node列表中
                    else
                    {
                        // CreateActivityNode returns null for a schema it does not recognise. Such
                        // children are dropped by the null check below.
                        ActivityNode fumlActivityNode = CreateActivityNode(childItem);
                        //构建其他结点
                        //1.CallOperationAction
                        if (fumlActivityNode != null)
                        {
                            // For a CallOperationAction, the referenced operation is also listed
                            // on the activity so that the XMI writes it under ownedOperation.
                            if (fumlActivityNode is CallOperationAction operationActionModel)
                            {
                                if (ExtendMethodService.TryGetDataProperty(childItem, "operation", out var opPg)
                                    && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, opPg.Value, out var operationItem))
                                {
                                    // This builds a second Operation object for the same data
                                    // item; CreateCallOperationAction already built one. Both
                                    // carry the same xmi id, and the id check below keeps only one
                                    // in ownedOperation.
                                    Operation op = CreateOperation(operationItem);
                                    if (activity.ownedOperation.FirstOrDefault(c => c.getXmiId() == op.getXmiId()) == null)
                                    {
                                        activity.addOwnedOperation(op);
                                    }
                                }
                            }
                            // Only nodes recognised by CreateActivityNode reach activity.node,
                            // which is the list GenerateActivityNode writes.
                            activity.node.addValue(fumlActivityNode);
                        }
                    }
                }
            }

            //然后将Activity的输入输出边构建好并且加入node列表
            ActivityNodeList nodeList = GetAllActivityNode(activity);
            // Edges are built only after every node exists, so that source and target ids can be
            // matched against the finished node list. That list also contains pins and nodes
            // nested in structured nodes.
            if (DataExtends.TryGetAllDataItemsByOwner(SingleApp.Instance().CurrentWork, dataItem.Id, out childItems))
            {
                foreach (var childItem in childItems)
                {
                    // ControlFlow is checked before ObjectFlow. An item whose schema generalizes
                    // both becomes a control flow.
                    if (childItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ControlFlow")))
                    {
                        var controlFlow = CreateControlFlow(childItem, nodeList);
                        // An edge is kept only when both ends matched a node. For example, a flow
                        // that touches a partition or a skipped item has a null end and is
                        // dropped.
                        if (controlFlow.target != null && controlFlow.source != null)
                        {
                            activity.edge.addValue(controlFlow);
                        }
                    }
                    else if (childItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ObjectFlow")))
                    {
                        var objFlow = CreateObjectFlow(childItem, nodeList);
                        // Object flows are filtered the same way: both ends must have been found
                        // in nodeList.
                        if (objFlow.target != null && objFlow.source != null)
                        {
                            activity.edge.addValue(objFlow);
                        }
                    }
                }
            }
            return activity;
        }

        //根据元模型动态创建ActivityNode的实例
        private ActivityNode CreateActivityNode(DataItem dataItem)
        {
            // Stays null when none of the schema checks below match. CreateActivity and
            // CreateStructuredActivityNode treat null as "skip this child".
            ActivityNode activityNode = null;
            if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("InitialNode")))
            {
                activityNode = new InitialNode();
                SetBaseData(activityNode, dataItem);
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("CallOperationAction")))
            {
                // Specific action kinds are checked before the general Action check further down.
                // Otherwise every action would match that check first.
                activityNode = CreateCallOperationAction(dataItem);
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("SendSignalAction")))
            {
                activityNode = CreateSendSignalAction(dataItem);
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("AcceptEventAction")))
            {
                activityNode = CreateAcceptEventAction(dataItem);
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("OpaqueAction")))
            {
                activityNode = CreateOpaqueAction(dataItem);
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ValueSpecificationAction")))
            {
                activityNode = CreateValueSpecificationAction(dataItem);
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ReadSelfAction")))
            {
                activityNode = CreateReadSelfAction(dataItem);
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ReadStructuralFeatureAction")))
            {
                activityNode = CreateReadStructuralFeatureAction(dataItem);
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("CreateObjectAction")))
            {
                activityNode = CreateCreateObjectAction(dataItem);
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("StartObjectBehaviorAction")))
            {
                activityNode = CreateStartObjectBehaviorAction(dataItem);
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("AddStructuralFeatureValueAction")))
            {
                activityNode = CreateAddStructuralFeatureValueAction(dataItem);
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Action"))
                || dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("CallBehaviorAction")))
            {
                // Fallback for actions: any schema generalizing Action that did not match an
                // earlier, more specific check is built as a CallBehaviorAction.
                activityNode = CreateCallBehaviorAction(dataItem);
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("DataStoreNode")))
            {
                // DataStoreNode is checked before the CentralBufferNode/ObjectNode case at the
                // end, so data stores keep their own type.
                activityNode = new DataStoreNode();
                SetBaseData(activityNode, dataItem);
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("DecisionNode")))
            {
                activityNode = new DecisionNode();
                SetBaseData(activityNode, dataItem);
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("MergeNode")))
            {
                activityNode = new MergeNode();
                SetBaseData(activityNode, dataItem);
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ForkNode")))
            {
                activityNode = new ForkNode();
                SetBaseData(activityNode, dataItem);
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("JoinNode")))
            {
                activityNode = new JoinNode();
                SetBaseData(activityNode, dataItem);
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ActivityFinalNode")))
            {
                activityNode = new global::Fuml.Syntax.Activities.ActivityFinalNode();
                SetBaseData(activityNode, dataItem);
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("FlowFinalNode")))
            {
                activityNode = new FlowFinalNode();
                SetBaseData(activityNode, dataItem);
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ActivityParameterNode")))
            {
                // ActivityParameterNode comes before the ObjectNode check, so a parameter node
                // whose schema also generalizes ObjectNode stays a parameter node.
                activityNode = CreateActivityParameterNode(dataItem);
            }
            else if ((dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("CentralBufferNode"))
                || dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ObjectNode"))))
            {
                // Any schema that generalizes CentralBufferNode or ObjectNode and matched nothing
                // earlier becomes a plain CentralBufferNode.
                activityNode = new CentralBufferNode();
                SetBaseData(activityNode, dataItem);
            }
            return activityNode;
        }
        /// <summary>
        /// Builds a control flow and resolves its ends by comparing each node's xmi id with the
        /// item's SourceId and TargetId.
        /// </summary>
        private ControlFlow CreateControlFlow(DataItem dataItem, ActivityNodeList allNodes)
        {
            //1)创建ControlFlow，并且设置其基础信息和类型专有信息
            ControlFlow c = new ControlFlow();
            SetBaseData(c, dataItem);
            // When no node in allNodes has a matching id, source stays null. Callers drop such
            // edges.
            c.source = allNodes.Find(o => o.getXmiId() == dataItem.SourceId);
            c.target = allNodes.Find(o => o.getXmiId() == dataItem.TargetId);
            //2)根据规则将guard类型转换为OpaqueExpression类型
            if(ExtendMethodService.TryGetDisplayValueOfValueSpecification(dataItem, "guard", out string statement, out _))
            {
                // The guard text becomes an OpaqueExpression with a new GUID id, so the guard id
                // changes from one export to the next.
                c.guard = CreateOpaqueExpression(statement);
            }
            return c;
        }

        /// <summary>
        /// Same construction as CreateControlFlow, but for object flows. The ends and the optional
        /// guard are resolved the same way.
        /// </summary>
        private ObjectFlow CreateObjectFlow(DataItem dataItem, ActivityNodeList allNodes)
        {
            //1)创建ControlFlow，并且设置其基础信息和类型专有信息
            ObjectFlow c = new ObjectFlow();
            SetBaseData(c, dataItem);
            c.source = allNodes.Find(o => o.getXmiId() == dataItem.SourceId);
            c.target = allNodes.Find(o => o.getXmiId() == dataItem.TargetId);
            //2)根据规则将guard类型转换为OpaqueExpression类型
            if (ExtendMethodService.TryGetDisplayValueOfValueSpecification(dataItem, "guard", out string statement, out _))
            {
                c.guard = CreateOpaqueExpression(statement);
            }
            return c;
        }

        /// <summary>
        /// Builds a read action with the feature it reads and its pins.
        /// </summary>
        private ReadStructuralFeatureAction CreateReadStructuralFeatureAction(DataItem dataItem)
        {
            ReadStructuralFeatureAction actionNode = new ReadStructuralFeatureAction();
            SetBaseData(actionNode, dataItem);
            if (ExtendMethodService.TryGetDataProperty(dataItem, "structuralFeature", out var pg))
            {
                // The property may hold several ids separated by ';'. Each id that resolves
                // overwrites structuralFeature, so for "a;b" where both resolve, the feature built
                // from b is kept.
                string[] ids = pg.Value.ToListBySplit(';');
                foreach (string id in ids)
                {
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, id, out var propertyItem))
                    {
                        actionNode.structuralFeature = CreateProperty(propertyItem);
                    }
                }
            }
            // Direct child pins are sorted by schema: InputPins go to input and OutputPins go to
            // output. Other children are ignored.
            if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, dataItem.Id, out List<DataItem> childItems))
            {
                foreach (var childItem in childItems)
                {
                    if (childItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("InputPin")))
                    {
                        InputPin pin = new InputPin();
                        SetBaseData(pin, childItem);
                        actionNode.input.addValue(pin);
                    }
                    else if (childItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("OutputPin")))
                    {
                        OutputPin pin = new OutputPin();
                        SetBaseData(pin, childItem);
                        actionNode.output.addValue(pin);
                    }
                }
            }
            return actionNode;
        }

        /// <summary>
        /// Builds the action with pins only. Inputs are collected in the input list, and output
        /// pins go through setResult.
        /// </summary>
        private CreateObjectAction CreateCreateObjectAction(DataItem dataItem)
        {
            CreateObjectAction actionNode = new CreateObjectAction();
            SetBaseData(actionNode, dataItem);
            if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, dataItem.Id, out List<DataItem> childItems))
            {
                foreach (var childItem in childItems)
                {
                    if (childItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("InputPin")))
                    {
                        InputPin pin = new InputPin();
                        SetBaseData(pin, childItem);
                        actionNode.input.addValue(pin);
                    }
                    else if (childItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("OutputPin")))
                    {
                        OutputPin pin = new OutputPin();
                        SetBaseData(pin, childItem);
                        // setResult is called once for each OutputPin child, so with several
                        // output pins the last one set is the one that remains.
                        actionNode.setResult(pin);
                    }
                }
            }
            return actionNode;
        }

        /// <summary>
        /// Builds the action from its direct pin children. Input pins become the object and output
        /// pins are appended to output.
        /// </summary>
        private StartObjectBehaviorAction CreateStartObjectBehaviorAction(DataItem dataItem)
        {
            StartObjectBehaviorAction actionNode = new StartObjectBehaviorAction();
            SetBaseData(actionNode, dataItem);
            if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, dataItem.Id, out List<DataItem> childItems))
            {
                foreach (var childItem in childItems)
                {
                    if (childItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("InputPin")))
                    {
                        InputPin pin = new InputPin();
                        SetBaseData(pin, childItem);
                        // setObject is called once for each InputPin child, so when there are
                        // several input pins the last one wins.
                        actionNode.setObject(pin);
                    }
                    else if (childItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("OutputPin")))
                    {
                        OutputPin pin = new OutputPin();
                        SetBaseData(pin, childItem);
                        actionNode.output.addValue(pin);
                    }
                }
            }
            return actionNode;
        }

        /// <summary>
        /// Builds the action from properties rather than only from children: isReplaceAll, the
        /// feature, and the object and value pins come from property values that name other data
        /// items.
        /// </summary>
        private AddStructuralFeatureValueAction CreateAddStructuralFeatureValueAction(DataItem dataItem)
        {
            AddStructuralFeatureValueAction actionNode = new AddStructuralFeatureValueAction();
            SetBaseData(actionNode, dataItem);
            if (ExtendMethodService.TryGetDataProperty(dataItem, "isReplaceAll", out var replaceProperty))
            {
                // bool.TryParse accepts "true" and "false" in any letter case. Any other text
                // leaves isReplaceAll at its default.
                if (bool.TryParse(replaceProperty.Value, out var isReplaceAll))
                {
                    actionNode.setIsReplaceAll(isReplaceAll);
                }
            }
            if (ExtendMethodService.TryGetDataProperty(dataItem, "structuralFeature", out var pg))
            {
                // As in CreateReadStructuralFeatureAction, each resolvable id in the ';' list
                // replaces the previous feature, so the last one wins.
                string[] ids = pg.Value.ToListBySplit(';');
                foreach (string id in ids)
                {
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, id, out var propertyItem))
                    {
                        actionNode.setStructuralFeature(CreateProperty(propertyItem));
                    }
                }
            }
            //处理object
            if (ExtendMethodService.TryGetDataProperty(dataItem, "object", out var objectProperty))
            {
                // The object pin is built from the data item named by the "object" property, not
                // from a search of the children.
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, objectProperty.Value, out var childItem))
                {
                    InputPin pin = new InputPin();
                    SetBaseData(pin, childItem);
                    actionNode.setObject(pin);
                }
            }
            //处理value
            if (ExtendMethodService.TryGetDataProperty(dataItem, "value", out var valueProperty))
            {
                // The value pin is built the same way, from the item the "value" property points
                // to.
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, valueProperty.Value, out var childItem))
                {
                    InputPin pin = new InputPin();
                    SetBaseData(pin, childItem);
                    actionNode.setValue(pin);
                }
            }
            //处理result
            if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, dataItem.Id, out var childItems))
            {
                // Only the first OutputPin child becomes the result. Any later output pins are
                // ignored.
                var childItem = childItems.FirstOrDefault(c => c.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("OutputPin")));
                if (childItem != null)
                {
                    OutputPin pin = new OutputPin();
                    SetBaseData(pin, childItem);
                    actionNode.setResult(pin);
                }
            }
            return actionNode;
        }

        /// <summary>
        /// Builds the action from its direct pin children. The XMI writer later writes inputs as
        /// object elements and outputs as result elements.
        /// </summary>
        private ReadSelfAction CreateReadSelfAction(DataItem dataItem)
        {
            ReadSelfAction actionNode = new ReadSelfAction();
            SetBaseData(actionNode, dataItem);
            if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, dataItem.Id, out List<DataItem> childItems))
            {
                foreach (var childItem in childItems)
                {
                    if (childItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("InputPin")))
                    {
                        InputPin pin = new InputPin();
                        SetBaseData(pin, childItem);
                        actionNode.input.addValue(pin);
                    }
                    else if (childItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("OutputPin")))
                    {
                        OutputPin pin = new OutputPin();
                        SetBaseData(pin, childItem);
                        actionNode.output.addValue(pin);
                    }
                }
            }
            return actionNode;
        }

        /// <summary>
        /// Wraps a text expression in an OpaqueExpression. Each call generates a new GUID as its
        /// xmi id.
        /// </summary>
        private ValueSpecification CreateOpaqueExpression(string body)
        {
            //基于统一规则，如果存在Value，那么添加OpaqueExpression
            OpaqueExpression actionNode = new OpaqueExpression();
            actionNode.setXmiId(System.Guid.NewGuid().ToString());
            // The text is stored as the expression's only body. The XMI writers read just body[0].
            actionNode.addBody(body);
            return actionNode;
        }

        /// <summary>
        /// Builds the action's literal value from the data item named by its "value" property, and
        /// its pins from its children.
        /// </summary>
        private ValueSpecificationAction CreateValueSpecificationAction(DataItem dataItem)
        {
            ValueSpecificationAction actionNode = new ValueSpecificationAction();
            SetBaseData(actionNode, dataItem);
            if (ExtendMethodService.TryGetDataProperty(dataItem, "value", out var pg))
            {
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, pg.Value, out var valueItem))
                {
                    //确定值的类型：核心考虑两种合法值下的情况：一种是直接赋值，另一种是通过Value节点赋值的
                    //I)如果通过Value维护，先获取Value节点的类型
                    string valueType = ExtendMethodService.GetDefaultValueType(valueItem);
                    if (ExtendMethodService.TryGetDataProperty(valueItem, "value", out var valuePg))
                    {
                        ValueSpecification spec = CreateLiteralType(valueType, valuePg.Value);
                        if (spec != null)
                        {
                            // SetBaseData overwrites the GUID that CreateLiteralType assigned with
                            // the value item's id, and sets its name and visibility.
                            SetBaseData(spec, valueItem);
                            actionNode.setValue(spec);
                        }
                    }
                }
            }
            // Pins are collected as plain input and output. The XMI writer turns inputs into
            // argument elements and outputs into result elements.
            if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, dataItem.Id, out List<DataItem> childItems))
            {
                foreach (var childItem in childItems)
                {
                    if (childItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("InputPin")))
                    {
                        InputPin pin = new InputPin();
                        SetBaseData(pin, childItem);
                        actionNode.input.addValue(pin);
                    }
                    else if (childItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("OutputPin")))
                    {
                        OutputPin pin = new OutputPin();
                        SetBaseData(pin, childItem);
                        actionNode.output.addValue(pin);
                    }
                }
            }
            return actionNode;
        }
       
        /// <summary>
        /// Builds a CallBehaviorAction. The called behavior is resolved from the "behavior"
        /// property, and the pins become arguments and results.
        /// </summary>
        private CallBehaviorAction CreateCallBehaviorAction(DataItem dataItem)
        {
            CallBehaviorAction actionNode = new CallBehaviorAction();
            SetBaseData(actionNode, dataItem);
            if (ExtendMethodService.TryGetDataProperty(dataItem, "behavior", out var pg))
            {
                if(DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, pg.Value, out var item))
                {
                    // Only Activity, StateMachine and OpaqueBehavior targets are handled. Each one
                    // is also registered in the model so that it is written as a packaged element.
                    if (item.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Activity")))
                    {
                        // The referenced activity is a shell that holds only base data. Its own
                        // nodes are not built here.
                        Activity reActivity = CreateRefActivity(item);
                        actionNode.behavior = reActivity;
                    }
                    else if (item.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("StateMachine")))
                    {
                        StateMachine stateMachine = CreateStateMachine(item);
                        actionNode.behavior = stateMachine;
                    }
                    else if (item.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("OpaqueBehavior")))
                    {
                        OpaqueBehavior opaqueBehavior = CreateOpaqueBehavior(item);
                        actionNode.behavior = opaqueBehavior;
                    }
                }
            }
            if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, dataItem.Id, out List<DataItem> childItems))
            {
                foreach (var childItem in childItems)
                {
                    if (childItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("InputPin")))
                    {
                        InputPin pin = new InputPin();
                        SetBaseData(pin, childItem);
                        // Input pins go to the argument list and output pins to the result list.
                        // GenerateSubXmlElementsFor writes those two lists.
                        actionNode.addArgument(pin);
                    }
                    else if (childItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("OutputPin")))
                    {
                        OutputPin pin = new OutputPin();
                        SetBaseData(pin, childItem);
                        actionNode.addResult(pin);
                    }
                }
            }
            return actionNode;
        }

        /// <summary>
        /// Builds a CallOperationAction. The "operation" property selects the operation, and the
        /// child pins are split into target, arguments and results.
        /// </summary>
        private CallOperationAction CreateCallOperationAction(DataItem dataItem)
        {
            CallOperationAction actionNode = new CallOperationAction();
            SetBaseData(actionNode, dataItem);
            if (ExtendMethodService.TryGetDataProperty(dataItem, "operation", out var pg))
            {
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, pg.Value, out var item))
                {
                    // CreateOperation also registers the operation in the model's ownedMember list
                    // if its id is not there yet.
                    Operation op = CreateOperation(item);
                    actionNode.setOperation(op);
                }
            }
            if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, dataItem.Id, out List<DataItem> childItems))
            {
                foreach (var childItem in childItems)
                {
                    //InputPin和设定的Target一块作为Operation的参数；OutputPin作为结果
                    if (childItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("InputPin")))
                    {
                        InputPin pin = new InputPin();
                        SetBaseData(pin, childItem);
                        // The input pin named by the "target" property (without one, the first
                        // input pin) becomes the target and the others become arguments. The XMI
                        // writer emits the target and then the argument list.
                        bool isTarget = ExtendMethodService.TryGetDataProperty(dataItem, "target", out var targetPg) ? targetPg.Value == childItem.Id : actionNode.target == null;
                        if (isTarget) actionNode.setTarget(pin);
                        else actionNode.addArgument(pin);
                    }
                    else if (childItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("OutputPin")))
                    {
                        OutputPin pin = new OutputPin();
                        SetBaseData(pin, childItem);
                        actionNode.addResult(pin);
                    }
                }
            }
            return actionNode;
        }

        /// <summary>
        /// Builds an OpaqueAction whose single body embeds its language tag, and collects its pins.
        /// </summary>
        private OpaqueAction CreateOpaqueAction(DataItem dataItem)
        {
            OpaqueAction actionNode = new OpaqueAction();
            SetBaseData(actionNode, dataItem);
            //body和language
            string language = ScriptLanguageMap.ToString(ScriptLanguage.CSharp);
            if (ExtendMethodService.TryGetDataProperty(dataItem, "language", out var languagePg))
            {
                // The language list is filled only from an explicit property, but the body below
                // always carries a language tag.
                actionNode.addLanguage(languagePg.Value);
                language = languagePg.Value;
            }
            if (ExtendMethodService.TryGetDataProperty(dataItem, "body", out var bodyPg))
            {
                // The doubled braces produce literal braces. Language "ocl" and body "foo()" give
                // "{language:ocl}{foo()}".
                actionNode.addBody($"{{language:{language}}}{{{bodyPg.Value}}}");
            }
            //添加输入输出
            if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, dataItem.Id, out List<DataItem> childItems))
            {
                // Children that are neither InputPin nor OutputPin are ignored.
                foreach (var childItem in childItems)
                {
                    if (childItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("InputPin")))
                    {
                        InputPin pin = new InputPin();
                        SetBaseData(pin, childItem);
                        actionNode.input.addValue(pin);
                    }
                    else if (childItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("OutputPin")))
                    {
                        OutputPin pin = new OutputPin();
                        SetBaseData(pin, childItem);
                        actionNode.output.addValue(pin);
                    }
                }
            }
            return actionNode;
        }

        /// <summary>
        /// Builds a SendSignalAction with its signal, its port and its input pins as arguments.
        /// </summary>
        private SendSignalAction CreateSendSignalAction(DataItem dataItem)
        {
            SendSignalAction actionNode = new SendSignalAction();
            SetBaseData(actionNode, dataItem);
            //getSignal
            if (ExtendMethodService.TryGetDataProperty(dataItem, "signal", out var pg))
            {
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, pg.Value, out var item))
                {
                    // CreateSignal builds the signal with its attributes and also adds it to the
                    // model's packaged elements if its id is not there yet.
                    actionNode.setSignal(CreateSignal(item));
                }
            }
            //getPort
            if (ExtendMethodService.TryGetDataProperty(dataItem, "onPort", out var pgPort))
            {
                // The port is kept as the raw property text, and the XMI writer emits it unchanged
                // as onPort.
                actionNode.setPort(pgPort.Value);
            }
            //add arguments
            if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, dataItem.Id, out List<DataItem> childItems))
            {
                // Only InputPin children are used, as arguments. Output pins and other children
                // are not read.
                foreach (var childItem in childItems)
                {
                    if (childItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("InputPin")))
                    {
                        InputPin pin = new InputPin();
                        SetBaseData(pin, childItem);
                        actionNode.addArgument(pin);
                    }
                }
            }
            return actionNode;
        }
        /// <summary>
        /// Builds an AcceptEventAction from its pin children and at most one trigger.
        /// </summary>
        private AcceptEventAction CreateAcceptEventAction(DataItem dataItem)
        {
            AcceptEventAction actionNode = new AcceptEventAction();
            SetBaseData(actionNode, dataItem);
            if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, dataItem.Id, out List<DataItem> childItems))
            {
                foreach (var childItem in childItems)
                {
                    if (childItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("InputPin")))
                    {
                        InputPin pin = new InputPin();
                        SetBaseData(pin, childItem);
                        actionNode.input.addValue(pin);
                    }
                    else if (childItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("OutputPin")))
                    {
                        OutputPin pin = new OutputPin();
                        SetBaseData(pin, childItem);
                        actionNode.output.addValue(pin);
                    }
                }
            }
            // The children are fetched a second time for the trigger search, independently of the
            // pin loop above.
            if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, dataItem.Id, out var childItemForTrigger)){
                // Only the first child whose schema generalizes Trigger is used. Further triggers
                // are ignored.
                var trrigerItem = (childItemForTrigger.ToList()).Find(o => o.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Trigger")));
                if (trrigerItem != null)
                {
                    actionNode.addTrigger(CreateTrigger(trrigerItem));
                }
            }
            return actionNode;
        }
        /// <summary>
        /// Builds a structured node: pins become structured inputs and outputs, other children
        /// become nested nodes, and flows are then resolved against a local node list.
        /// </summary>
        private StructuredActivityNode CreateStructuredActivityNode(DataItem dataItem)
        {
            StructuredActivityNode actionNode = new StructuredActivityNode();
            SetBaseData(actionNode, dataItem);
            // Local lookup list for edges inside this node. It holds the nested nodes plus the
            // pins of nested CallBehaviorActions; the activity-level list is not used.
            ActivityNodeList nodeList = new ActivityNodeList();
            if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, dataItem.Id, out List<DataItem> childItems))
            {
                foreach (var childItem in childItems)
                {
                    if (childItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("InputPin")))
                    {
                        InputPin pin = new InputPin();
                        SetBaseData(pin, childItem);
                        actionNode.addStructuredNodeInput(pin);
                    }
                    else if (childItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("OutputPin")))
                    {
                        OutputPin pin = new OutputPin();
                        SetBaseData(pin, childItem);
                        actionNode.addStructuredNodeOutput(pin);
                    }
                    else
                    {
                        // Nested children are built through the same CreateActivityNode dispatch
                        // as top-level nodes. Children it does not recognise are dropped.
                        ActivityNode fumlActivityNode = CreateActivityNode(childItem);
                        if (fumlActivityNode != null)
                        {
                            actionNode.node.addValue(fumlActivityNode);
                            nodeList.addValue(fumlActivityNode);
                            // Pins of nested CallBehaviorActions are added to the lookup list so
                            // that flows can end on them.
                            if (fumlActivityNode is CallBehaviorAction callBehaviorAction)
                            {
                                if (callBehaviorAction.output?.Count > 0)
                                {
                                    nodeList.AddRange(callBehaviorAction.output);
                                }
                                if (callBehaviorAction.input?.Count > 0)
                                {
                                    nodeList.AddRange(callBehaviorAction.input);
                                }
                            }
                        }
                    }
                }
            }
            List<DataItem> refItemls = null;
            // Flows are taken from the broader owner lookup after all nested nodes exist, so both
            // ends can be matched.
            if (DataExtends.TryGetAllDataItemsByOwner(SingleApp.Instance().CurrentWork, dataItem.Id, out refItemls))
            {
                foreach (var childItem in refItemls)
                {
                    // Items whose OwnerId is this node's id are skipped, so only items from the
                    // broader lookup that this node does not own directly become edges.
                    if (childItem.OwnerId == dataItem.Id)//引用对象不处理
                    {
                        continue;
                    }
                    if (childItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ObjectFlow")))
                    {
                        var objFlow = CreateObjectFlow(childItem, nodeList);
                        // As at the activity level, a flow is kept only when both of its ends were
                        // found in the local list.
                        if (objFlow.target != null && objFlow.source != null)
                            actionNode.edge.addValue(objFlow);
                    }
                    else if (childItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ControlFlow")))
                    {
                        var controlFlow = CreateControlFlow(childItem, nodeList);
                        if (controlFlow.target != null && controlFlow.source != null)
                            actionNode.edge.addValue(controlFlow);
                    }
                }
            }
            return actionNode;
        }
        /// <summary>
        /// 创建一个新的ActivityParameterNode引用对象
        /// </summary>
        private ActivityParameterNode CreateActivityParameterNode(DataItem dataItem)
        {
            // Builds the parameter node and links it to the first Parameter reached through its
            // "ref" associations.
            ActivityParameterNode fumlNode = new ActivityParameterNode();
            SetBaseData(fumlNode, dataItem);
            // When the data access service is not available, the node is returned without a
            // parameter.
            if(DataAccessService.GetProxy().GetService<IDataItemAccess>(out var service))
            {
                List<DataItem> references = service.GetAssociatedDataItemBySource(dataItem.Id, "ref");
                foreach (var refItem in references)
                {
                    if (refItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Parameter")))
                    {
                        fumlNode.setParameter(CreateParameter(refItem));
                        // Only the first referenced item whose schema generalizes Parameter is
                        // used. The loop stops as soon as one is found.
                        break;
                    }
                }
            }
            return fumlNode;
        }
        /// <summary>
        /// 创建一个新的Comment引用对象
        /// </summary>
        private Comment CreateComment(DataItem dataItem)
        {
            // Uses only the item's id and its "body" property. A comment gets no name and no
            // visibility.
            Comment comment = new Comment();
            comment.setXmiId(dataItem.Id);
            if (ExtendMethodService.TryGetDataProperty(dataItem, "body", out var pg))
            {
                comment.setBody(pg.Value);
            }
            return comment;
        }
        /// <summary>
        /// 创建一个新的Parameter引用对象
        /// </summary>
        private Parameter CreateParameter(DataItem dataItem)
        {
            // Builds a parameter with its direction and a named data type.
            Parameter par = new Parameter();
            SetBaseData(par, dataItem);
            //direction
            if (ExtendMethodService.TryGetDataProperty(dataItem, "direction", out var pg))
            {
                // Matching is exact and case-sensitive: "in", "out" and "inout" map to their
                // kinds, and any other value (for example "In") becomes RETURN. When the property
                // is missing, the direction keeps the Parameter default.
                if (pg.Value == "in") par.direction = ParameterDirectionKind.IN_;
                else if (pg.Value == "out") par.direction = ParameterDirectionKind.OUT_;
                else if(pg.Value == "inout") par.direction = ParameterDirectionKind.INOUT_;
                else par.direction = ParameterDirectionKind.RETURN_;
            }
            //type
            if (ExtendMethodService.TryGetDataProperty(dataItem, "type", out var typePg))
            {
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, typePg.Value, out var typeItem))
                {
                    // The type is a new DataType with no id. Only its name is set, and
                    // GenerateXmlElementByParameter writes that name as the type attribute.
                    par.type = new global::Fuml.Syntax.SimpleClassifiers.DataType()
                    {
                        name = typeItem.Value
                    };
                }
            }
            return par;
        }
        /// <summary>
        /// 创建一个新的Property引用对象
        /// </summary>
        private Property CreateProperty(DataItem dataItem)
        {
            // Builds a property. A default value and an association are added only when the item
            // has a "type" property.
            Property par = new Property();
            SetBaseData(par, dataItem);
            //type
            if (ExtendMethodService.TryGetDataProperty(dataItem, "type", out var typePg))
            {
                //默认值
                var defaultValueStatement = string.Empty;
                // When there is no displayable default value, the default statement stays empty.
                // CreateLiteralType then produces 0, false, 0.0 or an empty string, depending on
                // the kind.
                if(ExtendMethodService.TryGetDisplayValueOfValueSpecification(dataItem, "defaultValue", out var displayValue, out var valueCategory))
                {
                    defaultValueStatement = displayValue;
                }
                // The raw type text is used as the literal kind. For example "integer" becomes
                // Integer through ToUpperInitial, giving a LiteralInteger. Unknown kinds give a
                // null defaultValue.
                par.defaultValue = CreateLiteralType(typePg.Value, defaultValueStatement);

                #region 验证Fuml关系加载是否合理（已验证）
                // Each typed property gets its own new Association with a new GUID id and a fixed
                // name.
                Association association = new Association();
                association.setXmiId(System.Guid.NewGuid().ToString());
                association.setName("测试关联");
                par._setAssociation(association);
                #endregion
            }
            return par;
        }

        /// <summary>
        /// Uppercases only the first character and leaves the rest unchanged: "int" becomes "Int"
        /// and "iNT" becomes "INT". Null and empty strings are returned as they are.
        /// </summary>
        public string ToUpperInitial(string s)
        {
            if (string.IsNullOrEmpty(s)) return s;
            return s.Substring(0, 1).ToUpper() + s.Substring(1);
        }

        /// <summary>
        /// Maps a kind name to a literal value specification. Unparsable text falls back to zero or
        /// false, and unknown kinds return null.
        /// </summary>
        private ValueSpecification CreateLiteralType(string type, string value)
        {
            ValueSpecification spec = null;
            // A null or empty kind goes to the default branch, so no literal is created.
            switch (ToUpperInitial(type))
            {
                case "Integer":
                case "Int":
                case "LiteralInteger":
                    // int.TryParse rejects text such as "3.5" or "", and those cases fall back to
                    // a value of 0.
                    if(int.TryParse(value, out var intValue))
                    {
                        spec = new LiteralInteger()
                        {
                            value = intValue,
                        };
                    }
                    else
                    {
                        spec = new LiteralInteger()
                        {
                            value = 0,
                        };
                    }
                    break;
                case "Boolean":
                case "LiteralBoolean":
                    // bool.TryParse accepts "true" and "false" in any letter case. Anything else
                    // gives false.
                    if (bool.TryParse(value, out var boolVal))
                    {
                        spec = new LiteralBoolean()
                        {
                            value = boolVal
                        };
                    }
                    else
                    {
                        spec = new LiteralBoolean()
                        {
                            value = false
                        };
                    }
                    break;
                case "Real":
                case "LiteralReal":
                    // double.TryParse follows the current culture's number format. "3.5" parses to
                    // 3.5 where '.' is the decimal separator; text that does not parse gives 0.0.
                    if (double.TryParse(value, out var doubleValue))
                    {
                        spec = new LiteralReal()
                        {
                            value = doubleValue,
                        };
                    }
                    else
                    {
                        spec = new LiteralReal()
                        {
                            value = 0.0,
                        };
                    }
                    break;
                case "String":
                case "LiteralString":
                    // String literals keep the text exactly as given, including an empty string.
                    spec = new LiteralString()
                    {
                        value = value,
                    };
                    break;
                case "Void":
                case "LiteralNull":
                    // Both Void and LiteralNull produce a LiteralNull with no value.
                    // GetValueOfValueSpec writes it as an empty string.
                    spec = new LiteralNull()
                    {

                    };
                    break;
                default:
                    break;
            }
            if(spec != null)
            {
                // Only a literal that was created gets a new GUID id. Callers such as
                // CreateValueSpecificationAction may overwrite it.
                spec.setXmiId(System.Guid.NewGuid().ToString());
            }
            return spec;
        }

        /// <summary>
        /// 创建一个新的CallEvent引用对象
        /// </summary>
        private CallEvent CreateCallEvent(DataItem dataItem)
        {
            // Builds a CallEvent, and links its operation when the "operation" property resolves
            // to a data item.
            CallEvent callEvent = new CallEvent();
            SetBaseData(callEvent, dataItem);
            if (ExtendMethodService.TryGetDataProperty(dataItem, "operation", out var opPg))
            {
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, opPg.Value, out var operationItem))
                {
                    // CreateOperation also adds the operation to the model's ownedMember list if
                    // that id is not already there.
                    callEvent.operation = CreateOperation(operationItem);
                }
            }
            return callEvent;
        }

        /// <summary>
        /// 创建一个新的Trigger引用对象
        /// </summary>
        private Trigger CreateTrigger(DataItem dataItem)
        {
            // Builds a trigger with its port and the first event that can be built from its "ref"
            // associations.
            Trigger trigger = new Trigger();
            SetBaseData(trigger, dataItem);
            if (ExtendMethodService.TryGetDataProperty(dataItem, "port", out var pg))
            {
                trigger.setPort(pg.Value);
            }
            // Without the data access service, the trigger is returned with only its base data and
            // port.
            if (!DataAccessService.GetProxy().GetService<IDataItemAccess>(out var service)) return trigger;

            var references = service.GetAssociatedDataItemBySource(dataItem.Id, "ref");
            foreach (var reference in references)
            {
                // Each reference is tried in turn. CreateEvent returns null for kinds it does not
                // handle, so the loop continues until one event is built.
                trigger.eventModel = CreateEvent(reference);
                if(trigger.eventModel != null)
                {
                    break;
                }
            }
            return trigger;
        }
        /// <summary>
        /// Picks the event factory by schema generalization. Checks run in order CallEvent,
        /// SignalEvent, TimeEvent, ChangeEvent, and any other schema returns null.
        /// </summary>
        private Event CreateEvent(DataItem dataItem)
        {
            if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("CallEvent")))
            {
                return CreateCallEvent(dataItem);
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("SignalEvent")))
            {
                // The signal, time and change factories also add their event to the model's
                // packaged elements, which CreateCallEvent does not do.
                return CreateSignalEvent(dataItem);
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("TimeEvent")))
            {
                return CreateTimeEvent(dataItem);
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ChangeEvent")))
            {
                return CreateChangeEvent(dataItem);
            }
            else return null;
        }
       
        /// <summary>
        /// Common setup for every named element: the xmi id is the item's Id and the name is the
        /// item's Value.
        /// </summary>
        private void SetBaseData(NamedElement node, DataItem item)
        {
            // Reusing the data item id as the xmi id is what allows edges to find their ends
            // through SourceId and TargetId.
            node.setXmiId(item.Id);
            node.setName(item.Value);
            node.setVisibility(GetVisibilityKindBy(item));
        }

        //获取可视性
        private VisibilityKind GetVisibilityKindBy(DataItem dataItem)
        {
            // Always returns public, whatever the data item holds.
            return VisibilityKind.PUBLIC_;
        }
        //获取ActivityNodes
        private ActivityNodeList GetAllActivityNode(Activity activity)
        {
            // Builds the lookup list for activity-level edges: top-level nodes, then pins of
            // AdAction nodes, then the nodes nested one level inside structured nodes.
            ActivityNodeList list = new ActivityNodeList();
            list.AddRange(activity.node);
            foreach (ActivityNode an in activity.node)
            {
                // Input and output pins are added only for nodes that are AdAction, so edges can
                // end on those pins.
                if(an is AdAction adAction)
                {
                    list.AddRange(adAction.input);
                    list.AddRange(adAction.output);
                }
            }
            foreach(var structuredNode in activity.structuredNode)
            {
                if(structuredNode is StructuredActivityNode structuredActivityNode)
                {
                    // Only the direct nodes of each structured node are added. Pins of structured
                    // nodes and deeper nesting are not added.
                    list.AddRange(structuredActivityNode.node);
                }
            }
            return list;
        }


        /// <summary>
        /// Builds the "when" expression as a string literal. Both the expression and the literal
        /// get new GUID ids.
        /// </summary>
        private TimeExpression CreateTimeExpression(DataItem dataItem)
        {
            TimeExpression timeExpr = new TimeExpression();
            timeExpr.setXmiId(System.Guid.NewGuid().ToString());
            string timeStr = string.Empty;
            // A displayable value specification is preferred. Otherwise the raw "when" property is
            // used, but only when it is not a GUID.
            if (ExtendMethodService.TryGetDisplayValueOfValueSpecification(dataItem, "when", out var statment, out var category))
            {
                timeStr = statment;
            }
            else if(ExtendMethodService.TryGetDataProperty(dataItem, "when", out var whenPg))
            {
                if (!whenPg.Value.IsGuid()) timeStr = whenPg.Value;
            }
            // If neither source gives text, the literal is empty, and ConvertTimeToMillisecond
            // later writes it as "0ms".
            timeExpr.expr = new LiteralString() { value = timeStr };
            timeExpr.expr.setXmiId(System.Guid.NewGuid().ToString());
            return timeExpr;
        }

        //创建一个新的Signal引用对象
        private Signal CreateSignal(DataItem dataItem)
        {
            // Builds a signal whose attributes come from the item's Property children, and
            // registers it in the model.
            Signal signal = new Signal();
            SetBaseData(signal, dataItem);

            //获取多个属性
            if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out var service))
            {
                // Child items are selected by the general Property schema, and each is turned into
                // an owned attribute through CreateProperty.
                List<DataItem> attributes = service.GetChildDataItemsByGeneralSchemaId(dataItem.Id, CustomizationExtend.ToSchemaId("Property"));
                if (attributes != null)
                {
                    foreach (DataItem attrData in attributes)
                    {
                        signal.addOwnedAttribute(CreateProperty(attrData));
                    }
                }
            }
            // Registration is keyed by xmi id. Only the first Signal object built for an id goes
            // into the model, and later calls return a new object that is referred to by id only.
            if (!((Package)model).packagedElement.Exists(o => o.getXmiId() == dataItem.Id))
                ((Package)model).addPackagedElement(signal);
            return signal;
        }

        /// <summary>
        /// 创建一个新的SignalEvent引用对象
        /// </summary>
        private SignalEvent CreateSignalEvent(DataItem dataItem)
        {
            // Builds a signal event and links its signal. Linking the signal also registers that
            // signal in the model.
            SignalEvent signalEvent = new SignalEvent();
            SetBaseData(signalEvent, dataItem);
            if (ExtendMethodService.TryGetDataProperty(dataItem, "signal", out var sigPg))
            {
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, sigPg.Value, out var signalItem))
                {
                    signalEvent.setSignal(CreateSignal(signalItem));
                }
            }

            // The event itself is registered once per id, so several triggers that use it add only
            // one packaged element.
            if (!((Package)model).packagedElement.Exists(o => o.getXmiId() == dataItem.Id))
                ((Package)model).addPackagedElement(signalEvent);
            return signalEvent;
        }

        /// <summary>
        /// 创建一个新的TimeEvent引用对象
        /// </summary>
        private TimeEvent CreateTimeEvent(DataItem dataItem)
        {
            // Builds a time event with its relative flag and its "when" expression, and registers
            // it in the model.
            TimeEvent timeEvent = new TimeEvent();
            SetBaseData(timeEvent, dataItem);
            if (ExtendMethodService.TryGetDataProperty(dataItem, "isRelative", out var relaPg))
            {
                // Compared in upper case, so "true", "True" and "TRUE" set the flag. Any other
                // value clears it, and a missing property leaves the default.
                if (relaPg.Value.ToUpper() == "true".ToUpper()) timeEvent.isRelative = true;
                else timeEvent.isRelative = false;
            }
            timeEvent.when = CreateTimeExpression(dataItem);
            if (!((Package)model).packagedElement.Exists(o => o.getXmiId() == dataItem.Id))
                ((Package)model).addPackagedElement(timeEvent);
            return timeEvent;
        }

        /// <summary>
        /// 创建一个新的ChangeEvent引用对象
        /// </summary>
        private ChangeEvent CreateChangeEvent(DataItem dataItem)
        {
            // Builds a change event. An OpaqueExpression is created only when a displayable change
            // expression exists.
            ChangeEvent timeEvent = new ChangeEvent();
            SetBaseData(timeEvent, dataItem);
            if (ExtendMethodService.TryGetDisplayValueOfValueSpecification(dataItem, "changeExpression", out var statement, out var category))
            {
                timeEvent.changeExpression = CreateOpaqueExpression(statement);
            }
            // Registered once per id, so GenerateXmiFile writes it with its changeExpression
            // child.
            if (!((Package)model).packagedElement.Exists(o => o.getXmiId() == dataItem.Id))
                ((Package)model).addPackagedElement(timeEvent);
            return timeEvent;
        }

        //创建一个新的refActivity引用对象
        private Activity CreateRefActivity(DataItem dataItem)
        {
            // Builds only a shell activity with base data. It is serialized as an empty activity
            // element that other elements can refer to by id.
            Activity refActivity = new Activity();
            SetBaseData(refActivity, dataItem);
            if (!((Package)model).packagedElement.Exists(o => o.getXmiId() == dataItem.Id)) 
                ((Package)model).addPackagedElement(refActivity);
            return refActivity;
        }
        /// <summary>
        /// Builds a StateMachine with base data only. It is written with base attributes alone,
        /// because the PackageableElement overload has no StateMachine branch.
        /// </summary>
        private StateMachine CreateStateMachine(DataItem dataItem)
        {
            StateMachine stateMachine = new StateMachine();
            SetBaseData(stateMachine, dataItem);
            if (!((Package)model).packagedElement.Exists(o => o.getXmiId() == dataItem.Id))
                ((Package)model).addPackagedElement(stateMachine);
            return stateMachine;
        }

        /// <summary>
        /// 创建一个新的富文本引用对象
        /// </summary>
        private OpaqueBehavior CreateOpaqueBehavior(DataItem dataItem)
        {
            // Builds an OpaqueBehavior from its "body" and "language" properties, and registers it
            // in the model.
            OpaqueBehavior behavior = new OpaqueBehavior();
            SetBaseData(behavior, dataItem);
            if (ExtendMethodService.TryGetDataProperty(dataItem, "body", out var bodyPg))
            {
                behavior.addBody(bodyPg.Value);
            }
            if (ExtendMethodService.TryGetDataProperty(dataItem, "language", out var languagePg))
            {
                // The language is stored separately here. The XMI writer joins it with the first
                // body as "{language:X}{body}", and uses C# when no language is set.
                behavior.addLanguage(languagePg.Value);
            }
            //我们基于特定约束，在识别到一个行为具体引用信息载体后，在及时将其转换为确定的引用数据结构进行存储，以方便后续数据存储和转换操作
            if (!((Package)model).packagedElement.Exists(o => o.getXmiId() == dataItem.Id))
                ((Package)model).addPackagedElement(behavior);
            return behavior;
        }
        /// <summary>
        /// 创建一个引用数据结构的Operation
        /// </summary>
        private Operation CreateOperation(DataItem dataItem)
        {
            // Builds an operation with its Parameter children and the behaviors named by its
            // "method" property.
            Operation op = new Operation();
            SetBaseData(op, dataItem);
            if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, dataItem.Id, out List<DataItem> childItems))
            {
                foreach (var child in childItems.Where(item => item.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Parameter"))))
                {
                    op.ownedParameter.addValue(CreateParameter(child));
                }
            }
            if (ExtendMethodService.TryGetDataProperty(dataItem, "method", out var methodPg))
            {
                // The method property may list several ids separated by ';'. A null value gives no
                // ids, and the loop then runs over an empty array.
                var methodItemIds = methodPg.Value?.ToListBySplit(";");
                foreach (var methodId in methodItemIds ?? Array.Empty<string>())
                {
                    if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, methodId, out var methodItem))
                    {
                        // Only Activity, StateMachine and OpaqueBehavior items become methods.
                        // Each is also registered as a packaged element through its factory.
                        if (methodItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Activity")))
                        {
                            Activity activity = CreateRefActivity(methodItem);
                            op.addMethod(activity);
                        }
                        else if (methodItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("StateMachine")))
                        {
                            StateMachine activity = CreateStateMachine(methodItem);
                            op.addMethod(activity);
                        }
                        else if (methodItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("OpaqueBehavior")))
                        {
                            OpaqueBehavior activity = CreateOpaqueBehavior(methodItem);
                            op.addMethod(activity);
                        }
                    }
                }
            }
            // ownedMember is cast to List<NamedElement>, and the cast throws if the runtime object
            // is not one. The operation is added only once per id.
            if(!((List<NamedElement>)((Namespace)model).ownedMember).Exists(o => o.getXmiId() == dataItem.Id))
            {
                ((List<NamedElement>)((Namespace)model).ownedMember).Add(op);
            }
            return op;
        }

        private XmlElement GenerateActivityNode(Activity activity, XmlDocument xmlDoc)
        {
            // The element is created without a namespace prefix. Children follow in a fixed order:
            // comments, operations, parameters, edges, then nodes.
            XmlElement umlActivityRoot = xmlDoc.CreateElement("packagedElement");
            FillBaseAttribute(umlActivityRoot, activity, xmlDoc);
            foreach(Comment comment in activity.ownedComment)
            {
                XmlElement elementComment = xmlDoc.CreateElement("ownedComment");
                // Comment attributes are written here directly instead of through
                // FillBaseAttribute, so comments get type, id and body but no name or visibility.
                XmlAttribute attTypeForCom = xmlDoc.CreateAttribute("xmi", "type", "http://www.omg.org/spec/XMI/20131001");
                attTypeForCom.Value = "uml:" + comment.GetType().Name;
                elementComment.SetAttributeNode(attTypeForCom);

                XmlAttribute attIDForCom = xmlDoc.CreateAttribute("xmi", "id", "http://www.omg.org/spec/XMI/20131001");
                attIDForCom.Value = comment.getXmiId();
                elementComment.SetAttributeNode(attIDForCom);

                XmlAttribute attBody = xmlDoc.CreateAttribute("body");
                attBody.Value = comment.body;
                elementComment.SetAttributeNode(attBody);
                umlActivityRoot.AppendChild(elementComment);
            }
            //Operation
            foreach (Operation op in activity.ownedOperation)
            {
                XmlElement umlOpRoot = xmlDoc.CreateElement("ownedOperation");
                FillBaseAttribute(umlOpRoot, op, xmlDoc);
                foreach (var para in op.ownedParameter)
                {
                    umlOpRoot.AppendChild(GenerateXmlElementByParameter(para, xmlDoc));
                }
                // Methods are written as xmi:idref references, so each one must also appear as a
                // packaged element carrying that id.
                foreach(var method in op.method)
                {
                    XmlElement elementMethod = xmlDoc.CreateElement("method");
                    XmlAttribute attIDref = xmlDoc.CreateAttribute("xmi", "idref", "http://www.omg.org/spec/XMI/20131001");
                    attIDref.Value = method.getXmiId();
                    elementMethod.SetAttributeNode(attIDref);
                    umlOpRoot.AppendChild(elementMethod);
                }
                umlActivityRoot.AppendChild(umlOpRoot);
            }

            //Activity输入参数
            foreach (Parameter par in activity.ownedParameter)
            {
                // Activity parameters use the same writer as operation parameters, giving
                // ownedParameter elements with direction and type.
                umlActivityRoot.AppendChild(GenerateXmlElementByParameter(par, xmlDoc));
            }

            //1.添加edge
            foreach (ActivityEdge edge in activity.edge)
            {
                // Edges are written before nodes, and each edge names its ends by id through
                // FillEdgeAttribute.
                XmlElement edgeNode = xmlDoc.CreateElement("edge");
                FillEdgeAttribute(edgeNode, edge, xmlDoc);
                umlActivityRoot.AppendChild(edgeNode);
            }

            //2.添加Node
            foreach (ActivityNode subNode in activity.node)
            {
                XmlElement subNodes = xmlDoc.CreateElement("node");
                FillBaseAttribute(subNodes, subNode, xmlDoc);
                // Each node gets base attributes and then the children for its kind. Structured
                // nodes recurse into their own nested nodes.
                GenerateSubXmlElementsFor(subNodes, subNode, xmlDoc);
                umlActivityRoot.AppendChild(subNodes);
            }

            return umlActivityRoot;
        }

        /// <summary>
        /// Writes only the packagedElement wrapper and its base attributes. Kind-specific children
        /// are added by the caller.
        /// </summary>
        private XmlElement GeneratePckageElementNode(PackageableElement element, XmlDocument xmlDoc)
        {
            XmlElement umlElementRoot = xmlDoc.CreateElement("packagedElement");
            FillBaseAttribute(umlElementRoot, element, xmlDoc);
            return umlElementRoot;
        }

        /// <summary>
        /// The direction is the enum name without its trailing underscore (IN_ becomes "IN"). The
        /// type attribute carries the data type's name, not an id.
        /// </summary>
        XmlElement GenerateXmlElementByParameter(Parameter par,XmlDocument doc)
        {
            XmlElement umlParRoot = doc.CreateElement("ownedParameter");
            FillBaseAttribute(umlParRoot, par, doc);
            umlParRoot.SetAttribute("direction", par.direction.ToString().TrimEnd('_'));
            if (par.type != null) umlParRoot.SetAttribute("type", par.type.name);
            return umlParRoot;
        }

        /// <summary>
        /// Adds the kind-specific attributes and children of an activity node. The first matching
        /// type check wins, and nodes that match none keep only their base attributes.
        /// </summary>
        private void GenerateSubXmlElementsFor(XmlElement parent,ActivityNode activityNode, XmlDocument doc)
        {
            if(activityNode is CallBehaviorAction cbc)
            {
                // The called behavior is referenced through its xmi id. Results are written before
                // arguments.
                if (cbc.behavior != null) parent.SetAttribute("behavior",cbc.behavior.getXmiId());
                foreach (OutputPin output in cbc.result)
                {
                    XmlElement result = doc.CreateElement("result");
                    FillBaseAttribute(result, output, doc);
                    parent.AppendChild(result);
                }
                foreach (var input in cbc.argument)
                {
                    XmlElement argument = doc.CreateElement("argument");
                    FillBaseAttribute(argument, input, doc);
                    parent.AppendChild(argument);
                }
            }
            else if (activityNode is ValueSpecificationAction vsa)
            {
                if (vsa.value != null)
                {
                    XmlElement value = doc.CreateElement("value"); ;
                    FillBaseAttribute(value, vsa.value, doc);
                    // The literal's value is written as text through GetValueOfValueSpec, for
                    // example "True" for a true boolean.
                    value.SetAttribute("value", GetValueOfValueSpec(vsa.value));
                    parent.AppendChild(value);
                }
                if (vsa.result != null)
                {
                    XmlElement result = doc.CreateElement("result");
                    FillBaseAttribute(result, vsa.result, doc);
                    parent.AppendChild(result);
                }
                // Output pins are written as result elements too, after any result pin that is
                // set, and input pins as argument elements.
                foreach (var output in vsa.output)
                {
                    XmlElement result = doc.CreateElement("result");
                    FillBaseAttribute(result, output, doc);
                    parent.AppendChild(result);
                }
                foreach (var input in vsa.input)
                {
                    XmlElement argument = doc.CreateElement("argument");
                    FillBaseAttribute(argument, input, doc);
                    parent.AppendChild(argument);
                }
            }
            else if (activityNode is ReadSelfAction rsa)
            {
                foreach (var output in rsa.output)
                {
                    XmlElement result = doc.CreateElement("result");
                    FillBaseAttribute(result, output, doc);
                    parent.AppendChild(result);
                }
                foreach (var input in rsa.input)
                {
                    // For ReadSelfAction, input pins are written under the element name "object".
                    XmlElement argument = doc.CreateElement("object");
                    FillBaseAttribute(argument, input, doc);
                    parent.AppendChild(argument);
                }
            }
            else if (activityNode is ReadStructuralFeatureAction rsfa)
            {
                if (rsfa.structuralFeature != null)
                {
                    // The feature is written with its own base attributes. Its default value and
                    // association are not written here.
                    XmlElement argument = doc.CreateElement("structuralFeature");
                    FillBaseAttribute(argument, rsfa.structuralFeature, doc);
                    parent.AppendChild(argument);
                }
                foreach (var output in rsfa.output)
                {
                    XmlElement result = doc.CreateElement("result");
                    FillBaseAttribute(result, output, doc);
                    parent.AppendChild(result);
                }
                foreach (var input in rsfa.input)
                {
                    XmlElement argument = doc.CreateElement("object");
                    FillBaseAttribute(argument, input, doc);
                    parent.AppendChild(argument);
                }
            }
            else if (activityNode is CallOperationAction coa)
            {
                // The element order is result, then target, then arguments. This matches how
                // CreateCallOperationAction split the input pins.
                if (coa.operation != null) parent.SetAttribute("operation", coa.operation.getXmiId());
                foreach (OutputPin output in coa.result)
                {
                    XmlElement result = doc.CreateElement("result");
                    FillBaseAttribute(result, output, doc);
                    parent.AppendChild(result);
                }
                //target维护的时候，已经和input中的一个元素绑定了，不能再重复生成input了
                if (coa.target != null)
                {
                    XmlElement target = doc.CreateElement("target");
                    FillBaseAttribute(target, coa.target, doc);
                    parent.AppendChild(target);
                }
                foreach (var input in coa.argument)
                {
                    XmlElement argument = doc.CreateElement("argument");
                    FillBaseAttribute(argument, input, doc);
                    parent.AppendChild(argument);
                }
            }
            else if (activityNode is CreateObjectAction coea)
            {
                if(coea.classifier != null)
                {
                    XmlElement argument = doc.CreateElement("classifier");
                    FillBaseAttribute(argument, coea.classifier, doc);
                    parent.AppendChild(argument);
                }
                //失败：1
                //成功：1 + n
                foreach (var output in coea.output)
                {
                    XmlElement result = doc.CreateElement("result");
                    FillBaseAttribute(result, output, doc);
                    parent.AppendChild(result);
                }
                //约束不能为空
                foreach (var input in coea.input)
                {
                    XmlElement argument = doc.CreateElement("object");
                    FillBaseAttribute(argument, input, doc);
                    parent.AppendChild(argument);
                }
            }
            else if (activityNode is StartObjectBehaviorAction soba)
            {
                //失败：1
                //成功：1 + n
                foreach (var output in soba.output)
                {
                    XmlElement result = doc.CreateElement("result");
                    FillBaseAttribute(result, output, doc);
                    parent.AppendChild(result);
                }
                //约束不能为空
                foreach (var input in soba.input)
                {
                    XmlElement argument = doc.CreateElement("object");
                    FillBaseAttribute(argument, input, doc);
                    parent.AppendChild(argument);
                }
            }
            else if (activityNode is AddStructuralFeatureValueAction asfva)
            {
                //约束不能为空
                parent.SetAttribute("isReplaceAll", asfva.isReplaceAll?"true":"false");
                if (asfva.structuralFeature != null)
                {
                    XmlElement argument = doc.CreateElement("structuralFeature");
                    FillBaseAttribute(argument, asfva.structuralFeature, doc);
                    parent.AppendChild(argument);
                }
                if (asfva.insertAt != null)
                {
                    XmlElement argument = doc.CreateElement("insertAt");
                    FillBaseAttribute(argument, asfva.insertAt, doc);
                    parent.AppendChild(argument);
                }
                //失败：1
                //成功：1 + n
                if (asfva.result != null)
                {
                    XmlElement argument = doc.CreateElement("result");
                    FillBaseAttribute(argument, asfva.result, doc);
                    parent.AppendChild(argument);
                }
 
                //约束不能为空
                if (asfva.@object != null)
                {
                    XmlElement argument = doc.CreateElement("object");
                    FillBaseAttribute(argument, asfva.@object, doc);
                    parent.AppendChild(argument);
                }
                if (asfva.value != null)
                {
                    XmlElement argument = doc.CreateElement("value");
                    FillBaseAttribute(argument, asfva.value, doc);
                    parent.AppendChild(argument);
                }
            }

            else if (activityNode is OpaqueAction o)
            {
                // Only the first body is written, and it already carries the language tag from
                // CreateOpaqueAction. Empty bodies are skipped.
                if(o.body.Count>0 && !string.IsNullOrEmpty(o.body[0]))
                {
                    //注意：Body中需要添加前置语言：{language:ocl}{foo()}
                    XmlElement body = doc.CreateElement("body");
                    body.InnerText = o.body[0];
                    parent.AppendChild(body);
                }
                foreach (var output in o.output)
                {
                    XmlElement result = doc.CreateElement("result");
                    FillBaseAttribute(result, output, doc);
                    parent.AppendChild(result);
                }
                foreach (var input in o.input)
                {
                    XmlElement argument = doc.CreateElement("argument");
                    FillBaseAttribute(argument, input, doc);
                    parent.AppendChild(argument);
                }
            }
            else if(activityNode is SendSignalAction ssa)
            {
                // Both attributes are omitted when their value is null. The signal is referenced
                // only by its xmi id.
                if (ssa.signal != null) parent.SetAttribute("signal", ssa.signal.getXmiId());
                if (ssa.onPort != null) parent.SetAttribute("onPort", ssa.onPort);
                foreach (var input in ssa.argument)
                {
                    XmlElement argument = doc.CreateElement("argument");
                    FillBaseAttribute(argument, input, doc);
                    parent.AppendChild(argument);
                }
            }
            else if (activityNode is AcceptEventAction aea)
            {
                foreach (var input in aea.input)
                {
                    XmlElement argument = doc.CreateElement("argument");
                    FillBaseAttribute(argument, input, doc);
                    parent.AppendChild(argument);
                }
                foreach (var output in aea.output)
                {
                    XmlElement result = doc.CreateElement("result");
                    FillBaseAttribute(result, output, doc);
                    parent.AppendChild(result);
                }
                foreach (var trigger in aea.trigger)
                {
                    XmlElement result = doc.CreateElement("trigger");
                    FillBaseAttribute(result, trigger, doc);
                    // The event is referenced by id, so it must also be written as a packaged
                    // element, as the event factories arrange. The port is written only when it is
                    // not empty.
                    if(trigger.eventModel  != null) result.SetAttribute("event", trigger.eventModel.getXmiId());
                    if (!string.IsNullOrEmpty(trigger.port)) result.SetAttribute("port", trigger.port);
                    parent.AppendChild(result);
                }

            }
            else if (activityNode is ActivityParameterNode apmNode)
            {
                // Refers to the linked Parameter by id. Nothing is written when
                // CreateActivityParameterNode found no parameter.
                if (apmNode.parameter != null) parent.SetAttribute("parameter", apmNode.parameter.getXmiId());
            }
            else if (activityNode is DecisionNode dNode)
            {
                if (dNode.decisionInputFlow != null) parent.SetAttribute("decisionInputFlow", dNode.decisionInputFlow.getXmiId());
            }
            else if (activityNode is StructuredActivityNode san)
            {
                // Structured inputs and outputs come first, then edges, then nested nodes. Each
                // nested node is written by a recursive call.
                foreach (var input in san.structuredNodeInput)
                {
                    XmlElement argument = doc.CreateElement("structuredNodeInput");
                    FillBaseAttribute(argument, input, doc);
                    parent.AppendChild(argument);
                }
                foreach (var output in san.structuredNodeOutput)
                {
                    XmlElement result = doc.CreateElement("structuredNodeOutput");
                    FillBaseAttribute(result, output, doc);
                    parent.AppendChild(result);
                }
                foreach (var subNode in san.edge)
                {
                    XmlElement edgeNode = doc.CreateElement("edge");
                    FillEdgeAttribute(edgeNode, subNode, doc);
                    parent.AppendChild(edgeNode);
                }
                foreach(var subNode in san.node)
                {
                    XmlElement subNodeRoot = doc.CreateElement("node");
                    FillBaseAttribute(subNodeRoot, subNode, doc);
                    GenerateSubXmlElementsFor(subNodeRoot, subNode, doc);
                    parent.AppendChild(subNodeRoot);
                }
            }
        }

        /// <summary>
        /// Adds the kind-specific content of a packaged element: time and change expressions,
        /// signal references, signal attributes and behavior bodies.
        /// </summary>
        private void GenerateSubXmlElementsFor(XmlElement parent, PackageableElement element,XmlDocument doc)
        {
            if (element is TimeEvent te)
            {
                // bool.ToString gives "True" or "False", and the lowercasing makes it "true" or
                // "false".
                parent.SetAttribute("isRelative", te.isRelative.ToString().ToLower());
                if(te.when != null)
                {
                    XmlElement whenEle = doc.CreateElement("when");
                    FillBaseAttribute(whenEle, te.when, doc);
                    if(te.when.expr != null)
                    {
                        XmlElement expr = doc.CreateElement("expr");
                        FillBaseAttribute(expr, te.when.expr, doc);
                        // The time text is normalised to milliseconds before writing. For example
                        // "2s" is written as "2000ms".
                        var timeExpr = ConvertTimeToMillisecond(te.when.expr.value);
                        expr.SetAttribute("value", timeExpr);
                        whenEle.AppendChild(expr);
                    }
                    parent.AppendChild(whenEle);
                }
            }
            else if (element is ChangeEvent ce)
            {
                if(ce.changeExpression != null)
                {
                    XmlElement ceExpr = doc.CreateElement("changeExpression");
                    FillBaseAttribute(ceExpr, ce.changeExpression, doc);
                    if(ce.changeExpression is OpaqueExpression oe)
                    {
                        if(oe.body.Count > 0)
                        {
                            XmlElement body = doc.CreateElement("body");
                            body.InnerText = oe.body[0];
                            ceExpr.AppendChild(body);
                        }
                    }
                    parent.AppendChild(ceExpr);
                }
            }
            else if (element is SignalEvent se)
            {
                if (se.signal != null) parent.SetAttribute("signal", se.signal.getXmiId());
            }
            else if (element is Signal signal)
            {
                foreach (var attri in signal.ownedAttribute)
                {
                    //写入属性值，形如：<ownedAttribute xmi:type="uml:Property" xmi:id="_W1dG55O-Ee25zIdrgQSdJw" visibility="public" type="uml:DataType"/>
                    XmlElement propertyRoot = doc.CreateElement("ownedAttribute");
                    // Each attribute is written with its base attributes, and its literal default
                    // value is added as a child element.
                    FillBaseAttribute(propertyRoot, attri, doc);
                    //构建DefaultValue节点信息
                    if (attri.defaultValue != null)
                    {
                        XmlElement defaultNode = doc.CreateElement("defaultValue");
                        FillBaseAttribute(defaultNode, attri.defaultValue, doc);
                        // The default literal is written as text, for example "0" for an Integer
                        // property whose default could not be parsed.
                        defaultNode.SetAttribute("value", GetValueOfValueSpec(attri.defaultValue));
                        propertyRoot.AppendChild(defaultNode);
                    }
                    parent.AppendChild(propertyRoot);
                }
            }
            else if (element is OpaqueBehavior ob)
            {
                if (ob.body.Count > 0)
                {
                    XmlElement body = doc.CreateElement("body");
                    // C# is the default language when none was stored. Body "x()" with language
                    // "ocl" becomes "{language:ocl}{x()}".
                    string language =ob.language.Count > 0 ?ob.language[0] : ScriptLanguageMap.ToString(ScriptLanguage.CSharp);
                    body.InnerText = $"{{language:{language}}}{{{ob.body[0]}}}";
                    parent.AppendChild(body);
                }
            }
        }

        /// <summary>
        /// Converts a duration text to milliseconds. "ms" is checked before "s" because "5ms" also
        /// ends with "s"; a suffix whose number does not parse gives "0ms".
        /// </summary>
        private string ConvertTimeToMillisecond(string str)
        {
            if (str.EndsWith("ms"))
            {
                return str;
            }
            else if (str.EndsWith("s"))
            {
                // For "2.5s" the number part is "2.5", which gives "2500ms". For "xs" the parse
                // fails and leaves 0, so the result is "0ms".
                var handleStr = str.Substring(0, str.Length - 1);
                double.TryParse(handleStr, out var val);
                return (val * MillisecondScale).ToString() + "ms";
            }
            else if (str.EndsWith("min"))
            {
                // Three characters are removed for "min", so "3min" gives 3 * 60000 = "180000ms".
                var handleStr = str.Substring(0, str.Length - 3);
                double.TryParse(handleStr, out var val);
                return (val * MillisecondScale * MinuteScale).ToString() + "ms";
            }
            else if (str.EndsWith("h"))
            {

                var handleStr = str.Substring(0, str.Length - 1);
                double.TryParse(handleStr, out var val);
                return (val * MillisecondScale * MinuteScale * HourScale).ToString() + "ms";
            }
            else if(int.TryParse(str, out var num))
            {
                return num.ToString() + "ms";
            }
            return "0ms";
        }

        /// <summary>
        /// Turns a literal into attribute text. Booleans give "True" or "False", numbers use the
        /// current culture's format, and null or unknown literals give an empty string.
        /// </summary>
        private string GetValueOfValueSpec(ValueSpecification specification)
        {
            if (specification is LiteralBoolean boolSpec)
            {
                return boolSpec.value.ToString();
            }
            else if (specification is LiteralInteger intSpec)
            {
                //单位都是毫秒，不需要在特殊处理---x
                return intSpec.value.ToString();
            }
            else if (specification is LiteralReal realSpec)
            {
                return realSpec.value.ToString();
            }
            else if (specification is LiteralString stringSpec)
            {
                return stringSpec.value;
            }
            else if (specification is LiteralNull nullSpec)
            {
                return string.Empty;
            }
            return string.Empty;
        }

        /// <summary>
        /// Writes the shared attributes: xmi:type from the runtime class name, xmi:id, the name
        /// when it is not empty, and visibility. A null element gets no attributes.
        /// </summary>
        private void FillBaseAttribute(XmlElement ele, NamedElement node, XmlDocument doc)
        {
            if (node == null) return;
            XmlAttribute attType = doc.CreateAttribute("xmi", "type", "http://www.omg.org/spec/XMI/20131001");
            attType.Value = "uml:" + node.GetType().Name;
            ele.SetAttributeNode(attType);

            XmlAttribute attID = doc.CreateAttribute("xmi", "id", "http://www.omg.org/spec/XMI/20131001");
            attID.Value = node.getXmiId();
            ele.SetAttributeNode(attID);


            if (node.GetType().Name == "Activity")
            {
                // Activity names are prefixed with their id, so id "A1" with name "Main" is
                // written as "A1_Main".
                if (!string.IsNullOrEmpty(node.name))ele.SetAttribute("name", node.getXmiId() + "_" + node.name);
            }
            else
            {
                if (!string.IsNullOrEmpty(node.name)) ele.SetAttribute("name", node.name);
            }

            // The enum name loses its trailing underscore, so PUBLIC_ is written as "PUBLIC".
            ele.SetAttribute("visibility", node.visibility.ToString().TrimEnd('_'));


        }

        /// <summary>
        /// Writes an edge's base attributes, source and target ids, and an optional guard whose
        /// first body text becomes a body child.
        /// </summary>
        private void FillEdgeAttribute(XmlElement ele, ActivityEdge edge, XmlDocument doc)
        {
            FillBaseAttribute(ele, edge, doc);

            // The ends are written as the ids of the matched nodes. CreateActivity and
            // CreateStructuredActivityNode keep only edges whose two ends were found.
            ele.SetAttribute("source", edge.source?.getXmiId());
            ele.SetAttribute("target", edge.target?.getXmiId());

            if (edge.guard != null)
            {
                XmlElement guard = doc.CreateElement("guard");
                FillBaseAttribute(guard, edge.guard, doc);
                if(edge.guard is OpaqueExpression oe)
                {
                    if(oe.body.Count > 0)
                    {
                        XmlElement body = doc.CreateElement("body");
                        body.InnerText = oe.body[0];
                        guard.AppendChild(body);
                    }
                }
                ele.AppendChild(guard);
            }
        }

    }
}
