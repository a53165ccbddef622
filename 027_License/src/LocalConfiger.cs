/*
 * Holds the application settings as one shared instance and stores it as XML in a workspace
 * folder. ReadConfig replaces the shared instance with the file's contents, or with defaults when
 * the file is absent or unreadable. WriteConfig writes the shared instance back to the file.
 * AddRecord and DeleteRecord change the project list only in memory, so WriteConfig must be called
 * to keep those changes. ReadConfig swaps in a new object, so references taken from Instance()
 * before that call still point to the old one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using MelveRel.AppFrame.Core;

namespace License
{
    [Serializable]
    public class LocalConfiger
    {
        /// <summary>
        /// Creates the defaults on the first call, then returns that same object until ReadConfig
        /// replaces it.
        /// </summary>
        public static LocalConfiger Instance()
        {
            if (_instance == null)
            {
                _instance = new LocalConfiger();
            }
            return _instance;
        }
        private static LocalConfiger _instance;
        /// <summary>
        /// IsStereotypeChinese and UpdatedId are not set here, so they keep their type defaults of
        /// false and null.
        /// </summary>
        private LocalConfiger()
        {
            IsChinese = true;
            StartPageConfig = new StartPageConfig();
            ProjectRecords = new List<ProjectRecord>();
            AutoSaveConfig = new AutoSaveConfig();
            ModelibAdminConfig = new ModelibAdminConfig();
            ModelibServerConfig = new ModelibServerConfig();
            CooperationServerConfig = new CooperationServerConfig();
            IsHighLevel = true;
            AuthorityConfig = new AuthorityConfig();
        }

        /// <summary>
        /// Each read resolves the folder and creates it if it is missing. With no
        /// localConfiguratorPath setting, the result is Documents combined with "GARVELIO
        /// MelveRel".
        /// </summary>
        public static string LocalConfigPath
        {
            get
            {
                string workspaceName = "GARVELIO MelveRel";
                string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                if (Configuration.AppSettings != null && !string.IsNullOrEmpty(Configuration.AppSettings["localConfiguratorPath"]))
                {
                    folderPath = Configuration.AppSettings["localConfiguratorPath"];
                }
                var tempPath = Path.Combine(folderPath, workspaceName);
                if (!Directory.Exists(tempPath))
                {
                    Directory.CreateDirectory(tempPath);
                }
                return tempPath;
            }
        }

        private static readonly string localConfigFileName = "LocalConfiger.xml";

        public string UpdatedId { get; set; }

        public bool IsChinese { get; set; }

        public bool IsStereotypeChinese { get; set; }

        public bool IsHighLevel { get; set; }

        public StartPageConfig StartPageConfig { get; set; }

        public AutoSaveConfig AutoSaveConfig { get; set; }

        public List<ProjectRecord> ProjectRecords { get; set; }

        public ModelibAdminConfig ModelibAdminConfig { get; set; }

        public ModelibServerConfig ModelibServerConfig { get; set; }

        public CooperationServerConfig CooperationServerConfig { get; set; }

        public AuthorityConfig AuthorityConfig { get; set; }


        /// <summary>
        /// 记录软件配置文档
        /// </summary>
        public void WriteConfig()
        {
            var fullPath = Path.Combine(LocalConfigPath, localConfigFileName);
            if (File.Exists(fullPath))
            {
                // Clears attributes such as read-only, which would make opening the file for
                // writing fail.
                File.SetAttributes(fullPath, FileAttributes.Normal);
            }
            var xml = new XmlSerializer(typeof(LocalConfiger));

            // FileMode.Create truncates any existing file, so its old contents are fully replaced.
            using (FileStream fs = new FileStream(fullPath, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                xml.Serialize(fs, _instance);
                fs.Close();
            }
        }

        public void AddRecord(ProjectRecord item)
        {
            // Records match on both Name and FullPath. Example: re-adding a listed project that
            // has two open diagrams moves its entry to the end and copies those two diagrams onto
            // the new item. If nothing matches, the new item's OpenDiagrams becomes null.
            var temp = ProjectRecords.Find(a => a.Name == item.Name && a.FullPath == item.FullPath);
            var tempDiagrams = temp?.OpenDiagrams?.ToList();
            ProjectRecords.RemoveAll(o => o.Name == item.Name && o.FullPath == item.FullPath);
            item.OpenDiagrams = tempDiagrams;
            ProjectRecords.Add(item);
        }

        public void DeleteRecord(string path)
        {
            // A null or empty path removes every record whose FullPath is null or empty.
            if (string.IsNullOrEmpty(path))
            {
                ProjectRecords.RemoveAll(o => string.IsNullOrEmpty(o.FullPath));
            }
            else
            {
                // The == comparison is case-sensitive, so a path that differs only in letter case
                // is not removed.
                ProjectRecords.RemoveAll(o => o.FullPath == path);
            }
        }

        /// <summary>
        /// 读取软件的配置
        /// </summary>
        public void ReadConfig()
        {
            var fullPath = Path.Combine(LocalConfigPath, localConfigFileName);
            if (!File.Exists(fullPath))
            {
                _instance = new LocalConfiger();
            }
            LocalConfiger config = null;
            try
            {
                if (File.Exists(fullPath))
                {
                    using (FileStream fs = new FileStream(fullPath, FileMode.Open, FileAccess.Read))
                    {
                        XmlSerializer xml = new XmlSerializer(typeof(LocalConfiger));
                        config = (LocalConfiger)xml.Deserialize(fs);
                        fs.Close();
                    }
                }
                // If the file is missing or deserializes to null, config stays null and defaults
                // are used.
                _instance = config ?? new LocalConfiger();
            }
            catch (Exception)
            {
                // Malformed XML or a file that cannot be opened resets the settings to defaults.
                // The file stays on disk until the next WriteConfig overwrites it.
                _instance = new LocalConfiger();
            }
        }


    }
}
