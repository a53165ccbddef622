/*
 * Connects an including use case to its addition. Both references start null and are set
 * independently of UseCase.include.
 */
namespace GARVELIO.MelveRel.UMLSyntax.UseCases;
using DirectedRelationship = CommonStructure.DirectedRelationship;

public class Include : DirectedRelationship
{
    public UseCase? addition = null;
    public UseCase? includingCase = null;

    public void setAddition(UseCase useCase)
    {
        addition = useCase;
    }

    public void setIncludingCase(UseCase useCase)
    {
        includingCase = useCase;
    }
}
