/*
 * Value specification made of a symbol, empty by default, and an ordered operand list.
 */
namespace GARVELIO.MelveRel.UMLSyntax.Values;

public class Expression : ValueSpecification
{
    public List<ValueSpecification> operand = new List<ValueSpecification>();
    public string symbol = "";

    /// <summary>
    /// Keeps the caller's list by reference, so a later addOperand appends to that same list.
    /// </summary>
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
