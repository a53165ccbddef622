/*
 * Combines a class with association data: it extends Class_ and keeps an Association in
 * GeneralAssociation, while also declaring its own association end lists and derived flag. Those
 * fields are separate from GeneralAssociation's, so adding a member end here leaves
 * GeneralAssociation.memberEnd unchanged, and the reverse.
 */
namespace GARVELIO.MelveRel.UMLSyntax.StructuredClassifiers;

public class AssociationClass : Class_
{
    /// <summary>
    /// Starts as a fresh, empty Association. setAssociation replaces it with the caller's instance,
    /// which is shared rather than copied.
    /// </summary>
    public Association GeneralAssociation = new Association();

    /// <summary>
    /// Carries OutputRemark(false), as the matching field in Association does.
    /// </summary>
    [OutputRemark(false)]
    public List<CommonStructure.Element> relatedElement = new List<CommonStructure.Element>();

    public List<CommonStructure.Type> endType = new List<CommonStructure.Type>();
    public bool isDerived = false;
    public List<Classification.Property> memberEnd = new List<Classification.Property>();
    public List<Classification.Property> navigableOwnedEnd = new List<Classification.Property>();
    public List<Classification.Property> ownedEnd = new List<Classification.Property>();

    public void setAssociation(Association association)
    {
        GeneralAssociation = association;
    }

    public void addRelatedElement(CommonStructure.Element element)
    {
        relatedElement.Add(element);
    }

    public void setRelatedElement(List<CommonStructure.Element> elements)
    {
        relatedElement = elements;
    }

    public void addEndType(CommonStructure.Type type)
    {
        endType.Add(type);
    }

    public void setEndType(List<CommonStructure.Type> types)
    {
        endType = types;
    }

    public void setIsDerived(bool derived)
    {
        isDerived = derived;
    }

    public void addMemberEnd(Classification.Property property)
    {
        memberEnd.Add(property);
    }

    /// <summary>
    /// Like the other set methods, this keeps the caller's list by reference. A null argument makes
    /// later add calls on this field throw.
    /// </summary>
    public void setMemberEnd(List<Classification.Property> properties)
    {
        memberEnd = properties;
    }

    public void addOwnedEnd(Classification.Property property)
    {
        ownedEnd.Add(property);
    }

    public void setOwnedEnd(List<Classification.Property> ownedEnd)
    {
        this.ownedEnd = ownedEnd;
    }

    public void addNavigableOwnedEnd(Classification.Property property)
    {
        navigableOwnedEnd.Add(property);
    }

    public void setNavigableOwnedEnd(List<Classification.Property> OwnedEnds)
    {
        navigableOwnedEnd = OwnedEnds;
    }
}
