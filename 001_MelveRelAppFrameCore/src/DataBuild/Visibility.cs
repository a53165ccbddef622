using MelveRel.AppFrame.Interface;

namespace MelveRel.AppFrame.Core.DataBuild
{
    /// <summary>
    /// Values of SchemaControl.Visblity given to the properties the builders make; they are the
    /// numbers of ControlVisibility.
    /// </summary>
    public static class Visibility
    {
        /// <summary>
        /// Shown, readable and editable, in the standard property view.
        /// </summary>
        public const int ReadAndEditable = (int)ControlVisibility.Standard;
    }
}
