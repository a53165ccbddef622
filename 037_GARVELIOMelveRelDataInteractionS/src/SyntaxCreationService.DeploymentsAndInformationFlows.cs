/*
 * Turns stored DataItem records of the current work into UML syntax objects for deployments,
 * information flows and execution specifications. Each Create method makes the object and copies
 * base attributes. In simple mode it registers the id with AddSimpleCreateData and returns early.
 * In full mode it returns early when DecideIsFullCreatedData reports the id; otherwise it fills
 * inherited children and its own properties. Referenced elements are looked up by id in
 * SingleApp.Instance().CurrentWork and passed to other Create methods, often in simple mode. A
 * result is attached only after IsNotNullNodeElement accepts it. Manifestation and InformationFlow
 * return null when a required end is missing.
 */
using System;
using System.Collections.Generic;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.UMLSyntax;
using GARVELIO.MelveRel.UMLSyntax.Actions;
using GARVELIO.MelveRel.UMLSyntax.Activities;
using GARVELIO.MelveRel.UMLSyntax.Classification;
using GARVELIO.MelveRel.UMLSyntax.CommonBehavior;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;
using GARVELIO.MelveRel.UMLSyntax.Deployments;
using GARVELIO.MelveRel.UMLSyntax.Interactions;
using GARVELIO.MelveRel.UMLSyntax.InformationFlows;
using GARVELIO.MelveRel.UMLSyntax.StructuredClassifiers;
using GARVELIO.MelveRel.UMLSyntax.TempClass;
using GARVELIO.MelveRel.DataInteraction.SyntaxCreation;
using GARVELIO.MelveRel.ConfigurationCache;
using Newtonsoft.Json;
using GARVELIO.MelveRel.Language;
using Avalonia.Interactivity;
using Microsoft.Extensions.Configuration;
namespace GARVELIO.MelveRel.DataInteraction.SyntaxCreation;

public partial class SyntaxCreationService
{
    #region 部署

    /// <summary>
    /// Builds a deployment specification; in full mode it fills artifact children, links one
    /// deployment created in simple mode, and copies raw deployment and execution location strings
    /// without resolving them.
    /// </summary>
    private DeploymentSpecification CreateDeploymentSpecification(DataItem dataItem, bool isSimple = false)
    {
        DeploymentSpecification deploymentSpecification = new DeploymentSpecification();
        //创建公共信息
        SetBaseAttribute(deploymentSpecification, dataItem);
        //简化创建（供实例规格避免循环递归）
        if (isSimple)
        {
            // Registering the id before the early return lets later lookups see this element as
            // created in simple form, the mechanism meant to stop instance specifications from
            // recursing.
            AddSimpleCreateData(dataItem.Id);
        }

        if (isSimple)
        {
            return deploymentSpecification;
        }

        //循环中
        if (DecideIsFullCreatedData(dataItem.Id))
        {
            return deploymentSpecification;
        }

        //子结点
        FillChildItemsForArtifact(deploymentSpecification, dataItem);

        //独有的属性关系
        if (TryGetPropertyDataByDataSpecification(dataItem, "deployment", out string deploymentIds)
            && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, deploymentIds,
                out DataItem deploymentDataItem))
        {
            // The deployment is created with isSimple true, so only its base attributes are built
            // and it does not walk back into this specification.
            Deployment createdDeployment = CreateDeployment(deploymentDataItem, true);
            if (IsNotNullNodeElement(createdDeployment))
            {
                deploymentSpecification.setDeployment(createdDeployment);
            }
        }

        if (ExtendMethodService.TryGetDataProperty(dataItem, "deploymentLocation",
                out DataProperty deploymentLocation))
        {
            // Each CRLF-separated line is one location value. For example, "locA\r\nlocB" yields
            // two entries and two addDeploymentLocation calls. The values are stored as text and
            // not looked up as DataItems.
            string[] deploymentLocationIds = deploymentLocation.Value.Split(new string[] { "\r\n" },
                StringSplitOptions.None);

            if (deploymentLocationIds != null)
            {
                foreach (string deploymentLocationId in deploymentLocationIds)
                {
                    deploymentSpecification.addDeploymentLocation(deploymentLocationId);
                }
            }
        }

        if (ExtendMethodService.TryGetDataProperty(dataItem, "executionLocation",
                out DataProperty executionLocation))
        {
            // Same line-splitting rule as deploymentLocation; every resulting string, in order,
            // becomes one execution location.
            string[] executionLocationIds = executionLocation.Value.Split(new string[] { "\r\n" },
                StringSplitOptions.None);

            if (executionLocationIds != null)
            {
                foreach (string executionLocationId in executionLocationIds)
                {
                    deploymentSpecification.addExecutionLocation(executionLocationId);
                }
            }
        }

        return deploymentSpecification;
    }

    /// <summary>
    /// Delegates to CreateTempDeploymentTarget, whose TEMPDeploymentTarget wrapper is returned in
    /// place of a concrete DeploymentTarget.
    /// </summary>
    private DeploymentTarget CreateDeploymentTarget(DataItem dataItem, bool isSimple = false)
    {
        return CreateTempDeploymentTarget(dataItem, isSimple);
    }

    /// <summary>
    /// Chooses the wrapped element by schema generalization, testing Node first, then Property;
    /// every other schema is built as an instance specification. A schema that generalizes from
    /// both Node and Property is therefore built as a node.
    /// </summary>
    private TEMPDeploymentTarget CreateTempDeploymentTarget(DataItem dataItem, bool isSimple = false)
    {
        TEMPDeploymentTarget deploymentTarget = new TEMPDeploymentTarget();

        if (CustomizationExtend.IsGeneralizationFrom(dataItem.SchemaId,
                CustomizationExtend.ToSchemaId("Node", SchemaOrigin.BuiltIn)))
        {
            // CreateNode dispatches further, so Device and ExecutionEnvironment schemas also
            // arrive here and keep their specific types.
            deploymentTarget.Tag = CreateNode(dataItem, isSimple);
        }
        else if (CustomizationExtend.IsGeneralizationFrom(dataItem.SchemaId,
                     CustomizationExtend.ToSchemaId("Property", SchemaOrigin.BuiltIn)))
        {
            // The empty third argument is passed through to CreateProperty unchanged.
            deploymentTarget.Tag = CreateProperty(dataItem, isSimple, "");
        }
        else
        {
            deploymentTarget.Tag = CreateInstanceSpecification(dataItem, isSimple);
        }

        // TryGetRealDataAndType may swap the tag for another object; when it returns false the
        // created element stays as the tag.
        if (TryGetRealDataAndType(deploymentTarget.Tag, out object obj))
        {
            deploymentTarget.Tag = obj;
        }

        // Records the runtime type name of the final tag, for example "Device" when CreateNode
        // dispatched to CreateDevice, or null when no tag was produced.
        deploymentTarget.DataType = deploymentTarget.Tag?.GetType().Name;

        return deploymentTarget;
    }

    /// <summary>
    /// Builds a device with the shared simple/full pattern; full mode fills it through
    /// FillChildItemsForNode like any node.
    /// </summary>
    private Device CreateDevice(DataItem dataItem, bool isSimple = false)
    {
        Device device = new Device();
        //创建公共信息
        SetBaseAttribute(device, dataItem);
        //简化创建（供实例规格避免循环递归）
        if (isSimple)
        {
            AddSimpleCreateData(dataItem.Id);
        }

        if (isSimple)
        {
            return device;
        }

        //循环中
        if (DecideIsFullCreatedData(dataItem.Id))
        {
            return device;
        }

        //子结点
        FillChildItemsForNode(device, dataItem);
        return device;
    }

    /// <summary>
    /// Builds an execution environment the same way as CreateDevice, with children filled through
    /// FillChildItemsForNode.
    /// </summary>
    private ExecutionEnvironment CreateExecutionEnvironment(DataItem dataItem, bool isSimple = false)
    {
        ExecutionEnvironment executionEnvironment = new ExecutionEnvironment();
        //创建公共信息
        SetBaseAttribute(executionEnvironment, dataItem);
        //简化创建（供实例规格避免循环递归）
        if (isSimple)
        {
            AddSimpleCreateData(dataItem.Id);
        }

        if (isSimple)
        {
            return executionEnvironment;
        }

        //循环中
        if (DecideIsFullCreatedData(dataItem.Id))
        {
            return executionEnvironment;
        }
        
        //子结点
        FillChildItemsForNode(executionEnvironment, dataItem);
        return executionEnvironment;
    }

    /// <summary>
    /// Builds a manifestation. Unlike most creators, simple mode still fills the dependency ends
    /// through SimpleFillChildItemsForDependency, because the result is discarded when client or
    /// supplier is missing.
    /// </summary>
    private Manifestation CreateManifestation(DataItem dataItem, bool isSimple = false)
    {
        Manifestation manifestation = new Manifestation();
        //创建公共信息
        SetBaseAttribute(manifestation, dataItem);
        //简化创建（供实例规格避免循环递归）
        if (isSimple)
        {
            AddSimpleCreateData(dataItem.Id);
        }

        if (isSimple)
        {
            SimpleFillChildItemsForDependency(manifestation, dataItem);
            // A manifestation without both ends returns null even in simple mode;
            // FillChildItemsForArtifact tests the result with IsNotNullNodeElement before adding
            // it.
            if (manifestation.client == null || manifestation.supplier == null)
            {
                return null;
            }

            return manifestation;
        }

        //循环中
        if (DecideIsFullCreatedData(dataItem.Id))
        {
            // This early return skips the client/supplier check below, so a repeated visit can
            // return a manifestation whose ends were not filled here.
            return manifestation;
        }

        //子结点
        FillChildItemsForAbstraction(manifestation, dataItem);

        //独有属性
        if (TryGetPropertyDataByDataSpecification(dataItem, "utilizedElement", out string utilizedElementIds)
            && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, utilizedElementIds,
                out DataItem deploymentIdsDataItem))
        {
            // The utilized element can be any packageable element; it is created in simple mode to
            // avoid recursing through what it references.
            PackageableElement createdDeployment = CreatePackageableElement(deploymentIdsDataItem, true);
            if (IsNotNullNodeElement(createdDeployment))
            {
                manifestation.setUtilizedElement(createdDeployment);
            }
        }

        // The same end rule as in simple mode, checked after FillChildItemsForAbstraction has had
        // its chance to set client and supplier.
        if (manifestation.client == null || manifestation.supplier == null)
        {
            return null;
        }

        return manifestation;
    }

    /// <summary>
    /// Dispatches by schema before building anything. Device is tested before ExecutionEnvironment,
    /// and only schemas matching neither become a plain Node with the shared simple/full pattern.
    /// </summary>
    private Node CreateNode(DataItem dataItem, bool isSimple = false)
    {
        if (CustomizationExtend.IsGeneralizationFrom(dataItem.SchemaId,
                CustomizationExtend.ToSchemaId("Device", SchemaOrigin.BuiltIn)))
        {
            return CreateDevice(dataItem, isSimple);
        }

        if (CustomizationExtend.IsGeneralizationFrom(dataItem.SchemaId,
                CustomizationExtend.ToSchemaId("ExecutionEnvironment", SchemaOrigin.BuiltIn)))
        {
            return CreateExecutionEnvironment(dataItem, isSimple);
        }

        Node node = new Node();
        //创建公共信息
        SetBaseAttribute(node, dataItem);
        //简化创建（供实例规格避免循环递归）
        if (isSimple)
        {
            AddSimpleCreateData(dataItem.Id);
        }

        if (isSimple)
        {
            return node;
        }

        //循环中
        if (DecideIsFullCreatedData(dataItem.Id))
        {
            return node;
        }

        //子结点
        FillChildItemsForNode(node, dataItem);

        return node;
    }

    /// <summary>
    /// Fills an artifact in four steps: named-element data, then fileName, then referenced
    /// manifestations, then owned child items sorted by schema.
    /// </summary>
    private void FillChildItemsForArtifact(Artifact artifact, DataItem dataItem)
    {
        //部署产物
        FillChildItemsForDeployedArtifact(artifact, dataItem);

        //Artifact
        if (ExtendMethodService.TryGetDataProperty(dataItem, "fileName", out DataProperty fileName))
        {
            artifact.setFileName(fileName.Value);
        }

        // The manifestation value is split on ';'. For example, "m1;m2" leads to two lookups. Ids
        // missing from the current work, and manifestations that come back null for lack of an
        // end, are skipped.
        if (TryGetPropertyDataByDataSpecification(dataItem, "manifestation", out string manifestationIds))
        {
            // 清单制品
            foreach (string manifestationId in GeneralExtensionClass.ToListBySplit(manifestationIds, ';'))
            {
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, manifestationId,
                        out DataItem manifestationDataItem))
                {
                    Manifestation createdManifestation = CreateManifestation(manifestationDataItem, true);
                    if (IsNotNullNodeElement(createdManifestation))
                    {
                        artifact.addManifestation(createdManifestation);
                    }
                }
            }
        }

        //归属
        if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, dataItem.Id,
                out List<DataItem> globalChildDataItems))
        {
            // The three schema tests are independent ifs, not else-ifs. A child whose schema
            // generalizes from more than one of Artifact, Property and Operation is created and
            // added once per matching list.
            foreach (DataItem globalChildDataItem in globalChildDataItems)
            {
                if (CustomizationExtend.IsGeneralizationFrom(globalChildDataItem.SchemaId,
                        CustomizationExtend.ToSchemaId("Artifact", SchemaOrigin.BuiltIn)))
                {
                    // Nested artifacts and owned features are created in full mode, so their own
                    // children are filled recursively; DecideIsFullCreatedData in the callee
                    // limits repeats.
                    Artifact createdArtifact = CreateArtifact(globalChildDataItem);
                    if (IsNotNullNodeElement(createdArtifact))
                    {
                        artifact.addNestedArtifact(createdArtifact);
                    }
                }

                if (CustomizationExtend.IsGeneralizationFrom(globalChildDataItem.SchemaId,
                        CustomizationExtend.ToSchemaId("Property", SchemaOrigin.BuiltIn)))
                {
                    Property createdProperty = CreateProperty(globalChildDataItem);
                    if (IsNotNullNodeElement(createdProperty))
                    {
                        artifact.addOwnedAttribute(createdProperty);
                    }
                }

                if (CustomizationExtend.IsGeneralizationFrom(globalChildDataItem.SchemaId,
                        CustomizationExtend.ToSchemaId("Operation", SchemaOrigin.BuiltIn)))
                {
                    Operation createdOperation = CreateOperation(globalChildDataItem);
                    if (IsNotNullNodeElement(createdOperation))
                    {
                        artifact.addOwnedOperation(createdOperation);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Fills a deployment target with named-element data, its deployed elements from a
    /// ';'-separated id list, and every owned child whose schema generalizes from Deployment.
    /// </summary>
    private void FillChildItemsForDeploymentTarget(DeploymentTarget target, DataItem dataItem)
    {
        //继承自NamedElement
        FillChildItemsForNamedElement(target, dataItem);

        // 独有属性
        if (ExtendMethodService.TryGetDataProperty(dataItem, "deployedElement", out DataProperty definingDataProperty))
        {
            // 构件
            foreach (string deployedElementId in GeneralExtensionClass.ToListBySplit(definingDataProperty.Value, ';'))
            {
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, deployedElementId,
                        out DataItem deployedElementDataItem))
                {
                    // Deployed elements are created in full mode here, unlike most references in
                    // this file, so their children are filled as well.
                    PackageableElement createdDeployedElement =
                        CreatePackageableElement(deployedElementDataItem);
                    if (IsNotNullNodeElement(createdDeployedElement))
                    {
                        target.addDeployedElement(createdDeployedElement);
                    }
                }
            }
        }

        // 归属

        if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, dataItem.Id,
                out List<DataItem> globalChildDataItems))
        {
            // Only Deployment children are taken; other owned items are ignored by this method.
            foreach (DataItem globalChildDataItem in globalChildDataItems)
            {
                if (CustomizationExtend.IsGeneralizationFrom(globalChildDataItem.SchemaId,
                        CustomizationExtend.ToSchemaId("Deployment", SchemaOrigin.BuiltIn)))
                {
                    Deployment createdDeployment = CreateDeployment(globalChildDataItem);
                    if (IsNotNullNodeElement(createdDeployment))
                    {
                        target.addDeployment(createdDeployment);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Fills a node after FillChildItemsForClass. It adds nested nodes, then deployed elements from
    /// the ';'-separated list, then owned deployments. The owner's child list is fetched once for
    /// each of the two owned-child passes.
    /// </summary>
    private void FillChildItemsForNode(Node node, DataItem dataItem)
    {
        //继承自Class
        FillChildItemsForClass(node, dataItem);

        // 归属

        if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, dataItem.Id,
                out List<DataItem> globalChildDataItems))
        {
            foreach (DataItem globalChildDataItem in globalChildDataItems)
            {
                if (CustomizationExtend.IsGeneralizationFrom(globalChildDataItem.SchemaId,
                        CustomizationExtend.ToSchemaId("Node", SchemaOrigin.BuiltIn)))
                {
                    // A nested node goes through CreateNode, so a nested Device or
                    // ExecutionEnvironment keeps its specific type.
                    Node createdNode = CreateNode(globalChildDataItem);
                    if (IsNotNullNodeElement(createdNode))
                    {
                        node.addNestedNode(createdNode);
                    }
                }
            }
        }

        // 独有属性
        if (ExtendMethodService.TryGetDataProperty(dataItem, "deployedElement", out DataProperty definingDataProperty))
        {
            // 构件
            foreach (string deployedElementId in GeneralExtensionClass.ToListBySplit(definingDataProperty.Value, ';'))
            {
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, deployedElementId,
                        out DataItem deployedElementDataItem))
                {
                    PackageableElement createdDeployedElement =
                        CreatePackageableElement(deployedElementDataItem);
                    if (IsNotNullNodeElement(createdDeployedElement))
                    {
                        node.addDeployedElement(createdDeployedElement);
                    }
                }
            }
        }

        //归属

        if (DataExtends.TryGetChildDataItemsByOwner(SingleApp.Instance().CurrentWork, dataItem.Id,
                out globalChildDataItems))
        {
            foreach (DataItem globalChildDataItem in globalChildDataItems)
            {
                if (CustomizationExtend.IsGeneralizationFrom(globalChildDataItem.SchemaId,
                        CustomizationExtend.ToSchemaId("Deployment", SchemaOrigin.BuiltIn)))
                {
                    Deployment createdDeployment = CreateDeployment(globalChildDataItem);
                    if (IsNotNullNodeElement(createdDeployment))
                    {
                        node.addDeployment(createdDeployment);
                    }
                }
            }
        }
    }

    /// <summary>
    /// A deployed artifact adds nothing beyond named-element data.
    /// </summary>
    private void FillChildItemsForDeployedArtifact(DeployedArtifact deployed, DataItem dataItem)
    {
        FillChildItemsForNamedElement(deployed, dataItem);
    }

    #endregion

    #region 信息流

    /// <summary>
    /// Builds an information flow. The conveyed classifiers and the single source and target are
    /// resolved before the simple-mode return, so even a simple flow carries them and can be
    /// rejected for a missing end.
    /// </summary>
    private InformationFlow CreateInformationFlow(DataItem dataItem, bool isSimple = false)
    {
        InformationFlow informationFlow = new InformationFlow();
        //创建公共信息
        SetBaseAttribute(informationFlow, dataItem);
        if (ExtendMethodService.TryGetDataProperty(dataItem, "conveyed", out DataProperty conveyedProperty))
        {
            // Conveyed ids are ';'-separated. Each classifier is created in simple mode, and ids
            // not found in the current work are skipped.
            foreach (string conveyedId in GeneralExtensionClass.ToListBySplit(conveyedProperty.Value, ';'))
            {
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, conveyedId,
                        out DataItem conveyedDataItem))
                {
                    Classifier createdClassifier = CreateClassifier(conveyedDataItem, true);
                    if (IsNotNullNodeElement(createdClassifier))
                    {
                        informationFlow.addConveyed(createdClassifier);
                    }
                }
            }
        }

        if (TryGetPropertyDataByDataSpecification(dataItem, "informationSource", out string informationSourceId)
            && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, informationSourceId,
                out DataItem supplierDataItem))
        {
            // The source may be any named element; it is created in simple mode, so only base
            // attributes are built for it.
            NamedElement createdInformationSource = CreateNamedElement(supplierDataItem, true);
            if (IsNotNullNodeElement(createdInformationSource))
            {
                informationFlow.setInformationSource(createdInformationSource);
            }
        }

        if (TryGetPropertyDataByDataSpecification(dataItem, "informationTarget", out string informationTargetId)
            && DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, informationTargetId,
                out DataItem clientDataItem))
        {
            NamedElement createdInformationTarget = CreateNamedElement(clientDataItem, true);
            if (IsNotNullNodeElement(createdInformationTarget))
            {
                informationFlow.setInformationTarget(createdInformationTarget);
            }
        }

        //简化创建（供实例规格避免循环递归）
        if (isSimple)
        {
            // Registration happens only after the ends were resolved, which differs from the other
            // creators that register immediately after SetBaseAttribute.
            AddSimpleCreateData(dataItem.Id);
        }

        if (isSimple)
        {
            // Both ends are required. For example, a flow whose informationTarget id does not
            // resolve returns null here.
            if (informationFlow.informationSource == null || informationFlow.informationTarget == null)
            {
                return null;
            }

            return informationFlow;
        }

        //循环中
        if (DecideIsFullCreatedData(dataItem.Id))
        {
            // A repeated visit returns the flow with its conveyed items and ends, but without
            // realizations, and skips the end check below.
            return informationFlow;
        }

        //子结点
        FillChildItemsForPackageableElement(informationFlow, dataItem);

        //独有属性
        if (ExtendMethodService.TryGetDataProperty(dataItem, "realization",
                out DataProperty realizationProperty))
        {
            // The realization, realizingActivityEdge, realizingConnector and realizingMessage
            // lists all use the same rule. The value is split on ';', each id is looked up, the
            // element is created in simple mode, and only results accepted by IsNotNullNodeElement
            // are added.
            foreach (string realizationId in GeneralExtensionClass.ToListBySplit(realizationProperty.Value, ';'))
            {
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, realizationId,
                        out DataItem realizationDataItem))
                {
                    Relationship createdRealization = CreateRelationship(realizationDataItem, true);
                    if (IsNotNullNodeElement(createdRealization))
                    {
                        informationFlow.addRealization(createdRealization);
                    }
                }
            }
        }

        if (ExtendMethodService.TryGetDataProperty(dataItem, "realizingActivityEdge",
                out DataProperty realizingActivityEdgeProperty))
        {
            foreach (string realizingActivityEdgeId in GeneralExtensionClass.ToListBySplit(
                         realizingActivityEdgeProperty.Value, ';'))
            {
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, realizingActivityEdgeId,
                        out DataItem realizingActivityEdgeDataItem))
                {
                    ActivityEdge createdRealizingActivityEdge =
                        CreateActivityEdge(realizingActivityEdgeDataItem, true);
                    if (IsNotNullNodeElement(createdRealizingActivityEdge))
                    {
                        informationFlow.addRealizingActivityEdge(createdRealizingActivityEdge);
                    }
                }
            }
        }

        if (ExtendMethodService.TryGetDataProperty(dataItem, "realizingConnector",
                out DataProperty realizingConnectorProperty))
        {
            foreach (string realizingConnectorId in GeneralExtensionClass.ToListBySplit(
                         realizingConnectorProperty.Value, ';'))
            {
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, realizingConnectorId,
                        out DataItem createdRealizingConnectorDataItem))
                {
                    Connector createdRealizingConnector =
                        CreateConnector(createdRealizingConnectorDataItem, true);
                    if (IsNotNullNodeElement(createdRealizingConnector))
                    {
                        informationFlow.addRealizingConnector(createdRealizingConnector);
                    }
                }
            }
        }

        if (ExtendMethodService.TryGetDataProperty(dataItem, "realizingMessage",
                out DataProperty realizingMessageProperty))
        {
            foreach (string relizingMessageId in GeneralExtensionClass.ToListBySplit(
                         realizingMessageProperty.Value, ';'))
            {
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, relizingMessageId,
                        out DataItem relizingMessageDataItem))
                {
                    Message createdRelizingMessage =
                        CreateMessage(relizingMessageDataItem, true);
                    if (IsNotNullNodeElement(createdRelizingMessage))
                    {
                        informationFlow.addRealizingMessage(createdRelizingMessage);
                    }
                }
            }
        }

        // Final end check for full mode; all realization lists already added are discarded with
        // the flow when an end is missing.
        if (informationFlow.informationSource == null || informationFlow.informationTarget == null)
        {
            return null;
        }

        return informationFlow;
    }

    /// <summary>
    /// Builds an information item; full mode fills classifier children and then the represented
    /// classifiers.
    /// </summary>
    private InformationItem CreateInformationItem(DataItem dataItem, bool isSimple = false)
    {
        InformationItem informationItem = new InformationItem();
        //创建公共信息
        SetBaseAttribute(informationItem, dataItem);
        //简化创建（供实例规格避免循环递归）
        if (isSimple)
        {
            AddSimpleCreateData(dataItem.Id);
        }

        if (isSimple)
        {
            return informationItem;
        }

        //循环中
        if (DecideIsFullCreatedData(dataItem.Id))
        {
            return informationItem;
        }

        //子结点
        FillChildItemsForClassifier(informationItem, dataItem);

        //独有属性
        if (ExtendMethodService.TryGetDataProperty(dataItem, "represented", out DataProperty sourceProperty)
            && GeneralExtensionClass.IsGuids(sourceProperty.Value, out List<string> representedIds))
        {
            foreach (string representedId in representedIds)
            {
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, representedId,
                        out DataItem representedDataItem))
                {
                    // Represented classifiers are created in full mode, so their own children are
                    // filled too.
                    Classifier createdRepresented =
                        CreateClassifier(representedDataItem);
                    if (IsNotNullNodeElement(createdRepresented))
                    {
                        informationItem.addRepresented(createdRepresented);
                    }
                }
            }
        }

        return informationItem;
    }

    #endregion

    #region 交互

    /// <summary>
    /// Builds an action execution specification; full mode fills the execution-specification
    /// children and links one action.
    /// </summary>
    private ActionExecutionSpecification CreateActionExecutionSpecification(DataItem dataItem,
        bool isSimple = false)
    {
        ActionExecutionSpecification actionExecutionSpecification = new ActionExecutionSpecification();
        //创建公共信息
        SetBaseAttribute(actionExecutionSpecification, dataItem);
        //简化创建（供实例规格避免循环递归）
        if (isSimple)
        {
            AddSimpleCreateData(dataItem.Id);
        }

        if (isSimple)
        {
            return actionExecutionSpecification;
        }

        //循环中
        if (DecideIsFullCreatedData(dataItem.Id))
        {
            return actionExecutionSpecification;
        }

        //子结点
        FillChildItemsForExecutionSpecification(actionExecutionSpecification, dataItem);

        // 独有属性

        if (ExtendMethodService.TryGetDataProperty(dataItem, "action", out DataProperty actionProperty) &&
            DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, actionProperty.Value,
                out DataItem actionDataItem))
        {
            Action_ createdAction = CreateAction(actionDataItem);
            if (IsNotNullNodeElement(createdAction))
            {
                actionExecutionSpecification.setAction(createdAction);
            }
        }

        return actionExecutionSpecification;
    }

    /// <summary>
    /// Builds a behavior execution specification the same way, linking one behavior, created in
    /// full mode, from the single-id "behavior" property.
    /// </summary>
    private BehaviorExecutionSpecification CreateBehaviorExecutionSpecification(DataItem dataItem,
        bool isSimple = false)
    {
        BehaviorExecutionSpecification behaviorExecutionSpecification = new BehaviorExecutionSpecification();
        //创建公共信息
        SetBaseAttribute(behaviorExecutionSpecification, dataItem);
        //简化创建（供实例规格避免循环递归）
        if (isSimple)
        {
            AddSimpleCreateData(dataItem.Id);
        }

        if (isSimple)
        {
            return behaviorExecutionSpecification;
        }

        //循环中
        if (DecideIsFullCreatedData(dataItem.Id))
        {
            return behaviorExecutionSpecification;
        }

        //子结点
        FillChildItemsForExecutionSpecification(behaviorExecutionSpecification, dataItem);

        // 独有属性

        if (ExtendMethodService.TryGetDataProperty(dataItem, "behavior", out DataProperty actionProperty) &&
            DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, actionProperty.Value,
                out DataItem actionDataItem))
        {
            Behavior createdBehavior = CreateBehavior(actionDataItem);
            if (IsNotNullNodeElement(createdBehavior))
            {
                behaviorExecutionSpecification.setBehavior(createdBehavior);
            }
        }

        return behaviorExecutionSpecification;
    }

    #endregion
}
