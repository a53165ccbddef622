/*
 * Gathers fixed id strings for MODAF view kinds into one class, so other code can name a view by a
 * constant instead of repeating a literal. The constants are grouped by view-family prefix (AV,
 * StV, OV, SV, TV, AcV, SOV) and hold text written in GUID form. Because they are const, C# copies
 * each value into every assembly that uses it at compile time. A changed value therefore only
 * reaches callers in other assemblies after those assemblies are rebuilt.
 */
namespace GARVELIO.MelveRel.CommonClass
{
    /// <summary>
    /// Has no instance members, so creating an instance gains nothing. Callers read values through
    /// the class name, as in MODAFDiagramingConst.OV_1FreeForm.
    /// </summary>
    public class MODAFDiagramingConst
    {
        #region MODAF-元素Id

        /// <summary>
        /// The values are plain strings, so a match against a stored id is a text comparison.
        /// String equality with == in C# is ordinal and case-sensitive, so the stored text must use
        /// the same letter case.
        /// </summary>
        public const string AV_1OverviewandSummaryInformation = "ba5a430e-96f6-44eb-b403-2d25c7a729dc";
        public const string AV_2IntegratedDictionary = "6a287abd-89cb-0ff0-2900-d9482418ffdd";

        public const string StV_1EnterpriseVision = "668bc29a-56ae-4c87-a718-97b6f2b6208f";
        public const string StV_2CapabilityTaxonomy = "5c4e9fc2-9ae6-4f52-b093-37a43317d555";
        public const string StV_3CapabilityPhasing = "2e162a53-3560-4a43-9e0f-c42f0814dbad";
        public const string StV_4CapabilityDependencies = "c8b8c39e-fc3c-4fc0-8dba-4c464b9870c4";
        /// <summary>
        /// The two StV_5 entries hold different strings. Code that means the Typical variant must
        /// use this constant, not the one below; the shared StV_5 prefix alone does not pick one
        /// id.
        /// </summary>
        public const string StV_5CapabilitytoOrganizationalDeploymentMappingTypical = "8e55eedd-2221-4236-874c-1f156b41e448";
        public const string StV_5CapabilitytoOrganizationalDeploymentMapping = "dc196501-a0ed-453f-9774-dba31ec05106";
        public const string StV_6OperationalActivitytoCapabilityMapping = "51b79e44-2fc2-414e-a8c5-16a45220b678";

        /// <summary>
        /// OV_1 has two entries with distinct values, and the same happens for OV_2, OV_3, OV_5 and
        /// OV_6a. Each pair names two separate ids.
        /// </summary>
        public const string OV_1FreeForm = "a8781b54-e71a-4c91-b73a-d5bd5f0f696c";
        public const string OV_1High_LevelOperationalConceptGraphic = "f7e31f71-fa37-4bf2-920f-2658eb14aa37";
        public const string OV_2OperationalNodeInternalRelationshipDescription = "96709f92-dddf-4a5b-bf4a-78334d56623a";
        public const string OV_2OperationalNodeRelationshipDescription = "dde931bc-7be3-4cb8-ac29-8039d7c964e5";
        public const string OV_3Role_basedOperationalInformationExchangeMatrix = "63acafd8-2202-4d2b-a628-69c715d324b2";
        public const string OV_3OperationalInformationExchangeMatrix = "05f0aba0-7ae9-4691-a73d-6fd7c9e36e9d";
        public const string OV_4OrganizationalRelationshipsChart = "48c2d579-7b1b-4092-bce4-91fcd6e031c9";
        public const string OV_5OperationalActivityFlowModel = "d07df004-be80-4b17-96b3-ba8c7a99f9c1";
        public const string OV_5OperationalActivityModel = "a384b7e3-ccf1-4982-9939-ee58f5aaa716";
        /// <summary>
        /// Both OV_6a constants share a prefix but differ in value, so a switch over ids needs a
        /// separate case for each of them.
        /// </summary>
        public const string OV_6aOperationalRulesModel = "f2b236d6-bfd2-d8d8-4624-10237eef0dda";
        public const string OV_6aOperationalNodeParametric = "89cbe055-ba07-48dd-bffd-78837a4258ff";
        public const string OV_6bOperationalStateTransitionDescription = "5234c161-95fb-4717-af61-8ca67a4b6216";
        public const string OV_6cOperationalEvent_TraceDescription = "c450db11-1aa8-47c2-bea9-bf02e37e8a15";
        public const string OV_7InformationModel = "ca604050-63f7-47e4-8792-d4c859816d00";

        /// <summary>
        /// The SV numbers run from SV_1 to SV_12. Several numbers carry two or four variants, and
        /// each variant has its own string.
        /// </summary>
        public const string SV_1ResourceInternalInteractionSpecification = "415b8be9-58fe-4716-8fec-219527c10aa1";
        public const string SV_1ResourceInteractionSpecification = "345c7c05-6d23-4412-b95a-e8b1c605df0d";
        public const string SV_2ResourceInternalCommunicationsDescription = "863babf0-0570-4190-adb3-f5b6937402ae";
        public const string SV_2ResourceCommunicationsDescription = "6110a26f-cb50-4d2c-af5e-413497dc2ea8";
        public const string SV_3ResourceInteractionMatrix = "f15fddb3-d85c-4349-a87a-85891a903880";
        public const string SV_4FunctionalityDescriptionFlow = "49a46ca2-394a-4668-b5d7-654194358270";
        public const string SV_4FunctionalityDescription = "c8df89db-124a-4d7c-8cea-53916bc4a91b";
        public const string SV_5FunctiontoOperationalActivityTraceabilityMatrix = "bd48cff7-5f0d-4f50-8f0a-4bb0efb2db30";
        public const string SV_6SystemsDataExchangeMatrix = "23b0b784-2883-429b-b0d2-31fdee3aceef";
        public const string SV_6Role_basedSystemDataExchangeMatrix = "ccdf1ec6-7561-46c9-ad9c-be0fca126e1d";
        /// <summary>
        /// The four SV_7 constants cover Typical and Actual, each in a flat and a Hierarchical
        /// form. Their values differ, so choose by the full name.
        /// </summary>
        public const string SV_7ResourcePerformanceTypicalParametersMatrix = "827c8784-5610-4004-a984-a08fe4708b25";
        public const string SV_7ResourcePerformanceTypicalParametersMatrixHierarchical = "3cd87663-214d-4c41-9b00-e38490705d96";
        public const string SV_7ResourcePerformanceActualParametersMatrix = "9d99635d-65fb-4e7d-b2fc-4a3c50b6d35d";
        public const string SV_7ResourcePerformanceActualParametersMatrixHierarchical = "16edcd24-8cb9-4908-8e7b-d514b20a09be";
        public const string SV_8CapabilityConfigurationManagement = "9c7e1ce0-eaac-4927-9cb6-341caee82199";
        public const string SV_9TechnologyandSkillsForecast = "d3964c03-f819-406a-ada3-1bff2661f530";
        public const string SV_10aResourceConstraintsSpecification = "a1e5f305-5082-4df8-98ed-e7033b82fee8";
        public const string SV_10aResourceParametric = "8fd5b8a1-bcc4-4186-8604-a438d26e06b6";
        public const string SV_10bResourceStateTransitionDescription = "34fa6bc6-34b6-4f50-80bf-e29f2ef0e2f1";
        public const string SV_10cResourceEvent_TraceDescription = "2f95b145-517c-132b-fd6b-35953fb282c5";
        public const string SV_11PhysicalSchema = "56facc29-59ac-409c-ab27-33d5d5939d6e";
        public const string SV_12ServiceProvision = "79df9a3d-e099-42a6-8133-fb1f408d475d";

        /// <summary>
        /// TV_2 is declared before TV_1. The declaration order of const fields has no effect on
        /// their values or on how callers resolve them.
        /// </summary>
        public const string TV_2StandardsForecast = "c5966b6b-4185-43a8-a219-15b76ae063ed";
        public const string TV_1StandardsProfile = "54d87ac9-e522-4a4f-8513-7bbad4e68b65";

        /// <summary>
        /// AcV_1 has two entries with different values, followed by a single AcV_2.
        /// </summary>
        public const string AcV_1ResponsibilityMatrix = "e15f4bd4-ab58-4677-8ac7-250359e985fd";
        public const string AcV_1AcquisitionClusters = "b3f76269-e1be-422f-b8f0-029dd5e21e57";
        public const string AcV_2ProgrammeTimelines = "0aa4b202-4ff1-46d8-a405-42849f7568d9";

        /// <summary>
        /// The SOV entries include paired SOV_2, SOV_4a and SOV_5 variants, each with its own
        /// string. Matching on the number prefix alone cannot tell the members of a pair apart.
        /// </summary>
        public const string SOV_1ServiceTaxonomy = "5cc5efab-c754-4904-ac41-519853912db7";
        public const string SOV_2ServiceInterfaceInternalSpecification = "99c2d224-33c9-4e4a-a90d-8bae951df542";
        public const string SOV_2ServiceInterfaceSpecification = "ff8628e4-3115-424d-bb11-515e4c22d6e7";
        public const string SOV_3CapabilitytoServicesMapping = "aa40b5bf-8113-41a2-b337-00538da047d5";
        public const string SOV_4aServicesParametric = "13f8eb33-70f0-4e95-b315-b39d364aed69";
        public const string SOV_4aServiceConstraints = "7129276d-2f5e-4c55-aece-af42cbd0d86b";
        public const string SOV_4bServiceStateModel = "427f7345-e48c-434e-aba0-e94f7ddb656f";
        public const string SOV_4cServiceInteractionSpecification = "132ab03c-180a-433f-893a-1455e4a18964";
        public const string SOV_5ServiceFunctionalityDescription = "fa4e1e3f-4bf9-43a2-92e9-be051af67ea6";
        public const string SOV_5ServiceFunctionalityFlow = "a2f08fd4-ea2b-4760-9660-d45036e1debe";

        #endregion
    }
}
