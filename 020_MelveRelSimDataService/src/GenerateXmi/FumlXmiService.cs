/*
 * Builds an in-memory fUML model from the project's data items and serializes it as a UML/XMI
 * document, either to a file under the local config folder or to a stream. GenerateFumlFile starts
 * from one item, usually an activity and optionally its owning class, and the Create methods walk
 * owners, children, referenced items and associations, turning each DataItem into a UML element
 * whose XMI id is the item's Id. AddPackageElement and id checks keep the shared _model free of
 * duplicates and stop reference cycles from recursing forever. CreateXDocument then walks
 * _model.packagedElement, and the Generate methods emit XML, with SetXmlAttribute writing the
 * common type, id, name, visibility and multiplicity. State lives in the singleton's _model, which
 * grows across GenerateFumlFile calls until Dispose clears it, so callers generate first and then
 * call SaveXmi or GetXmiStream. Most problems in the source data are reported as log entries to
 * the console service rather than thrown.
 */
using System.Globalization;
using System.Xml;
using System.Xml.Linq;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using BelreVan.ScriptExcute;
using MelveRel.Sim.Interfaces.Models;
using Fuml.Elbenix;
using Fuml.Syntax.Actions;
using Fuml.Syntax.CommonBehavior;
using Fuml.Syntax.CommonStructure;
using Fuml.Syntax.Packages;
using Fuml.Syntax.StructuredClassifiers;
using Fuml.UMLPrimitiveTypes;
using GARVELIO.MelveRel.CommonClass;
using GARVELIO.MelveRel.DataAccess;
using GARVELIO.MelveRel.Extend;
using GARVELIO.MelveRel.Interface.DataAccess;
using Model = Fuml.Elbenix.Repository.Ext.Model;
using Activity = Fuml.Syntax.Activities.Activity;
using ActivityEdge = Fuml.Syntax.Activities.ActivityEdge;
using ActivityFinalNode = Fuml.Syntax.Activities.ActivityFinalNode;
using ActivityNode = Fuml.Syntax.Activities.ActivityNode;
using ActivityNodeList = Fuml.Syntax.Activities.ActivityNodeList;
using ActivityParameterNode = Fuml.Syntax.Activities.ActivityParameterNode;
using AggregationKind = Fuml.Syntax.Classification.AggregationKind;
using Behavior = Fuml.Syntax.CommonBehavior.Behavior;
using CallEvent = Fuml.Syntax.CommonBehavior.CallEvent;
using CentralBufferNode = Fuml.Syntax.Activities.CentralBufferNode;
using Classifier = Fuml.Syntax.Classification.Classifier;
using ControlFlow = Fuml.Syntax.Activities.ControlFlow;
using DataStoreNode = Fuml.Syntax.Activities.DataStoreNode;
using DataType = Fuml.Syntax.SimpleClassifiers.DataType;
using DecisionNode = Fuml.Syntax.Activities.DecisionNode;
using DurationConstraint = Fuml.Syntax.Values.DurationConstraint;
using DurationInterval = Fuml.Syntax.Values.DurationInterval;
using Event = Fuml.Syntax.CommonBehavior.Event;
using FlowFinalNode = Fuml.Syntax.Activities.FlowFinalNode;
using ForkNode = Fuml.Syntax.Activities.ForkNode;
using InitialNode = Fuml.Syntax.Activities.InitialNode;
using InputPin = Fuml.Syntax.Actions.InputPin;
using InvocationAction = Fuml.Syntax.Actions.InvocationAction;
using JoinNode = Fuml.Syntax.Activities.JoinNode;
using LiteralBoolean = Fuml.Syntax.Values.LiteralBoolean;
using LiteralInteger = Fuml.Syntax.Values.LiteralInteger;
using LiteralNull = Fuml.Syntax.Values.LiteralNull;
using LiteralReal = Fuml.Syntax.Values.LiteralReal;
using LiteralString = Fuml.Syntax.Values.LiteralString;
using LiteralUnlimitedNatural = Fuml.Syntax.Values.LiteralUnlimitedNatural;
using MergeNode = Fuml.Syntax.Activities.MergeNode;
using ObjectFlow = Fuml.Syntax.Activities.ObjectFlow;
using OpaqueAction = Fuml.Syntax.Actions.OpaqueAction;
using OpaqueBehavior = Fuml.Syntax.CommonBehavior.OpaqueBehavior;
using OpaqueExpression = Fuml.Syntax.Values.OpaqueExpression;
using Operation = Fuml.Syntax.Classification.Operation;
using OutputPin = Fuml.Syntax.Actions.OutputPin;
using Parameter = Fuml.Syntax.Classification.Parameter;
using ParameterDirectionKind = Fuml.Syntax.Classification.ParameterDirectionKind;
using Property = Fuml.Syntax.Classification.Property;
using Signal = Fuml.Syntax.SimpleClassifiers.Signal;
using SignalEvent = Fuml.Syntax.CommonBehavior.SignalEvent;
using StateMachine = Fuml.Syntax.StateMachines.StateMachine;
using StructuralFeature = Fuml.Syntax.Classification.StructuralFeature;
using StructuredActivityNode = Fuml.Syntax.Actions.StructuredActivityNode;
using TimeEvent = Fuml.Syntax.CommonBehavior.TimeEvent;
using TimeExpression = Fuml.Syntax.CommonBehavior.TimeExpression;
using Type = Fuml.Syntax.CommonStructure.Type;
using ValueSpecification = Fuml.Syntax.Values.ValueSpecification;

namespace MelveRel.Sim.DataService.GenerateXmi;

/// <summary>
/// Works in two phases: the Create methods read the data item store and write into _model, and the
/// Generate methods only read the built objects and produce XML. Creation must finish before
/// CreateXDocument runs, because serialization reads whatever the model holds at that moment.
/// </summary>
public class FumlXmiService
{
    private const int MillisecondScale = 1000;
    private const int MinuteScale = 60;
    private const int HourScale = 60;
    /// <summary>
    /// Backing field for the lazily created singleton; Instance creates it on first access and
    /// later reads return the same object, so _model is shared by every caller that goes through
    /// Instance.
    /// </summary>
    public static FumlXmiService _instance;
    /// <summary>
    /// Namespaces for the uml and xmi prefixes declared on the root element; _xmi also qualifies
    /// the type, id and idref attributes written throughout the document.
    /// </summary>
    private readonly XNamespace _uml = "http://www.omg.org/spec/UML/20131001";
    private readonly XNamespace _xmi = "http://www.omg.org/spec/XMI/20131001";
    /// <summary>
    /// Captured once when the instance is constructed; because the instance is a singleton this is
    /// the CurrentWork seen at first use, while several methods below re-read
    /// SingleApp.Instance().CurrentWork at call time.
    /// </summary>
    private readonly ICurrentService _currentService = SingleApp.Instance().CurrentWork;
    /// <summary>
    /// Model under construction: created lazily by GenerateFumlFile, reused by later calls,
    /// serialized by CreateXDocument and reset to null by Dispose. Methods that look up or add
    /// packaged elements expect it to be non-null, so they are only reached through
    /// GenerateFumlFile.
    /// </summary>
    private Model _model;
    /// <summary>
    /// Whether the class owning the start item is packaged too; null after Dispose, which
    /// GetValueOrDefault reads as false.
    /// </summary>
    private bool? _withContext;

    /// <summary>
    /// Exposes the model so callers can inspect or replace it; assigning a non-null model here
    /// makes GenerateFumlFile add to it instead of creating a new one.
    /// </summary>
    public Model Model
    {
        get => _model;
        set => _model = value;
    }


    /// <summary>
    /// Null-coalescing assignment creates the shared instance on first access and stores it in
    /// _instance; later reads return the stored object.
    /// </summary>
    public static FumlXmiService Instance => _instance ?? (_instance = new FumlXmiService());

    /// <summary>
    /// Adds one start item and everything it reaches to the shared model; nothing is written out
    /// here, so SaveXmi or GetXmiStream must be called afterwards. Calling it again for another
    /// item extends the same model, with duplicates filtered by XMI id.
    /// </summary>
    public void GenerateFumlFile(DataItem activityItem, bool? withContext = false)
    {
        _withContext = withContext;
        // The model is created only once between Dispose calls; its name and id come from the
        // current project, so the exported document is identified by the project key.
        if (_model == null)
        {
            _model = new Model();
            _model.setName(_currentService.ProjectMode.ProjectService.ProjectName);
            _model.setXmiId(_currentService.ProjectMode.ProjectService.Key);
        }

        OrganizationalModelData(activityItem);
    }

    /// <summary>
    /// Builds the XMI document from the current model: an XMI root declaring the uml and xmi
    /// prefixes, one uml:Model child, and a packagedElement child per supported element kind. If
    /// _model is null the result is a bare XMI root without a model.
    /// </summary>
    private XDocument CreateXDocument()
    {
        var doc = new XDocument(
            new XDeclaration("1.0", "UTF-8", null),
            new XElement(_xmi + "XMI",
                new XAttribute(XNamespace.Xmlns + "uml", _uml),
                new XAttribute(XNamespace.Xmlns + "xmi", _xmi)
            )
        );
        if (_model != null)
        {
            var modelNode = new XElement(_uml + "Model");

            SetXmlAttribute(modelNode, _model);

            doc.Root?.Add(modelNode);

            // Re-reads the Model element just added so the packaged elements below are attached
            // under it in the document.
            var modelNodePoint = doc.Root?.Element(_uml + "Model");

            // Dispatch is on the runtime type name, so only the listed kinds are written and any
            // other type name falls through; written elements keep the order in which
            // AddPackageElement registered them.
            foreach (var element in _model.packagedElement)
                switch (element.GetType().Name)
                {
                    case nameof(Activity):
                        if (element is Activity activity)
                        {
                            var activityNode = GenerateActivityNode(activity, "packagedElement");
                            modelNodePoint.Add(activityNode);
                        }

                        break;
                    // nameof(Class_) yields "Class_", so this branch matches only elements whose
                    // runtime type is named exactly that; the pattern check then hands them to
                    // GenerateClass as classifiers.
                    case nameof(Class_):
                        if (element is Classifier cls)
                            modelNodePoint.Add(GenerateClass(cls));
                        break;
                    // These kinds share a generic packagedElement header plus kind-specific
                    // children from the PackageableElement overload of GenerateSubXElementsFor; a
                    // StateMachine gets the header only, since that overload has no case for it.
                    case nameof(Signal):
                    case nameof(SignalEvent):
                    case nameof(TimeEvent):
                    case nameof(ChangeEvent):
                    case nameof(StateMachine):
                    case nameof(OpaqueBehavior):
                        var node = GeneratePackageElementNode(element);
                        GenerateSubXElementsFor(node, element);
                        modelNodePoint.Add(node);
                        break;
                }
        }

        return doc;
    }

    /// <summary>
    /// Builds the document, writes it to the project's file, replacing any existing file of that
    /// name, and returns the full path; CreateXDocument returns a new document on every call, so
    /// doc is not null here.
    /// </summary>
    public string SaveXmi()
    {
        var doc = CreateXDocument();
        var fileName = GetXmiFileName();
        doc?.Save(fileName);
        return fileName;
    }

    /// <summary>
    /// Serializes the document into a new MemoryStream rewound to position 0 for reading, and also
    /// writes the model to disk through SaveXmi, which builds the document a second time. The
    /// caller owns the returned stream and must dispose it.
    /// </summary>
    public Stream GetXmiStream()
    {
        var doc = CreateXDocument();
        var ms = new MemoryStream();
        // CloseOutput = false keeps the MemoryStream open when the writer is disposed at the end
        // of the using block; otherwise the returned stream would be closed and unreadable.
        var settings = new XmlWriterSettings { CloseOutput = false };
        using (var writer = XmlWriter.Create(ms, settings))
        {
            doc?.WriteTo(writer);
            // Flushing inside the using block makes all buffered output reach the stream before
            // Position is reset.
            writer.Flush();
        }

        ms.Position = 0;
        SaveXmi();
        return ms;
    }

    /// <summary>
    /// Deletes the whole Simulation/Files folder recursively, including files written under other
    /// tokens, and clears the model and context flag so the next GenerateFumlFile starts a fresh
    /// model named after the current project.
    /// </summary>
    public void Dispose()
    {
        var path = Path.Combine(Global.LocalConfigPath, "Simulation", "Files");
        if (Directory.Exists(path))
            Directory.Delete(path, true);
        _model = null;
        _withContext = null;
    }

    /// <summary>
    /// Builds LocalConfigPath/Simulation/Files/CurrentToken/Key.xmi, creating the token folder when
    /// needed; for a project key K the file is K.xmi, so there is one file per project per token
    /// and each save overwrites it.
    /// </summary>
    private string GetXmiFileName()
    {
        var path = Path.Combine(Global.LocalConfigPath, "Simulation", "Files", Global.CurrentToken);
        if (!Directory.Exists(path)) Directory.CreateDirectory(path);
        var fileName = Path.Combine(path, SingleApp.Instance().CurrentWork.ProjectMode.ProjectService.Key + ".xmi");

        return fileName;
    }

    /// <summary>
    /// With context enabled, the class owning the start item is packaged first, so its properties,
    /// operations and behaviors appear in the document; the item itself is then packaged whether or
    /// not a class was found.
    /// </summary>
    private void OrganizationalModelData(DataItem dataItem)
    {
        if (_withContext.GetValueOrDefault())
        {
            var classItem = GetClassItem(dataItem);
            if (classItem != null)
            {
                CreatePackElement(classItem);
            }
        }

        CreatePackElement(dataItem);
    }

    /// <summary>
    /// Walks up OwnerId links from the item's owner until it meets an item whose schema derives
    /// from Class, and returns it. The loop ends when an owner lookup fails, returning whatever
    /// that failed lookup left in owner, which callers treat as not found when null. Example:
    /// Activity, owned by a Package, owned by a Class, returns the Class; if the Package has no
    /// resolvable owner, the walk stops there.
    /// </summary>
    private DataItem GetClassItem(DataItem dataItem)
    {
        while (true)
        {
            if (_currentService.TryGetDataItem(dataItem.OwnerId, out var owner))
            {
                // Only the Class test ends the walk successfully; packages and other containers
                // are climbed through.
                if (owner.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Class"), false, true)) return owner;

                dataItem = owner;
            }
            else
            {
                return owner;
            }
        }
    } //Recursive judgment, the parent class is not a class is skipped, until the parent class is a class is returned

    /// <summary>
    /// Activities take the activity path; any other item, whatever its schema, is wrapped in a
    /// Class_ and registered before CreateClass runs, so recursive lookups from its behaviors find
    /// this class instead of building a second one.
    /// </summary>
    private void CreatePackElement(DataItem dataItem)
    {
        if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Activity")))
        {
            CreateActivityElement(dataItem);
        }
        else
        {
            var packageElement = new Class_();
            SetBaseAttribute(packageElement, dataItem);
            AddPackageElement(packageElement);

            CreateClass(packageElement, dataItem);
        }
    }

    /// <summary>
    /// Fills a class from its data item: the classifierBehavior reference is resolved and built
    /// first, then direct children deriving from Property or Operation become attributes and
    /// operations. Activity behaviors are not added to ownedBehavior here because
    /// CreateActivityElement attaches them to the class GetClassItem finds for them; opaque
    /// behaviors and state machines are attached here directly.
    /// </summary>
    private void CreateClass(Class_ cls, DataItem dataItem)
    {
        if (GARVELIO.MelveRel.Extend.ExtendMethodService.TryGetDataProperty(dataItem, "classifierBehavior", out var value))
            if (_currentService.TryGetDataItem(value.Value, out var valueDataItem))
            {
                if (valueDataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Activity")))
                {
                    var newActivity = CreateActivityElement(valueDataItem);
                    cls.setClassifierBehavior(newActivity);
                }
                else if (valueDataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("OpaqueBehavior")))
                {
                    var newOpaqueBehavior = CreateOpaqueBehavior(valueDataItem);
                    cls.setClassifierBehavior(newOpaqueBehavior);
                    cls.addOwnedBehavior(newOpaqueBehavior);
                }
                else if (valueDataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("StateMachine")))
                {
                    var stateMachine = CreateStateMachine(valueDataItem);
                    cls.setClassifierBehavior(stateMachine);
                    cls.addOwnedBehavior(stateMachine);
                }
            }

        // Without children the class keeps only its behavior; children of any other schema, such
        // as comments, produce nothing.
        if (!SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(dataItem.Id, out var childDataItems))
            return;
        foreach (var childDataItem in childDataItems)
            if (childDataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Property"), false, true))
            {
                var property = CreateProperty(childDataItem);
                // CreateProperty does not return null in the shown code, but the guard keeps a
                // null out of the attribute list.
                if (property != null) cls.addOwnedAttribute(property);
            }
            else if (childDataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Operation"), false, true))
            {
                var operation = CreateOperation(childDataItem);
                cls.addOwnedOperation(operation);
            }
    }

    /// <summary>
    /// Returns the Activity for an item, creating its owner class if needed and populating it at
    /// most once per model. With an owning class the activity becomes an ownedBehavior of that
    /// class; without one it becomes a model-level packagedElement. When the id is already present,
    /// a fresh, unpopulated Activity with the same id and name is returned as a reference, which
    /// stops endless recursion when activities call each other or themselves.
    /// </summary>
    private Activity CreateActivityElement(DataItem activityItem)
    {
        var activity = new Activity();
        SetBaseAttribute(activity, activityItem);

        var classItem = GetClassItem(activityItem);
        if (classItem != null)
        {
            Class_ cls = null;
            // Looks the owning class up by XMI id among packaged elements, so a class added by
            // OrganizationalModelData or by an earlier activity is reused.
            var findEle = _model.packagedElement.Find(c => c.getXmiId() == classItem.Id);

            if (findEle == null)
            {
                //类不存在:直接添加类
                cls = new Class_();
                SetBaseAttribute(cls, classItem);
                AddPackageElement(cls);
                // CreateClass may reach this same activity through classifierBehavior; because the
                // class is already registered, that nested call adds and populates its own
                // Activity object, and the ownedBehavior check below then makes this call return
                // its unpopulated object.
                CreateClass(cls, classItem);
            }
            else
            {
                cls = findEle as Class_;
            }

            // Duplicate guard by XMI id: the activity is added and populated only the first time
            // it is met under this class.
            var firstOrDefault = cls.ownedBehavior.FirstOrDefault(c => c.getXmiId() == activity.getXmiId());
            if (firstOrDefault != null) return activity;
            cls.addOwnedBehavior(activity);
        }
        else
        {
            // Same duplicate guard for activities that have no owning class and live at model
            // level.
            if (_model.packagedElement.Find(c => c.getXmiId() == activity.getXmiId()) != null) return activity;
            AddPackageElement(activity);
        }

        // Population happens after registration so recursive references reached while building
        // nodes see this activity as already present and return early.
        CreateActivity(activity, activityItem);
        return activity;
    }

    /// <summary>
    /// Converts the activity's direct children into comments, operations, parameters, structured
    /// nodes, attributes and activity nodes, then adds edges. Branch order matters because schema
    /// checks also accept derived schemas, so the first matching branch wins. Edges are added last
    /// since CreateControlFlow and CreateObjectFlow resolve their ends against nodes that already
    /// exist.
    /// </summary>
    private void CreateActivity(Activity activity, DataItem dataItem)
    {
        if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(dataItem.Id,
                out var childDataItems))
        {
            foreach (var childDataItem in childDataItems)
                if (childDataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Comment")))
                {
                    var comment = CreateComment(childDataItem);
                    activity.ownedComment.addValue(comment);
                }
                else if (childDataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Operation")))
                {
                    var op = CreateOperation(childDataItem);
                    // Operations are deduplicated by id because the same operation can also arrive
                    // from a CallOperationAction further down.
                    if (activity.ownedOperation.FirstOrDefault(c => c.getXmiId() == op.getXmiId()) == null)
                        activity.addOwnedOperation(op);
                }
                else if (childDataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Parameter")))
                {
                    var parameter = CreateParameter(childDataItem);
                    activity.addOwnedParameter(parameter);
                }
                else if (childDataItem.SchemaId.IsGeneralizationFrom(
                             CustomizationExtend.ToSchemaId("ActivityPartition")))
                {
                    // Partitions produce no element of their own.
                    continue;
                }
                else if (childDataItem.SchemaId.IsGeneralizationFrom(
                             CustomizationExtend.ToSchemaId("InterruptibleActivityRegion")) ||
                         childDataItem.SchemaId.IsGeneralizationFrom(
                             CustomizationExtend.ToSchemaId("StructuredActivityNode"))
                         || childDataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("SequenceNode"))
                        )
                {
                    // Interruptible regions, structured nodes and sequence nodes all become
                    // StructuredActivityNode, which gathers its own inner nodes and edges.
                    var node = CreateStructuredActivityNode(childDataItem);
                    activity.addStructuredNode(node);
                }
                else if (childDataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Property")))
                {
                    var property = CreateProperty(childDataItem);
                    activity.addOwnedAttribute(property);
                }
                else
                {
                    // A DurationConstraint goes into member, where GenerateActivityNode writes it
                    // as an ownedRule; the item still falls through to CreateActivityNode, which
                    // returns null for it unless its schema also matches a node kind.
                    if (childDataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("DurationConstraint")))
                    {
                        //Duration Constraint
                        var durationConstraint = CreateDurationConstraint(childDataItem);
                        activity.member.Add(durationConstraint);
                    }

                    var node = CreateActivityNode(childDataItem);
                    if (node != null)
                    {
                        // For a call operation action the referenced operation is built once more
                        // from the same item and added to the activity's ownedOperation, so the
                        // operation is written inside the activity's XML.
                        if (node is CallOperationAction callOperationAction)
                        {
                            if (childDataItem.TryGetDataProperty("operation", out var operationProperty))
                            {
                                if (SingleApp.Instance().CurrentWork.TryGetDataItem(operationProperty.Value,
                                        out var operationDataItem))
                                {
                                    var op = CreateOperation(operationDataItem);
                                    if (activity.ownedOperation.FirstOrDefault(c => c.getXmiId() == op.getXmiId()) ==
                                        null)
                                        activity.addOwnedOperation(op);
                                }
                            }
                        }


                        activity.node.addValue(node);
                    }
                }
        }

        // Collects the nodes edges may end on at this level: top-level nodes, their action pins
        // and nodes inside structured nodes.
        var allNodes = GetAllActivityNode(activity);

        List<DataItem> edges = default;
        // Edges come from TryGetAllDataItemsByOwner rather than the child list; a flow is kept
        // only when both of its ends resolve in allNodes, otherwise it is dropped without a log
        // entry.
        if (SingleApp.Instance().CurrentWork.TryGetAllDataItemsByOwner(dataItem.Id, out edges))
            foreach (var edge in edges)
                if (edge.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ControlFlow")))
                {
                    var controlFlow = CreateControlFlow(edge, allNodes);
                    if (controlFlow.target == null || controlFlow.source == null) continue;
                    activity.edge.addValue(controlFlow);
                }
                else if (edge.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ObjectFlow")))
                {
                    var objectFlow = CreateObjectFlow(edge, allNodes);
                    if (objectFlow.target == null || objectFlow.source == null) continue;
                    activity.edge.addValue(objectFlow);
                }
    }


    /// <summary>
    /// Maps an item to an ActivityNode by schema, or returns null for anything unmatched. Specific
    /// actions are tested before the generic Action branch, and DataStoreNode and
    /// ActivityParameterNode before the ObjectNode/CentralBufferNode fallback, because schema
    /// checks also accept derived schemas and UML derives those nodes from CentralBufferNode and
    /// ObjectNode; reordering would turn them into plainer nodes. Any other item deriving from
    /// Action becomes a CallBehaviorAction.
    /// </summary>
    private ActivityNode CreateActivityNode(DataItem dataItem)
    {
        ActivityNode node = null;

        if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("InitialNode")))
        {
            node = new InitialNode();
            SetBaseAttribute(node, dataItem);
        }
        else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("CallOperationAction")))
        {
            node = CreateCallOperationAction(dataItem);
        }
        else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("SendSignalAction")))
        {
            node = CreateSendSignalAction(dataItem);
        }
        else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("AcceptEventAction")))
        {
            node = CreateAcceptEventAction(dataItem);
        }
        else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("OpaqueAction")))
        {
            node = CreateOpaqueAction(dataItem);
        }
        else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ValueSpecificationAction")))
        {
            node = CreateValueSpecificationAction(dataItem);
        }
        else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ReadSelfAction")))
        {
            node = CreateReadSelfAction(dataItem);
        }
        else if (dataItem.SchemaId.IsGeneralizationFrom(
                     CustomizationExtend.ToSchemaId("ReadStructuralFeatureAction")))
        {
            node = CreateReadStructuralFeatureAction(dataItem);
        }
        else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("CreateObjectAction")))
        {
            node = CreateCreateObjectAction(dataItem);
        }
        else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("StartObjectBehaviorAction")))
        {
            node = CreateStartObjectBehaviorAction(dataItem);
        }
        else if (dataItem.SchemaId.IsGeneralizationFrom(
                     CustomizationExtend.ToSchemaId("AddStructuralFeatureValueAction")))
        {
            node = CreateAddStructuralFeatureValueAction(dataItem);
        }
        else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Action")) ||
                 dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("CallBehaviorAction")))
        {
            node = CreateCallBehaviorAction(dataItem);
        }
        else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("DataStoreNode")))
        {
            node = new DataStoreNode();
            SetBaseAttribute(node, dataItem);
        }
        else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("DecisionNode")))
        {
            node = new DecisionNode();
            SetBaseAttribute(node, dataItem);
        }
        else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("MergeNode")))
        {
            node = new MergeNode();
            SetBaseAttribute(node, dataItem);
        }
        else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ForkNode")))
        {
            node = new ForkNode();
            SetBaseAttribute(node, dataItem);
        }
        else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("JoinNode")))
        {
            node = new JoinNode();
            SetBaseAttribute(node, dataItem);
        }
        else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ActivityFinalNode")))
        {
            node = new ActivityFinalNode();
            SetBaseAttribute(node, dataItem);
        }
        else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("FlowFinalNode")))
        {
            node = new FlowFinalNode();
            SetBaseAttribute(node, dataItem);
        }
        else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ActivityParameterNode")))
        {
            node = CreateActivityParameterNode(dataItem);
        }
        else if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("CentralBufferNode")) ||
                 dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ObjectNode")))
        {
            node = new CentralBufferNode();
            SetBaseAttribute(node, dataItem);
        }

        return node;
    }

    /// <summary>
    /// Creates a control flow whose source and target are looked up by XMI id in allNodes;
    /// unresolved ends stay null and callers drop such flows. A guard with a display value becomes
    /// an OpaqueExpression with a fresh random id.
    /// </summary>
    private ControlFlow CreateControlFlow(DataItem dataItem, ActivityNodeList allNodes)
    {
        var controlFlow = new ControlFlow();

        SetBaseAttribute(controlFlow, dataItem);
        controlFlow.source = allNodes.Find(o => o.getXmiId() == dataItem.SourceId);
        controlFlow.target = allNodes.Find(o => o.getXmiId() == dataItem.TargetId);

        string guard = default;
        ValueCategory category = default;
        if (dataItem.TryGetDisplayValueOfValueSpecification("guard", out guard, out category))
            controlFlow.guard = CreateOpaqueExpression(guard);
        return controlFlow;
    }

    /// <summary>
    /// Object-flow counterpart of CreateControlFlow with the same end lookup and guard handling.
    /// </summary>
    private ObjectFlow CreateObjectFlow(DataItem dataItem, ActivityNodeList allNodes)
    {
        var objectFlow = new ObjectFlow();

        SetBaseAttribute(objectFlow, dataItem);
        objectFlow.source = allNodes.Find(o => o.getXmiId() == dataItem.SourceId);
        objectFlow.target = allNodes.Find(o => o.getXmiId() == dataItem.TargetId);

        string guard = default;
        ValueCategory category = default;
        if (dataItem.TryGetDisplayValueOfValueSpecification("guard", out guard, out category))
            objectFlow.guard = CreateOpaqueExpression(guard);
        return objectFlow;
    }

    /// <summary>
    /// The structuralFeature property may list several ids separated by ';'; each resolvable id is
    /// built into a fresh Property and passed to setStructuralFeature in list order, and ids that
    /// do not resolve are skipped.
    /// </summary>
    private ReadStructuralFeatureAction CreateReadStructuralFeatureAction(DataItem dataItem)
    {
        var readStructuralFeatureAction = new ReadStructuralFeatureAction();

        SetBaseAttribute(readStructuralFeatureAction, dataItem);

        if (dataItem.TryGetDataProperty("structuralFeature", out var structuralFeature))
        {
            var list = structuralFeature.Value.ToListBySplit(';');
            foreach (var featureId in list)
            {
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(featureId, out var childDataItem))
                {
                    var activityStructuralFeature = CreateProperty(childDataItem);
                    readStructuralFeatureAction.setStructuralFeature(activityStructuralFeature);
                }
            }
        }

        // Pins are the item's direct InputPin and OutputPin children; placing them in input and
        // output lets GetAllActivityNode offer them as edge ends.
        var (inputPins, outputPins) = CreatePins(dataItem);
        readStructuralFeatureAction.input.AddRange(inputPins);
        readStructuralFeatureAction.output.AddRange(outputPins);
        return readStructuralFeatureAction;
    }

    /// <summary>
    /// The classifier may be an activity or a class; a class referenced here is registered and
    /// populated in the model so the classifier id written in the XML resolves. A missing property
    /// or a classifier of another schema logs an error, while an id that resolves to no item is
    /// passed over without a log entry.
    /// </summary>
    private CreateObjectAction CreateCreateObjectAction(DataItem dataItem)
    {
        var createObjectAction = new CreateObjectAction();
        SetBaseAttribute(createObjectAction, dataItem);

        if (dataItem.TryGetDataProperty("classifier", out var classifier))
        {
            if (SingleApp.Instance().CurrentWork.TryGetDataItem(classifier.Value, out var classifierDataItem))
            {
                if (classifierDataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Activity")))
                {
                    var classifierActivity = CreateActivityElement(classifierDataItem);
                    createObjectAction.setClassifier(classifierActivity);
                }
                else if (classifierDataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Class"), false, true))
                {
                    var classifierClass = new Class_();
                    SetBaseAttribute(classifierClass, classifierDataItem);
                    AddPackageElement(classifierClass);
                    CreateClass(classifierClass, classifierDataItem);
                    createObjectAction.setClassifier(classifierClass);
                }
                else
                {
                    SimoxController.Instance().ConsoleService?.WriteLine(new LogMessageEntity
                    {
                        Constraint = LogMessageEntity.ConstraintType.nullable,
                        CurrentValueOrError = "类型不正确", LogResultType = MsgType.Error, DataItem = dataItem,
                        ElementName = "分类器", ExpectedValue = "类或活动图"
                    });
                }
            }
        }
        else
        {
            SimoxController.Instance().ConsoleService?.WriteLine(new LogMessageEntity
            {
                Constraint = LogMessageEntity.ConstraintType.nullable,
                CurrentValueOrError = "类型不正确", LogResultType = MsgType.Error, DataItem = dataItem,
                ElementName = "分类器", ExpectedValue = "类或活动图"
            });
        }


        var (inputPins, outputPins) = CreatePins(dataItem);
        createObjectAction.input.AddRange(inputPins);
        createObjectAction.output.AddRange(outputPins);
        return createObjectAction;
    }

    /// <summary>
    /// Only the base attributes and pins are carried over; the serializer writes its inputs as
    /// object elements and its outputs as result elements.
    /// </summary>
    private StartObjectBehaviorAction CreateStartObjectBehaviorAction(DataItem dataItem)
    {
        var startObjectBehaviorAction = new StartObjectBehaviorAction();
        SetBaseAttribute(startObjectBehaviorAction, dataItem);

        var (inputPins, outputPins) = CreatePins(dataItem);
        startObjectBehaviorAction.input.AddRange(inputPins);
        startObjectBehaviorAction.output.AddRange(outputPins);
        return startObjectBehaviorAction;
    }

    /// <summary>
    /// Built from isReplaceAll, structuralFeature, object, value and the first OutputPin child as
    /// result. object and value become fresh InputPins copying only the id, name and visibility of
    /// the referenced items; isReplaceAll keeps its default when the property is missing or not a
    /// valid bool, such as "yes".
    /// </summary>
    private AddStructuralFeatureValueAction CreateAddStructuralFeatureValueAction(DataItem dataItem)
    {
        var addStructuralFeatureValueAction = new AddStructuralFeatureValueAction();
        SetBaseAttribute(addStructuralFeatureValueAction, dataItem);

        if (dataItem.TryGetDataProperty("isReplaceAll", out var isReplaceAll))
            if (bool.TryParse(isReplaceAll.Value, out var replaceAll))
                addStructuralFeatureValueAction.setIsReplaceAll(replaceAll);
        if (dataItem.TryGetDataProperty("structuralFeature", out var structuralFeature))
        {
            var list = structuralFeature.Value.ToListBySplit(';');
            foreach (var featureId in list)
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(featureId, out var featureDataItem))
                    addStructuralFeatureValueAction.setStructuralFeature(CreateProperty(featureDataItem));
        }
        else
        {
            SimoxController.Instance().ConsoleService?.WriteLine(new LogMessageEntity
            {
                Constraint = LogMessageEntity.ConstraintType.nullable,
                ElementName = "结构特征",
                DataItem = dataItem, LogResultType = MsgType.Error, IsNullableCheck = true
            });
        }

        // A missing object property is passed over silently and only an unresolved object id is
        // logged; for value it is the other way round, only a missing property is logged.
        if (dataItem.TryGetDataProperty("object", out var obj))
        {
            if (SingleApp.Instance().CurrentWork.TryGetDataItem(obj.Value, out var objDataItem))
            {
                var activityObject = new InputPin();
                SetBaseAttribute(activityObject, objDataItem);
                addStructuralFeatureValueAction.setObject(activityObject);
            }
            else
            {
                SimoxController.Instance().ConsoleService?.WriteLine(new LogMessageEntity
                {
                    Constraint = LogMessageEntity.ConstraintType.nullable,
                    ElementName = "对象",
                    DataItem = dataItem, LogResultType = MsgType.Error, IsNullableCheck = true
                });
            }
        }

        if (dataItem.TryGetDataProperty("value", out var value))
        {
            if (SingleApp.Instance().CurrentWork.TryGetDataItem(value.Value, out var valueDataItem))
            {
                var activityValue = new InputPin();
                SetBaseAttribute(activityValue, valueDataItem);
                addStructuralFeatureValueAction.setValue(activityValue);
            }
        }
        else
        {
            SimoxController.Instance().ConsoleService?.WriteLine(new LogMessageEntity
            {
                Constraint = LogMessageEntity.ConstraintType.nullable,
                ElementName = "值",
                DataItem = dataItem, LogResultType = MsgType.Error, IsNullableCheck = true
            });
        }

        // Only the first OutputPin child becomes the result; further output pins are not used.
        if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(dataItem.Id,
                out var childDataItems))
        {
            var activityResult = childDataItems.FirstOrDefault(c =>
                c.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("OutputPin")));
            if (activityResult != null)
            {
                var outputPin = new OutputPin();
                SetBaseAttribute(outputPin, activityResult);
                addStructuralFeatureValueAction.setResult(outputPin);
            }
        }


        return addStructuralFeatureValueAction;
    }

    /// <summary>
    /// Only base attributes and pins are taken; the serializer writes its outputs as result and its
    /// inputs as object.
    /// </summary>
    private ReadSelfAction CreateReadSelfAction(DataItem dataItem)
    {
        var readSelfAction = new ReadSelfAction();

        SetBaseAttribute(readSelfAction, dataItem);

        var (inputPins, outputPins) = CreatePins(dataItem);
        readSelfAction.input.AddRange(inputPins);
        readSelfAction.output.AddRange(outputPins);
        return readSelfAction;
    }

    /// <summary>
    /// Wraps text in an OpaqueExpression with a random GUID id, so these ids change on every
    /// export; used for flow guards and change expressions.
    /// </summary>
    private ValueSpecification CreateOpaqueExpression(string body)
    {
        var opaqueExpression = new OpaqueExpression();
        opaqueExpression.setXmiId(Guid.NewGuid().ToString());
        opaqueExpression.addBody(body);
        return opaqueExpression;
    }


    /// <summary>
    /// The literal kind comes from the referenced value item's default value type and the text from
    /// the action's own display value; e.g. type "Integer" with text "5" yields LiteralInteger 5.
    /// The literal then takes the value item's id, name and visibility, replacing the random id
    /// CreateLiteralType gave it. An enumeration or unknown type yields null, and no value is set.
    /// </summary>
    private ValueSpecificationAction CreateValueSpecificationAction(DataItem dataItem)
    {
        var valueSpecificationAction = new ValueSpecificationAction();

        SetBaseAttribute(valueSpecificationAction, dataItem);

        if (dataItem.TryGetDataProperty("value", out var children))
        {
            if (SingleApp.Instance().CurrentWork.TryGetDataItem(children.Value, out var childDataItem))
            {
                var type = childDataItem.GetDefaultValueType();
                string value = default;
                ValueCategory category = default;
                if (dataItem.TryGetDisplayValueOfValueSpecification("value", out value, out category))
                {
                    var body = CreateLiteralType(type, value);

                    if (body != null)
                    {
                        SetBaseAttribute(body, childDataItem);
                        valueSpecificationAction.setValue(body);
                    }
                }
            }
            else
            {
                SimoxController.Instance().ConsoleService?.WriteLine(new LogMessageEntity
                {
                    Constraint = LogMessageEntity.ConstraintType.nullable,
                    ElementName = "值",
                    DataItem = dataItem, LogResultType = MsgType.Error, IsNullableCheck = true
                });
            }
        }
        else
        {
            SimoxController.Instance().ConsoleService?.WriteLine(new LogMessageEntity
            {
                Constraint = LogMessageEntity.ConstraintType.nullable,
                ElementName = "值",
                DataItem = dataItem, LogResultType = MsgType.Error, IsNullableCheck = true
            });
        }

        var (inputPins, outputPins) = CreatePins(dataItem);
        valueSpecificationAction.input.AddRange(inputPins);
        valueSpecificationAction.output.AddRange(outputPins);
        return valueSpecificationAction;
    }

    /// <summary>
    /// Resolves the behavior to an activity, state machine or opaque behavior through builders that
    /// also register it in the model, so the behavior id written later resolves. Other schemas or
    /// an unresolved id leave behavior null and the XML gets no behavior attribute. Input pins
    /// become arguments and output pins results.
    /// </summary>
    private CallBehaviorAction CreateCallBehaviorAction(DataItem dataItem)
    {
        var callBehaviorAction = new CallBehaviorAction();

        SetBaseAttribute(callBehaviorAction, dataItem);

        if (dataItem.TryGetDataProperty("behavior", out var behavior))
            if (SingleApp.Instance().CurrentWork.TryGetDataItem(behavior.Value, out var behaviorDataItem))
            {
                if (behaviorDataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Activity")))
                {
                    var activityBehavior = CreateActivityElement(behaviorDataItem);
                    callBehaviorAction.behavior = activityBehavior;
                }
                else if (behaviorDataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("StateMachine")))
                {
                    var stateBehavior = CreateStateMachine(behaviorDataItem);
                    callBehaviorAction.behavior = stateBehavior;
                }
                else if (behaviorDataItem.SchemaId.IsGeneralizationFrom(
                             CustomizationExtend.ToSchemaId("OpaqueBehavior")))
                {
                    var operationBehavior = CreateOpaqueBehavior(behaviorDataItem);
                    callBehaviorAction.behavior = operationBehavior;
                }
            }

        var (argumentInputPins, resultOutputPins) = CreatePins(dataItem);
        foreach (var argumentInputPin in argumentInputPins) callBehaviorAction.addArgument(argumentInputPin);

        callBehaviorAction.addResult(resultOutputPins);
        return callBehaviorAction;
    }

    /// <summary>
    /// Unlike CreateCallBehaviorAction, a missing operation property is logged; the operation is
    /// built fresh here, and CreateOperation registers it in _model.ownedMember once per id.
    /// </summary>
    private CallOperationAction CreateCallOperationAction(DataItem dataItem)
    {
        var callOperationAction = new CallOperationAction();

        SetBaseAttribute(callOperationAction, dataItem);

        if (dataItem.TryGetDataProperty("operation", out var operation))
        {
            if (SingleApp.Instance().CurrentWork.TryGetDataItem(operation.Value,
                    out var operationDataItem))
            {
                var activityOperation = CreateOperation(operationDataItem);
                callOperationAction.setOperation(activityOperation);
            }
        }
        else
        {
            SimoxController.Instance().ConsoleService?.WriteLine(new LogMessageEntity
            {
                Constraint = LogMessageEntity.ConstraintType.nullable,
                ElementName = "操作",
                DataItem = dataItem, LogResultType = MsgType.Error, IsNullableCheck = true
            });
        }

        var (arguments, resultOutputPins) = CreatePins(dataItem);
        callOperationAction.argument.AddRange(arguments);
        callOperationAction.addResult(resultOutputPins);
        return callOperationAction;
    }

    /// <summary>
    /// The body is stored as {language:L}{B}, where L is the C# name from ScriptLanguageMap unless
    /// the language property supplies one, which is then also added to the language list. Example:
    /// language "py" and body "x=1" give {language:py}{x=1}. Without a body property no body entry
    /// is added.
    /// </summary>
    private OpaqueAction CreateOpaqueAction(DataItem dataItem)
    {
        var opaqueAction = new OpaqueAction();

        SetBaseAttribute(opaqueAction, dataItem);
        var language = ScriptLanguageMap.ToString(ScriptLanguage.CSharp);
        if (dataItem.TryGetDataProperty("language", out var languageProperty))
        {
            opaqueAction.addLanguage(languageProperty.Value);
            language = languageProperty.Value;
        }

        if (dataItem.TryGetDataProperty("body", out var body))
            opaqueAction.addBody($"{{language:{language}}}{{{body.Value}}}");

        var (arguments, results) = CreatePins(dataItem);
        opaqueAction.input.AddRange(arguments);
        opaqueAction.output.AddRange(results);
        return opaqueAction;
    }

    /// <summary>
    /// The signal is built through CreateSignal, which packages it at model level so the signal
    /// attribute resolves. onPort is copied as the raw stored value, and every InputPin child
    /// becomes an argument without the multiplicity CreatePins would add.
    /// </summary>
    private SendSignalAction CreateSendSignalAction(DataItem dataItem)
    {
        var sendSignalAction = new SendSignalAction();

        SetBaseAttribute(sendSignalAction, dataItem);

        if (dataItem.TryGetDataProperty("signal", out var signalProperty))
        {
            if (SingleApp.Instance().CurrentWork.TryGetDataItem(signalProperty.Value, out var signalDataItem))
                sendSignalAction.setSignal(CreateSignal(signalDataItem));
        }
        else
        {
            SimoxController.Instance().ConsoleService?.WriteLine(new LogMessageEntity
            {
                Constraint = LogMessageEntity.ConstraintType.nullable,
                ElementName = "信号", DataItemName = "发送信号动作", DataItem = dataItem,
                LogResultType = MsgType.Warn, CurrentValueOrError = "空"
            });
        }

        if (dataItem.TryGetDataProperty("onPort", out var onPort))
            sendSignalAction.setPort(onPort.Value);

        if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(dataItem.Id, out var childDataItems))
        {
            foreach (var childDataItem in childDataItems)
                if (childDataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("InputPin")))
                {
                    var inputPin = new InputPin();
                    SetBaseAttribute(inputPin, childDataItem);
                    sendSignalAction.addArgument(inputPin);
                }
        }


        return sendSignalAction;
    }

    /// <summary>
    /// Pins come first; then only the first child deriving from Trigger is converted, and further
    /// triggers are not used.
    /// </summary>
    private AcceptEventAction CreateAcceptEventAction(DataItem dataItem)
    {
        var acceptEventAction = new AcceptEventAction();

        SetBaseAttribute(acceptEventAction, dataItem);
        var (inputPins, outputPins) = CreatePins(dataItem);
        acceptEventAction.input.AddRange(inputPins);
        acceptEventAction.output.AddRange(outputPins);
        //触发器
        if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(dataItem.Id,
                out var dataItems))
        {
            var triggerDataItem = dataItems.ToList().Find(o =>
                o.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Trigger")));
            if (triggerDataItem != null) acceptEventAction.addTrigger(CreateTrigger(triggerDataItem));
        }

        return acceptEventAction;
    }

    /// <summary>
    /// Builds a structured node from its children: pins become structured inputs and outputs, other
    /// children go through CreateActivityNode. The local node list holds the inner nodes plus the
    /// pins of inner CallBehaviorActions and serves as the lookup for edge ends; the structured
    /// node's own pins are not in it, so edges ending on them do not resolve and are dropped.
    /// </summary>
    private StructuredActivityNode CreateStructuredActivityNode(DataItem dataItem)
    {
        var structuredActivityNode = new StructuredActivityNode();
        SetBaseAttribute(structuredActivityNode, dataItem);

        var node = new ActivityNodeList();
        if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(dataItem.Id,
                out var datItems))
            foreach (var childDataItem in datItems)
                if (childDataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("InputPin")))
                {
                    var inputPin = new InputPin();
                    SetBaseAttribute(inputPin, childDataItem);
                    SetPinMultiplicity(childDataItem, inputPin);
                    structuredActivityNode.addStructuredNodeInput(inputPin);
                }
                else if (childDataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("OutputPin")))
                {
                    var outputPin = new OutputPin();
                    SetBaseAttribute(outputPin, childDataItem);
                    SetPinMultiplicity(childDataItem, outputPin);
                    structuredActivityNode.addStructuredNodeOutput(outputPin);
                }
                else
                {
                    var child = CreateActivityNode(childDataItem);
                    if (child != null)
                    {
                        structuredActivityNode.node.addValue(child);
                        node.addValue(child);
                        //调用可能有引脚 ， 要把引脚加到node去
                        if (child is CallBehaviorAction callBehaviorAction)
                        {
                            if (callBehaviorAction.output?.Count > 0) node.AddRange(callBehaviorAction.output);
                            if (callBehaviorAction.input?.Count > 0) node.AddRange(callBehaviorAction.input);
                        }
                    }
                }

        List<DataItem> edgeDataItems = default;
        if (SingleApp.Instance().CurrentWork.TryGetAllDataItemsByOwner(
                dataItem.Id, out edgeDataItems))
            foreach (var edgeDataItem in edgeDataItems)
            {
                // Edges owned directly by the structured node are skipped; only edges with another
                // owner in the returned set become flows here.
                if (edgeDataItem.OwnerId == dataItem.Id) continue;
                if (edgeDataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ObjectFlow")))
                {
                    var objectFlow = CreateObjectFlow(edgeDataItem, node);
                    if (objectFlow.target == null || objectFlow.source == null) continue;
                    structuredActivityNode.edge.addValue(objectFlow);
                }
                else if (edgeDataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ControlFlow")))
                {
                    var controlFlow = CreateControlFlow(edgeDataItem, node);
                    if (controlFlow.target == null || controlFlow.source == null) continue;
                    structuredActivityNode.edge.addValue(controlFlow);
                }
            }

        return structuredActivityNode;
    }

    /// <summary>
    /// The parameter is found through the item's outgoing "ref" associations, taking the first one
    /// whose schema derives from Parameter; a new Parameter object is built from it. Without the
    /// data access service the node is returned without a parameter.
    /// </summary>
    private ActivityParameterNode CreateActivityParameterNode(DataItem dataItem)
    {
        var activityParameterNode = new ActivityParameterNode();

        SetBaseAttribute(activityParameterNode, dataItem);

        if (!DataAccessService.GetProxy().GetService<IDataItemAccess>(out var server)) return activityParameterNode;
        var dataItems = server.GetAssociatedDataItemBySource(dataItem.Id, "ref", "");
        foreach (var childDataItem in dataItems)
            if (childDataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Parameter")))
            {
                activityParameterNode.setParameter(CreateParameter(childDataItem));
                break;
            }

        return activityParameterNode;
    }


    /// <summary>
    /// Comments carry only their id and body; name and visibility are not set since
    /// SetBaseAttribute is not used.
    /// </summary>
    private Comment CreateComment(DataItem dataItem)
    {
        var comment = new Comment();
        comment.setXmiId(dataItem.Id);

        if (dataItem.TryGetDataProperty("body", out var body))
            comment.setBody(body.Value);

        return comment;
    }

    /// <summary>
    /// Direction maps in, out and inout; any other value, including "return" or an empty string,
    /// becomes return, and a missing property leaves the default. The type is a DataType holding
    /// only the name taken from the type item's Value, so the XML writes parameter types by name
    /// rather than by id.
    /// </summary>
    private Parameter CreateParameter(DataItem dataItem)
    {
        var parameter = new Parameter();

        SetBaseAttribute(parameter, dataItem);

        if (dataItem.TryGetDataProperty("direction", out var direction))
        {
            if (direction.Value == "in")
                parameter.direction = ParameterDirectionKind.in_;
            else if (direction.Value == "out")
                parameter.direction = ParameterDirectionKind.out_;
            else if (direction.Value == "inout")
                parameter.direction = ParameterDirectionKind.inout;
            else
                parameter.direction = ParameterDirectionKind.return_;
        }

        if (dataItem.TryGetDataProperty("type", out var type))
        {
            if (SingleApp.Instance().CurrentWork.TryGetDataItem(type.Value, out var typeDataItem))
                parameter.type = new DataType { name = typeDataItem.Value };
        }
        else
        {
            SimoxController.Instance().ConsoleService?.WriteLine(new LogMessageEntity
            {
                Constraint = LogMessageEntity.ConstraintType.nullable,
                IsNullableCheck = true, LogResultType = MsgType.Warn, DataItem = dataItem,
                ElementName = "类型"
            });
        }

        SetParameterMultiplicity(dataItem, parameter);

        return parameter;
    }

    /// <summary>
    /// The default value is parsed with the type item's Value as the literal kind, e.g. type
    /// "Integer" and text "3" give LiteralInteger 3. The property's type is a placeholder Class_
    /// holding only the referenced id, which is all GenerateXElementByProperty writes. If the type
    /// id does not resolve, the placeholder is still set but no default value is made; aggregation
    /// values other than composite and shared map to none.
    /// </summary>
    private Property CreateProperty(DataItem dataItem)
    {
        var property = new Property();

        SetBaseAttribute(property, dataItem);

        var defaultValue = string.Empty;
        string defValue = default;
        ValueCategory category = default;
        if (dataItem.TryGetDisplayValueOfValueSpecification("defaultValue", out defValue, out category))
        {
            defaultValue = defValue;
        }

        if (dataItem.TryGetDataProperty("type", out var type))
        {
            if (SingleApp.Instance().CurrentWork.TryGetDataItem(type.Value, out var typeDataItem))
            {
                property.defaultValue = CreateLiteralType(typeDataItem.Value, defaultValue);
            }

            var umlType = new Class_();
            umlType.setXmiId(type.Value);
            property.setType(umlType);
        }
        else
        {
            SimoxController.Instance().ConsoleService?.WriteLine(new LogMessageEntity
            {
                Constraint = LogMessageEntity.ConstraintType.nullable,
                DataItem = dataItem, ElementName = "类型", CurrentValueOrError = "为空"
            });
        }

        if (dataItem.TryGetDataProperty("aggregation", out var aggregation))
            switch (aggregation.Value)
            {
                case "composite":
                    property.setAggregation(AggregationKind.composite);
                    break;
                case "shared":
                    property.setAggregation(AggregationKind.shared);
                    break;
                default:
                    property.setAggregation(AggregationKind.none);
                    break;
            }


        SetPropertyMultiplicity(dataItem, property);

        return property;
    }

    /// <summary>
    /// Picks a literal kind by type name after upper-casing only its first letter, so "integer" and
    /// "int" match while "INTEGER" matches nothing and returns null. Unparseable numbers and
    /// booleans fall back to 0 and false, e.g. ("int", "abc") gives LiteralInteger 0.
    /// OpaqueExpression guesses the kind from the text, and every literal created here gets a
    /// random GUID id.
    /// </summary>
    private ValueSpecification CreateLiteralType(string type, string value)
    {
        ValueSpecification valueSpecification = null;
        switch (ToUpperInitial(type))
        {
            case "Integer":
            case "Int":
            case "LiteralInteger":
                if (int.TryParse(value, out var intValue))
                    valueSpecification = new LiteralInteger { value = intValue };
                else
                    valueSpecification = new LiteralInteger { value = 0 };
                break;
            case "Boolean":
            case "LiteralBoolean":
                if (bool.TryParse(value, out var boolValue))
                    valueSpecification = new LiteralBoolean { value = boolValue };
                else
                    valueSpecification = new LiteralBoolean { value = false };
                break;
            case "Real":
            case "LiteralReal":
                if (double.TryParse(value, out var doubleValue))
                    valueSpecification = new LiteralReal { value = doubleValue };
                else
                    valueSpecification = new LiteralReal { value = 0 };
                break;
            case "String":
            case "LiteralString":
                valueSpecification = new LiteralString { value = value };
                break;
            case "Void":
            case "LiteralNull":
                valueSpecification = new LiteralNull();
                break;
            case "Enum":
            case "Enumeration":
            case "EnumerationLiteral":
                // Enumeration kinds leave valueSpecification null, so callers skip setting a
                // value.
                break;
            case "OpaqueExpression":
                valueSpecification = GetValueType(value);
                break;
        }

        if (valueSpecification != null) valueSpecification.setXmiId(Guid.NewGuid().ToString());

        return valueSpecification;
    }

    /// <summary>
    /// Tries integer, then real, then boolean, falling back to a string: "7" becomes LiteralInteger
    /// 7 rather than a real, "true" becomes LiteralBoolean and "abc" a LiteralString. The real
    /// parse follows the current culture's number format.
    /// </summary>
    private ValueSpecification GetValueType(string value)
    {
        ValueSpecification valueSpecification = new LiteralString { value = value };
        if (int.TryParse(value, out var intValue))
        {
            valueSpecification = new LiteralInteger { value = intValue };
        }
        else
        {
            if (double.TryParse(value, out var doubleValue))
            {
                valueSpecification = new LiteralReal { value = doubleValue };
            }
            else
            {
                if (bool.TryParse(value, out var boolValue))
                {
                    valueSpecification = new LiteralBoolean { value = boolValue };
                }
            }
        }

        return valueSpecification;
    }

    /// <summary>
    /// Upper-cases only the first character with the current culture and leaves the rest, e.g.
    /// "boolean" becomes "Boolean"; null or empty input is returned unchanged.
    /// </summary>
    public string ToUpperInitial(string s)
    {
        if (string.IsNullOrEmpty(s)) return s;
        return s.Substring(0, 1).ToUpper() + s.Substring(1);
    }

    /// <summary>
    /// Reached only through CreateEvent; the operation is built by CreateOperation, which registers
    /// it in _model.ownedMember. Unlike signal, time and change events, the call event itself is
    /// not added to the package.
    /// </summary>
    private CallEvent CreateCallEvent(DataItem dataItem)
    {
        var callEvent = new CallEvent();

        SetBaseAttribute(callEvent, dataItem);

        if (dataItem.TryGetDataProperty("operation", out var operation))
        {
            if (SingleApp.Instance().CurrentWork.TryGetDataItem(operation.Value, out var operationDataItem))
                callEvent.operation = CreateOperation(operationDataItem);
        }
        else
        {
            SimoxController.Instance().ConsoleService?.WriteLine(new LogMessageEntity
            {
                Constraint = LogMessageEntity.ConstraintType.nullable,
                DataItem = dataItem, ElementName = "操作", LogResultType = MsgType.Warn, CurrentValueOrError = "空"
            });
        }

        return callEvent;
    }

    /// <summary>
    /// The port is copied as the raw value. The event comes from the trigger's outgoing "ref"
    /// associations, tried in order, and the first one CreateEvent maps wins; if none match,
    /// eventModel ends up null and the XML trigger has no event attribute.
    /// </summary>
    private Trigger CreateTrigger(DataItem dataItem)
    {
        var trigger = new Trigger();

        SetBaseAttribute(trigger, dataItem);

        if (dataItem.TryGetDataProperty("port", out var port))
            trigger.setPort(port.Value);

        if (!DataAccessService.GetProxy().GetService<IDataItemAccess>(out var server)) return trigger;
        var eventInstances = server.GetAssociatedDataItemBySource(dataItem.Id, "ref", "");
        foreach (var eventInstance in eventInstances)
        {
            trigger.eventModel = CreateEvent(eventInstance);
            if (trigger.eventModel == null) continue;
            break;
        }

        return trigger;
    }

    /// <summary>
    /// Checks call, signal, time and change event schemas in that order and returns null for
    /// anything else; the signal, time and change builders also package the event at model level.
    /// </summary>
    private Event CreateEvent(DataItem dataItem)
    {
        if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("CallEvent")))
            return CreateCallEvent(dataItem);

        if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("SignalEvent")))
            return CreateSignalEvent(dataItem);

        if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("TimeEvent")))
            return CreateTimeEvent(dataItem);

        if (dataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("ChangeEvent")))
            return CreateChangeEvent(dataItem);

        return null;
    }

    /// <summary>
    /// Builds the edge-end lookup for an activity: top-level nodes, the input and output pins of
    /// top-level actions, and the inner nodes of structured nodes; pins of actions inside
    /// structured nodes are not added.
    /// </summary>
    private ActivityNodeList GetAllActivityNode(Activity activity)
    {
        var allNode = new ActivityNodeList();
        allNode.AddRange(activity.node);
        foreach (var activityNode in activity.node)
        {
            var node = activityNode as AdAction;
            if (node != null)
            {
                allNode.AddRange(node.input);
                allNode.AddRange(node.output);
            }
        }

        foreach (var structuredActivityNode in activity.structuredNode)
            if (structuredActivityNode is { } node)
                allNode.AddRange(node.node);

        return allNode;
    }

    /// <summary>
    /// Uses the "when" display value when available, otherwise the raw property value unless it
    /// parses as a Guid. An empty result is logged but still stored as an empty LiteralString, and
    /// both the expression and the literal get random ids.
    /// </summary>
    private TimeExpression CreateTimeExpression(DataItem dataItem)
    {
        var timeExpression = new TimeExpression();
        timeExpression.setXmiId(Guid.NewGuid().ToString());
        var expr = string.Empty;
        string time = default;
        ValueCategory category = default;
        if (dataItem.TryGetDisplayValueOfValueSpecification("when", out time, out category))
        {
            expr = time;
        }
        else
        {
            if (dataItem.TryGetDataProperty("when", out var when))
            {
                if (!when.Value.IsGuid()) expr = when.Value;
            }
        }

        if (string.IsNullOrWhiteSpace(expr))
        {
            SimoxController.Instance().ConsoleService?.WriteLine(new LogMessageEntity
            {
                Constraint = LogMessageEntity.ConstraintType.nullable,
                DataItem = dataItem, ElementName = "时间", LogResultType = MsgType.Warn, CurrentValueOrError = "空"
            });
        }

        timeExpression.expr = new LiteralString { value = expr };
        timeExpression.expr.setXmiId(Guid.NewGuid().ToString());
        return timeExpression;
    }

    /// <summary>
    /// Keeps the item's id and the ';'-separated constrainedElement ids as given, so "a;b" gives
    /// two ids and an empty value one empty id. The specification item becomes a DurationInterval
    /// whose max and min are the display strings, each defaulting to "0s" when empty.
    /// </summary>
    private DurationConstraint CreateDurationConstraint(DataItem dataItem)
    {
        var durationConstraint = new DurationConstraint();
        durationConstraint.setXmiId(dataItem.Id);

        if (dataItem.TryGetDataProperty("constrainedElement", out var items))
        {
            var ids = items.Value.Split(';');
            foreach (var id in ids)
            {
                durationConstraint.constrainedElement.Add(id);
            }
        }


        if (dataItem.TryGetDataProperty("specification", out var spec))
        {
            if (SingleApp.Instance().CurrentWork.TryGetDataItem(spec.Value, out var specItem))
            {
                var durationInterval = new DurationInterval();
                durationInterval.setXmiId(specItem.Id);
                string max = default;
                string min = default;
                ValueCategory category = default;
                specItem.TryGetDisplayValueOfValueSpecification("max", out max, out category);
                specItem.TryGetDisplayValueOfValueSpecification("min", out min, out category);
                durationInterval.max = !string.IsNullOrEmpty(max) ? max : "0s";
                durationInterval.min = !string.IsNullOrEmpty(min) ? min : "0s";

                durationConstraint.setSpecification(durationInterval);
            }
        }

        return durationConstraint;
    }

    /// <summary>
    /// Creates an association with a random id whose single member end is the given property; it is
    /// not registered in the model here.
    /// </summary>
    private Association CreateAssociation(Property sourceProperty)
    {
        var association = new Association();

        var assocId = Guid.NewGuid().ToString();
        association.setXmiId(assocId);

        association.addMemberEnd(sourceProperty);

        return association;
    }

    /// <summary>
    /// Collects the item's direct InputPin and OutputPin children in child order, each with its
    /// multiplicity; other children are ignored, and an item without children yields two empty
    /// lists.
    /// </summary>
    private (List<InputPin> inputPins, List<OutputPin> outputPins) CreatePins(DataItem dataItem)
    {
        var inputPins = new List<InputPin>();
        var outputPins = new List<OutputPin>();
        if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(dataItem.Id, out var childDataItems))
            foreach (var childDataItem in childDataItems)
                if (childDataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("InputPin")))
                {
                    var activityArgument = new InputPin();
                    SetBaseAttribute(activityArgument, childDataItem);
                    SetPinMultiplicity(childDataItem, activityArgument);
                    inputPins.Add(activityArgument);
                }
                else if (childDataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("OutputPin")))
                {
                    var activityResult = new OutputPin();
                    SetBaseAttribute(activityResult, childDataItem);
                    SetPinMultiplicity(childDataItem, activityResult);
                    outputPins.Add(activityResult);
                }


        return (inputPins, outputPins);
    }

    /// <summary>
    /// Elements built through this take their XMI id from the item's Id and their name from its
    /// Value; cross-references between elements depend on these ids matching. Visibility is private
    /// when the property is missing or holds anything other than public, protected or package.
    /// </summary>
    private void SetBaseAttribute(NamedElement element, DataItem dataItem)
    {
        element.setXmiId(dataItem.Id);
        element.setName(dataItem.Value);
        if (dataItem.TryGetDataProperty("visibility", out var visibility))
        {
            switch (visibility.Value)
            {
                case "public":
                    element.setVisibility(VisibilityKind.public_);
                    break;
                case "protected":
                    element.setVisibility(VisibilityKind.protected_);
                    break;
                case "package":
                    element.setVisibility(VisibilityKind.package);
                    break;
                case "private":
                default:
                    element.setVisibility(VisibilityKind.private_);
                    break;
            }
        }
        else
        {
            element.setVisibility(VisibilityKind.private_);
        }
    }

    /// <summary>
    /// Sets bounds only when the matching property exists, then overwrites the literal's id with
    /// the referenced item's id. Lower falls back to 0 when the item is missing or its text is not
    /// an integer. Upper falls back to int.MaxValue for non-integer text such as "*", but to 0 when
    /// the referenced item is missing, unlike the property and parameter variants.
    /// </summary>
    private void SetPinMultiplicity<T>(DataItem dataItem, T property) where T : Pin
    {
        if (dataItem.TryGetDataProperty("lowerValue", out var lowerValue))
        {
            if (_currentService.TryGetDataItem(lowerValue.Value, out var lowerDataItem))
            {
                property.setLowerValue(
                    new LiteralInteger
                    {
                        value = int.TryParse(lowerDataItem.GetValueOfDefaultValue(), out var lower)
                            ? lower
                            : 0
                    });
            }
            else
            {
                property.setLowerValue(new LiteralInteger { value = 0 });
            }

            // Aligns the lower literal's id with the data item it came from, reading it back
            // through multiplicityElement where setLowerValue stored it.
            property.multiplicityElement.lowerValue.setXmiId(lowerValue.Value);
        }

        if (dataItem.TryGetDataProperty("upperValue", out var upperValue))
        {
            if (_currentService.TryGetDataItem(upperValue.Value, out var upperDataItem))
            {
                property.setUpperValue(
                    new LiteralUnlimitedNatural
                    {
                        value = int.TryParse(upperDataItem.GetValueOfDefaultValue(), out var upper)
                            ? new UnlimitedNatural(upper)
                            : new UnlimitedNatural(int.MaxValue)
                    });
            }
            else
            {
                property.setUpperValue(new LiteralUnlimitedNatural { value = new UnlimitedNatural(0) });
            }

            property.multiplicityElement.upperValue.setXmiId(upperValue.Value);
        }
    }

    /// <summary>
    /// Same rules as the pin variant, except that a missing upper item gives int.MaxValue instead
    /// of 0.
    /// </summary>
    private void SetPropertyMultiplicity<T>(DataItem dataItem, T property) where T : Property
    {
        if (dataItem.TryGetDataProperty("lowerValue", out var lowerValue))
        {
            if (_currentService.TryGetDataItem(lowerValue.Value, out var lowerDataItem))
            {
                property.setLowerValue(
                    new LiteralInteger
                    {
                        value = int.TryParse(lowerDataItem.GetValueOfDefaultValue(), out var lower)
                            ? lower
                            : 0
                    });
            }
            else
            {
                property.setLowerValue(new LiteralInteger { value = 0 });
            }

            property.multiplicityElement.lowerValue.setXmiId(lowerValue.Value);
        }

        if (dataItem.TryGetDataProperty("upperValue", out var upperValue))
        {
            if (_currentService.TryGetDataItem(upperValue.Value, out var upperDataItem))
            {
                property.setUpperValue(
                    new LiteralUnlimitedNatural
                    {
                        value = int.TryParse(upperDataItem.GetValueOfDefaultValue(), out var upper)
                            ? new UnlimitedNatural(upper)
                            : new UnlimitedNatural(int.MaxValue)
                    });
            }
            else
            {
                property.setUpperValue(new LiteralUnlimitedNatural { value = new UnlimitedNatural(int.MaxValue) });
            }

            property.multiplicityElement.upperValue.setXmiId(upperValue.Value);
        }
    }

    /// <summary>
    /// Parameter counterpart with the same fallbacks as SetPropertyMultiplicity: lower 0, upper
    /// int.MaxValue.
    /// </summary>
    private void SetParameterMultiplicity<T>(DataItem dataItem, T property) where T : Parameter
    {
        if (dataItem.TryGetDataProperty("lowerValue", out var lowerValue))
        {
            if (_currentService.TryGetDataItem(lowerValue.Value, out var lowerDataItem))
            {
                property.setLowerValue(
                    new LiteralInteger
                    {
                        value = int.TryParse(lowerDataItem.GetValueOfDefaultValue(), out var lower)
                            ? lower
                            : 0
                    });
            }
            else
            {
                property.setLowerValue(new LiteralInteger { value = 0 });
            }

            property.multiplicityElement.lowerValue.setXmiId(lowerValue.Value);
        }

        if (dataItem.TryGetDataProperty("upperValue", out var upperValue))
        {
            if (_currentService.TryGetDataItem(upperValue.Value, out var upperDataItem))
            {
                property.setUpperValue(
                    new LiteralUnlimitedNatural
                    {
                        value = int.TryParse(upperDataItem.GetValueOfDefaultValue(), out var upper)
                            ? new UnlimitedNatural(upper)
                            : new UnlimitedNatural(int.MaxValue)
                    });
            }
            else
            {
                property.setUpperValue(new LiteralUnlimitedNatural { value = new UnlimitedNatural(int.MaxValue) });
            }

            property.multiplicityElement.upperValue.setXmiId(upperValue.Value);
        }
    }

    /// <summary>
    /// The signal's attributes are its child items whose schema derives from Property, fetched
    /// through the data access service; without that service the signal has no attributes.
    /// </summary>
    private Signal CreateSignal(DataItem dataItem)
    {
        var signal = new Signal();
        SetBaseAttribute(signal, dataItem);
        if (DataAccessService.GetProxy().GetService<IDataItemAccess>(out var server))
        {
            var properties = server.GetChildDataItemsByGeneralSchemaId(dataItem.Id,
                CustomizationExtend.ToSchemaId("Property"), false);
            if (properties != null)
            {
                foreach (var property in properties) signal.addOwnedAttribute(CreateProperty(property));
            }
        }

        AddPackageElement(signal); //添加信号 ， 否则 信号找不到引用 ，就会报错

        return signal;
    }

    /// <summary>
    /// The signal is resolved through CreateSignal, so referencing it from an event also packages
    /// the signal at model level.
    /// </summary>
    private SignalEvent CreateSignalEvent(DataItem dataItem)
    {
        var signalEvent = new SignalEvent();
        SetBaseAttribute(signalEvent, dataItem);
        if (dataItem.TryGetDataProperty("signal", out var signalProperty))
        {
            if (SingleApp.Instance().CurrentWork.TryGetDataItem(signalProperty.Value, out var signalDataItem))
                signalEvent.setSignal(CreateSignal(signalDataItem));
        }
        else
        {
            SimoxController.Instance().ConsoleService?.WriteLine(new LogMessageEntity
            {
                Constraint = LogMessageEntity.ConstraintType.nullable,
                DataItem = dataItem, ElementName = "信号", LogResultType = MsgType.Warn, CurrentValueOrError = "空"
            });
        }

        AddPackageElement(signalEvent); //添加信号事件 ， 否则 信号事件找不到引用 ，就会报错

        return signalEvent;
    }

    /// <summary>
    /// isRelative becomes true only for "true" in any letter case; any other value sets false, and
    /// a missing property leaves the default. The when expression is built from the same item.
    /// </summary>
    private TimeEvent CreateTimeEvent(DataItem dataItem)
    {
        var timeEvent = new TimeEvent();
        SetBaseAttribute(timeEvent, dataItem);

        if (dataItem.TryGetDataProperty("isRelative", out var isRelative))
            if (string.Equals(isRelative.Value, "true", StringComparison.CurrentCultureIgnoreCase))
                timeEvent.isRelative = true;
            else
                timeEvent.isRelative = false;

        timeEvent.when = CreateTimeExpression(dataItem);

        AddPackageElement(timeEvent); //添加时间事件 ， 否则 时间事件找不到引用 就会报错

        return timeEvent;
    }

    /// <summary>
    /// The change expression comes from the display value and is wrapped as an OpaqueExpression
    /// with a random id; when missing it is logged and changeExpression stays null. The event is
    /// packaged so triggers can reference it.
    /// </summary>
    private ChangeEvent CreateChangeEvent(DataItem dataItem)
    {
        var changeEvent = new ChangeEvent();
        SetBaseAttribute(changeEvent, dataItem);

        string changeExpr = default;
        ValueCategory category = default;
        if (dataItem.TryGetDisplayValueOfValueSpecification("changeExpression", out changeExpr, out category))
            changeEvent.changeExpression = CreateOpaqueExpression(changeExpr);
        else
            SimoxController.Instance().ConsoleService?.WriteLine(new LogMessageEntity
            {
                Constraint = LogMessageEntity.ConstraintType.nullable,
                DataItem = dataItem, ElementName = "变更表达式", LogResultType = MsgType.Warn, CurrentValueOrError = "空"
            });

        AddPackageElement(changeEvent);

        return changeEvent;
    }
    /// <summary>
    /// Only id, name and visibility are carried over; states and regions are not converted. When
    /// the owning class is already a packaged element the machine is returned without being
    /// packaged; otherwise it is added at model level.
    /// </summary>
    private StateMachine CreateStateMachine(DataItem dataItem)
    {
        var stateMachine = new StateMachine();
        SetBaseAttribute(stateMachine, dataItem);
        

        var classItem = GetClassItem(dataItem);
        var findEle = _model.packagedElement.Find(c => c.getXmiId() == classItem?.Id);

        if (findEle != null) return stateMachine;
        AddPackageElement(stateMachine);

        return stateMachine;
    }

    /// <summary>
    /// Each call registers the behavior at model level, where the first registration per id wins,
    /// even when CreateClass also attaches it as an owned behavior. Body and language are stored
    /// raw; the {language:L}{B} wrapping is only applied when a packaged OpaqueBehavior is
    /// serialized.
    /// </summary>
    private OpaqueBehavior CreateOpaqueBehavior(DataItem dataItem)
    {
        var opaqueBehavior = new OpaqueBehavior();
        SetBaseAttribute(opaqueBehavior, dataItem);
        AddPackageElement(opaqueBehavior);

        if (dataItem.TryGetDataProperty("body", out var body))
            opaqueBehavior.addBody(body.Value);
        else
            SimoxController.Instance().ConsoleService?.WriteLine(new LogMessageEntity
            {
                Constraint = LogMessageEntity.ConstraintType.nullable,
                DataItem = dataItem, ElementName = "内容", LogResultType = MsgType.Warn, CurrentValueOrError = "空"
            });

        if (dataItem.TryGetDataProperty("language", out var language))
        {
            opaqueBehavior.addLanguage(language.Value);
        }

        return opaqueBehavior;
    }

    /// <summary>
    /// Builds the operation with its Parameter children and the behaviors listed in the
    /// ';'-separated method property, each resolved through a builder that packages it; a null
    /// value yields no methods and a missing property is logged. The operation joins
    /// _model.ownedMember once per id, but a new Operation object is returned on every call, so
    /// callers get equal ids on distinct objects.
    /// </summary>
    private Operation CreateOperation(DataItem dataItem)
    {
        var operation = new Operation();
        SetBaseAttribute(operation, dataItem);
        if (SingleApp.Instance().CurrentWork.TryGetChildDataItemsByOwner(dataItem.Id, out var childDataItems))
            foreach (var childDataItem in childDataItems.Where(item =>
                         item.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Parameter"))))
                operation.ownedParameter.addValue(CreateParameter(childDataItem));

        if (dataItem.TryGetDataProperty("method", out var methodProperty))
        {
            var methodFile = methodProperty.Value?.ToListBySplit(";");
            foreach (var file in methodFile ?? Array.Empty<string>())
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(file, out var methodDataItem))
                {
                    if (methodDataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("Activity")))
                    {
                        var activity = CreateActivityElement(methodDataItem);
                        operation.addMethod(activity);
                    }
                    else if (methodDataItem.SchemaId.IsGeneralizationFrom(CustomizationExtend.ToSchemaId("StateMachine")))
                    {
                        var activity = CreateStateMachine(methodDataItem);
                        operation.addMethod(activity);
                    }
                    else if (methodDataItem.SchemaId.IsGeneralizationFrom(
                                 CustomizationExtend.ToSchemaId("OpaqueBehavior")))
                    {
                        var operationBehavior = CreateOpaqueBehavior(methodDataItem);
                        operation.addMethod(operationBehavior);
                    }
                }
        }
        else
        {
            SimoxController.Instance().ConsoleService?.WriteLine(new LogMessageEntity
            {
                Constraint = LogMessageEntity.ConstraintType.nullable,
                DataItem = dataItem, ElementName = "操作", LogResultType = MsgType.Warn, CurrentValueOrError = "空"
            });
        }

        if (!_model.ownedMember.Exists(o => o.getXmiId() == dataItem.Id))
            _model.ownedMember.Add(operation);

        return operation;
    }

    /// <summary>
    /// Registers an element at model level unless one with the same XMI id is already there; the
    /// first registered object wins, and later objects with that id are not stored, so changes made
    /// to them do not reach the packaged one.
    /// </summary>
    private void AddPackageElement(PackageableElement packageableElement)
    {
        var packageEle = _model.packagedElement.Find(c => c.getXmiId() == packageableElement.getXmiId());
        if (packageEle == null)
        {
            _model.addPackagedElement(packageableElement);
        }
    }

    /// <summary>
    /// Writes a class as a packagedElement: the classifierBehavior id, empty when there is none,
    /// the common attributes, properties and operations from feature, then owned behaviors.
    /// Activities are written in full as ownedBehavior, state machines with the common attributes
    /// only, and opaque behaviors with their first body and first language as separate child
    /// elements.
    /// </summary>
    private XElement GenerateClass(Classifier @class)
    {
        var newClass = @class as BehavioredClassifier;
        var classNode = new XElement("packagedElement");
        var classifierBehavior = new XAttribute("classifierBehavior", "");
        classifierBehavior.Value = newClass?.classifierBehavior?.getXmiId() ?? string.Empty;
        classNode.Add(classifierBehavior);

        SetXmlAttribute(classNode, newClass);

        // Only Property and Operation features are written; other feature kinds fall through the
        // switch.
        if (newClass?.feature != null)
        {
            foreach (var feature in newClass.feature)
            {
                switch (feature)
                {
                    case Property property:
                    {
                        var xmlElementByProperty = GenerateXElementByProperty(property);
                        if (xmlElementByProperty != null)
                        {
                            classNode.Add(xmlElementByProperty);
                        }
                        break;
                    }
                    case Operation op:
                    {
                        var operationNode = new XElement("ownedOperation");
                        SetXmlAttribute(operationNode, op);
                        // Methods are written as idref references; the behaviors themselves are
                        // written where they are owned or packaged.
                        foreach (var method in op.method)
                        {
                            var bhNode = new XElement("method",
                                new XAttribute(_xmi + "idref", method.getXmiId())
                            );
                            operationNode.Add(bhNode);
                        }

                        foreach (var para in op.ownedParameter) operationNode.Add(GenerateXElementByParameter(para));

                        classNode.Add(operationNode);
                        break;
                    }
                }
            }
        }

        foreach (var ownedBehavior in newClass!.ownedBehavior)
        {
            if (ownedBehavior is Activity activity)
            {
                var activityNode = GenerateActivityNode(activity, "ownedBehavior");
                classNode.Add(activityNode);
            }
            else if (ownedBehavior is StateMachine stateMachine)
            {
                var activityNode = new XElement("ownedBehavior");
                SetXmlAttribute(activityNode, ownedBehavior);
                classNode.Add(activityNode);
            }
            else if (ownedBehavior is OpaqueBehavior opaqueBehavior)
            {
                var activityNode = new XElement("ownedBehavior");
                SetXmlAttribute(activityNode, ownedBehavior);
                classNode.Add(activityNode);
                if (opaqueBehavior.body.Count > 0)
                {
                    var body = new XElement("body") { Value = opaqueBehavior.body.GetValue(0) };
                    activityNode.Add(body);
                }

                if (opaqueBehavior.language.Count > 0)
                {
                    var language = new XElement("language") { Value = opaqueBehavior.language.GetValue(0) };
                    activityNode.Add(language);
                }
            }
        }

        return classNode;
    }

    /// <summary>
    /// Writes an activity under the given element name, packagedElement at model level or
    /// ownedBehavior inside a class. Children come in a fixed order: comments, operations with
    /// parameters and method references, parameters, attributes, edges, nodes with their own
    /// children, then duration constraints as ownedRule.
    /// </summary>
    private XElement GenerateActivityNode(Activity activity, string nodeName)
    {
        var activityNode = new XElement(nodeName);
        SetXmlAttribute(activityNode, activity);
        foreach (var comment in activity.ownedComment)
        {
            var commentNode = new XElement("ownedComment");
            // Comment elements are typed from their runtime type name and carry the body as an
            // attribute.
            commentNode.SetAttributeValue(_xmi + "type", "uml:" + comment.GetType().Name);
            commentNode.SetAttributeValue(_xmi + "id", comment.getXmiId());
            commentNode.SetAttributeValue("body", comment.body);
            activityNode.Add(commentNode);
        }

        foreach (var operation in activity.ownedOperation)
        {
            var operationNode = new XElement("ownedOperation");
            SetXmlAttribute(operationNode, operation);
            foreach (var para in operation.ownedParameter)
            {
                var paraNode = GenerateXElementByParameter(para);
                operationNode.Add(paraNode);
            }

            foreach (var method in operation.method)
            {
                var bhNode = new XElement("method");
                bhNode.SetAttributeValue(_xmi + "idref", method.getXmiId());
                operationNode.Add(bhNode);
            }

            activityNode.Add(operationNode);
        }

        foreach (var para in activity.ownedParameter)
        {
            var paraNode = GenerateXElementByParameter(para);
            activityNode.Add(paraNode);
        }

        foreach (var ownedAttr in activity.ownedAttribute) activityNode.Add(GenerateXElementByProperty(ownedAttr));

        foreach (var edge in activity.edge)
        {
            var flowNode = new XElement("edge");
            FillEdgeAttribute(flowNode, edge);
            activityNode.Add(flowNode);
        }

        foreach (var node in activity.node)
        {
            var subNode = new XElement("node");
            SetXmlAttribute(subNode, node);
            GenerateSubXElementsFor(subNode, node);
            activityNode.Add(subNode);
        }

        foreach (var child in activity.member)
        {
            if (child is DurationConstraint durationConstraint)
            {
                var node = GenerateXmlElementByDurationConstraint(durationConstraint);
                activityNode.Add(node);
            }
        }

        return activityNode;
    }

    /// <summary>
    /// Writes only the common attributes; callers add kind-specific content afterwards.
    /// </summary>
    private XElement GeneratePackageElementNode(PackageableElement element)
    {
        var packageNode = new XElement("packagedElement");
        SetXmlAttribute(packageNode, element);
        return packageNode;
    }

    /// <summary>
    /// Adds the children and reference attributes of an activity node chosen by its runtime type;
    /// initial, final, fork, join, merge, data store and central buffer nodes have no case and keep
    /// only the common attributes. Pins are written by role: result for outputs, argument for
    /// inputs, or object for actions whose inputs supply the target object.
    /// </summary>
    private void GenerateSubXElementsFor(XElement parent, ActivityNode activityNode)
    {
        switch (activityNode)
        {
            case CallBehaviorAction callBehaviorAction:
            {
                // References such as behavior, operation, classifier and signal are written as
                // plain id attributes, so the referenced element must be written elsewhere in the
                // document under that id.
                if (callBehaviorAction.behavior != null)
                    parent.SetAttributeValue("behavior", callBehaviorAction.behavior.getXmiId());
                foreach (var output in callBehaviorAction.result)
                {
                    var xElement = new XElement("result");
                    SetXmlAttribute(xElement, output);
                    parent.Add(xElement);
                }

                foreach (var input in callBehaviorAction.argument)
                {
                    var xElement = new XElement("argument");
                    SetXmlAttribute(xElement, input);
                    parent.Add(xElement);
                }

                break;
            }
            case ValueSpecificationAction valueSpecificationAction:
            {
                //值
                if (valueSpecificationAction.value != null)
                {
                    var value = new XElement("value");
                    SetXmlAttribute(value, valueSpecificationAction.value);
                    // The literal is flattened into a value attribute through GetValueOfValueSpec.
                    value.SetAttributeValue("value",
                        GetValueOfValueSpec(valueSpecificationAction.value));
                    parent.Add(value);
                }

                if (valueSpecificationAction.result != null)
                {
                    var result = new XElement("result");
                    SetXmlAttribute(result, valueSpecificationAction.result);
                    parent.Add(result);
                }

                foreach (var output in valueSpecificationAction.output)
                {
                    var xElement = new XElement("result");
                    SetXmlAttribute(xElement, output);
                    parent.Add(xElement);
                }

                foreach (var input in valueSpecificationAction.input)
                {
                    var xElement = new XElement("argument");
                    SetXmlAttribute(xElement, input);
                    parent.Add(xElement);
                }

                break;
            }
            case ReadSelfAction readSelf:
            {
                foreach (var output in readSelf.output)
                {
                    var xElement = new XElement("result");
                    SetXmlAttribute(xElement, output);
                    parent.Add(xElement);
                }

                foreach (var input in readSelf.input)
                {
                    var xElement = new XElement("object");
                    SetXmlAttribute(xElement, input);
                    parent.Add(xElement);
                }


                break;
            }
            case ReadStructuralFeatureAction readStructuralFeatureAction:
            {
                //特性
                if (readStructuralFeatureAction.structuralFeature != null)
                {
                    var structural = new XElement("structuralFeature");
                    SetXmlAttribute(structural, readStructuralFeatureAction.structuralFeature);
                    parent.Add(structural);
                }

                foreach (var output in readStructuralFeatureAction.output)
                {
                    var xElement = new XElement("result");
                    SetXmlAttribute(xElement, output);
                    parent.Add(xElement);
                }

                foreach (var input in readStructuralFeatureAction.input)
                {
                    var xElement = new XElement("object");
                    SetXmlAttribute(xElement, input);
                    parent.Add(xElement);
                }

                break;
            }
            case CallOperationAction callOperationAction:
            {
                if (callOperationAction.operation != null)
                    parent.SetAttributeValue("operation", callOperationAction.operation.getXmiId());
                foreach (var output in callOperationAction.result)
                {
                    var xElement = new XElement("result");
                    SetXmlAttribute(xElement, output);
                    parent.Add(xElement);
                }

                foreach (var input in callOperationAction.argument)
                {
                    var xElement = new XElement("argument");
                    SetXmlAttribute(xElement, input);
                    parent.Add(xElement);
                }

                if (callOperationAction.target != null)
                {
                    var element = new XElement("target");
                    SetXmlAttribute(element, callOperationAction.target);
                    parent.Add(element);
                }

                break;
            }
            case CreateObjectAction createObjectAction:
            {
                if (createObjectAction.classifier != null)
                    parent.SetAttributeValue("classifier", createObjectAction.classifier.getXmiId());
                foreach (var output in createObjectAction.output)
                {
                    var xElement = new XElement("result");
                    SetXmlAttribute(xElement, output);
                    parent.Add(xElement);
                }

                foreach (var input in createObjectAction.input)
                {
                    var xElement = new XElement("object");
                    SetXmlAttribute(xElement, input);
                    parent.Add(xElement);
                }

                break;
            }
            case StartObjectBehaviorAction startObjectBehaviorAction:
            {
                foreach (var output in startObjectBehaviorAction.output)
                {
                    var xElement = new XElement("result");
                    SetXmlAttribute(xElement, output);
                    parent.Add(xElement);
                }

                foreach (var input in startObjectBehaviorAction.input)
                {
                    var xElement = new XElement("object");
                    SetXmlAttribute(xElement, input);
                    parent.Add(xElement);
                }

                break;
            }
            case AddStructuralFeatureValueAction addStructuralFeatureValueAction:
            {
                // isReplaceAll is written explicitly as lowercase "true" or "false".
                parent.SetAttributeValue("isReplaceAll",
                    addStructuralFeatureValueAction.isReplaceAll ? "true" : "false");
                if (addStructuralFeatureValueAction.structuralFeature != null)
                {
                    var structural = new XElement("structuralFeature");
                    SetXmlAttribute(structural, addStructuralFeatureValueAction.structuralFeature);
                    parent.Add(structural);
                }

                if (addStructuralFeatureValueAction.insertAt != null)
                {
                    var structural = new XElement("insertAt");
                    SetXmlAttribute(structural, addStructuralFeatureValueAction.insertAt);
                    parent.Add(structural);
                }

                if (addStructuralFeatureValueAction.result != null)
                {
                    var structural = new XElement("result");
                    SetXmlAttribute(structural, addStructuralFeatureValueAction.result);
                    parent.Add(structural);
                }

                if (addStructuralFeatureValueAction.@object != null)
                {
                    var structural = new XElement("object");
                    SetXmlAttribute(structural, addStructuralFeatureValueAction.@object);
                    parent.Add(structural);
                }

                if (addStructuralFeatureValueAction.value != null)
                {
                    var structural = new XElement("value");
                    SetXmlAttribute(structural, addStructuralFeatureValueAction.value);
                    parent.Add(structural);
                }

                break;
            }
            case OpaqueAction opaqueAction:
            {
                // Only the first body entry is written, already in the {language:L}{B} form built
                // by CreateOpaqueAction.
                if (opaqueAction.body.Count > 0 && !string.IsNullOrEmpty(opaqueAction.body[0]))
                {
                    var body = new XElement("body");
                    body.Value = opaqueAction.body[0];
                    parent.Add(body);
                }

                foreach (var output in opaqueAction.output)
                {
                    var xElement = new XElement("result");
                    SetXmlAttribute(xElement, output);
                    parent.Add(xElement);
                }

                foreach (var input in opaqueAction.input)
                {
                    var xElement = new XElement("argument");
                    SetXmlAttribute(xElement, input);
                    parent.Add(xElement);
                }

                break;
            }
            case SendSignalAction sendSignalAction:
            {
                if (sendSignalAction.signal != null)
                    parent.SetAttributeValue("signal", sendSignalAction.signal.getXmiId());
                // onPort holds the raw stored port value and is written as is.
                if (sendSignalAction.onPort != null)
                    parent.SetAttributeValue("onPort", sendSignalAction.onPort);
                foreach (var input in sendSignalAction.argument)
                {
                    var xElement = new XElement("argument");
                    SetXmlAttribute(xElement, input);
                    parent.Add(xElement);
                }

                break;
            }
            case AcceptEventAction acceptEventAction:
            {
                foreach (var input in acceptEventAction.input)
                {
                    var xElement = new XElement("argument");
                    SetXmlAttribute(xElement, input);
                    parent.Add(xElement);
                }

                foreach (var output in acceptEventAction.output)
                {
                    var xElement = new XElement("result");
                    SetXmlAttribute(xElement, output);
                    parent.Add(xElement);
                }

                foreach (var trigger in acceptEventAction.trigger)
                {
                    var xElement = new XElement("trigger");
                    SetXmlAttribute(xElement, trigger);
                    // Triggers reference their event by id; CreateXDocument writes the event
                    // itself at model level for signal, time and change events.
                    if (trigger.eventModel != null)
                        xElement.SetAttributeValue("event", trigger.eventModel.getXmiId());
                    if (!string.IsNullOrEmpty(trigger.port))
                        xElement.SetAttributeValue("port", trigger.port);
                    parent.Add(xElement);
                }

                break;
            }
            case ActivityParameterNode activityParameterNode:
            {
                if (activityParameterNode.parameter != null)
                    parent.SetAttributeValue("parameter", activityParameterNode.parameter.getXmiId());
                break;
            }
            case DecisionNode decisionNode:
            {
                if (decisionNode.decisionInputFlow != null)
                    parent.SetAttributeValue("decisionInputFlow", decisionNode.decisionInputFlow.getXmiId());
                break;
            }
            // Each inner node recurses into this method, so nested structured nodes are written to
            // any depth.
            case StructuredActivityNode structuredActivityNode:
            {
                foreach (var structuredNodeInput in structuredActivityNode.structuredNodeInput)
                {
                    var xElement = new XElement("structuredNodeInput");
                    SetXmlAttribute(xElement, structuredNodeInput);
                    parent.Add(xElement);
                }

                foreach (var structuredNodeOutput in structuredActivityNode.structuredNodeOutput)
                {
                    var xElement = new XElement("structuredNodeOutput");
                    SetXmlAttribute(xElement, structuredNodeOutput);
                    parent.Add(xElement);
                }

                //弧线
                foreach (var edge in structuredActivityNode.edge)
                {
                    var xElement = new XElement("edge");
                    FillEdgeAttribute(xElement, edge);
                    parent.Add(xElement);
                }

                foreach (var node in structuredActivityNode.node)
                {
                    var xElement = new XElement("node");
                    SetXmlAttribute(xElement, node);
                    GenerateSubXElementsFor(xElement, node);
                    parent.Add(xElement);
                }


                break;
            }
        }
    }

    /// <summary>
    /// Writes lowerValue and upperValue children for pins, structural features and parameters.
    /// Nothing is written when either bound is missing, and 1..1, UML's default multiplicity, is
    /// omitted; bounds 0 and int.MaxValue write both elements.
    /// </summary>
    private void AddMultiplicityElement(NamedElement node, XElement parentElement)
    {
        ValueSpecification lowerValue = null;
        ValueSpecification upperValue = null;

        switch (node)
        {
            case Pin pin:
                lowerValue = pin.multiplicityElement.lowerValue;
                upperValue = pin.multiplicityElement.upperValue;
                break;
            case StructuralFeature feature:
                lowerValue = feature.multiplicityElement.lowerValue;
                upperValue = feature.multiplicityElement.upperValue;
                break;
            case Parameter parameter:
                lowerValue = parameter.multiplicityElement.lowerValue;
                upperValue = parameter.multiplicityElement.upperValue;
                break;
        }

        // The casts expect the literal kinds the Set...Multiplicity methods create: LiteralInteger
        // for lower and LiteralUnlimitedNatural for upper.
        var lower = (LiteralInteger)lowerValue;
        var upper = (LiteralUnlimitedNatural)upperValue;
        if (lower == null || upper == null) return;
        if (lower.value == 1 && upper.value.naturalValue == 1) return;
        var lowerValueNode = new XElement("lowerValue");
        lowerValueNode.SetAttributeValue(_xmi + "type", "uml:" + lowerValue!.GetType().Name);
        lowerValueNode.SetAttributeValue(_xmi + "id", lowerValue.getXmiId());
        lowerValueNode.SetAttributeValue("value", lower.value);
        var upperValueNode = new XElement("upperValue");
        upperValueNode.SetAttributeValue(_xmi + "type", "uml:" + upperValue!.GetType().Name);
        upperValueNode.SetAttributeValue(_xmi + "id", upperValue.getXmiId());
        upperValueNode.SetAttributeValue("value", upper.value.naturalValue);
        parentElement.Add(lowerValueNode);
        parentElement.Add(upperValueNode);
    }

    /// <summary>
    /// Adds the kind-specific content of packaged time, change and signal events, signals and
    /// opaque behaviors; other packaged elements get nothing here.
    /// </summary>
    private void GenerateSubXElementsFor(XElement parent, PackageableElement element)
    {
        if (element is TimeEvent timeEvent)
        {
            // bool.ToString gives "True" or "False", so ToLower yields "true" or "false".
            parent.SetAttributeValue("isRelative", timeEvent.isRelative.ToString().ToLower());
            if (timeEvent.when != null)
            {
                var timeNode = new XElement("when");
                SetXmlAttribute(timeNode, timeEvent.when);
                if (timeEvent.when.expr != null)
                {
                    var opaqueNode = new XElement("expr");
                    SetXmlAttribute(opaqueNode, timeEvent.when.expr);
                    opaqueNode.SetAttributeValue("value", timeEvent.when.expr.value);
                    timeNode.Add(opaqueNode);
                }

                parent.Add(timeNode);
            }
        }
        else if (element is ChangeEvent changeEvent)
        {
            if (changeEvent.changeExpression != null)
            {
                var opaqueNode = new XElement("changeExpression");
                SetXmlAttribute(opaqueNode, changeEvent.changeExpression);
                if (changeEvent.changeExpression is OpaqueExpression opaqueExpression)
                    if (opaqueExpression.body.Count > 0)
                    {
                        var language = new XElement("body");
                        language.Value = opaqueExpression.body[0];
                        opaqueNode.Add(language);
                    }

                parent.Add(opaqueNode);
            }
        }
        else if (element is SignalEvent signalEvent)
        {
            if (signalEvent.signal != null)
                parent.SetAttributeValue("signal", signalEvent.signal.getXmiId());
        }
        else if (element is Signal signal)
        {
            // Null attributes are skipped; each remaining attribute is written with its default
            // value flattened into a value attribute.
            foreach (var attribute in signal.ownedAttribute)
            {
                if (attribute == null) continue;
                var attributeNode = new XElement("ownedAttribute");
                SetXmlAttribute(attributeNode, attribute);
                if (attribute.defaultValue != null)
                {
                    var value = new XElement("defaultValue");
                    SetXmlAttribute(value, attribute.defaultValue);
                    value.SetAttributeValue("value",
                        GetValueOfValueSpec(attribute.defaultValue));
                    attributeNode.Add(value);
                }

                parent.Add(attributeNode);
            }
        }
        else if (element is OpaqueBehavior opaqueBehavior)
        {
            if (opaqueBehavior.body.Count > 0)
            {
                var body = new XElement("body");
                var language = opaqueBehavior.language.Count > 0
                    ? opaqueBehavior.language[0]
                    : ScriptLanguageMap.ToString(ScriptLanguage.CSharp);
                // Wraps the first body as {language:L}{B}, the same form CreateOpaqueAction
                // stores, using the first language or the C# default; e.g. language "py" and body
                // "x=1" give {language:py}{x=1}. Further bodies are not written.
                body.Value = $"{{language:{language}}}{{{opaqueBehavior.body[0]}}}";
                parent.Add(body);
            }
        }
    }

    /// <summary>
    /// Writes an ownedAttribute with the type id and, when present, a defaultValue carrying a fresh
    /// random id and its text value. A property without a type makes the id lookup throw, and the
    /// catch rethrows a new exception whose message names the property and includes the caught
    /// message.
    /// </summary>
    private XElement GenerateXElementByProperty(Property par)
    {
        try
        {
            var element = new XElement("ownedAttribute");
            SetXmlAttribute(element, par);
            element.SetAttributeValue("type", par.typedElement.type.getXmiId());
            if (par.defaultValue != null)
            {
                var value = new XElement("defaultValue", new XAttribute(_xmi + "type", "uml:" + par.defaultValue.GetType().Name),
                    new XAttribute(_xmi + "id", Guid.NewGuid().ToString()), new XAttribute("value", GetValueOfValueSpec(par.defaultValue)));
                element.Add(value);
            }

            return element;
        }
        catch (Exception e)
        {
            throw new Exception("属性" + par.name + "类型为空:" + e.Message);
        }
    }

    /// <summary>
    /// Direction names lose the trailing underscore, e.g. in_ becomes "in" and return_ "return",
    /// while inout stays; the type is written by name as CreateParameter stored it.
    /// </summary>
    private XElement GenerateXElementByParameter(Parameter par)
    {
        var xElement = new XElement("ownedParameter");
        SetXmlAttribute(xElement, par);
        xElement.SetAttributeValue("direction", par.direction.ToString().TrimEnd('_'));
        if (par.type != null)
            xElement.SetAttributeValue("type", par.type.name);

        return xElement;
    }

    /// <summary>
    /// Returns the literal's text: booleans as "True"/"False", reals in the invariant culture so
    /// 2.5 is "2.5" whatever the locale, and null literals or unknown kinds as an empty string.
    /// </summary>
    private string GetValueOfValueSpec(ValueSpecification specification)
    {
        if (specification is LiteralBoolean ab) return ab.value.ToString();
        if (specification is LiteralInteger ai) return ai.value.ToString();
        if (specification is LiteralReal ar) return ar.value.ToString(CultureInfo.InvariantCulture);
        if (specification is LiteralString asg) return asg.value;
        if (specification is LiteralNull) return string.Empty;
        if (specification is LiteralUnlimitedNatural value) return value.value.ToString();
        return string.Empty;
    }

    /// <summary>
    /// Writes xmi:type as "uml:" plus the runtime type name, xmi:id, name and visibility, then any
    /// multiplicity children; a null node writes nothing. Activities are named id_name, e.g. id A1
    /// and name Main give A1_Main, and get no name when it is blank; other elements use their name
    /// as is, and a null name leaves no attribute since SetAttributeValue removes attributes set to
    /// null.
    /// </summary>
    private void SetXmlAttribute(XElement xElement, NamedElement node)
    {
        if (node == null) return;
        xElement.SetAttributeValue(_xmi + "type", "uml:" + node.GetType().Name);

        xElement.SetAttributeValue(_xmi + "id", node.getXmiId());
        if (node.GetType().Name == "Activity")
        {
            if (!string.IsNullOrWhiteSpace(node?.name))
                xElement.SetAttributeValue("name", node.getXmiId() + "_" + node.name);
        }
        else
            xElement.SetAttributeValue("name".ToLower(), node.name);

        // Enum names such as public_ and private_ lose the trailing underscore to become the UML
        // visibility literals.
        xElement.SetAttributeValue("visibility".ToLower(), node.visibility.ToString().TrimEnd('_'));

        AddMultiplicityElement(node, xElement);
    }

    /// <summary>
    /// Edges reference their ends by id; a null end leaves no attribute because SetAttributeValue
    /// drops null values. An OpaqueExpression guard writes its first body as a child element.
    /// </summary>
    private void FillEdgeAttribute(XElement ele, ActivityEdge edge)
    {
        SetXmlAttribute(ele, edge);
        ele.SetAttributeValue("source", edge.source?.getXmiId());
        ele.SetAttributeValue("target", edge.target?.getXmiId());
        if (edge.guard != null)
        {
            var guardNode = new XElement("guard");
            SetXmlAttribute(guardNode, edge.guard);
            if (edge.guard is OpaqueExpression expression)
                if (expression.body.Count > 0)
                {
                    var body = new XElement("body");
                    body.Value = expression.body[0];
                    guardNode.Add(body);
                }

            ele.Add(guardNode);
        }
    }

    /// <summary>
    /// Writes a duration constraint as ownedRule with one constrainedElement idref per stored id,
    /// and a specification element carrying max and min as attributes, e.g. max "5s" and min "0s".
    /// </summary>
    private XElement GenerateXmlElementByDurationConstraint(DurationConstraint constraint)
    {
        var ruleElement = new XElement("ownedRule",
            new XAttribute(_xmi + "type", "uml:" + constraint.GetType().Name),
            new XAttribute(_xmi + "id", constraint.getXmiId())
        );

        foreach (var id in constraint.constrainedElement)
        {
            var constrainNode = new XElement("constrainedElement",
                new XAttribute(_xmi + "idref", id)
            );
            ruleElement.Add(constrainNode);
        }

        if (constraint.specification != null)
        {
            var specNode = new XElement("specification",
                new XAttribute(_xmi + "type", "uml:" + constraint.specification.GetType().Name),
                new XAttribute(_xmi + "id", constraint.specification.getXmiId()),
                new XAttribute("max", constraint.specification.max),
                new XAttribute("min", constraint.specification.min)
            );

            ruleElement.Add(specNode);
        }

        return ruleElement;
    }
}
