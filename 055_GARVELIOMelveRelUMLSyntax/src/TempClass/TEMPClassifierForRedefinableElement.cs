/*
 * Adds a settable DataType string and an untyped Tag object to RedefinableElement.
 */
namespace GARVELIO.MelveRel.UMLSyntax.TempClass;
using RedefinableElement = Classification.RedefinableElement;
public class TEMPClassifierForRedefinableElement : RedefinableElement
{
    public string DataType { get; set; }
    public object Tag { get; set; }
}
