namespace MelveRel.AppFrame.Interface
{
    /// <summary>
    /// Values of SchemaControl.SpecPurpose, the use of SchemaControl.Specification; they are the
    /// numbers of PurposeType.
    /// </summary>
    public static class SpecPurpose
    {
        /// <summary>
        /// 常规：the specification is an ordinary one.
        /// </summary>
        public const int CommonSpec = (int)PurposeType.None;

        /// <summary>
        /// 建议值：the specification lists values the editor suggests.
        /// </summary>
        public const int EditorSpec = (int)PurposeType.SuggestedValue;

        /// <summary>
        /// 控制选择项：the specification only fills a control's choices and is not stored.
        /// </summary>
        public const int ShowControlSpecPurpose = (int)PurposeType.ControlFilling;

        /// <summary>
        /// Another name of ShowControlSpecPurpose, used by the merge grid: values of such a
        /// specification are not written back.
        /// </summary>
        public const int APP = ShowControlSpecPurpose;
    }
}
