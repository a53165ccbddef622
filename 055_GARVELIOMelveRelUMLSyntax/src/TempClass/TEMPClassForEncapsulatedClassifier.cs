/*
 * Adds a DataType string and an untyped Tag object to EncapsulatedClassifier; both start null.
 */
namespace GARVELIO.MelveRel.UMLSyntax.TempClass;
using EncapsulatedClassifier = StructuredClassifiers.EncapsulatedClassifier;
public class TEMPClassForEncapsulatedClassifier : EncapsulatedClassifier
{
    public string DataType { get; set; }
    public object Tag { get; set; }
}
