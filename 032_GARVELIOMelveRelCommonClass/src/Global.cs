using System;
using System.IO;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Interface;

namespace GARVELIO.MelveRel.CommonClass
{
    /// <summary>
    /// Process-wide values shared by the studio: where the user's local files live, the project
    /// file suffix, tree node markers and the switches set for the running session.
    /// </summary>
    public static class Global
    {
        /// <summary>
        /// The user's local configuration folder: GARVELIO MelveRel for the default edition,
        /// MelveRel for the others, in the folder set as localConfiguratorPath or else in
        /// Documents. Created on access when missing.
        /// </summary>
        public static string LocalConfigPath
        {
            get
            {
                string workspaceName = SydevikEnvironment.VersionKind == default(VersionKind) ? "GARVELIO MelveRel" : "MelveRel";
                string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.DoNotVerify);
                string configuredPath = Configuration.AppSettings["localConfiguratorPath"];
                if (!string.IsNullOrEmpty(configuredPath))
                {
                    folderPath = configuredPath;
                }
                var path = Path.Combine(folderPath, workspaceName);
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                return path;
            }
        }

        /// <summary>
        /// Extension of project files, with the leading dot.
        /// </summary>
        public const string Suffix = ".garvelio";

        /// <summary>
        /// State of the placeholder child that makes an unloaded tree node expandable; it is
        /// removed when the node's real children are loaded.
        /// </summary>
        public const int EmptyNode = 4;

        /// <summary>
        /// Default auto-save interval, in minutes.
        /// </summary>
        public const int AutoSaveCycle = 5;

        /// <summary>
        /// Token of this session; the simulation keeps its working files in a folder of this name.
        /// </summary>
        public static string CurrentToken { get; set; } = Guid.NewGuid().ToString("N");

        /// <summary>
        /// Set when the studio is opened from an outside platform, which may also fix the folder
        /// projects are kept in.
        /// </summary>
        public static bool IsPlatformProject { get; set; }

        public static string PlatformProjectPath { get; set; }

        /// <summary>
        /// Port for the model API; when null the configured APIPort is used.
        /// </summary>
        public static int? MelveRelApiPort { get; set; }

        /// <summary>
        /// Address of the web model browser that users can copy (the WebURL setting).
        /// </summary>
        public static string MelveRelWebUrl => Configuration.AppSettings["WebURL"] ?? string.Empty;

        /// <summary>
        /// Set while a profile, not a project, is being edited.
        /// </summary>
        public static bool IsProfileMode { get; set; }

        /// <summary>
        /// Whether behaviors are created together with call behavior actions (the
        /// BehaviorCreateMode setting, which the modeling toolbar writes).
        /// </summary>
        public static bool BehaviorCreateMode => bool.TryParse(Configuration.AppSettings["BehaviorCreateMode"], out bool value) && value;

        /// <summary>
        /// When moving a shape into another container asks first: 0 never, 1 only on package
        /// views, any other value on every diagram.
        /// </summary>
        public static int AttachIDChangedNotice { get; set; } = 2;
    }
}
