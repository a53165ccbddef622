/*
 * Serializable settings holders used with the local configuration folder. AutoSaveConfig supplies
 * auto-backup defaults whose directories sit under LocalConfiger.LocalConfigPath. ProjectRecord
 * describes one opened project, as kept in SimoxLocalConfiger's list of project records.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace License
{
    [Serializable]
    public class AutoSaveConfig
    {
        public AutoSaveConfig()
        {
            IsAutoSaveBackup = true;
            // Both folders are built from LocalConfiger.LocalConfigPath when the object is
            // constructed, so they follow whatever that path is at that moment.
            AutoBackupDir = Path.Combine(LocalConfiger.LocalConfigPath, @"AutoBackup");
            BlackBoxDir = Path.Combine(LocalConfiger.LocalConfigPath, @"BlackBox");
            // A plain number with no unit or range check here; the default cycle is 5.
            AutoSaveCycle = 5;
            IsRecoverProject = false;
        }

        public bool IsAutoSaveBackup { get; set; }
        public string AutoBackupDir { get; set; }
        public string BlackBoxDir { get; set; }
        public int AutoSaveCycle { get; set; }
        public bool IsRecoverProject { get; set; }
    }


    [Serializable]
    public class ProjectRecord
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public string FullPath { get; set; }
        public string Version { get; set; }
        public string OpenTime { get; set; }
        public string Image { get; set; }
        /// <summary>
        /// Initialized inline so that a new record starts with an empty list rather than null.
        /// </summary>
        public List<string> OpenDiagrams { get; set; } = new List<string>();
        public string WorkDir { get; set; }
        public DateTime CreateTime { get; set; }
        public string Creater { get; set; }
        public DateTime ModifyTime { get; set; }
        public string Modifier { get; set; }
        public string ProjectType { get; set; }

    }

}
