/*
 * Four visibility levels valued 0 to 3; public_ is the default value.
 */
namespace GARVELIO.MelveRel.UMLSyntax.CommonStructure
{
    public enum VisibilityKind
    {
        public_,
        private_,
        protected_,
        package_
    }
}
