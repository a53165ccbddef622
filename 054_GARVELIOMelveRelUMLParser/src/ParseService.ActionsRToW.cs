/*
 * Converts UML action model objects, from ReadStructuralFeatureAction to
 * WriteStructuralFeatureAction, between the in-memory model and XMI-style XML. Each
 * Write…Attribute method first lets the writer of its base type put the inherited data on the
 * element. It then appends its own flags as attributes, its references as attribute values and its
 * owned parts as child elements, all created from the shared xmlDoc. In most writers the xmi type
 * attribute is emitted only when writeTypeFlag is set and the object's runtime type equals the
 * method's type, so the most derived writer labels the element. Each Get… method creates an empty
 * model and passes it to its Set… method, which hands the node to the setter of the base type.
 */
using System.Linq;
using System.Xml;
using System.Linq.Expressions;
using Newtonsoft.Json;
using GARVELIO.MelveRel.UMLSyntax.Activities;
using GARVELIO.MelveRel.UMLSyntax.Actions;
using GARVELIO.MelveRel.UMLSyntax.Classification;
using GARVELIO.MelveRel.UMLSyntax.InformationFlows;
using GARVELIO.MelveRel.UMLSyntax.Interactions;
using GARVELIO.MelveRel.UMLSyntax.StateMachines;
using GARVELIO.MelveRel.UMLSyntax.UseCases;
using System.Xml.XPath;

namespace GARVELIO.MelveRel.UMLParser
{
    public partial class ParseService
    {

        /// <summary>
        /// Builds a ReadStructuralFeatureAction from node; reading passes through
        /// SetStructuralFeatureActionAttribute and from there to SetAction_Attribute, so the model
        /// gets exactly what those setters assign.
        /// </summary>
        private ReadStructuralFeatureAction GetReadStructuralFeatureAction(XmlNode node)
        {
            ReadStructuralFeatureAction ReadStructuralFeatureAction_model = new ReadStructuralFeatureAction();
            SetReadStructuralFeatureActionAttribute(ReadStructuralFeatureAction_model,node);
            return ReadStructuralFeatureAction_model;
        }
        private void SetReadStructuralFeatureActionAttribute(ReadStructuralFeatureAction model, XmlNode node)
        {
            SetStructuralFeatureActionAttribute(model, node);
        }


        /// <summary>
        /// Fills an element the caller has already created; passing false for writeTypeFlag lets a
        /// caller leave out the xmi type label entirely.
        /// </summary>
        private void WriteReclassifyObjectActionAttribute(XmlElement xmlEle, ReclassifyObjectAction obj,bool writeTypeFlag = true)
        {
            if(writeTypeFlag)
            {
                // The comparison is exact rather than an is-check: for an instance of a derived
                // type it fails, so that element is not labeled as a plain ReclassifyObjectAction
                // here.
                if(obj.GetType() == typeof(ReclassifyObjectAction))
                {
                    WriteXmiTypeAttribute(xmlEle, obj, false);
                }
            }
            // Inherited Action data is written before this type's own members, so inherited
            // attributes and children come first on the element.
            WriteAction_Attribute(xmlEle, obj);
            // Only a true flag is written, with bool.ToString giving "True"; false is left out, so
            // an absent attribute stands for false.
            if(obj.isReplaceAll)
            {
                // Attributes and elements come from the shared xmlDoc because an XmlDocument only
                // accepts nodes it created; a node from another document would throw on Append or
                // AppendChild.
                XmlAttribute attr_isReplaceAll = xmlDoc.CreateAttribute(GetPropertyName<ReclassifyObjectAction>(a => a.isReplaceAll));
                attr_isReplaceAll.Value = obj.isReplaceAll.ToString();
                xmlEle.Attributes.Append(attr_isReplaceAll);
            }
            // object_ is an owned part, so it becomes a nested child element whose content
            // ReflexWriteChildAttribute writes, instead of a reference attribute.
            if (obj.object_ != null)
            {
                XmlElement xmlEle_chlid_object_ = xmlDoc.CreateElement(GetPropertyName<ReclassifyObjectAction>(a => a.object_));
                ReflexWriteChildAttribute(xmlEle_chlid_object_, obj.object_, true);
                xmlEle.AppendChild(xmlEle_chlid_object_);
            }
            // Both classifier lists are iterated without a null check, so they must be non-null;
            // an empty list writes nothing. Every old classifier is handed to
            // WriteRefAttOrChildNode before any new one, under the literal names.
            foreach (var item in obj.oldClassifier)
            {
                WriteRefAttOrChildNode(item,xmlEle, "oldClassifier",false);                
            }
            foreach (var item in obj.newClassifier)
            {
                WriteRefAttOrChildNode(item,xmlEle, "newClassifier",false);                
            }
        }
        /// <summary>
        /// Creates a new ReclassifyObjectAction and fills it through
        /// SetReclassifyObjectActionAttribute.
        /// </summary>
        private ReclassifyObjectAction GetReclassifyObjectAction(XmlNode node)
        {
            ReclassifyObjectAction ReclassifyObjectAction_model = new ReclassifyObjectAction();
            SetReclassifyObjectActionAttribute(ReclassifyObjectAction_model,node);
            return ReclassifyObjectAction_model;
        }
        /// <summary>
        /// Reading is delegated entirely to SetAction_Attribute; this level adds no step of its
        /// own.
        /// </summary>
        private void SetReclassifyObjectActionAttribute(ReclassifyObjectAction model, XmlNode node)
        {
            SetAction_Attribute(model, node);
        }


        /// <summary>
        /// Writes a ReduceAction: Action data first, then isOrdered, the reducer reference, and the
        /// result and collection children in that order.
        /// </summary>
        private void WriteReduceActionAttribute(XmlElement xmlEle, ReduceAction obj,bool writeTypeFlag = true)
        {
            if(writeTypeFlag)
            {
                if(obj.GetType() == typeof(ReduceAction))
                {
                    WriteXmiTypeAttribute(xmlEle, obj, false);
                }
            }
            WriteAction_Attribute(xmlEle, obj);
            // Same rule as the other flags: written only when true, so false leaves no attribute.
            if(obj.isOrdered)
            {
                XmlAttribute attr_isOrdered = xmlDoc.CreateAttribute(GetPropertyName<ReduceAction>(a => a.isOrdered));
                attr_isOrdered.Value = obj.isOrdered.ToString();
                xmlEle.Attributes.Append(attr_isOrdered);
            }
            // reducer is stored as an attribute holding the value GetTempAttributeValue gives for
            // it, not as a nested element.
            if (obj.reducer != null)
            {
                XmlAttribute attr_reducer = xmlDoc.CreateAttribute(GetPropertyName<ReduceAction>(a => a.reducer));
                attr_reducer.Value = GetTempAttributeValue(obj.reducer);
                xmlEle.Attributes.Append(attr_reducer);
            }
            // result is appended before collection, so a reader that walks children in order meets
            // result first.
            if (obj.result != null)
            {
                XmlElement xmlEle_chlid_result = xmlDoc.CreateElement(GetPropertyName<ReduceAction>(a => a.result));
                ReflexWriteChildAttribute(xmlEle_chlid_result, obj.result, true);
                xmlEle.AppendChild(xmlEle_chlid_result);
            }
            if (obj.collection != null)
            {
                XmlElement xmlEle_chlid_collection = xmlDoc.CreateElement(GetPropertyName<ReduceAction>(a => a.collection));
                ReflexWriteChildAttribute(xmlEle_chlid_collection, obj.collection, true);
                xmlEle.AppendChild(xmlEle_chlid_collection);
            }
        }
        /// <summary>
        /// Creates a ReduceAction and fills it through SetReduceActionAttribute, which goes
        /// straight to SetAction_Attribute.
        /// </summary>
        private ReduceAction GetReduceAction(XmlNode node)
        {
            ReduceAction ReduceAction_model = new ReduceAction();
            SetReduceActionAttribute(ReduceAction_model,node);
            return ReduceAction_model;
        }
        private void SetReduceActionAttribute(ReduceAction model, XmlNode node)
        {
            SetAction_Attribute(model, node);
        }


        /// <summary>
        /// Writes a RemoveStructuralFeatureValueAction on top of the WriteStructuralFeatureAction
        /// part, whose children object_, value and result precede removeAt.
        /// </summary>
        private void WriteRemoveStructuralFeatureValueActionAttribute(XmlElement xmlEle, RemoveStructuralFeatureValueAction obj,bool writeTypeFlag = true)
        {
            if(writeTypeFlag)
            {
                if(obj.GetType() == typeof(RemoveStructuralFeatureValueAction))
                {
                    WriteXmiTypeAttribute(xmlEle, obj, false);
                }
            }
            // This chain runs through WriteStructuralFeatureActionAttribute, so structuralFeature,
            // object_, value and result are already on the element before isRemoveDuplicates is
            // considered.
            WriteWriteStructuralFeatureActionAttribute(xmlEle, obj);
            if(obj.isRemoveDuplicates)
            {
                XmlAttribute attr_isRemoveDuplicates = xmlDoc.CreateAttribute(GetPropertyName<RemoveStructuralFeatureValueAction>(a => a.isRemoveDuplicates));
                attr_isRemoveDuplicates.Value = obj.isRemoveDuplicates.ToString();
                xmlEle.Attributes.Append(attr_isRemoveDuplicates);
            }
            // removeAt is appended last, after the inherited value and result children.
            if (obj.removeAt != null)
            {
                XmlElement xmlEle_chlid_removeAt = xmlDoc.CreateElement(GetPropertyName<RemoveStructuralFeatureValueAction>(a => a.removeAt));
                ReflexWriteChildAttribute(xmlEle_chlid_removeAt, obj.removeAt, true);
                xmlEle.AppendChild(xmlEle_chlid_removeAt);
            }
        }
        /// <summary>
        /// Reading passes through three setters: SetWriteStructuralFeatureActionAttribute,
        /// SetStructuralFeatureActionAttribute and SetAction_Attribute.
        /// </summary>
        private RemoveStructuralFeatureValueAction GetRemoveStructuralFeatureValueAction(XmlNode node)
        {
            RemoveStructuralFeatureValueAction RemoveStructuralFeatureValueAction_model = new RemoveStructuralFeatureValueAction();
            SetRemoveStructuralFeatureValueActionAttribute(RemoveStructuralFeatureValueAction_model,node);
            return RemoveStructuralFeatureValueAction_model;
        }
        private void SetRemoveStructuralFeatureValueActionAttribute(RemoveStructuralFeatureValueAction model, XmlNode node)
        {
            SetWriteStructuralFeatureActionAttribute(model, node);
        }


        /// <summary>
        /// Writes a ReplyAction: Action data, the replyToCall reference attribute, the
        /// returnInformation child, then one child per reply value.
        /// </summary>
        private void WriteReplyActionAttribute(XmlElement xmlEle, ReplyAction obj,bool writeTypeFlag = true)
        {
            if(writeTypeFlag)
            {
                if(obj.GetType() == typeof(ReplyAction))
                {
                    WriteXmiTypeAttribute(xmlEle, obj, false);
                }
            }
            WriteAction_Attribute(xmlEle, obj);
            // replyToCall is a reference, so only the value GetTempAttributeValue yields for it is
            // stored, as an attribute.
            if (obj.replyToCall != null)
            {
                XmlAttribute attr_replyToCall = xmlDoc.CreateAttribute(GetPropertyName<ReplyAction>(a => a.replyToCall));
                attr_replyToCall.Value = GetTempAttributeValue(obj.replyToCall);
                xmlEle.Attributes.Append(attr_replyToCall);
            }
            if (obj.returnInformation != null)
            {
                XmlElement xmlEle_chlid_returnInformation = xmlDoc.CreateElement(GetPropertyName<ReplyAction>(a => a.returnInformation));
                ReflexWriteChildAttribute(xmlEle_chlid_returnInformation, obj.returnInformation, true);
                xmlEle.AppendChild(xmlEle_chlid_returnInformation);
            }
            // replyValue must be non-null; each item gets its own sibling element named by the
            // literal "replyValue", in list order, so two values give two replyValue elements
            // after returnInformation.
            foreach (var item in obj.replyValue)
            {
                XmlElement xmlEle_chlid_item = xmlDoc.CreateElement("replyValue");
                ReflexWriteChildAttribute(xmlEle_chlid_item, item, true);
                xmlEle.AppendChild(xmlEle_chlid_item);
            }
        }
        private ReplyAction GetReplyAction(XmlNode node)
        {
            ReplyAction ReplyAction_model = new ReplyAction();
            SetReplyActionAttribute(ReplyAction_model,node);
            return ReplyAction_model;
        }
        /// <summary>
        /// Delegates to SetAction_Attribute; the model gets exactly what that setter assigns.
        /// </summary>
        private void SetReplyActionAttribute(ReplyAction model, XmlNode node)
        {
            SetAction_Attribute(model, node);
        }


        /// <summary>
        /// Writes a SendSignalAction on top of the InvocationAction part rather than the plain
        /// Action part, then adds target as a child and signal as a reference attribute.
        /// </summary>
        private void WriteSendSignalActionAttribute(XmlElement xmlEle, SendSignalAction obj,bool writeTypeFlag = true)
        {
            if(writeTypeFlag)
            {
                if(obj.GetType() == typeof(SendSignalAction))
                {
                    WriteXmiTypeAttribute(xmlEle, obj, false);
                }
            }
            WriteInvocationActionAttribute(xmlEle, obj);
            if (obj.target != null)
            {
                XmlElement xmlEle_chlid_target = xmlDoc.CreateElement(GetPropertyName<SendSignalAction>(a => a.target));
                ReflexWriteChildAttribute(xmlEle_chlid_target, obj.target, true);
                xmlEle.AppendChild(xmlEle_chlid_target);
            }
            // signal is a reference to a model element, so it is written as an attribute value
            // from GetTempAttributeValue instead of a nested element.
            if (obj.signal != null)
            {
                XmlAttribute attr_signal = xmlDoc.CreateAttribute(GetPropertyName<SendSignalAction>(a => a.signal));
                attr_signal.Value = GetTempAttributeValue(obj.signal);
                xmlEle.Attributes.Append(attr_signal);
            }
        }
        private SendSignalAction GetSendSignalAction(XmlNode node)
        {
            SendSignalAction SendSignalAction_model = new SendSignalAction();
            SetSendSignalActionAttribute(SendSignalAction_model,node);
            return SendSignalAction_model;
        }
        /// <summary>
        /// Reading goes to SetInvocationActionAttribute, matching the base type the writer uses.
        /// </summary>
        private void SetSendSignalActionAttribute(SendSignalAction model, XmlNode node)
        {
            SetInvocationActionAttribute(model, node);
        }


        /// <summary>
        /// Writes a StartClassifierBehaviorAction: Action data and, when present, the object_
        /// child, which is its only own member here.
        /// </summary>
        private void WriteStartClassifierBehaviorActionAttribute(XmlElement xmlEle, StartClassifierBehaviorAction obj,bool writeTypeFlag = true)
        {
            if(writeTypeFlag)
            {
                if(obj.GetType() == typeof(StartClassifierBehaviorAction))
                {
                    WriteXmiTypeAttribute(xmlEle, obj, false);
                }
            }
            WriteAction_Attribute(xmlEle, obj);
            if (obj.object_ != null)
            {
                XmlElement xmlEle_chlid_object_ = xmlDoc.CreateElement(GetPropertyName<StartClassifierBehaviorAction>(a => a.object_));
                ReflexWriteChildAttribute(xmlEle_chlid_object_, obj.object_, true);
                xmlEle.AppendChild(xmlEle_chlid_object_);
            }
        }
        /// <summary>
        /// Creates a StartClassifierBehaviorAction and fills it through SetAction_Attribute via its
        /// Set method.
        /// </summary>
        private StartClassifierBehaviorAction GetStartClassifierBehaviorAction(XmlNode node)
        {
            StartClassifierBehaviorAction StartClassifierBehaviorAction_model = new StartClassifierBehaviorAction();
            SetStartClassifierBehaviorActionAttribute(StartClassifierBehaviorAction_model,node);
            return StartClassifierBehaviorAction_model;
        }
        private void SetStartClassifierBehaviorActionAttribute(StartClassifierBehaviorAction model, XmlNode node)
        {
            SetAction_Attribute(model, node);
        }


        /// <summary>
        /// StartObjectBehaviorAction builds on the CallAction writer, unlike
        /// StartClassifierBehaviorAction, which goes straight to the Action writer.
        /// </summary>
        private void WriteStartObjectBehaviorActionAttribute(XmlElement xmlEle, StartObjectBehaviorAction obj,bool writeTypeFlag = true)
        {
            if(writeTypeFlag)
            {
                if(obj.GetType() == typeof(StartObjectBehaviorAction))
                {
                    WriteXmiTypeAttribute(xmlEle, obj, false);
                }
            }
            WriteCallActionAttribute(xmlEle, obj);
            if (obj.object_ != null)
            {
                XmlElement xmlEle_chlid_object_ = xmlDoc.CreateElement(GetPropertyName<StartObjectBehaviorAction>(a => a.object_));
                ReflexWriteChildAttribute(xmlEle_chlid_object_, obj.object_, true);
                xmlEle.AppendChild(xmlEle_chlid_object_);
            }
        }
        private StartObjectBehaviorAction GetStartObjectBehaviorAction(XmlNode node)
        {
            StartObjectBehaviorAction StartObjectBehaviorAction_model = new StartObjectBehaviorAction();
            SetStartObjectBehaviorActionAttribute(StartObjectBehaviorAction_model,node);
            return StartObjectBehaviorAction_model;
        }
        /// <summary>
        /// Reading matches the writer's base and goes to SetCallActionAttribute.
        /// </summary>
        private void SetStartObjectBehaviorActionAttribute(StartObjectBehaviorAction model, XmlNode node)
        {
            SetCallActionAttribute(model, node);
        }


        /// <summary>
        /// Writes the part shared by the structural feature actions: Action data, the
        /// structuralFeature reference attribute and the object_ child. Unlike the concrete
        /// writers, the label here depends only on writeTypeFlag, with no runtime-type comparison.
        /// </summary>
        private void WriteStructuralFeatureActionAttribute(XmlElement xmlEle, StructuralFeatureAction obj,bool writeTypeFlag = true)
        {
            if(writeTypeFlag)
            {
                WriteXmiTypeAttribute(xmlEle, obj, false);
            }
            WriteAction_Attribute(xmlEle, obj);
            // structuralFeature is a reference, written as an attribute holding
            // GetTempAttributeValue's result.
            if (obj.structuralFeature != null)
            {
                XmlAttribute attr_structuralFeature = xmlDoc.CreateAttribute(GetPropertyName<StructuralFeatureAction>(a => a.structuralFeature));
                attr_structuralFeature.Value = GetTempAttributeValue(obj.structuralFeature);
                xmlEle.Attributes.Append(attr_structuralFeature);
            }
            if (obj.object_ != null)
            {
                XmlElement xmlEle_chlid_object_ = xmlDoc.CreateElement(GetPropertyName<StructuralFeatureAction>(a => a.object_));
                ReflexWriteChildAttribute(xmlEle_chlid_object_, obj.object_, true);
                xmlEle.AppendChild(xmlEle_chlid_object_);
            }
        }
        /// <summary>
        /// Shared by the Read and Write structural feature setters, so every reader in that branch
        /// ends in SetAction_Attribute.
        /// </summary>
        private void SetStructuralFeatureActionAttribute(StructuralFeatureAction model, XmlNode node)
        {
            SetAction_Attribute(model, node);
        }


        /// <summary>
        /// Writes a StructuredActivityNode: Action data, mustIsolate, then five child lists in the
        /// fixed order node, edge, structuredNodeOutput, structuredNodeInput, variable; all five
        /// lists must be non-null.
        /// </summary>
        private void WriteStructuredActivityNodeAttribute(XmlElement xmlEle, StructuredActivityNode obj,bool writeTypeFlag = true)
        {
            if(writeTypeFlag)
            {
                if(obj.GetType() == typeof(StructuredActivityNode))
                {
                    WriteXmiTypeAttribute(xmlEle, obj, false);
                }
            }
            WriteAction_Attribute(xmlEle, obj);
            // mustIsolate follows the same rule as the other flags: present only when true.
            if(obj.mustIsolate)
            {
                XmlAttribute attr_mustIsolate = xmlDoc.CreateAttribute(GetPropertyName<StructuredActivityNode>(a => a.mustIsolate));
                attr_mustIsolate.Value = obj.mustIsolate.ToString();
                xmlEle.Attributes.Append(attr_mustIsolate);
            }
            // Each item becomes its own element; for example, two nodes and one edge give the
            // children node, node, edge, after whatever WriteAction_Attribute appended.
            foreach (var item in obj.node)
            {
                XmlElement xmlEle_chlid_item = xmlDoc.CreateElement("node");
                ReflexWriteChildAttribute(xmlEle_chlid_item, item, true);
                xmlEle.AppendChild(xmlEle_chlid_item);
            }
            foreach (var item in obj.edge)
            {
                XmlElement xmlEle_chlid_item = xmlDoc.CreateElement("edge");
                ReflexWriteChildAttribute(xmlEle_chlid_item, item, true);
                xmlEle.AppendChild(xmlEle_chlid_item);
            }
            foreach (var item in obj.structuredNodeOutput)
            {
                XmlElement xmlEle_chlid_item = xmlDoc.CreateElement("structuredNodeOutput");
                ReflexWriteChildAttribute(xmlEle_chlid_item, item, true);
                xmlEle.AppendChild(xmlEle_chlid_item);
            }
            foreach (var item in obj.structuredNodeInput)
            {
                XmlElement xmlEle_chlid_item = xmlDoc.CreateElement("structuredNodeInput");
                ReflexWriteChildAttribute(xmlEle_chlid_item, item, true);
                xmlEle.AppendChild(xmlEle_chlid_item);
            }
            foreach (var item in obj.variable)
            {
                XmlElement xmlEle_chlid_item = xmlDoc.CreateElement("variable");
                ReflexWriteChildAttribute(xmlEle_chlid_item, item, true);
                xmlEle.AppendChild(xmlEle_chlid_item);
            }
        }
        /// <summary>
        /// Creates a StructuredActivityNode and fills it through
        /// SetStructuredActivityNodeAttribute, which goes straight to SetAction_Attribute.
        /// </summary>
        private StructuredActivityNode GetStructuredActivityNode(XmlNode node)
        {
            StructuredActivityNode StructuredActivityNode_model = new StructuredActivityNode();
            SetStructuredActivityNodeAttribute(StructuredActivityNode_model,node);
            return StructuredActivityNode_model;
        }
        private void SetStructuredActivityNodeAttribute(StructuredActivityNode model, XmlNode node)
        {
            SetAction_Attribute(model, node);
        }


        /// <summary>
        /// Writes a TestIdentityAction; the children are appended in the order second, result,
        /// first, and that is the order a reader walks them.
        /// </summary>
        private void WriteTestIdentityActionAttribute(XmlElement xmlEle, TestIdentityAction obj,bool writeTypeFlag = true)
        {
            if(writeTypeFlag)
            {
                if(obj.GetType() == typeof(TestIdentityAction))
                {
                    WriteXmiTypeAttribute(xmlEle, obj, false);
                }
            }
            WriteAction_Attribute(xmlEle, obj);
            if (obj.second != null)
            {
                XmlElement xmlEle_chlid_second = xmlDoc.CreateElement(GetPropertyName<TestIdentityAction>(a => a.second));
                ReflexWriteChildAttribute(xmlEle_chlid_second, obj.second, true);
                xmlEle.AppendChild(xmlEle_chlid_second);
            }
            if (obj.result != null)
            {
                XmlElement xmlEle_chlid_result = xmlDoc.CreateElement(GetPropertyName<TestIdentityAction>(a => a.result));
                ReflexWriteChildAttribute(xmlEle_chlid_result, obj.result, true);
                xmlEle.AppendChild(xmlEle_chlid_result);
            }
            if (obj.first != null)
            {
                XmlElement xmlEle_chlid_first = xmlDoc.CreateElement(GetPropertyName<TestIdentityAction>(a => a.first));
                ReflexWriteChildAttribute(xmlEle_chlid_first, obj.first, true);
                xmlEle.AppendChild(xmlEle_chlid_first);
            }
        }
        /// <summary>
        /// Creates a TestIdentityAction and fills it through SetAction_Attribute via its Set
        /// method.
        /// </summary>
        private TestIdentityAction GetTestIdentityAction(XmlNode node)
        {
            TestIdentityAction TestIdentityAction_model = new TestIdentityAction();
            SetTestIdentityActionAttribute(TestIdentityAction_model,node);
            return TestIdentityAction_model;
        }
        private void SetTestIdentityActionAttribute(TestIdentityAction model, XmlNode node)
        {
            SetAction_Attribute(model, node);
        }


        /// <summary>
        /// Writes an UnmarshallAction: Action data, the object_ child, unmarshallType via
        /// WriteRefAttOrChildNode, then one child per result.
        /// </summary>
        private void WriteUnmarshallActionAttribute(XmlElement xmlEle, UnmarshallAction obj,bool writeTypeFlag = true)
        {
            if(writeTypeFlag)
            {
                if(obj.GetType() == typeof(UnmarshallAction))
                {
                    WriteXmiTypeAttribute(xmlEle, obj, false);
                }
            }
            WriteAction_Attribute(xmlEle, obj);
            if (obj.object_ != null)
            {
                XmlElement xmlEle_chlid_object_ = xmlDoc.CreateElement(GetPropertyName<UnmarshallAction>(a => a.object_));
                ReflexWriteChildAttribute(xmlEle_chlid_object_, obj.object_, true);
                xmlEle.AppendChild(xmlEle_chlid_object_);
            }
            // Unlike the classifier lists, unmarshallType is a single value, so it is null-checked
            // before being passed on under the literal name.
            if (obj.unmarshallType != null)
            {
                WriteRefAttOrChildNode(obj.unmarshallType ,xmlEle,"unmarshallType",false);
            }
            // result is a list here, not a single pin, and must be non-null; every item gets an
            // element whose name comes from GetPropertyName, so three results give three sibling
            // elements with the same name.
            foreach (var item in obj.result)
            {
                XmlElement xmlEle_chlid_item = xmlDoc.CreateElement(GetPropertyName<UnmarshallAction>(a => a.result));
                ReflexWriteChildAttribute(xmlEle_chlid_item, item, true);
                xmlEle.AppendChild(xmlEle_chlid_item);
            }
        }
        /// <summary>
        /// Creates an UnmarshallAction and fills it through SetAction_Attribute via its Set method.
        /// </summary>
        private UnmarshallAction GetUnmarshallAction(XmlNode node)
        {
            UnmarshallAction UnmarshallAction_model = new UnmarshallAction();
            SetUnmarshallActionAttribute(UnmarshallAction_model,node);
            return UnmarshallAction_model;
        }
        private void SetUnmarshallActionAttribute(UnmarshallAction model, XmlNode node)
        {
            SetAction_Attribute(model, node);
        }


        /// <summary>
        /// Writes a ValueSpecificationAction: Action data, then the value child followed by the
        /// result child, each only when non-null.
        /// </summary>
        private void WriteValueSpecificationActionAttribute(XmlElement xmlEle, ValueSpecificationAction obj,bool writeTypeFlag = true)
        {
            if(writeTypeFlag)
            {
                if(obj.GetType() == typeof(ValueSpecificationAction))
                {
                    WriteXmiTypeAttribute(xmlEle, obj, false);
                }
            }
            WriteAction_Attribute(xmlEle, obj);
            if (obj.value != null)
            {
                XmlElement xmlEle_chlid_value = xmlDoc.CreateElement(GetPropertyName<ValueSpecificationAction>(a => a.value));
                ReflexWriteChildAttribute(xmlEle_chlid_value, obj.value, true);
                xmlEle.AppendChild(xmlEle_chlid_value);
            }
            if (obj.result != null)
            {
                XmlElement xmlEle_chlid_result = xmlDoc.CreateElement(GetPropertyName<ValueSpecificationAction>(a => a.result));
                ReflexWriteChildAttribute(xmlEle_chlid_result, obj.result, true);
                xmlEle.AppendChild(xmlEle_chlid_result);
            }
        }
        /// <summary>
        /// Creates a ValueSpecificationAction and fills it through
        /// SetValueSpecificationActionAttribute.
        /// </summary>
        private ValueSpecificationAction GetValueSpecificationAction(XmlNode node)
        {
            ValueSpecificationAction ValueSpecificationAction_model = new ValueSpecificationAction();
            SetValueSpecificationActionAttribute(ValueSpecificationAction_model,node);
            return ValueSpecificationAction_model;
        }
        private void SetValueSpecificationActionAttribute(ValueSpecificationAction model, XmlNode node)
        {
            SetAction_Attribute(model, node);
        }


        /// <summary>
        /// Takes no writeTypeFlag and adds nothing; everything written comes from
        /// WriteLinkActionAttribute.
        /// </summary>
        private void WriteWriteLinkActionAttribute(XmlElement xmlEle, WriteLinkAction obj)
        {
            WriteLinkActionAttribute(xmlEle, obj);
        }
        /// <summary>
        /// Reading is delegated to SetLinkActionAttribute, matching the writer.
        /// </summary>
        private void SetWriteLinkActionAttribute(WriteLinkAction model, XmlNode node)
        {
            SetLinkActionAttribute(model, node);
        }


        /// <summary>
        /// Has no writeTypeFlag of its own; after the StructuralFeatureAction part it appends value
        /// and then result, so these follow the inherited object_ child.
        /// </summary>
        private void WriteWriteStructuralFeatureActionAttribute(XmlElement xmlEle, WriteStructuralFeatureAction obj)
        {
            WriteStructuralFeatureActionAttribute(xmlEle, obj);
            if (obj.value != null)
            {
                XmlElement xmlEle_chlid_value = xmlDoc.CreateElement(GetPropertyName<WriteStructuralFeatureAction>(a => a.value));
                ReflexWriteChildAttribute(xmlEle_chlid_value, obj.value, true);
                xmlEle.AppendChild(xmlEle_chlid_value);
            }
            if (obj.result != null)
            {
                XmlElement xmlEle_chlid_result = xmlDoc.CreateElement(GetPropertyName<WriteStructuralFeatureAction>(a => a.result));
                ReflexWriteChildAttribute(xmlEle_chlid_result, obj.result, true);
                xmlEle.AppendChild(xmlEle_chlid_result);
            }
        }
        /// <summary>
        /// Passes on to SetStructuralFeatureActionAttribute, which the
        /// RemoveStructuralFeatureValueAction reader reaches through this method.
        /// </summary>
        private void SetWriteStructuralFeatureActionAttribute(WriteStructuralFeatureAction model, XmlNode node)
        {
            SetStructuralFeatureActionAttribute(model, node);
        }
    }
}
