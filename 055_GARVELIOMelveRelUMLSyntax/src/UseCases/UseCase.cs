/*
 * Models a use case as a behaviored classifier. It holds its include and extend relationships,
 * extension points and subject classifiers in public lists that start empty. Add methods append,
 * and set methods replace a list with the caller's own instance.
 */
using GARVELIO.MelveRel.UMLSyntax.CommonBehavior;
namespace GARVELIO.MelveRel.UMLSyntax.UseCases;
using BehavioredClassifier = CommonBehavior.BehavioredClassifier;


public class UseCase : BehavioredClassifier
{
    public List<Include> include = new List<Include>();
    public List<Extend> extend = new List<Extend>();
    public List<ExtensionPoint> extensionPoint = new List<ExtensionPoint>();
    public List<Classification.Classifier> subject = new List<Classification.Classifier>();

    /// <summary>
    /// Appending here does not set inc.includingCase; the two sides of the link are kept by
    /// separate calls.
    /// </summary>
    public void addInclude(Include inc)
    {
        include.Add(inc);
    }

    public void setInclude(List<Include> includes)
    {
        include = includes;
    }

    public void addExtend(Extend ext)
    {
        extend.Add(ext);
    }

    public void setExtend(List<Extend> extends)
    {
        extend = extends;
    }

    public void addExtensionPoint(ExtensionPoint point)
    {
        extensionPoint.Add(point);
    }

    public void setExtensionPoint(List<ExtensionPoint> points)
    {
        extensionPoint = points;
    }

    public void addSubject(Classification.Classifier classifier)
    {
        subject.Add(classifier);
    }

    public void setSubject(List<Classification.Classifier> classifiers)
    {
        subject = classifiers;
    }
}
