/*
 * Adds behavioral-feature members to XMI on top of the feature writer. It reads isAbstract and
 * concurrency back before handing the node to the feature reader.
 */
using System.Xml;
using GARVELIO.MelveRel.UMLSyntax.Classification;
using GARVELIO.MelveRel.UMLSyntax.CommonBehavior;

namespace GARVELIO.MelveRel.UMLParser
{
    public partial class ParseService
    {
        private void WriteBehavioralFeatureAttribute(XmlElement xmlEle, BehavioralFeature obj)
        {
            WriteFeatureAttribute(xmlEle, obj);

            //属性赋值
            //isAbstract
            if (obj.isAbstract)
            {
                // Attributes are left out at their defaults: isAbstract is written only when true,
                // and concurrency only when it is not sequential.
                XmlAttribute attrisAbstract = xmlDoc.CreateAttribute(GetPropertyName<BehavioralFeature>(a => a.isAbstract));
                attrisAbstract.Value = obj.isAbstract.ToString();
                xmlEle.Attributes.Append(attrisAbstract);
            }
            //concurrency
            if (obj.concurrency != CallConcurrencyKind.sequential)
            {
                XmlAttribute attrconcurrency = xmlDoc.CreateAttribute(GetPropertyName<BehavioralFeature>(a => a.concurrency));
                attrconcurrency.Value = obj.concurrency.ToString();
                xmlEle.Attributes.Append(attrconcurrency);
            }
            //raisedException
            if (obj.raisedException != null)
            {
                XmlElement itemEle = xmlDoc.CreateElement(GetPropertyName<BehavioralFeature>(a => a.raisedException));
                WriteIdrefAttribute(itemEle, GetTempAttributeValue(obj.raisedException));
                xmlEle.AppendChild(itemEle);
            }
            //ownedParameter
            foreach (Parameter item in obj.ownedParameter)
            {
                XmlElement itemEle = xmlDoc.CreateElement("ownedParameter");
                // Parameters and parameter sets are owned and nested in full, while methods and
                // raisedException are written only as idref references.
                ReflexWriteChildAttribute(itemEle, item);
                xmlEle.AppendChild(itemEle);
            }
            //method
            foreach (Behavior item in obj.method)
            {
                XmlElement itemEle = xmlDoc.CreateElement("method");
                WriteIdrefAttribute(itemEle, GetTempAttributeValue(item));
                xmlEle.AppendChild(itemEle);
            }
            //ownedParameterSet
            foreach (ParameterSet item in obj.ownedParameterSet)
            {
                XmlElement itemEle = xmlDoc.CreateElement("ownedParameterSet");
                ReflexWriteChildAttribute(itemEle, item);
                xmlEle.AppendChild(itemEle);
            }
        }

        private void SetBehavioralFeatureAttribute(BehavioralFeature model, XmlNode node)
        {
            string strValue = null;
            if (TryGetPropertyValue<BehavioralFeature>(a => a.isAbstract, node, out strValue) == true)
            {
                // bool.Parse accepts the "True" written by the writer in any letter case; a value
                // it cannot parse throws out of this method.
                model.setIsAbstract(bool.Parse(strValue));
            }
            if (TryGetPropertyValue<BehavioralFeature>(a => a.concurrency, node, out strValue) == true)
            {
                // Enum.Parse is case-sensitive here and expects the member name that ToString
                // produced in the writer; an unknown name throws out of this method.
                model.setConcurrency((CallConcurrencyKind)Enum.Parse(typeof(CallConcurrencyKind), strValue));
            }
            // The feature reader runs after this type's own attributes are read, the reverse of
            // the writer, which calls the feature writer first.
            SetFeatureAttribute(model, node);
        }

    }
}
