/*
 * Defines the serializable settings classes for the local XML configuration, along with
 * SimoxLocalConfiger, which holds the start page settings and the recent project records. Instance
 * loads one shared object from a file under Global.LocalConfigPath on its first call. ReadConfig
 * falls back to a fresh default object when the file is missing, cannot be read, or deserializes
 * to null. AddRecord and DeleteRecord change only the in-memory list, which reaches disk only when
 * WriteConfig replaces the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using GARVELIO.MelveRel.CommonClass;

namespace GARVELIO.MelveRel.ConfigurationCache
{
    [Serializable]
    public class StartPageConfig
    {
        private string _VideoAddressConfig;

        private string _VideoPlay;
        /// <summary>
        /// All three start page switches default to true; XmlSerializer builds the object through
        /// this constructor before applying the stored values, so any element missing from the file
        /// keeps its default.
        /// </summary>
        public StartPageConfig()
        {
            OpenWhenStart = true;
            OpenWhenCloseProject = true;
            CloseWhenOpenProject = true;
        }
        /// <summary>
        /// 启动时打开起始页
        /// </summary>
        public Boolean OpenWhenStart { get; set; }
        /// <summary>
        /// 关闭项目时打开起始页
        /// </summary>
        public Boolean OpenWhenCloseProject { get; set; }
        /// <summary>
        /// 打开项目时关闭起始页
        /// </summary>
        public Boolean CloseWhenOpenProject { get; set; }

        /// <summary>
        /// 更多模板
        /// </summary>
        public String MoreDemo { get; set; }

        ///视频地址集合配置文件
        public string VideoAddressConfig
        {
            get
            {
                // A null or empty value is replaced by a built-in default on first read and kept
                // in the field, so this getter never returns an empty string and the default is
                // written out by the next serialization.
                if (string.IsNullOrEmpty(_VideoAddressConfig))
                    _VideoAddressConfig = "http://www.vendor.example/QualeraVideo/video.xml";
                return _VideoAddressConfig;
            }
            set
            {
                _VideoAddressConfig = value;
            }
        }

        ///视频播放书签
        public string VideoPlay
        {
            get
            {
                // Same fallback as VideoAddressConfig: empty or null is replaced by a fixed
                // default and stored in the field.
                if (string.IsNullOrEmpty(_VideoPlay))
                    _VideoPlay = "https://v.qq.com/s/videoplus/1605446599"; 
                return _VideoPlay;
            }
            set
            {
                _VideoPlay = value;
            }
        }
    }
    /// <summary>
    /// 自动保存的本地配置文件
    /// </summary>
    [Serializable]
    public class AutoSaveConfig
    {
        /// <summary>
        /// Both directories are built from Global.LocalConfigPath, so a base folder X gives
        /// X\AutoBackup and X\BlackBox. AutoSaveCycle copies the global value at construction time,
        /// so later changes to Global.AutoSaveCycle do not affect objects that already exist.
        /// </summary>
        public AutoSaveConfig()
        {
            IsAutoSaveBackup = true;
            AutoBackupDir = Path.Combine(Global.LocalConfigPath, "AutoBackup");
            BlackBoxDir = Path.Combine(Global.LocalConfigPath, "BlackBox");
            AutoSaveCycle = Global.AutoSaveCycle;
            IsRecoverProject = false;
        }

        /// <summary>
        /// 是否进行自动保存备份
        /// </summary>
        public bool IsAutoSaveBackup { get; set; }
        /// <summary>
        /// 自动备份文件存储目录
        /// </summary>
        public string AutoBackupDir { get; set; }
        /// <summary>
        /// 自动保存文件夹目录
        /// </summary>
        public string BlackBoxDir { get; set; }
        /// <summary>
        /// 自动保存的周期（秒）
        /// </summary>
        public int AutoSaveCycle { get; set; }

        /// <summary>
        /// 是否恢复工程
        /// </summary>
        public bool IsRecoverProject { get; set; }
    }

    /// <summary>
    /// One recent project entry. OpenDiagrams starts as an empty list rather than null, so callers
    /// can add diagram names right away.
    /// </summary>
    [Serializable]
    public class ProjectRecord
    {
        public string ID { get; set; }
        /// <summary>
        /// 项目名
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 工程文件全路径
        /// </summary>
        public string FullPath { get; set; }
        /// <summary>
        /// 工程文件版本
        /// </summary>
        public string Version { get; set; }
        /// <summary>
        /// 打开时间
        /// </summary>
        public string OpenTime { get; set; }

        /// <summary>
        /// 图片路径
        /// </summary>
        public string Image { get; set; }

        /// <summary>
        /// 项目目录
        /// </summary>
        public string WorkDir { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime CreateTime { get; set; }

        /// <summary>
        /// 创建人
        /// </summary>
        public string Creater { get; set; }

        /// <summary>
        /// 修改时间
        /// </summary>
        public DateTime ModifyTime { get; set; }

        /// <summary>
        /// 最后修改人
        /// </summary>
        public string Modifier { get; set; }
        /// <summary>
        /// 项目类型
        /// </summary>
        public string ProjectType { get; set; }

        /// <summary>
        /// 打开图集列表
        /// </summary>
        public List<string> OpenDiagrams { get; set; } = new List<string>();

    }

    /// <summary>
    /// 模型库服务端连接相关的配置
    /// </summary>
    [Serializable]
    public class ModelibServerConfig
    {
        /// <summary>
        /// By default nothing is remembered, and both strings start empty rather than null.
        /// </summary>
        public ModelibServerConfig()
        {
            RememberIP = false;
            RememberPassword = false;
            IPAddress = string.Empty;
            Password = string.Empty;
        }

        /// <summary>
        /// 记住密码
        /// </summary>
        public bool RememberPassword { get; set; }

        /// <summary>
        /// 记住地址
        /// </summary>
        public bool RememberIP { get; set; }

        /// <summary>
        /// 密码
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// IP地址
        /// </summary>
        public string IPAddress { get; set; }
    }

    /// <summary>
    /// 后台管理的配置
    /// </summary>
    [Serializable]
    public class ModelibAdminConfig
    {
        /// <summary>
        /// Defaults to not remembering the account, with an empty account string rather than null.
        /// </summary>
        public ModelibAdminConfig()
        {
            RememberAccount = false;
            Account = string.Empty;
        }

        /// <summary>
        /// 记住账号密码
        /// </summary>
        public bool RememberAccount { get; set; }
        /// <summary>
        /// 账号
        /// </summary>
        public string Account { get; set; }
    }
    /// <summary>
    /// 协同服务的配置
    /// </summary>
    [Serializable]
    public class CooperationServerConfig
    {
        /// <summary>
        /// Unlike the other server settings, remembering credentials defaults to true here;
        /// ServerAddresses starts as an empty list, not null.
        /// </summary>
        public CooperationServerConfig()
        {
            RememberAccountAndPassword = true;
            Account = string.Empty;
            Password = string.Empty;
            ServerAddresses = new List<string> { };
        }


        /// <summary>
        /// 记住账号密码
        /// </summary>
        public bool RememberAccountAndPassword { get; set; }
        /// <summary>
        /// 账号
        /// </summary>
        public string Account { get; set; }
        /// <summary>
        /// 密码
        /// </summary>
        public string Password { get; set; }



        /// <summary>
        /// IP地址
        /// </summary>
        public List<string> ServerAddresses { get; set; }
    }
    /// <summary>
    /// 授权配置
    /// </summary>
    [Serializable]
    public class AuthorityConfig
    {
        /// <summary>
        /// Defaults to a local license, with empty host and port; the port is kept as a string.
        /// </summary>
        public AuthorityConfig()
        {
            IsRemoteLicense = false;
            RemoteHost = string.Empty;
            RemotePort = string.Empty;
        }
        /// <summary>
        /// 是否远程授权
        /// </summary>
        public bool IsRemoteLicense { get; set; }

        /// <summary>
        /// 服务器ip
        /// </summary>
        public string RemoteHost { get; set; }

        /// <summary>
        /// 服务器端口
        /// </summary>
        public string RemotePort { get; set; }
    }

    [Serializable]
    public class SimoxLocalConfiger
    {
        /// <summary>
        /// Read and write both combine this name with Global.LocalConfigPath, so they use the same
        /// file.
        /// </summary>
        private static readonly string localConfigFileName = "SimoxLocalConfiger.xml";
        /// <summary>
        /// Holds the shared object; it stays null until the first Instance call loads it.
        /// </summary>
        private static SimoxLocalConfiger _instance;
        private SimoxLocalConfiger() { }

        /// <summary>
        /// The first call reads the file, and later calls return the same object, so changes made
        /// through any caller are visible to all callers.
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
            // Any exception from file access or serialization is swallowed, so the caller is not
            // told when a write fails and the in-memory settings are unchanged.
            try
            {
                var configFilePath = Path.Combine(Global.LocalConfigPath, localConfigFileName);
                // Clears attributes such as read-only on an existing file, because opening a
                // read-only file for writing would fail.
                if (File.Exists(configFilePath))
                {
                    File.SetAttributes(configFilePath, FileAttributes.Normal);
                }
                var xmlSerializer = new XmlSerializer(typeof(SimoxLocalConfiger));
                // FileMode.Create creates the file or truncates an existing one, and
                // FileShare.None blocks other openers while the XML is written.
                using (FileStream fileStream = new FileStream(configFilePath, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    xmlSerializer.Serialize(fileStream, _instance);
                    fileStream.Close();
                }

            }
            catch (Exception)
            {
                //ignore
            }

        }
        /// <summary>
        /// Removes every record with the same Name and FullPath, then appends the new one, so
        /// re-adding a project moves it to the end: with [A, B], adding A again gives [B, A]. A
        /// record with the same path but a different name is kept.
        /// </summary>
        public void AddRecord(ProjectRecord item)
        {
            ProjectRecords.RemoveAll(o => o.Name == item.Name && o.FullPath == item.FullPath);
            ProjectRecords.Add(item);
        }

        /// <summary>
        /// Matches on FullPath alone with an ordinal, case-sensitive comparison, so paths that
        /// differ only in letter case or separators are not removed.
        /// </summary>
        public void DeleteRecord(string path)
        {
            ProjectRecords.RemoveAll(o => o.FullPath == path);
        }

        private static SimoxLocalConfiger ReadConfig()
        {
            var configFilePath = Path.Combine(Global.LocalConfigPath, localConfigFileName);
            // A missing file is not an error; it yields default start page settings and an empty
            // record list.
            if (!File.Exists(configFilePath))
            {
                return new SimoxLocalConfiger()
                {
                    StartPageConfig = new StartPageConfig(),
                    ProjectRecords = new List<ProjectRecord>()
                };
            }
            try
            {
                SimoxLocalConfiger obj;
                
                // The stream is opened read-only and disposed by the using block even if
                // deserialization throws.
                using (FileStream blackBoxStream = new FileStream(configFilePath, FileMode.Open, FileAccess.Read))
                {
                    var formatter = new XmlSerializer(typeof(SimoxLocalConfiger));
                    // Malformed XML makes Deserialize throw InvalidOperationException, which is
                    // handled by the catch below.
                    obj = (SimoxLocalConfiger)formatter.Deserialize(blackBoxStream);
                    blackBoxStream.Close();
                }
                // Replaces a null result with the same defaults as a missing file, so callers get
                // a usable object.
                if (obj == null)
                {
                    obj = new SimoxLocalConfiger
                    {
                        StartPageConfig = new StartPageConfig(),
                        ProjectRecords = new List<ProjectRecord>()
                    };
                }
                return obj;
            }
            catch (Exception)
            {
                // On any read or parse failure, defaults are returned and the unreadable file is
                // left in place until the next WriteConfig overwrites it.
                return new SimoxLocalConfiger()
                {
                    StartPageConfig = new StartPageConfig(),
                    ProjectRecords = new List<ProjectRecord>()
                };
            }

        }
    }
}
