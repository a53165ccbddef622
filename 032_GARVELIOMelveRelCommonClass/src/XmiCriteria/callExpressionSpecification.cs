using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using GARVELIO.MelveRel.PubControl.DependencyCriteria.CriteriaViewModel;

namespace GARVELIO.MelveRel.CommonClass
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

        [XmlAttribute("xmlnsxsi")]
        public string xmlnsxsi { get; set; }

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

        /// <summary>
        /// Line style of the derived relation that this expression yields; kept with the
        /// criteria, not written to the XMI.
        /// </summary>
        [XmlIgnore]
        public DataStyleEntity DataStyle { get; set; }

        /// <summary>Id of the relation line item this expression was made from, if any.</summary>
        [XmlIgnore]
        public string RelationLineItemIdTag { get; set; }

        /// <summary>Caption shown for the derived property, if any.</summary>
        [XmlIgnore]
        public string PropertyCaptionTag { get; set; }
    }
}
