/*
 * Groups lists of template, sample set and resource descriptors; the constructor creates all three
 * empty, so a new instance does not start with null lists.
 */
using System.Collections.Generic;

namespace MelveRel.AppFrame.Interface
{
    public sealed class ResourceView 
    {
        public ResourceView()
        {
            TemplateDescriptors = new List<TemplateDescriptor>();
            SampleSetDescriptors = new List<SampleSetDescriptor>();
            // By contrast, ResourceCache.TemplateDescriptors starts out null.
            ResourceDescriptors = new List<ResourceDescriptor>();
        }

        /// <summary>
        /// 模板描述
        /// </summary>
        public List<TemplateDescriptor> TemplateDescriptors { get; set; }

        /// <summary>
        /// 案例描述
        /// </summary>
        public List<SampleSetDescriptor> SampleSetDescriptors { get; set; }

        /// <summary>
        ///  模型资源
        /// </summary>
        public List<ResourceDescriptor> ResourceDescriptors { get; set; }
    }
}
