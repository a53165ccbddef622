/*
 * Four parameter effects valued 0 to 3, so create is the default value.
 */
namespace GARVELIO.MelveRel.UMLSyntax.Classification
{
    public enum ParameterEffectKind
    {
        create,
        read,
        update,
        delete
    }
}
