/*
 * Abstract element base shared by the typed tagged value classes.
 */
namespace GARVELIO.MelveRel.UMLSyntax.Values;
using Element = CommonStructure.Element;

public abstract class TaggedValue : Element
{
}
