using System.Collections.Generic;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;
using GARVELIO.MelveRel.UMLSyntax.Interactions;

namespace GARVELIO.MelveRel.UMLSyntax.Interactions
{
    public class InteractionOperand : InteractionFragment
    {

        /**
         * The InteractionFragments that make up this InteractionOperand.
         */
       
        public List<InteractionFragment> fragment = new List<InteractionFragment>();
        /**
         * @generated
         */
        public void addFragment(InteractionFragment frag)
        {
            fragment.Add(frag);
        }
       
        public void setFragment(List<InteractionFragment> fragments)
        {
            fragment = fragments;
        }

        /**
         * The Constraint representing a guard which when true means that this InteractionOperand will be chosen.
         */
       
        public InteractionConstraint guard = null;
        /**
         * Setter for {@link #getGuard guard}
         * @generated
         */
        public void setGuard(InteractionConstraint constraint)
        {
            guard = constraint;
        }

        /**
         * Specifies the PackageableElements that are to be imported into the Namespace owning this InteractionOperand by reference and not merely by name.
         */
       
        public List<ElementImport> elementImport = new List<ElementImport>();
        /**
         * Setter for {@link #getElementImport elementImport}
         * @generated
         */
        public void addElementImport(ElementImport element)
        {
            elementImport.Add(element);
        }
        public void setElementImport(List<ElementImport> elements)
        {
            elementImport = elements;
        }

        /**
         * References the PackageableElements that are members of this InteractionOperand's Namespace in addition to the PackageableElements referenced by imports.  (Derived)
         */
       
        [OutputRemark(false)]
        public List<PackageableElement> importedMember = new List<PackageableElement>();
        /**
         * Setter for {@link #getImportedMember importedMember}
         * @generated
         */
        public void addImportedMember(PackageableElement importedMember)
        {
            this.importedMember.Add(importedMember);
        }
       
        public void setImportedMember(List<PackageableElement> packageables)
        {
            importedMember = packageables;
        }

        /**
         * References a NamedElement, which is a member of its Namespace.
         */
       
        [OutputRemark(false)]
        public List<NamedElement> member = new List<NamedElement>();
        /**
         * Setter for {@link #getMember member}
         * @generated
         */
        public void addMember(NamedElement member)
        {
            this.member.Add(member);
        }
        public void setMember(List<NamedElement> elements)
        {
            member = elements;
        }

        /**
         * References a NamedElement that is owned by this InteractionOperand.
         */
       
        [OutputRemark(false)]
        public List<NamedElement> ownedMember = new List<NamedElement>();
        /**
         * Setter for {@link #getOwnedMember ownedMember}
         * @generated
         */
        public void addOwnedMember(NamedElement ownedMember)
        {
            this.ownedMember.Add(ownedMember);
        }
       
        public void setOwnedMember(List<NamedElement> elements)
        {
            ownedMember = elements;
        }

        /**
         * References a Constraint that is owned by this InteractionOperand.
         */
       
        public List<Constraint> ownedRule = new List<Constraint>();
        /**
         * Setter for {@link #getOwnedRule ownedRule}
         * @generated
         */
        public void addOwnedRule(Constraint constraint)
        {
            ownedRule.Add(constraint);
        }
        public void setOwnedRule(List<Constraint> constraints)
        {
            ownedRule = constraints;
        }

        /**
         * Specifies the Package that is to be imported by reference and not merely by name into the Namespace owning this InteractionOperand.
         */
       
        public List<PackageImport> packageImport = new List<PackageImport>();
        
        /**
         * Setter for {@link #getPackageImport packageImport}
         * @generated
         */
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
