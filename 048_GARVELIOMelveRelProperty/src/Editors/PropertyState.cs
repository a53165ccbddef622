namespace GARVELIO.MelveRel.Property.Editors
{
    /// <summary>
    /// Values of SchemaPropertyItem.State.
    /// </summary>
    public static class PropertyState
    {
        /// <summary>
        /// The ordinary state: the property is part of the model and its changes are shown on diagrams.
        /// </summary>
        public const int PropertyState_0 = 0;
    }
}
