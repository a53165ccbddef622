namespace Fuml.Syntax.CommonStructure
{
    /// <summary>
    /// A named element that owns members: the members it owns, plus imported ones, are all in
    /// member. Owned members get this namespace and so their qualified names. A namespace can
    /// itself be packaged (packages, classifiers).
    /// </summary>
    public abstract class Namespace : PackageableElement
    {
        public NamedElementList member = new NamedElementList();
        public NamedElementList ownedMember = new NamedElementList();
        public ElementImportList elementImport = new ElementImportList();

        protected void addOwnedMember(NamedElement ownedMember)
        {
            addOwnedElement(ownedMember);
            this.ownedMember.addValue(ownedMember);
            ownedMember._setNamespace(this);
            member.addValue(ownedMember);
        }

        protected void addMember(NamedElement member)
        {
            this.member.addValue(member);
        }

        public void addElementImport(ElementImport elementImport)
        {
            addOwnedElement(elementImport);
            this.elementImport.addValue(elementImport);
            elementImport._setImportingNamespace(this);
            if (elementImport.importedElement != null)
                addMember(elementImport.importedElement);
        }
    }

    public enum VisibilityKind
    {
        public_,
        private_,
        protected_,
        package_,
        package = package_,
        PUBLIC_ = public_,
        PRIVATE_ = private_,
        PROTECTED_ = protected_
    }

    /// <summary>
    /// An element that can be the type of a typed element (a classifier); a packaged type knows
    /// its package.
    /// </summary>
    public abstract class Type : Namespace
    {
        public Fuml.Syntax.Packages.Package package_ = null;

        public void _setPackage(Fuml.Syntax.Packages.Package package_)
        {
            this.package_ = package_;
        }
    }

    /// <summary>A named element that has a type.</summary>
    public class TypedElement : NamedElement
    {
        public Type type = null;

        public void setType(Type type)
        {
            this.type = type;
        }
    }
}
