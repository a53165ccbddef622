/*
 * Adds a DataType string and an untyped Tag to TemplateSignature.
 */
namespace GARVELIO.MelveRel.UMLSyntax.TempClass;
using TemplateSignature = CommonStructure.TemplateSignature;
public class TEMPTemplateSignature : TemplateSignature
{
    public string DataType { get; set; }
    public object Tag { get; set; }
}
