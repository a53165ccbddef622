using System.Collections.Generic;
using System.Xml.Serialization;

namespace GARVELIO.MelveRel.Language
{
    /// <summary>
    /// The glossary read from Configer\TermView.xml: the Chinese and English names of the
    /// stereotypes (by stereotype id) and of the fixed words the program puts into its texts.
    /// </summary>
    [XmlRoot("TermView")]
    public class TermView
    {
        [XmlElement("StereotypeTerm")]
        public List<StereotypeTerm> StereotypeTerms { get; set; } = new List<StereotypeTerm>();

        /// <summary>
        /// Fixed words keyed by their Chinese text, e.g. Chinese "只读", English "readOnly".
        /// </summary>
        [XmlElement("Term")]
        public List<Term> Terms { get; set; } = new List<Term>();
    }

    /// <summary>
    /// The two names of one stereotype.
    /// </summary>
    public class StereotypeTerm
    {
        [XmlAttribute]
        public string Id { get; set; }

        [XmlAttribute]
        public string Chinese { get; set; }

        [XmlAttribute]
        public string English { get; set; }
    }

    /// <summary>
    /// The two forms of one fixed word.
    /// </summary>
    public class Term
    {
        [XmlAttribute]
        public string Chinese { get; set; }

        [XmlAttribute]
        public string English { get; set; }
    }
}
