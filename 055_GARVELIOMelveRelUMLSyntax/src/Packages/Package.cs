/*
 * Models a package as a namespace with a URI, template links, nested and nesting packages, owned
 * stereotypes and types, merges, packaged elements and profile applications. The file also holds
 * PackageList, an index-based wrapper over List<Package>. URI starts as an empty string, single
 * references start null and every list starts empty. Add methods append, and set methods keep the
 * caller's list itself rather than copying it.
 */
using System.Collections.Generic;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;
using GARVELIO.MelveRel.UMLSyntax.StateMachines;

namespace GARVELIO.MelveRel.UMLSyntax.Packages
{
    public class Package : Namespace
    {
        public string URI = "";

        public TemplateSignature? ownedTemplateSignature;
        public List<TemplateBinding> templateBinding = new List<TemplateBinding>();
        public TemplateParameter? owningTemplateParameter;
        public TemplateParameter? templateParameter;

        /// <summary>
        /// OutputRemark(false) is applied only to nestedPackage, nestingPackage, ownedStereotype
        /// and ownedType; the other lists here lack it.
        /// </summary>
        [OutputRemark(false)]
        public List<Package> nestedPackage = new List<Package>();
        [OutputRemark(false)]
        public Package? nestingPackage;
        [OutputRemark(false)]
        public List<Stereotype> ownedStereotype = new List<Stereotype>();
        [OutputRemark(false)]
        public List<GARVELIO.MelveRel.UMLSyntax.CommonStructure.Type> ownedType = new List<GARVELIO.MelveRel.UMLSyntax.CommonStructure.Type>();
        public List<PackageMerge> packageMerge = new List<PackageMerge>();
        public List<PackageableElement> packagedElement = new List<PackageableElement>();
        public List<ProfileApplication> profileApplication = new List<ProfileApplication>();
        public void setOwnedTemplateSignature(TemplateSignature template) {
            this.ownedTemplateSignature = template;
        }

        public void addTemplateBinding(TemplateBinding binding) {
            this.templateBinding.Add(binding);
        }  

        public void setTemplateBinding(List<TemplateBinding> bindings) {
            this.templateBinding = bindings;
        }

        public void setOwningTemplateParameter(TemplateParameter templateParameter) {
            this.owningTemplateParameter = templateParameter;
        }

        public void setTemplateParameter(TemplateParameter parameter)
        {
            this.templateParameter = parameter;
        }

        /// <summary>
        /// Stores the given string as is; a null argument replaces the empty default.
        /// </summary>
        public void setURI(string URI)
        {
            this.URI = URI;
        }

        /// <summary>
        /// Nesting is not kept two-way. addNestedPackage does not set the child's nestingPackage,
        /// and setNestingPackage does not add to the parent's list, so callers update both sides.
        /// </summary>
        public void addNestedPackage(Package package)
        {
            this.nestedPackage.Add(package);
        }

        public void setNestedPackage(List<Package> packages) {
            this.nestedPackage = packages;
        }

        public void setNestingPackage(Package package) {
            this.nestingPackage = package;
        }

        public void addOwnedStereotype(Stereotype stereotype) {
            this.ownedStereotype.Add(stereotype);
        }

        public void setOwnedStereotype(List<Stereotype> stereotypes) {
            this.ownedStereotype = stereotypes;
        }

        public void addOwnedType(GARVELIO.MelveRel.UMLSyntax.CommonStructure.Type type) {
            this.ownedType.Add(type);
        }

        public void setOwnedType(List<CommonStructure.Type> types) {
            this.ownedType = types;
        }

        public void addPackageMerge(PackageMerge merge) {
            this.packageMerge.Add(merge);
        }

        public void setPackageMerge(List<PackageMerge> merges) {
            this.packageMerge = merges;
        }

        public void addPackagedElement(PackageableElement packagedElement) {
            this.packagedElement.Add(packagedElement);
        }

        public void setPackagedElement(List<PackageableElement> packageableElements) {
            this.packagedElement = packageableElements;
        }

        public void addProfileApplication(ProfileApplication profileApplication) {
            this.profileApplication.Add(profileApplication);
        }

        public void setProfileApplication(List<ProfileApplication> profiles) {
            this.profileApplication = profiles;
        }
    }

    /// <summary>
    /// A thin wrapper whose methods each map to one List&lt;Package&gt; member. Every index-taking
    /// method throws ArgumentOutOfRangeException when the index is outside its valid range.
    /// </summary>
    public class PackageList : List<Package>
    {
        public PackageList() : base()
        { }

        public Package getValue(int i)
        {
            return this[i];
        }

        public void addValue(Package v)
        {
            Add(v);
        }

        /// <summary>
        /// Inserts at i and shifts later items up; i may equal Count, which appends. Example: with
        /// [A, B], addValue(1, C) gives [A, C, B].
        /// </summary>
        public void addValue(int i, Package v)
        {
            Insert(i, v);
        }

        public void setValue(int i, Package v)
        {
            this[i] = v;
        }

        /// <summary>
        /// Removes the item at i and shifts later items down, so any index held for them drops by
        /// one.
        /// </summary>
        public void removeValue(int i)
        {
            RemoveAt(i);
        }
    }
}
