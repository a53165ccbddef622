/*
 * A List<Class_> with index-based wrappers; indices outside the list throw
 * ArgumentOutOfRangeException.
 */
namespace GARVELIO.MelveRel.UMLSyntax.StructuredClassifiers;
using Element = CommonStructure.Element;
using NamedElement = CommonStructure.NamedElement;


public class Class_List: List<Class_>
{

    public Class_List(): base()
    {

    }

    public Class_ getValue(int i)
    {
        return this[i];
    }

    public void addValue( Class_ v )
    {
        this.Add(v);
    }
    /// <summary>
    /// Inserts at i and shifts later items: [a, b] with addValue(1, c) becomes [a, c, b]. An i
    /// equal to Count appends.
    /// </summary>
    public void addValue( int i, Class_ v )
    {
        this.Insert(i, v);
    }

    public void setValue( int i, Class_ v )
    {
        this[i] = v;
    }

    public void removeValue( int i )
    {
        this.RemoveAt(i);
    }
}
