/*
 * Association plus a DataType string and a Tag object, both initially null.
 */
namespace GARVELIO.MelveRel.UMLSyntax.TempClass;
using Association = StructuredClassifiers.Association;

public class TEMPAssociation : Association
{
    public string DataType { get; set; }
    public object Tag { get; set; }
}
