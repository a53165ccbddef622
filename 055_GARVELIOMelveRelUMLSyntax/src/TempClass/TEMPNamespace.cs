/*
 * Namespace plus a DataType string and a Tag object, both initially null.
 */
namespace GARVELIO.MelveRel.UMLSyntax.TempClass;
using Namespace = CommonStructure.Namespace;
public class TEMPNamespace : Namespace
{
    public string DataType { get; set; }
    public object Tag { get; set; }
}
