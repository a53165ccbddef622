/*
 * Converts UML connector, port, use-case and value-specification model objects into XML elements,
 * and builds a few of them back from XML nodes. Each Write…Attribute method may first stamp an XMI
 * type. It then calls the writer for the parent model type, so inherited members are written
 * before the type's own members. Scalar values and references become attributes on the element,
 * while owned objects and listed references become child elements created through the shared
 * xmlDoc. Get… methods construct an empty model object and pass it with the node to the matching
 * Set… method, which reads values and chains to the parent type's setter. Default values (null,
 * zero, false, empty) are skipped on write.
 */
using System.Xml;
using System.Linq;
using GARVELIO.MelveRel.UMLSyntax;
using GARVELIO.MelveRel.UMLSyntax.StructuredClassifiers;
using GARVELIO.MelveRel.UMLSyntax.UseCases;
using GARVELIO.MelveRel.UMLSyntax.Values;
using GARVELIO.MelveRel.UMLSyntax.Classification;
using GARVELIO.MelveRel.UMLSyntax.CommonBehavior;

namespace GARVELIO.MelveRel.UMLParser
{
    public partial class ParseService
    {
        /// <summary>
        /// Writes a Connector onto xmlEle: an optional XMI type, the inherited feature members,
        /// then kind and type, then the contract, end and redefinedConnector collections in that
        /// order.
        /// </summary>
        void WriteConnectorAttribute(XmlElement xmlEle, Connector obj, bool writeTypeFlag = true)
        {
			if (writeTypeFlag)
			{
				// Compares the exact runtime type rather than using "is", so only a plain
				// Connector gets this XMI type; a subclass instance passed down here stamps
				// nothing, which keeps the subclass's own type from being overwritten.
				if (obj.GetType() == typeof(Connector))
				{
					WriteXmiTypeAttribute(xmlEle,obj, false);
				}
			}

            WriteFeatureAttribute(xmlEle, obj);

            // A zero kind is treated as the default and leaves no attribute, so a reader sees the
            // same result whether kind was zero or never written.
            if (obj.kind            != 0)
            {
                var new_att = xmlDoc.CreateAttribute(GetPropertyName<Connector>(a => a.kind));
                new_att.Value = obj.kind.ToString();

                xmlEle.Attributes.Append(new_att);
            }

            if (obj.type                    != null)
            {
                // type is passed to WriteRefAttOrChildNode with false, while UseCase subjects
                // below pass true.
                WriteRefAttOrChildNode(obj.type, xmlEle, "type", false);
            }

            // Contracts are referenced, not nested: each one becomes its own "contract" child
            // carrying only an idref, and an empty collection adds no children.
            foreach (var item in obj.contract)
            {
                var new_ele = xmlDoc.CreateElement("contract");
                WriteIdrefAttribute(new_ele, GetTempAttributeValue(item));

                xmlEle.AppendChild(new_ele);
            }

            // Ends are owned by the connector, so each one is written in full inside its own "end"
            // child by ReflexWriteChildAttribute rather than as an idref.
            foreach (var item in obj.end)
            {
                var new_ele = xmlDoc.CreateElement("end");
                ReflexWriteChildAttribute(new_ele, item, true);

                xmlEle.AppendChild(new_ele);
            }

            foreach (var item in obj.redefinedConnector)
            {
                var new_ele = xmlDoc.CreateElement("redefinedConnector");
                WriteIdrefAttribute(new_ele, GetTempAttributeValue(item));

                xmlEle.AppendChild(new_ele);
            }

        }

        /// <summary>
        /// Writes a ConnectorEnd: multiplicity members first, then definingEnd and partWithPort as
        /// reference attributes, then role through WriteRefAttOrChildNode.
        /// </summary>
        void WriteConnectorEndAttribute(XmlElement xmlEle, ConnectorEnd obj, bool writeTypeFlag = true)
        {
			if (writeTypeFlag)
			{
				if (obj.GetType() == typeof(ConnectorEnd))
				{
					WriteXmiTypeAttribute(xmlEle,obj, false);
				}
			}

            WriteMultiplicityElementAttribute(xmlEle, obj);

            // definingEnd and partWithPort are stored as attribute strings produced by
            // GetTempAttributeValue, so they name other elements rather than embedding them.
            if (obj.definingEnd            != null)
            {
                var new_att = xmlDoc.CreateAttribute(GetPropertyName<ConnectorEnd>(a => a.definingEnd));
                new_att.Value = GetTempAttributeValue(obj.definingEnd);

                xmlEle.Attributes.Append(new_att);
            }

            if (obj.partWithPort            != null)
            {
                var new_att = xmlDoc.CreateAttribute(GetPropertyName<ConnectorEnd>(a => a.partWithPort));
                new_att.Value = GetTempAttributeValue(obj.partWithPort);

                xmlEle.Attributes.Append(new_att);
            }

            if (obj.role                    != null)
            {
                WriteRefAttOrChildNode(obj.role, xmlEle, "role", false);
            }

        }

        /// <summary>
        /// Builds a fresh ConnectorEnd and calls the SetClassAttribute overload that takes a
        /// ConnectorEnd, which is chosen by the variable's static type.
        /// </summary>
        ConnectorEnd GetConnectorEnd(XmlNode node)
        {
            var obj = new ConnectorEnd();

            SetClassAttribute(obj, node);

            return obj;
        }

        void SetClassAttribute(ConnectorEnd model, XmlNode node)
        {
        }

        /// <summary>
        /// Writes structured-classifier members first, then nests each owned port in an "ownedPort"
        /// child. This method has no writeTypeFlag and never stamps an XMI type itself.
        /// </summary>
        void WriteEncapsulatedClassifierAttribute(XmlElement xmlEle, EncapsulatedClassifier obj)
        {
			WriteStructuredClassifierAttribute(xmlEle,obj);
            foreach (var item in obj.ownedPort)
            {
                var new_ele = xmlDoc.CreateElement("ownedPort");
                ReflexWriteChildAttribute(new_ele, item, true);

                xmlEle.AppendChild(new_ele);
            }
        }

        /// <summary>
        /// Writes a Port as a Property plus the port-specific flags, protocol reference and
        /// redefinedPort idrefs.
        /// </summary>
        void WritePortAttribute(XmlElement xmlEle, Port obj, bool writeTypeFlag = true)
        {
			if (writeTypeFlag)
			{
				if (obj.GetType() == typeof(Port))
				{
					WriteXmiTypeAttribute(xmlEle,obj, false);
				}
			}

            // Passing false stops the Property writer from stamping its own XMI type onto an
            // element that is a Port.
            WritePropertyAttribute(xmlEle, obj, false);

            // Each port flag is written only when true, and bool.ToString produces "True", which
            // bool.Parse in SetPortAttribute reads back. A false flag leaves no attribute, and on
            // read the model field then keeps its default.
            if (obj.isBehavior                              == true)
            {
                var new_att = xmlDoc.CreateAttribute(GetPropertyName<Port>(a => a.isBehavior));
                new_att.Value = obj.isBehavior.ToString();

                xmlEle.Attributes.Append(new_att);
            }

            if (obj.isConjugated                            == true)
            {
                var new_att = xmlDoc.CreateAttribute(GetPropertyName<Port>(a => a.isConjugated));
                new_att.Value = obj.isConjugated.ToString();

                xmlEle.Attributes.Append(new_att);
            }

            if (obj.isService                               == true)
            {
                var new_att = xmlDoc.CreateAttribute(GetPropertyName<Port>(a => a.isService));
                new_att.Value = obj.isService.ToString();

                xmlEle.Attributes.Append(new_att);
            }

            // protocol is written as a reference string in an attribute, not as a nested element.
            if (obj.protocol                                != null)
            {
                var new_att = xmlDoc.CreateAttribute(GetPropertyName<Port>(a => a.protocol));
                new_att.Value = GetTempAttributeValue(obj.protocol);

                xmlEle.Attributes.Append(new_att);
            }

            // Each redefined port becomes a separate "redefinedPort" child holding an idref; order
            // follows the collection.
            foreach (var item in obj.redefinedPort)
            {
                var new_ele = xmlDoc.CreateElement("redefinedPort");
                WriteIdrefAttribute(new_ele, GetTempAttributeValue(item));

                xmlEle.AppendChild(new_ele);
            }

        }

        /// <summary>
        /// Reading mirrors writing: create an empty Port, then let SetPortAttribute fill it from
        /// the node.
        /// </summary>
        Port GetPort(XmlNode node)
        {
            var obj = new Port();

            SetPortAttribute(obj, node);

            return obj;
        }

        /// <summary>
        /// Reads the three port flags, then hands the model to the Property-level setter so
        /// inherited values are filled in too.
        /// </summary>
        void SetPortAttribute(Port model, XmlNode node)
        {
            string att_isBehavior;
            // The lambda names the same member the writer passed to GetPropertyName, so the
            // attribute looked up matches the one written. bool.Parse accepts "True" or "False" in
            // any case and throws FormatException for other text such as "1".
            if (TryGetPropertyValue<Port>(a => a.isBehavior, node, out att_isBehavior)) 
            {
                model.isBehavior = bool.Parse(att_isBehavior);
            }

            string att_isConjugated;
            if (TryGetPropertyValue<Port>(a => a.isConjugated, node, out att_isConjugated)) 
            {
                model.isConjugated = bool.Parse(att_isConjugated);
            }

            string att_isService;
            if (TryGetPropertyValue<Port>(a => a.isService, node, out att_isService)) 
            {
                model.isService = bool.Parse(att_isService);
            }

            // The port's own flags are set before the Property-level setter runs on the same model
            // object.
            SetPropertyAttribute(model, node);
        }

        /// <summary>
        /// Writes classifier members, then nests every owned attribute and then every owned
        /// connector, so attribute children always precede connector children in the output.
        /// </summary>
        void WriteStructuredClassifierAttribute(XmlElement xmlEle, StructuredClassifier obj)
        {
			WriteClassifierAttribute(xmlEle,obj);
            foreach (var item in obj.ownedAttribute)
            {
                var new_ele = xmlDoc.CreateElement("ownedAttribute");
                ReflexWriteChildAttribute(new_ele, item, true);

                xmlEle.AppendChild(new_ele);
            }

            foreach (var item in obj.ownedConnector)
            {
                var new_ele = xmlDoc.CreateElement("ownedConnector");
                ReflexWriteChildAttribute(new_ele, item, true);

                xmlEle.AppendChild(new_ele);
            }

        }

        /// <summary>
        /// An Actor has no members of its own here; after the optional type stamp, everything comes
        /// from the behaviored-classifier writer.
        /// </summary>
        void WriteActorAttribute(XmlElement xmlEle, Actor obj, bool writeTypeFlag = true)
        {
			if (writeTypeFlag)
			{
				if (obj.GetType() == typeof(Actor))
				{
					WriteXmiTypeAttribute(xmlEle,obj, false);
				}
			}

			WriteBehavioredClassifierAttribute(xmlEle,obj);
        }

        Actor GetActor(XmlNode node)
        {
            var obj = new Actor();

            SetActorAttribute(obj, node);

            return obj;
        }

        void SetActorAttribute(Actor model, XmlNode node)
        {
			SetBehavioredClassifierAttribute(model, node);
        }

        /// <summary>
        /// Writes an Extend: directed-relationship members, then extendedCase as an attribute,
        /// condition as a nested child, and extensionLocation as idref children.
        /// </summary>
        void WriteExtendAttribute(XmlElement xmlEle, Extend obj, bool writeTypeFlag = true)
        {
			if (writeTypeFlag)
			{
				if (obj.GetType() == typeof(Extend))
				{
					WriteXmiTypeAttribute(xmlEle,obj, false);
				}
			}

            WriteDirectedRelationshipAttribute(xmlEle, obj);

            if (obj.extendedCase                != null)
            {
                var new_att = xmlDoc.CreateAttribute(GetPropertyName<Extend>(a => a.extendedCase));
                new_att.Value = GetTempAttributeValue(obj.extendedCase);

                xmlEle.Attributes.Append(new_att);
            }

            // condition is an owned object, so it is written in full inside a child whose name
            // comes from GetPropertyName, unlike extensionLocation which uses a fixed name and
            // only an idref.
            if (obj.condition                   != null)
            {
                var new_ele = xmlDoc.CreateElement(GetPropertyName<Extend>(a => a.condition));
                ReflexWriteChildAttribute(new_ele, obj.condition, true);

                xmlEle.AppendChild(new_ele);
            }

            foreach (var item in obj.extensionLocation)
            {
                var new_ele = xmlDoc.CreateElement("extensionLocation");
                WriteIdrefAttribute(new_ele, GetTempAttributeValue(item));

                xmlEle.AppendChild(new_ele);
            }

        }

        /// <summary>
        /// Creates an Extend and fills it through SetExtendAttribute, which reads only the
        /// directed-relationship values.
        /// </summary>
        Extend GetExtend(XmlNode node)
        {
            var obj = new Extend();

            SetExtendAttribute(obj, node);

            return obj;
        }

        void SetExtendAttribute(Extend model, XmlNode node)
        {
			SetDirectedRelationshipAttribute(model, node);
        }

        void WriteExtensionPointAttribute(XmlElement xmlEle, ExtensionPoint obj, bool writeTypeFlag = true)
        {
			if (writeTypeFlag)
			{
				if (obj.GetType() == typeof(ExtensionPoint))
				{
					WriteXmiTypeAttribute(xmlEle,obj, false);
				}
			}

			WriteRedefinableElementAttribute(xmlEle,obj);
        }

        /// <summary>
        /// Creates an ExtensionPoint and fills it through SetExtensionPointAttribute, which chains
        /// to the redefinable-element setter.
        /// </summary>
        ExtensionPoint GetExtensionPoint(XmlNode node)
        {
            var obj = new ExtensionPoint();

            SetExtensionPointAttribute(obj, node);

            return obj;
        }

        void SetExtensionPointAttribute(ExtensionPoint model, XmlNode node)
        {
			SetRedefinableElementAttribute(model, node);
        }

        /// <summary>
        /// Writes an Include: directed-relationship members, then addition as a reference attribute
        /// when it is set.
        /// </summary>
        void WriteIncludeAttribute(XmlElement xmlEle, Include obj, bool writeTypeFlag = true)
        {
			if (writeTypeFlag)
			{
				if (obj.GetType() == typeof(Include))
				{
					WriteXmiTypeAttribute(xmlEle,obj, false);
				}
			}

            WriteDirectedRelationshipAttribute(xmlEle, obj);

            if (obj.addition                != null)
            {
                var new_att = xmlDoc.CreateAttribute(GetPropertyName<Include>(a => a.addition));
                new_att.Value = GetTempAttributeValue(obj.addition);

                xmlEle.Attributes.Append(new_att);
            }

        }

        /// <summary>
        /// Creates an Include and fills it through SetIncludeAttribute, which reads only the
        /// directed-relationship values.
        /// </summary>
        Include GetInclude(XmlNode node)
        {
            var obj = new Include();

            SetIncludeAttribute(obj, node);

            return obj;
        }

        void SetIncludeAttribute(Include model, XmlNode node)
        {
			SetDirectedRelationshipAttribute(model, node);
        }

        /// <summary>
        /// Writes a UseCase: behaviored-classifier members, then owned include, extend and
        /// extensionPoint children, each fully nested, then one subject entry per item.
        /// </summary>
        void WriteUseCaseAttribute(XmlElement xmlEle, UseCase obj, bool writeTypeFlag = true)
        {
			if (writeTypeFlag)
			{
				if (obj.GetType() == typeof(UseCase))
				{
					WriteXmiTypeAttribute(xmlEle,obj, false);
				}
			}

			WriteBehavioredClassifierAttribute(xmlEle,obj);
            // Include, extend and extension-point children take their element names from
            // GetPropertyName on UseCase, so renaming those members changes the XML element names.
            foreach (var item in obj.include)
            {
                var new_ele = xmlDoc.CreateElement(GetPropertyName<UseCase>(a => a.include));
                ReflexWriteChildAttribute(new_ele, item, true);

                xmlEle.AppendChild(new_ele);
            }

            foreach (var item in obj.extend)
            {
                var new_ele = xmlDoc.CreateElement(GetPropertyName<UseCase>(a => a.extend));
                ReflexWriteChildAttribute(new_ele, item, true);

                xmlEle.AppendChild(new_ele);
            }

            foreach (var item in obj.extensionPoint)
            {
                var new_ele = xmlDoc.CreateElement(GetPropertyName<UseCase>(a => a.extensionPoint));
                ReflexWriteChildAttribute(new_ele, item, true);

                xmlEle.AppendChild(new_ele);
            }

            // Each subject is handed to WriteRefAttOrChildNode with true, one call per item, in
            // collection order.
            foreach (var item in obj.subject)
            {
				WriteRefAttOrChildNode(item, xmlEle, "subject", true);
            }

        }

        UseCase GetUseCase(XmlNode node)
        {
            var obj = new UseCase();

            SetUseCaseAttribute(obj, node);

            return obj;
        }

        void SetUseCaseAttribute(UseCase model, XmlNode node)
        {
        }

        /// <summary>
        /// Writes a BooleanTaggedValue: tagged-value members, then the value as element text, and
        /// only when the value is true.
        /// </summary>
        void WriteBooleanTaggedValueAttribute(XmlElement xmlEle, BooleanTaggedValue obj, bool writeTypeFlag = true)
        {
			if (writeTypeFlag)
			{
				if (obj.GetType() == typeof(BooleanTaggedValue))
				{
					WriteXmiTypeAttribute(xmlEle,obj, false);
				}
			}

			WriteTaggedValueAttribute(xmlEle,obj,true);
            if (obj.value                               == true)
            {
                // The child's name comes from StringTaggedValue's value member, so the boolean,
                // element and integer tagged-value writers all use the same element name for their
                // value.
                var new_ele = xmlDoc.CreateElement(GetPropertyName<StringTaggedValue>(a => a.value));
                new_ele.InnerText = obj.value.ToString();

                xmlEle.AppendChild(new_ele);
            }

        }

        /// <summary>
        /// Writes a Duration: value-specification members, then expr fully nested and observation
        /// as an idref child.
        /// </summary>
        void WriteDurationAttribute(XmlElement xmlEle, Duration obj, bool writeTypeFlag = true)
        {
			if (writeTypeFlag)
			{
				if (obj.GetType() == typeof(Duration))
				{
					WriteXmiTypeAttribute(xmlEle,obj, false);
				}
			}

			WriteValueSpecificationAttribute(xmlEle,obj);
            if (obj.expr                                != null)
            {
                var new_ele = xmlDoc.CreateElement("expr");
                ReflexWriteChildAttribute(new_ele, obj.expr, true);

                xmlEle.AppendChild(new_ele);
            }

            if (obj.observation                         != null)
            {
                var new_ele = xmlDoc.CreateElement("observation");
                WriteIdrefAttribute(new_ele, GetTempAttributeValue(obj.observation));

                xmlEle.AppendChild(new_ele);
            }

        }

        /// <summary>
        /// The base writer is called with true, yet it stamps nothing because the exact runtime
        /// type is DurationConstraint, not IntervalConstraint. For example, a DurationConstraint
        /// gets only the type stamped at the top of this method.
        /// </summary>
        void WriteDurationConstraintAttribute(XmlElement xmlEle, DurationConstraint obj, bool writeTypeFlag = true)
        {
			if (writeTypeFlag)
			{
				if (obj.GetType() == typeof(DurationConstraint))
				{
					WriteXmiTypeAttribute(xmlEle,obj, false);
				}
			}

			WriteIntervalConstraintAttribute(xmlEle,obj,true);
            // firstEvent becomes a child element with text "True" only when set; false produces no
            // child.
            if (obj.firstEvent                          == true)
            {
                var new_ele = xmlDoc.CreateElement(GetPropertyName<DurationConstraint>(a => a.firstEvent));
                new_ele.InnerText = obj.firstEvent.ToString();

                xmlEle.AppendChild(new_ele);
            }

            // The IntervalConstraint writer has already written the specification it sees through
            // the cast. A second child is added only when the DurationConstraint's own
            // specification is a different object, so a shared object is never written twice.
            if (obj.specification                       != null && !ReferenceEquals(obj.specification, ((IntervalConstraint)obj).specification))
            {
                var new_ele = xmlDoc.CreateElement(GetPropertyName<DurationConstraint>(a => a.specification));
                ReflexWriteChildAttribute(new_ele, obj.specification, true);

                xmlEle.AppendChild(new_ele);
            }

        }

        /// <summary>
        /// Writes a DurationInterval: the Interval writer runs first, then max and min are appended
        /// as reference attributes.
        /// </summary>
        void WriteDurationIntervalAttribute(XmlElement xmlEle, DurationInterval obj, bool writeTypeFlag = true)
        {
			if (writeTypeFlag)
			{
				if (obj.GetType() == typeof(DurationInterval))
				{
					WriteXmiTypeAttribute(xmlEle,obj, false);
				}
			}

			WriteIntervalAttribute(xmlEle,obj,true);
            // The Interval writer already adds attributes with these same names.
            // XmlAttributeCollection.Append removes an existing attribute of the same name before
            // adding the new one, so each name still appears once on the element.
            if (obj.max                                 != null)
            {
                var new_att = xmlDoc.CreateAttribute(GetPropertyName<DurationInterval>(a => a.max));
                new_att.Value = GetTempAttributeValue(obj.max);

                xmlEle.Attributes.Append(new_att);
            }

            if (obj.min                                 != null)
            {
                var new_att = xmlDoc.CreateAttribute(GetPropertyName<DurationInterval>(a => a.min));
                new_att.Value = GetTempAttributeValue(obj.min);

                xmlEle.Attributes.Append(new_att);
            }

        }

        /// <summary>
        /// Writes a DurationObservation: observation members, then a firstEvent child when true,
        /// then event_ as an idref child.
        /// </summary>
        void WriteDurationObservationAttribute(XmlElement xmlEle, DurationObservation obj, bool writeTypeFlag = true)
        {
			if (writeTypeFlag)
			{
				if (obj.GetType() == typeof(DurationObservation))
				{
					WriteXmiTypeAttribute(xmlEle,obj, false);
				}
			}

			WriteObservationAttribute(xmlEle,obj,true);
            if (obj.firstEvent                          == true)
            {
                var new_ele = xmlDoc.CreateElement(GetPropertyName<DurationObservation>(a => a.firstEvent));
                new_ele.InnerText = obj.firstEvent.ToString();

                xmlEle.AppendChild(new_ele);
            }

            if (obj.event_                              != null)
            {
                var new_ele = xmlDoc.CreateElement(GetPropertyName<DurationObservation>(a => a.event_));
                WriteIdrefAttribute(new_ele, GetTempAttributeValue(obj.event_));

                xmlEle.AppendChild(new_ele);
            }

        }

        /// <summary>
        /// Writes an ElementTaggedValue: tagged-value members, then the referenced element as the
        /// text of a value child rather than as an idref attribute.
        /// </summary>
        void WriteElementTaggedValueAttribute(XmlElement xmlEle, ElementTaggedValue obj, bool writeTypeFlag = true)
        {
			if (writeTypeFlag)
			{
				if (obj.GetType() == typeof(ElementTaggedValue))
				{
					WriteXmiTypeAttribute(xmlEle,obj, false);
				}
			}

			WriteTaggedValueAttribute(xmlEle,obj,true);
            if (obj.value                               != null)
            {
                var new_ele = xmlDoc.CreateElement(GetPropertyName<StringTaggedValue>(a => a.value));
                new_ele.InnerText = GetTempAttributeValue(obj.value);

                xmlEle.AppendChild(new_ele);
            }

        }

        /// <summary>
        /// Writes an Expression: value-specification members, then symbol, then each operand nested
        /// in order.
        /// </summary>
        void WriteExpressionAttribute(XmlElement xmlEle, Expression obj, bool writeTypeFlag = true)
        {
			if (writeTypeFlag)
			{
				if (obj.GetType() == typeof(Expression))
				{
					WriteXmiTypeAttribute(xmlEle,obj, false);
				}
			}

			WriteValueSpecificationAttribute(xmlEle,obj);
            // A null or empty symbol is skipped, so an empty string written in the model reads
            // back as no attribute at all.
            if (!string.IsNullOrEmpty(obj.symbol))
            {
                var new_att = xmlDoc.CreateAttribute(GetPropertyName<Expression>(a => a.symbol));
                new_att.Value = obj.symbol;

                xmlEle.Attributes.Append(new_att);
            }

            // Operands keep their collection order as successive "operand" children, each fully
            // nested.
            foreach (var item in obj.operand)
            {
                var new_ele = xmlDoc.CreateElement("operand");
                ReflexWriteChildAttribute(new_ele, item, true);

                xmlEle.AppendChild(new_ele);
            }

        }

        /// <summary>
        /// Writes an IntegerTaggedValue, putting the value in child element text. For example, 5
        /// produces a child with text "5", while 0 produces no child.
        /// </summary>
        void WriteIntegerTaggedValueAttribute(XmlElement xmlEle, IntegerTaggedValue obj, bool writeTypeFlag = true)
        {
			if (writeTypeFlag)
			{
				if (obj.GetType() == typeof(IntegerTaggedValue))
				{
					WriteXmiTypeAttribute(xmlEle,obj, false);
				}
			}

			WriteTaggedValueAttribute(xmlEle,obj,true);
            if (obj.value                               != 0)
            {
                var new_ele = xmlDoc.CreateElement(GetPropertyName<StringTaggedValue>(a => a.value));
                new_ele.InnerText = obj.value.ToString();

                xmlEle.AppendChild(new_ele);
            }

        }

        /// <summary>
        /// Writes an Interval: value-specification members, then max and min as reference
        /// attributes whose names come from DurationInterval's members, so both interval kinds
        /// share attribute names.
        /// </summary>
        void WriteIntervalAttribute(XmlElement xmlEle, Interval obj, bool writeTypeFlag = true)
        {
			if (writeTypeFlag)
			{
				if (obj.GetType() == typeof(Interval))
				{
					WriteXmiTypeAttribute(xmlEle,obj, false);
				}
			}

			WriteValueSpecificationAttribute(xmlEle,obj);
            if (obj.max                                 != null)
            {
                var new_att = xmlDoc.CreateAttribute(GetPropertyName<DurationInterval>(a => a.max));
                new_att.Value = GetTempAttributeValue(obj.max);

                xmlEle.Attributes.Append(new_att);
            }

            if (obj.min                                 != null)
            {
                var new_att = xmlDoc.CreateAttribute(GetPropertyName<DurationInterval>(a => a.min));
                new_att.Value = GetTempAttributeValue(obj.min);

                xmlEle.Attributes.Append(new_att);
            }

        }

        /// <summary>
        /// Writes an IntervalConstraint: constraint members, then the specification fully nested
        /// under the name taken from DurationConstraint's specification member.
        /// </summary>
        void WriteIntervalConstraintAttribute(XmlElement xmlEle, IntervalConstraint obj, bool writeTypeFlag = true)
        {
			if (writeTypeFlag)
			{
				if (obj.GetType() == typeof(IntervalConstraint))
				{
					WriteXmiTypeAttribute(xmlEle,obj, false);
				}
			}

			WriteConstraintAttribute(xmlEle,obj,true);
            if (obj.specification                       != null)
            {
                var new_ele = xmlDoc.CreateElement(GetPropertyName<DurationConstraint>(a => a.specification));
                ReflexWriteChildAttribute(new_ele, obj.specification, true);

                xmlEle.AppendChild(new_ele);
            }

        }
    }
}
