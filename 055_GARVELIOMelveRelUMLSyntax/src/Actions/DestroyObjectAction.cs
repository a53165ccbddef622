/*
 * Describes destroying the object arriving on the target input pin, with two flags for also
 * destroying links and owned objects. Both flags default to false and target stays null until
 * setTarget.
 */
namespace GARVELIO.MelveRel.UMLSyntax.Actions {

    public class DestroyObjectAction : Action_ {

        public bool isDestroyLinks = false;
        public bool isDestroyOwnedObjects = false;
        public InputPin target = null;

        public void setIsDestroyLinks(bool isDestroyLinks) {
            this.isDestroyLinks = isDestroyLinks;
        }

        public void setIsDestroyOwnedObjects(bool isDestroyOwnedObjects) {
            this.isDestroyOwnedObjects = isDestroyOwnedObjects;
        }

        public void setTarget(InputPin target) {
            this.target = target;
        }
    }
}
