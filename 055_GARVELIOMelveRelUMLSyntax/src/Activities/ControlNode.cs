namespace GARVELIO.MelveRel.UMLSyntax.Activities
{
    /// <summary>
    /// ControlNodeis an abstract activity node that is used to coordinatethe flows between other node.
	/// 
	/// 
	/// (UML Superstructure V2.1.2 p.321)
    /// </summary>
    public abstract class ControlNode : ActivityNode
    {

	}
}
