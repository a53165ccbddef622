namespace GARVELIO.MelveRel.DataAccess
{
    /// <summary>
    /// Values of DataProperty.State.
    /// </summary>
    public enum DataState
    {
        /// <summary>
        /// Created on the item by an applied stereotype, as its tagged values are.
        /// </summary>
        Created = 1
    }
}
