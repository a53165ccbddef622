/*
 * Tagged value holding a float, 0.0 until setValue.
 */
namespace GARVELIO.MelveRel.UMLSyntax.Values;

public class RealTaggedValue : TaggedValue
{
    public float value = 0.0f;

    public void setValue(float data)
    {
        value = data;
    }

}
