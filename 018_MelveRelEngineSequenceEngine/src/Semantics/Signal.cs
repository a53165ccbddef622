/*
 * Named element owning a list of attribute properties; add appends, while set swaps in the
 * caller's list by reference.
 */
using MelveRel.Engine.SequenceEngine.Semantics;

namespace MelveRel.Engine.SequenceEngine.Semantics;

public class Signal:NamedElement
{
    public List<Property> ownedAttribute= new List<Property>();
    
    public void addOwnedAttribute(Property Attribute)
    {
        ownedAttribute.Add(Attribute);
    }
    
    public void setOwnedAttribute(List<Property> properties)
    {
        ownedAttribute = properties;
    }
}
