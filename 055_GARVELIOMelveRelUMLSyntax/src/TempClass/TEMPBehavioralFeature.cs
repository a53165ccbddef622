/*
 * Adds a settable DataType string and an untyped Tag to BehavioralFeature.
 */
namespace GARVELIO.MelveRel.UMLSyntax.TempClass;
using BehavioralFeature = Classification.BehavioralFeature;
public class TEMPBehavioralFeature : BehavioralFeature
{
    public string DataType { get; set; }
    public object Tag { get; set; }
}
