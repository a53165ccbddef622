/*
 * Adds a settable DataType string and an untyped Tag object to StructuredClassifier.
 */
namespace GARVELIO.MelveRel.UMLSyntax.TempClass;
using StructuredClassifier = StructuredClassifiers.StructuredClassifier;
public class TEMPStructuredClassifier : StructuredClassifier
{
    public string DataType { get; set; }
    public object Tag { get; set; }
}
