namespace GARVELIO.MelveRel.UMLSyntax.Classification
{
    /**
    * The kind of aggregation, i.e. none, shared or composite, which is applicable for the property.
    */
    public enum AggregationKind
    {
        /// <summary>
        /// none is 0, so an unset field of this type reads none.
        /// </summary>
        none,
        shared,
        composite
    }
}
