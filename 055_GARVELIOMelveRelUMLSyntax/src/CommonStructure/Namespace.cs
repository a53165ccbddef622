/*
 * Abstract packageable element keeping six separate lists for imports, members and rules, each
 * with an append method and a whole-list replacement. The lists are never kept consistent with
 * each other: adding an owned member does not add it to member, and adding an element import does
 * not add its element to importedMember.
 */
using System.Collections.Generic;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;

namespace GARVELIO.MelveRel.UMLSyntax.CommonStructure
{
    public abstract class Namespace : PackageableElement
    {
        public List<ElementImport> elementImport = new List<ElementImport>();
        /// <summary>
        /// The three lists marked OutputRemark(false) are filled only by explicit calls; none is
        /// computed from ownedMember or the import lists.
        /// </summary>
        [OutputRemark(false)]
        public List<PackageableElement> importedMember = new List<PackageableElement>();
        [OutputRemark(false)]
        public List<NamedElement> member = new List<NamedElement>();
        [OutputRemark(false)]
        public List<NamedElement> ownedMember = new List<NamedElement>();
        public List<Constraint> ownedRule = new List<Constraint>();
        public List<PackageImport> packageImport = new List<PackageImport>();

        protected Namespace()
        {
        }

        /// <summary>
        /// Appends only; the import's importingNamespace is not set to this namespace.
        /// </summary>
        public void addElementImport(ElementImport element)
        {
            elementImport.Add(element);
        }
        public void setElementImport(List<ElementImport> elements)
        {
            elementImport = elements;
        }
        public void addImportedMember(PackageableElement importedMember)
        {
            this.importedMember.Add(importedMember);
        }
        public void setImportedMember(List<PackageableElement> packageables)
        {
            importedMember = packageables;
        }
        public void addMember(NamedElement member)
        {
            this.member.Add(member);
        }
        public void setMember(List<NamedElement> elements)
        {
            member = elements;
        }
        /// <summary>
        /// Does not set the member's namespace_ or owner, and does not touch member.
        /// </summary>
        public void addOwnedMember(NamedElement ownedMember)
        {
            this.ownedMember.Add(ownedMember);
        }
        public void setOwnedMember(List<NamedElement> elements)
        {
            ownedMember = elements;
        }
        public void addOwnedRule(Constraint constraint)
        {
            ownedRule.Add(constraint);
        }
        public void setOwnedRule(List<Constraint> constraints)
        {
            ownedRule = constraints;
        }
        public void addPackageImport(PackageImport packageImport)
        {
            this.packageImport.Add(packageImport);
        }
        public void setPackageImport(List<PackageImport> imports)
        {
            packageImport = imports;
        }
    }
}
