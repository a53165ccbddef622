/*
 * Serializes UML classifier-related model objects (classifiers, their template parameters,
 * features, generalizations, generalization sets, instance specifications and instance values)
 * into XMI elements on the shared xmlDoc, and reads a few of their boolean attributes back from
 * XML nodes. Each Write…Attribute method first calls the writer for its base metaclass, so
 * inherited content lands on the same element before the type's own. It then adds scalar
 * properties as XML attributes and owned or referenced objects as child elements. Owned children
 * are filled recursively through ReflexWriteChildAttribute, while plain references become idref
 * children or go through WriteRefAttOrChildNode. The Get…/Set… pairs create an empty model and
 * fill it through a chain of setter calls up the same hierarchy.
 */
using System.Data;
using System.Linq.Expressions;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using System.Xml;
using GARVELIO.MelveRel.UMLSyntax.Actions;
using GARVELIO.MelveRel.UMLSyntax.Activities;
using GARVELIO.MelveRel.UMLSyntax.BaseObject;
using GARVELIO.MelveRel.UMLSyntax.Classification;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;
using GARVELIO.MelveRel.UMLSyntax.Deployments;
using GARVELIO.MelveRel.UMLSyntax.Interactions;
using GARVELIO.MelveRel.UMLSyntax.Packages;
using GARVELIO.MelveRel.UMLSyntax.StateMachines;
using GARVELIO.MelveRel.UMLSyntax.StructuredClassifiers;
using GARVELIO.MelveRel.UMLSyntax.UseCases;
using GARVELIO.MelveRel.UMLSyntax;

namespace GARVELIO.MelveRel.UMLParser;

public partial class ParseService
{
    /// <summary>
    /// Adds Classifier's own properties to an element already created for some classifier subtype,
    /// after WriteTypeAttribute has written the Type-level content. The booleans appear only when
    /// true, so a reader that sees no attribute must treat it as false. Each collection item gets
    /// its own child element named after the property, in the order the loops run.
    /// </summary>
    private void WriteClassifierAttribute(XmlElement xmlEle, Classifier obj)
    {
        WriteTypeAttribute(xmlEle, obj);
        if (obj.isAbstract)
        {
            XmlAttribute att = xmlDoc.CreateAttribute(GetPropertyName<Classifier>(a => a.isAbstract));
            att.Value = obj.isAbstract.ToString();
            xmlEle.Attributes.Append(att);
        }
        if (obj.isFinalSpecialization)
        {
            XmlAttribute att = xmlDoc.CreateAttribute(GetPropertyName<Classifier>(a => a.isFinalSpecialization));
            att.Value = obj.isFinalSpecialization.ToString();
            xmlEle.Attributes.Append(att);
        }
        if (obj.powertypeExtent != null)
        {
            // powertypeExtent becomes a child element carrying an idref, while representation and
            // templateParameter below are written as plain attributes holding the
            // GetTempAttributeValue result.
            XmlElement powertypeExtentEle = xmlDoc.CreateElement(GetPropertyName<Classifier>(a => a.powertypeExtent));
            WriteIdrefAttribute(powertypeExtentEle, GetTempAttributeValue(obj.powertypeExtent));
            xmlEle.AppendChild(powertypeExtentEle);
        }
        if (obj.representation != null)
        {
            XmlAttribute att = xmlDoc.CreateAttribute(GetPropertyName<Classifier>(a => a.representation));
            att.Value = GetTempAttributeValue(obj.representation);
            xmlEle.Attributes.Append(att);
        }
        if (obj.templateParameter != null)
        {
            XmlAttribute att = xmlDoc.CreateAttribute(GetPropertyName<Classifier>(a => a.templateParameter));
            att.Value = GetTempAttributeValue(obj.templateParameter);
            xmlEle.Attributes.Append(att);
        }
        // This and the other NeedOutput-guarded collections are emitted only when NeedOutput
        // returns true for that property; unguarded ones such as collaborationUse, generalization
        // and substitution are written for every item they hold.
        if (NeedOutput<Classifier>(a => a.attribute))
        {
            foreach (var item in obj.attribute)
            {
                var child = xmlDoc.CreateElement("attribute");
                ReflexWriteChildAttribute(child, item);
                xmlEle.AppendChild(child);
            }
        }
        foreach (var item in obj.collaborationUse)
        {
            var child = xmlDoc.CreateElement("collaborationUse");
            ReflexWriteChildAttribute(child, item);
            xmlEle.AppendChild(child);
        }
        if (NeedOutput<Classifier>(a => a.feature))
        {
            foreach (var item in obj.feature)
            {
                var child = xmlDoc.CreateElement("feature");
                ReflexWriteChildAttribute(child, item);
                xmlEle.AppendChild(child);
            }
        }
        if (NeedOutput<Classifier>(a => a.general))
        {
            foreach (var item in obj.general)
            {
                var child = xmlDoc.CreateElement("general");
                ReflexWriteChildAttribute(child, item);
                xmlEle.AppendChild(child);
            }
        }
        foreach (var item in obj.generalization)
        {
            var child = xmlDoc.CreateElement("generalization");
            ReflexWriteChildAttribute(child, item);
            xmlEle.AppendChild(child);
        }
        if (NeedOutput<Classifier>(a => a.inheritedMember))
        {
            foreach (var item in obj.inheritedMember)
            {
                var child = xmlDoc.CreateElement("inheritedMember");
                ReflexWriteChildAttribute(child, item);
                xmlEle.AppendChild(child);
            }
        }
        if (NeedOutput<Classifier>(a => a.ownedTemplateSignature))
        {
            foreach (var item in obj.ownedTemplateSignature)
            {
                var child = xmlDoc.CreateElement("ownedTemplateSignature");
                ReflexWriteChildAttribute(child, item);
                xmlEle.AppendChild(child);
            }
        }
        foreach (var item in obj.ownedUseCase)
        {
            var child = xmlDoc.CreateElement("ownedUseCase");
            ReflexWriteChildAttribute(child, item);
            xmlEle.AppendChild(child);
        }
        // redefinedClassifier passes no final argument to WriteRefAttOrChildNode, unlike the
        // single-valued references elsewhere in this class, which pass false.
        foreach (var item in obj.redefinedClassifier)
        {
            WriteRefAttOrChildNode(item, xmlEle, "redefinedClassifier");
        }
        foreach (var item in obj.substitution)
        {
            var child = xmlDoc.CreateElement("substitution");
            ReflexWriteChildAttribute(child, item);
            xmlEle.AppendChild(child);
        }
        // useCase items are referenced, not nested: each child carries only an idref built from
        // GetTempAttributeValue, with no recursive write.
        foreach (var item in obj.useCase)
        {
            var child = xmlDoc.CreateElement("useCase");
            WriteIdrefAttribute(child, GetTempAttributeValue(item));
            xmlEle.AppendChild(child);
        }
        foreach (var item in obj.templateBinding)
        {
            var child = xmlDoc.CreateElement("templateBinding");
            ReflexWriteChildAttribute(child, item);
            xmlEle.AppendChild(child);
        }
        if (NeedOutput<Classifier>(a => a.elementImport))
        {
            foreach (var item in obj.elementImport)
            {
                var child = xmlDoc.CreateElement("elementImport");
                ReflexWriteChildAttribute(child, item);
                xmlEle.AppendChild(child);
            }
        }
        if (NeedOutput<Classifier>(a => a.packageImport))
        {
            foreach (var item in obj.packageImport)
            {
                var child = xmlDoc.CreateElement("packageImport");
                ReflexWriteChildAttribute(child, item);
                xmlEle.AppendChild(child);
            }
        }
        if (NeedOutput<Classifier>(a => a.ownedRule))
        {
            foreach (var item in obj.ownedRule)
            {
                var child = xmlDoc.CreateElement("ownedRule");
                ReflexWriteChildAttribute(child, item);
                xmlEle.AppendChild(child);
            }
        }
        if (NeedOutput<Classifier>(a => a.importedMember))
        {
            foreach (var item in obj.importedMember)
            {
                var child = xmlDoc.CreateElement("importedMember");
                ReflexWriteChildAttribute(child, item);
                xmlEle.AppendChild(child);
            }
        }
    }

    /// <summary>
    /// Reads back only isAbstract and isFinalSpecialization; every other classifier property
    /// written above is left as it is on the model. Boolean.Parse accepts the "True"/"False" text
    /// that bool.ToString produces, case-insensitively, and throws FormatException on anything
    /// else, such as "1".
    /// </summary>
    private void SetClassifierAttribute(Classifier model, XmlNode node)
    {

        string s;
        if (TryGetPropertyValue<Classifier>(a => a.isAbstract, node, out s))
        {
            model.isAbstract = System.Boolean.Parse(s);
        }
        if (TryGetPropertyValue<Classifier>(a => a.isFinalSpecialization, node, out s))
        {
            model.isFinalSpecialization = System.Boolean.Parse(s);
        }
    }

    /// <summary>
    /// Writes xmi:type only when writeTypeFlag is set, then the TemplateParameter-level content.
    /// allowSubstitutable is written only when false, the reverse of the classifier flags, so its
    /// absence means true; a false value produces an attribute with text "False".
    /// </summary>
    private void WriteClassifierTemplateParameterAttribute(XmlElement xmlEle, ClassifierTemplateParameter obj, bool writeTypeFlag = true)
    {
        if (writeTypeFlag)
        {
            WriteXmiTypeAttribute(xmlEle, obj);
        }
        WriteTemplateParameterAttribute(xmlEle, obj);
        if (!obj.allowSubstitutable)
        {
            XmlAttribute att1 = xmlDoc.CreateAttribute(GetPropertyName<ClassifierTemplateParameter>(a => a.allowSubstitutable));

            att1.Value = obj.allowSubstitutable.ToString();
            xmlEle.Attributes.Append(att1);
        }
        if (obj.parameteredElement != null)
        {

            // parameteredElement is single-valued and passes false to WriteRefAttOrChildNode, the
            // same as the other single references in this class.
            WriteRefAttOrChildNode(obj.parameteredElement, xmlEle, "parameteredElement", false);
        }
        foreach (var item in obj.constrainingClassifier)
        {
            WriteRefAttOrChildNode(item, xmlEle, "constrainingClassifier");
        }
    }

    /// <summary>
    /// Writes the RedefinableElement content first, then isStatic only when it is true.
    /// </summary>
    private void WriteFeatureAttribute(XmlElement xmlEle, Feature obj)
    {
        WriteRedefinableElementAttribute(xmlEle, obj);
        if (obj.isStatic)
        {
            XmlAttribute att = xmlDoc.CreateAttribute(GetPropertyName<Feature>(a => a.isStatic));

            att.Value = obj.isStatic.ToString();
            xmlEle.Attributes.Append(att);
        }
    }

    /// <summary>
    /// After reading isStatic, continues into SetRedefinableElementAttribute so the base-level
    /// values are applied to the same model; the same Boolean.Parse rules apply.
    /// </summary>
    private void SetFeatureAttribute(Feature model, XmlNode node)
    {
        string s;
        if (TryGetPropertyValue<Feature>(a => a.isStatic, node, out s))
        {
            model.isStatic = System.Boolean.Parse(s);
        }
        SetRedefinableElementAttribute(model, node);
    }

    /// <summary>
    /// Even with writeTypeFlag set, xmi:type is written only when the runtime type is exactly
    /// Generalization, so an instance of a derived type gets no type attribute here.
    /// isSubstitutable is written only when false.
    /// </summary>
    private void WriteGeneralizationAttribute(XmlElement xmlEle, Generalization obj, bool writeTypeFlag = true)
    {
        if (writeTypeFlag)
        {
            if (obj.GetType() == typeof(Generalization))
            {
                WriteXmiTypeAttribute(xmlEle, obj);
            }
        }
        WriteDirectedRelationshipAttribute(xmlEle, obj);
        if (!obj.isSubstitutable)
        {
            XmlAttribute att1 = xmlDoc.CreateAttribute(GetPropertyName<Generalization>(a => a.isSubstitutable));

            att1.Value = obj.isSubstitutable.ToString();
            xmlEle.Attributes.Append(att1);
        }
        if (obj.general != null)
        {
            WriteRefAttOrChildNode(obj.general, xmlEle, "general", false);
        }
        // specific is emitted only when NeedOutput allows it and it is non-null, whereas general
        // is written whenever it is present.
        if (NeedOutput<Generalization>(a => a.specific))
        {
            if (obj.specific != null)
            {
                WriteRefAttOrChildNode(obj.specific, xmlEle, "specific", false);
            }
        }
        // Each GeneralizationSet this generalization belongs to is written as an idref child
        // rather than nested.
        foreach (var item in obj.generalizationSet)
        {
            var child = xmlDoc.CreateElement("generalizationSet");
            WriteIdrefAttribute(child, GetTempAttributeValue(item));
            xmlEle.AppendChild(child);
        }
    }

    /// <summary>
    /// Always returns a new instance, never null, with only the values that SetElementAttribute
    /// reads.
    /// </summary>
    private Generalization? GetGeneralization(XmlNode node)
    {
        Generalization model = new Generalization();
        SetGeneralizationAttribute(model, node);
        return model;
    }

    private void SetGeneralizationAttribute(Generalization model, XmlNode node)
    {
        SetElementAttribute(model, node);
    }

    /// <summary>
    /// isCovering and isDisjoint are written only when true. Member generalizations are idref
    /// children, matching the idref children that WriteGeneralizationAttribute writes back toward
    /// the set.
    /// </summary>
    private void WriteGeneralizationSetAttribute(XmlElement xmlEle, GeneralizationSet obj, bool writeTypeFlag = true)
    {
        if (writeTypeFlag)
        {
            WriteXmiTypeAttribute(xmlEle, obj);
        }
        WritePackageableElementAttribute(xmlEle, obj);
        if (obj.isCovering)
        {
            XmlAttribute att1 = xmlDoc.CreateAttribute(GetPropertyName<GeneralizationSet>(a => a.isCovering));

            att1.Value = obj.isCovering.ToString();
            xmlEle.Attributes.Append(att1);
        }
        if (obj.isDisjoint)
        {
            XmlAttribute att1 = xmlDoc.CreateAttribute(GetPropertyName<GeneralizationSet>(a => a.isDisjoint));

            att1.Value = obj.isDisjoint.ToString();
            xmlEle.Attributes.Append(att1);
        }
        if (obj.powertype != null)
        {

            WriteRefAttOrChildNode(obj.powertype, xmlEle, "powertype", false);
        }
        foreach (var item in obj.generalization)
        {
            var child = xmlDoc.CreateElement("generalization");
            WriteIdrefAttribute(child, GetTempAttributeValue(item));
            xmlEle.AppendChild(child);
        }
    }

    private void WriteInstanceSpecificationAttribute(XmlElement xmlEle, InstanceSpecification obj, bool writeTypeFlag = true)
    {
        if (writeTypeFlag)
        {
            WriteXmiTypeAttribute(xmlEle, obj);
        }
        WritePackageableElementAttribute(xmlEle, obj);
        // The specification is owned, so it is nested as a child named after the property and
        // filled recursively.
        if (obj.specification != null)
        {
            XmlElement child = xmlDoc.CreateElement(GetPropertyName<InstanceSpecification>(a => a.specification));
            ReflexWriteChildAttribute(child, obj.specification);
            xmlEle.AppendChild(child);
        }
        foreach (var item in obj.slot)
        {
            XmlElement child = xmlDoc.CreateElement("slot");
            ReflexWriteChildAttribute(child, item);
            xmlEle.AppendChild(child);
        }
        // Each classifier is resolved to an xmi id, and that id is looked up in the current work
        // to decide how the reference is written.
        foreach (var item in obj.classifier)
        {
            string id = item.getXmiId();
            // For a classifier whose runtime type name begins with TEMP, a reflected Tag property
            // holding a UMLObject supplies the id instead, so the lookups below use that object's
            // xmi id; if Tag is missing or holds something else, the item's own id is kept.
            if (item.GetType().Name.StartsWith("TEMP"))
            {
                var prop = item.GetType().GetProperty("Tag");
                if (prop != null)
                {
                    var curId = prop.GetValue(item);
                    if (curId is UMLObject umlObj)
                    {
                        id = umlObj.getXmiId();
                    }
                }
            }
            // Both the qualified name and the data item come from the current work of the
            // SingleApp singleton; if TryGetDataItem fails for the id, nothing at all is written
            // for this classifier.
            string key = SingleApp.Instance().CurrentWork.QualifiedName(id);
            global::MelveRel.AppFrame.Interface.DataItem dataItem;
            if (SingleApp.Instance().CurrentWork.TryGetDataItem(id, out dataItem))
            {
                // Only a classifier whose qualified name starts with SysML_Profile:: and whose
                // data item value is exactly Unit or QuantityKind takes this branch; a value of
                // Unit, for example, yields an href naming SysML.Unit and a referentPath of
                // SysML::Libraries::UnitAndQuantityKind::Unit.
                if (key.StartsWith("SysML_Profile::") && (dataItem.Value == "Unit" || dataItem.Value == "QuantityKind"))
                {
                    // One of two fixed ids is chosen by the data item value and written as
                    // originalID on the reference extension.
                    string targetId = id;
                    if (dataItem.Value == "Unit")
                    {
                        targetId = "_16_5_1_12c903cb_1245417288453_874257_4989_180beta";
                    }
                    else
                    {
                        targetId = "_16_5_1_12c903cb_1245415169125_739263_4059_180beta";
                    }


                    // This classifier child has no idref. It points into the external SysML
                    // library through href and carries an extension node whose referenceExtension
                    // records the referent path, the type Class and the chosen originalID.
                    XmlElement classifierChild = xmlDoc.CreateElement("classifier");
                    xmlEle.AppendChild(classifierChild);
                    classifierChild.SetAttribute("href", $"http://www.omg.org/spec/SysML/20181001/SysML.xmi#SysML.{dataItem.Value}");
                    var extensionChild = WriteExtensionNode();
                    classifierChild.AppendChild(extensionChild);
                    XmlElement extChild = xmlDoc.CreateElement("referenceExtension");
                    extChild.SetAttribute("referentPath", $"SysML::Libraries::UnitAndQuantityKind::{dataItem.Value}");
                    extChild.SetAttribute("referentType", "Class");
                    extChild.SetAttribute("originalID", targetId);
                    extensionChild.AppendChild(extChild);
                }
                else
                {
                    // Every other classifier that resolves to a data item is written through the
                    // normal reference path.
                    WriteRefAttOrChildNode(item, xmlEle, "classifier");
                }
            }
        }
    }

    /// <summary>
    /// Always returns a new instance, never null, with only the values that
    /// SetPackageableElementAttribute reads; slots and classifiers are not read here.
    /// </summary>
    private InstanceSpecification? GetInstanceSpecification(XmlNode node)
    {
        InstanceSpecification model = new InstanceSpecification();
        SetInstanceSpecificationAttribute(model, node);
        return model;
    }

    private void SetInstanceSpecificationAttribute(InstanceSpecification model, XmlNode node)
    {
        SetPackageableElementAttribute(model, node);
    }

    /// <summary>
    /// As with Generalization, xmi:type is written only when the runtime type is exactly
    /// InstanceValue. The referenced instance is single-valued and passes false.
    /// </summary>
    private void WriteInstanceValueAttribute(XmlElement xmlEle, InstanceValue obj, bool writeTypeFlag = true)
    {
        if (writeTypeFlag)
        {
            if (obj.GetType() == typeof(InstanceValue))
            {
                WriteXmiTypeAttribute(xmlEle, obj);
            }
        }
        WriteValueSpecificationAttribute(xmlEle, obj);
        if (obj.instance != null)
        {
            WriteRefAttOrChildNode(obj.instance, xmlEle, "instance", false);
        }
    }

    /// <summary>
    /// Always returns a new instance, never null, populated by SetInstanceValueAttribute.
    /// </summary>
    private InstanceValue? GetInstanceValue(XmlNode node)
    {
        InstanceValue model = new InstanceValue();
        SetInstanceValueAttribute(model, node);
        return model;
    }

    /// <summary>
    /// Delegates entirely to the ValueSpecification setter, so the instance reference written above
    /// is not read back here.
    /// </summary>
    private void SetInstanceValueAttribute(InstanceValue model, XmlNode node)
    {
        SetValueSpecificationAttribute(model, node);
    }
}
