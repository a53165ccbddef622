using MelveRel.AppFrame.Interface;

using Serilog;

using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace MelveRel.AppFrame.Core
{
    /// <summary>
    /// The program's settings: the &lt;appSettings&gt; entries (&lt;add key="..." value="..." /&gt;) of
    /// appsettings.config beside the program. A key the file does not hold reads as null.
    /// </summary>
    public static class Configuration
    {
        private const string FileName = "appsettings.config";

        private static readonly object sync = new object();

        private static NameValueCollection appSettings;

        private static string FilePath => Path.Combine(SydevikEnvironment.BaseDirectory, FileName);

        /// <summary>
        /// The settings as last read; the file is read on first use if Init has not run.
        /// </summary>
        public static NameValueCollection AppSettings
        {
            get
            {
                if (appSettings == null)
                {
                    Init();
                }
                return appSettings;
            }
        }

        /// <summary>
        /// (Re)reads the settings file. A missing or unreadable file gives no settings.
        /// </summary>
        public static void Init()
        {
            var settings = new NameValueCollection();
            lock (sync)
            {
                try
                {
                    if (File.Exists(FilePath))
                    {
                        foreach (XElement add in Load().Root.Element("appSettings")?.Elements("add") ?? Enumerable.Empty<XElement>())
                        {
                            string key = (string)add.Attribute("key");
                            if (key != null)
                            {
                                settings[key] = (string)add.Attribute("value") ?? string.Empty;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "读取配置文件" + FilePath + "异常");
                }
                appSettings = settings;
            }
        }

        /// <summary>
        /// Writes one setting to the file (adding the key when it is new) and to AppSettings.
        /// False when the file cannot be written.
        /// </summary>
        public static bool UpdateAppSettings(string key, string value)
        {
            lock (sync)
            {
                try
                {
                    XDocument doc = File.Exists(FilePath) ? Load() : new XDocument(new XElement("configuration"));
                    XElement section = doc.Root.Element("appSettings");
                    if (section == null)
                    {
                        section = new XElement("appSettings");
                        doc.Root.Add(section);
                    }
                    XElement add = section.Elements("add").FirstOrDefault(o => (string)o.Attribute("key") == key);
                    if (add == null)
                    {
                        add = new XElement("add", new XAttribute("key", key));
                        section.Add(add);
                    }
                    add.SetAttributeValue("value", value ?? string.Empty);
                    doc.Save(FilePath);
                    AppSettings[key] = value ?? string.Empty;
                    return true;
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "保存配置项" + key + "异常");
                    return false;
                }
            }
        }

        private static XDocument Load()
        {
            return XDocument.Load(FilePath, LoadOptions.PreserveWhitespace);
        }
    }
}
