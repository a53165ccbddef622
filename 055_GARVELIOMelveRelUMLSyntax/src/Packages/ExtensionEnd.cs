/*
 * A property end typed by a Stereotype. lower starts at 0, and setLower stores any int as given,
 * negatives included.
 */
using GARVELIO.MelveRel.UMLSyntax.Classification;

namespace GARVELIO.MelveRel.UMLSyntax.Packages
{
    public class ExtensionEnd : Property
    {
        public int lower;
        public Stereotype? type;

        public void setLower(int num) {
            this.lower = num;
        }

        public void setType(Stereotype stereotype) {
            this.type = stereotype;
        }
    }
}
