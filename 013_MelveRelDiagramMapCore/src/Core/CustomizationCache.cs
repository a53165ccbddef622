/*
 * Keeps process-wide static state for diagram elements: a set of element types, a tree of element
 * templates, and a map from image ids to SVG paths. Element types and templates are loaded from
 * XML (a file, a stream, a string or a list of fragments), parsed by Import into EntityDefinition
 * collections and then stored. Template lookups by typeID scan the template children for a child
 * entity named "typeID" with the same value. CreateElement combines these lookups with
 * ElementTypeSet to pick a runtime Type, then instantiates it by reflection. Templates must be
 * imported or set before lookups; while Template is null they return null or a default.
 */
using MelveRel.DiagramMap.Core.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Avalonia.Media;
using MelveRel.DiagramMap.Core.Interface;
using Avalonia;

namespace MelveRel.DiagramMap.Core.Core
{
    /// <summary>
    /// 定制化缓存[Customization Cache]
    ///  定制化缓存算法
    ///  储存元素的类型及元素的数据结构，如该元素类型及属性数据结构等。
    /// </summary>
    public class CustomizationCache
    {
        /// <summary>
        /// Created on first read of ElementTypeSet and never replaced afterwards; imports clear it
        /// instead.
        /// </summary>
        static ElementTypeSet m_elementTypeSet;
        /// <summary>
        /// Root of all templates; its child entities are the individual templates. While null,
        /// every template lookup behaves as if no templates exist.
        /// </summary>
        static EntityDefinition m_template;
        static Dictionary<string, IImage> m_images;
        /// <summary>
        /// Maps an image id to an SVG path; replaced as a whole by SetSvgImageDics.
        /// </summary>
        static Dictionary<string, string> m_svgImgs;

        /// <summary>
        /// The getter creates an empty map on demand, so the lookups below can call ContainsKey
        /// without a null check. Assigning null just makes the next read create a new empty map.
        /// </summary>
        static Dictionary<string, string> SVGImageDics
        {
            get
            {
                if (m_svgImgs == null)
                {
                    m_svgImgs = new Dictionary<string, string>();
                }
                return m_svgImgs;
            }
            set
            {
                m_svgImgs = value;
            }
        }

        static Dictionary<string, IImage> ImageDics
        {
            get
            {
                if (m_images == null)
                {
                    m_images = new Dictionary<string, IImage>();
                }
                return m_images;
            }
            set
            {
                m_images = value;
            }
        }

        /// <summary>
        /// 元素类型集合
        /// </summary>
        public static ElementTypeSet ElementTypeSet
        {
            get
            {
                if (m_elementTypeSet == null)
                    m_elementTypeSet = new ElementTypeSet();
                return m_elementTypeSet;
            }
        }

        /// <summary>
        /// 地图元素结构定义
        /// </summary>
        public static EntityDefinition Template
        {
            get
            {
                return m_template;
            }
            set
            {
                m_template = value;
            }
        }

        /// <summary>
        /// 导入元素类型
        /// </summary>
        /// <param name="xmlFileName"></param>
        public static void ImportElementType(string xmlFileName)
        {
            // Import returns an empty collection when the file is missing or its root is empty,
            // but ImportElementType still runs, so the existing types are cleared.
            const string path = "/root/elementType";
            EntityDefinition.Collection es = Import(xmlFileName, path);
            ImportElementType(es);
        }

        public static void ImportElementTypeByStream(Stream stream)
        {
            // A null stream leaves the current types untouched. The finally block is empty, so
            // load or parse exceptions reach the caller.
            if (stream == null) return;
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(stream);
                const string path = "/root/elementType";
                EntityDefinition.Collection es = Import(xmlDoc, path);
                ImportElementType(es);
            }
            finally
            {

            }
        }

        public static void ImportElementTypeByXml(string baseElementConfigXML)
        {
            // A null string leaves the current types untouched. LoadXml throws XmlException on
            // malformed input, and that exception reaches the caller.
            if (baseElementConfigXML == null) return;
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(baseElementConfigXML);
                const string path = "/root/elementType";
                EntityDefinition.Collection es = Import(xmlDoc, path);
                ImportElementType(es);
            }
            finally { }
        }

        public static void ImportElementType(EntityDefinition.Collection entities)
        {
            // Clearing first makes every import replace the earlier types rather than merge with
            // them.
            ElementTypeSet.Clear();
            // Each entity matched under the name "elementType" passes to FormElementType, and its
            // children become element types.
            entities.ReadValueFrom("elementType", (ed) =>
            {
                FormElementType(ed);
            }, true);
        }

        private static void FormElementType(EntityDefinition typeEntity)
        {
            foreach (EntityDefinition et in typeEntity.Entities)
            {
                // The type starts with empty fields and is added to the set before ReadValueFrom
                // fills it from the child entities, so the set holds this same instance once it is
                // populated.
                ElementType e = new ElementType(string.Empty, string.Empty, string.Empty, null);
                ElementTypeSet.AddElement(e);
                e.ReadValueFrom(et.Entities);
            }
        }

        /// <summary>
        /// 导入元素结构定义
        /// </summary>
        /// <param name="xmlFileName"></param>
        public static void ImportTemplate(string xmlFileName)
        {
            const string path = "/root/template";
            EntityDefinition.Collection es = Import(xmlFileName, path);
            ImportTemplate(es);
        }

        /// <summary>
        /// 导入元素结构定义
        /// </summary>
        /// <param name="elemTemplates"></param>
        public static void ImportTemplate(string[] elemTemplates)
        {
            // A null or empty array returns at once and leaves Template as it was.
            if (elemTemplates == null || elemTemplates.Length == 0) return;
            string xmlElements = string.Empty;
            // Joins the fragments with CRLF and adds no trailing separator, e.g. ["<a/>", "<b/>"]
            // gives "<a/>\r\n<b/>".
            for (int i = 0; i < elemTemplates.Length; i++)
            {
                xmlElements += elemTemplates[i];
                if (i != elemTemplates.Length - 1) xmlElements += "\r\n";
            }

            if (xmlElements != null)
            {
                // Wrapping the fragments in root/template gives them the same shape as a template
                // file, so the shared Import path "/root/template" applies.
                var doc = CommonFun.CreateDocumentHeader();
                XmlNode root = doc.SelectSingleNode("root");
                if (root != null)
                {
                    var tempXmlNode = doc.CreateElement("template");
                    root.AppendChild(tempXmlNode);
                    // Assigning InnerXml parses the joined fragments, and it throws XmlException
                    // if any fragment is malformed.
                    tempXmlNode.InnerXml = xmlElements;

                    const string path = "/root/template";
                    EntityDefinition.Collection es = Import(doc, path);
                    // append defaults to false, so the parsed templates replace the current
                    // Template.
                    ImportTemplate(es);
                }
            }
        }

        /// <summary>
        /// 导入元素结构定义
        /// </summary>
        /// <param name="elemTemplates"></param>
        public static void ImportTemplate(List<string> elemTemplates)
        {
            // Same as the array overload, but builds the joined text with a StringBuilder.
            if (elemTemplates == null || elemTemplates.Count == 0) return;
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            for (int i = 0; i < elemTemplates.Count; i++)
            {
                sb.Append(elemTemplates[i]);
                if (i != elemTemplates.Count - 1) sb.Append("\r\n");
            }

            if (sb != null)
            {
                var doc = CommonFun.CreateDocumentHeader();
                XmlNode root = doc.SelectSingleNode("root");
                if (root != null)
                {
                    var tempXmlNode = doc.CreateElement("template");
                    root.AppendChild(tempXmlNode);
                    tempXmlNode.InnerXml = sb.ToString();

                    const string path = "/root/template";
                    EntityDefinition.Collection es = Import(doc, path);
                    ImportTemplate(es);
                }
            }
        }

        public static void ImportTemplate(EntityDefinition.Collection entities, bool append = false)
        {
            // Replace mode applies when append is false or nothing has been loaded yet: the
            // callback stores the matched "template" entity as the new root.
            if (!append || m_template == null)
            {
                entities.ReadValueFrom("template", (ed) =>
                {
                    m_template = ed;
                });
            }
            else
            {
                // Merge mode walks the children of the first collection entry, so the collection
                // must not be empty. Example: existing typeIDs A and B with incoming B' and C
                // produces A, B', C, because B' takes B's position. An incoming template with no
                // typeID child is always appended.
                foreach (var ed in entities[0].Entities)
                {
                    var isMatch = false;
                    var newTpEd = ed.Entities.FirstOrDefault(s => s.Name == "typeID");
                    if (newTpEd != null)
                    {
                        for (int i = 0; i < m_template.Entities.Count; i++)
                        {
                            // The string == comparison is ordinal and case-sensitive, so "Node"
                            // and "node" count as different templates.
                            var oldTempEd = m_template.Entities[i].Entities.FirstOrDefault(s => s.Name == "typeID" && s.Value == newTpEd.Value);
                            if (oldTempEd != null)
                            {
                                m_template.Entities[i] = ed;
                                isMatch = true;
                                break;
                            }
                        }
                    }

                    if (!isMatch)
                    {
                        m_template.Entities.Add(ed);
                    }
                }
            }
        }

        /// <summary>
        /// 元素结构定义的导入
        /// </summary>
        /// <param name="xmlFileName"></param>
        /// <param name="xmlPath"></param>
        /// <returns></returns>
        static EntityDefinition.Collection Import(string xmlFileName, string xmlPath)
        {
            // Returns an empty collection when the file is missing, the root is absent or empty,
            // or xmlPath does not match exactly one node.
            EntityDefinition.Collection ed = new EntityDefinition.Collection();
            if (!File.Exists(xmlFileName)) return ed;
            XmlDocument xmlDoc = new XmlDocument();
            // Load throws on malformed XML; only a missing file is handled quietly.
            xmlDoc.Load(xmlFileName);
            XmlNode root = xmlDoc.SelectSingleNode("root");
            if (root == null || root.ChildNodes.Count == 0) return ed;

            XmlNodeList nodeLst = xmlDoc.SelectNodes(xmlPath);
            // Exactly one match is required, so a file with two template elements under root
            // yields an empty collection.
            if (nodeLst != null && nodeLst.Count == 1 && nodeLst[0] != null)
            {
                CommonFun.FormEntityDefinition(ed, nodeLst[0] as XmlElement);
            }
            return ed;
        }

        /// <summary>
        /// 元素结构定义的导入
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="xmlPath"></param>
        /// <returns></returns>
        static EntityDefinition.Collection Import(XmlDocument doc, string xmlPath)
        {
            EntityDefinition.Collection ed = new EntityDefinition.Collection();

            XmlNode root = doc.SelectSingleNode("root");
            // Unlike the file overload, a missing root does not return here; the SelectNodes call
            // below simply finds nothing and the collection stays empty.
            if (root != null && root.ChildNodes.Count == 0) return ed;

            XmlNodeList nodeLst = doc.SelectNodes(xmlPath);
            if (nodeLst != null && nodeLst.Count == 1)
            {
                CommonFun.FormEntityDefinition(ed, nodeLst[0] as XmlElement);
            }
            return ed;
        }

        /// <summary>
        /// 创建一个元素[根据元素类型]
        /// </summary>
        /// <param name="elementString">地图元素字符串</param>
        /// <param name="typeID">元素类型ID</param>
        /// <returns>地图元素</returns>
        public static IElement CreateElement(string typeID, string elementString)
        {
            // Resolution order: the template's baseTypeID for typeID, then an element type whose
            // id is typeID itself. If both fail, the type comes from the mapType and baseTypeID
            // children of the parsed element string.
            if (elementString == null) return null;
            Type t = null;
            string baseTypeID = GetBaseTypeID(typeID);
            if (baseTypeID == null)
            {
                t = GetTextMetaTypeOrOtherType(elementString);
            }
            else
            {
                ElementType et = ElementTypeSet.GetElementType(baseTypeID);
                if (et != null) t = et.Type;
            }

            if (t == null) return null;

            IElement element = null;
            if (t != null)
            {
                // CreateInstance needs an accessible parameterless constructor and throws without
                // one. A type that does not implement IElement gives null, and SetMark is then
                // skipped.
                element = Activator.CreateInstance(t) as IElement;
                if (element != null) element.SetMark(elementString, false);
            }
            return element;
        }

        private static Type GetTextMetaTypeOrOtherType(string elementString)
        {
            // GetElementEntity never returns null; on a parse failure it returns an empty wrapper,
            // which has no mapType child and leads to null.
            var ed = GetElementEntity(elementString);
            var mapType = ed.Entities.FirstOrDefault(s => s.Name == "mapType");
            if (mapType != null)
            {
                // If the mapType entity produces no type, the element's own baseTypeID is looked
                // up in ElementTypeSet instead.
                var type = mapType.CreateTextMeta();
                if (type == null)
                {
                    var ed1 = ed.Entities.FirstOrDefault(s => s.Name == "baseTypeID");
                    if (ed1 != null && ed1.Value != null)
                    {
                        ElementType et = ElementTypeSet.GetElementType(ed1.Value);
                        if (et != null) type = et.Type;
                    }
                }
                return type;
            }

            // Without a mapType child no type is chosen, so CreateElement returns null.
            return null;
        }

        /// <summary>
        /// 获取地图元素
        /// </summary>
        /// <param name="xmlContent"></param>
        /// <returns></returns>
        public static EntityDefinition GetElementEntity(string xmlContent)
        {
            // The wrapper entity is the fallback result when the content is null or does not parse
            // into exactly one element.
            EntityDefinition ed = new EntityDefinition("element", "element");
            if (xmlContent != null)
            {
                var doc = CommonFun.CreateDocumentHeader();
                XmlNode root = doc.SelectSingleNode("root");
                if (root != null)
                {
                    var tempXmlNode = doc.CreateElement("elements");
                    root.AppendChild(tempXmlNode);
                    // The content is placed under root/elements, so only a single top-level
                    // element node matches the path below. Malformed content makes InnerXml throw
                    // XmlException.
                    tempXmlNode.InnerXml = xmlContent;

                    string path = "/root/elements/element";
                    XmlNodeList nodeLst = doc.SelectNodes(path);
                    if (nodeLst != null && nodeLst.Count == 1)
                    {
                        CommonFun.FormEntityDefinition(ed.Entities, nodeLst[0] as XmlElement);
                    }
                }
            }

            // When parsing yields exactly one entity, that entity is returned unwrapped; otherwise
            // the wrapper is returned, so callers must check names or children rather than null.
            if (ed.Entities.Count == 1) return ed.Entities[0];
            return ed;
        }

        /// <summary>
        /// 获取基本类型标识
        /// </summary>
        /// <param name="typeID"></param>
        /// <returns></returns>
        public static string GetBaseTypeID(string typeID)
        {
            // A template's baseTypeID takes precedence even if its value is null. Without it, the
            // id counts as a base type only if ElementTypeSet knows it, and that type's own TypeID
            // is returned.
            EntityDefinition ed = GetTemplate(typeID);
            if (ed != null)
            {
                var temp = ed.Entities.FirstOrDefault(s => s.Name == "baseTypeID");
                if (temp != null)
                {
                    return temp.Value;
                }
            }
            ElementType et = ElementTypeSet.GetElementType(typeID);
            if (et != null) return et.TypeID;
            return null;
        }

        /// <summary>
        /// 地图对象类型
        /// </summary>
        /// <param name="typeID"></param>
        /// <returns></returns>
        public static MapType GetMapType(string typeID)
        {
            EntityDefinition ed = GetTemplate(typeID);
            if (ed != null)
            {
                var temp = ed.Entities.FirstOrDefault(s => s.Name == "mapType");
                if (temp != null && !string.IsNullOrEmpty(temp.Value))
                {
                    // n starts at -1 so that a missing parse can be detected, but TryParse sets n
                    // to 0 on failure. A value such as "abc" therefore gives (MapType)0, while
                    // only "-1", an empty value or a missing child falls through to Shape. Parsed
                    // numbers are cast without a range check.
                    int n = -1;
                    int.TryParse(temp.Value, out n);
                    if (n != -1) return (MapType)n;
                }
            }
            return MapType.Shape;
        }

        public static bool IsExistTemplate(string typeID)
        {
            return GetTemplate(typeID) != null;
        }

        public static EntityDefinition GetTemplate(string typeID)
        {
            // Linear scan where the first template with a matching typeID wins. A null Template or
            // an empty typeID returns null.
            if (Template != null && !string.IsNullOrEmpty(typeID))
            {
                foreach (var e in Template.Entities)
                {
                    var typeIdEntity = e.Entities.FirstOrDefault(s => s.Name == "typeID" && s.Value == typeID);
                    if (typeIdEntity != null) return e;
                }
            }
            return null;
        }

        public static void AddTemplate(string templateStr)
        {
            // Adds only when Template already exists and no template has the same typeID yet;
            // duplicates are skipped silently, whereas merge-mode ImportTemplate replaces them. If
            // parsing fails, the wrapper has no typeID child and nothing is added.
            var ee = CustomizationCache.GetElementEntity(templateStr);
            if (ee != null && Template != null)
            {
                var ed = ee.Entities.FirstOrDefault(s => s.Name == "typeID");
                if (ed != null && ed.Value != null)
                {
                    if (!CustomizationCache.IsExistTemplate(ed.Value))
                    {
                        Template.Entities.Add(ee);
                    }
                }
            }
        }

        /// <summary>
        /// Scans templates whose typeID equals the argument and returns the first one that has a
        /// "type" child. A matching template without that child does not stop the scan.
        /// </summary>
        public static string GetElementType(string baseTypeID)
        {
            if (Template != null)
            {
                foreach (var e in Template.Entities)
                {
                    var typeIdEntity = e.Entities.FirstOrDefault(s => s.Name == "typeID" && s.Value == baseTypeID);
                    if (typeIdEntity != null)
                    {
                        var typeEntity = e.Entities.FirstOrDefault(s => s.Name == "type");
                        if (typeEntity != null) return typeEntity.Value;
                    }
                }
            }
            return null;
        }

        public static Dictionary<string, string> GetElementTemplate(string xmlFileName)
        {
            // Reads the file directly and never touches Template. Load throws if the file is
            // missing, unlike Import.
            Dictionary<string, string> dics = new Dictionary<string, string>();
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(xmlFileName);
            XmlNode root = xmlDoc.SelectSingleNode("root");
            if (root != null && root.ChildNodes.Count == 0) return dics;

            const string path = "/root/template";
            XmlNodeList nodeLst = xmlDoc.SelectNodes(path);
            if (nodeLst != null && nodeLst.Count == 1 && nodeLst[0] != null)
            {
                var nodes = nodeLst[0];
                if (nodes != null)
                {
                    foreach (XmlNode node in nodes.ChildNodes)
                    {
                        var atts = ((XmlNode)node).Attributes;
                        if (atts != null)
                        {
                            var att = atts["typeID"];
                            if (att != null)
                            {
                                var typeID = att.Value;
                                if (!string.IsNullOrEmpty(typeID))
                                {
                                    // Dictionary.Add throws ArgumentException when two templates
                                    // share a typeID attribute.
                                    dics.Add(typeID, node.OuterXml);
                                }
                            }
                        }
                    }
                }
            }
            return dics;
        }

        public static Dictionary<string, string> GetElementTemplate()
        {
            Dictionary<string, string> dics = new Dictionary<string, string>();

            // Serializes the current Template back to XML under root/template and then extracts
            // entries the same way as the file overload. Only child nodes that carry a typeID
            // attribute after serialization appear in the result.
            var xmlDoc = CommonFun.CreateDocumentHeader();

            XmlNode root = xmlDoc.SelectSingleNode("root");
            if (root != null && Template != null)
            {
                var xmlnode = xmlDoc.CreateElement("template");
                root.AppendChild(xmlnode);
                CommonFun.FormNode(Template, xmlDoc, xmlnode);

                const string path = "/root/template";
                XmlNodeList nodeLst = xmlDoc.SelectNodes(path);
                if (nodeLst != null && nodeLst.Count == 1)
                {
                    var nodes = nodeLst[0];
                    if (nodes != null)
                    {
                        foreach (XmlNode node in nodes.ChildNodes)
                        {
                            if (node != null && ((XmlNode)node).Attributes != null)
                            {
                                var atts = ((XmlNode)node).Attributes;
                                if (atts != null)
                                {
                                    var att = atts["typeID"];
                                    if (att != null)
                                    {
                                        var typeID = att.Value;
                                        if (!string.IsNullOrEmpty(typeID))
                                        {
                                            // A duplicate typeID attribute makes Add throw, just
                                            // as in the file overload.
                                            dics.Add(typeID, node.OuterXml);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return dics;
        }

        public static Size GetTemplateElementSize(string typeID)
        {
            EntityDefinition ed = GetTemplate(typeID);
            // A missing template, or a missing defaultWidth or defaultHeight child, gives
            // ExtendClass.EmptySize.
            if (ed == null) return ExtendClass.EmptySize;
            var widthEntity = ed.Entities.FirstOrDefault(s => s.Name == "defaultWidth");
            if (widthEntity != null)
            {
                var heightEntity = ed.Entities.FirstOrDefault(s => s.Name == "defaultHeight");
                if (heightEntity != null)
                {
                    int width = 0;
                    // Unparsable values become 0, e.g. defaultWidth "120" with defaultHeight "abc"
                    // gives Size(120, 0).
                    int.TryParse(widthEntity.Value, out width);
                    int height = 0;
                    int.TryParse(heightEntity.Value, out height);
                    return new Size(width, height);
                }
            }
            return ExtendClass.EmptySize;
        }

        public static string GetTemplateFirstEntityDefinition(string typeID, string key)
        {
            EntityDefinition ed = GetTemplate(typeID);
            if (ed != null)
            {
                // Returns the value of the first child named key, or null when the template or
                // that child is missing.
                var entity = ed.Entities.FirstOrDefault(s => s.Name == key);
                if (entity != null)
                {
                    return entity.Value;
                }
            }
            return null;
        }

        public static void SetSvgImageDics(Dictionary<string, string> dics)
        {
            // Stores the caller's dictionary by reference, so the caller's later changes are seen
            // here. Passing null makes the next read create an empty map.
            SVGImageDics = dics;
        }

        public static bool ExistSVGImage(string id)
        {
            // ContainsKey throws ArgumentNullException for a null id.
            return SVGImageDics.ContainsKey(id);
        }

        public static IImage GetImage(string id)
        {
            // The null-map test never succeeds because the getter always returns a map; the
            // null-id guard avoids the ContainsKey exception.
            if (id == null || SVGImageDics == null) return null;
            var path = SVGImageDics.ContainsKey(id) ? SVGImageDics[id] : null;
            if (path != null)
                return CommonFun.LoadBitMapToSvgImage(path);
            else return null;
        }
        public static string GetSvgImagePath(string id)
        {
            // Unlike GetImage, a null id is not guarded here, so ContainsKey throws.
            return SVGImageDics.ContainsKey(id) ? SVGImageDics[id] : null;
        }
    }
}
