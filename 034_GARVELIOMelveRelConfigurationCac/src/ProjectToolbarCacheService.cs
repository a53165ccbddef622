namespace GARVELIO.MelveRel.ConfigurationCache
{
    /// <summary>
    /// The standard toolbox shipped with the program (its groups and all its buttons), which the
    /// custom diagram wizard picks buttons from. Read from Configer\ProjectToolbar.xml.
    /// </summary>
    public class ProjectToolbarCacheService
    {
        private static readonly string configFileName = "ProjectToolbar.xml";
        private static ProjectToolbarCacheService _instance;

        private ProjectToolbarCacheService()
        {
            ProjectToolbarView = new ProjectToolbarView();
        }

        public static ProjectToolbarCacheService Instance()
        {
            if (_instance == null)
            {
                _instance = new ProjectToolbarCacheService();
            }
            return _instance;
        }

        public ProjectToolbarView ProjectToolbarView { get; private set; }

        /// <summary>
        /// A missing or unreadable file leaves an empty toolbox.
        /// </summary>
        public void ReadConfig()
        {
            ProjectToolbarView = XmlConfigFile.Read<ProjectToolbarView>(XmlConfigFile.ConfigerPath(configFileName)) ?? new ProjectToolbarView();
        }
    }
}
