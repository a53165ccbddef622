/*
 * Adds a DataType string and an untyped Tag to TemplateableElement.
 */
namespace GARVELIO.MelveRel.UMLSyntax.TempClass;
using TemplateableElement = CommonStructure.TemplateableElement;
public class TEMPTemplateableElement : TemplateableElement
{
    public string DataType { get; set; }
    public object Tag { get; set; }
}
