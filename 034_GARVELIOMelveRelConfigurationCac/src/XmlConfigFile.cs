using System;
using System.IO;
using System.Xml.Serialization;
using MelveRel.AppFrame.Interface;

namespace GARVELIO.MelveRel.ConfigurationCache
{
    /// <summary>
    /// Reads and writes the XML configuration files of the caches. Shipped settings live in the
    /// Configer folder under the program folder; the user's own settings in the local config
    /// folder.
    /// </summary>
    internal static class XmlConfigFile
    {
        /// <summary>
        /// Full path of a shipped settings file in the program's Configer folder.
        /// </summary>
        public static string ConfigerPath(string fileName)
        {
            return Path.Combine(SydevikEnvironment.BaseDirectory, "Configer", fileName);
        }

        /// <summary>
        /// Reads the file into a T. A missing file, an empty one or any read or parse error gives
        /// null, so the caller falls back to its defaults.
        /// </summary>
        public static T Read<T>(string filePath) where T : class
        {
            if (!File.Exists(filePath))
            {
                return null;
            }
            try
            {
                using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    var xmlSerializer = new XmlSerializer(typeof(T));
                    return xmlSerializer.Deserialize(fileStream) as T;
                }
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "读取配置文件[" + filePath + "]异常");
                return null;
            }
        }

        /// <summary>
        /// Writes value to the file, replacing it; read-only attributes are cleared first.
        /// </summary>
        public static void Write<T>(string filePath, T value)
        {
            if (File.Exists(filePath))
            {
                File.SetAttributes(filePath, FileAttributes.Normal);
            }
            var xmlSerializer = new XmlSerializer(typeof(T));
            using (FileStream fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                xmlSerializer.Serialize(fileStream, value);
            }
        }
    }
}
