/*
 * Describes one XML element for XmlSerializer. It maps four attributes, an optional taggedValues
 * child, and any number of repeated value children, each read into a callExpressionSpecification.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace GARVELIO.MelveRel.CommonClass
{
    [Serializable]
    public class unionExpressionSpecification
    {
        [XmlAttribute("xsitype")]
        public string xsitype { get; set; }

        [XmlAttribute("xmlnames")]
        public string xmlnames { get; set; }

        [XmlAttribute("ordered")]
        public bool ordered { get; set; }

        [XmlAttribute("unique")]
        public bool unique { get; set; }

        [XmlElement("taggedValues")]
        public TaggedValues taggedValues { get; set; }

        [XmlElement("value")]
        public List<callExpressionSpecification> value { get; set; }

    }
}
