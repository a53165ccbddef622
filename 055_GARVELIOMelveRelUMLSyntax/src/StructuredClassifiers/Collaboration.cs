/*
 * A structured classifier that lists the connectable elements playing roles in a collaboration,
 * its owned behaviors, an optional classifier behavior and its interface realizations. All lists
 * use append and replace-by-reference methods.
 */
using System.Collections.Generic;

namespace GARVELIO.MelveRel.UMLSyntax.StructuredClassifiers
{
    public class Collaboration : StructuredClassifier
    {
        /// <summary>
        /// collaborationRole is separate from the role list inherited from StructuredClassifier,
        /// and adding here leaves that list unchanged.
        /// </summary>
        public List<ConnectableElement> collaborationRole = new List<ConnectableElement>();
        public List<CommonBehavior.Behavior> ownedBehavior = new List<CommonBehavior.Behavior>();
        public CommonBehavior.Behavior classifierBehavior = null;
        public List<SimpleClassifiers.InterfaceRealization> interfaceRealization = new List<SimpleClassifiers.InterfaceRealization>();
        public void addCollaborationRole(ConnectableElement element)
        {
            collaborationRole.Add(element);
        }
        /// <summary>
        /// Adopts the caller's list, so both sides see later changes, and a null list makes the
        /// next add throw.
        /// </summary>
        public void setCollaborationRole(List<ConnectableElement> connectables)
        {
            collaborationRole = connectables;
        }
        public void addOwnedBehavior(CommonBehavior.Behavior behavior)
        {
            ownedBehavior.Add(behavior);
        }
        public void setOwnedBehavior(List<CommonBehavior.Behavior> behaviors)
        {
            ownedBehavior = behaviors;
        }
        /// <summary>
        /// setClassifierBehavior does not add the behavior to ownedBehavior; if the behavior should
        /// also be owned, call addOwnedBehavior too.
        /// </summary>
        public void setClassifierBehavior(CommonBehavior.Behavior behavior)
        {
            classifierBehavior = behavior;
        }

        public void addInterfaceRealization(SimpleClassifiers.InterfaceRealization realization)
        {
            interfaceRealization.Add(realization);
        }
        public void setInterfaceRealization(List<SimpleClassifiers.InterfaceRealization> interfaceRealizations)
        {
            interfaceRealization = interfaceRealizations;
        }
    }
}
