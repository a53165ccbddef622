/*
 * TypedElement plus a DataType string and a Tag object, both initially null.
 */
namespace GARVELIO.MelveRel.UMLSyntax.TempClass;
using TypedElement = CommonStructure.TypedElement;
public class TEMPTypedElement : TypedElement
{
    public string DataType { get; set; }
    public object Tag { get; set; }
}
