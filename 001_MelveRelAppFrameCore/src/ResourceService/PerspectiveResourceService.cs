/*
 * Reads perspective definitions from YAML files under the resource directory into a map keyed by
 * each item's ProjectPerspective value, and can gather them into one PerspectiveMode.
 * InitalizeService fills the map, ReleaseService empties it, and GetFullPerspectiveItems copies
 * whatever the map holds when it is called.
 */
using MelveRel.AppFrame.Interface;

using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace MelveRel.AppFrame.Core.ResourceService
{
    [Serializable]
    public sealed class PerspectiveResourceService : FileResourceService, _IPerspectiveResourceService
    {
        /// <summary>
        /// Holds one entry per ProjectPerspective value. A later file with the same value replaces
        /// the earlier entry, so file enumeration order decides which one is kept.
        /// </summary>
        private Dictionary<ProjectPerspective, PerspectiveItem> dics = null;

        /// <summary>
        /// 构建
        /// </summary>
        /// <param name="resourceDir"></param>
        public PerspectiveResourceService(string resourceDir) : base(resourceDir)
        {
            SearchPatterns = new List<string>();
            dics = new Dictionary<ProjectPerspective, PerspectiveItem>();

            Key = "PerspectiveFileResourceService";
            Kind = "PerspectiveFileResourceService";
        }
        public List<string> SearchPatterns { get; set; }

        /// <summary>
        /// Returns null for an empty name or a missing file; YAML errors reach the caller.
        /// </summary>
        public PerspectiveItem ReadFrom(string fileName)
        {
            if(!string.IsNullOrEmpty(fileName) && File.Exists(fileName))
            {
                string resourceContent = ReadAllText(fileName, Encoding.UTF8);
                
                return new YamlStringFileResourceService(ResourceDir).DeserializeObject<PerspectiveItem>(resourceContent);
            }
            return null;
        }

        /// <summary>
        /// A null item writes nothing; otherwise the item goes out as UTF-8 YAML.
        /// </summary>
        public void WriteTo(PerspectiveItem mode, string fileName)
        {
            if(mode != null)
            {
                string resourceContent = new YamlStringFileResourceService(ResourceDir).SerializeObject(mode);

                WriteAllText(fileName, resourceContent, Encoding.UTF8);
            }
        }

        public void InitalizeService()
        {
            if (Initalizing != null)
            {
                Initalizing(this, EventArgs.Empty);
            }
            if(!string.IsNullOrEmpty(ResourceDir) && Directory.Exists(ResourceDir))
            {
                if(SearchPatterns == null)
                {
                    SearchPatterns = new List<string>();
                }
                if(SearchPatterns.Count == 0)
                {
                    // Used only when no pattern was supplied.
                    SearchPatterns.Add("*.pmd");
                }
                foreach (string searchPattern in SearchPatterns)
                {
                    foreach (string file in Directory.GetFiles(ResourceDir, searchPattern, SearchOption.AllDirectories))
                    {
                        try
                        {
                            // A null result makes the next line throw; the catch logs it and the
                            // scan goes on with the next file.
                            PerspectiveItem item = ReadFrom(file);
                            dics[item.ProjectPerspective] = item;
                        }
                        catch (Exception ex)
                        {
                            Serilog.Log.Error("Perspective解析异常", ex);
                        }
                    }
                }
            }
            if(Initalized != null)
            {
                Initalized(this, EventArgs.Empty);
            }
        }

        public void ReleaseService()
        {
            if (Releasing != null)
            {
                Releasing(this, EventArgs.Empty);
            }
            // Cleared between the two events, so Releasing handlers still see the loaded items.
            dics.Clear();
            if (Released != null)
            {
                Released(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Builds a new mode on each call. It holds references to the stored items, not copies, in
        /// the dictionary's enumeration order.
        /// </summary>
        internal PerspectiveMode GetFullPerspectiveItems()
        {
            PerspectiveMode mode = new PerspectiveMode();
            
            foreach (var key in dics.Values)
            {
                mode.ProjectPerspectiveItems.Add(key);
            }

            return mode;
        }
    }
}
