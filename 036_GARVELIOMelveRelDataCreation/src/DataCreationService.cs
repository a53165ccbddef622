/*
 * Picks and reuses the data-creation handler for a schema id. GetService looks only at which of
 * three interfaces is requested. It turns the schema id into a string key with
 * GetNonRelationalKey, GetRelationalKey or GetDiagramKey, then looks that key up in one static
 * dictionary. Only when the key is missing does it build a handler through the matching
 * Create*Service switch and store it. Before returning, it calls SetSchemaId with the caller's id.
 * So one cached handler serves every schema id that maps to the same key, and it carries the id
 * from the latest request.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using System.Collections.Generic;
using GARVELIO.MelveRel.DataCreation.Diagraming;
using GARVELIO.MelveRel.DataCreation.NonRelational;
using GARVELIO.MelveRel.DataCreation.Relational;
using GARVELIO.MelveRel.Interface.DataCreation;

namespace GARVELIO.MelveRel.DataCreation
{
    /// <summary>
    /// Every member that does work is static, so the cache and the last key are shared by all
    /// callers, whether or not an instance is created with the empty constructor.
    /// </summary>
    public class DataCreationService
    {
        /// <summary>
        /// Holds handlers of all three kinds in one map. The key strings produced by the three
        /// Get*Key methods do not overlap, so a key stored for one kind is never read back and cast
        /// to another kind in GetService. Entries are only added, never removed, so a handler lives
        /// for the rest of the process once built.
        /// </summary>
        private static Dictionary<string, IDataCreation> serviceDic = new Dictionary<string, IDataCreation>();
        /// <summary>
        /// Overwritten at the start of each matched branch of GetService with the key just
        /// computed, so it holds the key of the most recent lookup.
        /// </summary>
        private static string currentKey = string.Empty;
        public DataCreationService()
        {

        }

        /// <summary>
        /// Compares typeof(T) for exact equality with the three interfaces rather than testing
        /// assignability. Asking for IDataCreation itself, a derived interface or a concrete
        /// handler class therefore matches no branch. Example:
        /// GetService&lt;IRelationalDataCreation&gt;(id), where id passes the Association test but
        /// not the AssociationClass test, yields key "Association". The first call builds an
        /// AssociationCreation and stores it. A later call with a different id that also maps to
        /// "Association" returns that same object after SetSchemaId(laterId).
        /// </summary>
        public static T GetService<T>(string schemaId) where T : IDataCreation
        {
            // Non-relational branch: element-like schema ids that go through GetNonRelationalKey
            // and CreateNonRelationalService.
            if (typeof(T) == typeof(INonRelationalDataCreation))
            {
                currentKey = GetNonRelationalKey(schemaId);
                INonRelationalDataCreation dataCreation = null;
                // A cache hit skips construction entirely, so any state a handler built up on
                // earlier calls, apart from the schema id reset below, stays with it.
                if (serviceDic.TryGetValue(currentKey, out var creation))
                {
                    dataCreation = (INonRelationalDataCreation)creation;
                }
                else
                {
                    // Only reached on a miss; the switch is keyed by the mapped key, not by the
                    // raw schema id, so many schema ids share one entry.
                    dataCreation = CreateNonRelationalService(currentKey);
                    if (dataCreation != null)
                    {
                        serviceDic[currentKey] = dataCreation;
                    }
                }
                // Runs on both the hit and the miss path, so the returned handler always works on
                // the id passed in now, even when it was cached for another id.
                dataCreation.SetSchemaId(schemaId);
                return (T)dataCreation;
            }
            // Relational branch: same cache-then-build pattern, using GetRelationalKey and
            // CreateRelationalService.
            if (typeof(T) == typeof(IRelationalDataCreation))
            {
                currentKey = GetRelationalKey(schemaId);
                IRelationalDataCreation dataCreation = null;
                if (serviceDic.TryGetValue(currentKey, out var creation))
                {
                    dataCreation = (IRelationalDataCreation)creation;
                }
                else
                {
                    dataCreation = CreateRelationalService(currentKey);
                    if (dataCreation != null)
                    {
                        serviceDic[currentKey] = dataCreation;
                    }
                }
                dataCreation.SetSchemaId(schemaId);
                return (T)dataCreation;
            }
            // Diagram branch: the key here depends on the diagram registered in the current work
            // rather than only on the schema id, but the cache is still keyed by that string
            // alone.
            if (typeof(T) == typeof(IDiagramingDataCreation))
            {
                // GetDiagramKey can return "Normal" or "NormalDiagram". Both fall through to the
                // default of CreateDiagramService, but they are cached as two separate
                // NormalDiagramCreation instances.
                currentKey = GetDiagramKey(schemaId);
                IDiagramingDataCreation dataCreation = null;
                if (serviceDic.TryGetValue(currentKey, out var creation))
                {
                    dataCreation = (IDiagramingDataCreation)creation;
                }
                else
                {
                    dataCreation = CreateDiagramService(currentKey);
                    if (dataCreation != null)
                    {
                        serviceDic[currentKey] = dataCreation;
                    }
                }
                dataCreation.SetSchemaId(schemaId);
                return (T)dataCreation;
            }
            // Reached for any T other than the three handled interfaces; for these interface and
            // class types default is null, and nothing is added to the cache.
            return default;
        }

        /// <summary>
        /// Maps a key from GetNonRelationalKey to a new handler; every branch, including the
        /// default, constructs a fresh object.
        /// </summary>
        private static INonRelationalDataCreation CreateNonRelationalService(string key)
        {
            switch (key)
            {
                case "Port":
                    return new PortCreation();
                case "Reception":
                    return new ReceptionCreation();
                case "Event":
                    return new EventCreation();
                case "State":
                    return new StateCreation();
                case "AcceptEventAction":
                    return new AcceptEventActionCreation();
                case "SendSignalAction":
                    return new SendSignalActionCreation();
                case "CallOperationAction":
                    return new CallOperationActionCreation();
                case "CollaborationUse":
                    return new CollaborationUseCreation();
                case "Behavior":
                    return new BehaviorCreation();
                case "ActivityParameterNode":
                    return new ActivityParameterNodeCreation();
                case "Parameter":
                    return new ParameterCreation();
                case "ValueSpecificationAction":
                    return new ValueSpecificationActionCreation();
                case "Property":
                    return new PropertyCreation();
                case "ReadSelfAction":
                    return new ReadSelfActionCreation();
                case "ReadStructuralFeatureAction":
                    return new ReadStructuralFeatureActionCreation();
                case "AddStructuralFeatureValueAction":
                    return new AddStructuralFeatureValueActionCreation();
                case "CreateObjectAction":
                    return new CreateObjectActionCreation();
                case "StartObjectBehaviorAction":
                    return new StartObjectBehaviorActionCreation();
                case "InstanceSpecification":
                    return new InstanceSpecificationCreation();
                case "OpaqueAction":
                    return new OpaqueActionCreation();
                case "Pin":
                    return new PinCreation();
                case "InstanceValue":
                    return new InstanceValueCreation();
                case "CombinedFragment":
                    return new CombinedFragmentCreation();
                case "Lifeline":
                    return new LifelineCreation();
                case "Message":
                    return new MessageCreation();
                case "TimeConstraint":
                    return new TimeConstraintCreation();
                case "DurationConstraint":
                    return new DurationConstraintCreation();
                case "StateInvariant":
                    return new StateInvariantCreation();
                case "Constraint":
                    return new ConstraintCreation();
                case "TestCase":
                    return new TestCaseCreation();
                case "ConstraintBlock":
                    return new ConstraintBlockCreation();
                case "ConditionalNode":
                    return new ConditionalNodeCreation();
                case "Requirement":
                    return new RequirementCreation();
                case "Clause":
                    return new ClauseCreation();
                case "ActivityPartition":
                    return new ActivityPartitionCreation();
                case "Slot":
                    return new SlotCreation();
                case "ConnectionPointReference":
                    return new ConnectionPointReferenceCreation();
                case "Artifact":
                    return new ArtifactCreation();
                // Three keys share one handler type here, but because the cache stores by key,
                // "Node", "Interface" and "Class" each get their own DeployedArtifactCreation
                // instance.
                case "Node":
                case "Interface":
                case "Class":
                    return new DeployedArtifactCreation();
                case "UseCase":
                    return new UseCaseCreation();
                case "Comment":
                    return new CommentCreation();
                case "CallBehaviorAction":
                    return new CallBehaviorActionCreation();
                case "LegendItem":
                    return new LegendItemCreation();
                case "AttachedFile":
                    return new AttachedFileCreation();
                case "Region":
                    return new RegionCreation();
                case "Pseudostate":
                    return new PseudostateCreation();
                case "Stereotype":
                    return new StereotypeCreation();
                // Catches "NormalData" and any key without its own case, so an unmatched schema id
                // still gets a generic handler.
                default:
                    return new NormalDataCreation();
            }
        }

        /// <summary>
        /// Maps a key from GetRelationalKey to a new relational handler; "NormalRelation" and
        /// unknown keys land on the default.
        /// </summary>
        private static IRelationalDataCreation CreateRelationalService(string key)
        {
            switch (key)
            {
                case "InformationFlow":
                    return new InformationFlowCreation();
                case "AssociationClass":
                    return new AssociationClassCreation();
                case "Association":
                    return new AssociationCreation();
                case "Connector":
                    return new ConnectorCreation();
                case "Extend":
                    return new ExtendCreation();
                case "ExceptionHandler":
                    return new ExceptionHandlerCreation();
                case "Link":
                    return new LinkCreation();
                case "Dependency":
                    return new DependencyCreation();
                case "TemplateBinding":
                    return new TemplateBindingCreation();
                case "ObjectFlow":
                    return new ObjectFlowCreation();
                case "Generalization":
                    return new GeneralizationCreation();
                // Also reached by "NormalRelation", the fallback key from GetRelationalKey.
                default:
                    return new NormalRelationCreation();
            }
        }

        /// <summary>
        /// Maps a key from GetDiagramKey to a new diagram handler; "Normal" and "NormalDiagram"
        /// both reach the default case.
        /// </summary>
        private static IDiagramingDataCreation CreateDiagramService(string key)
        {
            switch (key)
            {
                case "DiagramMatrix":
                    return new MatrixDataCreation();
                case "DiagramTable":
                    return new TableDataCreation();
                case "DiagramGantt":
                    return new GanttDataCreation();
                case "DiagramRelationMap":
                    return new RelationMapDataCreation();
                case "CompositeStructureDiagram":
                    return new CompositeStructureDiagramCreation();
                case "SequenceDiagram":
                    return new SequenceDiagramCreation();
                case "ActivityDiagram":
                    return new ActivityDiagramCreation();
                case "StateMachineDiagram":
                    return new StateMachineDiagramCreation();
                // Shared by "Normal" (a DiagramObject whose base type has no case) and
                // "NormalDiagram" (no matching custom diagram or no recognised type).
                default:
                    return new NormalDiagramCreation();
            }
        }

        /// <summary>
        /// Tests the schema id against a fixed list of base schema ids in order and returns the key
        /// of the first that passes. When an id passes more than one test, the order of the tests
        /// decides the key, so moving a test changes which handler it gets.
        /// </summary>
        private static string GetRelationalKey(string schemaId)
        {
            // AssociationClass is tested before Association, so an id that passes both tests gets
            // the AssociationClass handler.
            if (schemaId.IsGeneralizationFrom("AssociationClass".ToSchemaId()))
                return "AssociationClass";
            if (schemaId.IsGeneralizationFrom("Association".ToSchemaId()))
                return "Association";
            if (schemaId.IsGeneralizationFrom("InformationFlow".ToSchemaId()))
                return "InformationFlow";
            if (schemaId.IsGeneralizationFrom("Connector".ToSchemaId()))
                return "Connector";
            if (schemaId.IsGeneralizationFrom("Extend".ToSchemaId()))
                return "Extend";
            if (schemaId.IsGeneralizationFrom("ExceptionHandler".ToSchemaId()))
                return "ExceptionHandler";
            // Ids that pass the InstanceSpecification test are sent to the "Link" relational
            // handler under this branch. The same test in GetNonRelationalKey gives key
            // "InstanceSpecification" instead.
            if (schemaId.IsGeneralizationFrom("InstanceSpecification".ToSchemaId()))
                return "Link";
            if (schemaId.IsGeneralizationFrom("Dependency".ToSchemaId()))
                return "Dependency";
            if (schemaId.IsGeneralizationFrom("TemplateBinding".ToSchemaId()))
                return "TemplateBinding";
            if (schemaId.IsGeneralizationFrom("ObjectFlow".ToSchemaId()))
                return "ObjectFlow";
            if (schemaId.IsGeneralizationFrom("Generalization".ToSchemaId()))
                return "Generalization";

            // Fallback key with no case of its own in CreateRelationalService, which gives
            // NormalRelationCreation.
            return "NormalRelation";
        }

        /// <summary>
        /// Same first-match scan as GetRelationalKey over a longer list. The blank-line groups only
        /// aid reading, but the order still matters wherever an id could pass several tests.
        /// </summary>
        private static string GetNonRelationalKey(string schemaId)
        {
            // The base tested is AbstractRequirement while the returned key is "Requirement",
            // which is the string CreateNonRelationalService switches on.
            if (schemaId.IsGeneralizationFrom("AbstractRequirement".ToSchemaId()))
                return "Requirement";
            if (schemaId.IsGeneralizationFrom("TestCase".ToSchemaId()))
                return "TestCase";
            if (schemaId.IsGeneralizationFrom("ConstraintBlock".ToSchemaId()))
                return "ConstraintBlock";
            if (schemaId.IsGeneralizationFrom("LegendItem".ToSchemaId()))
                return "LegendItem";
            if (schemaId.IsGeneralizationFrom("AttachedFile".ToSchemaId()))
                return "AttachedFile";

            if (schemaId.IsGeneralizationFrom("Port".ToSchemaId()))
                return "Port";
            if (schemaId.IsGeneralizationFrom("Reception".ToSchemaId()))
                return "Reception";
            if (schemaId.IsGeneralizationFrom("Event".ToSchemaId()))
                return "Event";
            if (schemaId.IsGeneralizationFrom("State".ToSchemaId()))
                return "State";

            if (schemaId.IsGeneralizationFrom("SendSignalAction".ToSchemaId()))
                return "SendSignalAction";
            if (schemaId.IsGeneralizationFrom("CallOperationAction".ToSchemaId()))
                return "CallOperationAction";
            if (schemaId.IsGeneralizationFrom("CollaborationUse".ToSchemaId()))
                return "CollaborationUse";
            if (schemaId.IsGeneralizationFrom("Behavior".ToSchemaId()))
                return "Behavior";
            if (schemaId.IsGeneralizationFrom("ActivityParameterNode".ToSchemaId()))
                return "ActivityParameterNode";
            if (schemaId.IsGeneralizationFrom("Parameter".ToSchemaId()))
                return "Parameter";
            if (schemaId.IsGeneralizationFrom("ValueSpecificationAction".ToSchemaId()))
                return "ValueSpecificationAction";
            if (schemaId.IsGeneralizationFrom("Property".ToSchemaId()))
                return "Property";
            if (schemaId.IsGeneralizationFrom("AddStructuralFeatureValueAction".ToSchemaId()))
                return "AddStructuralFeatureValueAction";
            if (schemaId.IsGeneralizationFrom("CreateObjectAction".ToSchemaId()))
                return "CreateObjectAction";
            if (schemaId.IsGeneralizationFrom("ReadSelfAction".ToSchemaId()))
                return "ReadSelfAction";
            if (schemaId.IsGeneralizationFrom("ReadStructuralFeatureAction".ToSchemaId()))
                return "ReadStructuralFeatureAction";
            if (schemaId.IsGeneralizationFrom("StartObjectBehaviorAction".ToSchemaId()))
                return "StartObjectBehaviorAction";
            if (schemaId.IsGeneralizationFrom("InstanceSpecification".ToSchemaId()))
                return "InstanceSpecification";
            if (schemaId.IsGeneralizationFrom("OpaqueAction".ToSchemaId()))
                return "OpaqueAction";
            if (schemaId.IsGeneralizationFrom("Pin".ToSchemaId()))
                return "Pin";
            if (schemaId.IsGeneralizationFrom("AcceptEventAction".ToSchemaId()))
                return "AcceptEventAction";
            if (schemaId.IsGeneralizationFrom("InstanceValue".ToSchemaId()))
                return "InstanceValue";

            if (schemaId.IsGeneralizationFrom("CombinedFragment".ToSchemaId()))
                return "CombinedFragment";
            if (schemaId.IsGeneralizationFrom("Lifeline".ToSchemaId()))
                return "Lifeline";
            if (schemaId.IsGeneralizationFrom("Message".ToSchemaId()))
                return "Message";
            if (schemaId.IsGeneralizationFrom("TimeConstraint".ToSchemaId()))
                return "TimeConstraint";
            if (schemaId.IsGeneralizationFrom("DurationConstraint".ToSchemaId()))
                return "DurationConstraint";
            if (schemaId.IsGeneralizationFrom("StateInvariant".ToSchemaId()))
                return "StateInvariant";
            // Constraint is tested after TimeConstraint, DurationConstraint and StateInvariant. An
            // id that passes one of those and also the Constraint test keeps the more specific
            // key.
            if (schemaId.IsGeneralizationFrom("Constraint".ToSchemaId()))
                return "Constraint";

            if (schemaId.IsGeneralizationFrom("ConditionalNode".ToSchemaId()))
                return "ConditionalNode";
            if (schemaId.IsGeneralizationFrom("Clause".ToSchemaId()))
                return "Clause";
            if (schemaId.IsGeneralizationFrom("ActivityPartition".ToSchemaId()))
                return "ActivityPartition";
            if (schemaId.IsGeneralizationFrom("Slot".ToSchemaId()))
                return "Slot";

            if (schemaId.IsGeneralizationFrom("ConnectionPointReference".ToSchemaId()))
                return "ConnectionPointReference";
            if (schemaId.IsGeneralizationFrom("Artifact".ToSchemaId()))
                return "Artifact";
            // "Node" and, further down, "Class" and "Interface" all reach
            // DeployedArtifactCreation, yet stay separate keys. Stereotype is tested before Class,
            // so an id passing both gets the Stereotype handler.
            if (schemaId.IsGeneralizationFrom("Node".ToSchemaId()))
                return "Node";
            if (schemaId.IsGeneralizationFrom("Stereotype".ToSchemaId()))
                return "Stereotype";
            if (schemaId.IsGeneralizationFrom("Class".ToSchemaId()))
                return "Class";
            if (schemaId.IsGeneralizationFrom("UseCase".ToSchemaId()))
                return "UseCase";
            if (schemaId.IsGeneralizationFrom("Interface".ToSchemaId()))
                return "Interface";
            if (schemaId.IsGeneralizationFrom("Comment".ToSchemaId()))
                return "Comment";
            if (schemaId.IsGeneralizationFrom("CallBehaviorAction".ToSchemaId()))
                return "CallBehaviorAction";
            if (schemaId.IsGeneralizationFrom("Region".ToSchemaId()))
                return "Region";
            if (schemaId.IsGeneralizationFrom("Pseudostate".ToSchemaId()))
                return "Pseudostate";

            // Fallback key with no case of its own in CreateNonRelationalService, which gives
            // NormalDataCreation.
            return "NormalData";
        }

        /// <summary>
        /// Unlike the other two mappings, this one reads application state. It asks the current
        /// work for a custom diagram registered under the schema id, then classifies it by its
        /// runtime type and, for DiagramObject, by BaseType.
        /// </summary>
        private static string GetDiagramKey(string schemaId)
        {
            // If the current work has no custom diagram for this id, the method skips all checks
            // and returns "NormalDiagram".
            if(SingleApp.Instance().CurrentWork.TryGetCustomDiagram(schemaId, out var metaDiagram))
            {
                // Several UMLDiagramType values are folded into each key, so all three activity
                // variants share one cached ActivityDiagramCreation.
                if(metaDiagram is DiagramObject diagramObject)
                {
                    switch (diagramObject.BaseType)
                    {
                        case UMLDiagramType.UMLActivityDiagram:
                        case UMLDiagramType.Activity:
                        case UMLDiagramType.ActivityDiagram:
                            return "ActivityDiagram";
                        case UMLDiagramType.SequenceDiagram:
                        case UMLDiagramType.UMLSequenceDiagram:
                        case UMLDiagramType.UMLUseCaseSequenceDiagram:
                            return "SequenceDiagram";
                        case UMLDiagramType.UMLStateMachineDiagram:
                        case UMLDiagramType.StateMachine:
                        case UMLDiagramType.StateMachineDiagram:
                            return "StateMachineDiagram";
                        case UMLDiagramType.UMLCompositeStructure:
                        case UMLDiagramType.CompositeStructureDiagram:
                            return "CompositeStructureDiagram";
                    }
                    // A DiagramObject whose base type is not listed returns "Normal" here and
                    // never reaches the DiagramMatrix, DiagramTable, DiagramGantt or
                    // DiagramRelationMap checks below.
                    return "Normal";
                }
                // Tested only after the DiagramObject check has failed, so a found diagram of one
                // of these four kinds gets its own key.
                if(metaDiagram is DiagramMatrix)
                {
                    return "DiagramMatrix";
                }
                if (metaDiagram is DiagramTable)
                {
                    return "DiagramTable";
                }
                if (metaDiagram is DiagramGantt)
                {
                    return "DiagramGantt";
                }
                if (metaDiagram is DiagramRelationMap)
                {
                    return "DiagramRelationMap";
                }
            }
           
            // Reached when no custom diagram was found, or when the found one is none of the five
            // kinds tested above.
            return "NormalDiagram";
        }
    }
}
