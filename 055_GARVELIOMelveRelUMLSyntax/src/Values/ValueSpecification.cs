using GARVELIO.MelveRel.UMLSyntax.CommonStructure;

namespace GARVELIO.MelveRel.UMLSyntax.Values;

/// <summary>
/// Base for all value kinds; visibility starts public and both template parameter links start null.
/// </summary>
public abstract class ValueSpecification : TypedElement
{
    public VisibilityKind visibility = VisibilityKind.public_;
    public TemplateParameter? owningTemplateParameter = null;
    public TemplateParameter? templateParameter = null;

    /// <summary>
    /// Overrides the base setter and writes this class's visibility field, which hides
    /// NamedElement's, and NamedElement's as well, so both read the same value.
    /// </summary>
    public override void setVisibility(VisibilityKind visibility)
    {
        this.visibility = visibility;
        base.visibility = visibility;
    }

    public void setOwningTemplateParameter(TemplateParameter templateParameter)
    {
        owningTemplateParameter = templateParameter;
    }

    public void setTemplateParameter(TemplateParameter parameter)
    {
        templateParameter = parameter;
    }
}
