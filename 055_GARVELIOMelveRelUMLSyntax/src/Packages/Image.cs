/*
 * Stores an image as a list of content strings plus format and location strings. Format and
 * location start as empty strings rather than null. setContent keeps the caller's list, so
 * appending through either reference changes both.
 */
using System.Collections.Generic;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;

namespace GARVELIO.MelveRel.UMLSyntax.Packages
{
    public class Image : Element 
    {
        public List<string> content = new List<string>();
        public string format = string.Empty;
        public string location = string.Empty;

        public void addContent(string strContent)
        {
            this.content.Add(strContent);
        }

        public void setContent(List<string> lst)
        {
            this.content = lst;
        }

        public void setFormat(string strFormat)
        {
            this.format = strFormat;
        }

        public void setLocation(string strLocation)
        {
            this.location = strLocation;
        }

    }
}
