/*
 * Reads a template's fill-rule configuration from an XML file kept next to the template document.
 * It also holds the template name from the last read and the path of the document being generated,
 * for the fill services to show. One shared instance is created on the first call to Instance and
 * returned on every later call.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using GARVELIO.MelveRel.Word.DocTemplate;

namespace GARVELIO.MelveRel.Word.DocGenerate
{
    /// <summary>
    /// 文档模板服务：模板的填充规则配置（TemplateDocConfig）以XML保存在模板文档旁
    /// （同名、扩展名.xml），按模板文档路径读取；并记下本次生成的文档路径与模板名称
    /// </summary>
    public class DocumentTemplateViewService
    {
        private static DocumentTemplateViewService instance;

        private DocumentTemplateViewService()
        {
        }

        public static DocumentTemplateViewService Instance()
        {
            if (instance == null)
            {
                instance = new DocumentTemplateViewService();
            }
            return instance;
        }

        /// <summary>
        /// 本次生成的文档路径
        /// </summary>
        public string GenerateDocPath { get; set; }

        /// <summary>
        /// 最近读取的模板配置的模板名称
        /// </summary>
        public string TemplateName { get; private set; }

        /// <summary>
        /// 读取模板文档的配置；模板或配置不存在、配置无法读取时返回null并给出errMsg
        /// </summary>
        public TemplateDocConfig ReadTemplateConfigByDocPath(string docPath, out string errMsg)
        {
            errMsg = string.Empty;
            // Cleared first, so a failed read leaves the name empty rather than keeping the
            // previous template's name.
            TemplateName = string.Empty;
            if (!File.Exists(docPath))
            {
                errMsg = "模板文件不存在：" + docPath;
                return null;
            }
            // Only the last extension is swapped; for example "D:\t\Spec.docx" gives
            // "D:\t\Spec.xml".
            string configPath = Path.ChangeExtension(docPath, ".xml");
            if (!File.Exists(configPath))
            {
                errMsg = "未找到模板的配置文件：" + configPath;
                return null;
            }
            try
            {
                using (FileStream stream = new FileStream(configPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    var config = new XmlSerializer(typeof(TemplateDocConfig)).Deserialize(stream) as TemplateDocConfig;
                    // If deserialization yields null, the name becomes empty and null is returned
                    // with an empty errMsg.
                    TemplateName = config?.TemplateName ?? string.Empty;
                    return config;
                }
            }
            catch (Exception ex)
            {
                // Errors from opening the file or from malformed XML come back as a message rather
                // than as an exception.
                errMsg = "模板配置读取失败：" + ex.Message;
                return null;
            }
        }
    }
}
