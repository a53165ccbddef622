/*
 * Adds a settable DataType string and an untyped Tag object to ConnectableElement.
 */
namespace GARVELIO.MelveRel.UMLSyntax.TempClass;
using ConnectableElement = StructuredClassifiers.ConnectableElement;
public class TEMPPropertyForConnectableElement : ConnectableElement
{
    public string DataType { get; set; }
    public object Tag { get; set; }
}
