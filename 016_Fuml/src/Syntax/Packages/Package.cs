/*
 * Adding a packaged element makes it an owned member of the package, then files it by kind and
 * sets a back reference on it. Nested packages get nestingPackage and types get _setPackage; the
 * two lists stay separate because Package derives from Namespace, not from Type.
 */
using Fuml.Syntax.CommonStructure;
using Type = Fuml.Syntax.CommonStructure.Type;

namespace Fuml.Syntax.Packages
{
    /// <summary>A package: a namespace of packaged elements, types among them.</summary>
    public class Package : Namespace
    {
        public PackageableElementList packagedElement = new PackageableElementList();
        public Package nestingPackage = null;
        public PackageList nestedPackage = new PackageList();
        public TypeList ownedType = new TypeList();

        /// <summary>
        /// An element that is neither a Package nor a Type goes only into member, ownedMember and
        /// packagedElement. Adding the same element twice lists it twice, because no list here
        /// checks for duplicates.
        /// </summary>
        public void addPackagedElement(PackageableElement packagedElement)
        {
            addOwnedMember(packagedElement);
            this.packagedElement.addValue(packagedElement);
            if (packagedElement is Package nested)
            {
                nestedPackage.addValue(nested);
                nested.nestingPackage = this;
            }
            else if (packagedElement is Type type)
            {
                ownedType.addValue(type);
                type._setPackage(this);
            }
        }
    }

    public class PackageableElementList : List<PackageableElement>
    {
        public PackageableElement getValue(int i) => this[i];

        public void addValue(PackageableElement v) => Add(v);
    }

    public class TypeList : List<Type>
    {
        public Type getValue(int i) => this[i];

        public void addValue(Type v) => Add(v);
    }
}
