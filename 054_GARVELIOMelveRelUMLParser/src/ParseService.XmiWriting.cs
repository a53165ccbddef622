/*
 * Writes a UML/SysML model held in an XmiDataView out as an XMI document. GenerateQualeraXmiFile
 * sets the shared fields _dataView and xmlDoc, loads the XML at tempPath, fills the uml:Model
 * node, appends documentation and additional stereotype nodes to the root, and saves. The other
 * helpers each create nodes through that same xmlDoc field, so it must hold the target document
 * before any of them runs. WriteAttribute walks an object's fields by reflection, and
 * ReflexWriteChildAttribute dispatches to a Write{ClassName}Attribute method by name.
 * WriteRefAttOrChildNode turns type references into idrefs or hrefs, and w writes nested diagram
 * view elements recursively.
 */
using System.Reflection;
using System.Xml;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Newtonsoft.Json;
using GARVELIO.MelveRel.UMLParser.MDElement;
using GARVELIO.MelveRel.UMLSyntax.Additional;
using GARVELIO.MelveRel.UMLSyntax.BaseObject;
using GARVELIO.MelveRel.UMLSyntax.Packages;
using  AppFrame = MelveRel.AppFrame;

namespace GARVELIO.MelveRel.UMLParser
{
    public partial class ParseService
    {
        /// <summary>
        /// 生成Qualera文件
        /// </summary>
        private void GenerateQualeraXmiFile(XmiDataView dataView, string fullPath)
        {
            // Stores the view so helpers outside this method can reach it. It also replaces the
            // shared xmlDoc, because every helper creates nodes from that field and XmlDocument
            // only accepts child nodes created by the same document.
            _dataView = dataView;
            xmlDoc = new XmlDocument();
            Model model = dataView.ModelView;
            // Loads the file at tempPath as the starting document, so everything written below is
            // added to what that file already contains rather than to an empty tree.
            xmlDoc.Load(tempPath);

            // Registers prefixes so the XPath below can resolve "uml:". The namespace manager is
            // only used for the single SelectSingleNode query in this method.
            XmlNamespaceManager ns = new XmlNamespaceManager(xmlDoc.NameTable);
            ns.AddNamespace("uml", "http://www.omg.org/spec/UML/20131001");
            ns.AddNamespace("xmi", "http://www.omg.org/spec/XMI/20131001");
            ns.AddNamespace("MD_Customization_for_SysML__additional_stereotypes", "http://www.magicdraw.com/spec/Customization/180/SysML");
            ns.AddNamespace("sysml", "http://www.omg.org/spec/SysML/20181001/SysML");
            ns.AddNamespace("MagicDraw_Profile", "http://www.omg.org/spec/UML/20131001/MagicDrawProfile");
            // Finds the first uml:Model element anywhere in the loaded tree; if the file has none,
            // the result is null.
            var modelNode = xmlDoc.SelectSingleNode("//uml:Model", ns) as XmlElement;
            // The true flag is passed through unchanged; the model's own content is written by
            // WriteModelAttribute.
            WriteModelAttribute(modelNode, model, true);

            //写入xmi文档的文档说明节点和拓展节点Extension
            XmlElement documentElement = xmlDoc.ChildNodes[1] as XmlElement;
            //写入Documentation节点
            WriteDocumentationNode(documentElement);
            //写入附加节点（如各种消息队列SysML::ResponseMessages，TO-BE::SIMULATORSENDMESSAGES等）
            WriteAdditionalNode(dataView, documentElement);
            // Nothing is written to disk until every node has been appended, so a failure in any
            // writer leaves fullPath untouched.
            xmlDoc.Save(fullPath);
        }

        /// <summary>
        /// Appends an xmi:Documentation element holding xmi:exporter (the product name) and
        /// xmi:exporterVersion. The version element is always appended, but it is left empty when
        /// _productVersion is null or empty.
        /// </summary>
        private void WriteDocumentationNode(XmlElement pEle)
        {
            var xmlEle = xmlDoc.CreateElement("xmi", "Documentation", "http://www.omg.org/spec/XMI/20131001");
            //xmi:Documentation节点
            var doucXmi = xmlDoc.CreateElement("xmi", "exporter", "http://www.omg.org/spec/XMI/20131001");
            doucXmi.InnerText = _productName;
            xmlEle.AppendChild(doucXmi);
            var doucXmiVersion = xmlDoc.CreateElement("xmi", "exporterVersion", "http://www.omg.org/spec/XMI/20131001");
            if (!string.IsNullOrEmpty(_productVersion))
            {
                doucXmiVersion.InnerText = _productVersion;
            }
            xmlEle.AppendChild(doucXmiVersion);
            pEle.AppendChild(xmlEle);
        }

        /// <summary>
        /// 写入xmi文档Model元素
        /// </summary>
        private void WriteModelNode(object obj, XmlElement pEle)
        {
            // Any obj that is not a Model produces no element and no error. When it is a Model, a
            // new uml:Model element is filled by WriteModelAttribute and appended under pEle.
            if (obj is Model)
            {
                var model = obj as Model;
                XmlElement xmlEle = xmlDoc.CreateElement("uml", "Model", "http://www.omg.org/spec/UML/20131001");
                WriteModelAttribute(xmlEle, model, true);
                pEle.AppendChild(xmlEle);
            }
        }

        /// <summary>
        /// 写入XMI文档附加节点
        /// </summary>
        private void WriteAdditionalNode(XmiDataView dataView, XmlElement pEle)
        {
            // Each additional stereotype node becomes one element, named Prefix:nodeType and
            // appended to pEle in list order.
            foreach (var onode in dataView.AdditionalStereotypeNodes)
            {
                // Documentation and Extension nodes are skipped here; the xmi:Documentation node
                // is produced by WriteDocumentationNode instead.
                if (onode.nodeType == "Documentation" || onode.nodeType == "Extension")
                    continue;
                // The UML namespace is the fallback: any prefix not matched below keeps this URI
                // while still using its own prefix. For example, a prefix "Foo" yields an element
                // Foo:nodeType in the UML namespace.
                var nsURI = "http://www.omg.org/spec/UML/20131001";
                if (onode.Prefix == "xmi")
                {
                    nsURI = "http://www.omg.org/spec/XMI/20131001";
                }
                else if (onode.Prefix == "MD_Customization_for_SysML__additional_stereotypes")
                {
                    nsURI = "http://www.magicdraw.com/spec/Customization/180/SysML";
                }
                else if (onode.Prefix == "sysml")
                {
                    nsURI = "http://www.omg.org/spec/SysML/20181001/SysML";
                }
                else if (onode.Prefix == "Actual_Resources_Packages")
                {
                    nsURI = "http://www.magicdraw.com/schemas/Actual_Resources_Packages.xmi";
                }
                else if (onode.Prefix == "Architecture_Management_Packages")
                {
                    nsURI = "http://www.magicdraw.com/schemas/Architecture_Management_Packages.xmi";
                }
                else if (onode.Prefix == "Dependency_Matrix_Profile")
                {
                    nsURI = "http://www.magicdraw.com/schemas/Dependency_Matrix_Profile.xmi";
                }
                else if (onode.Prefix == "DoDAF_Class_Library")
                {
                    nsURI = "http://www.omg.org/spec/UPDM/20121004/DoDAFLibrary";
                }
                else if (onode.Prefix == "DSL_Customization")
                {
                    nsURI = "http://www.magicdraw.com/schemas/DSL_Customization.xmi";
                }
                else if (onode.Prefix == "Extra_stereotypes")
                {
                    nsURI = "http://www.magicdraw.com/schemas/Extra_stereotypes.xmi";
                }
                else if (onode.Prefix == "MD_Customization_for_Requirements__additional_stereotypes")
                {
                    // This prefix deliberately shares its namespace URI with
                    // MD_Customization_for_SysML__additional_stereotypes, so both prefixes map to
                    // the same namespace.
                    nsURI = "http://www.magicdraw.com/spec/Customization/180/SysML";
                }
                else if (onode.Prefix == "Measurements")
                {
                    nsURI = "http://www.magicdraw.com/schemas/Measurements.xmi";
                }
                else if (onode.Prefix == "Operations_Packages")
                {
                    nsURI = "http://www.magicdraw.com/schemas/Operations_Packages.xmi";
                }
                else if (onode.Prefix == "Packages")
                {
                    nsURI = "http://www.magicdraw.com/schemas/Packages.xmi";
                }
                else if (onode.Prefix == "Personnel_Packages")
                {
                    nsURI = "http://www.magicdraw.com/schemas/Personnel_Packages.xmi";
                }
                else if (onode.Prefix == "Products")
                {
                    nsURI = "http://www.magicdraw.com/schemas/Products.xmi";
                }
                else if (onode.Prefix == "Projects_Packages")
                {
                    nsURI = "http://www.magicdraw.com/schemas/Projects_Packages.xmi";
                }
                else if (onode.Prefix == "Resources_Packages")
                {
                    nsURI = "http://www.magicdraw.com/schemas/Resources_Packages.xmi";
                }
                else if (onode.Prefix == "Security_Packages")
                {
                    nsURI = "http://www.magicdraw.com/schemas/Security_Packages.xmi";
                }
                else if (onode.Prefix == "Services_Packages")
                {
                    nsURI = "http://www.magicdraw.com/schemas/Services_Packages.xmi";
                }
                else if (onode.Prefix == "StandardProfile")
                {
                    nsURI = "http://www.omg.org/spec/UML/20131001/StandardProfile";
                }
                else if (onode.Prefix == "Standards_Packages")
                {
                    nsURI = "http://www.magicdraw.com/schemas/Standards_Packages.xmi";
                }
                else if (onode.Prefix == "Strategy_Packages")
                {
                    nsURI = "http://www.magicdraw.com/schemas/Strategy_Packages.xmi";
                }
                else if (onode.Prefix == "UAF")
                {
                    nsURI = "https://www.omg.org/spec/UAF/20190615/UAF";
                }
                else if (onode.Prefix == "UAF_Customization")
                {
                    nsURI = "http://www.magicdraw.com/schemas/UAF_Customization.xmi";
                }
                else if (onode.Prefix == "UAF_Packages")
                {
                    nsURI = "http://www.magicdraw.com/schemas/UAF_Packages.xmi";
                }
                else if (onode.Prefix == "UAF_Products")
                {
                    nsURI = "http://www.magicdraw.com/schemas/UAF_Products.xmi";
                }
                else if (onode.Prefix == "Validation_Profile")
                {
                    nsURI = "http://www.magicdraw.com/schemas/Validation_Profile.xmi";
                }
                else if (onode.Prefix == "MagicDraw_Profile")
                {
                    nsURI = "http://www.omg.org/spec/UML/20131001/MagicDrawProfile";
                }
                // CreateElement with an explicit prefix and URI makes the prefix bind to nsURI on
                // this element when the document is saved.
                var newEle = xmlDoc.CreateElement(onode.Prefix, onode.nodeType, nsURI);
                // The false flag selects the non-Rhapsody attribute handling in
                // WriteAdditionalStereotypeNodeAttribute; WriteAdditionalNodeForRhapsody passes
                // true.
                WriteAdditionalStereotypeNodeAttribute(newEle, onode, false);
                pEle.AppendChild(newEle);
            }
        }

        /// <summary>
        /// Same loop as WriteAdditionalNode but with another set of namespace URIs and prefix
        /// rewriting. Only the xmi, sysml and MagicDraw_Profile prefixes get their own URI; every
        /// other prefix falls back to the UML URI on the next line.
        /// </summary>
        private void WriteAdditionalNodeForRhapsody(XmiDataView dataView, XmlElement pEle)
        {
            foreach (var onode in dataView.AdditionalStereotypeNodes)
            {
                if (onode.nodeType == "Documentation" || onode.nodeType == "Extension")
                    continue;
                var nsURI = "http://www.omg.org/spec/UML/20090901";
                if (onode.Prefix == "xmi")
                {
                    nsURI = "http://schema.omg.org/spec/XMI/2.1";
                }
                else if (onode.Prefix.ToLower() == "sysml")
                {
                    nsURI = "http://www.omg.org/spec/SysML/20120401/SysML";
                }
                else if (onode.Prefix == "MagicDraw_Profile")
                {
                    nsURI = "http://RhapsodyStandardModel/schemas/RhapsodyProfile/_KQj-EO6hEeeafbdHjG-0qQ/0";
                }
                // The element prefix can differ from the source prefix. For example, "SysML" is
                // written as "sysml", and any prefix containing "Profile" (case-sensitive) becomes
                // "RhapsodyProfile".
                string tagNodePrefix = onode.Prefix;
                if (onode.Prefix.ToLower() == "sysml")
                {
                    tagNodePrefix = tagNodePrefix.ToLower();
                }
                else if (onode.Prefix.Contains("Profile"))
                {
                    tagNodePrefix = "RhapsodyProfile";
                }
                var newEle = xmlDoc.CreateElement(tagNodePrefix, onode.nodeType, nsURI);
                WriteAdditionalStereotypeNodeAttribute(newEle, onode,true);
                pEle.AppendChild(newEle);
            }
        }

        /// <summary>
        /// 反射写入属性
        /// </summary>
        private void WriteAttribute(XmlElement xmlEle, object obj)
        {
            // Writes obj as XMI by reflection. It adds xmi:type from the class name, xmi:id from
            // getXmiId, href from getHref, and then one attribute or child element per non-null
            // instance field, recursing into nested objects and collections.
            string xmiNameSpace = "http://www.omg.org/spec/XMI/20131001";
            Type type = obj.GetType();
            // Value types (structs) get nothing at all; only class instances are written.
            if (type.IsClass)
            {
                XmlAttribute xsi = xmlDoc.CreateAttribute("xmi", "type", xmiNameSpace);
                // The type name is used as is, so a class named Port gives xmi:type="uml:Port".
                // Unlike WriteXmiTypeAttribute, no trailing underscore is trimmed here.
                xsi.Value = "uml:" + obj.GetType().Name;
                xmlEle.SetAttributeNode(xsi);
                // 获取属性类型的属性和字段

                FieldInfo[] sysmlFiles = type.GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                // 获取getXmiId方法
                MethodInfo methodInfo = type.GetMethod("getXmiId");
                // obj must expose a public getXmiId method; a null return simply leaves out the id
                // attribute.
                object value = methodInfo.Invoke(obj, null);
                if (value != null)
                {
                    XmlAttribute xid = xmlDoc.CreateAttribute("xmi:id");
                    xid.Value = value.ToString();
                    xmlEle.SetAttributeNode(xid);
                }

                // 获取getHref方法
                MethodInfo methodInfo2 = type.GetMethod("getHref");
                // Same contract for getHref: a non-null result becomes a plain href attribute, for
                // example on elements that point outside the document.
                object value2 = methodInfo2.Invoke(obj, null);
                if (value2 != null)
                {
                    XmlAttribute xid = xmlDoc.CreateAttribute("href");
                    xid.Value = value2.ToString();
                    xmlEle.SetAttributeNode(xid);
                }

                foreach (FieldInfo prop in sysmlFiles)
                {
                    object propValue = prop.GetValue(obj);
                    // Null fields and false booleans write nothing, so defaults never appear in
                    // the output; a true boolean falls through and is written as an attribute with
                    // value "True".
                    if (propValue == null)
                        continue;
                    if (prop.FieldType == typeof(bool) && propValue.ToString() == false.ToString())
                        continue;
                    // Fields whose name starts with "xmi" become attributes in the XMI namespace,
                    // with every "xmi" substring removed and the rest lowercased. For example, a
                    // field named "xmiUUID" becomes xmi:uuid.
                    if (prop.Name.StartsWith("xmi"))
                    {
                        XmlAttribute newAtt = xmlDoc.CreateAttribute("xmi", prop.Name.Replace("xmi", string.Empty).ToLower(), xmiNameSpace);
                        newAtt.Value = propValue.ToString();
                        xmlEle.SetAttributeNode(newAtt);
                        continue;
                    }

                    if (propValue.GetType().IsClass)
                    {
                        // GetInterface looks the interface up by simple name, which matches the
                        // non-generic System.Collections.IEnumerable. baseType is therefore
                        // non-null for strings and for any list or array.
                        var baseType = propValue.GetType().GetInterface("IEnumerable", false);
                        MethodInfo[] methodInfos = obj.GetType().GetMethods();

                        // A string field whose name carries angle brackets keeps only the text
                        // between the first character and the first '>'. For example, "<title>x"
                        // gives IndexOf('>')=6 and Substring(1,5)="title".
                        if (propValue.GetType().Name == typeof(string).Name && prop.Name.Contains("<") && prop.Name.Contains(">"))
                        {
                            //技术栈转成XMI标签，标准不认，保存下来
                            XmlAttribute newEleAtt = xmlDoc.CreateAttribute(prop.Name.Substring(1, prop.Name.IndexOf('>') - 1));
                            newEleAtt.Value = propValue.ToString();
                            xmlEle.SetAttributeNode(newEleAtt);
                            continue;
                        }
                        else if (propValue.GetType().Name == typeof(string).Name)
                        {
                            XmlAttribute newEleAtt = xmlDoc.CreateAttribute(prop.Name);
                            newEleAtt.Value = propValue.ToString();
                            xmlEle.SetAttributeNode(newEleAtt);
                            continue;
                        }
                        else if (propValue.GetType().Name != typeof(List<object>).Name && prop.Name != "name"
                            && methodInfos.ToList().Find(a => a.Name == "add" + prop.Name.Substring(0, 1).ToUpper() + prop.Name.Substring(1)
                                || a.Name == "set" + prop.Name.Substring(0, 1).ToUpper() + prop.Name.Substring(1)) == null)
                            continue;
                        // Empty collections are dropped, so no empty wrapper elements are written.
                        if (baseType != null && (propValue as IEnumerable<object>).Count() == 0)
                        {
                            continue;
                        }
                        // A nested non-collection object becomes a child element named after the
                        // field, and WriteAttribute fills it recursively with its own xmi:type, id
                        // and fields.
                        if (baseType == null)
                        {
                            //如果是复杂类型
                            var newEle = xmlDoc.CreateElement(prop.Name);
                            xmlEle.AppendChild(newEle);
                            WriteAttribute(newEle, propValue);
                        }
                        else
                        {
                            //如果属性是集合类型的，遍历集合，调用相关方法
                            if (propValue is IEnumerable<object>)
                            {
                                foreach (var collect_item in (propValue as IEnumerable<object>))
                                {
                                    // String items are treated as references: each one becomes its
                                    // own child element carrying only xmi:idref with that string.
                                    // For example, ["a","b"] under field "type" gives two <type
                                    // xmi:idref=.../> elements.
                                    if (collect_item.GetType() == (typeof(string)))
                                    {
                                        var newEle = xmlDoc.CreateElement(prop.Name);
                                        xmlEle.AppendChild(newEle);
                                        XmlAttribute attName = xmlDoc.CreateAttribute("xmi", "idref", "http://www.omg.org/spec/XMI/20131001");
                                        attName.Value = collect_item.ToString();
                                        newEle.SetAttributeNode(attName);
                                    }
                                    else
                                    {
                                        // Object items get a child element whose name is the field
                                        // name with its first letter lowercased. The item is then
                                        // written recursively, so every item carries its own
                                        // xmi:type.
                                        var newEle = xmlDoc.CreateElement(prop.Name.Substring(0, 1).ToLower() + prop.Name.Substring(1));
                                        xmlEle.AppendChild(newEle);
                                        WriteAttribute(newEle, collect_item);
                                    }
                                   
                                }
                            }
                        }

                    }
                    else
                    {
                        // Non-class values such as numbers or enums are written as plain
                        // attributes using ToString().
                        XmlAttribute newAtt = xmlDoc.CreateAttribute(prop.Name);
                        newAtt.Value = propValue.ToString();
                        xmlEle.SetAttributeNode(newAtt);
                    }
                }
            }
        }

        /// <summary>
        /// 反射写入属性
        /// </summary>
        private void ReflexWriteChildAttribute(XmlElement xmlElement, object obj, bool writeTypeFlag = true)
        {
            // Dispatches to a writer method chosen by class name. A TEMP-prefixed wrapper is first
            // replaced by the object in its Tag property, so the real element's writer runs.
            string className = obj.GetType().Name;
            if (className.StartsWith("TEMP"))
            {
                // If a TEMP type has no Tag property, the wrapper itself is kept and its TEMP
                // class name is used to look up the writer.
                if (obj.GetType().GetProperty("Tag") is PropertyInfo propInfo)
                {
                    obj = propInfo.GetValue(obj, null);
                    className = obj.GetType().Name;
                }
            }
            //method name = WriteXXXAttribute
            var methodName = "Write" + className + "Attribute";
            //get methodInfo
            var methodInfo = this.GetType().GetMethod(methodName,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            // Classes with no matching Write...Attribute method are silently skipped. A matching
            // method must accept (XmlElement, object-compatible type, bool), or Invoke throws.
            if (methodInfo != null)
            {
                //invoke method
                object[] args = { xmlElement, obj, writeTypeFlag };
                methodInfo.Invoke(this, args);
            }
        }
        /// <summary>
        /// Adds xmi:idref in the 2013 XMI namespace; used wherever a child element only points at
        /// another element's id.
        /// </summary>
        private void WriteIdrefAttribute(XmlElement xmlEle, string value)
        {
            XmlAttribute newAtt = xmlDoc.CreateAttribute("xmi", "idref", "http://www.omg.org/spec/XMI/20131001");
            newAtt.Value = value;
            xmlEle.SetAttributeNode(newAtt);
        }
        /// <summary>
        /// The flag selects the XMI namespace URI: the 2.1 schema URI when true, otherwise the 2013
        /// one. The value is always "uml:" plus the class name.
        /// </summary>
        private void WriteXmiTypeAttribute(XmlElement xmlEle, object obj, bool isExportRhapsody = false)
        {
            string nssp = isExportRhapsody ? "http://schema.omg.org/spec/XMI/2.1" : "http://www.omg.org/spec/XMI/20131001";
            //元素类型
            XmlAttribute xsi = xmlDoc.CreateAttribute("xmi", "type", nssp);
            var classname = obj.GetType().Name;
            // TrimEnd removes every trailing underscore, so classes named like "Class_" write
            // xmi:type="uml:Class".
            if (classname.EndsWith("_"))
            {
                classname = classname.TrimEnd('_');
            }
            xsi.Value = "uml:" + classname;
            xmlEle.Attributes.Append(xsi);
        }

        /// <summary>
        /// 写入extension节点
        /// </summary>
        private XmlElement WriteExtensionNode()
        {
            // Builds an xmi:Extension element whose namespace and extender attribute depend on
            // currentCategory. The caller must append it, since it is created detached.
            if (this.currentCategory == XMICategory.Rhapsody)
            {
                var newEle = xmlDoc.CreateElement("xmi", "Extension", "http://schema.omg.org/spec/XMI/2.1");
                var extension = "http://www.eclipse.org/emf/2002/Ecore";
                WriteAttribute(newEle, "extender", extension);
                return newEle;
            }
            else
            {
                var newEle = xmlDoc.CreateElement("xmi", "Extension", "http://www.omg.org/spec/XMI/20131001");
                // For the non-Rhapsody category the extender reads product name, a space, then
                // version; an empty version leaves a trailing space.
                WriteAttribute(newEle, "extender", $"{this._productName} {_productVersion}");
                return newEle;
            }

        }

        /// <summary>
        /// Writes a reference from xmlEle to typeObj under the name attName, as a child element
        /// (isChild) or an attribute. Types whose qualified name starts with SysML_Profile:: or
        /// UML_Standard_Profile:: become href elements with a reference extension; everything else
        /// becomes an idref or id value.
        /// </summary>
        private void WriteRefAttOrChildNode(UMLObject typeObj, XmlElement xmlEle, string attName, bool isChild = false)
        {
            // TEMP wrappers are resolved through their Tag: the id used is the wrapped object's id
            // from GetTempAttributeValue, not the wrapper's own.
            if (typeObj.GetType().Name.StartsWith("TEMP"))
            {
                //临时元素
                if (isChild)
                {
                    XmlElement flowNode = xmlDoc.CreateElement(attName);
                    //通过xmi:idref取得yes
                    WriteIdrefAttribute(flowNode, GetTempAttributeValue(typeObj));
                    xmlEle.AppendChild(flowNode);
                }
                else
                {
                    var yesFlow = GetTempAttributeValue(typeObj);
                    // The qualified name is looked up from the wrapped id; its prefix below
                    // decides between a SysML href, a UML href and a plain reference.
                    var tagT = SingleApp.Instance().CurrentWork.QualifiedName(yesFlow);
                    //如果是外部模型构造，则源模型是Qualera；如果本身就是Qualera，即xmi::id则是Qualera设计id
                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(yesFlow, out DataItem yseOrgin))
                    {
                        #region Ref Schema Element
                        // In both profile branches yseOrgin must be a DataProperty, because its
                        // Value becomes the fragment of the href and the referenced type name.
                        if (tagT.StartsWith($"SysML_Profile::"))
                        {
                            XmlElement newAtt = xmlDoc.CreateElement(attName);
                            xmlEle.AppendChild(newAtt);

                            // Example: a Value of "Real" gives href ending in
                            // SysML.xmi#SysML_dataType.Real, followed by an Extension holding a
                            // SysML referenceExtension.
                            newAtt.SetAttribute($"href", $"http://www.omg.org/spec/SysML/20181001/SysML.xmi#SysML_dataType.{((DataProperty)yseOrgin).Value}");
                            XmlElement xmiEx = WriteExtensionNode();
                            newAtt.AppendChild(xmiEx);
                            xmiEx.AppendChild(WriteReferenceNode(false, ((DataProperty)yseOrgin).Value));
                        }
                        else if (tagT.StartsWith($"UML_Standard_Profile::"))
                        {
                            var containerMetaClassName = string.Empty;
                            // The metaclass of the item's schema decides which UML file the href
                            // points into; when the lookup fails or yields null, the name stays
                            // empty and UML.xmi is used.
                            if (CustomizationExtend.TryGetInherentMetaClassAndStereotype(SingleApp.Instance().CurrentWork, ((DataProperty)yseOrgin).SchemaId, out var containerMetaClass, out var mataStereotypes) && containerMetaClass != null)
                            {
                                containerMetaClassName = containerMetaClass.Name;
                            }
                            XmlElement newAtt = xmlDoc.CreateElement(attName);
                            xmlEle.AppendChild(newAtt);
                            if (containerMetaClassName == "PrimitiveType")
                            {
                                newAtt.SetAttribute($"href", $"http://www.omg.org/spec/UML/20131001/PrimitiveTypes.xmi#{((DataProperty)yseOrgin).Value}");
                            }
                            else
                            {
                                newAtt.SetAttribute($"href", $"http://www.omg.org/spec/UML/20131001/UML.xmi#{((DataProperty)yseOrgin).Value}");
                            }
                            XmlElement xmiEx = WriteExtensionNode();
                            newAtt.AppendChild(xmiEx);
                            xmiEx.AppendChild(WriteReferenceNode(true, ((DataProperty)yseOrgin).Value, containerMetaClassName));
                        }
                        else
                        {
                            // In this fallback branch a child element takes the wrapper's own id,
                            // while an attribute takes the wrapped id stored in yesFlow.
                            if (isChild)
                            {
                                XmlElement flowNode = xmlDoc.CreateElement(attName);
                                WriteIdrefAttribute(flowNode, typeObj.getXmiId());
                                xmlEle.AppendChild(flowNode);
                            }
                            else
                            {
                                XmlAttribute objatt = xmlDoc.CreateAttribute(attName);
                                objatt.Value = yesFlow;
                                xmlEle.Attributes.Append(objatt);
                            }
                        }
                        #endregion
                    }
                }
            }
            // This check is not an else of the TEMP branch: it runs for every typeObj whose own id
            // is non-empty, TEMP wrappers included.
            if (!string.IsNullOrEmpty(typeObj.getXmiId()))
            {
                // Same three-way choice as the TEMP branch, but keyed on typeObj's own id. The
                // attribute case writes GetTempAttributeValue(typeObj), which for a plain
                // UMLObject is that same id.
                if (SingleApp.Instance().CurrentWork.TryGetDataItem(typeObj.getXmiId(), out DataItem yseOrgin))
                {
                    var tagT = SingleApp.Instance().CurrentWork.QualifiedName(typeObj.getXmiId());
                    if (tagT.StartsWith($"SysML_Profile::"))
                    {
                        XmlElement newAtt = xmlDoc.CreateElement(attName);
                        xmlEle.AppendChild(newAtt);

                        newAtt.SetAttribute($"href", $"http://www.omg.org/spec/SysML/20181001/SysML.xmi#SysML_dataType.{((DataProperty)yseOrgin).Value}");
                        XmlElement xmiEx = WriteExtensionNode();
                        newAtt.AppendChild(xmiEx);
                        xmiEx.AppendChild(WriteReferenceNode(false, ((DataProperty)yseOrgin).Value));
                    }
                    else if (tagT.StartsWith($"UML_Standard_Profile::"))
                    {
                        var containerMetaClassName = string.Empty;
                        if (CustomizationExtend.TryGetInherentMetaClassAndStereotype(SingleApp.Instance().CurrentWork, ((DataProperty)yseOrgin).SchemaId, out var containerMetaClass, out var mataStereotypes) && containerMetaClass != null)
                        {
                            containerMetaClassName = containerMetaClass.Name;
                        }
                        XmlElement newAtt = xmlDoc.CreateElement(attName);
                        xmlEle.AppendChild(newAtt);
                        if (containerMetaClassName == "PrimitiveType")
                        {
                            newAtt.SetAttribute($"href", $"http://www.omg.org/spec/UML/20131001/PrimitiveTypes.xmi#{((DataProperty)yseOrgin).Value}");
                        }
                        else
                        {
                            newAtt.SetAttribute($"href", $"http://www.omg.org/spec/UML/20131001/UML.xmi#{((DataProperty)yseOrgin).Value}");
                        }
                        XmlElement xmiEx = WriteExtensionNode();
                        newAtt.AppendChild(xmiEx);
                        xmiEx.AppendChild(WriteReferenceNode(true, ((DataProperty)yseOrgin).Value, containerMetaClassName));
                    }
                    else
                    {
                        if (isChild)
                        {
                            XmlElement flowNode = xmlDoc.CreateElement(attName);
                            WriteIdrefAttribute(flowNode, typeObj.getXmiId());
                            xmlEle.AppendChild(flowNode);
                        }
                        else
                        {
                            XmlAttribute objatt = xmlDoc.CreateAttribute(attName);
                            objatt.Value = GetTempAttributeValue(typeObj);
                            xmlEle.Attributes.Append(objatt);
                        }
                    }
                }
                else
                {
                    // Ids unknown to CurrentWork are still written, as a plain xmi:idref child or
                    // an attribute holding the id, so references to elements outside the work are
                    // kept.
                    if (isChild)
                    {
                        XmlElement flowNode = xmlDoc.CreateElement(attName);
                        WriteIdrefAttribute(flowNode, typeObj.getXmiId());
                        xmlEle.AppendChild(flowNode);
                    }
                    else
                    {
                        XmlAttribute objatt = xmlDoc.CreateAttribute(attName);
                        objatt.Value = GetTempAttributeValue(typeObj);

                        xmlEle.Attributes.Append(objatt);
                    }
                }
            }
        }

        /// <summary>
        /// 编写SysML引用节点
        /// </summary>
        private XmlElement WriteReferenceNode(bool isUML, string typeValue, string referentType = "")
        {
            // Builds a detached referenceExtension element with referentPath, referentType and an
            // empty originalID. Callers append it inside the xmi:Extension made by
            // WriteExtensionNode.
            var xmiReferentEle = xmlDoc.CreateElement("referenceExtension");
            if (isUML)
            {
                // Example: isUML with referentType "PrimitiveType" and typeValue "Boolean" gives
                // "UML Standard Profile::UML2 Metamodel::PrimitiveTypes::Boolean". Any other
                // referentType omits the PrimitiveTypes segment.
                if (referentType == "PrimitiveType")
                {
                    WriteAttribute(xmiReferentEle, "referentPath", $"UML Standard Profile::UML2 Metamodel::PrimitiveTypes::{typeValue}");
                }
                else
                {
                    WriteAttribute(xmiReferentEle, "referentPath", $"UML Standard Profile::UML2 Metamodel::{typeValue}");
                }
                WriteAttribute(xmiReferentEle, "referentType", referentType);
            }
            else
            {
                // The SysML case ignores referentType and always writes "DataType" under the
                // PrimitiveValueTypes library path.
                WriteAttribute(xmiReferentEle, "referentPath", $"SysML::Libraries::PrimitiveValueTypes::{typeValue}");
                WriteAttribute(xmiReferentEle, "referentType", $"DataType");
            }
            WriteAttribute(xmiReferentEle, "originalID", "");
            return xmiReferentEle;
        }

        /// <summary>
        /// Adds a namespace-less attribute. A null or empty name writes nothing, and trailing
        /// underscores are trimmed, so "class_" becomes "class". Unlike the reflective overload,
        /// the value is written even when empty.
        /// </summary>
        private void WriteAttribute(XmlElement xmlEle, string attName, string value)
        {
            if (string.IsNullOrEmpty(attName)) return;
            attName = attName.TrimEnd('_');
            XmlAttribute newAtt = xmlDoc.CreateAttribute(attName);
            newAtt.Value = value;
            xmlEle.Attributes.Append(newAtt);
        }

        /// <summary>
        /// Loads the elementClass mapping used by w. The file is read relative to the current
        /// working directory.
        /// </summary>
        private void GetElementClass()
        {

            //加载配置文件的内容
            try
            {
                var jsonStr = System.IO.File.ReadAllText("elementClass.json");
                DicElementClass = JsonConvert.DeserializeObject<Dictionary<string, string>>(jsonStr);
            }
            catch (Exception e)
            {
                Console.WriteLine($"GetElementClass异常：{e.Message}");
                Console.WriteLine($"GetElementClass异常：{e.StackTrace}");
            }

        }

        private void InitNamespaceManager()
        {
            XmlNamespaceManager ns = new XmlNamespaceManager(xmlDoc.NameTable);
            ns.AddNamespace("uml", "http://www.omg.org/spec/UML/20131001");
            ns.AddNamespace("xmi", "http://www.omg.org/spec/XMI/20131001");
            ns.AddNamespace("MD_Customization_for_SysML__additional_stereotypes", "http://www.magicdraw.com/spec/Customization/180/SysML");
            ns.AddNamespace("sysml", "http://www.omg.org/spec/SysML/20181001/SysML");
            ns.AddNamespace("MagicDraw_Profile", "http://www.omg.org/spec/UML/20131001/MagicDrawProfile");
        }

        /// <summary>
        /// 获得TEMP临时类的id
        /// </summary>
        public string GetTempAttributeValue(object obj)
        {
            Type type = obj.GetType();
            if (type.Name.StartsWith("TEMP"))
            {
                if (type.GetProperty("Tag") is PropertyInfo propInfo)
                {
                    var tempValue = propInfo.GetValue(obj, null);
                    if (tempValue is UMLObject umlObj)
                    {
                        return umlObj.getXmiId();
                    }
                }
            }
            else if (obj is UMLObject umlObj)
            {
                return umlObj.getXmiId();
            }
            return null;
        }

        /// <summary>
        /// Writes diagram view elements: one wrapper element named nodeName holding an mdElement
        /// per item, then recurses into each item's nested view lists. A null or empty list writes
        /// nothing, not even the wrapper.
        /// </summary>
        private void w(List<MDElement.MDElement> lst, XmlElement ele, string nodeName = "mdOwnedViews")
        {
            if (lst != null && lst.Count > 0)
            {
                XmlElement ele_mdOwnedViews = xmlDoc.CreateElement(nodeName);
                ele.AppendChild(ele_mdOwnedViews);
                foreach (var item in lst)
                {
                    XmlElement ele_mdElement = xmlDoc.CreateElement("mdElement");
                    ele_mdOwnedViews.AppendChild(ele_mdElement);
                    if (item.elementClass != null)
                    {
                        // elementClass is translated through DicElementClass when the key is
                        // present, otherwise written unchanged; a null elementClass leaves the
                        // attribute out.
                        ele_mdElement.SetAttribute("elementClass", DicElementClass.ContainsKey(item.elementClass) ? DicElementClass[item.elementClass] : item.elementClass);
                    }
                    // The id is written as an attribute in the XMI namespace, so it is serialized
                    // with the prefix bound to that namespace.
                    ele_mdElement.SetAttribute("id", "http://www.omg.org/spec/XMI/20131001", item.id);
                    if (!string.IsNullOrEmpty(item.elementID))
                    {
                        XmlElement ele_elementID = xmlDoc.CreateElement("elementID");
                        WriteIdrefAttribute(ele_elementID, item.elementID);
                        ele_mdElement.AppendChild(ele_elementID);
                    }
                    if (!string.IsNullOrEmpty(item.geometry))
                    {
                        XmlElement ele_geometry = xmlDoc.CreateElement("geometry");
                        ele_geometry.InnerText = item.geometry;
                        ele_mdElement.AppendChild(ele_geometry);
                    }

                    // Line elements also record both link ends as idref children and always write
                    // nameVisible, whose value is the bool's ToString(), "True" or "False".
                    if (item is MDLineElement)
                    {
                        MDLineElement cast_item = item as MDLineElement;
                        if (!string.IsNullOrEmpty(cast_item.linkFirstEndID))
                        {
                            XmlElement ele_linkFirstEndID = xmlDoc.CreateElement("linkFirstEndID");
                            WriteIdrefAttribute(ele_linkFirstEndID, cast_item.linkFirstEndID);
                            ele_mdElement.AppendChild(ele_linkFirstEndID);
                        }
                        if (!string.IsNullOrEmpty(cast_item.linkSecondEndID))
                        {
                            XmlElement ele_linkSecondEndID = xmlDoc.CreateElement("linkSecondEndID");
                            WriteIdrefAttribute(ele_linkSecondEndID, cast_item.linkSecondEndID);
                            ele_mdElement.AppendChild(ele_linkSecondEndID);
                        }
                        XmlElement ele_nameVisible = xmlDoc.CreateElement("nameVisible");
                        ele_nameVisible.SetAttribute("value", "http://www.omg.org/spec/XMI/20131001", cast_item.nameVisible.ToString());
                        ele_mdElement.AppendChild(ele_nameVisible);
                    }
                    else if (item is MDTextElement cast_item)
                    {
                        XmlElement ele_text = xmlDoc.CreateElement("text");
                        ele_text.InnerText = cast_item.text;
                        ele_mdElement.AppendChild(ele_text);
                    }

                    // Extra properties keep the dictionary's enumeration order and become child
                    // elements named by their key. symbolStyleID is never written.
                    foreach (var kvp in item.extProperties)
                    {
                        if (kvp.Key == "symbolStyleID")
                        {
                            continue;
                        }
                        else if (new AttributeConst().Attributes_XmiValue.Contains(kvp.Key))
                        {
                            XmlElement ele_kvp = xmlDoc.CreateElement(kvp.Key);
                            ele_kvp.SetAttribute("value", "http://www.omg.org/spec/XMI/20131001", kvp.Value);
                            ele_mdElement.AppendChild(ele_kvp);
                        }
                        else if (new AttributeConst().Attributes_Idref.Contains(kvp.Key))
                        {
                            XmlElement ele_kvp = xmlDoc.CreateElement(kvp.Key);
                            WriteIdrefAttribute(ele_kvp, kvp.Value);
                            ele_mdElement.AppendChild(ele_kvp);
                        }
                        else
                        {
                            XmlElement ele_kvp = xmlDoc.CreateElement(kvp.Key);
                            ele_kvp.InnerText = kvp.Value;
                            ele_mdElement.AppendChild(ele_kvp);
                        }
                    }
                    // Nested lists are written after the item's own properties and in this fixed
                    // order. Each list that is absent or empty adds no element, and each recursion
                    // goes one level deeper in the view tree.
                    w(item.mdOwnedViews?.mdElement, ele_mdElement);
                    w(item.operands?.mdElement, ele_mdElement, "operands");
                    w(item.regions?.mdElement, ele_mdElement, "regions");
                    w(item.clauseCompartment?.mdElement, ele_mdElement, "clauseCompartment");
                    w(item.testBodyCompartment?.mdElement, ele_mdElement, "testBodyCompartment");
                    w(item.setupTestBodyCompartment?.mdElement, ele_mdElement, "setupTestBodyCompartment");
                    w(item.properties?.mdElement, ele_mdElement, "properties");
                    w(item.parts?.mdElement, ele_mdElement, "parts");
                }
            }
        }
    }
}
