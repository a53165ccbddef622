/*
 * Holds the ends of an association in public lists: related elements, end types, member ends,
 * owned ends and navigable owned ends, along with a derived flag. Each list has an add method that
 * appends to the current list and a set method that swaps in the caller's list. All lists start
 * empty, so add works without any earlier set call.
 */
namespace GARVELIO.MelveRel.UMLSyntax.StructuredClassifiers;
using Classifier = Classification.Classifier;

public class Association : Classifier
{
    /// <summary>
    /// Marked with OutputRemark(false), unlike the other lists in this class.
    /// </summary>
    [OutputRemark(false)]
    public List<CommonStructure.Element> relatedElement = new List<CommonStructure.Element>();
    public List<CommonStructure.Type> endType = new List<CommonStructure.Type>();
    public bool isDerived = false;
    public List<Classification.Property> memberEnd = new List<Classification.Property>();
    public List<Classification.Property> navigableOwnedEnd = new List<Classification.Property>();
    public List<Classification.Property> ownedEnd = new List<Classification.Property>();

    public void addRelatedElement(CommonStructure.Element element)
    {
        relatedElement.Add(element);
    }

    /// <summary>
    /// Stores the given list itself, not a copy, so later changes by the caller show up here, as
    /// with the other set methods. Passing null leaves the field null, and the next add on it
    /// throws NullReferenceException.
    /// </summary>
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
