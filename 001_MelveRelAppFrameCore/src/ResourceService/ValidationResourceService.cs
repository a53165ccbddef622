/*
 * Loads validation suites from YAML files under the resource directory into a map keyed by suite
 * Id, and gathers them into one ValidationMode on request. InitalizeService fills the map,
 * ReleaseService clears it, and GetFullValidationSuite reflects the map as it is when called.
 */
using MelveRel.AppFrame.Interface;

using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace MelveRel.AppFrame.Core.ResourceService
{
    [Serializable]
    public sealed class ValidationResourceService : FileResourceService, _IValidationResourceService
    {
        /// <summary>
        /// A later file whose Id is already present replaces the earlier suite.
        /// </summary>
        private Dictionary<string, ValidationSuite> dics = null;
        /// <summary>
        /// 构建
        /// </summary>
        /// <param name="resourceDir"></param>
        public ValidationResourceService(string resourceDir) : base(resourceDir)
        {
            SearchPatterns = new List<string>();
            dics = new Dictionary<string, ValidationSuite>();

            Key = "ValidationResourceService";
            Kind = "ValidationResourceService";
        }
        public List<string> SearchPatterns { get; set; }

        /// <summary>
        /// Returns null for an empty name or a missing file; YAML errors reach the caller.
        /// </summary>
        public ValidationSuite ReadFrom(string fileName)
        {
            if(!string.IsNullOrEmpty(fileName) && File.Exists(fileName))
            {
                string resourceContent = ReadAllText(fileName, Encoding.UTF8);
                
                return new YamlStringFileResourceService(ResourceDir).DeserializeObject<ValidationSuite>(resourceContent);
            }
            return null;
        }

        /// <summary>
        /// A null suite writes nothing.
        /// </summary>
        public void WriteTo(ValidationSuite mode, string fileName)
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
                    SearchPatterns.Add("*.mvr");
                }
                foreach (string searchPattern in SearchPatterns)
                {
                    foreach (string file in Directory.GetFiles(ResourceDir, searchPattern, SearchOption.AllDirectories))
                    {
                        try
                        {
                            // A null suite makes item.Id throw; the catch logs it and the scan
                            // goes on.
                            ValidationSuite item = ReadFrom(file);
                            dics[item.Id] = item;
                        }
                        catch (Exception ex)
                        {
                            Serilog.Log.Error("Validation解析异常", ex);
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
            // Cleared between the two events, so Releasing handlers still see the loaded suites.
            dics.Clear();
            if (Released != null)
            {
                Released(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Builds a new ValidationMode on each call. It holds the stored suite instances in the
        /// dictionary's enumeration order.
        /// </summary>
        internal ValidationMode GetFullValidationSuite()
        {
            ValidationMode mode = new ValidationMode();

            foreach (var key in dics)
            {
                mode.ValidationSuites.Add(key.Value);
            }
            
            return mode;
        }
    }
}
