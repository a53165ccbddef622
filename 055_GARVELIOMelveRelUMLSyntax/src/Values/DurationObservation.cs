/*
 * Observation naming one event element and whether it is the first event; event_ starts null and
 * firstEvent starts false.
 */
namespace GARVELIO.MelveRel.UMLSyntax.Values;
using NamedElement = CommonStructure.NamedElement;

public class DurationObservation : Observation
{
    public NamedElement event_ = null;
    public bool firstEvent = false;

    public void setEvent(NamedElement namedElement)
    {
        event_ = namedElement;
    }

    public void setFirstEvent(bool isFirst)
    {
        firstEvent = isFirst;
    }
    
}
