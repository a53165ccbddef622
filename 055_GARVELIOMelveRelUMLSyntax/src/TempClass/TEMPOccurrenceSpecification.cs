/*
 * Adds a settable DataType string and an untyped Tag object to OccurrenceSpecification.
 */
namespace GARVELIO.MelveRel.UMLSyntax.TempClass;
using OccurrenceSpecification = Interactions.OccurrenceSpecification;
public class TEMPOccurrenceSpecification : OccurrenceSpecification
{
    public string DataType { get; set; }
    public object Tag { get; set; }
}
