/*
 * Converts UML model objects to and from XMI: the Write…Attribute methods fill an XmlElement of
 * the shared xmlDoc from one object, and GetStructure and GetStructureByxmiString read an XMI
 * document into an XmiDataView. Each writer emits xmi:type only for an exact type match, then
 * calls its base-class writer with writeTypeFlag false, so one element collects the fields of the
 * whole inheritance chain. Parsing resets the shared state (Dic, refObjects, document, the node
 * dictionaries), fills the node dictionary, and then walks the root's children in GetRootNodes.
 * That walk builds the object tree through CreateNodeInstance and CreateChildNode and then calls
 * SetRefObject. Attached-file data is merged into the stereotype nodes last. The Get/Try helpers
 * turn member lambdas into XML attribute names and read the OutputRemark flags.
 */
using System.IO;
using System.Xml;
using System.Reflection;
using GARVELIO.MelveRel.UMLSyntax;
using GARVELIO.MelveRel.UMLSyntax.BaseObject;
using GARVELIO.MelveRel.UMLSyntax.Packages;
using GARVELIO.MelveRel.UMLSyntax.Actions;
using GARVELIO.MelveRel.UMLSyntax.Activities;
using GARVELIO.MelveRel.UMLSyntax.Additional;
using GARVELIO.MelveRel.UMLSyntax.Classification;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;
using GARVELIO.MelveRel.UMLSyntax.Interactions;
using GARVELIO.MelveRel.UMLSyntax.Deployments;
using GARVELIO.MelveRel.UMLSyntax.StateMachines;
using GARVELIO.MelveRel.UMLSyntax.UseCases;
using System.Linq;
using System.IO.Compression;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Newtonsoft.Json;
using System.Diagnostics;

namespace GARVELIO.MelveRel.UMLParser
{
    public partial class ParseService
    {
        #region WriteModelToXmi
        /// <summary>
        /// 将部分公共属性写入XmlElement节点的方法
        /// 该方法通常给写入方法使用
        /// </summary>
        /// <param name="xmlEle"></param>
        /// <param name="obj"></param>
        /// <param name="writeTypeFlag"></param>
        private void WriteOccurrenceSpecificationAttribute(XmlElement xmlEle, OccurrenceSpecification obj, bool writeTypeFlag = true)
        {
            // The exact-type test stops a subclass object from getting this class's xmi:type; the
            // subclass writer emits its own type and passes false here. The same pattern holds in
            // every writer below.
            if (writeTypeFlag)
            {
                if (obj.GetType() == typeof(UMLSyntax.Interactions.OccurrenceSpecification))
                {
                    WriteXmiTypeAttribute(xmlEle, obj, false);
                }
            }
            WriteInteractionFragmentAttribute(xmlEle, obj);
            // toBefore is a single reference, so it becomes an attribute whose value comes from
            // GetTempAttributeValue. The list entries below become child elements instead.
            if (obj.toBefore != null)
            {
                XmlAttribute attr = xmlDoc.CreateAttribute(GetPropertyName<OccurrenceSpecification>(a => a.toBefore));
                attr.Value = GetTempAttributeValue(obj.toBefore);
                xmlEle.Attributes.Append(attr);
            }
            // covered and toAfter must be non-null, because foreach on null throws; an empty list
            // writes no child elements. Each covered entry becomes a "covered" element carrying
            // only an idref, while toAfter entries are handed to ReflexWriteChildAttribute.
            foreach (var item in obj.covered)
            {
                XmlElement node = xmlDoc.CreateElement("covered");
                WriteIdrefAttribute(node, GetTempAttributeValue(item));
                xmlEle.AppendChild(node);
            }
            foreach (var item in obj.toAfter)
            {
                XmlElement node = xmlDoc.CreateElement("toAfter");
                ReflexWriteChildAttribute(node, item);
                xmlEle.AppendChild(node);
            }
        }
        private void WritePartDecompositionAttribute(XmlElement xmlEle, PartDecomposition obj, bool writeTypeFlag = true)
        {
            if (writeTypeFlag)
            {
                if (obj.GetType() == typeof(UMLSyntax.Interactions.PartDecomposition))
                {
                    WriteXmiTypeAttribute(xmlEle, obj, false);
                }
            }
            // PartDecomposition adds no fields of its own, so the InteractionUse writer produces
            // the whole element; false keeps it from writing a second xmi:type.
            WriteInteractionUseAttribute(xmlEle, obj, false);
        }
        private void WriteStateInvariantAttribute(XmlElement xmlEle, StateInvariant obj, bool writeTypeFlag = true)
        {
            if (writeTypeFlag)
            {
                if (obj.GetType() == typeof(UMLSyntax.Interactions.StateInvariant))
                {
                    WriteXmiTypeAttribute(xmlEle, obj, false);
                }
            }
            WriteInteractionFragmentAttribute(xmlEle, obj);
            // The invariant is written as a nested element with the same name as the member, not
            // as a reference attribute.
            if (obj.invariant != null)
            {
                XmlElement node = xmlDoc.CreateElement(GetPropertyName<StateInvariant>(a => a.invariant));
                ReflexWriteChildAttribute(node, obj.invariant);
                xmlEle.AppendChild(node);
            }
            foreach (var item in obj.covered)
            {
                XmlElement node = xmlDoc.CreateElement("covered");
                WriteIdrefAttribute(node, GetTempAttributeValue(item));
                xmlEle.AppendChild(node);
            }
        }
        private void WriteExtensionAttribute(XmlElement xmlEle, Extension obj, bool writeTypeFlag = true)
        {
            if (writeTypeFlag)
            {
                if (obj.GetType() == typeof(UMLSyntax.Packages.Extension))
                {
                    WriteXmiTypeAttribute(xmlEle, obj, false);
                }
            }
            WriteAssociationAttribute(xmlEle, obj, false);

            // isRequired is written only when true, as "True" from bool.ToString(); a false value
            // leaves no attribute, so false is the value assumed when reading.
            if (obj.isRequired)
            {
                XmlAttribute attr = xmlDoc.CreateAttribute(GetPropertyName<Extension>(a => a.isRequired));
                attr.Value = obj.isRequired.ToString();
                xmlEle.Attributes.Append(attr);
            }
            if (obj.ownedEnd != null)
            {
                XmlElement node = xmlDoc.CreateElement(GetPropertyName<Extension>(a => a.ownedEnd));
                ReflexWriteChildAttribute(node, obj.ownedEnd);
                xmlEle.AppendChild(node);
            }
            
        }
        private void WriteExtensionEndAttribute(XmlElement xmlEle, ExtensionEnd obj, bool writeTypeFlag = true)
        {
            if (writeTypeFlag)
            {
                if (obj.GetType() == typeof(UMLSyntax.Packages.ExtensionEnd))
                {
                    WriteXmiTypeAttribute(xmlEle, obj, false);
                }
            }
            WritePropertyAttribute(xmlEle, obj, false);
            // The trailing false is passed on to WriteRefAttOrChildNode along with the "type"
            // name; nothing is written when type is null.
            if (obj.type != null)
            {
                WriteRefAttOrChildNode(obj.type, xmlEle, "type",false);
            }
        }
        private void WriteImageAttribute(XmlElement xmlEle, Image obj, bool writeTypeFlag = true)
        {
            if (writeTypeFlag)
            {
                if (obj.GetType() == typeof(UMLSyntax.Packages.Image))
                {
                    WriteXmiTypeAttribute(xmlEle, obj, false);
                }
            }
            WriteElementAttribute(xmlEle, obj);
            // Both format and location are skipped when null or empty, so an empty string and a
            // missing value give the same output.
            if (!string.IsNullOrEmpty(obj.format))
            {
                XmlAttribute attr = xmlDoc.CreateAttribute(GetPropertyName<Image>(a => a.format));
                attr.Value = obj.format.ToString();
                xmlEle.Attributes.Append(attr);
            }
            if (!string.IsNullOrEmpty(obj.location))
            {
                XmlAttribute attr = xmlDoc.CreateAttribute(GetPropertyName<Image>(a => a.location));
                attr.Value = obj.location.ToString();
                xmlEle.Attributes.Append(attr);
            }
            foreach (var item in obj.content)
            {
                XmlElement node = xmlDoc.CreateElement("content");
                ReflexWriteChildAttribute(node, item);
                xmlEle.AppendChild(node);
            }
        }
        #endregion
        private Model GetModel(XmlNode node)
        {
            // CreateNodeInstance gets a null parent here because the model is the top of the tree;
            // a node that does not yield a Model makes this method return null and register
            // nothing.
            Model owner = CreateNodeInstance(node, null) as Model;
            if (owner != null)
            {
                CreateChildNode(owner, node);
                // Registration happens after the whole subtree is built and overwrites any earlier
                // Dic entry with the same xmi id.
                Dic[owner.getXmiId()] = owner;
            }
            return owner;
        }

        private void CreateChildNode(UMLObject model, XmlNode node)
        {
            // The delegate is declared as null first so that the lambda can call itself
            // recursively.
            Action<XmlNode, object> GetChild = null;
            GetChild = (pNode, pModel) =>
            {
                foreach (XmlNode m in pNode.ChildNodes)
                {
                    // Each created object becomes the parent for its own children. A child for
                    // which CreateNodeInstance returns null is not descended into, so that child's
                    // whole subtree is skipped.
                    object subMode = CreateNodeInstance(m, pModel);
                    if (subMode != null)
                    {
                        GetChild(m, subMode);
                    }
                }
            };
            GetChild(node, model);
        }
        private void WriteModelAttribute(XmlElement xmlEle, Model obj, bool writeTypeFlag = true)
        {
            if (writeTypeFlag)
            {
                if (obj.GetType() == typeof(UMLSyntax.Packages.Model))
                {
                    WriteXmiTypeAttribute(xmlEle, obj, false);
                }
            }

            WritePackageAttribute(xmlEle, obj, false);
            // The template data is added only for a plain Model writing its own type; a subclass
            // that calls this writer with false never gets it.
            if (writeTypeFlag && obj.GetType() == typeof(UMLSyntax.Packages.Model))
            {
                bool isRhapsody = currentCategory == XMICategory.Rhapsody;
                if (isRhapsody)
                {
                    string modeId = obj.getXmiId();
                    // This runs after WritePackageAttribute has appended packagedElement,
                    // profileApplication and the other children, so it sees all of them.
                    SetRhapsodyTemplateDataAttribute(xmlEle, modeId);
                }
            }
            // viewpoint is appended after all package attributes and children, so it comes last
            // among the attributes this method adds.
            if (!string.IsNullOrEmpty(obj.viewpoint))
            {
                XmlAttribute attr = xmlDoc.CreateAttribute(GetPropertyName<Model>(a => a.viewpoint));
                attr.Value = obj.viewpoint;
                xmlEle.Attributes.Append(attr);
            }
        }

        private void SetRhapsodyTemplateDataAttribute(XmlElement xmlEle, string modeId)
        {
            // With an empty model id nothing is stamped. Only direct children of the model element
            // are checked, not deeper descendants.
            if (!string.IsNullOrEmpty(modeId))
            {
                XmlNodeList nodes = xmlEle.ChildNodes;
                foreach (XmlNode node in nodes)
                {
                    if (node.Attributes?.Count > 0)
                    {
                        // The attribute is looked up by its qualified name "xmi:type", so a child
                        // without that exact attribute is ignored.
                        XmlAttribute attrType = node.Attributes["xmi:type"];
                        if (attrType != null)
                        {
                            if (!string.IsNullOrEmpty(attrType.Value))
                            {
                                // uml:ElementImport
                                if (attrType.Value.Contains("uml:ElementImport"))
                                {
                                    // Example: a child with xmi:type "uml:ElementImport" under
                                    // model id "M1" gets importingNamespace="M1". Contains is
                                    // used, so any type text that includes this string also
                                    // matches. XmlAttributeCollection.Append replaces an existing
                                    // attribute with the same name rather than adding a second
                                    // one.
                                    XmlAttribute attrExtension = xmlDoc.CreateAttribute("importingNamespace");
                                    attrExtension.Value = modeId;
                                    node.Attributes.Append(attrExtension);
                                }
                                else if (attrType.Value.Contains("uml:ProfileApplication"))
                                {
                                    // In the same way, a "uml:ProfileApplication" child under
                                    // model "M1" gets applyingPackage="M1".
                                    XmlAttribute attrExtension = xmlDoc.CreateAttribute("applyingPackage");
                                    attrExtension.Value = modeId;
                                    node.Attributes.Append(attrExtension);
                                }
                            }
                        }

                    }
                }
            }
        }

        private void WritePackageAttribute(XmlElement xmlEle, Package obj, bool writeTypeFlag = true)
        {
            if (writeTypeFlag)
            {
                if (obj.GetType() == typeof(UMLSyntax.Packages.Package))
                {
                    WriteXmiTypeAttribute(xmlEle, obj, false);
                }
            }
            WriteNamespaceAttribute(xmlEle, obj);
            // URI is written only when non-empty; namespace content comes first, so the URI
            // attribute follows whatever WriteNamespaceAttribute added.
            if (!string.IsNullOrEmpty(obj.URI))
            {
                XmlAttribute attr = xmlDoc.CreateAttribute(GetPropertyName<Package>(a => a.URI));
                attr.Value = obj.URI;
                xmlEle.Attributes.Append(attr);
            }
            if (obj.nestingPackage != null)
            {
                // NeedOutput returns false only when the member carries an OutputRemark whose
                // IsOutput is false, or when reading the attribute throws; otherwise the owning
                // package id is written.
                if (NeedOutput<Package>(a => a.nestingPackage))
                {
                    XmlAttribute attr = xmlDoc.CreateAttribute(GetPropertyName<Package>(a => a.nestingPackage));
                    attr.Value = GetTempAttributeValue(obj.nestingPackage);
                    xmlEle.Attributes.Append(attr);
                }
            }
            // The OutputRemark check applies to the whole collection, so either every owned
            // stereotype is written or none are.
            if (NeedOutput<Package>(a => a.ownedStereotype))
            {
                foreach (var item in obj.ownedStereotype)
                {
                    XmlElement node = xmlDoc.CreateElement("ownedStereotype");
                    ReflexWriteChildAttribute(node, item);
                    xmlEle.AppendChild(node);
                }

            }
            // These three loops always run, in this order, so packageMerge elements precede
            // packagedElement, which precede profileApplication in the output.
            // SetRhapsodyTemplateDataAttribute relies on all of them being present when it runs.
            foreach (var item in obj.packageMerge)
            {
                XmlElement node = xmlDoc.CreateElement("packageMerge");
                ReflexWriteChildAttribute(node, item);
                xmlEle.AppendChild(node);
            }
            foreach (var item in obj.packagedElement)
            {
                XmlElement node = xmlDoc.CreateElement("packagedElement");
                ReflexWriteChildAttribute(node, item);
                xmlEle.AppendChild(node);
            }
            foreach (var item in obj.profileApplication)
            {
                XmlElement node = xmlDoc.CreateElement("profileApplication");
                ReflexWriteChildAttribute(node, item);
                xmlEle.AppendChild(node);
            }
        }

        private void WritePackageMergeAttribute(XmlElement xmlEle, PackageMerge obj, bool writeTypeFlag = true)
        {
            if (writeTypeFlag)
            {
                if (obj.GetType() == typeof(UMLSyntax.Packages.PackageMerge))
                {
                    WriteXmiTypeAttribute(xmlEle, obj, false);
                }
            }
            WriteDirectedRelationshipAttribute(xmlEle, obj);
            if (obj.mergedPackage != null)
            {
                XmlAttribute attr = xmlDoc.CreateAttribute(GetPropertyName<PackageMerge>(a => a.mergedPackage));
                attr.Value = GetTempAttributeValue(obj.mergedPackage);
                xmlEle.Attributes.Append(attr);
            }
        }
        private void WriteProfileAttribute(XmlElement xmlEle, Profile obj, bool writeTypeFlag = true)
        {
            if (writeTypeFlag)
            {
                if (obj.GetType() == typeof(UMLSyntax.Packages.Profile))
                {
                    WriteXmiTypeAttribute(xmlEle, obj, false);
                }
            }
            WritePackageAttribute(xmlEle, obj, false);

            // Both metaclass and metamodel references are written as idref child elements after
            // all package content, and the lists must be non-null.
            foreach (var item in obj.metaclassReference)
            {
                XmlElement node = xmlDoc.CreateElement("metaclassReference");
                WriteIdrefAttribute(node, GetTempAttributeValue(item));
                xmlEle.AppendChild(node);
            }
            foreach (var item in obj.metamodelReference)
            {
                XmlElement node = xmlDoc.CreateElement("metamodelReference");
                WriteIdrefAttribute(node, GetTempAttributeValue(item));
                xmlEle.AppendChild(node);
            }
        }
        private void WriteProfileApplicationAttribute(XmlElement xmlEle, ProfileApplication obj, bool writeTypeFlag = true)
        {
            if (writeTypeFlag)
            {
                if (obj.GetType() == typeof(UMLSyntax.Packages.ProfileApplication))
                {
                    WriteXmiTypeAttribute(xmlEle, obj, false);
                }
            }
            WriteDirectedRelationshipAttribute(xmlEle, obj);
            if (obj.appliedProfile != null)
            {
                // The profile's id is resolved against the current work twice: once for its
                // qualified name and once for its data item.
                string originalID = obj.appliedProfile.getXmiId();
                //得到uuid的定义类型
                string sysmlID = global::MelveRel.AppFrame.Core.Extends.DataExtends.QualifiedName(SingleApp.Instance().CurrentWork, originalID);
                DataItem dataItem;
                // When no data item is found for the id, neither the SysML element nor the plain
                // attribute is written, so the output has no appliedProfile at all.
                if (global::MelveRel.AppFrame.Core.Extends.DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, originalID, out dataItem))
                {
                    // Profiles whose qualified name starts with "SysML_Profile::" are written as
                    // an href to the external SysML profile plus an extension node, instead of a
                    // reference to a local id.
                    if (sysmlID.StartsWith("SysML_Profile::"))
                    {
                        XmlElement appliedProfile = xmlDoc.CreateElement("appliedProfile"); 
                        xmlEle.AppendChild(appliedProfile);
                        appliedProfile.SetAttribute("href", "http://www.omg.org/spec/SysML/20181001/SysML.xmi#SysML");
                        
                        XmlElement extension =  WriteExtensionNode();
                        appliedProfile.AppendChild(extension);

                        // With isUML false, the helper writes referentPath "SysML" and
                        // referentType "Profile" with the fixed originalID; dataItem.Value goes
                        // into the referentType parameter, which that branch does not use.
                        extension.AppendChild(WriteReferenceProfileNode(false, "SysML", "_11_5EAPbeta_be00301_1147434586638_637562_1900", dataItem.Value));
                    }
                    else
                    {
                        XmlAttribute attr = xmlDoc.CreateAttribute(GetPropertyName<ProfileApplication>(a => a.appliedProfile));
                        attr.Value = GetTempAttributeValue(obj.appliedProfile);
                        xmlEle.Attributes.Append(attr);
                    }
                }
            }
            // isStrict follows the same rule as isRequired: it is written as "True" only when set.
            if (obj.isStrict)
            {
                XmlAttribute attr = xmlDoc.CreateAttribute(GetPropertyName<ProfileApplication>(a => a.isStrict));
                attr.Value = obj.isStrict.ToString();
                xmlEle.Attributes.Append(attr);
            }
        }
        /// <summary>
        /// Builds a detached referenceExtension element that the caller must append. originalID is
        /// always written; referentPath and referentType depend on isUML.
        /// </summary>
        private XmlElement WriteReferenceProfileNode(bool isUML, string typeValue, string originalID, string referentType = "")
        {
            XmlElement referenceExtension = xmlDoc.CreateElement("referenceExtension");
            if (isUML)
            {
                // In the isUML branch referentPath is "UML Standard Profile" whatever referentType
                // is, and referentType is copied from the argument. It is empty when the default
                // is used.
                if (referentType == "PrimitiveType")
                {
                    WriteAttribute(referenceExtension, "referentPath", "UML Standard Profile");
                }
                else
                {
                    WriteAttribute(referenceExtension, "referentPath", "UML Standard Profile");
                }
                WriteAttribute(referenceExtension, "referentType", referentType);
            }
            else
            {
                // Example: (false, "SysML", id) gives referentPath="SysML",
                // referentType="Profile", originalID=id.
                WriteAttribute(referenceExtension, "referentPath", typeValue);
                WriteAttribute(referenceExtension, "referentType", "Profile");
            }

            WriteAttribute(referenceExtension, "originalID", originalID);
            return referenceExtension;
        }
        private void WriteStereotypeAttribute(XmlElement xmlEle, Stereotype obj, bool writeTypeFlag = true)
        {
            if (writeTypeFlag)
            {
                if (obj.GetType() == typeof(UMLSyntax.Packages.Stereotype))
                {
                    WriteXmiTypeAttribute(xmlEle, obj, false);
                }
            }
            WriteClass_Attribute(xmlEle, obj, false);
            if (obj.icon != null)
            {
                // The icon is written as a reference attribute after all Class content has been
                // added.
                XmlAttribute attr = xmlDoc.CreateAttribute(GetPropertyName<Stereotype>(a => a.icon));
                attr.Value = GetTempAttributeValue(obj.icon);
                xmlEle.Attributes.Append(attr);
            }
        }
        /// <summary>
        /// Xmi解析处理入口
        /// </summary>
        /// <param name="path"></param>
        /// <param name="category"></param>
        /// <param name="fileType"></param>
        /// <returns></returns>
        public XmiDataView GetStructure(string path, XMICategory category, XMIFileType fileType)
        {
            // Every call starts with a fresh result and file list, so results from an earlier
            // parse do not carry over.
            parsedFiles = new List<string>();
            xmiData = new XmiDataView();
            // Only the Qualera category sets the product fields; other categories keep whatever
            // values these fields already hold.
            if (category == XMICategory.Qualera)
            {
                _productName = "Qualera UML";
                _productVersion = "";
                _ProductProfile = "Qualera_Profile";
            }
            try
            {
                string currPath = string.Empty;
                this.currentFileType = fileType;//Xmi解析类型赋值
                switch (fileType)//根据解析类型获取包含.model或者.mdxml文件的路径
                {
                    case XMIFileType.Mdzip:
                        // For Mdzip, path is a directory. The first file ending in ".model" is
                        // preferred, then the first ending in ".mdxml".
                        files = Directory.GetFiles(path);
                        if (files?.Length > 0)
                        {
                            string modelPath = files.ToList().Find(o => Path.GetFileName(o).EndsWith(".model"));

                            if (string.IsNullOrEmpty(modelPath))
                            {
                                // First throws when no ".mdxml" file exists either; the outer
                                // catch then prints the message and the empty xmiData is returned.
                                modelPath = files.First(o => Path.GetFileName(o).EndsWith(".mdxml"));
                            }
                            currPath = modelPath;
                        }
                        break;

                    case XMIFileType.XmiFile:
                        currPath = path;
                        break;
                }
                // The lookup tables are rebuilt before loading so that ids from a previous
                // document cannot resolve against this one.
                Dic = new Dictionary<string, object>();
                XmiNodeDic = new Dictionary<string, XmlNode>();
                XmiAttachedFileDic?.Clear();
                refObjects = new List<RefProperty>();
                document = new XmlDocument();

                if (!string.IsNullOrEmpty(currPath))//若文件路径不为空
                {
                    // An empty currPath, for example an empty Mdzip directory, skips loading and
                    // returns the empty view.
                    document.Load(new FileInfo(currPath).OpenRead());//加载Xml文档
                    XmlElement root = document.DocumentElement;
                    if (root.Name == "xmi:XMI")//若Xml文档的第一个节点（根节点）的名字为XMI
                    {
                        // The flag must be false before GetRootNodes, so that the first "uml:"
                        // child is read as the model rather than added under an existing one.
                        IsAnalysisOfRhapsody = false;
                        ReadMdzipFilesToNodeDic();
                        if (fileType == XMIFileType.XmiFile)
                        {
                            // Only the single-file case also reads the file itself into the node
                            // dictionary, after the Mdzip files have been read.
                            ReadXmiFileToNodeDic(currPath);
                        }
                        // The view gets the same dictionary instance, not a copy, so later changes
                        // to XmiNodeDic show through it.
                        xmiData.RefProfileDataDic = XmiNodeDic;

                        GetRootNodes(xmiData, root);
                        // Attached files are merged only after GetRootNodes has collected the
                        // stereotype nodes they refer to.
                        if (XmiAttachedFileDic?.Count > 0)
                        {
                            UpdateAttachedFileData();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is only written to the console, so callers get a view that may be
                // empty or partly filled, never an exception.
                Console.WriteLine("GetStructure异常：" + ex.Message);
            }
            return xmiData;
        }
        /// <summary>
        /// Xmi解析处理入口
        /// </summary>
        /// <param name="xmiString"></param>
        /// <param name="category"></param>
        /// <param name="fileType"></param>
        /// <returns></returns>
        public XmiDataView GetStructureByxmiString(string xmiString, XMICategory category, XMIFileType fileType)
        {
            parsedFiles = new List<string>();
            xmiData = new XmiDataView();
            try
            {
                currentFileType = fileType;//Xmi解析类型赋值
                Dic = new Dictionary<string, object>();
                // Unlike GetStructure, this keeps the existing node dictionary and clears it, and
                // does nothing if it is null.
                XmiNodeDic?.Clear();
                XmiAttachedFileDic?.Clear();
                refObjects = new List<RefProperty>();
                document = new XmlDocument();

                if (!string.IsNullOrEmpty(xmiString))//若Xmi字符串不为空
                {
                    document.LoadXml(xmiString);
                    XmlElement root = document.DocumentElement;
                    // Returning here leaves the view empty. A string that is not well-formed XML
                    // makes LoadXml throw, which ends up in the catch below.
                    if (root == null) return xmiData;
                    if (root.Name == "xmi:XMI")//若Xml文档的第一个节点（根节点）的名字为XMI
                    {
                        IsAnalysisOfRhapsody = false;
                        // Only the Mdzip node files are read here, because there is no file path
                        // to read the document itself from.
                        ReadMdzipFilesToNodeDic();

                        GetRootNodes(xmiData, root);

                        if (XmiAttachedFileDic?.Count > 0)
                        {
                            UpdateAttachedFileData();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("GetStructure异常：" + ex.Message);
            }
            return xmiData;
        }

        private void UpdateAttachedFileData()
        {
            // The early return happens only when the list exists and is empty; a non-empty list
            // goes on to the loop.
            if (xmiData?.AdditionalStereotypeNodes?.Count==0) return;
            foreach (KeyValuePair<string, string> fileDic in XmiAttachedFileDic)
            {
                // Find returns the first node whose base_Id equals the file key, so only that node
                // gets the value. Example: the entry ("a1", "x.txt") sets
                // PropertyDic["AttachedFile"] = "x.txt" on the first node with base_Id "a1",
                // replacing any earlier value.
                AdditionalStereotypeNode attachedNode = xmiData?.AdditionalStereotypeNodes.Find(o => o.base_Id == fileDic.Key);
                if (attachedNode != null)
                {
                    attachedNode.PropertyDic["AttachedFile"] = fileDic.Value;
                }
            }
        }

        private void GetRootNodes(XmiDataView root, XmlNode node)
        {
            try
            {
                int i = 0;
                foreach (XmlNode m in node.ChildNodes)
                {
                    i++;
                    // Any child whose name starts with "uml:" is model content. The first one
                    // becomes the model through GetModel; after that the flag is true.
                    if (m.Name.ToLower() == "uml:model" || m.Name.StartsWith("uml:"))
                    {
                        if (IsAnalysisOfRhapsody)
                        {
                            if (m.Name.ToLower() == "uml:model")
                            {
                                // A later uml:Model adds its children to the model that already
                                // exists, instead of creating a second model object.
                                CreateChildNode(root.ModelView, m);
                            }
                            else
                            {//将导入模型的根节点下的内容添加到UML模型的根节点下,因为两个根节点下的元素应在统一节点管理下，而非在模型节点之外
                                object subMode = CreateNodeInstance(m, root.ModelView);
                                if (subMode != null)
                                {
                                    CreateChildNode(subMode as UMLObject, m);
                                }
                            }

                            // Skipping the rest of the loop body here also skips the memory check
                            // below for these children.
                            continue;
                        }
                        root.ModelView = GetModel(m);
                        IsAnalysisOfRhapsody = true;
                    }
                    else if (m.Name == "xmi:Extension")
                    {
                        // Top-level xmi:Extension nodes are skipped entirely.
                        continue;
                    }
                    else//这里主要处理XMI文件中Xmi:Extension扩展节点下的附加信息，如：Ascet、外部文件导入等
                    {
                        AdditionalStereotypeNode attached = GetAdditionalStereotypeNode(m);
                        // Nodes that produce an empty nodeType are dropped, so only recognized
                        // extension data reaches the view.
                        if (!string.IsNullOrEmpty(attached.nodeType))
                        {
                            root.AdditionalStereotypeNodes.Add(attached);
                        }
                    }

                    // After every million root children, the process forces a garbage collection
                    // and, on Windows, calls SetProcessWorkingSetSize with -1 for both sizes,
                    // which asks the OS to trim the working set; the counter then restarts.
                    if (i > 1000000)
                    {

                        System.GC.Collect();
                        System.GC.WaitForPendingFinalizers();
                        if (Environment.OSVersion.Platform == PlatformID.Win32NT) 
                            SetProcessWorkingSetSize(System.Diagnostics.Process.GetCurrentProcess().Handle, -1, -1);
                        i = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("GetRootNodes异常：" + ex.Message);
                Console.WriteLine("GetRootNodes异常：" + ex.StackTrace);
            }
            finally
            {

                // Being in finally, SetRefObject runs even when the loop throws partway through,
                // using whatever was collected up to that point.
                SetRefObject();
            }
        }

        #region ParseCommon
        /// <summary>
        /// 获取模型属性对应的名字
        /// </summary>
        public string GetPropertyName<T>(Expression<Func<T, object>> expr)
        {
            string canshu = "";
            // A UnaryExpression body appears when a value-type member such as a bool is boxed to
            // object; its operand holds the member.
            if (expr.Body is UnaryExpression)
            {
                canshu = (((expr.Body as UnaryExpression).Operand) as MemberExpression).Member.Name;
            }
            else if (expr.Body is MemberExpression)
            {
                canshu = (expr.Body as MemberExpression).Member.Name;
            }
            else if (expr.Body is ParameterExpression)
            {
                // A lambda that returns its own parameter yields the type name instead of a member
                // name.
                canshu = (expr.Body as ParameterExpression).Type.Name;
            }
            // All trailing underscores are removed, so a member named "type_" maps to the XML name
            // "type". An unrecognized expression shape gives an empty string.
            return canshu.TrimEnd('_');
        }

        /// <summary>
        /// 属性上是否有不输出标记
        /// </summary>
        /// <param name="expr"></param>
        /// <returns></returns>
        public bool NeedOutput<T>(Expression<Func<T, object>> expr)
        {
            try
            {
                if (expr.Body is UnaryExpression)
                {
                    // Only the first OutputRemark directly on the member is consulted, with
                    // inherited attributes excluded. A member without the attribute counts as
                    // output.
                    object[] attrs = ((expr.Body as UnaryExpression).Operand as MemberExpression).Member.GetCustomAttributes(typeof(OutputRemark), false);
                    if (attrs.Count() > 0)
                    {
                        OutputRemark remark = attrs[0] as OutputRemark;
                        if (remark != null)
                        {
                            if (!remark.IsOutput) return false;
                        }
                    }
                }
                else if (expr.Body is MemberExpression)
                {
                    object[] attrs = (expr.Body as MemberExpression).Member.GetCustomAttributes(typeof(OutputRemark), false);
                    if (attrs.Count() > 0)
                    {
                        OutputRemark remark = attrs[0] as OutputRemark;
                        if (remark != null)
                        {
                            if (!remark.IsOutput) return false;
                        }
                    }
                }
                else if (expr.Body is ParameterExpression)
                {
                    object[] attrs = (expr.Body as ParameterExpression).Type.GetCustomAttributes(typeof(OutputRemark), false);
                    if (attrs.Count() > 0)
                    {
                        OutputRemark remark = attrs[0] as OutputRemark;
                        if (remark != null)
                        {
                            if (!remark.IsOutput) return false;
                        }
                    }
                }
                return true;
            }
            catch
            {
                // Any exception, such as an operand that is not a member access, is treated as "do
                // not output".
                return false;
            }
        }

        /// <summary>
        /// 取UMLObject上的属性值
        /// </summary>
        /// <param name="expr">解析的表达式</param>
        /// <param name="node">通过该节点属性名关联程序内的属性名</param>
        /// <param name="value">属性值</param>
        /// <returns>属性是否存在</returns>
        public bool TryGetPropertyValue<T>(Expression<Func<T, object>> expr, XmlNode node, out string value)
        {
            value = string.Empty;
            string propertyName = GetPropertyName<T>(expr);
            // An empty name, for example from an unsupported expression, returns false with value
            // left as an empty string.
            if (string.IsNullOrEmpty(propertyName)) return false;
            // The member name is used directly as the attribute name, so this reads only
            // unprefixed attributes, not ones such as "xmi:id".
            XmlAttribute attr = node.Attributes[propertyName];
            if (attr != null)
            {
                value = attr.Value;
                return true;
            }
            return false;
        }

        /// <summary>
        /// 依附属性名取UMLObject上的属性值
        /// </summary>
        /// <param name="attributeName">节点上的属性名</param>
        /// <param name="node">通过该节点属性名关联程序内的属性名</param>
        /// <param name="value">属性值</param>
        /// <returns>属性是否存在</returns>
        public bool TryGetPropertyValue(string attributeName, XmlNode node, out string value)
        {
            value = string.Empty;
            // The null-conditional makes a node without an attribute collection, such as a text
            // node, return false instead of throwing.
            XmlAttribute attr = node.Attributes?[attributeName];
            if (attr != null)
            {
                value = attr.Value;
                return true;
            }
            return false;
        }
        #endregion
    }
}
