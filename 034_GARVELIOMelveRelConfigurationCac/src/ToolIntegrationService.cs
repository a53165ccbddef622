using System.Collections.Generic;
using System.IO;
using GARVELIO.MelveRel.CommonClass;

namespace GARVELIO.MelveRel.ConfigurationCache
{
    /// <summary>
    /// The outside tools the studio works with (Matlab, DOORS, ReqManager ...) and how each is
    /// set up. The user's settings are kept in ToolIntegration.xml in the local config folder;
    /// until saved once, the tool list shipped in Configer\ToolIntegration.xml is used.
    /// </summary>
    public class ToolIntegrationService
    {
        private static readonly string configFileName = "ToolIntegration.xml";
        private static ToolIntegrationService _instance;

        private ToolIntegrationService()
        {
            IntegrationView = new ToolIntegrationView();
        }

        public static ToolIntegrationService Instance()
        {
            if (_instance == null)
            {
                _instance = new ToolIntegrationService();
            }
            return _instance;
        }

        public ToolIntegrationView IntegrationView { get; private set; }

        private static string UserConfigPath => Path.Combine(LocalConfiger.LocalConfigPath, configFileName);

        /// <summary>
        /// Loads the user's settings, or the shipped tool list when the user has none. Tools in
        /// the shipped list that the user's file lacks are added to it, not yet integrated.
        /// </summary>
        public void InitIntegrationData()
        {
            var defaults = XmlConfigFile.Read<ToolIntegrationView>(XmlConfigFile.ConfigerPath(configFileName)) ?? new ToolIntegrationView();
            var view = XmlConfigFile.Read<ToolIntegrationView>(UserConfigPath);
            if (view == null)
            {
                view = defaults;
            }
            else
            {
                foreach (var tool in defaults.IntegrationEntities)
                {
                    if (!view.IntegrationEntities.Exists(o => o.ToolName == tool.ToolName))
                    {
                        view.IntegrationEntities.Add(tool);
                    }
                }
            }
            IntegrationView = view;
        }

        /// <summary>
        /// Writes the current settings to the user's file.
        /// </summary>
        public void SaveIntergrationData()
        {
            XmlConfigFile.Write(UserConfigPath, IntegrationView);
        }

        /// <summary>
        /// True when the user's saved settings hold this tool with a path set up.
        /// </summary>
        public bool IsExistConfiguration(string toolName)
        {
            var saved = XmlConfigFile.Read<ToolIntegrationView>(UserConfigPath);
            var entity = saved?.IntegrationEntities.Find(o => o.ToolName == toolName);
            return entity != null && !string.IsNullOrEmpty(entity.Path);
        }
    }
}
