/*
 * Maps the XMI criteria markup to and from objects through XmlSerializer. An Argument holds a
 * parameter, a nested body and tagged values. An Expression_ holds an element, a property, a
 * property chain, a filter, a parameter and a tag, and Property_ nests PropertyItem_, which nests
 * PropertyValue. Each property's Xml attribute sets its XML name, and null strings or child
 * objects are left out of the output. Only the argument's value attribute is written
 * conditionally, while Values and DataStyle never reach the XMI.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace GARVELIO.MelveRel.CommonClass
{
    #region Argument
    /// <summary>
    /// One argument node of a criteria expression; its xsitype decides whether the value attribute
    /// is written.
    /// </summary>
    [Serializable]
    public class Argument
    {
        /// <summary>
        /// Written under the literal attribute name given here, exactly as spelled.
        /// </summary>
        [XmlAttribute("xmlnsxsi")]
        public string xmlnsxsi { get; set; }

        [XmlAttribute("xsitype")]
        public ArgumentType xsitype { get; set; }

        [XmlAttribute("symbol")]
        public string symbol { get; set; }

        /// <summary>
        /// A null parameter writes no parameter element, and a missing element reads back as null.
        /// </summary>
        [XmlElement("parameter")]
        public Parameter_ parameter { get; set; }

        [XmlElement("body")]
        public unionExpressionSpecification body { get; set; }

        [XmlElement("taggedValues")]
        public TaggedValues taggedValues { get; set; }

        /// <summary>Value of a boolean argument (booleanLiteral, ValueBool, Bool_); written only for those kinds.</summary>
        [XmlAttribute("value")]
        public bool value { get; set; }
        /// <summary>
        /// XmlSerializer calls ShouldSerialize plus the property name, so value is written only for
        /// the three boolean kinds. For any other kind the attribute is omitted, and reading such
        /// an argument back leaves value at false.
        /// </summary>
        public bool ShouldSerializevalue() => xsitype == ArgumentType.booleanLiteral || xsitype == ArgumentType.ValueBool || xsitype == ArgumentType.Bool_;

        /// <summary>
        /// Values of a legend rule test (a List&lt;Element_&gt; while edited, its JSON text once
        /// stored); kept with the criteria, not written to the XMI.
        /// </summary>
        [XmlIgnore]
        public object Values { get; set; }

        /// <summary>Style of the tree node made from this argument; not written to the XMI.</summary>
        [XmlIgnore]
        public GARVELIO.MelveRel.PubControl.DependencyCriteria.CriteriaViewModel.DataStyleEntity DataStyle { get; set; }
    }
    #endregion

    #region TaggedValues
    [Serializable]
    public class TaggedValues
    {
        /// <summary>
        /// XmlElement on a list writes one entry element per item directly inside taggedValues,
        /// with no extra wrapper. A null list writes nothing.
        /// </summary>
        [XmlElement("entry")]
        public List<Entry> entry { get; set; }
    }
    /// <summary>
    /// A key/value pair; the key is an attribute and the value is a child element, so the value's
    /// text is escaped as element content.
    /// </summary>
    [Serializable]
    public class Entry
    {
        [XmlAttribute("key")]
        public string key { get; set; }

        [XmlElement("value")]
        public string value { get; set; }
    }
    #endregion

    #region Parameter
    /// <summary>
    /// Every field is a string attribute, so flags such as ordered or unique keep whatever text the
    /// XMI holds and are not parsed as booleans.
    /// </summary>
    [Serializable]
    public class Parameter_
    {
        [XmlAttribute("name")]
        public string name { get; set; }

        [XmlAttribute("type")]
        public string type { get; set; }

        [XmlAttribute("ordered")]
        public string ordered { get; set; }

        [XmlAttribute("unique")]
        public string unique { get; set; }

        [XmlAttribute("multiple")]
        public string multiple { get; set; }
    }
    #endregion

    #region Expression
    /// <summary>
    /// A criteria expression whose xsitype selects which of the optional children below are
    /// meaningful. The serializer itself enforces no such pairing.
    /// </summary>
    [Serializable]
    public class Expression_
    {
        [XmlAttribute("xmlnsxsi")]
        public string xmlnsxsi { get; set; }

        [XmlAttribute("xsitype")]
        public ExpressionType xsitype { get; set; }

        [XmlAttribute("metaclass")]
        public string metaclass { get; set; }

        /// <summary>
        /// The bool attributes here have no ShouldSerialize method, so each is always written. An
        /// attribute missing from the input reads as false.
        /// </summary>
        [XmlAttribute("includeSubtypes")]
        public bool includeSubtypes { get; set; }

        [XmlAttribute("includeCustomTypes")]
        public bool includeCustomTypes { get; set; }

        [XmlAttribute("ordered")]
        public bool ordered { get; set; }

        [XmlAttribute("unique")]
        public bool unique { get; set; }

        [XmlAttribute("stereotype")]
        public string stereotype { get; set; }

        [XmlAttribute("direction")]
        public DirectionType direction { get; set; }

        [XmlAttribute("language")]
        public string language { get; set; }

        [XmlElement("body")]
        public string body { get; set; }

        [XmlElement("taggedValues")]
        public TaggedValues taggedValues { get; set; }

        [XmlElement("element")]
        public Element_ element { get; set; }

        [XmlElement("propertyFilter")]
        public PropertyFilter propertyFilter { get; set; }

        [XmlElement("property")]
        public Property_ property { get; set; }

        /// <summary>
        /// Each Property_ becomes its own repeated chain element in list order, so the order of the
        /// steps in the XMI follows this list.
        /// </summary>
        [XmlElement("chain")]
        public List<Property_> chain { get; set; }

        [XmlElement("parameter")]
        public Parameter_ parameter { get; set; }

        [XmlElement("tag")]
        public ExpressionTag tag { get; set; }
    }

    [Serializable]
    public class ExpressionTag
    {
        [XmlAttribute("profile")]
        public string profile { get; set; }

        [XmlAttribute("stereotype")]
        public string stereotype { get; set; }

        [XmlAttribute("tag")]
        public string tag { get; set; }

        [XmlAttribute("derived")]
        public string derived { get; set; }
    }

    [Serializable]
    public class PropertyFilter
    {
        /// <summary>
        /// Holds a single entry, unlike TaggedValues, which holds a list of them.
        /// </summary>
        [XmlElement("entry")]
        public Entry entry { get; set; }
    }

    [Serializable]
    public class Element_
    {
        [XmlAttribute("xsitype")]
        public string xsitype { get; set; }

        [XmlAttribute("element")]
        public string element { get; set; }
    }

    [Serializable]
    public class Property_
    {
        [XmlAttribute("xsitype")]
        public PropertyType xsitype { get; set; }

        [XmlAttribute("metaclass")]
        public string metaclass { get; set; }

        [XmlAttribute("stereotype")]
        public string stereotype { get; set; }

        [XmlAttribute("property")]
        public string property { get; set; }

        [XmlAttribute("profile")]
        public string profile { get; set; }

        [XmlAttribute("tag")]
        public string tag { get; set; }

        [XmlAttribute("derived")]
        public string derived { get; set; }

        /// <summary>
        /// Nests a stereotype id and a typed value under the property.
        /// </summary>
        [XmlElement("propertyItem")]
        public PropertyItem_ propertyItem { get; set; }
    }

    [Serializable]
    public class PropertyItem_
    {
        [XmlAttribute("stereotypeId")]
        public string stereotypeId { get; set; }

        [XmlElement("propertyValue")]
        public PropertyValue propertyValue { get; set; }
    }

    [Serializable]
    public class PropertyValue
    {
        [XmlAttribute("xsitype")]
        public string xsitype { get; set; }

        [XmlAttribute("value")]
        public string value { get; set; }
    }
    #endregion

}
