/*
 * Defines public string constants in three runs: element names whose values mostly repeat the
 * identifier, area and package names made of space-separated words, and viewpoint names each
 * followed by numbered package names. Spaces, hyphens and an ampersand appear only in values, so
 * callers must use the constants rather than rebuild strings from member names. Values are plain
 * const strings compared exactly, and because they are inlined into callers at compile time, a
 * changed value reaches other assemblies only after they are rebuilt.
 */
namespace GARVELIO.MelveRel.CommonClass;

public class UAFStereotypeConst
{
    /// <summary>
    /// Many Actual-prefixed names here have a plain counterpart later in the class, such as
    /// ActualRisk and Risk or ActualLocation and Location. Each is a separate string, so matching
    /// one never matches the other.
    /// </summary>
    public const string ActualPropertySet = "ActualPropertySet";

    public const string ActualMeasurementSet = "ActualMeasurementSet";

    public const string ActualStrategicPhase = "ActualStrategicPhase";

    public const string ActualEnduringTask = "ActualEnduringTask";

    public const string ActualEnterprisePhase = "ActualEnterprisePhase";

    public const string ActualPost = "ActualPost";

    public const string ActualOrganization = "ActualOrganization";

    public const string ActualResourceRole = "ActualResourceRole";

    public const string ActualOrganizationRole = "ActualOrganizationRole";

    public const string ActualPerson = "ActualPerson";

    public const string ActualProject = "ActualProject";

    public const string ActualProjectMilestone = "ActualProjectMilestone";

    public const string ActualProjectMilestoneRole = "ActualProjectMilestoneRole";

    public const string ActualProjectRole = "ActualProjectRole";

    public const string ActualResponsibility = "ActualResponsibility";

    public const string ActualResource = "ActualResource";

    public const string Alias = "Alias";

    public const string ActualOutcome = "ActualOutcome";

    public const string ActualEffect = "ActualEffect";

    public const string ActualRisk = "ActualRisk";

    public const string ActualLocation = "ActualLocation";

    public const string ActualEnvironment = "ActualEnvironment";

    public const string ActualCondition = "ActualCondition";

    /// <summary>
    /// ArchitectureMetadata and Metadata are distinct keys; exact comparison does not treat the
    /// shorter as matching the longer.
    /// </summary>
    public const string ArchitectureMetadata = "ArchitectureMetadata";

    public const string ActualService = "ActualService";

    public const string ActualMeaurement = "ActualMeasurement";

    public const string Concern = "Concern";

    public const string CapabilityRole = "CapabilityRole";

    public const string Capability = "Capability";

    public const string Competence = "Competence";

    public const string CapabilityConfiguration = "CapabilityConfiguration";

    public const string Challenge = "Challenge";

    public const string Condition = "Condition";

    public const string Definition = "Definition";

    public const string Driver = "Driver";

    public const string EnterpriseMission = "EnterpriseMission";

    public const string Exhibits = "Exhibits";

    public const string EnterpriseGoal = "EnterpriseGoal";

    public const string EnterpriseObjective = "EnterpriseObjective";

    public const string EnterpriseVision = "EnterpriseVision";

    public const string Effect = "Effect";

    /// <summary>
    /// A member named Environment hides System.Environment for any code written inside this class,
    /// so such code would have to write global::System.Environment. Callers outside refer to
    /// UAFStereotypeConst.Environment and are unaffected.
    /// </summary>
    public const string Environment = "Environment";

    public const string Forecast = "Forecast";

    public const string FieldedCapability = "FieldedCapability";

    public const string Function = "Function";

    public const string GeoPoliticalExtentType = "GeoPoliticalExtentType";

    public const string HighLevelOperationalConcept = "HighLevelOperationalConcept";

    public const string ISO8601DateTime = "ISO8601DateTime";

    public const string InformationModel = "InformationModel";

    public const string Information = "Information";

    public const string IsCapableToPerform = "IsCapableToPerform";

    public const string KnownResource = "KnownResource";

    public const string Location = "Location";

    public const string MeasurementSet = "MeasurementSet";

    public const string Metadata = "Metadata";

    public const string NaturalResource = "NaturalResource";

    public const string Measurement = "Measurement";

    public const string MeasurableElement = "MeasurableElement";

    public const string MotivationalElement = "MotivationalElement";

    public const string MapsToCapability = "MapsToCapability";

    public const string Organization = "Organization";

    public const string Opportunity = "Opportunity";

    public const string OperationalPerformer = "OperationalPerformer";

    public const string OperationalInterface = "OperationalInterface";

    /// <summary>
    /// OperationalInformation has no spaces, while OperationalInformationPackage further down holds
    /// "Operational Information Package". Even where the words match, the two strings cannot be
    /// derived from each other.
    /// </summary>
    public const string OperationalInformation = "OperationalInformation";

    public const string OperationalArchitecture = "OperationalArchitecture";

    public const string OperationalSignal = "OperationalSignal";

    public const string OperationalConstraint = "OperationalConstraint";

    public const string OperationalActivity = "OperationalActivity";

    public const string OperationalExchange = "OperationalExchange";

    public const string ProjectStatus = "ProjectStatus";

    public const string ProjectActivity = "ProjectActivity";

    /// <summary>
    /// Project, Projects and ProjectViewpoint hold three different strings: "Project", "Projects"
    /// and "Project Viewpoint".
    /// </summary>
    public const string Project = "Project";

    public const string ProjectMilestone = "ProjectMilestone";

    public const string Person = "Person";

    public const string Phases = "Phases";

    public const string Post = "Post";

    public const string Protocol = "Protocol";

    public const string ProtocolStack = "ProtocolStack";

    public const string ProvidedServiceLevel = "ProvidedServiceLevel";

    public const string Responsibility = "Responsibility";

    public const string ResourceService = "ResourceService";

    public const string ResourceArtifact = "ResourceArtifact";

    public const string ResourceArchitecture = "ResourceArchitecture";

    public const string ResourceMitigation = "ResourceMitigation";

    public const string ResponsibleFor = "ResponsibleFor";

    /// <summary>
    /// Resource, Resources, ActualResource and ActualResources give four different strings. The
    /// last, "Actual Resources", has a space, unlike the space-free "ActualResource".
    /// </summary>
    public const string Resource = "Resource";

    public const string ResourceRole = "ResourceRole";

    public const string ResourceInformation = "ResourceInformation";

    public const string ResourceServiceInterface = "ResourceServiceInterface";

    public const string ResourceInterface = "ResourceInterface";

    public const string ResourceSignal = "ResourceSignal";

    public const string ResourceConstraint = "ResourceConstraint";

    public const string Risk = "Risk";

    public const string RequiredServiceLevel = "RequiredServiceLevel";

    public const string ResourceExchange = "ResourceExchange";

    /// <summary>
    /// Inside this class the simple name System refers to this constant rather than the System
    /// namespace, so any code added here must write global::System to reach framework types.
    /// References from other classes are unaffected.
    /// </summary>
    public const string System = "System";

    public const string Software = "Software";

    public const string StrategicPhase = "StrategicPhase";

    public const string Standard = "Standard";

    public const string SecurityEnclave = "SecurityEnclave";

    public const string SecurityRisk = "SecurityRisk";

    public const string SecurityControlFamily = "SecurityControlFamily";

    public const string SecurityControl = "SecurityControl";

    public const string SecurityConstraint = "SecurityConstraint";

    public const string SecurityProcess = "SecurityProcess";

    /// <summary>
    /// Service here and Services, the area name, differ by one letter and are different strings.
    /// </summary>
    public const string Service = "Service";

    public const string ServiceInterface = "ServiceInterface";

    public const string ServiceArchitecture = "ServiceArchitecture";

    public const string ServiceSignal = "ServiceSignal";

    public const string ServicePolicy = "ServicePolicy";

    public const string ServiceContract = "ServiceContract";

    public const string ServiceFunction = "ServiceFunction";

    public const string SameAs = "SameAs";

    public const string StrategicInformation = "StrategicInformation";

    public const string StrategicConstraint = "StrategicConstraint";

    public const string StatusIndicators = "StatusIndicators";

    public const string StandardOperationalActivity = "StandardOperationalActivity";

    public const string ServiceExchange = "ServiceExchange";

    public const string TimeLine = "TimeLine";

    public const string Technology = "Technology";

    public const string ValueStream = "ValueStream";

    public const string View = "View";

    public const string Viewpoint = "Viewpoint";

    public const string ValueItem = "ValueItem";

    public const string VisionStatement = "VisionStatement";

    public const string WholeLifeEnterprise = "WholeLifeEnterprise";

    public const string WholeLifeConfiguration = "WholeLifeConfiguration";

    public const string FillsPost = "FillsPost";

    public const string OperationalAgent = "OperationalAgent";

    public const string ResourcePerformer = "ResourcePerformer";

    /// <summary>
    /// From here on, values are display names with spaces rather than the identifier, so
    /// ArchitectureManagementConnectivityPackage holds "Architecture Management Connectivity
    /// Package". Each area constant is followed by its "&lt;area&gt; &lt;aspect&gt; Package"
    /// entries. Architecture Management has eleven of these: Connectivity, Constraints,
    /// Information, Motivation, Parameters, Processes, Roadmap, States, Structure, Taxonomy and
    /// Traceability, with no Sequences package.
    /// </summary>
    public const string ArchitectureManagement = "Architecture Management";

    public const string ArchitectureManagementConnectivityPackage =
        "Architecture Management Connectivity Package";

    public const string ArchitectureManagementConstraintsPackage =
        "Architecture Management Constraints Package";

    public const string ArchitectureManagementInformationPackage =
        "Architecture Management Information Package";

    public const string ArchitectureManagementMotivationPackage =
        "Architecture Management Motivation Package";

    public const string ArchitectureManagementParametersPackage =
        "Architecture Management Parameters Package";

    public const string ArchitectureManagementProcessesPackage =
        "Architecture Management Processes Package";

    public const string ArchitectureManagementRoadmapPackage =
        "Architecture Management Roadmap Package";

    public const string ArchitectureManagementStatesPackage =
        "Architecture Management States Package";

    public const string ArchitectureManagementStructurePackage =
        "Architecture Management Structure Package";

    public const string ArchitectureManagementTaxonomyPackage =
        "Architecture Management Taxonomy Package";

    public const string ArchitectureManagementTraceabilityPackage =
        "Architecture Management Traceability Package";

    /// <summary>
    /// The value contains an ampersand and differs from the identifier, and unlike the other area
    /// names no package entries follow it in the class.
    /// </summary>
    public const string SummaryAndOverview = "Summary & Overview";

    /// <summary>
    /// The area value is "Strategy", but its packages start with "Strategic". Appending an aspect
    /// to this constant gives "Strategy Information Package", which matches nothing here, so use
    /// the package constants directly. Strategy has the same eleven packages as Architecture
    /// Management, with no Sequences package.
    /// </summary>
    public const string Strategy = "Strategy";

    public const string StrategicInformationPackage = "Strategic Information Package";

    public const string StrategicParametersPackage = "Strategic Parameters Package";

    public const string StrategicRoadmapPackage = "Strategic Roadmap Package";

    public const string StrategicTaxonomyPackage = "Strategic Taxonomy Package";

    public const string StrategicConnectivityPackage = "Strategic Connectivity Package";

    public const string StrategicConstraintsPackage = "Strategic Constraints Package";

    public const string StrategicMotivationPackage = "Strategic Motivation Package";

    public const string StrategicProcessesPackage = "Strategic Processes Package";

    public const string StrategicStatesPackage = "Strategic States Package";

    public const string StrategicStructurePackage = "Strategic Structure Package";

    public const string StrategicTraceabilityPackage = "Strategic Traceability Package";

    /// <summary>
    /// Here the area value equals the package prefix, so "Operational" plus " Taxonomy Package"
    /// gives the value of OperationalTaxonomyPackage. Operational has eleven packages, including
    /// Sequences but no Roadmap.
    /// </summary>
    public const string Operational = "Operational";

    public const string OperationalInformationPackage = "Operational Information Package";

    public const string OperationalParametersPackage = "Operational Parameters Package";

    public const string OperationalSequencesPackage = "Operational Sequences Package";

    public const string OperationalTaxonomyPackage = "Operational Taxonomy Package";

    public const string OperationalConnectivityPackage = "Operational Connectivity Package";

    public const string OperationalConstraintsPackage = "Operational Constraints Package";

    public const string OperationalMotivationPackage = "Operational Motivation Package";

    public const string OperationalProcessesPackage = "Operational Processes Package";

    public const string OperationalStatesPackage = "Operational States Package";

    public const string OperationalStructurePackage = "Operational Structure Package";

    public const string OperationalTraceabilityPackage = "Operational Traceability Package";

    /// <summary>
    /// Services, Personnel and Resources each define all twelve aspects, which are the eleven
    /// Architecture Management aspects plus Sequences.
    /// </summary>
    public const string Services = "Services";

    public const string ServicesInformationPackage = "Services Information Package";

    public const string ServicesParametersPackage = "Services Parameters Package";

    public const string ServicesSequencesPackage = "Services Sequences Package";

    public const string ServicesRoadmapPackage = "Services Roadmap Package";

    public const string ServicesTaxonomyPackage = "Services Taxonomy Package";

    public const string ServicesConnectivityPackage = "Services Connectivity Package";

    public const string ServicesConstraintsPackage = "Services Constraints Package";

    public const string ServicesMotivationPackage = "Services Motivation Package";

    public const string ServicesProcessesPackage = "Services Processes Package";

    public const string ServicesStatesPackage = "Services States Package";

    public const string ServicesStructurePackage = "Services Structure Package";

    public const string ServicesTraceabilityPackage = "Services Traceability Package";

    public const string Personnel = "Personnel";

    public const string PersonnelInformationPackage = "Personnel Information Package";

    public const string PersonnelParametersPackage = "Personnel Parameters Package";

    public const string PersonnelSequencesPackage = "Personnel Sequences Package";

    public const string PersonnelRoadmapPackage = "Personnel Roadmap Package";

    public const string PersonnelTaxonomyPackage = "Personnel Taxonomy Package";

    public const string PersonnelConnectivityPackage = "Personnel Connectivity Package";

    public const string PersonnelConstraintsPackage = "Personnel Constraints Package";

    public const string PersonnelMotivationPackage = "Personnel Motivation Package";

    public const string PersonnelProcessesPackage = "Personnel Processes Package";

    public const string PersonnelStatesPackage = "Personnel States Package";

    public const string PersonnelStructurePackage = "Personnel Structure Package";

    public const string PersonnelTraceabilityPackage = "Personnel Traceability Package";

    public const string Resources = "Resources";

    public const string ResourcesInformationPackage = "Resources Information Package";

    public const string ResourcesParametersPackage = "Resources Parameters Package";

    public const string ResourcesSequencesPackage = "Resources Sequences Package";

    public const string ResourcesRoadmapPackage = "Resources Roadmap Package";

    public const string ResourcesTaxonomyPackage = "Resources Taxonomy Package";

    public const string ResourcesConnectivityPackage = "Resources Connectivity Package";

    public const string ResourcesConstraintsPackage = "Resources Constraints Package";

    public const string ResourcesMotivationPackage = "Resources Motivation Package";

    public const string ResourcesProcessesPackage = "Resources Processes Package";

    public const string ResourcesStatesPackage = "Resources States Package";

    public const string ResourcesStructurePackage = "Resources Structure Package";

    public const string ResourcesTraceabilityPackage = "Resources Traceability Package";

    /// <summary>
    /// Security defines nine packages and has no Sequences, Roadmap or States entry.
    /// </summary>
    public const string Security = "Security";

    public const string SecurityInformationPackage = "Security Information Package";

    public const string SecurityParametersPackage = "Security Parameters Package";

    public const string SecurityTaxonomyPackage = "Security Taxonomy Package";

    public const string SecurityConnectivityPackage = "Security Connectivity Package";

    public const string SecurityConstraintsPackage = "Security Constraints Package";

    public const string SecurityMotivationPackage = "Security Motivation Package";

    public const string SecurityProcessesPackage = "Security Processes Package";

    public const string SecurityStructurePackage = "Security Structure Package";

    public const string SecurityTraceabilityPackage = "Security Traceability Package";

    /// <summary>
    /// Projects defines seven packages: Roadmap, Parameters, Taxonomy, Connectivity, Processes,
    /// Structure and Traceability.
    /// </summary>
    public const string Projects = "Projects";

    public const string ProjectsRoadmapPackage = "Projects Roadmap Package";

    public const string ProjectsParametersPackage = "Projects Parameters Package";

    public const string ProjectsTaxonomyPackage = "Projects Taxonomy Package";

    public const string ProjectsConnectivityPackage = "Projects Connectivity Package";

    public const string ProjectsProcessesPackage = "Projects Processes Package";

    public const string ProjectsStructurePackage = "Projects Structure Package";

    public const string ProjectsTraceabilityPackage = "Projects Traceability Package";

    /// <summary>
    /// Standards defines five packages: Roadmap, Parameters, Taxonomy, Structure and Traceability.
    /// </summary>
    public const string Standards = "Standards";

    public const string StandardsRoadmapPackage = "Standards Roadmap Package";

    public const string StandardsParametersPackage = "Standards Parameters Package";

    public const string StandardsTaxonomyPackage = "Standards Taxonomy Package";

    public const string StandardsStructurePackage = "Standards Structure Package";

    public const string StandardsTraceabilityPackage = "Standards Traceability Package";

    /// <summary>
    /// Actual Resources defines four packages (Parameters, Taxonomy, Structure and Connectivity),
    /// and its two-word prefix carries into each package value.
    /// </summary>
    public const string ActualResources = "Actual Resources";

    public const string ActualResourcesParametersPackage = "Actual Resources Parameters Package";

    public const string ActualResourcesTaxonomyPackage = "Actual Resources Taxonomy Package";

    public const string ActualResourcesStructurePackage = "Actual Resources Structure Package";

    public const string ActualResourcesConnectivityPackage =
        "Actual Resources Connectivity Package";

    /// <summary>
    /// From here each viewpoint name, "&lt;name&gt; Viewpoint", is followed by numbered package
    /// names. An underscore in the identifier stands for the hyphen in the value, and letter
    /// suffixes are kept: AV_1Package holds "AV-1 Package" and OV_6aPackage holds "OV-6a Package".
    /// The package codes are not derived from the viewpoint name, so each must be used as written.
    /// </summary>
    public const string AllViewsViewpoint = "All Views Viewpoint";

    public const string AV_1Package = "AV-1 Package";

    public const string AV_2Package = "AV-2 Package";

    /// <summary>
    /// Seven packages follow, CV-1 through CV-7.
    /// </summary>
    public const string CapabilityViewpoint = "Capability Viewpoint";

    public const string CV_1Package = "CV-1 Package";

    public const string CV_2Package = "CV-2 Package";

    public const string CV_3Package = "CV-3 Package";

    public const string CV_4Package = "CV-4 Package";

    public const string CV_5Package = "CV-5 Package";

    public const string CV_6Package = "CV-6 Package";

    public const string CV_7Package = "CV-7 Package";

    public const string DataAndInformationViewpoint = "Data and Information Viewpoint";

    public const string DIV_1Package = "DIV-1 Package";

    public const string DIV_2Package = "DIV-2 Package";

    public const string DIV_3Package = "DIV-3 Package";

    /// <summary>
    /// OV runs 1 to 5, then 6a, 6b and 6c, then 7, giving nine packages.
    /// </summary>
    public const string OperationalViewpoint = "Operational Viewpoint";

    public const string OV_1Package = "OV-1 Package";

    public const string OV_2Package = "OV-2 Package";

    public const string OV_3Package = "OV-3 Package";

    public const string OV_4Package = "OV-4 Package";

    public const string OV_5Package = "OV-5 Package";

    public const string OV_6aPackage = "OV-6a Package";

    public const string OV_6bPackage = "OV-6b Package";

    public const string OV_6cPackage = "OV-6c Package";

    public const string OV_7Package = "OV-7 Package";

    /// <summary>
    /// SV runs 1 to 9, then 10a, 10b and 10c, then 11 and 12, giving fourteen packages.
    /// </summary>
    public const string SystemsViewpoint = "Systems Viewpoint";

    public const string SV_1Package = "SV-1 Package";

    public const string SV_2Package = "SV-2 Package";

    public const string SV_3Package = "SV-3 Package";

    public const string SV_4Package = "SV-4 Package";

    public const string SV_5Package = "SV-5 Package";

    public const string SV_6Package = "SV-6 Package";

    public const string SV_7Package = "SV-7 Package";

    public const string SV_8Package = "SV-8 Package";

    public const string SV_9Package = "SV-9 Package";

    public const string SV_10aPackage = "SV-10a Package";

    public const string SV_10bPackage = "SV-10b Package";

    public const string SV_10cPackage = "SV-10c Package";

    public const string SV_11Package = "SV-11 Package";

    public const string SV_12Package = "SV-12 Package";

    public const string StandardsViewpoint = "Standards Viewpoint";

    public const string StdV_1Package = "StdV-1 Package";

    public const string StdV_2Package = "StdV-2 Package";

    public const string ProjectViewpoint = "Project Viewpoint";

    public const string PV_1Package = "PV-1 Package";

    public const string PV_2Package = "PV-2 Package";

    public const string PV_3Package = "PV-3 Package";

    /// <summary>
    /// SvcV has thirteen packages: 1, 2, 3a, 3b, 4 to 9, and 10a to 10c.
    /// </summary>
    public const string ServicesViewpoint = "Services Viewpoint";

    public const string SvcV_1Package = "SvcV-1 Package";

    public const string SvcV_2Package = "SvcV-2 Package";

    public const string SvcV_3aPackage = "SvcV-3a Package";

    public const string SvcV_3bPackage = "SvcV-3b Package";

    public const string SvcV_4Package = "SvcV-4 Package";

    public const string SvcV_5Package = "SvcV-5 Package";

    public const string SvcV_6Package = "SvcV-6 Package";

    public const string SvcV_7Package = "SvcV-7 Package";

    public const string SvcV_8Package = "SvcV-8 Package";

    public const string SvcV_9Package = "SvcV-9 Package";

    public const string SvcV_10aPackage = "SvcV-10a Package";

    public const string SvcV_10bPackage = "SvcV-10b Package";

    public const string SvcV_10cPackage = "SvcV-10c Package";

    /// <summary>
    /// From here identifiers also put an underscore before Package, yet the value has no matching
    /// character: NAV_1_Package holds "NAV-1 Package" and NOV_6a_Package holds "NOV-6a Package".
    /// These N-prefixed codes are distinct from the earlier ones, so "NOV-1 Package" never equals
    /// "OV-1 Package".
    /// </summary>
    public const string NATOAllViewViewpoint = "NATO All View Viewpoint";

    public const string NAV_1_Package = "NAV-1 Package";

    public const string NAV_2_Package = "NAV-2 Package";

    public const string NATOCapabilityViewpoint = "NATO Capability Viewpoint";

    public const string NCV_1_Package = "NCV-1 Package";

    public const string NCV_2_Package = "NCV-2 Package";

    public const string NCV_3_Package = "NCV-3 Package";

    public const string NCV_4_Package = "NCV-4 Package";

    public const string NCV_5_Package = "NCV-5 Package";

    public const string NCV_6_Package = "NCV-6 Package";

    public const string NCV_7_Package = "NCV-7 Package";

    public const string NATOOperationalViewpoint = "NATO Operational Viewpoint";

    public const string NOV_1_Package = "NOV-1 Package";

    public const string NOV_2_Package = "NOV-2 Package";

    public const string NOV_3_Package = "NOV-3 Package";

    public const string NOV_4_Package = "NOV-4 Package";

    public const string NOV_5_Package = "NOV-5 Package";

    public const string NOV_6a_Package = "NOV-6a Package";

    public const string NOV_6b_Package = "NOV-6b Package";

    public const string NOV_6c_Package = "NOV-6c Package";

    public const string NOV_7_Package = "NOV-7 Package";

    public const string NATOSystemsViewpoint = "NATO Systems Viewpoint";

    public const string NSV_1_Package = "NSV-1 Package";

    public const string NSV_2_Package = "NSV-2 Package";

    public const string NSV_3_Package = "NSV-3 Package";

    public const string NSV_4_Package = "NSV-4 Package";

    public const string NSV_5_Package = "NSV-5 Package";

    public const string NSV_6_Package = "NSV-6 Package";

    public const string NSV_7_Package = "NSV-7 Package";

    public const string NSV_8_Package = "NSV-8 Package";

    public const string NSV_9_Package = "NSV-9 Package";

    public const string NSV_10a_Package = "NSV-10a Package";

    public const string NSV_10b_Package = "NSV-10b Package";

    public const string NSV_10c_Package = "NSV-10c Package";

    public const string NSV_11_Package = "NSV-11 Package";

    public const string NSV_12_Package = "NSV-12 Package";

    public const string NATOTechnicalViewpoint = "NATO Technical Viewpoint";

    public const string NTV_1_Package = "NTV-1 Package";

    public const string NTV_2_Package = "NTV-2 Package";

    public const string NATOProgrammeViewpoint = "NATO Programme Viewpoint";

    public const string NPV_1_Package = "NPV-1 Package";

    public const string NPV_2_Package = "NPV-2 Package";

    /// <summary>
    /// The identifier's underscore becomes a hyphen, giving "NATO Service-Oriented Viewpoint".
    /// ServiceOrientedViewpoint below holds "Service Oriented Viewpoint", with a space and no
    /// prefix, so the two names are not interchangeable.
    /// </summary>
    public const string NATOService_OrientedViewpoint = "NATO Service-Oriented Viewpoint";

    public const string NSOV_1_Package = "NSOV-1 Package";

    public const string NSOV_2_Package = "NSOV-2 Package";

    public const string NSOV_3_Package = "NSOV-3 Package";

    public const string NSOV_4_Package = "NSOV-4 Package";

    public const string NSOV_5_Package = "NSOV-5 Package";

    /// <summary>
    /// The StV codes here differ by one letter from the StdV codes under Standards Viewpoint, so
    /// "StV-1 Package" and "StdV-1 Package" are different values.
    /// </summary>
    public const string StrategicViewpoint = "Strategic Viewpoint";

    public const string StV_1_Package = "StV-1 Package";

    public const string StV_2_Package = "StV-2 Package";

    public const string StV_3_Package = "StV-3 Package";

    public const string StV_4_Package = "StV-4 Package";

    public const string StV_5_Package = "StV-5 Package";

    public const string StV_6_Package = "StV-6 Package";

    public const string TechnicalStandardsViewpoint = "Technical Standards Viewpoint";

    public const string TV_1_Package = "TV-1 Package";

    public const string TV_2_Package = "TV-2 Package";

    public const string AcquisitionViewpoint = "Acquisition Viewpoint";

    public const string AcV_1_Package = "AcV-1 Package";

    public const string AcV_2_Package = "AcV-2 Package";

    /// <summary>
    /// SOV has seven packages: 1, 2, 3, 4a, 4b, 4c and 5.
    /// </summary>
    public const string ServiceOrientedViewpoint = "Service Oriented Viewpoint";

    public const string SOV_1_Package = "SOV-1 Package";

    public const string SOV_2_Package = "SOV-2 Package";

    public const string SOV_3_Package = "SOV-3 Package";

    public const string SOV_4a_Package = "SOV-4a Package";

    public const string SOV_4b_Package = "SOV-4b Package";

    public const string SOV_4c_Package = "SOV-4c Package";

    public const string SOV_5_Package = "SOV-5 Package";
}
