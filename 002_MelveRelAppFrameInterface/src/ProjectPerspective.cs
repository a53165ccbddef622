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
    }
}
