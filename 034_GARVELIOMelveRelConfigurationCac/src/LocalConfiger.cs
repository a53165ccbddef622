using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using GARVELIO.MelveRel.CommonClass;

namespace GARVELIO.MelveRel.ConfigurationCache
{
    /// <summary>
    /// The user's settings of the studio (language, start page, recent projects, auto-save,
    /// model library, team server and licence), kept in LocalConfiger.xml in the local config
    /// folder.
    /// </summary>
    [Serializable]
    public class LocalConfiger
    {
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
        /// Defaults: every sub-config is non-null, and IsChinese and IsHighLevel are true.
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
        /// The user's local configuration folder.
        /// </summary>
        public static string LocalConfigPath => Global.LocalConfigPath;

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
            // Writes the shared instance, whichever instance this is called on.
            XmlConfigFile.Write(Path.Combine(LocalConfigPath, localConfigFileName), _instance);
        }

        public void AddRecord(ProjectRecord item)
        {
            // Drops every record with the same Name and FullPath and appends item, so each pair
            // appears once and the newest is last. The old record's OpenDiagrams carry over onto
            // item.
            var temp = ProjectRecords.Find(a => a.Name == item.Name && a.FullPath == item.FullPath);
            var tempDiagrams = temp?.OpenDiagrams?.ToList();
            ProjectRecords.RemoveAll(o => o.Name == item.Name && o.FullPath == item.FullPath);
            if (tempDiagrams != null)
            {
                item.OpenDiagrams = tempDiagrams;
            }
            ProjectRecords.Add(item);
        }

        public void DeleteRecord(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                ProjectRecords.RemoveAll(o => string.IsNullOrEmpty(o.FullPath));
            }
            else
            {
                ProjectRecords.RemoveAll(o => o.FullPath == path);
            }
        }

        /// <summary>
        /// 读取软件的配置
        /// </summary>
        public void ReadConfig()
        {
            // Replaces the shared instance; a missing file or any read error leaves the defaults.
            _instance = XmlConfigFile.Read<LocalConfiger>(Path.Combine(LocalConfigPath, localConfigFileName)) ?? new LocalConfiger();
        }
    }
}
