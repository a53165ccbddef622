/*
 * Adds a DataType string and an untyped Tag to ActivityGroup.
 */
namespace GARVELIO.MelveRel.UMLSyntax.TempClass;
using ActivityGroup = Activities.ActivityGroup;
public class TEMPStructuredActivityNodeForActivityGroup : ActivityGroup
{
    public string DataType { get; set; }
    public object Tag { get; set; }
}
