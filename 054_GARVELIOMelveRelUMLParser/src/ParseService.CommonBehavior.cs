/*
 * Serializes UML slots, structural features, behaviors, events, triggers, abstractions, comments
 * and constraints into XMI elements, and builds the matching model objects back from XML nodes.
 * Every writer adds attributes and child elements to a given XmlElement through the shared xmlDoc.
 * It first calls the writer of the parent metaclass, so inherited properties come out before the
 * class's own. xmi:type is added only when the object's runtime type matches the writer's class
 * exactly. References to other model objects go through GetTempAttributeValue, written either as
 * an attribute or as a child element carrying an idref. The Get methods create an empty model and
 * hand it to a Set method, which mostly just delegates up the same inheritance chain.
 */
using MelveRel.AppFrame.Core;
using MelveRel.AppFrame.Core.Extends;
using MelveRel.AppFrame.Interface;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Xml;
using GARVELIO.MelveRel.UMLSyntax;
using GARVELIO.MelveRel.UMLSyntax.BaseObject;
using GARVELIO.MelveRel.UMLSyntax.Classification;
using GARVELIO.MelveRel.UMLSyntax.CommonBehavior;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;
using GARVELIO.MelveRel.UMLSyntax.Values;
using static MelveRel.AppFrame.Core.Extends.DataExtends;

namespace GARVELIO.MelveRel.UMLParser
{
    public partial class ParseService
    {
        #region ===============以下为插槽、公共行为（行为、事件、触发器）、注释和约束的序列化和反序列化相关===============
        /// <summary>
        /// 写入特性集
        /// </summary>
        /// <param name="xmlEle"></param>
        /// <param name="obj"></param>
        /// <param name="writeTypeFlag"></param>
        private void WriteSlotAttribute(XmlElement xmlEle, Slot obj, bool writeTypeFlag = true)
        {
            // Callers pass false when they have already written xmi:type or want none, which skips
            // the type step entirely.
            if (writeTypeFlag)
            {
                // The exact-type test means an object whose runtime type is a subclass of Slot
                // gets no xmi:type from this method, so only one type attribute is ever emitted
                // per element.
                if (obj.GetType() == typeof(Slot))//因为要对标的派生类有自己的xmi:type，而基类没有xmi:type
                    WriteXmiTypeAttribute(xmlEle, obj, false);
            }

            // Element-level attributes are written before definingFeature and the values, so they
            // appear first on the element.
            WriteElementAttribute(xmlEle, obj);
            // definingFeature is written only when it is set and its xmi id resolves to a data
            // item in the current work. If the lookup fails, nothing at all is written for it.
            if (obj.definingFeature != null)
            {
                string xmiId = obj.definingFeature.getXmiId();
                // The qualified name of the referenced item picks one of three encodings below:
                // profile property, requirements customization property, or a plain local
                // reference.
                var aimString = DataExtends.QualifiedName(SingleApp.Instance().CurrentWork, xmiId);
                if (DataExtends.TryGetDataItem(SingleApp.Instance().CurrentWork, xmiId, out DataItem targetItem))
                {
                    // A feature that lives in the SysML profile becomes a child element whose href
                    // points into the external SysML profile document by xmi id. An extension node
                    // under it records the qualified name as referentPath with referentType
                    // Property.
                    if (aimString.StartsWith("SysML_Profile::"))
                    {
                        var definingFeature = xmlDoc.CreateElement("definingFeature");
                        xmlEle.AppendChild(definingFeature);
                        definingFeature.SetAttribute("href", "http://www.omg.org/spec/SysML/20181001/SysML.xmi#" + xmiId);

                        var modelExtension = WriteExtensionNode();
                        definingFeature.AppendChild(modelExtension);

                        var referenceExtension = xmlDoc.CreateElement("referenceExtension");
                        referenceExtension.SetAttribute("referentPath", aimString);
                        referenceExtension.SetAttribute("referentType", "Property");
                        modelExtension.AppendChild(referenceExtension);
                    }
                    else if (aimString.StartsWith("RequirementPlugin::"))
                    {
                        // A feature from the requirement plugin also becomes a child element, but
                        // its href targets the requirements customization file plus the xmi id.
                        var definingFeature = xmlDoc.CreateElement("definingFeature");
                        xmlEle.AppendChild(definingFeature);
                        definingFeature.SetAttribute("href", "MD Customization for Requirements.mdzip#" + xmiId);

                        var modelExtension = WriteExtensionNode();
                        definingFeature.AppendChild(modelExtension);

                        var referenceExtension = xmlDoc.CreateElement("referenceExtension");
                        // The plugin prefix is rewritten to the customization name. For example,
                        // "RequirementPlugin::Metric::Unit" becomes "MD Customization for
                        // Requirements::Unit" as the referentPath.
                        var referentPath = aimString.Replace("RequirementPlugin::Metric", "MD Customization for Requirements");
                        referenceExtension.SetAttribute("referentPath", referentPath);
                        referenceExtension.SetAttribute("referentType", "Property");
                        modelExtension.AppendChild(referenceExtension);
                    }
                    else
                    {
                        // Any other resolved feature is an ordinary model reference, written as an
                        // attribute named after the property and holding the temp reference value.
                        var definingFeature = xmlDoc.CreateAttribute(GetPropertyName((Slot a) => a.definingFeature));
                        definingFeature.Value = GetTempAttributeValue(obj.definingFeature);
                        xmlEle.Attributes.Append(definingFeature);
                    }
                }
            }

            // Each slot value is written as its own "value" child through the reflection-based
            // writer, in list order.
            foreach (var item in obj.value)
            {
                XmlElement value = xmlDoc.CreateElement("value");
                ReflexWriteChildAttribute(value, item);
                xmlEle.AppendChild(value);
            }
        }

        /// <summary>
        /// 读取图元
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private Slot GetSlot(XmlNode node)
        {
            // Reading a slot fills only Element-level attributes. definingFeature and the values
            // are not restored from the node here.
            Slot model = new Slot();
            SetSlotAttribute(model, node);
            return model;
        }
        /// <summary>
        /// Delegates straight to the Element setter, so no slot-specific field is read.
        /// </summary>
        private void SetSlotAttribute(Slot model, XmlNode node)
        {
            SetElementAttribute(model, node);
        }

        /// <summary>
        /// 写入特性集
        /// </summary>
        /// <param name="xmlEle"></param>
        /// <param name="obj"></param>
        private void WriteStructuralFeatureAttribute(XmlElement xmlEle, StructuralFeature obj)
        {
            // Feature attributes are written first, then the structural-feature specifics.
            WriteFeatureAttribute(xmlEle, obj);
            // isReadOnly is written only when true. The default false is left out of the output.
            if (obj.isReadOnly != false)
            {
                var isReadOnlyAttribute = xmlDoc.CreateAttribute(GetPropertyName((StructuralFeature a) => a.isReadOnly));
                isReadOnlyAttribute.Value = obj.isReadOnly.ToString();
                xmlEle.Attributes.Append(isReadOnlyAttribute);
            }
            if (obj.type != null)
            {
                // The type may come out as a reference attribute or as a nested child, depending
                // on WriteRefAttOrChildNode.
                WriteRefAttOrChildNode(obj.type, xmlEle, "type");
            }

            if (obj.lowerValue != null)
            {
                // lowerValue is a direct child of the feature element.
                XmlElement lowerValue = xmlDoc.CreateElement("lowerValue");
                ReflexWriteChildAttribute(lowerValue, obj.lowerValue);
                xmlEle.AppendChild(lowerValue);
            }
            if (obj.upperValue != null)
            {
                // upperValue is not a direct child. It is nested as extension node, then
                // modelExtension, then upperValue. The local named defaultValue holds the
                // extension node.
                XmlElement defaultValue = WriteExtensionNode();
                xmlEle.AppendChild(defaultValue);

                XmlElement modelExtension = xmlDoc.CreateElement("modelExtension");
                defaultValue.AppendChild(modelExtension);

                XmlElement upperValue = xmlDoc.CreateElement("upperValue");
                ReflexWriteChildAttribute(upperValue, obj.upperValue);
                modelExtension.AppendChild(upperValue);
            }
        }

        /// <summary>
        /// 读取图元
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private void SetStructuralFeatureAttribute(StructuralFeature model, XmlNode node)
        {
        }

        /// <summary>
        /// 写入特性集
        /// </summary>
        /// <param name="xmlEle"></param>
        /// <param name="obj"></param>
        /// <param name="writeTypeFlag"></param>
        private void WriteSubstitutionAttribute(XmlElement xmlEle, Substitution obj, bool writeTypeFlag = true)
        {
            // Same exact-type rule as the other writers: a subclass of Substitution gets no
            // xmi:type here.
            if (writeTypeFlag)
            {
                if (obj.GetType() == typeof(Substitution))//因为要对标的派生类有自己的xmi:type，而基类没有xmi:type
                    WriteXmiTypeAttribute(xmlEle, obj, false);
            }
            // Passing false keeps the Realization writer from adding a type attribute of its own,
            // because the Substitution type has already been decided above.
            WriteRealizationAttribute(xmlEle, obj, false);

            if (obj.contract != null)
            {
                // The contract is written after the realization data, as an attribute or a child
                // depending on WriteRefAttOrChildNode.
                WriteRefAttOrChildNode(obj.contract, xmlEle, "contract");
            }
        }

        private void WriteAnyReceiveEventAttribute(XmlElement xmlEle, AnyReceiveEvent obj, bool writeTypeFlag = true)
        {
            if (writeTypeFlag)
            {
                // Only an object that is exactly an AnyReceiveEvent gets its xmi:type here;
                // everything else comes from the MessageEvent chain.
                if (obj.GetType() == typeof(AnyReceiveEvent))
                    WriteXmiTypeAttribute(xmlEle, obj, false);
            }
            WriteMessageEventAttribute(xmlEle, obj);
        }

        private void WriteBehaviorAttribute(XmlElement xmlEle, Behavior obj)
        {
            // Behavior serializes everything a Class has first, through the Class writer called
            // with true.
            WriteClass_Attribute(xmlEle, obj, true);
            // isReentrant is written only when false. For example, a behavior with isReentrant
            // true produces no attribute, while false produces isReentrant="False".
            if (!obj.isReentrant)
            {
                var isReentrantAttribute = xmlDoc.CreateAttribute(GetPropertyName((Behavior a) => a.isReentrant));
                isReentrantAttribute.Value = obj.isReentrant.ToString();
                xmlEle.Attributes.Append(isReentrantAttribute);
            }
            if (obj.specification != null)
            {
                // The specification is written as an attribute or a child depending on
                // WriteRefAttOrChildNode, with an extra false flag passed.
                WriteRefAttOrChildNode(obj.specification, xmlEle, "specification", false);
            }
            // The context is emitted only when NeedOutput allows the property and a context is
            // set. It is then written as a full nested child, not as a reference.
            if (NeedOutput((Behavior a) => a.context))
            {
                if (obj.context != null)
                {
                    XmlElement context = xmlDoc.CreateElement("context");
                    ReflexWriteChildAttribute(context, obj.context);
                    xmlEle.AppendChild(context);
                }
            }
            // Owned parameters are serialized in full, one child per parameter, in list order.
            foreach (var item in obj.ownedParameter)
            {
                XmlElement ownedParameter = xmlDoc.CreateElement("ownedParameter");
                ReflexWriteChildAttribute(ownedParameter, item);
                xmlEle.AppendChild(ownedParameter);
            }
            // Postconditions and preconditions are only referenced, through an idref child, so the
            // constraints themselves must be serialized where they are owned. All postconditions
            // come before all preconditions.
            foreach (var item in obj.postcondition)
            {
                XmlElement postcondition = xmlDoc.CreateElement("postcondition");
                WriteIdrefAttribute(postcondition, GetTempAttributeValue(item));
                xmlEle.AppendChild(postcondition);
            }
            foreach (var item in obj.precondition)
            {
                XmlElement precondition = xmlDoc.CreateElement("precondition");
                WriteIdrefAttribute(precondition, GetTempAttributeValue(item));
                xmlEle.AppendChild(precondition);
            }
            if (obj.redefinedBehavior != null)
            {
                // The redefined behavior is a single idref child named after the property.
                XmlElement redefinedBehavior = xmlDoc.CreateElement(GetPropertyName((Behavior a) => a.redefinedBehavior));
                WriteIdrefAttribute(redefinedBehavior, GetTempAttributeValue(obj.redefinedBehavior));
                xmlEle.AppendChild(redefinedBehavior);
            }

        }

        /// <summary>
        /// 读取图元
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private void SetBehaviorAttribute(Behavior model, XmlNode node)
        {
            // Reading a behavior restores only class-level data. isReentrant, parameters and
            // conditions are not read here.
            SetClassAttribute(model, node);
        }

        private void WriteBehavioredClassifierAttribute(XmlElement xmlEle, BehavioredClassifier obj)
        {
            // Classifier data is written first, then owned behaviors and interface realizations as
            // full nested children.
            WriteClassifierAttribute(xmlEle, obj);
            foreach (var item in obj.ownedBehavior)
            {
                XmlElement ownedBehavior = xmlDoc.CreateElement("ownedBehavior");
                ReflexWriteChildAttribute(ownedBehavior, item);

                xmlEle.AppendChild(ownedBehavior);
            }
            foreach (var item in obj.interfaceRealization)
            {
                XmlElement interfaceRealization = xmlDoc.CreateElement("interfaceRealization");
                ReflexWriteChildAttribute(interfaceRealization, item);
                xmlEle.AppendChild(interfaceRealization);
            }
            // classifierBehavior is a reference, so it is written as an attribute holding the temp
            // value rather than as a nested element.
            if (obj.classifierBehavior != null)
            {
                XmlAttribute classifierBehavior = xmlDoc.CreateAttribute(GetPropertyName((BehavioredClassifier a) => a.classifierBehavior));
                classifierBehavior.Value = GetTempAttributeValue(obj.classifierBehavior);
                xmlEle.Attributes.Append(classifierBehavior);
            }
        }

        /// <summary>
        /// 读取图元
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private void SetBehavioredClassifierAttribute(BehavioredClassifier model, XmlNode node)
        {
            // Reading a behaviored classifier delegates to the Classifier setter only.
            SetClassifierAttribute(model, node);
        }

        private void WriteCallEventAttribute(XmlElement xmlEle, CallEvent obj, bool writeTypeFlag = true)
        {
            if (writeTypeFlag)
            {
                if (obj.GetType() == typeof(CallEvent))
                    WriteXmiTypeAttribute(xmlEle, obj, false);
            }
            WriteMessageEventAttribute(xmlEle, obj);
            // The called operation is referenced as an attribute named after the property.
            if (obj.operation != null)
            {
                XmlAttribute operation = xmlDoc.CreateAttribute(GetPropertyName((CallEvent a) => a.operation));
                operation.Value = GetTempAttributeValue(obj.operation);
                xmlEle.Attributes.Append(operation);
            }
        }

        /// <summary>
        /// 读取图元
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private CallEvent GetCallEvent(XmlNode node)
        {
            // The model is created empty and filled by the setter, which reads only Event-level
            // data.
            CallEvent model = new CallEvent();
            SetCallEventAttribute(model, node);
            return model;
        }
        private void SetCallEventAttribute(CallEvent model, XmlNode node)
        {
            // This goes directly to the Event setter instead of the MessageEvent one. Since the
            // MessageEvent setter just calls the Event setter too, both routes read the same data.
            SetEventAttribute(model, node);
        }

        private void WriteChangeEventAttribute(XmlElement xmlEle, ChangeEvent obj, bool writeTypeFlag = true)
        {
            if (writeTypeFlag)
            {
                if (obj.GetType() == typeof(ChangeEvent))
                    WriteXmiTypeAttribute(xmlEle, obj, false);
            }
            // ChangeEvent inherits straight from the Event writer, so no MessageEvent step runs in
            // between.
            WriteEventAttribute(xmlEle, obj);
            if (obj.changeExpression != null)
            {
                // The change expression is nested in full under a child named after the property.
                XmlElement changeExpression = xmlDoc.CreateElement(GetPropertyName((ChangeEvent a) => a.changeExpression));
                ReflexWriteChildAttribute(changeExpression, obj.changeExpression);
                xmlEle.AppendChild(changeExpression);
            }
        }

        /// <summary>
        /// 读取图元
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private ChangeEvent GetChangeEvent(XmlNode node)
        {
            // Only Event-level data is read. changeExpression is not restored here.
            ChangeEvent model = new ChangeEvent();
            SetChangeEventAttribute(model, node);
            return model;
        }
        private void SetChangeEventAttribute(ChangeEvent model, XmlNode node)
        {
            SetEventAttribute(model, node);
        }

        /// <summary>
        /// 写入特性集
        /// </summary>
        /// <param name="xmlEle"></param>
        /// <param name="obj"></param>
        private void WriteEventAttribute(XmlElement xmlEle, Event obj)
        {
            // Event adds nothing of its own; it writes exactly what a packageable element writes.
            WritePackageableElementAttribute(xmlEle, obj);
        }

        /// <summary>
        /// 读取图元
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private void SetEventAttribute(Event model, XmlNode node)
        {
            // Event reading likewise stops at packageable element attributes.
            SetPackageableElementAttribute(model, node);
        }

        /// <summary>
        /// 写入特性集
        /// </summary>
        /// <param name="xmlEle"></param>
        /// <param name="obj"></param>
        /// <param name="writeTypeFlag"></param>
        private void WriteFunctionBehaviorAttribute(XmlElement xmlEle, FunctionBehavior obj, bool writeTypeFlag = true)
        {
            if (writeTypeFlag)
            {
                // Only an object that is exactly a FunctionBehavior gets its xmi:type here.
                if (obj.GetType() == typeof(FunctionBehavior))//因为要对标的派生类有自己的xmi:type，而基类没有xmi:type
                    WriteXmiTypeAttribute(xmlEle, obj, false);
            }
            // The OpaqueBehavior writer is called with the default type flag, but its own
            // exact-type test fails for a FunctionBehavior. The element therefore still ends up
            // with exactly one xmi:type.
            WriteOpaqueBehaviorAttribute(xmlEle, obj);
        }

        /// <summary>
        /// 读取图元
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private FunctionBehavior GetFunctionBehavior(XmlNode node)
        {
            // Creates the model and fills it through the OpaqueBehavior setter, which in turn
            // delegates to Behavior and Class.
            FunctionBehavior model = new FunctionBehavior();
            SetFunctionBehaviorAttribute(model, node);
            return model;
        }
        private void SetFunctionBehaviorAttribute(FunctionBehavior model, XmlNode node)
        {
            SetOpaqueBehaviorAttribute(model, node);
        }

        private void WriteMessageEventAttribute(XmlElement xmlEle, MessageEvent obj)
        {
            // MessageEvent adds nothing beyond Event.
            WriteEventAttribute(xmlEle, obj);
        }

        /// <summary>
        /// 读取图元
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private void SetMessageEventAttribute(MessageEvent model, XmlNode node)
        {
            SetEventAttribute(model, node);
        }

        /// <summary>
        /// 写入特性集
        /// </summary>
        /// <param name="xmlEle"></param>
        /// <param name="obj"></param>
        /// <param name="writeTypeFlag"></param>
        private void WriteOpaqueBehaviorAttribute(XmlElement xmlEle, OpaqueBehavior obj, bool writeTypeFlag = true)
        {
            if (writeTypeFlag)
            {
                if (obj.GetType() == typeof(OpaqueBehavior))//因为要对标的派生类有自己的xmi:type，而基类没有xmi:type
                    WriteXmiTypeAttribute(xmlEle, obj, false);
            }
            // Behavior and Class data come first, then the opaque body and language strings as
            // child elements.
            WriteBehaviorAttribute(xmlEle, obj);
            if (true)
            {
                // Each body string becomes its own element with the string as inner text. All body
                // elements are appended before any language elements.
                foreach (var item in obj.body)
                {
                    var body = xmlDoc.CreateElement(GetPropertyName((OpaqueBehavior a) => a.body));
                    body.InnerText = item;
                    xmlEle.AppendChild(body);
                }
                // Each language string becomes a sibling element after the bodies, in list order.
                foreach (var item in obj.language)
                {
                    var body = xmlDoc.CreateElement(GetPropertyName((OpaqueBehavior a) => a.language));
                    body.InnerText = item;
                    xmlEle.AppendChild(body);
                }
            }
        }

        /// <summary>
        /// 读取图元
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private OpaqueBehavior GetOpaqueBehavior(XmlNode node)
        {
            // Only Behavior-level data is restored. body and language are not read from the node.
            OpaqueBehavior model = new OpaqueBehavior();
            SetOpaqueBehaviorAttribute(model, node);
            return model;
        }
        private void SetOpaqueBehaviorAttribute(OpaqueBehavior model, XmlNode node)
        {
            SetBehaviorAttribute(model, node);
        }

        private void WriteSignalEventAttribute(XmlElement xmlEle, SignalEvent obj, bool writeTypeFlag = true)
        {
            if (writeTypeFlag)
            {
                // Only an object that is exactly a SignalEvent gets its xmi:type here.
                if (obj.GetType() == typeof(SignalEvent))
                    WriteXmiTypeAttribute(xmlEle, obj, false);
            }
            WriteMessageEventAttribute(xmlEle, obj);
            // The signal is referenced as an attribute named after the property.
            if (obj.signal != null)
            {
                XmlAttribute signal = xmlDoc.CreateAttribute(GetPropertyName((SignalEvent a) => a.signal));
                signal.Value = GetTempAttributeValue(obj.signal);
                xmlEle.Attributes.Append(signal);
            }
        }

        /// <summary>
        /// 读取图元
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private SignalEvent GetSignalEvent(XmlNode node)
        {
            // Reading goes through the MessageEvent setter and ends at packageable element data;
            // the signal is not restored.
            SignalEvent model = new SignalEvent();
            SetSignalEventAttribute(model, node);
            return model;
        }
        private void SetSignalEventAttribute(SignalEvent model, XmlNode node)
        {
            SetMessageEventAttribute(model, node);
        }

        private void WriteTimeEventAttribute(XmlElement xmlEle, TimeEvent obj, bool writeTypeFlag = true)
        {
            if (writeTypeFlag)
            {
                // Only an object that is exactly a TimeEvent gets its xmi:type here.
                if (obj.GetType() == typeof(TimeEvent))
                    WriteXmiTypeAttribute(xmlEle, obj, false);
            }
            WriteEventAttribute(xmlEle, obj);
            // isRelative is written only when true, as "True" from bool.ToString. The default
            // false is omitted.
            if (obj.isRelative)
            {
                XmlAttribute isRelative = xmlDoc.CreateAttribute(GetPropertyName((TimeEvent a) => a.isRelative));
                isRelative.Value = obj.isRelative.ToString();
                xmlEle.Attributes.Append(isRelative);
            }
            // The when expression is nested in full as a "when" child.
            if (obj.when != null)
            {
                XmlElement when = xmlDoc.CreateElement("when");
                ReflexWriteChildAttribute(when, obj.when);
                xmlEle.AppendChild(when);
            }
        }

        /// <summary>
        /// 读取图元
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private TimeEvent GetTimeEvent(XmlNode node)
        {
            // Unlike the other event readers, the TimeEvent setter restores its own fields as well
            // as the inherited ones.
            TimeEvent model = new TimeEvent();
            SetTimeEventAttribute(model, node);
            return model;
        }
        private void SetTimeEventAttribute(TimeEvent model, XmlNode node)
        {
            // bool.Parse accepts "True" or "true" without regard to case, so the value written
            // above reads back. Any other text throws a FormatException. A missing attribute
            // leaves isRelative unchanged.
            if (TryGetPropertyValue((TimeEvent a) => a.isRelative, node, out string isRelative))
                model.isRelative = bool.Parse(isRelative);
            SetEventAttribute(model, node);
            // Only direct children are scanned. A child whose xmi:type is uml:TimeExpression is
            // turned into a model and passed to setWhen, in document order. Other child types are
            // ignored.
            foreach (XmlNode item in node.ChildNodes)
            {
                if (TryGetPropertyValue("xmi:type", item, out string type))
                {
                    switch (type)
                    {
                        case "uml:TimeExpression":
                            TimeExpression when = GetTimeExpression(item);
                            model.setWhen(when);
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        private void WriteTriggerAttribute(XmlElement xmlEle, Trigger obj, bool writeTypeFlag = true)
        {
            if (writeTypeFlag)
            {
                // Only an object that is exactly a Trigger gets its xmi:type here.
                if (obj.GetType() == typeof(Trigger))
                    WriteXmiTypeAttribute(xmlEle, obj, false);
            }
            // A Trigger carries named-element data directly, with no packageable element step.
            WriteNamedElementAttribute(xmlEle, obj);
            if (obj.eventModel != null)
            {
                // The event reference is written as an attribute literally named "event", not
                // after the eventModel property.
                XmlAttribute eventModel = xmlDoc.CreateAttribute("event");
                eventModel.Value = GetTempAttributeValue(obj.eventModel);
                xmlEle.Attributes.Append(eventModel);
            }
            // Each port is an idref child named after the property, in list order.
            foreach (var item in obj.port)
            {
                XmlElement port = xmlDoc.CreateElement(GetPropertyName((Trigger a) => a.port));
                WriteIdrefAttribute(port, GetTempAttributeValue(item));
                xmlEle.AppendChild(port);
            }
        }

        /// <summary>
        /// 读取图元
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private Trigger GetTrigger(XmlNode node)
        {
            // Only named-element data is read back. The event and ports are not restored.
            Trigger model = new Trigger();
            SetTriggerAttribute(model, node);
            return model;
        }
        private void SetTriggerAttribute(Trigger model, XmlNode node)
        {
            SetNamedElementAttribute(model, node);
        }

        private void WriteAbstractionAttribute(XmlElement xmlEle, Abstraction obj, bool writeTypeFlag = true)
        {
            if (writeTypeFlag)
            {
                if (obj.GetType() == typeof(Abstraction))
                    WriteXmiTypeAttribute(xmlEle, obj, false);
            }
            // Abstraction calls the packageable element writer directly. mapping is nested in
            // full, while client and supplier are single idref children.
            WritePackageableElementAttribute(xmlEle, obj);
            if (obj.mapping != null)
            {
                XmlElement mapping = xmlDoc.CreateElement(GetPropertyName((Abstraction a) => a.mapping));
                ReflexWriteChildAttribute(mapping, obj.mapping);
                xmlEle.AppendChild(mapping);
            }
            if (obj.client != null)
            {
                XmlElement client = xmlDoc.CreateElement(GetPropertyName((Abstraction a) => a.client));
                WriteIdrefAttribute(client, GetTempAttributeValue(obj.client));
                xmlEle.AppendChild(client);
            }
            if (obj.supplier != null)
            {
                XmlElement supplier = xmlDoc.CreateElement(GetPropertyName((Abstraction a) => a.supplier));
                WriteIdrefAttribute(supplier, GetTempAttributeValue(obj.supplier));
                xmlEle.AppendChild(supplier);
            }
        }

        /// <summary>
        /// 读取图元
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private Abstraction GetAbstraction(XmlNode node)
        {
            // Reading an abstraction fills only the data handled by SetUMLObjectAttribute.
            Abstraction model = new Abstraction();
            SetAbstractionAttribute(model, node);
            return model;
        }
        private void SetAbstractionAttribute(Abstraction model, XmlNode node)
        {
            SetUMLObjectAttribute(model, node);
        }

        private void WriteCommentAttribute(XmlElement xmlEle, Comment obj, bool writeTypeFlag = true)
        {
            if (writeTypeFlag)
            {
                // Only an object that is exactly a Comment gets its xmi:type here.
                if (obj.GetType() == typeof(Comment))
                    WriteXmiTypeAttribute(xmlEle, obj, false);
            }
            WriteElementAttribute(xmlEle, obj);
            // Each body string is appended as an attribute named "body".
            // XmlAttributeCollection.Append replaces an existing attribute of the same name, so
            // with several strings only the last one remains.
            foreach (var item in obj.body)
            {
                XmlAttribute body = xmlDoc.CreateAttribute("body");
                body.Value = item;
                xmlEle.Attributes.Append(body);
            }
            // Each annotated element is referenced through its own idref child.
            foreach (var item in obj.annotatedElement)
            {
                XmlElement annotatedElement = xmlDoc.CreateElement(("annotatedElement"));
                WriteIdrefAttribute(annotatedElement, GetTempAttributeValue(item));
                xmlEle.AppendChild(annotatedElement);
            }
        }

        /// <summary>
        /// 读取图元
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private Comment GetComment(XmlNode node)
        {
            // Only UMLObject-level data is read. body and annotated elements are not restored.
            Comment model = new Comment();
            SetCommentAttribute(model, node);
            return model;
        }
        private void SetCommentAttribute(Comment model, XmlNode node)
        {
            SetUMLObjectAttribute(model, node);
        }

        private void WriteConstraintAttribute(XmlElement xmlEle, Constraint obj, bool writeTypeFlag = true)
        {
            if (writeTypeFlag)
            {
                // Only an object that is exactly a Constraint gets its xmi:type here.
                if (obj.GetType() == typeof(Constraint))
                    WriteXmiTypeAttribute(xmlEle, obj, false);
            }
            WritePackageableElementAttribute(xmlEle, obj);
            // context is written as a reference attribute only when it is set and NeedOutput
            // allows the property. Behavior, by contrast, nests its context as a child.
            if (obj.context != null)
            {
                if (NeedOutput((Constraint a) => a.context))
                {
                    XmlAttribute context = xmlDoc.CreateAttribute(GetPropertyName((Constraint a) => a.context));
                    context.Value = GetTempAttributeValue(obj.context);
                    xmlEle.Attributes.Append(context);
                }
            }
            if (obj.specification != null)
            {
                // The specification is nested in full as a child element.
                XmlElement specification = xmlDoc.CreateElement("specification");
                ReflexWriteChildAttribute(specification, obj.specification);
                xmlEle.AppendChild(specification);
            }
            // Constrained elements are referenced, one idref child each, in list order.
            foreach (var item in obj.constrainedElement)
            {
                XmlElement constrainedElement = xmlDoc.CreateElement("constrainedElement");
                WriteIdrefAttribute(constrainedElement, GetTempAttributeValue(item));
                xmlEle.AppendChild(constrainedElement);
            }
        }
        #endregion ===============以上为插槽、公共行为（行为、事件、触发器）、注释和约束的序列化和反序列化相关===============
    }
}
