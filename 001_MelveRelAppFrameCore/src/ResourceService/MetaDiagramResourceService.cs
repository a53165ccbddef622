/*
 * Loads diagram definitions of five kinds from YAML files under the resource directory and
 * collects them in one DiagramMode list. InitalizeService picks a reader by file extension. Each
 * Read method checks the path, reads the text as UTF-8 and hands it to a new
 * YamlStringFileResourceService to deserialize, and WriteTo runs the same path in reverse.
 * DiagramMode is created once in the constructor and is only appended to, so each InitalizeService
 * call adds what it finds to what is already there. Lifecycle events bracket both initialization
 * and release.
 */
using MelveRel.AppFrame.Interface;

using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace MelveRel.AppFrame.Core.ResourceService
{
    [Serializable]
    public sealed class MetaDiagramResourceService : FileResourceService, IMetaDiagramResourceService
    {
        /// <summary>
        /// 构建
        /// </summary>
        /// <param name="resourceDir"></param>
        public MetaDiagramResourceService(string resourceDir) : base(resourceDir)
        {
            // An empty list here makes InitalizeService fall back to its five default patterns.
            SearchPatterns = new List<string>();
            DiagramMode = new DiagramMode();

            Key = "CustomizationFileResourceService";
            Kind = "CustomizationFileResourceService";
        }
        /// <summary>
        /// Get-only and created in the constructor, so a caller that holds this instance sees the
        /// items InitalizeService adds later.
        /// </summary>
        public DiagramMode DiagramMode { get; }
        public List<string> SearchPatterns { get; set; }

        /// <summary>
        /// Returns null when the name is empty or no file exists at that path; parse errors are not
        /// caught here and reach the caller.
        /// </summary>
        public DiagramMatrix ReadMatrix(string fileName)
        {
            if(!string.IsNullOrEmpty(fileName) && File.Exists(fileName))
            {
                string resourceContent = ReadAllText(fileName, Encoding.UTF8);
                
                return new YamlStringFileResourceService(ResourceDir).DeserializeObject<DiagramMatrix>(resourceContent);
            }
            return null;
        }
        /// <summary>
        /// Same guard and parse path as ReadMatrix, typed for the table files that InitalizeService
        /// routes here by the .ctf ending.
        /// </summary>
        public DiagramTable ReadTable(string fileName)
        {
            if (!string.IsNullOrEmpty(fileName) && File.Exists(fileName))
            {
                string resourceContent = ReadAllText(fileName, Encoding.UTF8);

                return new YamlStringFileResourceService(ResourceDir).DeserializeObject<DiagramTable>(resourceContent);
            }
            return null;
        }
        public DiagramObject ReadDiagram(string fileName)
        {
            if (!string.IsNullOrEmpty(fileName) && File.Exists(fileName))
            {
                string resourceContent = ReadAllText(fileName, Encoding.UTF8);

                return new YamlStringFileResourceService(ResourceDir).DeserializeObject<DiagramObject>(resourceContent);
            }
            return null;
        }
        public DiagramGantt ReadGantt(string fileName)
        {
            if (!string.IsNullOrEmpty(fileName) && File.Exists(fileName))
            {
                string resourceContent = ReadAllText(fileName, Encoding.UTF8);

                return new YamlStringFileResourceService(ResourceDir).DeserializeObject<DiagramGantt>(resourceContent);
            }
            return null;
        }
        public DiagramRelationMap ReadRelationMap(string fileName)
        {
            if(!string.IsNullOrEmpty(fileName) && File.Exists(fileName))
            {
                string resourceContent = ReadAllText(fileName, Encoding.UTF8);
                
                return new YamlStringFileResourceService(ResourceDir).DeserializeObject<DiagramRelationMap>(resourceContent);
            }
            return null;
        }


        /// <summary>
        /// A null mode writes nothing; any other object is serialized to YAML and written to
        /// fileName as UTF-8.
        /// </summary>
        public void WriteTo(object mode, string fileName)
        {
            if(mode != null)
            {
                string resourceContent = new YamlStringFileResourceService(ResourceDir).SerializeObject(mode);

                WriteAllText(fileName, resourceContent, Encoding.UTF8);
            }
        }

        public void InitalizeService()
        {
            // Raised before the directory check, so handlers run even when nothing will be loaded.
            if (Initalizing != null)
            {
                Initalizing(this, EventArgs.Empty);
            }
            if(!string.IsNullOrEmpty(ResourceDir) && Directory.Exists(ResourceDir))
            {
                // Covers a caller having set SearchPatterns to null after construction.
                if(SearchPatterns == null)
                {
                    SearchPatterns = new List<string>();
                }
                if(SearchPatterns.Count == 0)
                {
                    // The defaults apply only when no pattern was supplied; any supplied patterns
                    // replace them entirely.
                    SearchPatterns.AddRange(new string[] { "*.ctf", "*.cmf", "*.cdf","*.cgf", "*.crf" });
                }
                foreach (string searchPattern in SearchPatterns)
                {
                    // AllDirectories includes nested folders; a file matched by two overlapping
                    // patterns is visited, and added, once per pattern.
                    foreach (string file in Directory.GetFiles(ResourceDir, searchPattern, SearchOption.AllDirectories))
                    {
                        try
                        {
                            // The file's ending, not the pattern that found it, picks the reader.
                            // A file that ends in none of the five endings is skipped, for example
                            // a ".ctfx" file that a three-letter pattern can return on Windows.
                            // EndsWith is case-sensitive here, so "a.CTF" matches no branch.
                            if (file.EndsWith(".ctf"))
                            {
                                DiagramTable item = ReadTable(file);
                                if(item != null)
                                {
                                    // A null result is dropped rather than stored.
                                    DiagramMode.DiagramItems.Add(item);
                                }
                            }
                            else if (file.EndsWith(".cmf"))
                            {
                                DiagramMatrix item = ReadMatrix(file);
                                if (item != null)
                                {
                                    DiagramMode.DiagramItems.Add(item);
                                }
                            }
                            else if (file.EndsWith(".cdf"))
                            {
                                DiagramObject item = ReadDiagram(file);
                                if (item != null)
                                {
                                    DiagramMode.DiagramItems.Add(item);
                                }
                            }
                            else if (file.EndsWith(".cgf"))
                            {
                                DiagramGantt item = ReadGantt(file);
                                if (item != null)
                                {
                                    DiagramMode.DiagramItems.Add(item);
                                }
                            }
                            else if (file.EndsWith(".crf"))
                            {
                                DiagramRelationMap item = ReadRelationMap(file);
                                if (item != null)
                                {
                                    DiagramMode.DiagramItems.Add(item);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // The error is logged per file, so one bad file does not stop the scan
                            // of the rest.
                            Serilog.Log.Error("CustomDiagraming[" + file + "]解析异常", ex);
                        }
                    }
                }
            }

            // Raised whether or not the directory existed.
            if (Initalized != null)
            {
                Initalized(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Only raises the two events; the items already loaded stay in DiagramMode.
        /// </summary>
        public void ReleaseService()
        {
            if (Releasing != null)
            {
                Releasing(this, EventArgs.Empty);
            }

            if (Released != null)
            {
                Released(this, EventArgs.Empty);
            }
        }
    }
}
