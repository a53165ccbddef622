/*
 * Behavior whose bodies and languages are kept as two string lists; addBody and addLanguage append
 * separately, so nothing in this class keeps the two lists the same length.
 */
using System.Collections.Generic;

namespace GARVELIO.MelveRel.UMLSyntax.CommonBehavior
{
    public class OpaqueBehavior : Behavior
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
