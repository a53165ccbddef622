/*
 * Discovers plugins through MEF. Each subfolder of the Plugins folder under the application base
 * directory that holds a plugin.xml becomes a DirectoryCatalog inside one AggregateCatalog, and a
 * CompositionContainer fills Plugins from it. InitPlugins must run first, because LoadPlugin and
 * UnloadPlugin work on the catalog and container that it creates. Run dispatches by key to the
 * loaded plugins, and plugin descriptions come from the XML files next to the assemblies.
 */
using MelveRel.AppFrame.Interface;

using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace MelveRel.AppFrame.Core.ResourceService
{
    /// <summary>
    /// 插件管理类。
    /// 功能：
    /// 1.用于获取所有的插件实例
    /// 2.支持插件的动态加载和卸载
    /// </summary>
    public sealed class PluginManager: IPluginManager
    {
        private readonly string resourceDir = Path.Combine(SydevikEnvironment.BaseDirectory, "Plugins");
        /// <summary>
        /// 组合容器
        /// </summary>
        private CompositionContainer container;
        /// <summary>
        /// 用于扩展组件产品的目录
        /// </summary>
        private AggregateCatalog catalog;
        /// <summary>
        /// Holds only the descriptions that deserialized to a non-null value.
        /// </summary>
        public List<PluginDescription> PluginDescriptions { get; set; }
        /// <summary>
        /// 用于获取所有的插件实例
        /// </summary>
        [ImportMany(typeof(IPlugin), AllowRecomposition = true)]
        public IEnumerable<IPlugin> Plugins { get; set; }
        public PluginManager()
        {
            PluginDescriptions = new List<PluginDescription>();
            // Starts empty, so Run can be called before InitPlugins without a null reference.
            Plugins = new List<IPlugin>();
        }
        /// <summary>
        /// The local catalog shadows the field, and this.catalog is the aggregate; adding to it
        /// triggers recomposition of Plugins. The empty batch and SatisfyImportsOnce then run
        /// import satisfaction for this instance again.
        /// </summary>
        public void LoadPlugin(string path)
        {
            var catalog = new DirectoryCatalog(path);
            var batch = new CompositionBatch();
            this.catalog.Catalogs.Add(catalog);
            container.Compose(batch);
            container.SatisfyImportsOnce(this);
        }
        public void UnloadPlugin(string path)
        {
            // Here path is passed as the MEF contract name, while the loop below treats the same
            // value as a directory.
            var export = container.GetExports<IPlugin>(path);
            if(export != null)
            {
                container.ReleaseExports(export);
            }
            // Normalising to a full path lets relative input match DirectoryCatalog.FullPath in
            // the case-insensitive comparison.
            string fullPath = Path.GetFullPath(path);
            // ToList takes a snapshot, so removing from the aggregate inside the loop does not
            // change the sequence being enumerated.
            foreach (var directoryCatalog in catalog.Catalogs.OfType<DirectoryCatalog>().ToList())
            {
                if (string.Equals(directoryCatalog.FullPath, fullPath, StringComparison.OrdinalIgnoreCase))
                {
                    catalog.Catalogs.Remove(directoryCatalog);
                }
            }
        }

        /// <summary>
        /// 用于初始化插件实例
        /// </summary>
        public void InitPlugins()
        {
            // When the Plugins folder is missing, catalog and container stay null.
            if (!string.IsNullOrEmpty(resourceDir) && Directory.Exists(resourceDir))
            {
                catalog = new AggregateCatalog();

                string[] directorys = Directory.GetDirectories(resourceDir);
                foreach (string directory in directorys)
                {
                    string pluginDescriptionFile = Path.Combine(directory,"plugin.xml");
                    if (File.Exists(pluginDescriptionFile))
                    {
                        // The folder's catalog is added below even when the description fails to
                        // parse; only a missing plugin.xml keeps a folder out.
                        PluginDescription pluginDescription = DeserializeFromXml<PluginDescription>(pluginDescriptionFile);
                        if(pluginDescription != null)
                        {
                            PluginDescriptions.Add(pluginDescription);
                        }
                        //比如：C://plugins/SampleWindowExport.dll,那么path="plugins"
                        DirectoryCatalog directoryCatalog = new DirectoryCatalog(directory);
                        //加载path文件夹下所有类似SampleWindowExport.dll的插件dll
                        catalog.Catalogs.Add(directoryCatalog);
                    }
                    else
                    {
                        Serilog.Log.Error("插件" + directory + "缺少描述文件plugin.xml,加载失败。");
                    }
                }
                

                // ComposeParts sets Plugins from every catalog gathered above.
                container = new CompositionContainer(catalog);

                container.ComposeParts(this);
            }
        }

        /// <summary>
        /// Calls Run on every plugin whose Key matches, so duplicate keys run all of them; when
        /// nothing matches, nothing happens.
        /// </summary>
        public void Run(string key)
        {
            foreach (var item in Plugins)
            {
                if(item.Key == key)
                {
                    item.Run();
                }
            }
        }
        /// <summary>
        /// 从XML中反序列化对象
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        private T DeserializeFromXml<T>(string filePath)
        {
            // Any failure, including a missing file or malformed XML, is written to the console
            // and becomes default(T).
            try
            {
                if (!File.Exists(filePath)) throw new ArgumentNullException(filePath + " not Exists");
                using (StreamReader readStream = new StreamReader(filePath))
                {
                    XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
                    return (T)xmlSerializer.Deserialize(readStream);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            return default(T);
        }
    }
}
