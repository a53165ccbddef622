namespace MelveRel.AppFrame.Interface
{
    /// <summary>
    /// 项目建模类型
    /// </summary>
    public enum ProjectPerspective
    {
        /// <summary>
        /// Members have no explicit values, so reordering them changes the stored numbers.
        /// </summary>
        UML,
        SysML,
        DoDAF,
        UAF,
        UAF_Lite,
        SRA,
        NAF,
        MODAF,
        /// <summary>
        /// Extension (profile) projects.
        /// </summary>
        Extension,
        // Perspectives named by the callers, appended so the numbers above stay.
        ViewModel,
        ObjectModel,
        BusinessPerspective,
        /// <summary>
        /// A perspective name that could not be read.
        /// </summary>
        Unknown,

        // Named by the parts that use them.
        ACQUISITION = 13,
        CAPABILITY = 14,
        Enterprise = 15,
        EnterpriseArchitecture = 16,
        MILSYSHARDWARE = 17,
        ModelArchitecture = 18,
        Nine = 19,
        OPERATIONAL = 20,
        PAF = 21,
        SystemArchitecture = 22,
        TenNine = 23,
        Three = 24,
        USABILITY = 25,
        企业架构 = 26,
        系统架构 = 27,
        能力架构 = 28
    }
}
