using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using MelveRel.AppFrame.Interface;
using YamlDotNet.Serialization;

namespace GARVELIO.MelveRel.ConfigurationCache
{
    /// <summary>
    /// The custom diagrams installed with the program (the *.cdf files under
    /// Data\Defaults\Diagrams), grouped by category into side bar entries, so that a diagram can
    /// borrow toolbox buttons from the other diagrams of its category.
    /// </summary>
    public class MapSideBarConfigCacheService
    {
        private static MapSideBarConfigCacheService _instance;

        private MapSideBarConfigCacheService()
        {
            SideBarCacheConfigs = new List<SideBarConfigItem>();
        }

        public static MapSideBarConfigCacheService Instance()
        {
            if (_instance == null)
            {
                _instance = new MapSideBarConfigCacheService();
            }
            return _instance;
        }

        /// <summary>
        /// One entry per diagram category, in the order the categories are first met.
        /// </summary>
        public List<SideBarConfigItem> SideBarCacheConfigs { get; private set; }

        /// <summary>
        /// Reads every diagram definition (YAML, as the diagram resource service reads them) and
        /// puts it under its category's entry. Files that cannot be read are skipped.
        /// </summary>
        public void FillItemToConfig()
        {
            var configs = new List<SideBarConfigItem>();
            string directory = Path.Combine(SydevikEnvironment.BaseDirectory, SydevikEnvironment.DiagramDirectory);
            if (Directory.Exists(directory))
            {
                var files = Directory.GetFiles(directory, "*.cdf", SearchOption.AllDirectories);
                Array.Sort(files, StringComparer.Ordinal);
                foreach (var file in files)
                {
                    DiagramObject diagram;
                    try
                    {
                        diagram = new Deserializer().Deserialize<DiagramObject>(File.ReadAllText(file, Encoding.UTF8));
                    }
                    catch (Exception ex)
                    {
                        Serilog.Log.Error(ex, "CustomDiagraming[" + file + "]解析异常");
                        continue;
                    }
                    if (diagram == null || string.IsNullOrEmpty(diagram.Category))
                    {
                        continue;
                    }
                    var item = configs.Find(o => o.SideBarName == diagram.Category);
                    if (item == null)
                    {
                        item = new SideBarConfigItem
                        {
                            SideBarId = diagram.Category,
                            SideBarName = diagram.Category,
                            DiagramObjects = new List<DiagramObject>()
                        };
                        configs.Add(item);
                    }
                    item.DiagramObjects.Add(diagram);
                }
            }
            SideBarCacheConfigs = configs;
        }
    }
}
