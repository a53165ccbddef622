/*
 * Singleton wrapper around XmlSerializer that writes objects to XML files and reads them back from
 * files or strings. Both read methods catch every exception, log it through Serilog and return
 * default(T). A failure while writing is not caught and reaches the caller.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Serilog;

namespace GARVELIO.MelveRel.DataService
{
    /// <summary>
    /// 对象与XML文件/字符串之间的序列化
    /// </summary>
    public class XmlService
    {
        static XmlService _instance;

        XmlService()
        {
        }

        public static XmlService Instance()
        {
            if (_instance == null)
            {
                _instance = new XmlService();
            }

            return _instance;
        }

        /// <summary>
        /// 把对象写入XML文件（已有文件被覆盖）
        /// </summary>
        /// <param name="filePath">文件路径</param>
        /// <param name="obj">对象</param>
        /// <param name="indent">是否缩进排版</param>
        public void SerializeToXml<T>(string filePath, T obj, bool indent = false)
        {
            // The serializer uses obj's runtime type rather than T, so a derived instance passed
            // as its base type is written with its own members.
            XmlSerializer xmlSerializer = new XmlSerializer(obj.GetType());
            // XmlWriter.Create creates the file or overwrites an existing one. With indent false,
            // the document is written without line breaks between elements.
            using (XmlWriter writer = XmlWriter.Create(filePath, new XmlWriterSettings { Indent = indent }))
            {
                xmlSerializer.Serialize(writer, obj);
            }
        }

        /// <summary>
        /// 从XML文件反序列化对象；文件不存在或内容无效时返回默认值
        /// </summary>
        public T DeserializeFromXml<T>(string filePath)
        {
            try
            {
                // The missing-file case is thrown inside the try so the same catch logs it and the
                // method returns default(T).
                if (!File.Exists(filePath)) throw new FileNotFoundException(filePath + " not Exists");
                using (StreamReader readStream = new StreamReader(filePath))
                {
                    XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
                    return (T)xmlSerializer.Deserialize(readStream);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "XML反序列化失败：{FilePath}", filePath);
            }
            return default(T);
        }

        /// <summary>
        /// 从XML字符串反序列化对象；内容为空或无效时返回默认值
        /// </summary>
        public T Deserialize<T>(string xml)
        {
            try
            {
                // Empty input returns default(T) without logging. Malformed content is logged by
                // the catch below.
                if (string.IsNullOrEmpty(xml)) return default(T);
                using (StringReader reader = new StringReader(xml))
                {
                    XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
                    return (T)xmlSerializer.Deserialize(reader);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "XML反序列化失败");
            }
            return default(T);
        }
    }
}
