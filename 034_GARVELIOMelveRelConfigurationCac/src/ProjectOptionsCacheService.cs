using System.Collections.Generic;
using MelveRel.AppFrame.Interface;

namespace GARVELIO.MelveRel.ConfigurationCache
{
    /// <summary>
    /// Project options shipped with the program: the symbol style (map template) of each
    /// metaclass or stereotype and the default property values of new elements. Read from
    /// Configer\ProjectOptions.xml.
    /// </summary>
    public class ProjectOptionsCacheService
    {
        private static readonly string configFileName = "ProjectOptions.xml";
        private static ProjectOptionsCacheService _instance;

        private ProjectOptionsCacheService()
        {
            ProjectOptions = new ProjectOptionsView();
        }

        public static ProjectOptionsCacheService Instance()
        {
            if (_instance == null)
            {
                _instance = new ProjectOptionsCacheService();
            }
            return _instance;
        }

        public ProjectOptionsView ProjectOptions { get; private set; }

        /// <summary>
        /// A missing or unreadable file leaves empty options.
        /// </summary>
        public void ReadConfig()
        {
            var options = XmlConfigFile.Read<ProjectOptionsView>(XmlConfigFile.ConfigerPath(configFileName)) ?? new ProjectOptionsView();
            options.SymbolStylesItems ??= new List<SymbolStylesItem>();
            options.DefaultModelPropertiesItems ??= new List<DefaultModelPropertiesItem>();
            ProjectOptions = options;
        }
    }
}
