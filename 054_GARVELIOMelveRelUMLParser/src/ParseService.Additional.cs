/*
 * Converts stereotype applications and UnlimitedNatural values between model objects and XMI. When
 * reading a stereotype node, the element name is split into prefix and type. Attributes are sorted
 * into the id, the base element reference and a generic property dictionary, and child elements
 * become lists of text values or stereotype ids. The writer emits the same pieces back as
 * attributes and child elements, resolving GUID child values through the current work of SingleApp
 * into href references to the standard profile documents. Failures while writing a single property
 * or child are caught and printed, so later entries are still written. A failure while reading is
 * caught once by an outer handler, which prints it and ends the reading.
 */
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Interface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using GARVELIO.MelveRel.UMLSyntax.Additional;
using GARVELIO.MelveRel.UMLSyntax.BaseObject;

namespace GARVELIO.MelveRel.UMLParser
{
    public partial class ParseService
    {
        private void WriteAdditionalStereotypeNodeAttribute(XmlElement xmlEle, AdditionalStereotypeNode obj, bool isExportRhapsody = false)
        {
            //部分属性赋值
            //profile
            if (!string.IsNullOrEmpty(obj.ProfileName))
            {
                XmlAttribute attrid = xmlDoc.CreateAttribute("profile");
                attrid.Value = obj.ProfileName;
                xmlEle.Attributes.Append(attrid);
            }
            //id
            if (!string.IsNullOrEmpty(obj.id))
            {
                // With the export flag set, the attribute is created by its qualified name
                // "xmi:id" alone. Otherwise it is bound explicitly to the XMI namespace URI, the
                // same way the UMLObject writer does it.
                if (isExportRhapsody)
                {
                    XmlAttribute attrid = xmlDoc.CreateAttribute("xmi:id");
                    attrid.Value = obj.id;
                    xmlEle.Attributes.Append(attrid);
                }
                else
                {
                    XmlAttribute attrid = xmlDoc.CreateAttribute("xmi", "id", "http://www.omg.org/spec/XMI/20131001");
                    attrid.Value = obj.id;
                    xmlEle.Attributes.Append(attrid);
                }
            }
            if (!string.IsNullOrEmpty(obj.base_Id))
            {
                // The attribute name is rebuilt from the base type. For example, base_Type "Class"
                // gives an attribute named base_Class holding base_Id, which the reader splits
                // back at the first underscore.
                XmlAttribute attrhref = xmlDoc.CreateAttribute("base_" + obj.base_Type);
                attrhref.Value = obj.base_Id;
                xmlEle.Attributes.Append(attrhref);
            }

            //其他属性
            if (obj.PropertyDic != null)
            {
                foreach (KeyValuePair<string, string> kv in obj.PropertyDic)
                {
                    try
                    {
                        // Each dictionary entry becomes one attribute. If creating or appending it
                        // throws, the exception is printed and only that entry is lost.
                        XmlAttribute eleChild = xmlDoc.CreateAttribute(kv.Key);
                        eleChild.Value = kv.Value;
                        xmlEle.Attributes.Append(eleChild);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex);
                    }
                }
            }
            //其他节点
            if (obj.ChildrenDic != null)
            {
                foreach (KeyValuePair<string, List<string>> kv in obj.ChildrenDic)
                {
                    foreach (string item in kv.Value)
                    {
                        // Every string in a list becomes its own element named by the key, so a
                        // key with two values yields two sibling elements.
                        XmlElement eleChild = xmlDoc.CreateElement(kv.Key);
                        try
                        {
                            // A value that parses as a GUID is treated as a model element id and
                            // turned into an href; any other value is written as plain text.
                            if (Guid.TryParse(item, out _))
                            {
                                string dataSchema = SingleApp.Instance().CurrentWork.QualifiedName(item);


                                if (!string.IsNullOrEmpty(dataSchema))
                                {
                                    if (SingleApp.Instance().CurrentWork.TryGetDataItem(item, out DataItem di))
                                    {
                                        // The prefix of the qualified name picks the profile
                                        // document. SysML profile elements get a fragment of
                                        // "SysML." followed by the data item's value, while UML
                                        // standard profile elements get a fragment of just the
                                        // value.
                                        if (dataSchema.StartsWith("SysML_Profile::"))
                                        {
                                            eleChild.SetAttribute("href", "http://www.omg.org/spec/SysML/20181001/SysML.xmi" + "#SysML." + di.Value);
                                        }
                                        else if (dataSchema.StartsWith("UML_Standard_Profile::"))
                                        {
                                            string type = string.Empty;

                                            if (SingleApp.Instance().CurrentWork.TryGetInherentMetaClassAndStereotype(di.SchemaId, out SchemaDataItem schema, out SchemaDataItem[] _) && schema != null)
                                            {
                                                type = schema.Name;
                                            }
                                            // The metaclass name of the item's schema chooses
                                            // between the primitive-types document and the main
                                            // UML document. If no schema is found, type stays
                                            // empty and the UML document is used.
                                            if (type == "PrimitiveType")
                                            {
                                                eleChild.SetAttribute("href", "http://www.omg.org/spec/UML/20131001/PrimitiveTypes.xmi" + "#" + di.Value);
                                            }
                                            else
                                            {
                                                eleChild.SetAttribute("href", "http://www.omg.org/spec/UML/20131001/UML.xmi" + "#" + di.Value);
                                            }

                                        }
                                    }
                                }
                            }
                            else
                            {
                                eleChild.InnerText = item;
                            }
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex);
                        }

                        // The element is appended after the try block, so it is kept even when
                        // resolution throws. A GUID with no qualified name, no data item or
                        // another profile prefix yields an element with neither href nor text.
                        xmlEle.AppendChild(eleChild);
                    }
                }
            }
        }

        private AdditionalStereotypeNode GetAdditionalStereotypeNode(XmlNode node)
        {
            AdditionalStereotypeNode model = new AdditionalStereotypeNode();
            SetAdditionalStereotypeNodeAttribute(model, node);
            return model;
        }

        private void SetAdditionalStereotypeNodeAttribute(AdditionalStereotypeNode model, XmlNode node)
        {
            try
            {
                // Only names with a colon are read as stereotype applications here. A name without
                // one leaves the model untouched, with PropertyDic and ChildrenDic unset.
                if (!node.Name.Contains(':'))
                    return;

                // The name is split at the first colon. For example, "sysml:Block" gives Prefix
                // "sysml" and nodeType "Block".
                model.nodeType = node.Name.Substring(node.Name.IndexOf(':') + 1);
                model.Prefix = node.Name.Substring(0, node.Name.IndexOf(':'));
                model.PropertyDic = [];

                //其他属性赋值
                foreach (XmlAttribute att in node.Attributes)
                {
                    if (att.Name == "xmi:id")//表示该类的id属性有自己专属的命令空间   
                    {
                        model.id = att.Value;
                    }
                    else if (
                        att.Name.StartsWith("base_"))
                    {
                        model.base_Id = att.Value;
                        // base_Type is the text after the first underscore, so base_Class gives
                        // Class. If several base_ attributes are present, the last one read
                        // overwrites the earlier ones.
                        model.base_Type = att.Name.Substring(att.Name.IndexOf('_') + 1);
                    }
                    else
                    {
                        // Every other attribute, including other prefixed ones, is kept under its
                        // full name so the writer can emit it unchanged.
                        model.PropertyDic[att.Name] = att.Value;
                    }
                }


                //其他节点赋值
                model.ChildrenDic = [];
                foreach (XmlElement item in node.ChildNodes)
                {
                    if (!model.ChildrenDic.ContainsKey(item.Name))
                    {
                        // The key is created before the child is examined. A child that adds no
                        // value still leaves an empty list under its name, and children with the
                        // same name share one list in document order.
                        model.ChildrenDic[item.Name] = [];
                    }

                    if (item.Attributes.Count == 0)//只有一个name
                    {
                        // A child without attributes contributes its text content.
                        model.ChildrenDic[item.Name].Add(item.InnerText);
                    }
                    else if (item.HasAttribute("href"))//节点是图中某个元素的引用时
                    {
                        if (item.GetAttribute("href").Contains("#"))
                        {
                            string href = item.GetAttribute("href");
                            // The value is the part after the last '#', then the part after the
                            // last '.'. For example, a fragment "SysML.Block" becomes "Block".
                            // Children with attributes but no href, or with an href lacking '#',
                            // add nothing.
                            string value = item.GetAttribute("href")[(item.GetAttribute("href").LastIndexOf("#") + 1)..];

                            if (value.Contains('.'))
                            {
                                value = value[(value.LastIndexOf('.') + 1)..];
                            }

                            if (href.Contains(".mdzip"))
                            {
                                // For .mdzip references, the fragment is an id looked up in
                                // XmiNodeDic. A hit replaces it with that node's name converted to
                                // a stereotype id, with "Service" converted against the UML30
                                // origin; a miss adds the raw fragment.
                                if (XmiNodeDic.TryGetValue(value, out XmlNode node1))
                                {
                                    value = node1.Attributes?["name"]?.Value;
                                    value = value == "Service" ? value?.ToStereotypeId(SchemaOrigin.UML30) : value?.ToStereotypeId();
                                }
                                model.ChildrenDic[item.Name].Add(value);
                            }
                            else
                            {
                                try
                                {
                                    // Other hrefs name the stereotype directly, so the value is
                                    // converted straight to a stereotype id using the same
                                    // "Service" rule. A failed conversion is printed and the child
                                    // is skipped.
                                    string stereotypeId = value == "Service" ? value?.ToStereotypeId(SchemaOrigin.UML30) : value?.ToStereotypeId();
                                    model.ChildrenDic[item.Name].Add(stereotypeId);
                                }
                                catch (Exception e)
                                {
                                    Console.WriteLine(e.Message);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        private void WriteUnlimitedNaturalAttribute(XmlElement xmlEle, UnlimitedNatural obj)
        {
            //属性赋值
            if (!string.IsNullOrEmpty(obj.naturalValue))
            {
                // naturalValue is a string, so a null or empty value writes no attribute.
                XmlAttribute attrnaturalValue = xmlDoc.CreateAttribute(GetPropertyName<UnlimitedNatural>(a => a.naturalValue));
                attrnaturalValue.Value = obj.naturalValue.ToString();
                xmlEle.Attributes.Append(attrnaturalValue);
            }
        }

        private UnlimitedNatural GetUnlimitedNatural(XmlNode node)
        {
            UnlimitedNatural model = new UnlimitedNatural();
            SetUnlimitedNaturalAttribute(model, node);
            return model;
        }

        private void SetUnlimitedNaturalAttribute(UnlimitedNatural model, XmlNode node)
        {
            // The attribute name comes from the same property expression the writer uses, so a
            // written value reads back unchanged; when it is absent, naturalValue keeps its
            // default.
            if (TryGetPropertyValue<UnlimitedNatural>(a => a.naturalValue, node, out string naturalValue))
            {
                model.naturalValue = naturalValue;
            }
        }
    }
}
