/*
 * Links an extending use case to an extended one through nullable references, an optional
 * condition and a list of extension points.
 */
namespace GARVELIO.MelveRel.UMLSyntax.UseCases;
using DirectedRelationship = CommonStructure.DirectedRelationship;
using Constraint = CommonStructure.Constraint;

public class Extend : DirectedRelationship
{
    /// <summary>
    /// condition, extendedCase and extension start null and stay null until their setters run, so
    /// readers must check them.
    /// </summary>
    public Constraint? condition=null;
    public UseCase? extendedCase=null;
    public UseCase? extension=null;
    public List<ExtensionPoint> extensionLocation=new List<ExtensionPoint>();

    public void setCondition(Constraint constraint)
    {
        condition = constraint;
    }

    public void setExtendedCase(UseCase useCase)
    {
        extendedCase = useCase;
    }

    public void setExtension(UseCase useCase)
    {
        extension = useCase;
    }

    public void addExtensionLocation(ExtensionPoint point)
    {
        extensionLocation.Add(point);
    }

    public void setExtensionLocation(List<ExtensionPoint> points)
    {
        extensionLocation = points;
    }
}
