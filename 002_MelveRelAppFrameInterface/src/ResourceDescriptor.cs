/*
 * Maps resource, template and sample descriptor XML onto classes through XmlSerializer attributes.
 * A ResourceSetDescriptors root holds an authCode attribute and repeated resourceItemDescriptor
 * elements. Each of those elements is read as a ResourceDescriptor, whose attributes give
 * identity, versions, date and type, and whose child elements give a required resource, install
 * file pairs and a file name.
 */
using MessagePack;
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using System.Xml.Serialization;

namespace MelveRel.AppFrame.Interface
{
    [XmlRoot("resourceSetDescriptor")]
    public sealed class ResourceSetDescriptors
    {
        public ResourceSetDescriptors()
        {
            ResourceDescriptors = new List<ResourceDescriptor>();
        }

        [XmlAttribute("authCode")]
        public string AuthCode { get; set; }

        /// <summary>
        /// XmlElement on a List makes the items repeat directly under the root with no wrapper, so
        /// two resourceItemDescriptor children give a two-item list. This element name also
        /// overrides ResourceDescriptor's XmlRoot, which applies only when a ResourceDescriptor is
        /// the document root.
        /// </summary>
        [XmlElement("resourceItemDescriptor")]
        public List<ResourceDescriptor> ResourceDescriptors { get; set; }
    }

	[XmlRoot("resourceDescriptor")]
	public sealed class ResourceDescriptor
	{
		/// <summary>
		/// The initializer supplies a fixed provider string, which remains when the provider
		/// attribute is absent on read.
		/// </summary>
		[XmlAttribute("provider")]
		public string Provider { get; set; } = "Sydevik";

		[XmlAttribute("available")]
		public bool Available { get; set; }

        [XmlAttribute("id")]
        public string ResourceKey { get; set; }

        [XmlAttribute("name")]
		public string Name { get; set; }

        /// <summary>
        /// XmlSerializer reads and writes this attribute in xs:dateTime form, and text in any other
        /// format makes deserialization throw.
        /// </summary>
        [XmlAttribute("date")]
		public DateTime Date { get; set; }

        [XmlAttribute("description")]
        public string Description { get; set; }

        [XmlAttribute("minVersion")]
		public string MinVersion { get; set; }

        [XmlAttribute("maxVersion")]
		public string MaxVersion { get; set; }

        [XmlAttribute("type")]
		public ResourceType Type { get; set; }

		/// <summary>
		/// This is a single element, so each descriptor names at most one required resource.
		/// </summary>
		[XmlElement("requiredResource")]
		public RequiredResource RequiredResource { get; set; }

		[XmlElement("installation")]
		public Installation Installation { get; set; }

		[XmlElement("fileName")]
		public string FileName { get; set; }
	}

	public sealed class Installation
    {
        public Installation()
        {
            InstallItems = new List<InstallItem>();
        }

        [XmlElement("file")]
        public List<InstallItem> InstallItems { get; set; }
    }

    public sealed class InstallItem
    {
        [XmlAttribute("from")]
        public string From { get; set; }

        [XmlAttribute("to")]
        public string To { get; set; }
    }

    public sealed class RequiredResource
    {
        [XmlAttribute("id")]
        public string ResourceKey { get; set; }

        [XmlAttribute("name")]
		public string Name { get; set; }

        [XmlAttribute("minVersion")]
		public string MinVersion { get; set; }
	}

	[XmlRoot("templateDescriptor")]
	public sealed class TemplateDescriptor
	{
		[XmlElement("category")]
		public string Category { get; set; }

		/// <summary>
		/// The element text must parse as an int; otherwise deserialization throws. TemplateKind
		/// below follows the same rule.
		/// </summary>
		[XmlElement("categoryIndex")]
		public int CategoryIndex { get; set; }

		[XmlElement("templateIndex")]
		public int TemplateIndex { get; set; }

		[XmlElement("name")]
		public string Name { get; set; }

		[XmlElement("icon")]
		public string Icon { get; set; }

		/// <summary>
		/// This property has no Xml attribute, but XmlSerializer still handles it as a public
		/// property. It writes an IconBytes element in base64 when the value is set and omits the
		/// element when it is null.
		/// </summary>
		public byte[] IconBytes { get; set; }

		[XmlElement("perspective")]
		public string Perspective { get; set; }

		[XmlElement("templateKind")]
		public int TemplateKind { get; set; }

		[XmlElement("file")]
		public string FilePath { get; set; }
    }

    [XmlRoot("sampleSetDescriptor")]
    public sealed class SampleSetDescriptor
    {
        public SampleSetDescriptor()
        {
            SampleDescriptors = new List<SampleDescriptor>();
        }

        [XmlAttribute("category")]
        public string Category { get; set; }

        /// <summary>
        /// Index is kept as text and is not parsed as a number.
        /// </summary>
        [XmlAttribute("index")]
        public string Index { get; set; }

        [XmlElement("sampleDescriptor")]
        public List<SampleDescriptor> SampleDescriptors { get; set; }
    }

    public sealed class SampleDescriptor
    {
        [XmlElement("name")]
        public string Name { get; set; }

        [XmlElement("icon")]
        public string Icon { get; set; }

        [XmlElement("file")]
        public string FilePath { get; set; }

        /// <summary>
        /// Like TemplateDescriptor.IconBytes, this is written as a base64 IconBytes element
        /// whenever it is non-null.
        /// </summary>
        public byte[] IconBytes { get; set; }
    }
}
