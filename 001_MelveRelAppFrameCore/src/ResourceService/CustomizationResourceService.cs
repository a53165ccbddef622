using MelveRel.AppFrame.Interface;

using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace MelveRel.AppFrame.Core.ResourceService
{
    /// <summary>
    /// Keeps the customization files found under the resource directory, by file;
    /// GetFullCustomizationItems merges them into one mode.
    /// </summary>
    [Serializable]
    public sealed class CustomizationResourceService : FileResourceService, ICustomizaitonResourceService, _ICustomizaitonResourceService
    {
        private Dictionary<string, CustomizationMode> dics = null;

        /// <summary>
        /// 构建
        /// </summary>
        /// <param name="resourceDir"></param>
        public CustomizationResourceService(string resourceDir) : base(resourceDir)
        {
            SearchPatterns = new List<string>();
            dics = new Dictionary<string, CustomizationMode>();

            Key = "CustomizationResourceService";
            Kind = "CustomizationResourceService";
        }

        public List<string> SearchPatterns { get; set; }

        /// <summary>
        /// Returns null for an empty name or a missing file.
        /// </summary>
        public CustomizationMode ReadFrom(string fileName)
        {
            if (!string.IsNullOrEmpty(fileName) && File.Exists(fileName))
            {
                string resourceContent = ReadAllText(fileName, Encoding.UTF8);

                return new YamlStringFileResourceService(ResourceDir).DeserializeObject<CustomizationMode>(resourceContent);
            }
            return null;
        }

        public void WriteTo(CustomizationMode mode, string fileName)
        {
            if (mode != null)
            {
                string resourceContent = new YamlStringFileResourceService(ResourceDir).SerializeObject(mode);

                WriteAllText(fileName, resourceContent, Encoding.UTF8);
            }
        }

        public void InitalizeService()
        {
            Initalizing?.Invoke(this, EventArgs.Empty);
            if (!string.IsNullOrEmpty(ResourceDir) && Directory.Exists(ResourceDir))
            {
                if (SearchPatterns == null)
                {
                    SearchPatterns = new List<string>();
                }
                if (SearchPatterns.Count == 0)
                {
                    SearchPatterns.Add("*.cust");
                }
                foreach (string searchPattern in SearchPatterns)
                {
                    foreach (string file in Directory.GetFiles(ResourceDir, searchPattern, SearchOption.AllDirectories))
                    {
                        try
                        {
                            CustomizationMode item = ReadFrom(file);
                            if (item != null)
                            {
                                dics[file] = item;
                            }
                        }
                        catch (Exception ex)
                        {
                            // A bad file is logged and skipped so the other files still load.
                            Serilog.Log.Error(ex, "Customization[" + file + "]解析异常");
                        }
                    }
                }
            }
            Initalized?.Invoke(this, EventArgs.Empty);
        }

        public void ReleaseService()
        {
            Releasing?.Invoke(this, EventArgs.Empty);
            dics.Clear();
            Released?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Builds a new mode on each call with the customizations and relations of every file, in
        /// the order the files were found; a file without one of the lists adds nothing to it.
        /// </summary>
        internal CustomizationMode GetFullCustomizationItems()
        {
            CustomizationMode mode = new CustomizationMode();

            foreach (var item in dics.Values)
            {
                if (item.Customizations != null)
                {
                    mode.Customizations.AddRange(item.Customizations);
                }
                if (item.Relations != null)
                {
                    mode.Relations.AddRange(item.Relations);
                }
            }

            return mode;
        }
    }
}
