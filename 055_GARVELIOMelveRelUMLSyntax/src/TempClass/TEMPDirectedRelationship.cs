/*
 * Adds a settable DataType string and an untyped Tag object to DirectedRelationship.
 */
namespace GARVELIO.MelveRel.UMLSyntax.TempClass;
using DirectedRelationship = CommonStructure.DirectedRelationship;
public class TEMPDirectedRelationship : DirectedRelationship
{
    public string DataType { get; set; }
    public object Tag { get; set; }
}
