/*
 * Defines two containers of descriptor lists. ResourceView groups template, sample-set and
 * resource descriptors, and ResourceSetDescriptors is an XML root whose authCode attribute and
 * repeated resourceItemDescriptor elements map to its members through XmlSerializer attributes.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace GARVELIO.MelveRel.CommonClass
{
    public sealed class ResourceView
    {
        /// <summary>
        /// Creating the lists here means a new instance exposes empty lists rather than null.
        /// </summary>
        public ResourceView()
        {
            TemplateDescriptors = new List<TemplateDescriptor>();
            SampleSetDescriptors = new List<SampleSetDescriptor>();
            ResourceDescriptors = new List<ResourceDescriptor>();
        }

        public List<TemplateDescriptor> TemplateDescriptors { get; set; }
        public List<SampleSetDescriptor> SampleSetDescriptors { get; set; }
        public List<ResourceDescriptor> ResourceDescriptors { get; set; }




    }


    [XmlRoot("resourceSetDescriptor")]
    public sealed class ResourceSetDescriptors
    {
        public ResourceSetDescriptors()
        {
            ResourceDescriptors = new List<ResourceDescriptor>();
        }
        [XmlAttribute("authCode")]
        public string AuthCode { get; set; }
        [XmlElement("resourceItemDescriptor")]
        public List<ResourceDescriptor> ResourceDescriptors { get; set; }


    }
}
