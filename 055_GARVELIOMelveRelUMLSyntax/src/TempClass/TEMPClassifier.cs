/*
 * Classifier plus a DataType string and a Tag object, both initially null.
 */
namespace GARVELIO.MelveRel.UMLSyntax.TempClass;
using Classifier = Classification.Classifier;
public class TEMPClassifier : Classifier
{
    public string DataType { get; set; }
    public object Tag { get; set; }
}
