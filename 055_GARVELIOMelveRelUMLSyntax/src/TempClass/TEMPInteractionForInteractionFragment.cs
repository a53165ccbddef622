/*
 * Adds a settable DataType string and an untyped Tag object to InteractionFragment.
 */
namespace GARVELIO.MelveRel.UMLSyntax.TempClass;
using InteractionFragment = Interactions.InteractionFragment;
public class TEMPInteractionForInteractionFragment: InteractionFragment
{
    public string DataType { get; set; }
    public object Tag { get; set; }
}
