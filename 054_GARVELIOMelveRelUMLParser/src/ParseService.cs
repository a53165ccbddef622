/*
 * Converts UML action-model objects into XMI XML elements and builds them back from XML nodes, as
 * one part of the ParseService partial class. Each Write…Attribute method first calls the writer
 * for its base type. As a result, inherited attributes and child elements land on the element
 * before the type's own ones. The xmi:type attribute is written only by the method whose class
 * matches the object's exact runtime type. Each Get… method creates an empty model and hands it to
 * the matching Set…Attribute method, which climbs the same base-type chain. Every new attribute
 * and element is created through xmlDoc.
 */
using System;
using System.Xml;
using System.Runtime.InteropServices;
using MelveRel.AppFrame;
using GARVELIO.MelveRel.UMLSyntax.Actions;

namespace GARVELIO.MelveRel.UMLParser
{
    /// <summary>
    /// 负责把指定文件夹的所有文件 都转为uml 后替换掉
    /// </summary>
    public partial class ParseService
    {
        XmiDataView xmiData;
        XmlDocument document;
        string[] files;
        XMIFileType currentFileType;

        /// <summary>
        /// Win32 call that sets a process's minimum and maximum working-set sizes and returns zero
        /// on failure. SetLastError = true lets the failure code be read afterwards with
        /// Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("kernel32.dll", ExactSpelling = true, SetLastError = true)]
        static extern int SetProcessWorkingSetSize(IntPtr process, int minimumWorkingSetSize, int maximumWorkingSetSize);
        #region Actions

        #region AcceptCallAction
        /// <summary>
        /// When writeTypeFlag is set, this method writes xmi:type itself, with no exact-type test.
        /// It then calls the AcceptEventAction writer with that writer's default flag. That
        /// writer's exact-type test fails for an AcceptCallAction, so the type attribute still
        /// appears only once. Output order follows the chain: ExecutableNode data, Action_ data,
        /// isUnmarshall, result, trigger, and finally returnInformation.
        /// </summary>
        void WriteAcceptCallActionAttribute(XmlElement xmlEle, AcceptCallAction obj, bool writeTypeFlag = true)
        {
            if (writeTypeFlag)
                WriteXmiTypeAttribute(xmlEle, obj);

            WriteAcceptEventActionAttribute(xmlEle, obj);
            // returnInformation is a single nested child. A null value simply adds nothing.
            if (obj.returnInformation != null)
            {
                XmlElement x = xmlDoc.CreateElement(GetPropertyName<AcceptCallAction>(a => a.returnInformation));
                ReflexWriteChildAttribute(x, obj.returnInformation);
                xmlEle.AppendChild(x);
            }

        }
        /// <summary>
        /// Builds a new model and fills it through the setter chain AcceptEventAction, Action_,
        /// ExecutableNode. The model therefore receives only what those base setters read.
        /// </summary>
        AcceptCallAction GetAcceptCallAction(XmlNode node)
        {
            AcceptCallAction acceptCallAction = new AcceptCallAction();
            SetAcceptCallActionAttribute(acceptCallAction, node);
            return acceptCallAction;
        }
        void SetAcceptCallActionAttribute(AcceptCallAction model, XmlNode node)
        {
            SetAcceptEventActionAttribute(model, node);

        }
        #endregion
        #region AcceptEventAction
        /// <summary>
        /// The exact-type test matters because subclasses such as AcceptCallAction also reach this
        /// method through their base calls. Without the test they would get a second xmi:type
        /// attribute.
        /// </summary>
        void WriteAcceptEventActionAttribute(XmlElement xmlEle, AcceptEventAction obj, bool writeTypeFlag = true)
        {

            if (writeTypeFlag)
                if (obj.GetType() == typeof(AcceptEventAction))
                    WriteXmiTypeAttribute(xmlEle, obj);

            WriteAction_Attribute(xmlEle, obj);
            // isUnmarshall is written only when true, so a missing attribute stands for false.
            // bool.ToString() writes "True" with a capital letter.
            if (obj.isUnmarshall)
            {
                XmlAttribute a = xmlDoc.CreateAttribute(GetPropertyName<AcceptEventAction>(a => a.isUnmarshall));
                a.Value = obj.isUnmarshall.ToString();
                xmlEle.Attributes.Append(a);
            }
            // result and trigger must be non-null collections, because foreach throws on null. An
            // empty collection just adds no children. Each item gets its own element in list
            // order; for example, two results give two result children followed by any trigger
            // children.
            foreach (var item in obj.result)
            {
                XmlElement x = xmlDoc.CreateElement("result");
                ReflexWriteChildAttribute(x, item);
                xmlEle.AppendChild(x);
            }
            foreach (var item in obj.trigger)
            {
                XmlElement x = xmlDoc.CreateElement("trigger");
                ReflexWriteChildAttribute(x, item);
                xmlEle.AppendChild(x);
            }
        }
        AcceptEventAction GetAcceptEventAction(XmlNode node)
        {
            AcceptEventAction acceptEventAction = new AcceptEventAction();
            SetAcceptEventActionAttribute(acceptEventAction, node);
            return acceptEventAction;
        }
        void SetAcceptEventActionAttribute(AcceptEventAction model, XmlNode node)
        {
            SetAction_Attribute(model, node);

        }
        #endregion
        #region Action_
        /// <summary>
        /// Action_ never writes xmi:type. Every concrete writer that reaches this method has
        /// already decided that. ExecutableNode data is written first, so it precedes every Action_
        /// attribute and child.
        /// </summary>
        void WriteAction_Attribute(XmlElement xmlEle, Action_ obj)
        {
            WriteExecutableNodeAttribute(xmlEle, obj);
            // isLocallyReentrant is emitted only when true, so readers must treat an absent
            // attribute as false.
            if (obj.isLocallyReentrant)
            {
                XmlAttribute a = xmlDoc.CreateAttribute(GetPropertyName<Action_>(a => a.isLocallyReentrant));
                a.Value = obj.isLocallyReentrant.ToString();
                xmlEle.Attributes.Append(a);
            }
            if (obj.context != null)
            {
                // context is written as a reference, not a nested element. It appears only when
                // context is non-null and NeedOutput also allows the context property. Its value
                // comes from GetTempAttributeValue.
                if (NeedOutput<Action_>(a => a.context))
                {
                    XmlAttribute a = xmlDoc.CreateAttribute(GetPropertyName<Action_>(a => a.context));
                    a.Value = GetTempAttributeValue(obj.context);
                    xmlEle.Attributes.Append(a);
                }
            }
            // Pre- and postconditions are written as full nested children, each filled by
            // ReflexWriteChildAttribute. All localPostcondition elements come before any
            // localPrecondition element. Both lists must be non-null.
            foreach (var item in obj.localPostcondition)
            {
                XmlElement x = xmlDoc.CreateElement("localPostcondition");
                ReflexWriteChildAttribute(x, item);
                xmlEle.AppendChild(x);
            }
            foreach (var item in obj.localPrecondition)
            {
                XmlElement x = xmlDoc.CreateElement("localPrecondition");
                ReflexWriteChildAttribute(x, item);
                xmlEle.AppendChild(x);
            }
        }

        /// <summary>
        /// Reading for Action_ forwards entirely to the ExecutableNode setter. No Action_ value
        /// such as isLocallyReentrant or context is set at this level.
        /// </summary>
        void SetAction_Attribute(Action_ model, XmlNode node)
        {
            SetExecutableNodeAttribute(model, node);

        }
        #endregion
        #region AddStructuralFeatureValueAction
        void WriteAddStructuralFeatureValueActionAttribute(XmlElement xmlEle, AddStructuralFeatureValueAction obj, bool writeTypeFlag = true)
        {

            // The exact-type test prevents a second xmi:type attribute when a subclass reaches
            // this method with the default flag.
            if (writeTypeFlag)
                if (obj.GetType() == typeof(AddStructuralFeatureValueAction))
                    WriteXmiTypeAttribute(xmlEle, obj);

            WriteWriteStructuralFeatureActionAttribute(xmlEle, obj);
            // isReplaceAll appears only when true. insertAt follows as a nested child after all
            // WriteStructuralFeatureAction output.
            if (obj.isReplaceAll)
            {
                XmlAttribute a = xmlDoc.CreateAttribute(GetPropertyName<AddStructuralFeatureValueAction>(a => a.isReplaceAll));
                a.Value = obj.isReplaceAll.ToString();
                xmlEle.Attributes.Append(a);
            }
            if (obj.insertAt != null)
            {
                XmlElement x = xmlDoc.CreateElement(GetPropertyName<AddStructuralFeatureValueAction>(a => a.insertAt));
                ReflexWriteChildAttribute(x, obj.insertAt);
                xmlEle.AppendChild(x);
            }
        }
        AddStructuralFeatureValueAction GetAddStructuralFeatureValueAction(XmlNode node)
        {
            AddStructuralFeatureValueAction addStructuralFeatureValueAction = new AddStructuralFeatureValueAction();
            SetAddStructuralFeatureValueActionAttribute(addStructuralFeatureValueAction, node);
            return addStructuralFeatureValueAction;
        }
        void SetAddStructuralFeatureValueActionAttribute(AddStructuralFeatureValueAction model, XmlNode node)
        {
            SetWriteStructuralFeatureActionAttribute(model, node);

        }
        #endregion
        #region CallAction
        /// <summary>
        /// This method takes no type flag and never writes xmi:type. CallBehaviorAction and
        /// CallOperationAction write the type attribute before calling here.
        /// </summary>
        void WriteCallActionAttribute(XmlElement xmlEle, CallAction obj)
        {
            WriteInvocationActionAttribute(xmlEle, obj);
            // The test is inverted here: isSynchronous is written only when false, so an absent
            // attribute means true. For example, isSynchronous = false yields
            // isSynchronous="False", while the default true yields nothing.
            if (!obj.isSynchronous)
            {
                XmlAttribute a = xmlDoc.CreateAttribute(GetPropertyName<CallAction>(a => a.isSynchronous));
                a.Value = obj.isSynchronous.ToString();
                xmlEle.Attributes.Append(a);
            }
            // Unlike AcceptEventAction's result list, these result children depend on NeedOutput
            // for CallAction.result. When NeedOutput returns false, nothing is written no matter
            // how many items the list holds.
            if (NeedOutput<CallAction>(a => a.result))
            {
                foreach (var item in obj.result)
                {
                    XmlElement x = xmlDoc.CreateElement("result");
                    ReflexWriteChildAttribute(x, item);
                    xmlEle.AppendChild(x);
                }
            }
        }
        void SetCallActionAttribute(CallAction model, XmlNode node)
        {
            SetInvocationActionAttribute(model, node);

        }
        #endregion
        #region CallBehaviorAction
        /// <summary>
        /// behavior is written as a reference attribute through GetTempAttributeValue. It comes
        /// after all InvocationAction and CallAction output.
        /// </summary>
        void WriteCallBehaviorActionAttribute(XmlElement xmlEle, CallBehaviorAction obj, bool writeTypeFlag = true)
        {
            if (writeTypeFlag)
                if (obj.GetType() == typeof(CallBehaviorAction))
                    WriteXmiTypeAttribute(xmlEle, obj);

            WriteCallActionAttribute(xmlEle, obj);
            if (obj.behavior != null)
            {
                XmlAttribute a = xmlDoc.CreateAttribute(GetPropertyName<CallBehaviorAction>(a => a.behavior));
                a.Value = GetTempAttributeValue(obj.behavior);
                xmlEle.Attributes.Append(a);
            }
        }

        /// <summary>
        /// The model is filled only by the CallAction, InvocationAction and further base setters
        /// that SetCallBehaviorActionAttribute forwards to.
        /// </summary>
        CallBehaviorAction GetCallBehaviorAction(XmlNode node)
        {
            CallBehaviorAction callBehaviorAction = new CallBehaviorAction();
            SetCallBehaviorActionAttribute(callBehaviorAction, node);
            return callBehaviorAction;
        }
        void SetCallBehaviorActionAttribute(CallBehaviorAction model, XmlNode node)
        {
            SetCallActionAttribute(model, node);

        }
        #endregion
        #region CallOperationAction
        void WriteCallOperationActionAttribute(XmlElement xmlEle, CallOperationAction obj, bool writeTypeFlag = true)
        {

            if (writeTypeFlag)
                if (obj.GetType() == typeof(CallOperationAction))
                    WriteXmiTypeAttribute(xmlEle, obj);

            WriteCallActionAttribute(xmlEle, obj);
            // operation is a reference attribute. target, by contrast, is a nested "target"
            // element serialized in full.
            if (obj.operation != null)
            {
                XmlAttribute a = xmlDoc.CreateAttribute(GetPropertyName<CallOperationAction>(a => a.operation));
                a.Value = GetTempAttributeValue(obj.operation);
                xmlEle.Attributes.Append(a);
            }
            if (obj.target != null)
            {
                XmlElement x = xmlDoc.CreateElement("target");
                ReflexWriteChildAttribute(x, obj.target);
                xmlEle.AppendChild(x);
            }
        }
        CallOperationAction GetCallOperationAction(XmlNode node)
        {
            CallOperationAction callOperationAction = new CallOperationAction();
            SetCallOperationActionAttribute(callOperationAction, node);
            return callOperationAction;
        }
        void SetCallOperationActionAttribute(CallOperationAction model, XmlNode node)
        {
            SetCallActionAttribute(model, node);

        }
        #endregion
        #region Clause
        /// <summary>
        /// Clause builds directly on the generic Element writer, not the action chain. It therefore
        /// carries none of the ExecutableNode or Action_ output.
        /// </summary>
        void WriteClauseAttribute(XmlElement xmlEle, Clause obj, bool writeTypeFlag = true)
        {

            if (writeTypeFlag)
                if (obj.GetType() == typeof(Clause))
                    WriteXmiTypeAttribute(xmlEle, obj);

            WriteElementAttribute(xmlEle, obj);
            if (obj.decider != null)
            {
                XmlAttribute a = xmlDoc.CreateAttribute(GetPropertyName<Clause>(a => a.decider));
                a.Value = GetTempAttributeValue(obj.decider);
                xmlEle.Attributes.Append(a);
            }
            // Unlike the nested children written elsewhere, these five lists hold references. Each
            // item becomes an element whose content is set only by WriteIdrefAttribute, using the
            // value from GetTempAttributeValue. For example, two test nodes produce two test
            // elements, each pointing at one node. The order is test, body, bodyOutput,
            // predecessorClause, successorClause.
            foreach (var item in obj.test)
            {
                XmlElement x = xmlDoc.CreateElement("test");
                WriteIdrefAttribute(x, GetTempAttributeValue(item));
                xmlEle.AppendChild(x);
            }
            foreach (var item in obj.body)
            {
                XmlElement x = xmlDoc.CreateElement("body");
                WriteIdrefAttribute(x, GetTempAttributeValue(item));
                xmlEle.AppendChild(x);
            }
            foreach (var item in obj.bodyOutput)
            {
                XmlElement x = xmlDoc.CreateElement("bodyOutput");
                WriteIdrefAttribute(x, GetTempAttributeValue(item));
                xmlEle.AppendChild(x);
            }
            foreach (var item in obj.predecessorClause)
            {
                XmlElement x = xmlDoc.CreateElement("predecessorClause");
                WriteIdrefAttribute(x, GetTempAttributeValue(item));
                xmlEle.AppendChild(x);
            }
            foreach (var item in obj.successorClause)
            {
                XmlElement x = xmlDoc.CreateElement("successorClause");
                WriteIdrefAttribute(x, GetTempAttributeValue(item));
                xmlEle.AppendChild(x);
            }
        }
        Clause GetClause(XmlNode node)
        {
            Clause clause = new Clause();
            SetClauseAttribute(clause, node);
            return clause;
        }
        /// <summary>
        /// Only the Element-level setter runs when a Clause is read.
        /// </summary>
        void SetClauseAttribute(Clause model, XmlNode node)
        {
            SetElementAttribute(model, node);

        }
        #endregion
        #region ClearAssociationAction
        void WriteClearAssociationActionAttribute(XmlElement xmlEle, ClearAssociationAction obj, bool writeTypeFlag = true)
        {

            if (writeTypeFlag)
                if (obj.GetType() == typeof(ClearAssociationAction))
                    WriteXmiTypeAttribute(xmlEle, obj);

            // ClearAssociationAction skips the structural-feature and link writers and goes
            // straight to the Action_ writer.
            WriteAction_Attribute(xmlEle, obj);
            if (obj.association != null)
            {
                XmlAttribute a = xmlDoc.CreateAttribute(GetPropertyName<ClearAssociationAction>(a => a.association));
                // association is handed to WriteRefAttOrChildNode under the name "association"
                // with false as the last argument. The attribute built on the line above is not
                // used further.
                WriteRefAttOrChildNode(obj.association, xmlEle, "association", false);
            }
            if (obj.object_ != null)
            {
                // The literal "object" names this element because the model property is called
                // object_.
                XmlElement x = xmlDoc.CreateElement("object");
                ReflexWriteChildAttribute(x, obj.object_);
                xmlEle.AppendChild(x);
            }
        }
        ClearAssociationAction GetClearAssociationAction(XmlNode node)
        {
            ClearAssociationAction clearAssociationAction = new ClearAssociationAction();
            SetClearAssociationActionAttribute(clearAssociationAction, node);
            return clearAssociationAction;
        }
        void SetClearAssociationActionAttribute(ClearAssociationAction model, XmlNode node)
        {
            SetAction_Attribute(model, node);

        }
        #endregion
        #region ClearStructuralFeatureAction
        void WriteClearStructuralFeatureActionAttribute(XmlElement xmlEle, ClearStructuralFeatureAction obj, bool writeTypeFlag = true)
        {

            if (writeTypeFlag)
                if (obj.GetType() == typeof(ClearStructuralFeatureAction))
                    WriteXmiTypeAttribute(xmlEle, obj);

            // Inherits the StructuralFeatureAction output. The single result child takes its
            // element name from GetPropertyName on the result property.
            WriteStructuralFeatureActionAttribute(xmlEle, obj);
            if (obj.result != null)
            {
                XmlElement x = xmlDoc.CreateElement(GetPropertyName<ClearStructuralFeatureAction>(a => a.result));
                ReflexWriteChildAttribute(x, obj.result);
                xmlEle.AppendChild(x);
            }
        }
        ClearStructuralFeatureAction GetClearStructuralFeatureAction(XmlNode node)
        {
            ClearStructuralFeatureAction clearStructuralFeatureAction = new ClearStructuralFeatureAction();
            SetClearStructuralFeatureActionAttribute(clearStructuralFeatureAction, node);
            return clearStructuralFeatureAction;
        }
        void SetClearStructuralFeatureActionAttribute(ClearStructuralFeatureAction model, XmlNode node)
        {
            SetStructuralFeatureActionAttribute(model, node);

        }
        #endregion
        #region ConditionalNode
        void WriteConditionalNodeAttribute(XmlElement xmlEle, ConditionalNode obj, bool writeTypeFlag = true)
        {

            if (writeTypeFlag)
                if (obj.GetType() == typeof(ConditionalNode))
                    WriteXmiTypeAttribute(xmlEle, obj);

            // Passes false so the StructuredActivityNode writer adds no type attribute. This
            // method has already made that decision for ConditionalNode itself.
            WriteStructuredActivityNodeAttribute(xmlEle, obj, false);
            // isDeterminate and isAssured are each written only when true.
            if (obj.isDeterminate)
            {
                XmlAttribute a = xmlDoc.CreateAttribute(GetPropertyName<ConditionalNode>(a => a.isDeterminate));
                a.Value = obj.isDeterminate.ToString();
                xmlEle.Attributes.Append(a);
            }
            if (obj.isAssured)
            {
                XmlAttribute a = xmlDoc.CreateAttribute(GetPropertyName<ConditionalNode>(a => a.isAssured));
                a.Value = obj.isAssured.ToString();
                xmlEle.Attributes.Append(a);
            }
            // Clauses are nested in full through ReflexWriteChildAttribute, and all clause
            // elements come before the result elements. Both collections must be non-null.
            foreach (var item in obj.clause)
            {
                XmlElement x = xmlDoc.CreateElement("clause");
                ReflexWriteChildAttribute(x, item);
                xmlEle.AppendChild(x);
            }
            foreach (var item in obj.result)
            {
                XmlElement x = xmlDoc.CreateElement("result");
                ReflexWriteChildAttribute(x, item);
                xmlEle.AppendChild(x);
            }
        }
        ConditionalNode GetConditionalNode(XmlNode node)
        {
            ConditionalNode conditionalNode = new ConditionalNode();
            SetConditionalNodeAttribute(conditionalNode, node);
            return conditionalNode;
        }
        void SetConditionalNodeAttribute(ConditionalNode model, XmlNode node)
        {
            SetStructuredActivityNodeAttribute(model, node);

        }
        #endregion
        #region CreateLinkAction
        void WriteCreateLinkActionAttribute(XmlElement xmlEle, CreateLinkAction obj, bool writeTypeFlag = true)
        {
            if (writeTypeFlag)
                if (obj.GetType() == typeof(CreateLinkAction))
                    WriteXmiTypeAttribute(xmlEle, obj);

            // endData here is treated as a single nullable value written as one "endData" child,
            // after the WriteLinkAction output.
            WriteWriteLinkActionAttribute(xmlEle, obj);
            if (obj.endData != null)
            {
                XmlElement x = xmlDoc.CreateElement("endData");
                ReflexWriteChildAttribute(x, obj.endData);
                xmlEle.AppendChild(x);
            }
        }
        CreateLinkAction GetCreateLinkAction(XmlNode node)
        {
            CreateLinkAction createLinkAction = new CreateLinkAction();
            SetCreateLinkActionAttribute(createLinkAction, node);
            return createLinkAction;
        }
        void SetCreateLinkActionAttribute(CreateLinkAction model, XmlNode node)
        {
            SetWriteLinkActionAttribute(model, node);

        }
        #endregion
        #region CreateLinkObjectAction
        void WriteCreateLinkObjectActionAttribute(XmlElement xmlEle, CreateLinkObjectAction obj, bool writeTypeFlag = true)
        {


            if (writeTypeFlag)
                if (obj.GetType() == typeof(CreateLinkObjectAction))
                    WriteXmiTypeAttribute(xmlEle, obj);

            // Calls the CreateLinkAction writer with its default flag. That writer's exact-type
            // test fails for a CreateLinkObjectAction, so xmi:type is not repeated. Its endData
            // child comes before this method's result child.
            WriteCreateLinkActionAttribute(xmlEle, obj);
            if (obj.result != null)
            {
                XmlElement x = xmlDoc.CreateElement("result");
                ReflexWriteChildAttribute(x, obj.result);
                xmlEle.AppendChild(x);
            }
        }
        CreateLinkObjectAction GetCreateLinkObjectAction(XmlNode node)
        {
            CreateLinkObjectAction createLinkObjectAction = new CreateLinkObjectAction();
            SetCreateLinkObjectActionAttribute(createLinkObjectAction, node);
            return createLinkObjectAction;
        }
        void SetCreateLinkObjectActionAttribute(CreateLinkObjectAction model, XmlNode node)
        {
            // Goes straight to SetWriteLinkActionAttribute and bypasses
            // SetCreateLinkActionAttribute. The outcome matches only while
            // SetCreateLinkActionAttribute does nothing but forward to the same method.
            SetWriteLinkActionAttribute(model, node);

        }
        #endregion
        #region CreateObjectAction
        void WriteCreateObjectActionAttribute(XmlElement xmlEle, CreateObjectAction obj, bool writeTypeFlag = true)
        {


            if (writeTypeFlag)
                if (obj.GetType() == typeof(CreateObjectAction))
                    WriteXmiTypeAttribute(xmlEle, obj);

            WriteAction_Attribute(xmlEle, obj);
            if (obj.result != null)
            {
                XmlElement x = xmlDoc.CreateElement("result");
                ReflexWriteChildAttribute(x, obj.result);
                xmlEle.AppendChild(x);
            }
            // classifier is written through WriteRefAttOrChildNode under the name "classifier". It
            // comes after the result child.
            if (obj.classifier != null)
            {
                WriteRefAttOrChildNode(obj.classifier, xmlEle, "classifier", false);
            }
        }
        CreateObjectAction GetCreateObjectAction(XmlNode node)
        {
            CreateObjectAction createObjectAction = new CreateObjectAction();
            SetCreateObjectActionAttribute(createObjectAction, node);
            return createObjectAction;
        }
        void SetCreateObjectActionAttribute(CreateObjectAction model, XmlNode node)
        {
            SetAction_Attribute(model, node);

        }
        #endregion
        #region DestroyLinkAction
        void WriteDestroyLinkActionAttribute(XmlElement xmlEle, DestroyLinkAction obj, bool writeTypeFlag = true)
        {
            if (writeTypeFlag)
                if (obj.GetType() == typeof(DestroyLinkAction))
                    WriteXmiTypeAttribute(xmlEle, obj);

            // Mirrors the CreateLinkAction writer: WriteLinkAction output first, then a single
            // "endData" child when endData is non-null.
            WriteWriteLinkActionAttribute(xmlEle, obj);
            if (obj.endData != null)
            {
                XmlElement x = xmlDoc.CreateElement("endData");
                ReflexWriteChildAttribute(x, obj.endData);
                xmlEle.AppendChild(x);
            }
        }
        DestroyLinkAction GetDestroyLinkAction(XmlNode node)
        {
            DestroyLinkAction destroyLinkAction = new DestroyLinkAction();
            SetDestroyLinkActionAttribute(destroyLinkAction, node);
            return destroyLinkAction;
        }
        void SetDestroyLinkActionAttribute(DestroyLinkAction model, XmlNode node)
        {
            SetWriteLinkActionAttribute(model, node);

        }
        #endregion
        #region DestroyObjectAction
        void WriteDestroyObjectActionAttribute(XmlElement xmlEle, DestroyObjectAction obj, bool writeTypeFlag = true)
        {


            if (writeTypeFlag)
                if (obj.GetType() == typeof(DestroyObjectAction))
                    WriteXmiTypeAttribute(xmlEle, obj);

            WriteAction_Attribute(xmlEle, obj);
            // isDestroyLinks and isDestroyOwnedObjects are each emitted only when true, in that
            // order, before the nested target child.
            if (obj.isDestroyLinks)
            {
                XmlAttribute a = xmlDoc.CreateAttribute(GetPropertyName<DestroyObjectAction>(a => a.isDestroyLinks));
                a.Value = obj.isDestroyLinks.ToString();
                xmlEle.Attributes.Append(a);
            }
            if (obj.isDestroyOwnedObjects)
            {
                XmlAttribute a = xmlDoc.CreateAttribute(GetPropertyName<DestroyObjectAction>(a => a.isDestroyOwnedObjects));
                a.Value = obj.isDestroyOwnedObjects.ToString();
                xmlEle.Attributes.Append(a);
            }
            if (obj.target != null)
            {
                XmlElement x = xmlDoc.CreateElement("target");
                ReflexWriteChildAttribute(x, obj.target);
                xmlEle.AppendChild(x);
            }
        }
        DestroyObjectAction GetDestroyObjectAction(XmlNode node)
        {
            DestroyObjectAction destroyObjectAction = new DestroyObjectAction();
            SetDestroyObjectActionAttribute(destroyObjectAction, node);
            return destroyObjectAction;
        }
        /// <summary>
        /// Reading a DestroyObjectAction sets only what the Action_ chain sets. The two flags and
        /// target are left at the model's defaults.
        /// </summary>
        void SetDestroyObjectActionAttribute(DestroyObjectAction model, XmlNode node)
        {
            SetAction_Attribute(model, node);

        }
        #endregion
        #endregion
    }
}
