/*
 * A List<ValueSpecification> with index-based wrappers; indices outside the list throw
 * ArgumentOutOfRangeException.
 */
namespace GARVELIO.MelveRel.UMLSyntax.Values;
using Element = CommonStructure.Element;
using NamedElement = CommonStructure.NamedElement;


public class ValueSpecificationList: List<ValueSpecification>
{

    public ValueSpecificationList(): base()
    {

    }

    public ValueSpecification getValue(int i)
    {
        return this[i];
    }

    public void addValue( ValueSpecification v )
    {
        this.Add(v);
    }
    /// <summary>
    /// Inserts before position i: [x, y] with addValue(0, z) gives [z, x, y]. An i equal to Count
    /// appends.
    /// </summary>
    public void addValue( int i, ValueSpecification v )
    {
        this.Insert(i, v);
    }

    public void setValue( int i, ValueSpecification v )
    {
        this[i] = v;
    }

    /// <summary>
    /// Removes the item at i and shifts later items down by one.
    /// </summary>
    public void removeValue( int i )
    {
        this.RemoveAt(i);
    }
}
