/*
 * Adds a DataType string and an untyped Tag to MultiplicityElement.
 */
namespace GARVELIO.MelveRel.UMLSyntax.TempClass;
using MultiplicityElement = CommonStructure.MultiplicityElement;
public class TEMPMultiplicityElement : MultiplicityElement
{
    public string DataType { get; set; }
    public object Tag { get; set; }
}
