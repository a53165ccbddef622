/*
 * Keeps one process-wide copy of the start-page settings and project records, loaded lazily from
 * an XML file under LocalConfiger.LocalConfigPath. Instance reads the file on its first call and
 * returns the same object afterwards. AddRecord and DeleteRecord change only the in-memory list,
 * so their changes reach disk only through WriteConfig. Reading falls back to fresh defaults when
 * the file is missing, fails to parse or yields null, and writing swallows any error.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using License;

namespace License
{
    [Serializable]
    public class SimoxLocalConfiger
    {
        private static readonly string localConfigFileName = "SimoxLocalConfiger.xml";
        private static SimoxLocalConfiger _instance;

        private SimoxLocalConfiger()
        {
            
        }
        /// <summary>
        /// Creates the shared instance on first use; later calls return it unchanged, even if the
        /// file on disk changes.
        /// </summary>
        public static SimoxLocalConfiger Instance()
        {
            if (_instance == null)
            {
                _instance = ReadConfig();
            }

            return _instance;
        }     

        public StartPageConfig StartPageConfig { get; set; }
        public List<ProjectRecord> ProjectRecords { get; set; }

        public void WriteConfig()
        {
            try
            {
                string fileName = Path.Combine(LocalConfiger.LocalConfigPath, localConfigFileName);
                if (File.Exists(fileName))
                {
                    // Resets the attributes, such as read-only, so that FileMode.Create can
                    // truncate and overwrite the existing file.
                    File.SetAttributes(fileName, FileAttributes.Normal);
                }
                XmlSerializer serializer = new XmlSerializer(typeof(SimoxLocalConfiger));
                using (FileStream fs = new FileStream(fileName,FileMode.Create,FileAccess.Write,FileShare.None))
                {
                    // Serializes the shared instance, not necessarily the object that WriteConfig
                    // was called on.
                    serializer.Serialize(fs, SimoxLocalConfiger._instance);
                    fs.Close();
                }
            }
            catch (System.Exception)
            {

            }
        }

        public void AddRecord(ProjectRecord item)
        {
            // A record counts as a duplicate only when both Name and FullPath match. The old entry
            // is removed, so the new one lands at the end: reopening A in the list A, B gives B,
            // A.
            ProjectRecords.RemoveAll(o => o.Name == item.Name && o.FullPath == item.FullPath);
            ProjectRecords.Add(item);
        }

        public void DeleteRecord(string path)
        {
            // Matches on FullPath alone, so every record with that path is removed whatever its
            // Name; an unknown path removes nothing.
            ProjectRecords.RemoveAll(o => o.FullPath == path);
        }

        private static SimoxLocalConfiger ReadConfig()
        {
            string fileName = Path.Combine(LocalConfiger.LocalConfigPath, localConfigFileName);
            if (!File.Exists(fileName))
            {
                // A missing file is treated as a first run: defaults are returned, but nothing is
                // written until WriteConfig is called.
                return new SimoxLocalConfiger()
                {
                    StartPageConfig = new StartPageConfig(),
                    ProjectRecords = new List<ProjectRecord>()
                };
            }
            try
            {
                SimoxLocalConfiger config;
                using (FileStream fs = new FileStream(fileName,FileMode.Open,FileAccess.Read))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(SimoxLocalConfiger));
                    config = (SimoxLocalConfiger)serializer.Deserialize(fs);
                    fs.Close();
                }
            
                // Handles a null result from deserialization by building the same defaults as in
                // the missing-file case.
                if (config == null)
                {
                    config = new SimoxLocalConfiger();
                    config.StartPageConfig = new StartPageConfig();
                    config.ProjectRecords = new List<ProjectRecord>();
                }

                return config;
            }
            catch
            {
                // Any read or parse failure also yields defaults, so the file's contents are
                // overwritten by the next WriteConfig.
                return new SimoxLocalConfiger()
                {
                    StartPageConfig = new StartPageConfig(),
                    ProjectRecords = new List<ProjectRecord>()
                };
            }
        }
    }

}
