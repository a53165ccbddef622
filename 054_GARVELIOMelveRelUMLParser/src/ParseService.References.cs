using System.Xml;
using GARVELIO.MelveRel.UMLParser.MDElement;
using GARVELIO.MelveRel.UMLSyntax.Additional;
using GARVELIO.MelveRel.UMLSyntax.BaseObject;

namespace GARVELIO.MelveRel.UMLParser
{
    /// <summary>
    /// Reading of the files beside the main model: the node map of an unpacked mdzip, elements of
    /// referenced package and shared-model files, and the nested symbol styles of a diagram.
    /// </summary>
    public partial class ParseService
    {
        /// <summary>
        /// Puts every element with an xmi:id from the files of the unpacked mdzip into XmiNodeDic.
        /// Only for an mdzip; files that are not whole XML documents (images, diagram fragments)
        /// are passed over.
        /// </summary>
        private void ReadMdzipFilesToNodeDic()
        {
            if (currentFileType != XMIFileType.Mdzip || files == null)
            {
                return;
            }
            foreach (string file in files)
            {
                XmlDocument fileDoc = LoadXmlFile(file);
                if (fileDoc?.DocumentElement != null)
                {
                    AddXmiNodesToDic(fileDoc.DocumentElement);
                }
            }
        }

        /// <summary>
        /// Puts every element with an xmi:id from the XMI file at path into XmiNodeDic.
        /// </summary>
        private void ReadXmiFileToNodeDic(string path)
        {
            XmlDocument fileDoc = LoadXmlFile(path);
            if (fileDoc?.DocumentElement != null)
            {
                AddXmiNodesToDic(fileDoc.DocumentElement);
            }
        }

        /// <summary>
        /// Builds the element xmiId of a package file of the same project (a "resource=" href),
        /// with its whole subtree, and returns it in data. The view holds the stereotype
        /// applications that the file keeps for the elements of that subtree. An element already
        /// built is handed back as it is, with no view.
        /// </summary>
        private XmiDataView GetPkgStructure(string filePath, string xmiId, XMICategory category, out object? data)
        {
            data = null;
            if (string.IsNullOrEmpty(xmiId))
            {
                return null;
            }
            if (Dic.TryGetValue(xmiId, out object built))
            {
                data = built;
                return null;
            }
            XmlNode node = FindXmiNodeInFile(filePath, xmiId);
            return node == null ? null : BuildReferencedElement(node, out data);
        }

        /// <summary>
        /// Looks for the element originalID in the .shared_model files and builds it like
        /// GetPkgStructure. The id alone picks the element: refType, the referentType of the
        /// reference, may name a stereotype ("Requirement") rather than the element's metaclass.
        /// </summary>
        private XmiDataView GetRefPackageStructrue(List<string> sharedList, string originalID, string refType, out object? data)
        {
            data = null;
            if (string.IsNullOrEmpty(originalID))
            {
                return null;
            }
            if (Dic.TryGetValue(originalID, out object built))
            {
                data = built;
                return null;
            }
            foreach (string sharedFile in sharedList)
            {
                XmlNode node = FindXmiNodeInFile(sharedFile, originalID);
                if (node == null)
                {
                    continue;
                }
                return BuildReferencedElement(node, out data);
            }
            return null;
        }

        /// <summary>
        /// One child of a symbol style. A child without child elements is a value of the parent
        /// style: its href fragment, XMI idref, XMI value or text goes to the style member of that
        /// name (name, stereotype, propertyManagerID ...), else into extProperties, as GetMdOwnedViews
        /// keeps unknown values. Any other child becomes a nested StyleElement in
        /// parent.StyleProperties, whose elementClass is the child's tag unless it carries its own.
        /// </summary>
        private void CreateStyleElementByXml(XmlElement styleXml, StyleElement parent)
        {
            const string xmiNamespace = "http://www.omg.org/spec/XMI/20131001";
            if (!styleXml.ChildNodes.OfType<XmlElement>().Any())
            {
                string value = null;
                if (styleXml.HasAttribute("href"))
                {
                    string href = styleXml.GetAttribute("href");
                    value = href.Substring(href.LastIndexOf('#') + 1);
                }
                else if (styleXml.HasAttribute("idref", xmiNamespace))
                {
                    value = styleXml.GetAttribute("idref", xmiNamespace);
                }
                else if (styleXml.HasAttribute("value", xmiNamespace))
                {
                    value = styleXml.GetAttribute("value", xmiNamespace);
                }
                else if (styleXml.Attributes.Count == 0)
                {
                    // An empty tag carries nothing.
                    if (string.IsNullOrEmpty(styleXml.InnerText))
                    {
                        return;
                    }
                    value = styleXml.InnerText;
                }
                if (value != null)
                {
                    if (!SetPropertyValue(styleXml.Name, value, parent))
                    {
                        parent.extProperties ??= new Dictionary<string, string>();
                        parent.extProperties[styleXml.Name] = value;
                    }
                    return;
                }
            }
            StyleElement style = new StyleElement();
            style.elementClass = styleXml.Name;
            foreach (XmlAttribute att in styleXml.Attributes)
            {
                if (att.Name == "xmi:id")
                {
                    style.id = att.Value;
                }
                else
                {
                    SetPropertyValue(att.Name, att.Value, style);
                }
            }
            foreach (XmlElement child in styleXml.ChildNodes.OfType<XmlElement>())
            {
                CreateStyleElementByXml(child, style);
            }
            parent.StyleProperties.Add(style);
        }

        /// <summary>
        /// Builds node as GetModel builds the model (the node, then its subtree) and collects the
        /// stereotype applications at the top of its file whose base element lies in that subtree.
        /// </summary>
        private XmiDataView BuildReferencedElement(XmlNode node, out object? data)
        {
            data = null;
            XmiDataView view = new XmiDataView();
            object obj = CreateNodeInstance(node, null);
            if (obj is UMLObject umlObject)
            {
                CreateChildNode(umlObject, node);
                data = obj;
            }
            HashSet<string> subtreeIds = new HashSet<string>();
            foreach (XmlElement element in SelfAndDescendants(node))
            {
                string id = element.GetAttribute("xmi:id");
                if (!string.IsNullOrEmpty(id))
                {
                    subtreeIds.Add(id);
                }
            }
            XmlElement root = node.OwnerDocument?.DocumentElement;
            if (root != null)
            {
                foreach (XmlElement top in root.ChildNodes.OfType<XmlElement>())
                {
                    if (top == node || top.Name.StartsWith("uml:") || top.Name == "xmi:Extension" || !top.Name.Contains(':'))
                    {
                        continue;
                    }
                    AdditionalStereotypeNode attached = GetAdditionalStereotypeNode(top);
                    if (!string.IsNullOrEmpty(attached.nodeType) && attached.base_Id != null && subtreeIds.Contains(attached.base_Id))
                    {
                        view.AdditionalStereotypeNodes.Add(attached);
                    }
                }
            }
            return view;
        }

        /// <summary>
        /// The element xmiId of the file at filePath: taken from XmiNodeDic when the map already
        /// holds it from that file, else read from the file; null when the file lacks it.
        /// </summary>
        private XmlNode FindXmiNodeInFile(string filePath, string xmiId)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                return null;
            }
            string fileUri = new Uri(Path.GetFullPath(filePath)).AbsoluteUri;
            if (XmiNodeDic != null && XmiNodeDic.TryGetValue(xmiId, out XmlNode known) && known.OwnerDocument?.BaseURI == fileUri)
            {
                return known;
            }
            XmlDocument fileDoc = LoadXmlFile(filePath);
            if (fileDoc?.DocumentElement == null)
            {
                return null;
            }
            return SelfAndDescendants(fileDoc.DocumentElement).FirstOrDefault(e => e.GetAttribute("xmi:id") == xmiId);
        }

        private void AddXmiNodesToDic(XmlElement root)
        {
            foreach (XmlElement element in SelfAndDescendants(root))
            {
                string id = element.GetAttribute("xmi:id");
                if (!string.IsNullOrEmpty(id))
                {
                    XmiNodeDic[id] = element;
                }
            }
        }

        private static IEnumerable<XmlElement> SelfAndDescendants(XmlNode node)
        {
            if (node is XmlElement element)
            {
                yield return element;
                foreach (XmlElement descendant in element.GetElementsByTagName("*"))
                {
                    yield return descendant;
                }
            }
        }

        /// <summary>
        /// The XML document in the file, or null when the file is missing or is not a whole XML
        /// document.
        /// </summary>
        private static XmlDocument LoadXmlFile(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return null;
            }
            try
            {
                XmlDocument fileDoc = new XmlDocument();
                fileDoc.Load(path);
                return fileDoc;
            }
            catch (XmlException)
            {
                return null;
            }
        }
    }
}
