/*
 * Packageable element that serves as the base of the time and duration observations.
 */
namespace GARVELIO.MelveRel.UMLSyntax.Values;

public class Observation: CommonStructure.PackageableElement
{

}
