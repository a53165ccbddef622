namespace GARVELIO.MelveRel.UMLSyntax.StructuredClassifiers
{
    /// <summary>
    /// Two connector kinds: assembly is 0 and the default value, delegation is 1.
    /// </summary>
    public enum ConnectorKind
    {
        assembly,
        delegation
    }
}
