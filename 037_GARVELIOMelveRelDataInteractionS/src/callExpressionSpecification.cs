using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace GARVELIO.MelveRel.DataInteraction.SyntaxCreation
{
   [Serializable]
   public  class callExpressionSpecification
    {
        /// <summary>
        /// This is a plain unqualified attribute literally named "xsitype", not the namespaced
        /// xsi:type.
        /// </summary>
        [XmlAttribute("xsitype")]
        public string xsitype { get; set; }

        [XmlAttribute("xmlnames")]
        public string xmlnames { get; set; }

        [XmlAttribute("includeCustomTypes")]
        public bool includeCustomTypes { get; set; }

        [XmlAttribute("includeSubtypes")]
        public bool includeSubtypes { get; set; }

        [XmlElement("taggedValues")]
        public TaggedValues taggedValues { get; set; }

        /// <summary>
        /// Each Argument maps to a repeated &lt;argument&gt; element, with no wrapper element.
        /// </summary>
        [XmlElement("argument")]
        public List<Argument> argument { get; set; }

        [XmlElement("expression")]
        public Expression_ expression { get; set; }

    }
}
