/*
 * Custom attribute that stores one boolean flag, fixed at construction and read back through
 * IsOutput.
 */
namespace GARVELIO.MelveRel.UMLSyntax;

public class OutputRemark: System.Attribute
{
    private bool isOutput;
    public OutputRemark(bool isOP)
    {
        isOutput = isOP;
    }
    
    public bool IsOutput
    {
        get
        {
            return isOutput;
        }
    }

}
