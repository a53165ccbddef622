/*
 * Expression plus a DataType string and a Tag object, both initially null.
 */
namespace GARVELIO.MelveRel.UMLSyntax.TempClass;
using Expression = Values.Expression;
public class TEMPStringExpressionForExpression : Expression
{
    public string DataType { get; set; }
    public object Tag { get; set; }
}
