/*
 * Converts the UML common-structure types between object models and XML, as one part of
 * ParseService: dependencies, directed relationships, elements, named and packageable elements,
 * namespaces, imports, realizations and template pieces. Each Write method first calls the writer
 * of its base type, so a chain such as ElementImport → DirectedRelationship → Relationship →
 * NamedElement → Element → UMLObject puts base attributes on the same XmlElement before derived
 * ones. Scalar and reference properties become attributes, contained objects become child elements
 * written by ReflexWriteChildAttribute, and most of them are gated by NeedOutput and skipped when
 * null or empty. Reading mirrors this: GetX builds a new object and the SetX chain ends in
 * SetUMLObjectAttribute. Visibility is written with underscores stripped and read back with one
 * appended, so the writer and reader formats must change together.
 */
using System;
using System.Linq.Expressions;
using GARVELIO.MelveRel.UMLSyntax.BaseObject;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;

namespace GARVELIO.MelveRel.UMLParser
{
    public partial class ParseService
    {
        /// <summary>
        /// The xmi type is written only when the runtime type is exactly Dependency, so for an
        /// instance of a derived class this call writes no type. client and supplier are not gated
        /// by NeedOutput and become child elements carrying an idref, while the name, visibility
        /// and diagram output come from the PackageableElement chain.
        /// </summary>
        private void WriteDependencyAttribute(System.Xml.XmlElement xmlEle, Dependency obj, bool writeTypeFlag = true)
        {
            // 写入xmeType属性
            if (writeTypeFlag)
            {
                if (obj.GetType() == typeof(Dependency))
                {
                    WriteXmiTypeAttribute(xmlEle, obj);
                }
            }
            WritePackageableElementAttribute(xmlEle, obj);

            if (obj.client != null)
            {
                // The child element takes the property name, for example client, and points at the
                // referenced object through WriteIdrefAttribute rather than embedding it.
                var childXmlNodetemp = xmlDoc.CreateElement(GetPropertyName<Dependency>(a => a.client));
                WriteIdrefAttribute(childXmlNodetemp, GetTempAttributeValue(obj.client));
                xmlEle.AppendChild(childXmlNodetemp);
            }

            if (obj.supplier != null)
            {
                var childXmlNodetemp = xmlDoc.CreateElement(GetPropertyName<Dependency>(a => a.supplier));
                WriteIdrefAttribute(childXmlNodetemp, GetTempAttributeValue(obj.supplier));
                xmlEle.AppendChild(childXmlNodetemp);
            }
        }

        /// <summary>
        /// Builds an empty Dependency and fills it from the node. The reading path goes straight to
        /// SetUMLObjectAttribute and so skips the NamedElement step that reads name and visibility.
        /// </summary>
        private Dependency GetDependency(System.Xml.XmlNode node)
        {
            var result = new Dependency();
            SetDependencyAttribute(result, node);
            return result;
        }

        private void SetDependencyAttribute(Dependency model, System.Xml.XmlNode node)
        {
            SetUMLObjectAttribute(model, node);
        }


        /// <summary>
        /// source and target go out as plain attributes on the same element, not as child elements.
        /// Each is written only when it is non-null and NeedOutput approves it.
        /// </summary>
        private void WriteDirectedRelationshipAttribute(System.Xml.XmlElement xmlEle, DirectedRelationship obj)
        {
            WriteRelationshipAttribute(xmlEle, obj);

            if (obj.source != null)
            {
                if (this.NeedOutput<DirectedRelationship>(a => a.source))
                {
                    var xmlAttr = xmlDoc.CreateAttribute(GetPropertyName<DirectedRelationship>(a => a.source));
                    xmlAttr.Value = GetTempAttributeValue(obj.source);
                    xmlEle.Attributes.Append(xmlAttr);
                }
            }

            if (obj.target != null)
            {
                if (this.NeedOutput<DirectedRelationship>(a => a.target))
                {
                    var xmlAttr = xmlDoc.CreateAttribute(GetPropertyName<DirectedRelationship>(a => a.target));
                    xmlAttr.Value = GetTempAttributeValue(obj.target);
                    xmlEle.Attributes.Append(xmlAttr);
                }
            }
        }

        /// <summary>
        /// Visibility is stored without underscores, so "_" is appended before Enum.Parse: a stored
        /// value of public is parsed as public_. Enum.Parse throws ArgumentException when no member
        /// matches. SetRelationshipAttribute then reaches SetNamedElementAttribute, which reads the
        /// same attribute and sets visibility a second time.
        /// </summary>
        private void SetDirectedRelationshipAttribute(DirectedRelationship model, System.Xml.XmlNode node)
        {
            string visibilityStr;
            if (TryGetPropertyValue<DirectedRelationship>(a => a.visibility, node, out visibilityStr))
            {
                model.setVisibility((VisibilityKind)(Enum.Parse(typeof(VisibilityKind), visibilityStr + "_")));
            }
            SetRelationshipAttribute(model, node);
        }

        /// <summary>
        /// Output order is fixed: the UMLObject attributes, the TaggedValue attribute, one
        /// extension node for SyncElement, and then one child element per applied stereotype, owned
        /// element and owned comment, in that order.
        /// </summary>
        private void WriteElementAttribute(System.Xml.XmlElement xmlEle, Element obj)
        {
            WriteUMLObjectAttribute(xmlEle, obj);

            if (this.NeedOutput<Element>(a => a.TaggedValue))
            {
                if (!string.IsNullOrEmpty(obj.TaggedValue))
                {
                    var xmlAttr = xmlDoc.CreateAttribute(GetPropertyName<Element>(a => a.TaggedValue));
                    xmlAttr.Value = obj.TaggedValue.ToString();
                    xmlEle.Attributes.Append(xmlAttr);
                }
            }

            if (this.NeedOutput<Element>(a => a.SyncElement))
            {
                if (obj.SyncElement != null)
                {
                    // The extension node is appended to the element first, and the modelExtension
                    // child holding the syncElement reference is placed inside it.
                    var xmlModelExtension = WriteExtensionNode();
                    xmlEle.AppendChild(xmlModelExtension);
                    var xmlModelExtensionSyncElement = xmlDoc.CreateElement("modelExtension");
                    WriteAttribute(xmlModelExtensionSyncElement, "syncElement", GetTempAttributeValue(obj.SyncElement));
                    xmlModelExtension.AppendChild(xmlModelExtensionSyncElement);
                }
            }

            if (this.NeedOutput<Element>(a => a.AppliedStereotype))
            {
                // foreach needs AppliedStereotype to be non-null whenever NeedOutput approves it;
                // an empty collection writes nothing. The same holds for ownedElement and
                // ownedComment below.
                foreach (var item in obj.AppliedStereotype)
                {
                    var xmlAppliedStereotype = xmlDoc.CreateElement("AppliedStereotype");
                    ReflexWriteChildAttribute(xmlAppliedStereotype, item);
                    xmlEle.AppendChild(xmlAppliedStereotype);
                }
            }

            if (this.NeedOutput<Element>(a => a.ownedElement))
            {
                foreach (var item in obj.ownedElement)
                {
                    var xmlOwnedElement = xmlDoc.CreateElement("ownedElement");
                    // Each owned element is written by the writer for its own runtime type, as the
                    // other child collections are.
                    ReflexWriteChildAttribute(xmlOwnedElement, item);
                    xmlEle.AppendChild(xmlOwnedElement);
                }
            }

            if (this.NeedOutput<Element>(a => a.ownedComment))
            {
                foreach (var item in obj.ownedComment)
                {
                    var xmlObject = xmlDoc.CreateElement("ownedComment");
                    ReflexWriteChildAttribute(xmlObject, item);
                    xmlEle.AppendChild(xmlObject);
                }
            }
        }

        /// <summary>
        /// Reads none of the Element-level properties written above (tagged value, sync element,
        /// stereotypes, owned items) and passes the node straight to SetUMLObjectAttribute.
        /// </summary>
        private void SetElementAttribute(Element model, System.Xml.XmlNode node)
        {
            SetUMLObjectAttribute(model, node);
        }


        /// <summary>
        /// The xmi type follows the same exact-type rule as Dependency. alias is written whenever
        /// it is non-empty, with no NeedOutput check. importedElement is handed to
        /// WriteRefAttOrChildNode, and importingNamespace becomes a reference attribute.
        /// </summary>
        private void WriteElementImportAttribute(System.Xml.XmlElement xmlEle, ElementImport obj, bool writeTypeFlag = true)
        {
            // 写入xmeType属性
            if (writeTypeFlag)
            {
                if (obj.GetType() == typeof(ElementImport))
                {
                    WriteXmiTypeAttribute(xmlEle, obj);
                }
            }
            WriteDirectedRelationshipAttribute(xmlEle, obj);

            if (!string.IsNullOrEmpty(obj.alias))
            {
                var xmlAttr = xmlDoc.CreateAttribute(GetPropertyName<ElementImport>(a => a.alias));
                xmlAttr.Value = obj.alias;
                xmlEle.Attributes.Append(xmlAttr);
            }

            if (obj.importedElement != null)
            {
                WriteRefAttOrChildNode(obj.importedElement, xmlEle, "importedElement");
            }

            if (obj.importingNamespace != null)
            {
                if (this.NeedOutput<ElementImport>(a => a.importingNamespace))
                {
                    var xmlAttr = xmlDoc.CreateAttribute(GetPropertyName<ElementImport>(a => a.importingNamespace));
                    xmlAttr.Value = GetTempAttributeValue(obj.importingNamespace);
                    xmlEle.Attributes.Append(xmlAttr);
                }
            }
        }

        /// <summary>
        /// Creates the ElementImport and fills it through SetElementImportAttribute, which reads
        /// only what SetElementAttribute reads.
        /// </summary>
        private ElementImport GetElementImport(System.Xml.XmlNode node)
        {
            var result = new ElementImport();
            SetElementImportAttribute(result, node);
            return result;
        }

        private void SetElementImportAttribute(ElementImport model, System.Xml.XmlNode node)
        {
            SetElementAttribute(model, node);
        }

        /// <summary>
        /// isOrdered is written only when true and isUnique only when false, as bool.ToString text
        /// such as True or False. When neither attribute is present, that stands for isOrdered
        /// false and isUnique true. The bounds become upperValue and lowerValue child elements.
        /// </summary>
        private void WriteMultiplicityElementAttribute(System.Xml.XmlElement xmlEle, MultiplicityElement obj)
        {
            WriteElementAttribute(xmlEle, obj);
            if (obj.isOrdered)
            {
                var xmlAttr = xmlDoc.CreateAttribute(GetPropertyName<MultiplicityElement>(a => a.isOrdered));
                xmlAttr.Value = obj.isOrdered.ToString();
                xmlEle.Attributes.Append(xmlAttr);
            }
            if (!obj.isUnique)
            {
                var xmlAttr = xmlDoc.CreateAttribute(GetPropertyName<MultiplicityElement>(a => a.isUnique));
                xmlAttr.Value = obj.isUnique.ToString();
                xmlEle.Attributes.Append(xmlAttr);
            }
            if (obj.upperValue != null)
            {
                var xmlObject = xmlDoc.CreateElement("upperValue");
                ReflexWriteChildAttribute(xmlObject, obj.upperValue);
                xmlEle.AppendChild(xmlObject);
            }
            if (obj.lowerValue != null)
            {
                var xmlObject = xmlDoc.CreateElement("lowerValue");
                ReflexWriteChildAttribute(xmlObject, obj.lowerValue);
                xmlEle.AppendChild(xmlObject);
            }
        }

        /// <summary>
        /// name, nameExpression, qualifiedName and namespace_ are skipped when empty or null.
        /// Visibility is written whenever NeedOutput approves it, even for the default value. Every
        /// client and supplier dependency becomes a child element named after its property.
        /// </summary>
        private void WriteNamedElementAttribute(System.Xml.XmlElement xmlEle, NamedElement obj)
        {
            WriteElementAttribute(xmlEle, obj);

            if (!string.IsNullOrEmpty(obj.name))
            {
                if (this.NeedOutput<NamedElement>(a => a.name))
                {
                    var xmlAttr = xmlDoc.CreateAttribute(GetPropertyName<NamedElement>(a => a.name));
                    xmlAttr.Value = obj.name;
                    xmlEle.Attributes.Append(xmlAttr);
                }
            }

            if (this.NeedOutput<NamedElement>(a => a.visibility))
            {
                // The enum name loses its underscores here, so a member named public_ is written
                // as public; SetNamedElementAttribute adds the underscore back when reading.
                WriteAttribute(xmlEle, GetPropertyName<NamedElement>(a => a.visibility), obj.visibility.ToString().Replace("_", string.Empty));
            }

            if (this.NeedOutput<NamedElement>(a => a.nameExpression))
            {
                if (obj.nameExpression != null)
                {
                    WriteAttribute(xmlEle, GetPropertyName<NamedElement>(a => a.nameExpression), GetTempAttributeValue(obj.nameExpression));
                }
            }

            if (this.NeedOutput<NamedElement>(a => a.qualifiedName))
            {
                if (!string.IsNullOrEmpty(obj.qualifiedName))
                {
                    WriteAttribute(xmlEle, GetPropertyName<NamedElement>(a => a.qualifiedName), obj.qualifiedName);
                }
            }

            if (this.NeedOutput<NamedElement>(a => a.namespace_))
            {
                if (obj.namespace_ != null)
                {
                    WriteAttribute(xmlEle, GetPropertyName<NamedElement>(a => a.namespace_), GetTempAttributeValue(obj.namespace_));
                }
            }

            if (this.NeedOutput<NamedElement>(a => a.clientDependency))
            {
                foreach (var item in obj.clientDependency)
                {
                    var ownedMember = xmlDoc.CreateElement(GetPropertyName<NamedElement>(a => a.clientDependency));
                    ReflexWriteChildAttribute(ownedMember, item);
                    xmlEle.AppendChild(ownedMember);
                }
            }

            if (this.NeedOutput<NamedElement>(a => a.supplierDependency))
            {
                foreach (var item in obj.supplierDependency)
                {
                    var ownedMember = xmlDoc.CreateElement(GetPropertyName<NamedElement>(a => a.supplierDependency));
                    ReflexWriteChildAttribute(ownedMember, item);
                    xmlEle.AppendChild(ownedMember);
                }
            }
        }

        /// <summary>
        /// Restores name first, then visibility, and then defers to the Element reader. A missing
        /// attribute leaves the model's current value unchanged.
        /// </summary>
        private void SetNamedElementAttribute(NamedElement model, System.Xml.XmlNode node)
        {
            string nameStr;
            if (TryGetPropertyValue<NamedElement>(a => a.name, node, out nameStr))
            {
                model.setName(nameStr);
            }

            string visibilityStr;
            if (TryGetPropertyValue<NamedElement>(a => a.visibility, node, out visibilityStr))
            {
                model.setVisibility((VisibilityKind)(Enum.Parse(typeof(VisibilityKind), visibilityStr + "_")));
            }

            SetElementAttribute(model, node);
        }

        /// <summary>
        /// After the packageable-element output, the four collections are written as child elements
        /// in a fixed order: elementImport, packageImport, ownedRule, importedMember. Each
        /// collection must be non-null when NeedOutput approves it.
        /// </summary>
        private void WriteNamespaceAttribute(System.Xml.XmlElement xmlEle, Namespace obj)
        {
            WritePackageableElementAttribute(xmlEle, obj);

            if (this.NeedOutput<Namespace>(a => a.elementImport))
            {
                foreach (var item in obj.elementImport)
                {
                    var xmlOwnedMember = xmlDoc.CreateElement("elementImport");
                    ReflexWriteChildAttribute(xmlOwnedMember, item);
                    xmlEle.AppendChild(xmlOwnedMember);
                }
            }

            if (this.NeedOutput<Namespace>(a => a.packageImport))
            {
                foreach (var item in obj.packageImport)
                {
                    var xmlOwnedMember = xmlDoc.CreateElement("packageImport");
                    ReflexWriteChildAttribute(xmlOwnedMember, item);
                    xmlEle.AppendChild(xmlOwnedMember);
                }
            }

            if (this.NeedOutput<Namespace>(a => a.ownedRule))
            {
                foreach (var item in obj.ownedRule)
                {
                    var xmlOwnedMember = xmlDoc.CreateElement("ownedRule");
                    ReflexWriteChildAttribute(xmlOwnedMember, item);
                    xmlEle.AppendChild(xmlOwnedMember);
                }
            }

            if (this.NeedOutput<Namespace>(a => a.importedMember))
            {
                foreach (var item in obj.importedMember)
                {
                    var xmlOwnedMember = xmlDoc.CreateElement("importedMember");
                    ReflexWriteChildAttribute(xmlOwnedMember, item);
                    xmlEle.AppendChild(xmlOwnedMember);
                }
            }
        }

        private void SetNamespaceAttribute(Namespace model, System.Xml.XmlNode node)
        {
            SetPackageableElementAttribute(model, node);
        }

        /// <summary>
        /// Writes visibility again after WriteNamedElementAttribute, this time with no NeedOutput
        /// check. XmlAttributeCollection.Append replaces an attribute of the same name, so the
        /// element ends with a single visibility attribute whatever NeedOutput decided.
        /// </summary>
        private void WritePackageableElementAttribute(System.Xml.XmlElement xmlEle, PackageableElement obj)
        {
            WriteNamedElementAttribute(xmlEle, obj);
            var xmlAttr = xmlDoc.CreateAttribute(GetPropertyName<PackageableElement>(a => a.visibility));
            xmlAttr.Value = obj.visibility.ToString().Replace("_", string.Empty);
            xmlEle.Attributes.Append(xmlAttr);

            // ownedDiagram
            if (_dataView.OwnedDiagrams != null)
            {
                // Each diagram in _dataView.OwnedDiagrams whose context equals this element's XMI
                // id is written inside this element. Every packageable element scans the whole
                // list once.
                foreach (var item in _dataView.OwnedDiagrams.FindAll(a=> a.context == obj.getXmiId()))
                {
                    WriteDiagramAttribute(xmlEle, item);
                }
            }
        }

        private void SetPackageableElementAttribute(PackageableElement model, System.Xml.XmlNode node)
        {
            SetNamedElementAttribute(model, node);
        }

        /// <summary>
        /// Visibility is written unconditionally, with underscores stripped. importingNamespace and
        /// importedPackage become reference attributes only when they are non-null and NeedOutput
        /// approves them.
        /// </summary>
        private void WritePackageImportAttribute(System.Xml.XmlElement xmlEle, PackageImport obj, bool writeTypeFlag = true)
        {
            // 写入xmeType属性
            if (writeTypeFlag)
            {
                if (obj.GetType() == typeof(PackageImport))
                {
                    WriteXmiTypeAttribute(xmlEle, obj);
                }
            }
            WriteDirectedRelationshipAttribute(xmlEle, obj);

            var xmlAttr = xmlDoc.CreateAttribute(GetPropertyName<PackageImport>(a => a.visibility));
            xmlAttr.Value = obj.visibility.ToString().Replace("_", string.Empty);
            xmlEle.Attributes.Append(xmlAttr);

            if (obj.importingNamespace != null)
            {
                if (this.NeedOutput<PackageImport>(a => a.importingNamespace))
                {
                    WriteAttribute(xmlEle, GetPropertyName<PackageImport>(a => a.importingNamespace), GetTempAttributeValue(obj.importingNamespace));
                }
            }

            if (obj.importedPackage != null)
            {
                if (this.NeedOutput<PackageImport>(a => a.importedPackage))
                {
                    WriteAttribute(xmlEle, GetPropertyName<PackageImport>(a => a.importedPackage), GetTempAttributeValue(obj.importedPackage));
                }
            }
        }

        /// <summary>
        /// Creates the PackageImport and fills it through SetPackageImportAttribute.
        /// </summary>
        private PackageImport GetPackageImport(System.Xml.XmlNode node)
        {
            var result = new PackageImport();
            SetPackageImportAttribute(result, node);
            return result;
        }

        /// <summary>
        /// Like ElementImport, this reads only what SetElementAttribute reads, so the import
        /// references and visibility are not restored here.
        /// </summary>
        private void SetPackageImportAttribute(PackageImport model, System.Xml.XmlNode node)
        {
            SetElementAttribute(model, node);
        }

        /// <summary>
        /// owningTemplateParameter and templateParameter are written as reference attributes
        /// whenever they are non-null, with no NeedOutput check.
        /// </summary>
        private void WriteParameterableElementAttribute(System.Xml.XmlElement xmlEle, ParameterableElement obj)
        {
            WriteElementAttribute(xmlEle, obj);
            if (obj.owningTemplateParameter != null)
            {
                var xmlAttr = xmlDoc.CreateAttribute(GetPropertyName<ParameterableElement>(a => a.owningTemplateParameter));
                xmlAttr.Value = GetTempAttributeValue(obj.owningTemplateParameter);
                xmlEle.Attributes.Append(xmlAttr);
            }
            if (obj.templateParameter != null)
            {
                var xmlAttr = xmlDoc.CreateAttribute(GetPropertyName<ParameterableElement>(a => a.templateParameter));
                xmlAttr.Value = GetTempAttributeValue(obj.templateParameter);
                xmlEle.Attributes.Append(xmlAttr);
            }
        }

        /// <summary>
        /// Adds only the exact-type xmi type check and then delegates everything else to
        /// WriteAbstractionAttribute.
        /// </summary>
        private void WriteRealizationAttribute(System.Xml.XmlElement xmlEle, Realization obj, bool writeTypeFlag = true)
        {
            // 写入xmeType属性
            if (writeTypeFlag)
            {
                if (obj.GetType() == typeof(Realization))
                {
                    WriteXmiTypeAttribute(xmlEle, obj);
                }
            }
            WriteAbstractionAttribute(xmlEle, obj);
        }

        private void WriteRelationshipAttribute(System.Xml.XmlElement xmlEle, Relationship obj)
        {
            WriteNamedElementAttribute(xmlEle, obj);
        }

        private void SetRelationshipAttribute(Relationship model, System.Xml.XmlNode node)
        {
            SetNamedElementAttribute(model, node);
        }

        /// <summary>
        /// ownedTemplateSignature is handed to WriteRefAttOrChildNode. Every template binding
        /// becomes a templateBinding child without a NeedOutput check, so templateBinding must be
        /// non-null.
        /// </summary>
        private void WriteTemplateableElementAttribute(System.Xml.XmlElement xmlEle, TemplateableElement obj)
        {
            WriteElementAttribute(xmlEle, obj);

            if (obj.ownedTemplateSignature != null)
            {
                WriteRefAttOrChildNode(obj.ownedTemplateSignature, xmlEle, "ownedTemplateSignature");
            }

            foreach (var item in obj.templateBinding)
            {
                var xmlObject = xmlDoc.CreateElement("templateBinding");
                ReflexWriteChildAttribute(xmlObject, item);
                xmlEle.AppendChild(xmlObject);
            }
        }

        /// <summary>
        /// signature goes through WriteRefAttOrChildNode and each parameter substitution becomes a
        /// child element; parameterSubstitution must be non-null, and an empty list writes nothing.
        /// </summary>
        private void WriteTemplateBindingAttribute(System.Xml.XmlElement xmlEle, TemplateBinding obj, bool writeTypeFlag = true)
        {
            // 写入xmeType属性
            if (writeTypeFlag)
            {
                if (obj.GetType() == typeof(TemplateBinding))
                {
                    WriteXmiTypeAttribute(xmlEle, obj);
                }
            }
            WriteElementAttribute(xmlEle, obj);

            if (obj.signature != null)
            {
                WriteRefAttOrChildNode(obj.signature, xmlEle, "signature");
            }

            foreach (var item in obj.parameterSubstitution)
            {
                var xmlObject = xmlDoc.CreateElement("parameterSubstitution");
                ReflexWriteChildAttribute(xmlObject, item);
                xmlEle.AppendChild(xmlObject);
            }
        }
    }
}
