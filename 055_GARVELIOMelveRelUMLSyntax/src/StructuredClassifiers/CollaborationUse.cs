/*
 * A named element that ties a Collaboration, as its type, to a list of Dependency objects used as
 * role bindings.
 */
using System.Collections.Generic;

namespace GARVELIO.MelveRel.UMLSyntax.StructuredClassifiers
{
    public class CollaborationUse : CommonStructure.NamedElement
    {
        public List<CommonStructure.Dependency> roleBinding = new List<CommonStructure.Dependency>();
        public Collaboration type = null;

        public void addRoleBinding(CommonStructure.Dependency dependency)
        {
            roleBinding.Add(dependency);
        }
        public void setRoleBinding(List<CommonStructure.Dependency> dependencies)
        {
            roleBinding = dependencies;
        }
        /// <summary>
        /// type starts null, and setType stores the reference without registering this use on the
        /// collaboration.
        /// </summary>
        public void setType(Collaboration collaboration)
        {
            type = collaboration;
        }
    }
}
