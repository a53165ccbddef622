/*
 * An association that carries a required flag, the metaclass it extends and its ExtensionEnd.
 * isRequired defaults to false, and the two references stay null until setMetaclass and
 * setROwnedEnd run.
 */
using GARVELIO.MelveRel.UMLSyntax.StructuredClassifiers;

namespace GARVELIO.MelveRel.UMLSyntax.Packages
{
    public class Extension : Association
    {
        public bool isRequired;
        public Class_? metaclass;
        public ExtensionEnd? ownedEnd;

        public void setIsRequired(bool required)
        {
            this.isRequired = required;
        }

        public void setMetaclass(Class_ meta)
        {
            this.metaclass = meta;
        }

        public void setROwnedEnd(ExtensionEnd end)
        {
            this.ownedEnd = end;
        }
    }
}
