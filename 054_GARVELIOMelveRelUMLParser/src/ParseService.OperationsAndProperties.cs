/*
 * Converts UML operations, operation template parameters, parameters, parameter sets, properties,
 * redefinable elements and redefinable template signatures into XMI-style XML attributes and child
 * elements on a given XmlElement. It also reads a few Property and RedefinableElement attributes
 * back from an XmlNode. Each writer first optionally writes the type attribute, then calls the
 * writer for the element's base kind, then appends its own attributes and children to the same
 * element. All writers build nodes through the shared xmlDoc field. Many values are written only
 * when they differ from a default or when NeedOutput allows the feature. The readers parse
 * whichever attributes are present, then pass the node to the base kind's setter.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Xml;
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Interface;
using GARVELIO.MelveRel.UMLSyntax.CommonBehavior;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;
using GARVELIO.MelveRel.UMLSyntax.Classification;

namespace GARVELIO.MelveRel.UMLParser
{
    /// <summary>
    /// 解析服务
    /// </summary>
    public partial class ParseService
    {
        /// <summary>
        /// Writes an Operation onto xmlEle. Passing writeTypeFlag false skips the type attribute.
        /// Unlike the Property writer, this one writes the type attribute whenever the flag is
        /// true, whatever the runtime subtype. Parameterable-element data is written before
        /// anything specific to Operation.
        /// </summary>
        private void WriteOperationAttribute(XmlElement xmlEle, Operation obj, bool writeTypeFlag = true)
        {
            if (writeTypeFlag == true)
                WriteXmiTypeAttribute(xmlEle, obj);
            WriteParameterableElementAttribute(xmlEle, obj);
            // isQuery is written only when it is true, so a false value produces no attribute at
            // all.
            if (obj.isQuery == true)
            {
                var xmlAtt = xmlDoc.CreateAttribute(GetPropertyName<Operation>(a => a.isQuery));
                xmlAtt.Value = obj.isQuery.ToString();
                xmlEle.Attributes.Append(xmlAtt);
            }
            // Each NeedOutput gate decides whether the feature is written at all; only after that
            // does the value test run. Here only a true isOrdered is emitted.
            if (NeedOutput<Operation>(a => a.isOrdered) == true)
            {
                if (obj.isOrdered == true)
                {
                    var xmlAtt = xmlDoc.CreateAttribute(GetPropertyName<Operation>(a => a.isOrdered));
                    xmlAtt.Value = obj.isOrdered.ToString();
                    xmlEle.Attributes.Append(xmlAtt);
                }
            }

            if (NeedOutput<Operation>(a => a.isUnique) == true)
            {
                // This test runs the other way from the boolean checks above: isUnique is written
                // only when it is false, so true is the state that leaves no attribute.
                if (obj.isUnique == false)
                {
                    var xmlAtt = xmlDoc.CreateAttribute(GetPropertyName<Operation>(a => a.isUnique));
                    xmlAtt.Value = obj.isUnique.ToString();
                    xmlEle.Attributes.Append(xmlAtt);
                }
            }

            if (NeedOutput<Operation>(a => a.lower) == true)
            {
                // lower is emitted only when it is nonzero. For example, lower 1 produces an
                // attribute with value "1", while lower 0 produces none.
                if (obj.lower != 0)
                {
                    var xmlAtt = xmlDoc.CreateAttribute(GetPropertyName<Operation>(a => a.lower));
                    xmlAtt.Value = obj.lower.ToString();
                    xmlEle.Attributes.Append(xmlAtt);
                }
            }
            if (NeedOutput<Operation>(a => a.upper) == true)
            {
                // upper is handed to WriteUnlimitedNaturalAttribute, which chooses the attribute
                // name and format for the unlimited-natural value itself.
                if (obj.upper != null)
                {
                    WriteUnlimitedNaturalAttribute(xmlEle, obj.upper);
                }
            }
            // bodyCondition has no NeedOutput gate, unlike the neighbouring features. It is stored
            // as a single reference string built by GetTempAttributeValue rather than as a nested
            // element.
            if (obj.bodyCondition != null)
            {
                var xmlAtt = xmlDoc.CreateAttribute(GetPropertyName<Operation>(a => a.bodyCondition));
                xmlAtt.Value = GetTempAttributeValue(obj.bodyCondition);
                xmlEle.Attributes.Append(xmlAtt);
            }
            if (NeedOutput<Operation>(a => a.class_) == true)
            {
                if (obj.class_ != null)
                {
                    var xmlAtt = xmlDoc.CreateAttribute(GetPropertyName<Operation>(a => a.class_));
                    xmlAtt.Value = GetTempAttributeValue(obj.class_);
                    xmlEle.Attributes.Append(xmlAtt);
                }
            }
            if (NeedOutput<Operation>(a => a.datatype) == true)
            {
                if (obj.datatype != null)
                {
                    var xmlAtt = xmlDoc.CreateAttribute(GetPropertyName<Operation>(a => a.datatype));
                    xmlAtt.Value = GetTempAttributeValue(obj.datatype);
                    xmlEle.Attributes.Append(xmlAtt);
                }
            }
            if (NeedOutput<Operation>(a => a.interface_) == true)
            {
                if (obj.interface_ != null)
                {
                    var xmlAtt = xmlDoc.CreateAttribute(GetPropertyName<Operation>(a => a.interface_));
                    xmlAtt.Value = GetTempAttributeValue(obj.interface_);
                    xmlEle.Attributes.Append(xmlAtt);
                }
            }
            if (NeedOutput<Operation>(a => a.templateParameter) == true)
            {
                if (obj.templateParameter != null)
                {
                    var xmlAtt = xmlDoc.CreateAttribute(GetPropertyName<Operation>(a => a.templateParameter));
                    xmlAtt.Value = GetTempAttributeValue(obj.templateParameter);
                    xmlEle.Attributes.Append(xmlAtt);
                }
            }
            // WriteRefAttOrChildNode decides whether type becomes an attribute or a child element
            // named "type".
            if (obj.type != null)
            {
                WriteRefAttOrChildNode(obj.type, xmlEle, "type");
            }
            // Owned parameters are written as full child elements through the reflective
            // dispatcher. The postcondition, precondition, raisedException and redefinedOperation
            // lists below are written only as idref children. These collections are iterated with
            // no null check, so they must be non-null.
            foreach (var item in obj.ownedParameter)
            {
                var xmlCEle = xmlDoc.CreateElement("ownedParameter");
                ReflexWriteChildAttribute(xmlCEle, item, true);
                xmlEle.AppendChild(xmlCEle);
            }
            // Each postcondition becomes its own child element carrying only an idref to the
            // constraint, not the constraint's content.
            foreach (var item in obj.postcondition)
            {
                var xmlCEle = xmlDoc.CreateElement("postcondition");
                WriteIdrefAttribute(xmlCEle, GetTempAttributeValue(item));
                xmlEle.AppendChild(xmlCEle);
            }
            foreach (var item in obj.precondition)
            {
                var xmlCEle = xmlDoc.CreateElement("precondition");
                WriteIdrefAttribute(xmlCEle, GetTempAttributeValue(item));
                xmlEle.AppendChild(xmlCEle);
            }
            foreach (var item in obj.raisedException)
            {
                var xmlCEle = xmlDoc.CreateElement("raisedException");
                WriteIdrefAttribute(xmlCEle, GetTempAttributeValue(item));
                xmlEle.AppendChild(xmlCEle);
            }
            foreach (var item in obj.redefinedOperation)
            {
                var xmlCEle = xmlDoc.CreateElement("redefinedOperation");
                WriteIdrefAttribute(xmlCEle, GetTempAttributeValue(item));
                xmlEle.AppendChild(xmlCEle);
            }
            // isAbstract, like the other flags, appears only when true.
            if (obj.isAbstract == true)
            {
                var xmlAtt = xmlDoc.CreateAttribute(GetPropertyName<Operation>(a => a.isAbstract));
                xmlAtt.Value = obj.isAbstract.ToString();
                xmlEle.Attributes.Append(xmlAtt);
            }
            // concurrency is always written, even for the enum's default member. Its value is the
            // enum member's name as given by ToString.
            var attConcurrency = xmlDoc.CreateAttribute(GetPropertyName<Operation>(a => a.concurrency));
            attConcurrency.Value = obj.concurrency.ToString();
            xmlEle.Attributes.Append(attConcurrency);
            // method is the only collection in this method that is checked for null before
            // iteration. Each entry goes through WriteRefAttOrChildNode with an extra true
            // argument.
            if (obj.method != null)
            {
                foreach (var item in obj.method)
                {
                    WriteRefAttOrChildNode(item, xmlEle, "method", true);
                }
            }

            // Owned rules are written as full child elements, in list order, after all the
            // reference children above.
            foreach (var item in obj.ownedRule)
            {
                var xmlCEle = xmlDoc.CreateElement("ownedRule");
                ReflexWriteChildAttribute(xmlCEle, item, true);
                xmlEle.AppendChild(xmlCEle);
            }

            // The name attribute is appended last. Attributes appear in the XML in the order they
            // are appended.
            if (obj.name != null)
            {
                var xmlAtt = xmlDoc.CreateAttribute(GetPropertyName<Operation>(a => a.name));
                xmlAtt.Value = obj.name;
                xmlEle.Attributes.Append(xmlAtt);
            }
        }

        /// <summary>
        /// Writes an OperationTemplateParameter. The type attribute is added only when the runtime
        /// type is exactly OperationTemplateParameter, so a subclass instance gets no type
        /// attribute from this method.
        /// </summary>
        private void WriteOperationTemplateParameterAttribute(XmlElement xmlEle, OperationTemplateParameter obj, bool writeTypeFlag = true)
        {
            if (writeTypeFlag == true)
            {
                if (obj.GetType() == typeof(OperationTemplateParameter))
                    WriteXmiTypeAttribute(xmlEle, obj);
            }
            // Template-parameter data is written first through the base writer, which is called
            // with true.
            WriteTemplateParameterAttribute(xmlEle, obj, true);
            if (obj.parameteredElement != null)
            {
                var xmlAtt = xmlDoc.CreateAttribute(GetPropertyName<OperationTemplateParameter>(a => a.parameteredElement));
                // parameteredElement is written as one reference attribute rather than as a nested
                // element.
                xmlAtt.Value = GetTempAttributeValue(obj.parameteredElement);
                xmlEle.Attributes.Append(xmlAtt);
            }
        }

        /// <summary>
        /// Writes a Parameter. Connectable-element data is written first, then the parameter's own
        /// attributes and children are added.
        /// </summary>
        private void WriteParameterAttribute(XmlElement xmlEle, Parameter obj, bool writeTypeFlag = true)
        {
            if (writeTypeFlag == true)
                WriteXmiTypeAttribute(xmlEle, obj);
            WriteConnectableElementAttribute(xmlEle, obj, true);
            // direction is written only when it is not the enum's zero value. Underscores are
            // stripped from the enum name, so a member name containing "_" is written without it.
            if (obj.direction != 0)
            {
                var xmlAtt = xmlDoc.CreateAttribute(GetPropertyName<Parameter>(a => a.direction));
                xmlAtt.Value = obj.direction.ToString().Replace("_", string.Empty);
                xmlEle.Attributes.Append(xmlAtt);
            }
            if (obj.defaultValue != null)
            {
                // The child element's name comes from GetPropertyName for defaultValue. Its
                // content is written by the reflective dispatcher for the value's actual type.
                var xmlCEle = xmlDoc.CreateElement(GetPropertyName<Parameter>(a => a.defaultValue));
                ReflexWriteChildAttribute(xmlCEle, obj.defaultValue, true);
                xmlEle.AppendChild(xmlCEle);
            }
            // effect, like Operation.concurrency, is always written from the enum name with no
            // default test.
            var attEffect = xmlDoc.CreateAttribute(GetPropertyName<Parameter>(a => a.effect));
            attEffect.Value = obj.effect.ToString();
            xmlEle.Attributes.Append(attEffect);
            if (obj.isException == true)
            {
                var attIsException = xmlDoc.CreateAttribute(GetPropertyName<Parameter>(a => a.isException));
                attIsException.Value = obj.isException.ToString();
                xmlEle.Attributes.Append(attIsException);
            }
            if (obj.isStream == true)
            {
                var attIsStream = xmlDoc.CreateAttribute(GetPropertyName<Parameter>(a => a.isStream));
                attIsStream.Value = obj.isStream.ToString();
                xmlEle.Attributes.Append(attIsStream);
            }
            // Each parameter set is written as a full child element, so its content is nested
            // inside the parameter.
            foreach (var item in obj.parameterSet)
            {
                var xmlCEle = xmlDoc.CreateElement("parameterSet");
                ReflexWriteChildAttribute(xmlCEle, item, true);
                xmlEle.AppendChild(xmlCEle);
            }
            // upperValue and lowerValue are written as nested value elements, not as plain
            // attributes, so their own type and content are kept.
            if (obj.upperValue != null)
            {
                var xmlCEle = xmlDoc.CreateElement("upperValue");
                ReflexWriteChildAttribute(xmlCEle, obj.upperValue, true);
                xmlEle.AppendChild(xmlCEle);
            }
            if (obj.lowerValue != null)
            {
                var xmlCEle = xmlDoc.CreateElement("lowerValue");
                ReflexWriteChildAttribute(xmlCEle, obj.lowerValue, true);
                xmlEle.AppendChild(xmlCEle);
            }
        }

        /// <summary>
        /// Writes a ParameterSet: named-element data first, then condition and parameter, each as a
        /// single reference attribute from GetTempAttributeValue.
        /// </summary>
        private void WriteParameterSetAttribute(XmlElement xmlEle, ParameterSet obj, bool writeTypeFlag = true)
        {
            if (writeTypeFlag == true)
                WriteXmiTypeAttribute(xmlEle, obj);
            WriteNamedElementAttribute(xmlEle, obj);
            if (obj.condition != null)
            {
                var xmlAtt = xmlDoc.CreateAttribute(GetPropertyName<ParameterSet>(a => a.condition));
                xmlAtt.Value = GetTempAttributeValue(obj.condition);
                xmlEle.Attributes.Append(xmlAtt);
            }
            if (obj.parameter != null)
            {
                var xmlAtt = xmlDoc.CreateAttribute(GetPropertyName<ParameterSet>(a => a.parameter));
                xmlAtt.Value = GetTempAttributeValue(obj.parameter);
                xmlEle.Attributes.Append(xmlAtt);
            }
        }

        /// <summary>
        /// Writes a Property. As in the template-parameter writer, the type attribute is added only
        /// when the runtime type is exactly Property.
        /// </summary>
        private void WritePropertyAttribute(XmlElement xmlEle, Property obj, bool writeTypeFlag = true)
        {
            if (writeTypeFlag == true)
            {
                if (obj.GetType() == typeof(Property))
                    WriteXmiTypeAttribute(xmlEle, obj);
            }
            // Structural-feature data is written first, so Property-specific attributes follow it
            // on the same element.
            WriteStructuralFeatureAttribute(xmlEle, obj);

            // Each boolean flag below appears only when it is true; false leaves no attribute.
            if (obj.isComposite == true)
            {
                var xmlAtt = xmlDoc.CreateAttribute(GetPropertyName<Property>(a => a.isComposite));
                xmlAtt.Value = obj.isComposite.ToString();
                xmlEle.Attributes.Append(xmlAtt);
            }
            if (obj.isDerived == true)
            {
                var xmlAtt = xmlDoc.CreateAttribute(GetPropertyName<Property>(a => a.isDerived));
                xmlAtt.Value = obj.isDerived.ToString();
                xmlEle.Attributes.Append(xmlAtt);
            }
            if (obj.isDerivedUnion == true)
            {
                var xmlAtt = xmlDoc.CreateAttribute(GetPropertyName<Property>(a => a.isDerivedUnion));
                xmlAtt.Value = obj.isDerivedUnion.ToString();
                xmlEle.Attributes.Append(xmlAtt);
            }
            if (obj.isID == true)
            {
                var xmlAtt = xmlDoc.CreateAttribute(GetPropertyName<Property>(a => a.isID));
                xmlAtt.Value = obj.isID.ToString();
                xmlEle.Attributes.Append(xmlAtt);
            }
            if (obj.isNavigable == true)
            {
                var xmlAtt = xmlDoc.CreateAttribute(GetPropertyName<Property>(a => a.isNavigable));
                xmlAtt.Value = obj.isNavigable.ToString();
                xmlEle.Attributes.Append(xmlAtt);
            }

            // aggregation is written by enum name, and only when it is not the zero member.
            if (obj.aggregation != 0)
            {
                var xmlAtt = xmlDoc.CreateAttribute(GetPropertyName<Property>(a => a.aggregation));
                xmlAtt.Value = obj.aggregation.ToString();
                xmlEle.Attributes.Append(xmlAtt);
            }
            // association may become an attribute or a child element, depending on
            // WriteRefAttOrChildNode.
            if (obj.association != null)
            {
                WriteRefAttOrChildNode(obj.association, xmlEle, "association");
            }
            if (NeedOutput<Property>(a => a.class_) == true)
            {
                if (obj.class_ != null)
                {
                    // Here the attribute name is the literal "class" rather than one derived
                    // through GetPropertyName. The datatype and interface attributes below are
                    // named the same way.
                    var xmlAtt = xmlDoc.CreateAttribute("class");
                    xmlAtt.Value = GetTempAttributeValue(obj.class_);
                    xmlEle.Attributes.Append(xmlAtt);
                }
            }
            if (NeedOutput<Property>(a => a.datatype) == true)
            {
                if (obj.datatype != null)
                {
                    var xmlAtt = xmlDoc.CreateAttribute("datatype");
                    xmlAtt.Value = GetTempAttributeValue(obj.datatype);
                    xmlEle.Attributes.Append(xmlAtt);
                }
            }
            // defaultValue becomes a nested element named by GetPropertyName, with its content
            // written reflectively.
            if (obj.defaultValue != null)
            {
                var xmlCEle = xmlDoc.CreateElement(GetPropertyName<Property>(a => a.defaultValue));
                ReflexWriteChildAttribute(xmlCEle, obj.defaultValue, true);
                xmlEle.AppendChild(xmlCEle);
            }
            if (NeedOutput<Property>(a => a.interface_) == true)
            {
                if (obj.interface_ != null)
                {
                    var xmlAtt = xmlDoc.CreateAttribute("interface");
                    xmlAtt.Value = GetTempAttributeValue(obj.interface_);
                    xmlEle.Attributes.Append(xmlAtt);
                }
            }
            // Qualifiers are full child elements. redefinedProperty and subsettedProperty below
            // are written only as idref children.
            foreach (var item in obj.qualifier)
            {
                var xmlCEle = xmlDoc.CreateElement("qualifier");
                ReflexWriteChildAttribute(xmlCEle, item, true);
                xmlEle.AppendChild(xmlCEle);
            }

            foreach (var item in obj.redefinedProperty)
            {
                var xmlCEle = xmlDoc.CreateElement("redefinedProperty");
                WriteIdrefAttribute(xmlCEle, GetTempAttributeValue(item));
                xmlEle.AppendChild(xmlCEle);
            }
            foreach (var item in obj.subsettedProperty)
            {
                var xmlCEle = xmlDoc.CreateElement("subsettedProperty");
                WriteIdrefAttribute(xmlCEle, GetTempAttributeValue(item));
                xmlEle.AppendChild(xmlCEle);
            }
        }
        /// <summary>
        /// Creates an empty Property and fills it from the node's attributes through
        /// SetPropertyAttribute.
        /// </summary>
        private Property GetProperty(XmlNode node)
        {
            Property model = new Property();
            SetPropertyAttribute(model, node);

            return model;
        }

        /// <summary>
        /// Reads Property attributes from the node; any attribute that is absent leaves the model's
        /// current value unchanged. bool.Parse throws on anything other than "true" or "false" in
        /// any letter case. Enum.Parse throws when the text is not an AggregationKind name, and by
        /// default it matches names case-sensitively.
        /// </summary>
        private void SetPropertyAttribute(Property model, XmlNode node)
        {
            string strValue = null;
            if (TryGetPropertyValue<Property>(a => a.isDerived, node, out strValue) == true)
            {
                model.isDerived = bool.Parse(strValue);
            }
            if (TryGetPropertyValue<Property>(a => a.isReadOnly, node, out strValue) == true)
            {
                // isReadOnly, isID and aggregation are set through setter methods, while the other
                // flags are assigned directly.
                model.setIsReadOnly(bool.Parse(strValue));
            }
            if (TryGetPropertyValue<Property>(a => a.isDerivedUnion, node, out strValue) == true)
            {
                model.isDerivedUnion = bool.Parse(strValue);
            }
            if (TryGetPropertyValue<Property>(a => a.isComposite, node, out strValue) == true)
            {
                model.isComposite = bool.Parse(strValue);
            }
            if (TryGetPropertyValue<Property>(a => a.isID, node, out strValue) == true)
            {
                model.setIsID(bool.Parse(strValue));
            }
            if (TryGetPropertyValue<Property>(a => a.aggregation, node, out strValue) == true)
            {
                model.setAggregation((AggregationKind)Enum.Parse(typeof(AggregationKind), strValue));
            }
            // The base setter runs after the Property-specific attributes. This is the reverse of
            // the writers, which write base data first.
            SetStructuralFeatureAttribute(model, node);
        }

        /// <summary>
        /// Writes RedefinableElement data: named-element data first, isLeaf only when it is true,
        /// then the two NeedOutput-gated collections.
        /// </summary>
        private void WriteRedefinableElementAttribute(XmlElement xmlEle, RedefinableElement obj)
        {
            WriteNamedElementAttribute(xmlEle, obj);
            if (obj.isLeaf == true)
            {
                var xmlAtt = xmlDoc.CreateAttribute(GetPropertyName<RedefinableElement>(a => a.isLeaf));
                xmlAtt.Value = obj.isLeaf.ToString();
                xmlEle.Attributes.Append(xmlAtt);
            }
            if (NeedOutput<RedefinableElement>(a => a.redefinedElement) == true)
            {
                // Redefined elements are written as full child elements through the reflective
                // dispatcher, not as idrefs.
                foreach (var item in obj.redefinedElement)
                {
                    var xmlCEle = xmlDoc.CreateElement("redefinedElement");
                    ReflexWriteChildAttribute(xmlCEle, item, true);
                    xmlEle.AppendChild(xmlCEle);
                }
            }
            if (NeedOutput<RedefinableElement>(a => a.redefinitionContext) == true)
            {
                foreach (var item in obj.redefinitionContext)
                {
                    var xmlCEle = xmlDoc.CreateElement("redefinitionContext");
                    ReflexWriteChildAttribute(xmlCEle, item, true);
                    xmlEle.AppendChild(xmlCEle);
                }
            }
        }

        /// <summary>
        /// Reads isLeaf if it is present, then hands the node to SetNamedElementAttribute. An
        /// isLeaf value that is not a boolean makes bool.Parse throw.
        /// </summary>
        private void SetRedefinableElementAttribute(RedefinableElement model, XmlNode node)
        {
            string strValue = null;
            if (TryGetPropertyValue<RedefinableElement>(a => a.isLeaf, node, out strValue) == true)
            {
                model.setIsLeaf(bool.Parse(strValue));
            }
            SetNamedElementAttribute(model, node);
        }

        /// <summary>
        /// Writes a RedefinableTemplateSignature. The type attribute is added only for the exact
        /// runtime type, followed by redefinable-element data and then the signature's own content.
        /// </summary>
        private void WriteRedefinableTemplateSignatureAttribute(XmlElement xmlEle, RedefinableTemplateSignature obj, bool writeTypeFlag = true)
        {
            if (writeTypeFlag == true)
            {
                if (obj.GetType() == typeof(RedefinableTemplateSignature))
                    WriteXmiTypeAttribute(xmlEle, obj);
            }
            WriteRedefinableElementAttribute(xmlEle, obj);
            if (obj.classifier != null)
            {
                WriteRefAttOrChildNode(obj.classifier, xmlEle, "classifier");
            }
            if (obj.templateSignature != null)
            {
                // The template signature is written into xmlEle itself rather than into a new
                // child element. It is also the only call in this file that passes false to
                // ReflexWriteChildAttribute.
                ReflexWriteChildAttribute(xmlEle, obj.templateSignature, false);
            }
            // Each extended signature is written as an idref-only child element.
            foreach (var item in obj.extendedSignature)
            {
                var xmlCEle = xmlDoc.CreateElement("extendedSignature");
                WriteIdrefAttribute(xmlCEle, GetTempAttributeValue(item));
                xmlEle.AppendChild(xmlCEle);
            }
            // Inherited and owned parameters are written as full child elements. The parameter
            // list that follows is written only as idref children.
            foreach (var item in obj.inheritedParameter)
            {
                var xmlCEle = xmlDoc.CreateElement("inheritedParameter");
                ReflexWriteChildAttribute(xmlCEle, item, true);
                xmlEle.AppendChild(xmlCEle);
            }
            foreach (var item in obj.ownedParameter)
            {
                var xmlCEle = xmlDoc.CreateElement("ownedParameter");
                ReflexWriteChildAttribute(xmlCEle, item, true);
                xmlEle.AppendChild(xmlCEle);
            }
            foreach (var item in obj.parameter)
            {
                var xmlCEle = xmlDoc.CreateElement("parameter");
                WriteIdrefAttribute(xmlCEle, GetTempAttributeValue(item));
                xmlEle.AppendChild(xmlCEle);
            }
        }
    }
}
