/*
 * Holds GUID-form id strings for diagram and table kinds outside the MODAF, NAF, SysML and UML
 * groups. As consts, the values are compiled into every caller.
 */
namespace GARVELIO.MelveRel.CommonClass
{
    public class OtherDiagramingConst
    {
        #region 其他-元素Id

        public const string ContentDiagram = "81c0a11a-34c6-4017-8c0f-1f48f26e2438";
        public const string SimulationConfigDiagram = "779b26a0-b399-4a12-b147-cf56ed74bec9";
        /// <summary>
        /// UIDiagram has no space before the equals sign; this does not change its value.
        /// </summary>
        public const string UIDiagram= "1daba5e8-e793-4de3-853c-5bcdd199e7dd";

        public const string MetricTable = "41c28c41-a8df-4bc6-af9e-934ea82c5413";
        public const string GlossaryTable = "4863bb54-6701-4473-b7f6-62ff92d72a3a";
        #endregion
    }
}
