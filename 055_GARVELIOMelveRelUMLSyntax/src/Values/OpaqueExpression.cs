/*
 * Value specification described by text bodies and language names, an optional behavior and a
 * result parameter. behavior and result start null, and the two string lists start empty.
 */
using GARVELIO.MelveRel.UMLSyntax;
namespace GARVELIO.MelveRel.UMLSyntax.Values;
using Behavior = CommonBehavior.Behavior;

public class OpaqueExpression : ValueSpecification
{
    public Behavior behavior = null;
    /// <summary>
    /// body and language are separate lists, and nothing here keeps their lengths or orders
    /// matched.
    /// </summary>
    public List<string> body = new List<string>();
    public List<string> language = new List<string>();
    public Classification.Parameter result = null;

    public void setBehavior(Behavior behavior)
    {
        this.behavior = behavior;
    }

    public void addBody(string str)
    {
        body.Add(str);
    }

    public void setBody(List<string> lst)
    {
        body = lst;
    }

    public void addLanguage(string str)
    {
        language.Add(str);
    }

    public void setLanguage(List<string> lst)
    {
        language = lst;
    }

    public void setResult(Classification.Parameter parameter)
    {
        result = parameter;
    }
    
}
