/*
 * Holds an unlimited-natural value as raw text, unparsed and unchecked. The parameterless
 * constructor leaves it as an empty string.
 */
namespace GARVELIO.MelveRel.UMLSyntax.Additional
{
    /// <summary>
	/// unlimited natural values
	/// </summary>
	public class UnlimitedNatural {
	    public string naturalValue=string.Empty;

        public UnlimitedNatural(string naturalValue)
        {
            this.naturalValue = naturalValue;
        }

        public UnlimitedNatural()
        {
            this.naturalValue = string.Empty;
        }
	}
}
