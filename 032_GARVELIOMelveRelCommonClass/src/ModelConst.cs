using System;
using System.Collections.Generic;

namespace GARVELIO.MelveRel.CommonClass
{
    /// <summary>
    /// Exact element and view name strings. Anything comparing against them matches the full text,
    /// including the trailing space in GeoPoliticalExtent. Some constant names do not mirror their
    /// values, for example OV_1High_LevelOperationalConcept has no spaces in its value.
    /// </summary>
    public class ModelConst
    {
        /// <summary>
        /// Activity Part of Capability

        /// </summary>
        public const String ActivityPartofCapability = "Activity Part of Capability";
        /// <summary>
        /// Activity Part Of Project

        /// </summary>
        public const String ActivityPartOfProject = "Activity Part Of Project";
        /// <summary>
        /// Activity Performed By Performer

        /// </summary>
        public const String ActivityPerformedByPerformer = "Activity Performed By Performer";
        /// <summary>
        /// Actual Location

        /// </summary>
        public const String ActualLocation = "Actual Location";
        /// <summary>
        /// Actual Measurement

        /// </summary>
        public const String ActualMeasurement = "Actual Measurement";
        /// <summary>
        /// Actual Organization

        /// </summary>
        public const String ActualOrganization = "Actual Organization";
        /// <summary>
        /// Actual Organization Relationship

        /// </summary>
        public const String ActualOrganizationRelationship = "Actual Organization Relationship";
        /// <summary>
        /// Actual Organization Role

        /// </summary>
        public const String ActualOrganizationRole = "Actual Organization Role";
        /// <summary>
        /// Actual Person

        /// </summary>
        public const String ActualPerson = "Actual Person";
        /// <summary>
        /// Actual Post

        /// </summary>
        public const String ActualPost = "Actual Post";
        /// <summary>
        /// Actual Project

        /// </summary>
        public const String ActualProject = "Actual Project";
        /// <summary>
        /// Actual Project Milestone

        /// </summary>
        public const String ActualProjectMilestone = "Actual Project Milestone";
        /// <summary>
        /// Actual Project Milestone Role

        /// </summary>
        public const String ActualProjectMilestoneRole = "Actual Project Milestone Role";
        /// <summary>
        /// Actual Property

        /// </summary>
        public const String ActualProperty = "Actual Property";
        /// <summary>
        /// Actual Property Set

        /// </summary>
        public const String ActualPropertySet = "Actual Property Set";
        /// <summary>
        /// Alias

        /// </summary>
        public const String Alias = "Alias";
        /// <summary>
        /// Arbitrary Relationship

        /// </summary>
        public const String ArbitraryRelationship = "Arbitrary Relationship";
        /// <summary>
        /// Architectural Description

        /// </summary>
        public const String ArchitecturalDescription = "Architectural Description";
        /// <summary>
        /// Architectural Metadata

        /// </summary>
        public const String ArchitecturalMetadata = "Architectural Metadata";
        /// <summary>
        /// Architectural Reference

        /// </summary>
        public const String ArchitecturalReference = "Architectural Reference";
        /// <summary>
        /// Association Of Information

        /// </summary>
        public const String AssociationOfInformation = "Association Of Information";
        /// <summary>
        /// Capability

        /// </summary>
        public const String Capability = "Capability";
        /// <summary>
        /// Capability Configuration

        /// </summary>
        public const String CapabilityConfiguration = "Capability Configuration";
        /// <summary>
        /// Capability of Performer

        /// </summary>
        public const String CapabilityofPerformer = "Capability of Performer";
        /// <summary>
        /// Capability Property

        /// </summary>
        public const String CapabilityProperty = "Capability Property";
        /// <summary>
        /// Climate

        /// </summary>
        public const String Climate = "Climate";
        /// <summary>
        /// Command

        /// </summary>
        public const String Command = "Command";
        /// <summary>
        /// Competence

        /// </summary>
        public const String Competence = "Competence";
        /// <summary>
        /// Concept Role

        /// </summary>
        public const String ConceptRole = "Concept Role";
        /// <summary>
        /// Condition

        /// </summary>
        public const String Condition = "Condition";
        /// <summary>
        /// Condition Property

        /// </summary>
        public const String ConditionProperty = "Condition Property";
        /// <summary>
        /// Control

        /// </summary>
        public const String Control = "Control";
        /// <summary>
        /// Define Architecture

        /// </summary>
        public const String DefineArchitecture = "Define Architecture";
        /// <summary>
        /// Definition

        /// </summary>
        public const String Definition = "Definition";
        /// <summary>
        /// Deployed Milestone

        /// </summary>
        public const String DeployedMilestone = "Deployed Milestone";
        /// <summary>
        /// Desired Effect

        /// </summary>
        public const String DesiredEffect = "Desired Effect";
        /// <summary>
        /// Details

        /// </summary>
        public const String Details = "Details";
        /// <summary>
        /// Enduring Task

        /// </summary>
        public const String EnduringTask = "Enduring Task";
        /// <summary>
        /// Energy

        /// </summary>
        public const String Energy = "Energy";
        /// <summary>
        /// Enterprise Goal

        /// </summary>
        public const String EnterpriseGoal = "Enterprise Goal";
        /// <summary>
        /// Enterprise Phase

        /// </summary>
        public const String EnterprisePhase = "Enterprise Phase";
        /// <summary>
        /// Enterprise Vision

        /// </summary>
        public const String EnterpriseVision = "Enterprise Vision";
        /// <summary>
        /// Entity Attribute

        /// </summary>
        public const String EntityAttribute = "Entity Attribute";
        /// <summary>
        /// Entity Item

        /// </summary>
        public const String EntityItem = "Entity Item";
        /// <summary>
        /// Entity Relationship

        /// </summary>
        public const String EntityRelationship = "Entity Relationship";
        /// <summary>
        /// Environment

        /// </summary>
        public const String Environment = "Environment";
        /// <summary>
        /// Environment property

        /// </summary>
        public const String Environmentproperty = "Environment property";
        /// <summary>
        /// Exchange Element

        /// </summary>
        public const String ExchangeElement = "Exchange Element";
        /// <summary>
        /// Exhibits

        /// </summary>
        public const String Exhibits = "Exhibits";
        /// <summary>
        /// Expose

        /// </summary>
        public const String Expose = "Expose";
        /// <summary>
        /// Fielded Capability

        /// </summary>
        public const String FieldedCapability = "Fielded Capability";
        /// <summary>
        /// Fills Post

        /// </summary>
        public const String FillsPost = "Fills Post";
        /// <summary>
        /// Forecast

        /// </summary>
        public const String Forecast = "Forecast";
        /// <summary>
        /// Function

        /// </summary>
        public const String Function = "Function";
        /// <summary>
        /// Function Action

        /// </summary>
        public const String FunctionAction = "Function Action";
        /// <summary>
        /// Function Edge

        /// </summary>
        public const String FunctionEdge = "Function Edge";
        /// <summary>
        /// Function Parameter

        /// </summary>
        public const String FunctionParameter = "Function Parameter";
        /// <summary>
        /// Functional Standard

        /// </summary>
        public const String FunctionalStandard = "Functional Standard";
        /// <summary>
        /// Geo Political Extent 

        /// </summary>
        public const String GeoPoliticalExtent = "Geo Political Extent ";
        /// <summary>
        /// Geo Political Extent Type

        /// </summary>
        public const String GeoPoliticalExtentType = "Geo Political Extent Type";
        /// <summary>
        /// High-Level Operational Concept

        /// </summary>
        public const String High_LevelOperationalConcept = "High-Level Operational Concept";
        /// <summary>
        /// Implements

        /// </summary>
        public const String Implements = "Implements";
        /// <summary>
        /// Increment Milestone

        /// </summary>
        public const String IncrementMilestone = "Increment Milestone";
        /// <summary>
        /// Individual Person Role

        /// </summary>
        public const String IndividualPersonRole = "Individual Person Role";
        /// <summary>
        /// Information

        /// </summary>
        public const String Information = "Information";
        /// <summary>
        /// Is Capable Of Performing

        /// </summary>
        public const String IsCapableOfPerforming = "Is Capable Of Performing";
        /// <summary>
        /// Known Resource

        /// </summary>
        public const String KnownResource = "Known Resource";
        /// <summary>
        /// Light Condition

        /// </summary>
        public const String LightCondition = "Light Condition";
        /// <summary>
        /// Location

        /// </summary>
        public const String Location = "Location";
        /// <summary>
        /// Location Type

        /// </summary>
        public const String LocationType = "Location Type";
        /// <summary>
        /// Logical Architecture

        /// </summary>
        public const String LogicalArchitecture = "Logical Architecture";
        /// <summary>
        /// Logical Data Model

        /// </summary>
        public const String LogicalDataModel = "Logical Data Model";
        /// <summary>
        /// Maps to Capability

        /// </summary>
        public const String MapstoCapability = "Maps to Capability";
        /// <summary>
        /// Materiel

        /// </summary>
        public const String Materiel = "Materiel";
        /// <summary>
        /// Measure Type

        /// </summary>
        public const String MeasureType = "Measure Type";
        /// <summary>
        /// Measurement

        /// </summary>
        public const String Measurement = "Measurement";
        /// <summary>
        /// Measurement Set

        /// </summary>
        public const String MeasurementSet = "Measurement Set";
        /// <summary>
        /// Metadata

        /// </summary>
        public const String Metadata = "Metadata";
        /// <summary>
        /// Milestone Sequence

        /// </summary>
        public const String MilestoneSequence = "Milestone Sequence";
        /// <summary>
        /// Mission

        /// </summary>
        public const String Mission = "Mission";
        /// <summary>
        /// Needline

        /// </summary>
        public const String Needline = "Needline";
        /// <summary>
        /// No Longer Used milestone

        /// </summary>
        public const String NoLongerUsedmilestone = "No Longer Used milestone";
        /// <summary>
        /// Node Port

        /// </summary>
        public const String NodePort = "Node Port";
        /// <summary>
        /// Node Role

        /// </summary>
        public const String NodeRole = "Node Role";
        /// <summary>
        /// Operational Activity

        /// </summary>
        public const String OperationalActivity = "Operational Activity";
        /// <summary>
        /// Operational Activity Action

        /// </summary>
        public const String OperationalActivityAction = "Operational Activity Action";
        /// <summary>
        /// Operational Activity Edge

        /// </summary>
        public const String OperationalActivityEdge = "Operational Activity Edge";
        /// <summary>
        /// Operational Constraint

        /// </summary>
        public const String OperationalConstraint = "Operational Constraint";
        /// <summary>
        /// Operational Event Trace

        /// </summary>
        public const String OperationalEventTrace = "Operational Event Trace";
        /// <summary>
        /// Operational Exchage

        /// </summary>
        public const String OperationalExchage = "Operational Exchage";
        /// <summary>
        /// Operational Message

        /// </summary>
        public const String OperationalMessage = "Operational Message";
        /// <summary>
        /// Operational Parameter

        /// </summary>
        public const String OperationalParameter = "Operational Parameter";
        /// <summary>
        /// Operational State

        /// </summary>
        public const String OperationalState = "Operational State";
        /// <summary>
        /// Operational State Description

        /// </summary>
        public const String OperationalStateDescription = "Operational State Description";
        /// <summary>
        /// Organization

        /// </summary>
        public const String Organization = "Organization";
        /// <summary>
        /// Organization Type

        /// </summary>
        public const String OrganizationType = "Organization Type";
        /// <summary>
        /// Organizational Project Relationship

        /// </summary>
        public const String OrganizationalProjectRelationship = "Organizational Project Relationship";
        /// <summary>
        /// Out Of Service Milestone

        /// </summary>
        public const String OutOfServiceMilestone = "Out Of Service Milestone";
        /// <summary>
        /// Overlap

        /// </summary>
        public const String Overlap = "Overlap";
        /// <summary>
        /// Owns Process

        /// </summary>
        public const String OwnsProcess = "Owns Process";
        /// <summary>
        /// Performer

        /// </summary>
        public const String Performer = "Performer";
        /// <summary>
        /// Person

        /// </summary>
        public const String Person = "Person";
        /// <summary>
        /// Person Type

        /// </summary>
        public const String PersonType = "Person Type";
        /// <summary>
        /// Physical Architecture

        /// </summary>
        public const String PhysicalArchitecture = "Physical Architecture";
        /// <summary>
        /// Physical Data Model

        /// </summary>
        public const String PhysicalDataModel = "Physical Data Model";
        /// <summary>
        /// Post

        /// </summary>
        public const String Post = "Post";
        /// <summary>
        /// Problem Domain

        /// </summary>
        public const String ProblemDomain = "Problem Domain";
        /// <summary>
        /// Project

        /// </summary>
        public const String Project = "Project";
        /// <summary>
        /// Project Activity

        /// </summary>
        public const String ProjectActivity = "Project Activity";
        /// <summary>
        /// Project Milestone

        /// </summary>
        public const String ProjectMilestone = "Project Milestone";
        /// <summary>
        /// Project Milestone Role

        /// </summary>
        public const String ProjectMilestoneRole = "Project Milestone Role";
        /// <summary>
        /// Project Ownership

        /// </summary>
        public const String ProjectOwnership = "Project Ownership";
        /// <summary>
        /// Project Sequence

        /// </summary>
        public const String ProjectSequence = "Project Sequence";
        /// <summary>
        /// Project Status

        /// </summary>
        public const String ProjectStatus = "Project Status";
        /// <summary>
        /// Project Theme

        /// </summary>
        public const String ProjectTheme = "Project Theme";
        /// <summary>
        /// Project Type

        /// </summary>
        public const String ProjectType = "Project Type";
        /// <summary>
        /// Protocol

        /// </summary>
        public const String Protocol = "Protocol";
        /// <summary>
        /// Protocol Layer

        /// </summary>
        public const String ProtocolLayer = "Protocol Layer";
        /// <summary>
        /// Provides Competence

        /// </summary>
        public const String ProvidesCompetence = "Provides Competence";
        /// <summary>
        /// Request

        /// </summary>
        public const String Request = "Request";
        /// <summary>
        /// Requires Competence

        /// </summary>
        public const String RequiresCompetence = "Requires Competence";
        /// <summary>
        /// Resource Artifact

        /// </summary>
        public const String ResourceArtifact = "Resource Artifact";
        /// <summary>
        /// Resource Connector

        /// </summary>
        public const String ResourceConnector = "Resource Connector";
        /// <summary>
        /// Resource Constraint

        /// </summary>
        public const String ResourceConstraint = "Resource Constraint";
        /// <summary>
        /// Resource Event Trace

        /// </summary>
        public const String ResourceEventTrace = "Resource Event Trace";
        /// <summary>
        /// Resource Interaction

        /// </summary>
        public const String ResourceInteraction = "Resource Interaction";
        /// <summary>
        /// Resource Interface

        /// </summary>
        public const String ResourceInterface = "Resource Interface";
        /// <summary>
        /// Resource Interface Association

        /// </summary>
        public const String ResourceInterfaceAssociation = "Resource Interface Association";
        /// <summary>
        /// Resource Message

        /// </summary>
        public const String ResourceMessage = "Resource Message";
        /// <summary>
        /// Resource Operation

        /// </summary>
        public const String ResourceOperation = "Resource Operation";
        /// <summary>
        /// Resource Parameter

        /// </summary>
        public const String ResourceParameter = "Resource Parameter";
        /// <summary>
        /// Resource Port

        /// </summary>
        public const String ResourcePort = "Resource Port";
        /// <summary>
        /// Resource Role

        /// </summary>
        public const String ResourceRole = "Resource Role";
        /// <summary>
        /// Resource State

        /// </summary>
        public const String ResourceState = "Resource State";
        /// <summary>
        /// Resource State Machine

        /// </summary>
        public const String ResourceStateMachine = "Resource State Machine";
        /// <summary>
        /// Responsibility

        /// </summary>
        public const String Responsibility = "Responsibility";
        /// <summary>
        /// Role Type

        /// </summary>
        public const String RoleType = "Role Type";
        /// <summary>
        /// Rule

        /// </summary>
        public const String Rule = "Rule";
        /// <summary>
        /// Same As

        /// </summary>
        public const String SameAs = "Same As";
        /// <summary>
        /// Security Attributes Group

        /// </summary>
        public const String SecurityAttributesGroup = "Security Attributes Group";
        /// <summary>
        /// Security Domain

        /// </summary>
        public const String SecurityDomain = "Security Domain";
        /// <summary>
        /// Service

        /// </summary>
        public const String Service = "Service";
        /// <summary>
        /// Service Access

        /// </summary>
        public const String ServiceAccess = "Service Access";
        /// <summary>
        /// Service Attribute

        /// </summary>
        public const String ServiceAttribute = "Service Attribute";
        /// <summary>
        /// Service Channel

        /// </summary>
        public const String ServiceChannel = "Service Channel";
        /// <summary>
        /// Service Description

        /// </summary>
        public const String ServiceDescription = "Service Description";
        /// <summary>
        /// Service Function

        /// </summary>
        public const String ServiceFunction = "Service Function";
        /// <summary>
        /// Service Function Action

        /// </summary>
        public const String ServiceFunctionAction = "Service Function Action";
        /// <summary>
        /// Service Interaction

        /// </summary>
        public const String ServiceInteraction = "Service Interaction";
        /// <summary>
        /// Service Interface

        /// </summary>
        public const String ServiceInterface = "Service Interface";
        /// <summary>
        /// Service Message

        /// </summary>
        public const String ServiceMessage = "Service Message";
        /// <summary>
        /// Service Operation

        /// </summary>
        public const String ServiceOperation = "Service Operation";
        /// <summary>
        /// Service Operation Action

        /// </summary>
        public const String ServiceOperationAction = "Service Operation Action";
        /// <summary>
        /// Service Parameter

        /// </summary>
        public const String ServiceParameter = "Service Parameter";
        /// <summary>
        /// Service Policy

        /// </summary>
        public const String ServicePolicy = "Service Policy";
        /// <summary>
        /// Service State Machine

        /// </summary>
        public const String ServiceStateMachine = "Service State Machine";
        /// <summary>
        /// Skill

        /// </summary>
        public const String Skill = "Skill";
        /// <summary>
        /// Skill of Person Type

        /// </summary>
        public const String SkillofPersonType = "Skill of Person Type";
        /// <summary>
        /// Software

        /// </summary>
        public const String Software = "Software";
        /// <summary>
        /// Standard

        /// </summary>
        public const String Standard = "Standard";
        /// <summary>
        /// Standard Configuration

        /// </summary>
        public const String StandardConfiguration = "Standard Configuration";
        /// <summary>
        /// Standard Operational Activity

        /// </summary>
        public const String StandardOperationalActivity = "Standard Operational Activity";
        /// <summary>
        /// Status Indicators

        /// </summary>
        public const String StatusIndicators = "Status Indicators";
        /// <summary>
        /// Structural Part

        /// </summary>
        public const String StructuralPart = "Structural Part";
        /// <summary>
        /// System

        /// </summary>
        public const String System = "System";
        /// <summary>
        /// System Function

        /// </summary>
        public const String SystemFunction = "System Function";
        /// <summary>
        /// System Function Action

        /// </summary>
        public const String SystemFunctionAction = "System Function Action";
        /// <summary>
        /// System Function Edge

        /// </summary>
        public const String SystemFunctionEdge = "System Function Edge";
        /// <summary>
        /// Technical Standard

        /// </summary>
        public const String TechnicalStandard = "Technical Standard";
        /// <summary>
        /// Temporal Part

        /// </summary>
        public const String TemporalPart = "Temporal Part";
        /// <summary>
        /// Trustline

        /// </summary>
        public const String Trustline = "Trustline";
        /// <summary>
        /// Version Of Configuration

        /// </summary>
        public const String VersionOfConfiguration = "Version Of Configuration";
        /// <summary>
        /// Vision

        /// </summary>
        public const String Vision = "Vision";
        /// <summary>
        /// Vision Statement

        /// </summary>
        public const String VisionStatement = "Vision Statement";
        /// <summary>
        /// Whole Life Configuration

        /// </summary>
        public const String WholeLifeConfiguration = "Whole Life Configuration";
        /// <summary>
        /// Whole-Life Enterprise

        /// </summary>
        public const String Whole_LifeEnterprise = "Whole-Life Enterprise";
        /// <summary>
        /// CV-1 Vision

        /// </summary>
        public const String CV_1Vision = "CV-1 Vision";
        /// <summary>
        /// CV-2 Capability Taxonmy

        /// </summary>
        public const String CV_2CapabilityTaxonmy = "CV-2 Capability Taxonmy";
        /// <summary>
        /// CV-4 Capability Dependencies

        /// </summary>
        public const String CV_4CapabilityDependencies = "CV-4 Capability Dependencies";
        /// <summary>
        /// CV-5 Capability to Organizational Development Mapping

        /// </summary>
        public const String CV_5CapabilitytoOrganizationalDevelopmentMapping = "CV-5 Capability to Organizational Development Mapping";
        /// <summary>
        /// CV-6 Capability to Operational Activities Mapping

        /// </summary>
        public const String CV_6CapabilitytoOperationalActivitiesMapping = "CV-6 Capability to Operational Activities Mapping";
        /// <summary>
        /// CV-7 Capability to Services Mapping

        /// </summary>
        public const String CV_7CapabilitytoServicesMapping = "CV-7 Capability to Services Mapping";
        /// <summary>
        /// OV-1High-LevelOperationalConcept

        /// </summary>
        public const String OV_1High_LevelOperationalConcept = "OV-1High-LevelOperationalConcept";
        /// <summary>
        /// OV-2 Operational Resource Flow Description

        /// </summary>
        public const String OV_2OperationalResourceFlowDescription = "OV-2 Operational Resource Flow Description";
        /// <summary>
        /// OV-3 Operational Resource Flow Matrix

        /// </summary>
        public const String OV_3OperationalResourceFlowMatrix = "OV-3 Operational Resource Flow Matrix";
        /// <summary>
        /// OV-4 Organizational Relationships Chart

        /// </summary>
        public const String OV_4OrganizationalRelationshipsChart = "OV-4 Organizational Relationships Chart";
        /// <summary>
        /// OV-5 Operational Activity Decomposition Tree

        /// </summary>
        public const String OV_5OperationalActivityDecompositionTree = "OV-5 Operational Activity Decomposition Tree";
        /// <summary>
        /// OV-5 Operational Activity Model

        /// </summary>
        public const String OV_5OperationalActivityModel = "OV-5 Operational Activity Model";
        /// <summary>
        /// OV-6a Operational Rules Model

        /// </summary>
        public const String OV_6aOperationalRulesModel = "OV-6a Operational Rules Model";
        /// <summary>
        /// OV-6b Operational State Transition Description

        /// </summary>
        public const String OV_6bOperationalStateTransitionDescription = "OV-6b Operational State Transition Description";
        /// <summary>
        /// OV-6c Operational Event-Trace Description

        /// </summary>
        public const String OV_6cOperationalEvent_TraceDescription = "OV-6c Operational Event-Trace Description";
        /// <summary>
        /// PV-1 Project Portfolio Relationships

        /// </summary>
        public const String PV_1ProjectPortfolioRelationships = "PV-1 Project Portfolio Relationships";
        /// <summary>
        /// PV-1 Responsibility Matrix

        /// </summary>
        public const String PV_1ResponsibilityMatrix = "PV-1 Responsibility Matrix";
        /// <summary>
        /// PV-3 Project to Capability Mapping

        /// </summary>
        public const String PV_3ProjecttoCapabilityMapping = "PV-3 Project to Capability Mapping";
        /// <summary>
        /// SV-1 System Interface Description

        /// </summary>
        public const String SV_1SystemInterfaceDescription = "SV-1 System Interface Description";
        /// <summary>
        /// SV-1 System Interface Internal Description

        /// </summary>
        public const String SV_1SystemInterfaceInternalDescription = "SV-1 System Interface Internal Description";
        /// <summary>
        /// SV-10b System State Transition Description

        /// </summary>
        public const String SV_10bSystemStateTransitionDescription = "SV-10b System State Transition Description";
        /// <summary>
        /// SV-10c Resource Event-Trace Description

        /// </summary>
        public const String SV_10cResourceEvent_TraceDescription = "SV-10c Resource Event-Trace Description";
        /// <summary>
        /// SV-2 Systems Internal Resource Flow Description

        /// </summary>
        public const String SV_2SystemsInternalResourceFlowDescription = "SV-2 Systems Internal Resource Flow Description";
        /// <summary>
        /// SV-2 Systems Resource Flow Description

        /// </summary>
        public const String SV_2SystemsResourceFlowDescription = "SV-2 Systems Resource Flow Description";
        /// <summary>
        /// SV-3 Syetem System Matrix

        /// </summary>
        public const String SV_3SyetemSystemMatrix = "SV-3 Syetem System Matrix";
        /// <summary>
        /// SV-4 Systems Functionality Description

        /// </summary>
        public const String SV_4SystemsFunctionalityDescription = "SV-4 Systems Functionality Description";
        /// <summary>
        /// SV-4 Systems Functionality Flow Description

        /// </summary>
        public const String SV_4SystemsFunctionalityFlowDescription = "SV-4 Systems Functionality Flow Description";
        /// <summary>
        /// SV-5a Operational Activity to Systems Function Traceability Matrix

        /// </summary>
        public const String SV_5aOperationalActivitytoSystemsFunctionTraceabilityMatrix = "SV-5a Operational Activity to Systems Function Traceability Matrix";
        /// <summary>
        /// SV-5b Operational Activity to Systems Traceability Matrix

        /// </summary>
        public const String SV_5bOperationalActivitytoSystemsTraceabilityMatrix = "SV-5b Operational Activity to Systems Traceability Matrix";
        /// <summary>
        /// SvcV-1 Services Context Description

        /// </summary>
        public const String SvcV_1ServicesContextDescription = "SvcV-1 Services Context Description";
        /// <summary>
        /// SvcV-10a Services Rules Model

        /// </summary>
        public const String SvcV_10aServicesRulesModel = "SvcV-10a Services Rules Model";
        /// <summary>
        /// SvcV-10b Services State Transition Description

        /// </summary>
        public const String SvcV_10bServicesStateTransitionDescription = "SvcV-10b Services State Transition Description";
        /// <summary>
        /// SvcV-10c Services Event-Trace Description

        /// </summary>
        public const String SvcV_10cServicesEvent_TraceDescription = "SvcV-10c Services Event-Trace Description";
        /// <summary>
        /// SvcV-2 Services Ressource Flow Description

        /// </summary>
        public const String SvcV_2ServicesRessourceFlowDescription = "SvcV-2 Services Ressource Flow Description";
        /// <summary>
        /// SvcV-2 Services Ressource Flow Internal Description

        /// </summary>
        public const String SvcV_2ServicesRessourceFlowInternalDescription = "SvcV-2 Services Ressource Flow Internal Description";
        /// <summary>
        /// SvcV-3a Systems-Services

        /// </summary>
        public const String SvcV_3aSystems_Services = "SvcV-3a Systems-Services";
        /// <summary>
        /// SvcV-3b Services-ServicesMatrix

        /// </summary>
        public const String SvcV_3bServices_ServicesMatrix = "SvcV-3b Services-Services Matrix";
        /// <summary>
        /// SvcV-4 Services Functionality Description

        /// </summary>
        public const String SvcV_4ServicesFunctionalityDescription = "SvcV-4 Services Functionality Description";
        /// <summary>
        /// SvcV-5 Operational Activity to Services Tracesability Matrix

        /// </summary>
        public const String SvcV_5OperationalActivitytoServicesTracesabilityMatrix = "SvcV-5 Operational Activity to Services Tracesability Matrix";
        /// <summary>
        /// SvcV-6 Role-based Services Ressource FlowMatrix

        /// </summary>
        public const String SvcV_6Role_basedServicesRessourceFlowMatrix = "SvcV-6 Role-based Services Ressource Flow Matrix";
        /// <summary>
        /// SvcV-7 Services Typical Measures Matrix

        /// </summary>
        public const String SvcV_7ServicesTypicalMeasuresMatrix = "SvcV-7 Services Typical Measures Matrix";
        /// <summary>
        /// SvcV-8 Services Evolution Description

        /// </summary>
        public const String SvcV_8ServicesEvolutionDescription = "SvcV-8 Services Evolution Description";
        /// <summary>
        /// SvcV-9 Services Technology and Skills Forecas

        /// </summary>
        public const String SvcV_9ServicesTechnologyandSkillsForecas = "SvcV-9 Services Technology and Skills Forecas";
        /// <summary>
        /// AV-1 Overview and Summary Information

        /// </summary>
        public const String AV_1OverviewandSummaryInformation = "AV-1 Overview and Summary Information";
        /// <summary>
        /// AV-2 Integrated Dictionary

        /// </summary>
        public const String AV_2IntegratedDictionary = "AV-2 Integrated Dictionary";
        /// <summary>
        /// StdV-1 Standards Profile

        /// </summary>
        public const String StdV_1StandardsProfile = "StdV-1 Standards Profile";
        /// <summary>
        /// StdV-2 Standards Forecast

        /// </summary>
        public const String StdV_2StandardsForecast = "StdV-2 Standards Forecast";
        /// <summary>
        /// Relation Map

        /// </summary>
        public const String RelationMap = "Relation Map";



        
    }
}
