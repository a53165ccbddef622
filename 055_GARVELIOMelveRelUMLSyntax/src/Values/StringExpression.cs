/*
 * Templateable string expression with a symbol, an operand list and links to an owning expression
 * and a sub-expression.
 */
namespace GARVELIO.MelveRel.UMLSyntax.Values;

public class StringExpression : CommonStructure.TemplateableElement
{
    public StringExpression? owningExpression = null;
    public StringExpression? subExpression = null;
    public List<ValueSpecification> operand = new List<ValueSpecification>();
    public string symbol = "";

    public void setOwningExpression(StringExpression expression)
    {
        owningExpression = expression;
    }

    /// <summary>
    /// Sets only this side of the link; the sub-expression's owningExpression stays unchanged
    /// unless it is set separately.
    /// </summary>
    public void setSubExpression(StringExpression expression)
    {
        subExpression = expression;
    }

    public void setOperand(List<ValueSpecification> specifications)
    {
        operand = specifications;
    }

    public void addOperand(ValueSpecification specification)
    {
        operand.Add(specification);
    }

    public void setSymbol(string symbol)
    {
        this.symbol = symbol;
    }
    
}
