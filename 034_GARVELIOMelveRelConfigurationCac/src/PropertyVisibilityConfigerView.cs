using System;
using System.Collections.Generic;
using System.IO;

namespace GARVELIO.MelveRel.ConfigurationCache
{
    /// <summary>
    /// The user's choices of which properties the property panel shows per element kind, keyed by
    /// schema id; kept in PropertyVisibilityConfiger.xml in the local config folder.
    /// </summary>
    [Serializable]
    public class PropertyVisibilityConfigerView
    {
        private static readonly string configFileName = "PropertyVisibilityConfiger.xml";
        private static PropertyVisibilityConfigerView _instance;

        public PropertyVisibilityConfigerView()
        {
            VisibilityConfigerItems = new List<VisibilityConfigerItem>();
        }

        public static PropertyVisibilityConfigerView Instance()
        {
            if (_instance == null)
            {
                _instance = new PropertyVisibilityConfigerView();
            }
            return _instance;
        }

        public List<VisibilityConfigerItem> VisibilityConfigerItems { get; set; }

        /// <summary>
        /// Replaces the shared instance with the stored one; a missing or unreadable file gives an
        /// empty list.
        /// </summary>
        public void ReadConfig()
        {
            var view = XmlConfigFile.Read<PropertyVisibilityConfigerView>(Path.Combine(LocalConfiger.LocalConfigPath, configFileName)) ?? new PropertyVisibilityConfigerView();
            view.VisibilityConfigerItems ??= new List<VisibilityConfigerItem>();
            _instance = view;
        }

        /// <summary>
        /// Writes the shared instance, whichever instance this is called on.
        /// </summary>
        public void WriteConfig()
        {
            XmlConfigFile.Write(Path.Combine(LocalConfiger.LocalConfigPath, configFileName), Instance());
        }
    }
}
