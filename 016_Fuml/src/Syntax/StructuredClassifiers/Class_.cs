/*
 * Builds classes and associations. Each add method registers the element as a feature or attribute
 * of the classifier, as an owned member of the namespace, and in its own typed list, then sets the
 * element's back reference where one exists. An association pairs its first two member ends as
 * each other's opposites.
 */
using Fuml.Syntax.Classification;
using Fuml.Syntax.CommonBehavior;
using Fuml.Syntax.SimpleClassifiers;

namespace Fuml.Syntax.StructuredClassifiers
{
    /// <summary>
    /// A class: attributes, operations and receptions, with its behaviors; superclasses are its
    /// general classifiers.
    /// </summary>
    public class Class_ : BehavioredClassifier
    {
        public bool isActive = false;
        public PropertyList ownedAttribute = new PropertyList();
        public OperationList ownedOperation = new OperationList();
        public List<Reception> ownedReception = new List<Reception>();
        public Class_List superClass = new Class_List();

        public void setIsActive(bool isActive)
        {
            this.isActive = isActive;
        }

        /// <summary>
        /// The attribute is added to the inherited attribute list and to member, ownedMember and
        /// ownedAttribute, and then points back to this class through _setClass.
        /// </summary>
        public void addOwnedAttribute(Property ownedAttribute)
        {
            addAttribute(ownedAttribute);
            addOwnedMember(ownedAttribute);
            this.ownedAttribute.addValue(ownedAttribute);
            ownedAttribute._setClass(this);
        }

        public void addOwnedOperation(Operation ownedOperation)
        {
            addFeature(ownedOperation);
            addOwnedMember(ownedOperation);
            this.ownedOperation.addValue(ownedOperation);
            ownedOperation._setClass(this);
        }

        /// <summary>
        /// Receptions get no back reference to the class, unlike attributes and operations.
        /// </summary>
        public void addOwnedReception(Reception ownedReception)
        {
            addFeature(ownedReception);
            addOwnedMember(ownedReception);
            this.ownedReception.Add(ownedReception);
        }

        /// <summary>Makes superClass a general classifier of this class.</summary>
        public void addSuperClass(Class_ superClass)
        {
            // The superclass is recorded twice: as a new Generalization through addGeneralization,
            // and directly in superClass. Calling this twice with the same class adds two
            // generalizations and two list entries.
            var generalization = new Generalization();
            generalization.setGeneral(superClass);
            addGeneralization(generalization);
            this.superClass.addValue(superClass);
        }
    }

    /// <summary>An association: a classifier whose instances link instances of its end types.</summary>
    public class Association : Classifier
    {
        public bool isDerived = false;
        public PropertyList memberEnd = new PropertyList();
        public PropertyList ownedEnd = new PropertyList();
        public PropertyList navigableOwnedEnd = new PropertyList();

        /// <summary>
        /// An owned end also becomes a member end, so it appears in both ownedEnd and memberEnd and
        /// gets both association back references.
        /// </summary>
        public void addOwnedEnd(Property ownedEnd)
        {
            addFeature(ownedEnd);
            addOwnedMember(ownedEnd);
            this.ownedEnd.addValue(ownedEnd);
            ownedEnd._setOwningAssociation(this);
            addMemberEnd(ownedEnd);
        }

        /// <summary>
        /// Adding an end that is already present does nothing, so repeated calls, such as the one
        /// from addOwnedEnd, are harmless.
        /// </summary>
        public void addMemberEnd(Property memberEnd)
        {
            if (this.memberEnd.Contains(memberEnd))
                return;
            this.memberEnd.addValue(memberEnd);
            memberEnd._setAssociation(this);
            // Opposites are set only when the second end arrives. For example, ends A then B make
            // A's opposite B and B's opposite A. A third end leaves them unchanged.
            if (this.memberEnd.Count == 2)
            {
                this.memberEnd[0]._setOpposite(this.memberEnd[1]);
                this.memberEnd[1]._setOpposite(this.memberEnd[0]);
            }
        }
    }
}
