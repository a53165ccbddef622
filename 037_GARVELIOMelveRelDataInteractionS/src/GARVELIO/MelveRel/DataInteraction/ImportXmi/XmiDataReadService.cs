/*
 * Loads the XMI document, gathers fragment-bearing href attributes from every element, keeps one
 * href per fragment name and saves them as a new XML file. Callers reach the method through one
 * shared instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace GARVELIO.MelveRel.DataInteraction.ImportXmi
{
    /// <summary>
    /// 读取 XMI 文件中的数据：收集文件里引用的构造型（href，如 "...SysML.xmi#SysML.Block"），按片段名写成对照文件
    /// （&lt;StereotypeHrefs&gt;&lt;Stereotype Name=".." Href=".." /&gt;&lt;/StereotypeHrefs&gt;），供 XMI 导出引用。
    /// </summary>
    public class XmiDataReadService
    {
        private static XmiDataReadService instance;

        public static XmiDataReadService Instance()
        {
            // Created on the first call and reused on later calls.
            return instance ??= new XmiDataReadService();
        }

        /// <summary>
        /// 读取 xmlFilePath 中所有带片段（#）的 href，按片段名去重后写入 hrefFilePath；读不到文件时返回 false
        /// </summary>
        public bool SetXmiStereotypeHrefDataByFilePath(string xmlFilePath, string hrefFilePath)
        {
            try
            {
                if (!File.Exists(xmlFilePath))
                {
                    return false;
                }
                // The key is the text after the last '#', so "a.xmi#SysML.Block" and
                // "b.xmi#SysML.Block" share the key "SysML.Block". Only the first match in
                // document order is kept.
                var hrefs = XDocument.Load(xmlFilePath).Descendants()
                    .Select(o => (string)o.Attribute("href"))
                    .Where(o => !string.IsNullOrEmpty(o) && o.Contains('#'))
                    .GroupBy(o => o.Substring(o.LastIndexOf('#') + 1))
                    .Select(g => new XElement("Stereotype", new XAttribute("Name", g.Key), new XAttribute("Href", g.First())));
                // When no href matches, an empty root element is still saved.
                new XDocument(new XElement("StereotypeHrefs", hrefs)).Save(hrefFilePath);
                return true;
            }
            catch (Exception ex)
            {
                // Load, parse and save errors end here and return false, the same result as a
                // missing input file.
                Serilog.Log.Warning(ex, "读取XMI构造型引用失败: {Path}", xmlFilePath);
                return false;
            }
        }
    }
}
