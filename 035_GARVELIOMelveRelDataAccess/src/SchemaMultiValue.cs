using MelveRel.AppFrame.Interface;

namespace GARVELIO.MelveRel.DataAccess
{
    /// <summary>
    /// How a schema property holds several values, read from SchemaControl.SpecPurpose.
    /// </summary>
    public enum SchemaMultiValue
    {
        /// <summary>
        /// The values are not stored: they are gathered from the model (PurposeType.DataAcquisition)
        /// and given as ids joined by ';'.
        /// </summary>
        Separated = (int)PurposeType.DataAcquisition
    }
}
