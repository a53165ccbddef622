using System.IO;
using MelveRel.AppFrame.Interface;

namespace GARVELIO.MelveRel.ConfigurationCache
{
    /// <summary>
    /// The project templates and sample sets installed with the program. Each lives in its own
    /// folder under Data\Templates or Data\Samples with a descriptor.xml at its top; the file and
    /// icon paths in a descriptor are relative to that folder.
    /// </summary>
    public class ResourceViewCacheService
    {
        private static ResourceViewCacheService _instance;

        private ResourceViewCacheService()
        {
            ResourceView = new ResourceView();
        }

        public static ResourceViewCacheService Instance()
        {
            if (_instance == null)
            {
                _instance = new ResourceViewCacheService();
            }
            return _instance;
        }

        public ResourceView ResourceView { get; private set; }

        public static string TemplatesDirectory => Path.Combine(SydevikEnvironment.BaseDirectory, "Data", "Templates");

        public static string SamplesDirectory => Path.Combine(SydevikEnvironment.BaseDirectory, "Data", "Samples");

        /// <summary>
        /// Reads every template and sample set descriptor, in folder name order; a folder without
        /// a readable descriptor is skipped.
        /// </summary>
        public void InitData()
        {
            var view = new ResourceView();
            foreach (var folder in GetFolders(TemplatesDirectory))
            {
                var descriptor = XmlConfigFile.Read<TemplateDescriptor>(Path.Combine(folder, "descriptor.xml"));
                if (descriptor == null)
                {
                    continue;
                }
                descriptor.FilePath = ToFullPath(folder, descriptor.FilePath);
                descriptor.Icon = ToFullPath(folder, descriptor.Icon);
                view.TemplateDescriptors.Add(descriptor);
            }
            foreach (var folder in GetFolders(SamplesDirectory))
            {
                var descriptor = XmlConfigFile.Read<SampleSetDescriptor>(Path.Combine(folder, "descriptor.xml"));
                if (descriptor == null)
                {
                    continue;
                }
                foreach (var sample in descriptor.SampleDescriptors)
                {
                    sample.FilePath = ToFullPath(folder, sample.FilePath);
                    sample.Icon = ToFullPath(folder, sample.Icon);
                }
                view.SampleSetDescriptors.Add(descriptor);
            }
            ResourceView = view;
        }

        private static string[] GetFolders(string directory)
        {
            if (!Directory.Exists(directory))
            {
                return [];
            }
            var folders = Directory.GetDirectories(directory);
            System.Array.Sort(folders, System.StringComparer.Ordinal);
            return folders;
        }

        private static string ToFullPath(string folder, string path)
        {
            return string.IsNullOrEmpty(path) ? path : Path.Combine(folder, path);
        }
    }
}
