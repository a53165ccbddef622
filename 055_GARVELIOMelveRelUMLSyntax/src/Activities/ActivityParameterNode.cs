using GARVELIO.MelveRel.UMLSyntax.Classification;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;
using GARVELIO.MelveRel.UMLSyntax.Values;

namespace GARVELIO.MelveRel.UMLSyntax.Activities

{

    /// <summary>
    /// ActivityParameterNode==>ObjectNode
    /// ActivityParameterNodeis an ObjectNodethat is used to represent parameters.
    /// 
    /// Everyparameter
    /// of a behavior has a corresponding ActivityParameterNode.
    /// 
    /// (UML Superstructure V2.1.2 pp.332-333)
    /// </summary>
    public class ActivityParameterNode : ObjectNode
    {
        public Parameter parameter=null;
        /// <summary>
        /// Sets only this node's link; nothing checks that the parameter belongs to the owning
        /// activity, and the parameter keeps no link back.
        /// </summary>
        public void setParameter(Parameter parameter)
        {
            this.parameter = parameter;
        }

	}
}
