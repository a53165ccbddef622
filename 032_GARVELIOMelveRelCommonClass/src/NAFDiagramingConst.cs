/*
 * Collects fixed GUID-form id strings for NAF view kinds, grouped by prefix (NAV, NCV, NOV, NSV,
 * NTV, NPV, NSOV), so callers can refer to a view through a named constant. The values are const,
 * so the compiler copies them into each assembly that references them. An edited value reaches
 * callers in other assemblies only after those assemblies are recompiled. A lookup that compares
 * these strings with == is case-sensitive, so stored ids must use the same lowercase text.
 */
namespace GARVELIO.MelveRel.CommonClass
{
    /// <summary>
    /// Only holds constants, so it is used through the class name, as in
    /// NAFDiagramingConst.NOV_1FreeForm; an instance adds nothing.
    /// </summary>
    public class NAFDiagramingConst
    {
        #region NAF-元素Id

        public const string NAV_1OverviewandSummaryInformation = "afb3e873-b371-4056-80a6-d6f2d2e9a551";
        public const string NAV_2IntegratedDictionary = "ffd70590-a0ec-4dc1-909c-5345ba72a9e8";

        /// <summary>
        /// The NCV entries run from NCV_1 to NCV_7. Only NCV_5 has two variants, Typical and plain,
        /// each with its own value.
        /// </summary>
        public const string NCV_1Vision = "f1b28097-bfbe-48c4-b8f0-6a5acb81d007";
        public const string NCV_2CapabilityTaxonomy = "63c8f4f9-019e-4817-bc0b-37b9653f2a39";
        public const string NCV_3CapabilityPhasing = "9a402ca7-a1b5-4219-8557-74bc805c76a9";
        public const string NCV_4CapabilityDependencies = "f03577ba-b550-4988-b955-25c4bb76c2fc";
        public const string NCV_5CapabilitytoOrganizationalDeploymentMappingTypical = "96f0d07f-a97a-4921-8c72-2ab22415434a";
        public const string NCV_5CapabilitytoOrganizationalDeploymentMapping = "9f368eb0-bd96-48a5-921f-5cf1f2f21360";
        public const string NCV_6CapabilitytoOperationalActivitiesMapping = "6eedc5ab-d9f7-4ee3-bce0-d40bd32cd415";
        public const string NCV_7CapabilitytoServicesMapping = "ccce7cc2-109d-4b53-8d4e-9687ff8e4b46";

        /// <summary>
        /// NOV_1, NOV_2, NOV_3, NOV_5 and NOV_6a each appear twice with different strings. Code
        /// must pick the exact constant, because the number prefix does not decide which id
        /// applies.
        /// </summary>
        public const string NOV_1FreeForm = "b1885cf4-3757-4e71-bb88-b6fc25d17e5b";
        public const string NOV_1High_LevelOperationalConceptDescription = "ad2be0b9-66f5-4989-a67e-b37881517297";
        public const string NOV_2OperationalNodeInternalConnectivityDescription = "967c4cf6-3338-4b13-b4fd-d1f63eba758e";
        public const string NOV_2OperationalNodeConnectivityDescription = "053ec57b-51a8-45dd-81b9-7ba4daed2f49";
        public const string NOV_3OperationalInformationRequirements = "571c52d9-145f-49ea-8e15-c40a7340b737";
        public const string NOV_3Role_basedOperationalInformationRequirements = "6a355bfb-5c3b-416c-a0e9-04e4fa771802";
        public const string NOV_4OrganizationalRelationshipsChart = "36187b1b-dd30-45b1-9f43-ad0ee5f6220a";
        public const string NOV_5OperationalActivityModel = "938fa92f-fb04-47cb-979f-417983a9d899";
        public const string NOV_5OperationalActivityFlowModel = "14ae2959-795c-4c02-9eaa-47b0a26b955e";
        /// <summary>
        /// The two NOV_6a constants differ in value, so code handling both needs a distinct branch
        /// for each.
        /// </summary>
        public const string NOV_6aOperationalNodeParametric = "9cdff41c-e4b3-4bdc-aba4-694469ed1fec";
        public const string NOV_6aOperationalRulesModel = "cf5c2351-482a-488a-8e6d-fdb9a3dd26db";
        public const string NOV_6bOperationalStateTransitionDescription = "da0f948f-c598-4ea4-a35e-7d8c449a786e";
        public const string NOV_6cOperationalEvent_TraceDescription = "641fa6dd-4320-45c7-ab6f-77395fc5a2c2";
        public const string NOV_7InformationModel = "11cfda1a-4481-47d3-946a-1520101efaac";

        /// <summary>
        /// The NSV entries span NSV_1 to NSV_12. Several numbers have an Internal or Flow variant
        /// next to the plain one, and each variant has a separate string.
        /// </summary>
        public const string NSV_1SystemsInterfaceInternalDescription = "e9c7cc56-9526-47b1-8367-c013e7b98df3";
        public const string NSV_1SystemsInterfaceDescription = "41fe1c5c-737c-481e-9334-f3ec4188b15c";
        public const string NSV_2SystemsInternalCommunicationsDescription = "34a2112c-4f4b-42e5-8c19-53ab4df96251";
        public const string NSV_2SystemsCommunicationsDescription = "d908c6c4-126b-4402-a066-399fa3a6000e";
        public const string NSV_3Systems_SystemsMatrix = "9424b256-c275-4b62-97f1-38300ae3dbdb";
        public const string NSV_4SystemsFunctionalityFlowDescription = "d27e2bef-0ed2-4a4f-a511-11343e534186";
        public const string NSV_4SystemsFunctionalityDescription = "8052a08e-8324-4277-b835-e58598fcee11";
        public const string NSV_5SystemsFunctiontoOperationalActivityTraceabilityMatrix = "1771535d-2d6f-40ae-a978-ec4120aef5d9";
        public const string NSV_6SystemsDataExchangeMatrix = "a9a11281-f7df-457e-8012-34f51cfa3f80";
        public const string NSV_6Role_basedDataExchangeMatrix = "289bd302-f71e-438e-bce3-992ed15aa937";
        /// <summary>
        /// The four NSV_7 constants split into Typical and Actual, each with a Hierarchical and a
        /// flat form. All four carry different values.
        /// </summary>
        public const string NSV_7SystemsTypicalQualityRequirementsDescriptionHierarchical = "c55ed66e-95b6-4acc-a0fd-eef85af1a4e4";
        public const string NSV_7SystemsTypicalQualityRequirementsDescription = "bfa092f2-2f0d-48de-8a70-9ffb3815dd7f";
        public const string NSV_7SystemsActualQualityRequirementsDescriptionHierarchical = "f18b4491-4a1e-4c84-a0f0-a911499532d6";
        public const string NSV_7SystemsActualQualityRequirementsDescripition = "48a31def-43a0-43c6-a27b-00fbde6fb1a1";
        public const string NSV_8SystemsEvolutionDescription = "c04eb9cd-bb25-4955-86c4-38593e9e95d9";
        public const string NSV_9TechnologyForecast = "f68c8a1e-4449-48dc-b6f6-8b16779412f0";
        public const string NSV_10aSystemsRulesModel = "7a220931-fcc4-480c-80e9-f941b3bf7931";
        public const string NSV_10aSystemsParametric = "37105990-711e-459a-b3f5-4e3f63d6c536";
        public const string NSV_10bSystemsStateTransitionDescription = "4605dd91-2750-4dcb-a4aa-5189df56e83e";
        public const string NSV_10cSystemsEvent_TraceDescription = "1fb88207-f19f-44e2-aaab-f41517109d8e";
        public const string NSV_11SystemDataModel = "3954dc5a-2c2a-46f5-8442-dd1b32b3cf0b";
        public const string NSV_12ServiceProvision = "1b900621-0605-49ef-b336-bbabc0568af0";

        /// <summary>
        /// NTV_2 precedes NTV_1 here. Order among const fields changes nothing for callers, who
        /// bind to the name.
        /// </summary>
        public const string NTV_2TechnicalStandardsForecast = "c5db6282-aab4-4ad8-90f0-6f2a8c06037b";
        public const string NTV_1TechnicalStandardsProfile = "9570928a-69ca-4005-b507-f254a7835162";

        /// <summary>
        /// NPV_1 has three entries with three distinct values, so a check for NPV_1 must test each
        /// of them.
        /// </summary>
        public const string NPV_1ProgrammePortfolioRelationships = "a411bc84-4786-46eb-ac2f-e93d5757b12e";
        public const string NPV_1ProgrammePortfolioRelationshipChart = "3a3a1592-2462-440e-8e83-9a64565fb61f";
        public const string NPV_1ResponsibilityMatrix = "486bcb28-29fe-4d30-9292-447ab6da461e";
        public const string NPV_2ProgrammetoCapabilityMapping = "aace7ed2-3551-4505-bc36-1c23a9596cdb";

        /// <summary>
        /// The NSOV entries pair up under NSOV_2 and NSOV_5, and each member of a pair has its own
        /// id string.
        /// </summary>
        public const string NSOV_1ServicesTaxonomy = "94489db7-8972-4e53-ab83-2e865d306464";
        public const string NSOV_2ServicesInternalDefinitions = "a02388a1-56d2-48a9-803c-abbbcdeda0b3";
        public const string NSOV_2ServicesDefinitions = "3361e672-7864-4e1e-a6a5-0078a280f209";
        public const string NSOV_3ServicestoOperationalActivityMapping = "0031cc13-6c1c-40d8-ad1c-ffda76ecdbe9";
        public const string NSOV_4ServiceOrchestration = "496ccdec-1be5-41ed-b76b-e313bac67094";
        public const string NSOV_5ServicesDefinition = "30983e58-4647-4b9e-82f4-ba51f4843197";
        public const string NSOV_5ServiceBehaviour = "a7f8edec-13e9-4440-8073-b05524c8a1d6";

        #endregion
    }
}
