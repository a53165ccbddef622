/*
 * Adds a settable DataType string and an untyped Tag object to BehavioredClassifier.
 */
namespace GARVELIO.MelveRel.UMLSyntax.TempClass;
using BehavioredClassifier = CommonBehavior.BehavioredClassifier;
public class TEMPBehavioredClassifier : BehavioredClassifier
{
    public string DataType { get; set; }
    public object Tag { get; set; }
}
