/*
 * Observation naming one event element, null at first, and a firstEvent flag that defaults to
 * false.
 */
namespace GARVELIO.MelveRel.UMLSyntax.Values;
using NamedElement = CommonStructure.NamedElement;

public class TimeObservation : Observation
{
    public NamedElement event_ = null;

    public bool firstEvent = false;

    public void setEvent(NamedElement element)
    {
        event_ = element;
    }

    public void setFirstEvent(bool isFirst)
    {
        firstEvent = isFirst;
    }

}
