/*
 * Holds a separator, a prefix and a NumberingScheme; the constructor sets all three together, and
 * each can be changed afterward.
 */
namespace GARVELIO.MelveRel.CommonClass
{
    public class NumberingRule
    {
        public NumberingRule(string separator, string prefix, NumberingScheme scheme)
        {
            Separator = separator;
            Prefix = prefix;
            NumberingScheme = scheme;
        }
        public string Separator { get; set; }
        public string Prefix { get; set; }
        public NumberingScheme NumberingScheme { get; set; }
    }
}
