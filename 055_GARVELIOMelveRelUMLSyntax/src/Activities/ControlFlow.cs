using GARVELIO.MelveRel.UMLSyntax.Activities;

namespace GARVELIO.MelveRel.UMLSyntax.Activities
{

    /// <summary>
    /// ControlFlow==>ActivityEdge
    /// A control flow is an edge that starts an activity node after the previous one is finished.
    /// 
    /// A ControlFlow is an ActivityEdge that does not have any objectFlow effects. An activity edge is a directed relationship
    /// that represents a path between two ActivityNodes.
    /// 
    /// (UML Superstructure V2.4.1 p.30,336)
    /// </summary>

    public class ControlFlow : ActivityEdge
    {
	}
}
