/*
 * Holds a named value with an integer Direction for an expression.
 */
namespace GARVELIO.MelveRel.DataService
{
    public class ExpressionParameter
    {
        public string Name { get; set; }
        public int Direction { get; set; }
        public object Value { get; set; }
    }

}
