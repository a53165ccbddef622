using System;
using System.Collections.Generic;

namespace GARVELIO.MelveRel.ConfigurationCache
{
    /// <summary>
    /// The process guide template: its items form a tree through Pid. Read from
    /// Configer\ProcessGuiderTemplate.xml.
    /// </summary>
    [Serializable]
    public class ProcessGuiderTemPlateView
    {
        private static readonly string configFileName = "ProcessGuiderTemplate.xml";
        private static ProcessGuiderTemPlateView _instance;

        public ProcessGuiderTemPlateView()
        {
            ProcessGuiderItems = new List<ProcessGuiderItem>();
        }

        public static ProcessGuiderTemPlateView Instance()
        {
            if (_instance == null)
            {
                _instance = new ProcessGuiderTemPlateView();
            }
            return _instance;
        }

        public List<ProcessGuiderItem> ProcessGuiderItems { get; set; }

        /// <summary>
        /// Replaces the shared instance with the shipped template; a missing or unreadable file
        /// gives no items.
        /// </summary>
        public void ReadConfig()
        {
            var view = XmlConfigFile.Read<ProcessGuiderTemPlateView>(XmlConfigFile.ConfigerPath(configFileName)) ?? new ProcessGuiderTemPlateView();
            view.ProcessGuiderItems ??= new List<ProcessGuiderItem>();
            _instance = view;
        }
    }
}
