/*
 * Four parameter directions; the trailing underscores let C# keywords serve as member names.
 */
namespace GARVELIO.MelveRel.UMLSyntax.Classification
{
    public enum ParameterDirectionKind
    {
        in_,
        inout,
        out_,
        return_
    }
}
