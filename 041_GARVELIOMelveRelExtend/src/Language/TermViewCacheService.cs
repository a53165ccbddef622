using System;
using System.IO;
using System.Xml.Serialization;
using GARVELIO.MelveRel.ConfigurationCache;
using MelveRel.AppFrame.Interface;

namespace GARVELIO.MelveRel.Language
{
    /// <summary>
    /// Holds the glossary (Configer\TermView.xml) and the language texts are shown in. The file is
    /// read on first use and again on every ResetLanguage; a missing or unreadable file gives an
    /// empty glossary, so every text stays as written.
    /// </summary>
    public class TermViewCacheService
    {
        private static readonly string configFileName = "TermView.xml";
        private static TermViewCacheService _instance;

        private TermViewCacheService()
        {
            CurrentLanguage = LocalConfiger.Instance().IsChinese ? Language.Chinese : Language.English;
            TermView = ReadTermView();
        }

        public static TermViewCacheService Instance()
        {
            if (_instance == null)
            {
                _instance = new TermViewCacheService();
            }
            return _instance;
        }

        public TermView TermView { get; private set; }

        /// <summary>
        /// The language the texts are shown in: Chinese or MODEL shows the Chinese forms, English
        /// or EN the English ones.
        /// </summary>
        public Language CurrentLanguage { get; private set; }

        /// <summary>
        /// Whether the texts are shown in Chinese.
        /// </summary>
        public bool IsChinese => CurrentLanguage == Language.Chinese || CurrentLanguage == Language.MODEL;

        /// <summary>
        /// Switches the language and reads the glossary again.
        /// </summary>
        public void ResetLanguage(Language language)
        {
            CurrentLanguage = language;
            TermView = ReadTermView();
        }

        private static TermView ReadTermView()
        {
            var filePath = Path.Combine(SydevikEnvironment.BaseDirectory, "Configer", configFileName);
            if (!File.Exists(filePath))
            {
                return new TermView();
            }
            try
            {
                using (var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    return new XmlSerializer(typeof(TermView)).Deserialize(fileStream) as TermView ?? new TermView();
                }
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "读取配置文件[" + filePath + "]异常");
                return new TermView();
            }
        }
    }
}
