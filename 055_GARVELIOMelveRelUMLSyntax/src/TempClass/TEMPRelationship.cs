/*
 * Relationship plus a DataType string and a Tag object, both initially null.
 */
namespace GARVELIO.MelveRel.UMLSyntax.TempClass;
using Relationship = CommonStructure.Relationship;
public class TEMPRelationship : Relationship
{
    public string DataType { get; set; }
    public object Tag { get; set; }
}
