/*
 * Adds a settable DataType string and an untyped Tag object to ParameterableElement.
 */
namespace GARVELIO.MelveRel.UMLSyntax.TempClass;
using ParameterableElement = CommonStructure.ParameterableElement;
public class TEMPParameterableElement : ParameterableElement
{
    public string  DataType  { get ; set ; }
    public object  Tag       { get ; set ; }
}
