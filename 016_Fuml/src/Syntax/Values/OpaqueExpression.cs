/*
 * Keeps an expression as text. Bodies and languages are appended to two separate lists in call
 * order, with no check that their counts match.
 */
namespace Fuml.Syntax.Values
{
    /// <summary>A value given by texts (bodies) in languages.</summary>
    public class OpaqueExpression : ValueSpecification
    {
        public List<string> body = new List<string>();
        public List<string> language = new List<string>();

        public void addBody(string body)
        {
            this.body.Add(body);
        }

        public void addLanguage(string language)
        {
            this.language.Add(language);
        }
    }
}
