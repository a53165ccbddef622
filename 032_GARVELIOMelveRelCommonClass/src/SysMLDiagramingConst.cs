/*
 * Holds GUID-form id strings for SysML diagrams, tables, maps and matrices, so callers name each
 * kind by a constant. The values are const and are copied into calling assemblies when they
 * compile. Two of the strings are uppercase while the rest are lowercase, which matters to any
 * case-sensitive comparison.
 */
namespace GARVELIO.MelveRel.CommonClass
{
    public class SysMLDiagramingConst
    {
        #region SysML-元素Id

        public const string SysMLStateMachineDiagram = "d42ba338-6d4d-47e3-a2ae-5bd41e039d86";
        public const string SysMLActivityDiagram = "f63310fe-6e01-4095-8e30-d8af644ba312";
        public const string SysMLSequenceDiagram = "dd088e22-e419-49b2-876d-3cee0eb4a2e3";
        public const string SysMLIBDDiagram = "59bad1d0-8b27-4b15-bd9e-2104e6183179";
        public const string SysMLParameterDiawgram = "902239dc-8290-48fd-a426-1fb56abf8876";
        public const string SysMLInstancesTable = "08d914e5-1bd4-4fe7-8849-bbdd91c6b700";
        public const string ActivityDecompositionMap = "b3a1488d-297b-4994-84e9-2b717709a136";
        public const string StructureDecompositionMap = "c9bca98c-af13-437c-bebb-c83cecc3047c";
        public const string InstanceMap = "502aa804-b1ec-4808-b55a-32c8fd3e1156";
        public const string RequirementDiagram = "dbda92be-f397-4832-938c-a076cfa242f9";
        public const string RequirementTable = "fbdd02bf-f672-4592-a8a5-d96039b04a29";

        /// <summary>
        /// This value is uppercase. Comparing it with == against a lowercase form of the same GUID
        /// fails; Guid.Parse ignores case.
        /// </summary>
        public const string SysMLPackageDiagram = "75AE4EF6-3131-623E-02E3-79A5CC40DBDA";
        public const string SysMLBDDDiagram = "8ae70f22-58f5-41b8-baa8-f21e09c39781";
        /// <summary>
        /// This value is also uppercase, like SysMLPackageDiagram, so the same case rule applies
        /// when matching it.
        /// </summary>
        public const string SysMLUseCaseDiagram = "50251E36-F033-C747-3ACD-7D1472933562";
        public const string RelationMapDiagram = "7d4f08ae-7d6f-4698-bb22-5e25139e241b";

        public const string SysMlAllocationMatrix = "45fc7273-8b25-4d91-974c-682a3135d7f0";
        public const string DependencyMatrix = "4770ebcd-12a9-47b0-9ad2-edd9ae693d2d";


        #endregion
    }
}
