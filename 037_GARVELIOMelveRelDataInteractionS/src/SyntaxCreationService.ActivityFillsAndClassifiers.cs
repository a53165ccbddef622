/*
 * Builds UML syntax objects from the current workspace's DataItem records. The fill methods set up
 * a node or group's properties and references. The Create methods pick and run the right factory
 * for an item's schema. References are stored as DataItem ids, with multi-valued properties split
 * on ';'. Each id is resolved through SingleApp.Instance().CurrentWork.TryGetDataItem and turned
 * into an element by the matching Create method. The result is attached only if
 * IsNotNullNodeElement accepts it, so ids that don't resolve and elements that are rejected are
 * skipped without error. The isSimple flag passed to each Create call sets how deeply each
 * referenced element is built.
 */
using System;
using System.Collections.Generic;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.UMLSyntax.Activities;
using GARVELIO.MelveRel.UMLSyntax.Classification;
using GARVELIO.MelveRel.UMLSyntax.CommonBehavior;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;
using GARVELIO.MelveRel.UMLSyntax.StateMachines;
using GARVELIO.MelveRel.UMLSyntax.TempClass;
using GARVELIO.MelveRel.UMLSyntax.Values;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.UMLSyntax.UseCases;
using GARVELIO.MelveRel.UMLSyntax.Actions;
using MelveRel.AppFrame.Interface;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using GARVELIO.MelveRel.UMLSyntax.Additional;

namespace GARVELIO.MelveRel.DataInteraction.SyntaxCreation
{
    /// <summary>
    /// 创建UML语法的相关方法
    /// </summary>
    public partial class SyntaxCreationService
    {

        #region 填充对象数据

        /// <summary>
        /// Control nodes add nothing of their own here, so they are filled exactly as a plain
        /// activity node is.
        /// </summary>
        private void FillChildItemsForControlNode(ControlNode node, DataItem dataItem)
        {
            FillChildItemsForActivityNode(node, dataItem);
        }

        /// <summary>
        /// Fills the ActivityNode properties on top of what FillChildItemsForRedefinableElement
        /// sets. Subtypes such as object and executable nodes call this first and then add their
        /// own properties. Every reference below is resolved by id in the current workspace. A
        /// missing property, an id that doesn't resolve, or an element rejected by
        /// IsNotNullNodeElement leaves that reference unset without raising an error.
        /// </summary>
        private void FillChildItemsForActivityNode(ActivityNode node, DataItem dataItem)
        {
            FillChildItemsForRedefinableElement(node, dataItem);

            DataProperty propertyData;
            // The owning activity is a single id, not a list, so it is looked up directly with no
            // split.
            if (TryGetPropertyDataByDataSpecification(dataItem, "activity", out string strvalue) && SingleApp.Instance().CurrentWork.TryGetDataItem(strvalue, out DataItem dataValue))
            {
                var activity = CreateActivity(dataValue, true);
                if (IsNotNullNodeElement(activity))
                {
                    node.setActivity(activity);
                }
            }

            // These locals are shared by the blocks below. strvalue, the out variable declared in
            // the first check, is reused by each later TryGetPropertyDataByDataSpecification call.
            string[] values;
            DataItem valueData;
            DataItem item;
            DataItem elementData;
            DataItem value1;


            // inGroup holds ';'-separated group ids. For example, "g1;g2" is split into two
            // lookups, each building a group and adding it to the node in list order.
            if (TryGetPropertyDataByDataSpecification(dataItem, "inGroup", out strvalue))
            {
                values = strvalue.ToListBySplit(';');

                foreach (string val in values)
                {
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(val, out valueData))
                    {
                        // Groups are built with CreateTempStructuredActivityNodeForActivityGroup
                        // and not with CreateActivityGroup.
                        var activityGroup = CreateTempStructuredActivityNodeForActivityGroup(valueData, true);
                        if (IsNotNullNodeElement(activityGroup))
                        {
                            node.addInGroup(activityGroup);
                        }
                    }
                }
            }

            if (TryGetPropertyDataByDataSpecification(dataItem, "inInterruptibleRegion", out strvalue))
            {
                values = strvalue.ToListBySplit(';');

                foreach (string val in values)
                {
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(val, out item))
                    {
                        // This is the only reference in this method built with isSimple false. The
                        // other references are built with isSimple true.
                        var region = CreateInterruptibleActivityRegion(item, false);
                        if (IsNotNullNodeElement(region))
                        {
                            node.addInInterruptibleRegion(region);
                        }
                    }
                }
            }

            if (TryGetPropertyDataByDataSpecification(dataItem, "inPartition", out strvalue))
            {
                values = strvalue.ToListBySplit(';');

                foreach (string val in values)
                {
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(val, out item))
                    {
                        var partition = CreateActivityPartition(item, true);
                        if (IsNotNullNodeElement(partition))
                        {
                            node.addInPartition(partition);
                        }
                    }
                }
            }

            // inStructuredNode holds one id, not a list, so at most one structured node is set.
            if (TryGetPropertyDataByDataSpecification(dataItem, "inStructuredNode", out strvalue) && SingleApp.Instance().CurrentWork.TryGetDataItem(strvalue, out elementData))
            {
                var structuredActivityNode = CreateStructuredActivityNode(elementData, true);
                if (IsNotNullNodeElement(structuredActivityNode))
                {
                    node.setInStructuredNode(structuredActivityNode);
                }
            }


            // Incoming and outgoing edges are both built with CreateActivityEdge. Only the
            // property name decides whether addIncoming or addOutgoing receives the edge.
            if (TryGetPropertyDataByDataSpecification(dataItem, "incoming", out strvalue))
            {
                values = strvalue.ToListBySplit(';');

                foreach (string val in values)
                {
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(val, out item))
                    {
                        var incoming = CreateActivityEdge(item, true);
                        if (IsNotNullNodeElement(incoming))
                        {
                            node.addIncoming(incoming);
                        }
                    }
                }
            }

            if (TryGetPropertyDataByDataSpecification(dataItem, "outgoing", out strvalue))
            {
                values = strvalue.ToListBySplit(';');

                foreach (string val in values)
                {
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(val, out item))
                    {
                        var outgoing = CreateActivityEdge(item, true);
                        if (IsNotNullNodeElement(outgoing))
                        {
                            node.addOutgoing(outgoing);
                        }
                    }
                }
            }

            // redefinedNode is read directly with dataItem.TryGetDataProperty and its Value, not
            // through TryGetPropertyDataByDataSpecification as the other properties here are.
            if (dataItem.TryGetDataProperty("redefinedNode", out propertyData))
            {
                values = propertyData.Value.ToListBySplit(';');

                foreach (string val in values)
                {
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(val, out value1))
                    {
                        var redefinedNode = CreateActivityNode(value1, true);
                        if (IsNotNullNodeElement(redefinedNode))
                        {
                            node.addRedefinedNode(redefinedNode);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills an ActivityGroup after the NamedElement properties. Contained edges and nodes, the
        /// owning activity and the super group come from id properties. Subgroups instead come from
        /// the workspace items owned by this group.
        /// </summary>
        private void FillChildItemsForActivityGroup(ActivityGroup group, DataItem dataItem)
        {
            FillChildItemsForNamedElement(group, dataItem);

            string[] values;
            DataItem element;

            if (TryGetPropertyDataByDataSpecification(dataItem, "containedEdge", out string strvalue))
            {
                values = strvalue.ToListBySplit(';');
                foreach (string val in values)
                {
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(val, out element))
                    {
                        // Contained edges are built with isSimple false, while contained nodes
                        // below are built with isSimple true.
                        var edge = CreateActivityEdge(element, false);
                        if (IsNotNullNodeElement(edge))
                        {
                            group.addContainedEdge(edge);
                        }
                    }
                }
            }


            if (TryGetPropertyDataByDataSpecification(dataItem, "containedNode", out strvalue))
            {
                values = strvalue.ToListBySplit(';');
                foreach (string val in values)
                {
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(val, out element))
                    {
                        var node = CreateActivityNode(element, true);
                        if (IsNotNullNodeElement(node))
                        {
                            group.addContainedNode(node);
                        }
                    }
                }
            }


            if (TryGetPropertyDataByDataSpecification(dataItem, "inActivity", out strvalue) && SingleApp.Instance().CurrentWork.TryGetDataItem(strvalue, out DataItem dataValue))
            {
                var activity = CreateActivity(dataValue, true);
                if (IsNotNullNodeElement(activity))
                {
                    group.setInActivity(activity);
                }
            }

            // Subgroups are not read from a property. Instead, every item whose owner is this
            // group's id is checked, and only those whose schema generalizes the OMG ActivityGroup
            // schema become subgroups. Other owned children are ignored here.
            if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(dataItem.Id, out List<DataItem> childitemdata))
            {
                foreach (DataItem cid in childitemdata)
                {
                    if (cid.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ActivityGroup", SchemaOrigin.OMG), false))
                    {
                        var activityGroup = CreateActivityGroup(cid, true);
                        if (IsNotNullNodeElement(activityGroup))
                        {
                            group.addSubgroup(activityGroup);
                        }
                    }
                }
            }

            // The super group id is built with CreateActivityPartition, so the value passed to
            // setSuperGroup is a partition object.
            if (TryGetPropertyDataByDataSpecification(dataItem, "superGroup", out strvalue) && SingleApp.Instance().CurrentWork.TryGetDataItem(strvalue, out DataItem dataValue1))
            {
                var activity1 = CreateActivityPartition(dataValue1, true);
                if (IsNotNullNodeElement(activity1))
                {
                    group.setSuperGroup(activity1);
                }
            }
        }

        /// <summary>
        /// Adds the ObjectNode properties after the full ActivityNode fill. All properties here are
        /// read with dataItem.TryGetDataProperty and their Value.
        /// </summary>
        private void FillChildItemsForObjectNode(ObjectNode node, DataItem dataItem)
        {
            FillChildItemsForActivityNode(node, dataItem);

            string[] values;
            DataProperty propertyData, propertyData1, propertyData2, propertyData3, propertyData4, propertyData5;
            DataItem element, element1, element2, element3;

            // inState holds ';'-separated state ids. Each one is built with isSimple false.
            if (dataItem.TryGetDataProperty("inState", out propertyData))
            {
                values = propertyData.Value.ToListBySplit(';');
                foreach (string val in values)
                {
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(val, out element))
                    {
                        var state = CreateState(element, false);
                        if (IsNotNullNodeElement(state))
                        {
                            node.addInState(state);
                        }
                    }
                }
            }

            // isControlType is set only when the stored text parses as a boolean, such as "true"
            // or "False". Any other text leaves the node's current value unchanged.
            if (dataItem.TryGetDataProperty("isControlType", out propertyData1) && bool.TryParse(propertyData1.Value, out bool boolvalue))
            {
                node.setIsControlType(boolvalue);
            }

            // ordering uses Enum.TryParse, which matches a member name case-sensitively or accepts
            // a numeric string. Text that fails to parse leaves ordering unset.
            if (dataItem.TryGetDataProperty("ordering", out propertyData2) && Enum.TryParse(propertyData2.Value, out ObjectNodeOrderingKind objectnodekind))
            {
                node.setOrdering(objectnodekind);
            }

            if (dataItem.TryGetDataProperty("selection", out propertyData3) && SingleApp.Instance().CurrentWork.TryGetDataItem(propertyData3.Value, out element1))
            {
                var behavior = CreateBehavior(element1, true);
                if (IsNotNullNodeElement(behavior))
                {
                    node.setSelection(behavior);
                }
            }

            // upperBound is a reference to a ValueSpecification item, not a literal number. It is
            // built with isSimple false.
            if (dataItem.TryGetDataProperty("upperBound", out propertyData4) && SingleApp.Instance().CurrentWork.TryGetDataItem(propertyData4.Value, out element2))
            {
                var valueSpecification = CreateValueSpecification(element2, false);
                if (IsNotNullNodeElement(valueSpecification))
                {
                    node.setUpperBound(valueSpecification);
                }
            }

            // Unlike the other references, the created type is passed to setType without an
            // IsNotNullNodeElement check.
            if (dataItem.TryGetDataProperty("type", out propertyData5) && SingleApp.Instance().CurrentWork.TryGetDataItem(propertyData5.Value, out element3))
            {
                node.setType(CreateType(element3, true));
            }

        }

        /// <summary>
        /// Executable nodes get the ActivityNode fill plus exception handlers. The handlers are
        /// taken from the workspace items owned by this node whose schema generalizes the OMG
        /// ExceptionHandler schema, each built with isSimple false.
        /// </summary>
        private void FillChildItemsForExecutableNode(ExecutableNode node, DataItem dataItem)
        {
            FillChildItemsForActivityNode(node, dataItem);

            if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(dataItem.Id, out List<DataItem> childitemdata))
            {
                foreach (DataItem cid in childitemdata)
                {
                    if (cid.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ExceptionHandler", SchemaOrigin.OMG), false))
                    {
                        var exceptionHandler = CreateExceptionHandler(cid, false);
                        if (IsNotNullNodeElement(exceptionHandler))
                        {
                            node.addHandler(exceptionHandler);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Picks a factory by the name of the item's inherent metaclass and always builds with
        /// isSimple false. Returns null when the metaclass lookup fails, when the metaclass is
        /// null, or when its name matches no case.
        /// </summary>
        private PackageableElement CreatePackageElement(DataItem item)
        {
            PackageableElement returnValue = null;
            if (SingleApp.Instance().CurrentWork.TryGetInherentMetaClassAndStereotype(item.SchemaId, out SchemaDataItem metaclass, out SchemaDataItem[] stereotypes) && metaclass != null)
            {
                switch (metaclass.Name)
                {
                    case "Activity":
                        returnValue = CreateActivity(item, false);
                        break;
                    case "Signal":
                        returnValue = CreateSignal(item, false);
                        break;
                    case "SignalEvent":
                        returnValue = CreateSignalEvent(item, false);
                        break;
                    case "TimeEvent":
                        returnValue = CreateTimeEvent(item, false);
                        break;
                    case "Actor":
                        returnValue = CreateActor(item, false);
                        break;
                    case "UseCase":
                        returnValue = CreateUseCase(item, false);
                        break;
                    case "Package":
                        returnValue = CreatePackage(item, false);
                        break;
                    case "Model":
                        returnValue = CreateModel(item, false);
                        break;
                    case "Class":
                        returnValue = CreateClass(item, false);
                        break;
                    // All six association variant names share one factory, so the variant is not
                    // recorded by this switch.
                    case "Association":
                    case "Composition":
                    case "Aggregation":
                    case "Direct Association":
                    case "Direct Composition":
                    case "Direct Aggregation":
                        returnValue = CreateAssociation(item, false);
                        break;
                    case "Abstraction":
                        returnValue = CreateAbstraction(item, false);
                        break;
                    case "Interface":
                        returnValue = CreateInterface(item, false);
                        break;
                    case "DataType":
                        returnValue = CreateDataType(item, false);
                        break;
                    case "Enumeration":
                        returnValue = CreateEnumeration(item, false);
                        break;
                    case "InstanceSpecification":
                        returnValue = CreateInstanceSpecification(item, false);
                        break;
                    case "InformationFlow":
                        returnValue = CreateInformationFlow(item, false);
                        break;
                    case "StateMachine":
                        returnValue = CreateStateMachine(item, false);
                        break;
                    case "Component":
                        returnValue = CreateComponent(item, false);
                        break;
                    case "Usage":
                        returnValue = CreateUsage(item, false);
                        break;
                    case "Profile":
                        returnValue = CreateProfile(item, false);
                        break;
                    case "Collaboration":
                        returnValue = CreateCollaboration(item, false);
                        break;
                    case "Dependency":
                        returnValue = CreateDependency(item, false);
                        break;
                    // Device and Node both map to CreateNode.
                    case "Device":
                    case "Node":
                        returnValue = CreateNode(item, false);
                        break;
                    case "PrimitiveType":
                        returnValue = CreatePrimitiveType(item, false);
                        break;
                    case "Stereotype":
                        returnValue = CreateStereotype(item, false);
                        break;
                    case "Interaction":
                        returnValue = CreateInteraction(item, false);
                        break;
                    case "OpaqueBehavior":
                        returnValue = CreateOpaqueBehavior(item, false);
                        break;
                    // Artifact and the literal and expression metaclasses have no dedicated
                    // factory here and go through CreateTempPackageableElement.
                    case "Artifact":
                    case "LiteralNull":
                    case "LiteralReal":
                    case "InstanceValue":
                    case "LiteralString":
                    case "Expression":
                    case "LiteralBoolean":
                    case "LiteralInteger":
                    case "OpaqueExpression":
                    case "LiteralUnlimitedNatural":
                        returnValue = CreateTempPackageableElement(item, false);
                        break;
                    default:
                        break;
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Builds the record that links a stereotype application to its base element. base_Id is
        /// the element's DataItem id. PropertyDic holds the element's active, non-empty property
        /// values, keyed by property name.
        /// </summary>
        private AdditionalStereotypeNode CreateAdditionalStereotypeNode(DataItem dataItem, string prefix, string nodetype, string basetype, string stereotypeDataId = "", string profile = "")
        {
            var stereotypeNode = new AdditionalStereotypeNode();
            // Spaces in prefix and nodetype become underscores, so "a b" is stored as "a_b".
            // ProfileName and base_Type are kept as passed.
            stereotypeNode.Prefix = prefix.Replace(" ", "_");
            stereotypeNode.ProfileName = profile;
            stereotypeNode.nodeType = nodetype.Replace(" ", "_");
            // A null or empty stereotypeDataId makes a fresh GUID string, so each such call yields
            // a different id.
            stereotypeNode.id = string.IsNullOrEmpty(stereotypeDataId) ? Guid.NewGuid().ToString() : stereotypeDataId;
            stereotypeNode.base_Id = dataItem.Id;
            stereotypeNode.base_Type = basetype;
            stereotypeNode.PropertyDic = GetDataItemSpecProperty(dataItem);
            return stereotypeNode;
        }

        /// <summary>
        /// Turns the item's active, non-empty properties into a name-to-text map. Because each key
        /// is assigned through the indexer, a later property that resolves to the same name
        /// overwrites an earlier one.
        /// </summary>
        private Dictionary<string, string> GetDataItemSpecProperty(DataItem data)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();

            List<DataProperty> propertyDatas = data.DataProperties.FindAll(o => o.State == StateFlags.Active);
            foreach (var propertyData in propertyDatas)
            {
                if (!string.IsNullOrEmpty(propertyData.Value))
                {
                    // When the property's schema is known, its name becomes the key, renamed
                    // through SpecPropertyNameDic when listed there.
                    if (SingleApp.Instance().CurrentWork.TryGetSchemaPropertyBy(propertyData.SchemaId, out SchemaPropertyItem propertyMeta))
                    {
                        string propertyname = propertyMeta.Name;
                        if (SpecPropertyNameDic.Keys.Contains(propertyname))
                        {
                            propertyname = SpecPropertyNameDic[propertyname];
                        }
                        // When the value holds ids, as IsGuids reports, the ids are joined with
                        // single spaces. For example, a value holding two ids is stored as "id1
                        // id2". Other values are copied as stored.
                        if (propertyData.Value.IsGuids(out List<string> ids))
                        {
                            dic[propertyname] = string.Join(" ", ids);
                        }
                        else
                        {
                            dic[propertyname] = propertyData.Value;
                        }
                    }
                    else
                    {
                        // Without a schema property, the property's SchemaId is looked up as a
                        // DataItem, and that item's Value becomes the key. If the lookup fails,
                        // the property is dropped.
                        if (SingleApp.Instance().CurrentWork.TryGetDataItem(propertyData.SchemaId, out DataItem pdata))
                        {
                            dic[pdata.Value] = propertyData.Value;
                        }
                    }
                }
            }
            return dic;
        }

        #endregion

        #region 创建用交互包对象

        /// <summary>
        /// Creates a Substitution. With isSimple true, it records the id through
        /// AddSimpleCreateData, fills only the simple Dependency properties and the contract, and
        /// returns. Otherwise, when DecideIsFullCreatedData reports true, it returns right after
        /// the base attributes are set. In the remaining case, it performs the full Realization
        /// fill plus the substituting classifier.
        /// </summary>
        private Substitution CreateSubstitution(DataItem dataItem, bool isSimple = false)
        {
            Substitution returnSubstitution = new Substitution();
            // Base attributes are set on every path, including both early returns.
            SetBaseAttribute(returnSubstitution, dataItem);

            if (isSimple)
            {
                AddSimpleCreateData(dataItem.Id);
            }

            if (isSimple)
            {
                SimpleFillChildItemsForDependency(returnSubstitution, dataItem);

                // In the simple path, the contract classifier is set without an
                // IsNotNullNodeElement check.
                if (TryGetPropertyDataByDataSpecification(dataItem, "contract", out string strvalue) && SingleApp.Instance().CurrentWork.TryGetDataItem(strvalue, out DataItem dataValue))
                {
                    returnSubstitution.setContract(CreateClassifier(dataValue, true));
                }
                return returnSubstitution;
            }
            else
            {
                var isFullCreate = DecideIsFullCreatedData(dataItem.Id);
                if (isFullCreate)
                {
                    return returnSubstitution;
                }
            }

            // This point is reached only when isSimple is false and DecideIsFullCreatedData
            // returned false.
            FillChildItemsForRealization(returnSubstitution, dataItem);

            if (TryGetPropertyDataByDataSpecification(dataItem, "substitutingClassifier", out string strvalue1) && SingleApp.Instance().CurrentWork.TryGetDataItem(strvalue1, out DataItem dataValue1))
            {
                var classifer = CreateClassifier(dataValue1, true);
                if (IsNotNullNodeElement(classifer))
                {
                    returnSubstitution.setSubstitutingClassifier(classifer);
                }
            }

            return returnSubstitution;
        }

        /// <summary>
        /// Behavioral features are always produced as the TEMPBehavioralFeature wrapper.
        /// </summary>
        private BehavioralFeature CreateBehavioralFeature(DataItem dataItem, bool isSimple = false)
        {
            return CreateTempBehavioralFeature(dataItem, isSimple);
        }

        /// <summary>
        /// Wraps either an Operation or a Reception in Tag and records the wrapped object's runtime
        /// type name in DataType.
        /// </summary>
        private TEMPBehavioralFeature CreateTempBehavioralFeature(DataItem dataItem, bool isSimple = false)
        {
            TEMPBehavioralFeature returnValue = new TEMPBehavioralFeature();

            // Any schema that does not generalize the OMG Operation schema is treated as a
            // Reception. No other kind is distinguished here.
            if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Operation", SchemaOrigin.OMG), false))
            {
                returnValue.Tag = CreateOperation(dataItem, isSimple);
            }
            else
            {
                returnValue.Tag = CreateReception(dataItem, isSimple);
            }


            // When TryGetRealDataAndType succeeds, Tag is replaced with the object it returns.
            // DataType below then names the type of that replacement, not the type of the first
            // object.
            if (TryGetRealDataAndType(returnValue.Tag, out object realData))
            {
                returnValue.Tag = realData;
            }

            // If Tag is null, DataType is set to null rather than throwing.
            returnValue.DataType = returnValue.Tag?.GetType().Name;

            return returnValue;
        }

        /// <summary>
        /// Dispatches on schema generalization in a fixed order, and the first matching branch
        /// wins. A schema that generalizes both Association and DataType is therefore built as an
        /// association. Anything that matches none of the listed schemas falls through to
        /// CreateBehavioredClassifier.
        /// </summary>
        private Classifier CreateClassifier(DataItem dataItem, bool isSimple = false)
        {
            if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Association", SchemaOrigin.OMG), false))
            {
                return CreateAssociation(dataItem, isSimple);
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("DataType", SchemaOrigin.OMG), false))
            {
                // Unit and QuantityKind are checked inside the DataType branch, so they are routed
                // to CreateTempClassifier only when they also generalize DataType.
                if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Unit", SchemaOrigin.OMG), false) || dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("QuantityKind", SchemaOrigin.OMG), false))
                {
                    return CreateTempClassifier(dataItem, isSimple);
                }

                return CreateDataType(dataItem, isSimple);
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Interface", SchemaOrigin.OMG), false))
            {
                return CreateInterface(dataItem, isSimple);
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Signal", SchemaOrigin.OMG), false))
            {
                return CreateSignal(dataItem, isSimple);
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("InformationItem", SchemaOrigin.OMG), false))
            {
                return CreateInformationItem(dataItem, isSimple);
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Artifact", SchemaOrigin.OMG), false))
            {
                // Artifacts are wrapped in a TEMPClassifier, as Unit and QuantityKind are, rather
                // than built as a structured classifier.
                return CreateTempClassifier(dataItem, isSimple);
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("StructuredClassifier", SchemaOrigin.OMG), false))
            {
                return CreateTempStructuredClassifier(dataItem, isSimple);
            }
            else
            {
                return CreateBehavioredClassifier(dataItem, isSimple);
            }
        }

        /// <summary>
        /// Wraps an Artifact or a Unit or QuantityKind item in Tag and records the wrapped object's
        /// runtime type name in DataType. An item matching neither branch gets no Tag assignment
        /// from these branches.
        /// </summary>
        private TEMPClassifier CreateTempClassifier(DataItem dataItem, bool isSimple = false)
        {
            TEMPClassifier returnValue = new TEMPClassifier();
            if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Artifact", SchemaOrigin.OMG), false))
            {
                returnValue.Tag = CreateArtifact(dataItem, isSimple);
            }
            else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Unit", SchemaOrigin.OMG), false) || dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("QuantityKind", SchemaOrigin.OMG), false))
            {
                // Unit and QuantityKind items are built as instance specifications, so Tag holds
                // an InstanceSpecification result, not a classifier.
                returnValue.Tag = CreateInstanceSpecification(dataItem, isSimple);
            }


            // As with behavioral features, a successful TryGetRealDataAndType replaces Tag, and
            // DataType reflects the replacement.
            if (TryGetRealDataAndType(returnValue.Tag, out object realData))
            {
                returnValue.Tag = realData;
            }

            returnValue.DataType = returnValue.Tag?.GetType().Name;
            return returnValue;
        }


        #endregion

    }
}
