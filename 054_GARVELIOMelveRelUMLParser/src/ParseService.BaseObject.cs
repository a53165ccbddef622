/*
 * Writes and reads the identity attributes kept on a UMLObject: the XMI id, an href and an
 * xmi:Namespace value. Each is written only when non-empty and set only when present on the node.
 */
using System.Xml;
using GARVELIO.MelveRel.UMLSyntax.Additional;
using GARVELIO.MelveRel.UMLSyntax.BaseObject;

namespace GARVELIO.MelveRel.UMLParser
{
    public partial class ParseService
    {
        private void WriteUMLObjectAttribute(XmlNode xmlEle, UMLObject obj)
        {
            //XmiId
            string tempValue = obj.getXmiId();
            if (!string.IsNullOrEmpty(tempValue))
            {
                // The id is bound to the XMI namespace URI under the xmi prefix, so the reader
                // finds it under the qualified name "xmi:id".
                XmlAttribute attrA = xmlDoc.CreateAttribute("xmi", "id", "http://www.omg.org/spec/XMI/20131001");
                attrA.Value = tempValue;
                xmlEle.Attributes.Append(attrA);
            }

            //href
            tempValue = obj.getHref();
            if (!string.IsNullOrEmpty(tempValue))
            {
                XmlAttribute attrA = xmlDoc.CreateAttribute("href");
                attrA.Value = tempValue;
                xmlEle.Attributes.Append(attrA);
            }

            //xmiNamespace
            tempValue = obj.getXmiNamespace();
            if (!string.IsNullOrEmpty(tempValue))
            {
                // xmi:Namespace is created from its qualified name alone, without a namespace URI
                // argument.
                XmlAttribute attrA = xmlDoc.CreateAttribute("xmi:Namespace");
                attrA.Value = tempValue;
                xmlEle.Attributes.Append(attrA);
            }
        }

        private void SetUMLObjectAttribute(UMLObject model, XmlNode node)
        {
            //XmiId
            if (TryGetPropertyValue("xmi:id", node, out string xmiId)) model.setXmiId(xmiId);

            //href
            if (TryGetPropertyValue("href", node, out string href)) model.setHref(href);

            //xmiNamespace
            if (TryGetPropertyValue("xmi:Namespace", node, out string xmiNamespace)) model.setXmiNamespace(xmiNamespace);
        }
    }
}
