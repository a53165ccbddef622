/*
 * Loads schema models from YAML files under the resource directory into a map keyed by each
 * model's Id, exposes that map through an indexer, and can merge every loaded model into one.
 * InitalizeService fills the map and ReleaseService clears it. The indexer and GetFullShcemaModel
 * see whatever is loaded when they are called.
 */
using MelveRel.AppFrame.Interface;

using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace MelveRel.AppFrame.Core.ResourceService
{
    [Serializable]
    public sealed class SchemaFileResourceService : FileResourceService, _ISchemaFileResourceService
    {
        /// <summary>
        /// A later file whose Id is already present replaces the earlier entry.
        /// </summary>
        private Dictionary<string, SchemaModelItem> dics = null;
        /// <summary>
        /// 构建
        /// </summary>
        /// <param name="resourceDir"></param>
        public SchemaFileResourceService(string resourceDir) : base(resourceDir)
        {
            SearchPatterns = new List<string>();
            dics = new Dictionary<string, SchemaModelItem>();

            Key = "SchemaFileResourceService";
            Kind = "SchemaFileResourceService";
        }
        /// <summary>
        /// Get returns null for an empty or unknown key. Set ignores an empty key, removes the
        /// entry when the value is null, and otherwise adds or replaces it. For example, after
        /// this["A"] = null, reading this["A"] returns null.
        /// </summary>
        public SchemaModelItem this[string key]
        {
            get
            {
                if (!string.IsNullOrEmpty(key) && dics.ContainsKey(key))
                {
                    return dics[key];
                }
                return null;
            }
            set
            {
                if (string.IsNullOrEmpty(key))
                {
                    return;
                }

                if (value == null)
                {
                    dics.Remove(key);
                    return;
                }
                dics[key] = value;
            }
        }
        public List<string> SearchPatterns { get; set; }

        public void InitalizeService()
        {
            if (Initalizing != null)
            {
                Initalizing(this, EventArgs.Empty);
            }
            if (!string.IsNullOrEmpty(ResourceDir) && Directory.Exists(ResourceDir))
            {
                if (SearchPatterns == null)
                {
                    SearchPatterns = new List<string>();
                }
                if (SearchPatterns.Count == 0)
                {
                    // Used only when no pattern was supplied.
                    SearchPatterns.Add("*.schema");
                }
                foreach (string searchPattern in SearchPatterns)
                {
                    foreach (string file in Directory.GetFiles(ResourceDir, searchPattern, SearchOption.AllDirectories))
                    {
                        try
                        {
                            SchemaModelItem item = ReadFrom(file);
                            // A null model makes item.Id throw; the catch logs it and the scan
                            // continues.
                            dics[item.Id] = item;
                        }
                        catch (Exception ex)
                        {
                            Serilog.Log.Error("Schema文件解析异常", ex);
                        }
                    }
                }
            }
            if (Initalized != null)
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
            // Cleared between the two events, so Releasing handlers still see the loaded models.
            dics.Clear();
            if (Released != null)
            {
                Released(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Has no null guard: whatever is passed, null included, goes to the serializer, and the
        /// result is written as UTF-8.
        /// </summary>
        public void WriteTo(SchemaModelItem mode, string fileName)
        {
            string resourceContent = new YamlStringFileResourceService(ResourceDir).SerializeObject(mode);
            WriteAllText(fileName, resourceContent, Encoding.UTF8);
        }

        /// <summary>
        /// Has no empty-name or existence check; errors reach the caller, and InitalizeService
        /// catches them per file.
        /// </summary>
        public SchemaModelItem ReadFrom(string fileName)
        {
            string resourceContent = ReadAllText(fileName, Encoding.UTF8);
            return new YamlStringFileResourceService(ResourceDir).DeserializeObject<SchemaModelItem>(resourceContent);
        }
        /// <summary>
        /// 获取模式
        /// </summary>
        /// <returns></returns>
        internal SchemaModelItem GetFullShcemaModel()
        {
            SchemaModelItem mode = new SchemaModelItem();
            bool first = true;

            // Example: models A (two SchemaDatas, one relation) and B (three SchemaDatas, no
            // relations), with A enumerated first, give A's Version, Name and NameAs with five
            // SchemaDatas and one relation. With an empty map, the new model is returned
            // untouched.
            foreach (var key in dics.Values)
            {
                if(first)
                {
                    // Takes the first item's header values; all lists are copied below.
                    first = false;
                    mode.Version = key.Version;
                    mode.Name = key.Name;
                    mode.NameAs = key.NameAs;
                }
                mode.SchemaDatas.AddRange(key.SchemaDatas);
                mode.SchemaRelations.AddRange(key.SchemaRelations);
            }

            return mode;
        }
    }
}
