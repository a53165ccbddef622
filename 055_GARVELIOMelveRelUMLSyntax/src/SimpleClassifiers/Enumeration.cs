/*
 * Extends DataType with a list of enumeration literals. addOwnedLiteral appends without setting
 * the literal's enumeration, so callers link that side themselves.
 */
using System.Collections.Generic;

namespace GARVELIO.MelveRel.UMLSyntax.SimpleClassifiers
{
    public class Enumeration : DataType
    {
        public List<EnumerationLiteral> ownedLiteral = new List<EnumerationLiteral>();

        public void addOwnedLiteral(EnumerationLiteral ownedLiteral)
        {
            this.ownedLiteral.Add(ownedLiteral);
        }

        public void setOwnedLiteral(List<EnumerationLiteral> literals)
        {
            this.ownedLiteral = literals;
        }
    }
}
