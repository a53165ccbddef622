/*
 * Holds one node-ordering configuration read from YAML and turns a named section of it into a
 * lookup from customization id to order index. InitalizeService loads the configuration and
 * GetOrderDic reads it afterward. Before loading, or when the file is absent, lookups come back
 * empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using MelveRel.AppFrame.Interface;

using System.Xml.Serialization;

namespace MelveRel.AppFrame.Core.ResourceService
{
    public sealed class NodeOrderFileResourceService : FileResourceService, _INodeOrderFileResourceService
    {
        /// <summary>
        /// 构建
        /// </summary>
        /// <param name="resourceDir"></param>
        public NodeOrderFileResourceService(string resourceDir) : base(resourceDir)
        {
        }
        /// <summary>
        /// Stays null until InitalizeService finds the file; GetOrderDic treats null as "no
        /// orders".
        /// </summary>
        OrderMode OrderMode { get; set; }
        public void InitalizeService()
        {
            if (Initalizing != null)
            {
                Initalizing(this, EventArgs.Empty);
            }
            
            if(!string.IsNullOrEmpty(ResourceDir) && Directory.Exists(ResourceDir))
            {
                // The path comes from the application base directory, not from ResourceDir;
                // ResourceDir only has to exist for this load to run.
                string file = System.IO.Path.Combine(SydevikEnvironment.BaseDirectory, "Configer", "default.nog");
                OrderMode = ReadFrom(file);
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
            if (Released != null)
            {
                Released(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Yields default(T), which is null for reference types, when the name is empty or the file
        /// is missing.
        /// </summary>
        private T ReadFrom<T>(string fileName)
        {
            if(!string.IsNullOrEmpty(fileName) && File.Exists(fileName))
            {
                string resourceContent = ReadAllText(fileName, Encoding.UTF8);
                
                return new YamlStringFileResourceService(ResourceDir).DeserializeObject<T>(resourceContent);
            }
            return default(T);
        }
        /// <summary>
        /// Find takes the first section whose Name matches. Example: a section with orders (a,1),
        /// (b,2), (a,5) gives {a:5, b:2}, because a later entry with the same id overwrites the
        /// earlier one. An unknown key, or no loaded configuration, gives an empty dictionary.
        /// </summary>
        internal Dictionary<string,int> GetOrderDic(string key)
        {
            Dictionary<string, int> dics = new Dictionary<string, int>();
            if (OrderMode == null)
            {
                return dics;
            }
            var item = OrderMode.NodeOrderModes.Find(o => o.Name == key);
            if(item != null)
            {
                foreach (var nodeOrder in item.NodeOrders)
                {
                    dics[nodeOrder.customizationId] = nodeOrder.orderIndex;
                }
            }
            return dics;
        }
        public OrderMode ReadFrom(string fileName)
        {
            return ReadFrom<OrderMode>(fileName);
        }

        /// <summary>
        /// A null mode writes nothing.
        /// </summary>
        public void WriteTo(OrderMode mode, string fileName)
        {
            if(mode != null)
            {
                string resourceContent = new YamlStringFileResourceService(ResourceDir).SerializeObject(mode);

                WriteAllText(fileName, resourceContent, Encoding.UTF8);
            }
        }
    }
}
