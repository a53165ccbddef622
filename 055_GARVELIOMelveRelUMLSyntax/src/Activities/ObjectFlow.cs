/*
 * An activity edge for objects, with multicast and multireceive flags and optional selection and
 * transformation behaviors.
 */
using GARVELIO.MelveRel.UMLSyntax.CommonBehavior;

namespace GARVELIO.MelveRel.UMLSyntax.Activities {

    public class ObjectFlow : ActivityEdge {

        public bool isMulticast = false;
        /// <summary>
        /// Has no initializer, so like isMulticast it is false until setIsMultireceive changes it.
        /// </summary>
        public bool isMultireceive;
        public Behavior selection = null;
        public Behavior transformation = null;

        public void setIsMulticast(bool bValue) {
            isMulticast = bValue;
        }

        public void setIsMultireceive(bool bValue) {
            isMultireceive = bValue;
        }

        public void setSelection(Behavior behavior) {
            selection = behavior;
        }

        public void setTransformation(Behavior behavior) {
            transformation = behavior;
        }
    }
}
