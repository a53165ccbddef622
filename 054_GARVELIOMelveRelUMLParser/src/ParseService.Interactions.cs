/*
 * Serializes UML information-flow and interaction model objects into XML elements, and builds
 * InformationFlow, InformationItem and Interaction objects back from XML nodes. Each
 * Write*Attribute method handles one model type: it adds the type attribute only when the object's
 * runtime type is exactly that class, then calls the writer for its base type, then appends its
 * own properties. Plain references become an attribute or an idref child element holding
 * GetTempAttributeValue of the target, while owned objects are nested as child elements filled by
 * ReflexWriteChildAttribute. Elements and attributes are all created from the shared xmlDoc, so it
 * must be set before any writer runs. The Get* methods create an empty model and hand the node to
 * the matching Set* method.
 */
using MelveRel.AppFrame.Interface;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Xml;
using GARVELIO.MelveRel.UMLSyntax;
using GARVELIO.MelveRel.UMLSyntax.Actions;
using GARVELIO.MelveRel.UMLSyntax.Activities;
using GARVELIO.MelveRel.UMLSyntax.Classification;
using GARVELIO.MelveRel.UMLSyntax.CommonBehavior;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;
using GARVELIO.MelveRel.UMLSyntax.InformationFlows;
using GARVELIO.MelveRel.UMLSyntax.Interactions;
using GARVELIO.MelveRel.UMLSyntax.Values;

namespace GARVELIO.MelveRel.UMLParser
{
    public partial class ParseService
    {
        #region InformationFlow

        /// <summary>
        /// Writes an InformationFlow: packageable-element properties first, then source, target and
        /// conveyed classifiers as idref children, then realizations and the realizing activity
        /// edges, connectors and messages.
        /// </summary>
        private void WriteInformationFlowAttribute(XmlElement xmlEle, InformationFlow obj, bool writeTypeFlag = true)
        {
            if (writeTypeFlag)
            {
                // Comparing the exact runtime type, rather than using is, means only the writer
                // for the object's most derived class adds the type attribute; when a subclass
                // writer calls down to this method with the default flag, the check fails and the
                // element never gets a second type attribute.
                if (obj.GetType() == typeof(InformationFlow))
                {
                    WriteXmiTypeAttribute(xmlEle, obj, false);
                }
            }

            WritePackageableElementAttribute(xmlEle, obj);

            // A single reference is written as a child element named by GetPropertyName, carrying
            // an idref to the target's GetTempAttributeValue instead of a nested copy of the
            // target.
            if (obj.informationSource != null)
            {
                XmlElement cur_ele = xmlDoc.CreateElement(GetPropertyName<InformationFlow>(a => a.informationSource));
                WriteIdrefAttribute(cur_ele, GetTempAttributeValue(obj.informationSource));
                xmlEle.AppendChild(cur_ele);
            }
            if (obj.informationTarget != null)
            {
                XmlElement cur_ele = xmlDoc.CreateElement(GetPropertyName<InformationFlow>(a => a.informationTarget));
                WriteIdrefAttribute(cur_ele, GetTempAttributeValue(obj.informationTarget));
                xmlEle.AppendChild(cur_ele);
            }
            // Any() throws on a null collection, so conveyed must be non-null even when empty; an
            // empty collection writes nothing and each classifier gets its own conveyed element.
            if (obj.conveyed.Any())
            {
                foreach (Classifier one in obj.conveyed)
                {
                    XmlElement cur_ele = xmlDoc.CreateElement("conveyed");
                    WriteIdrefAttribute(cur_ele, GetTempAttributeValue(one));
                    xmlEle.AppendChild(cur_ele);
                }
            }

            // Realizations go through WriteRefAttOrChildNode instead of a fixed idref element, so
            // how each relationship is emitted is decided there.
            if (obj.realization.Any())
            {
                foreach (Relationship one in obj.realization)
                {
                    WriteRefAttOrChildNode(one, xmlEle, "realization");
                }
            }
            // The three realizing collections use the same idref pattern in the order activity
            // edges, connectors, messages, and the children appear in the element in that order.
            if (obj.realizingActivityEdge.Any())
            {
                foreach (ActivityEdge one in obj.realizingActivityEdge)
                {
                    XmlElement cur_ele = xmlDoc.CreateElement("realizingActivityEdge");
                    WriteIdrefAttribute(cur_ele, GetTempAttributeValue(one));
                    xmlEle.AppendChild(cur_ele);
                }
            }
            if (obj.realizingConnector.Any())
            {
                foreach (UMLSyntax.StructuredClassifiers.Connector one in obj.realizingConnector)
                {
                    XmlElement cur_ele = xmlDoc.CreateElement("realizingConnector");
                    WriteIdrefAttribute(cur_ele, GetTempAttributeValue(one));
                    xmlEle.AppendChild(cur_ele);
                }
            }
            if (obj.realizingMessage.Any())
            {
                foreach (Message one in obj.realizingMessage)
                {
                    XmlElement cur_ele = xmlDoc.CreateElement("realizingMessage");
                    WriteIdrefAttribute(cur_ele, GetTempAttributeValue(one));
                    xmlEle.AppendChild(cur_ele);
                }
            }
        }

        /// <summary>
        /// Creates an empty InformationFlow and fills it from the node; all reading is done by
        /// SetInformationFlowAttribute.
        /// </summary>
        private InformationFlow GetInformationFlow(XmlNode node)
        {
            InformationFlow information_flow = new InformationFlow();

            SetInformationFlowAttribute(information_flow, node);

            return information_flow;
        }

        private void SetInformationFlowAttribute(InformationFlow model, XmlNode node)
        {
            SetPackageableElementAttribute(model, node);
        }

        /// <summary>
        /// Writes an InformationItem: classifier properties first, then each represented classifier
        /// through WriteRefAttOrChildNode under the name represented.
        /// </summary>
        private void WriteInformationItemAttribute(XmlElement xmlEle, InformationItem obj, bool writeTypeFlag = true)
        {
            if (writeTypeFlag)
            {
                if (obj.GetType() == typeof(InformationItem))
                {
                    WriteXmiTypeAttribute(xmlEle, obj, false);
                }
            }

            WriteClassifierAttribute(xmlEle, obj);

            if (obj.represented.Any())
            {
                foreach (Classifier one in obj.represented)
                {
                    WriteRefAttOrChildNode(one, xmlEle, "represented");
                }
            }
        }

        /// <summary>
        /// Same create-then-fill pattern as GetInformationFlow; the node's data is applied by
        /// SetInformationItemAttribute.
        /// </summary>
        private InformationItem GetInformationItem(XmlNode node)
        {
            InformationItem information_item = new InformationItem();

            SetInformationItemAttribute(information_item, node);

            return information_item;
        }

        private void SetInformationItemAttribute(InformationItem model, XmlNode node)
        {
            SetPackageableElementAttribute(model, node);
        }



        #endregion

        #region Interactions

        /// <summary>
        /// Writes an ActionExecutionSpecification as an execution specification plus an action
        /// attribute whose value is the action's GetTempAttributeValue, so the action is
        /// referenced, not nested.
        /// </summary>
        private void WriteActionExecutionSpecificationAttribute(XmlElement xmlEle, ActionExecutionSpecification obj, bool writeTypeFlag = true)
        {
            if (writeTypeFlag)
            {
                if (obj.GetType() == typeof(ActionExecutionSpecification))
                {
                    WriteXmiTypeAttribute(xmlEle, obj, false);
                }
            }

            // The base call runs before the action attribute is added, so fragment properties and
            // the finish and start occurrences are written first.
            WriteExecutionSpecificationAttribute(xmlEle, obj);
            if (obj.action != null)
            {
                XmlAttribute attr = xmlDoc.CreateAttribute(GetPropertyName<ActionExecutionSpecification>(a => a.action));
                attr.Value = GetTempAttributeValue(obj.action);
                xmlEle.Attributes.Append(attr);
            }
        }

        

        /// <summary>
        /// Same shape as the action variant, but the attribute references the behavior instead of
        /// an action.
        /// </summary>
        private void WriteBehaviorExecutionSpecificationAttribute(XmlElement xmlEle, BehaviorExecutionSpecification obj, bool writeTypeFlag = true)
        {
            if (writeTypeFlag)
            {
                if (obj.GetType() == typeof(BehaviorExecutionSpecification))
                {
                    WriteXmiTypeAttribute(xmlEle, obj, false);
                }
            }

            WriteExecutionSpecificationAttribute(xmlEle, obj);
            if (obj.behavior != null)
            {
                XmlAttribute attr = xmlDoc.CreateAttribute(GetPropertyName<BehaviorExecutionSpecification>(a => a.behavior));
                attr.Value = GetTempAttributeValue(obj.behavior);
                xmlEle.Attributes.Append(attr);
            }
        }

        

        /// <summary>
        /// Writes a CombinedFragment: fragment properties, the operator attribute, then owned gates
        /// and operands as nested children.
        /// </summary>
        private void WriteCombinedFragmentAttribute(XmlElement xmlEle, CombinedFragment obj, bool writeTypeFlag = true)
        {
            if (writeTypeFlag)
            {
                if (obj.GetType() == typeof(CombinedFragment))
                {
                    WriteXmiTypeAttribute(xmlEle, obj, false);
                }
            }

            WriteInteractionFragmentAttribute(xmlEle, obj);
            // The operator is written on every call, unlike the optional references elsewhere,
            // which are skipped when null.
            XmlAttribute attr = xmlDoc.CreateAttribute(GetPropertyName<CombinedFragment>(a => a.interactionOperator));
            // TrimEnd removes every trailing underscore from the text, so a member spelled loop_
            // would be written as loop, while a name without an underscore is left unchanged.
            attr.Value = obj.interactionOperator.ToString().TrimEnd('_');
            xmlEle.Attributes.Append(attr);
            if (obj.cfragmentGate.Any())
            {
                // Gates and operands are serialized in full inside their own elements by
                // ReflexWriteChildAttribute rather than referenced by idref.
                foreach (Gate one in obj.cfragmentGate)
                {
                    XmlElement cur_ele = xmlDoc.CreateElement("cfragmentGate");
                    ReflexWriteChildAttribute(cur_ele, one);
                    xmlEle.AppendChild(cur_ele);
                }
            }
            if (obj.operand.Any())
            {
                foreach (InteractionOperand one in obj.operand)
                {
                    XmlElement cur_ele = xmlDoc.CreateElement("operand");
                    ReflexWriteChildAttribute(cur_ele, one);
                    xmlEle.AppendChild(cur_ele);
                }
            }
        }

        /// <summary>
        /// Writes a ConsiderIgnoreFragment by reusing the CombinedFragment writer and adding its
        /// message references.
        /// </summary>
        private void WriteConsiderIgnoreFragmentAttribute(XmlElement xmlEle, ConsiderIgnoreFragment obj, bool writeTypeFlag = true)
        {
            if (writeTypeFlag)
            {
                if (obj.GetType() == typeof(ConsiderIgnoreFragment))
                {
                    WriteXmiTypeAttribute(xmlEle, obj, false);
                }
            }

            // The default flag lets WriteCombinedFragmentAttribute test the type, but the runtime
            // type here is ConsiderIgnoreFragment, so that test fails and no second type attribute
            // is added.
            WriteCombinedFragmentAttribute(xmlEle, obj);
            if (obj.message.Any())
            {
                // Messages are written as idref children rather than nested, so their content is
                // not repeated inside the fragment.
                foreach (NamedElement one in obj.message)
                {
                    XmlElement cur_ele = xmlDoc.CreateElement("message");
                    WriteIdrefAttribute(cur_ele, GetTempAttributeValue(one));
                    xmlEle.AppendChild(cur_ele);
                }
            }
        }

        /// <summary>
        /// Writes a Continuation: fragment properties plus the setting flag.
        /// </summary>
        private void WriteContinuationAttribute(XmlElement xmlEle, Continuation obj, bool writeTypeFlag = true)
        {
            if (writeTypeFlag)
            {
                if (obj.GetType() == typeof(Continuation))
                {
                    WriteXmiTypeAttribute(xmlEle, obj, false);
                }
            }

            WriteInteractionFragmentAttribute(xmlEle, obj);
            // Only a true setting is written and false leaves the attribute out; bool.ToString
            // produces True with a capital T, which is the value stored.
            if (obj.setting)
            {
                XmlAttribute attr = xmlDoc.CreateAttribute(GetPropertyName<Continuation>(a => a.setting));
                attr.Value = obj.setting.ToString();
                xmlEle.Attributes.Append(attr);
            }
        }

        /// <summary>
        /// A DestructionOccurrenceSpecification adds nothing of its own, so after its type check
        /// all content comes from the message-occurrence writer, whose exact-type check then fails
        /// and adds no second type.
        /// </summary>
        private void WriteDestructionOccurrenceSpecificationAttribute(XmlElement xmlEle, DestructionOccurrenceSpecification obj, bool writeTypeFlag = true)
        {
            if (writeTypeFlag)
            {
                if (obj.GetType() == typeof(DestructionOccurrenceSpecification))
                {
                    WriteXmiTypeAttribute(xmlEle, obj, false);
                }
            }

            WriteMessageOccurrenceSpecificationAttribute(xmlEle, obj);
        }

        /// <summary>
        /// Writes an ExecutionOccurrenceSpecification with an execution attribute holding
        /// GetTempAttributeValue of obj.execution, when it is set.
        /// </summary>
        private void WriteExecutionOccurrenceSpecificationAttribute(XmlElement xmlEle, ExecutionOccurrenceSpecification obj, bool writeTypeFlag = true)
        {
            if (writeTypeFlag)
            {
                if (obj.GetType() == typeof(ExecutionOccurrenceSpecification))
                {
                    WriteXmiTypeAttribute(xmlEle, obj, false);
                }
            }

            WriteOccurrenceSpecificationAttribute(xmlEle, obj);
            if (obj.execution != null)
            {
                XmlAttribute attr = xmlDoc.CreateAttribute(GetPropertyName<ExecutionOccurrenceSpecification>(a => a.execution));
                attr.Value = GetTempAttributeValue(obj.execution);
                xmlEle.Attributes.Append(attr);
            }
        }

        /// <summary>
        /// Writes the part shared by execution specifications; the action and behavior writers call
        /// this before adding their own attribute.
        /// </summary>
        private void WriteExecutionSpecificationAttribute(XmlElement xmlEle, ExecutionSpecification obj, bool writeTypeFlag = true)
        {
            if (writeTypeFlag)
            {
                if (obj.GetType() == typeof(ExecutionSpecification))
                {
                    WriteXmiTypeAttribute(xmlEle, obj, false);
                }
            }

            WriteInteractionFragmentAttribute(xmlEle, obj);
            // finish is handled before start, so whatever WriteRefAttOrChildNode emits for finish
            // comes ahead of start; both are skipped when null.
            if (obj.finish != null)
            {
                WriteRefAttOrChildNode(obj.finish, xmlEle, "finish", false);
            }
            if (obj.start != null)
            {
                WriteRefAttOrChildNode(obj.start, xmlEle, "start", false);
            }
        }

        /// <summary>
        /// A Gate has no properties beyond those of a message end, so only the type and the
        /// message-end part are written.
        /// </summary>
        private void WriteGateAttribute(XmlElement xmlEle, Gate obj, bool writeTypeFlag = true)
        {
            if (writeTypeFlag)
            {
                if (obj.GetType() == typeof(Gate))
                {
                    WriteXmiTypeAttribute(xmlEle, obj, false);
                }
            }

            WriteMessageEndAttribute(xmlEle, obj);
        }

        /// <summary>
        /// Writes a GeneralOrdering: named-element properties, then the after and before
        /// occurrences through WriteRefAttOrChildNode, each only when set.
        /// </summary>
        private void WriteGeneralOrderingAttribute(XmlElement xmlEle, GeneralOrdering obj, bool writeTypeFlag = true)
        {
            if (writeTypeFlag)
            {
                if (obj.GetType() == typeof(GeneralOrdering))
                {
                    WriteXmiTypeAttribute(xmlEle, obj, false);
                }
            }

            WriteNamedElementAttribute(xmlEle, obj);
            if (obj.after != null)
            {
                WriteRefAttOrChildNode(obj.after, xmlEle, "after", false);
            }
            if (obj.before != null)
            {
                WriteRefAttOrChildNode(obj.before, xmlEle, "before", false);
            }
        }

        /// <summary>
        /// Writes an Interaction: behavior properties, then owned actions, formal gates, fragments,
        /// lifelines, messages, general orderings and observations as nested children, with covered
        /// lifelines written as idref references.
        /// </summary>
        private void WriteInteractionAttribute(XmlElement xmlEle, Interaction obj, bool writeTypeFlag = true)
        {
            if (writeTypeFlag)
            {
                if (obj.GetType() == typeof(Interaction))
                {
                    WriteXmiTypeAttribute(xmlEle, obj, false);
                }
            }

            // WriteBehaviorAttribute runs first, so behavior-level content precedes the
            // interaction's own children in the element.
            WriteBehaviorAttribute(xmlEle, obj);
            // Each owned collection gets one element per item, named after the collection and
            // filled by ReflexWriteChildAttribute; empty collections add nothing.
            if (obj.action.Any())
            {
                foreach (Action_ one in obj.action)
                {
                    XmlElement cur_ele = xmlDoc.CreateElement("action");
                    ReflexWriteChildAttribute(cur_ele, one);
                    xmlEle.AppendChild(cur_ele);
                }
            }
            if (obj.formalGate.Any())
            {
                foreach (Gate one in obj.formalGate)
                {
                    XmlElement cur_ele = xmlDoc.CreateElement("formalGate");
                    ReflexWriteChildAttribute(cur_ele, one);
                    xmlEle.AppendChild(cur_ele);
                }
            }
            if (obj.fragment.Any())
            {
                foreach (InteractionFragment one in obj.fragment)
                {
                    XmlElement cur_ele = xmlDoc.CreateElement("fragment");
                    ReflexWriteChildAttribute(cur_ele, one);
                    xmlEle.AppendChild(cur_ele);
                }
            }
            if (obj.lifeline.Any())
            {
                foreach (Lifeline one in obj.lifeline)
                {
                    XmlElement cur_ele = xmlDoc.CreateElement("lifeline");
                    ReflexWriteChildAttribute(cur_ele, one);
                    xmlEle.AppendChild(cur_ele);
                }
            }
            if (obj.message.Any())
            {
                foreach (Message one in obj.message)
                {
                    XmlElement cur_ele = xmlDoc.CreateElement("message");
                    ReflexWriteChildAttribute(cur_ele, one);
                    xmlEle.AppendChild(cur_ele);
                }
            }

            // Unlike the lifeline list above, covered lifelines are only referenced by idref, so
            // their content is not written a second time.
            if (obj.covered.Any())
            {
                foreach (Lifeline one in obj.covered)
                {
                    XmlElement cur_ele = xmlDoc.CreateElement("covered");
                    WriteIdrefAttribute(cur_ele, GetTempAttributeValue(one));
                    xmlEle.AppendChild(cur_ele);
                }
            }
            if (obj.generalOrdering.Any())
            {
                foreach (GeneralOrdering one in obj.generalOrdering)
                {
                    XmlElement cur_ele = xmlDoc.CreateElement("generalOrdering");
                    ReflexWriteChildAttribute(cur_ele, one);
                    xmlEle.AppendChild(cur_ele);
                }
            }
            if (obj.observation.Any())
            {
                foreach (Observation one in obj.observation)
                {
                    XmlElement cur_ele = xmlDoc.CreateElement("observation");
                    ReflexWriteChildAttribute(cur_ele, one);
                    xmlEle.AppendChild(cur_ele);
                }
            }
        }

        /// <summary>
        /// Creates an empty Interaction and fills it through SetInteractionAttribute, which applies
        /// behavior properties from the node.
        /// </summary>
        private Interaction GetInteraction(XmlNode node)
        {
            Interaction interaction = new Interaction();

            SetInteractionAttribute(interaction, node);

            return interaction;
        }

        private void SetInteractionAttribute(Interaction model, XmlNode node)
        {
            SetBehaviorAttribute(model, node);
        }

        /// <summary>
        /// Writes an InteractionConstraint: constraint properties, then maxint and minint as
        /// attributes holding GetTempAttributeValue, so they are referenced, unlike the operand's
        /// guard, which is nested.
        /// </summary>
        private void WriteInteractionConstraintAttribute(XmlElement xmlEle, InteractionConstraint obj, bool writeTypeFlag = true)
        {
            if (writeTypeFlag)
            {
                if (obj.GetType() == typeof(InteractionConstraint))
                {
                    WriteXmiTypeAttribute(xmlEle, obj, false);
                }
            }

            WriteConstraintAttribute(xmlEle, obj);
            // maxint and minint are independent: either may be written without the other, and
            // neither appears when null.
            if (obj.maxint != null)
            {
                XmlAttribute attr = xmlDoc.CreateAttribute(GetPropertyName<InteractionConstraint>(a => a.maxint));
                attr.Value = GetTempAttributeValue(obj.maxint);
                xmlEle.Attributes.Append(attr);
            }
            if (obj.minint != null)
            {
                XmlAttribute attr = xmlDoc.CreateAttribute(GetPropertyName<InteractionConstraint>(a => a.minint));
                attr.Value = GetTempAttributeValue(obj.minint);
                xmlEle.Attributes.Append(attr);
            }
        }

        /// <summary>
        /// Writes the part shared by interaction fragments; it takes no type flag and adds no type
        /// attribute because each caller in this class has already run its own type check before
        /// calling it.
        /// </summary>
        private void WriteInteractionFragmentAttribute(XmlElement xmlEle, InteractionFragment obj)
        {
            WriteNamedElementAttribute(xmlEle, obj);
            // Covered lifelines become idref children while general orderings are nested in full;
            // empty collections write nothing.
            if (obj.covered.Any())
            {
                foreach (Lifeline one in obj.covered)
                {
                    XmlElement cur_ele = xmlDoc.CreateElement("covered");
                    WriteIdrefAttribute(cur_ele, GetTempAttributeValue(one));
                    xmlEle.AppendChild(cur_ele);
                }
            }
            if (obj.generalOrdering.Any())
            {
                foreach (GeneralOrdering one in obj.generalOrdering)
                {
                    XmlElement cur_ele = xmlDoc.CreateElement("generalOrdering");
                    ReflexWriteChildAttribute(cur_ele, one);
                    xmlEle.AppendChild(cur_ele);
                }
            }
        }

        /// <summary>
        /// Writes an InteractionOperand: fragment properties, its guard nested in an element named
        /// by GetPropertyName, then each nested fragment in its own fragment element.
        /// </summary>
        private void WriteInteractionOperandAttribute(XmlElement xmlEle, InteractionOperand obj, bool writeTypeFlag = true)
        {
            if (writeTypeFlag)
            {
                if (obj.GetType() == typeof(InteractionOperand))
                {
                    WriteXmiTypeAttribute(xmlEle, obj, false);
                }
            }

            WriteInteractionFragmentAttribute(xmlEle, obj);
            if (obj.guard != null)
            {
                XmlElement cur_ele = xmlDoc.CreateElement(GetPropertyName<InteractionOperand>(a => a.guard));
                ReflexWriteChildAttribute(cur_ele, obj.guard);
                xmlEle.AppendChild(cur_ele);
            }
            if (obj.fragment.Any())
            {
                foreach (InteractionFragment one in obj.fragment)
                {
                    XmlElement cur_ele = xmlDoc.CreateElement("fragment");
                    ReflexWriteChildAttribute(cur_ele, one);
                    xmlEle.AppendChild(cur_ele);
                }
            }
        }

        /// <summary>
        /// Writes an InteractionUse: refersTo as a reference attribute, returnValue and
        /// returnValueRecipient nested under property-named elements, then actual gates and
        /// arguments as nested children.
        /// </summary>
        private void WriteInteractionUseAttribute(XmlElement xmlEle, InteractionUse obj, bool writeTypeFlag = true)
        {
            if (writeTypeFlag)
            {
                if (obj.GetType() == typeof(InteractionUse))
                {
                    WriteXmiTypeAttribute(xmlEle, obj, false);
                }
            }

            WriteInteractionFragmentAttribute(xmlEle, obj);
            if (obj.refersTo != null)
            {
                XmlAttribute attr = xmlDoc.CreateAttribute(GetPropertyName<InteractionUse>(a => a.refersTo));
                attr.Value = GetTempAttributeValue(obj.refersTo);
                xmlEle.Attributes.Append(attr);
            }
            if (obj.returnValue != null)
            {
                XmlElement cur_ele = xmlDoc.CreateElement(GetPropertyName<InteractionUse>(a => a.returnValue));
                ReflexWriteChildAttribute(cur_ele, obj.returnValue);
                xmlEle.AppendChild(cur_ele);
            }
            if (obj.returnValueRecipient != null)
            {
                XmlElement cur_ele = xmlDoc.CreateElement(GetPropertyName<InteractionUse>(a => a.returnValueRecipient));
                ReflexWriteChildAttribute(cur_ele, obj.returnValueRecipient);
                xmlEle.AppendChild(cur_ele);
            }
            if (obj.actualGate.Any())
            {
                foreach (Gate one in obj.actualGate)
                {
                    XmlElement cur_ele = xmlDoc.CreateElement("actualGate");
                    ReflexWriteChildAttribute(cur_ele, one);
                    xmlEle.AppendChild(cur_ele);
                }
            }
            if (obj.argument.Any())
            {
                foreach (ValueSpecification one in obj.argument)
                {
                    XmlElement cur_ele = xmlDoc.CreateElement("argument");
                    ReflexWriteChildAttribute(cur_ele, one);
                    xmlEle.AppendChild(cur_ele);
                }
            }
        }

        /// <summary>
        /// Writes a Lifeline: decomposedAs as a reference attribute, represents through
        /// WriteRefAttOrChildNode, selector nested, and coveredBy fragments as idref children.
        /// </summary>
        private void WriteLifelineAttribute(XmlElement xmlEle, Lifeline obj, bool writeTypeFlag = true)
        {
            if (writeTypeFlag)
            {
                if (obj.GetType() == typeof(Lifeline))
                {
                    WriteXmiTypeAttribute(xmlEle, obj, false);
                }
            }

            WriteNamedElementAttribute(xmlEle, obj);
            if (obj.decomposedAs != null)
            {
                XmlAttribute attr = xmlDoc.CreateAttribute(GetPropertyName<Lifeline>(a => a.decomposedAs));
                attr.Value = GetTempAttributeValue(obj.decomposedAs);
                xmlEle.Attributes.Append(attr);
            }
            if (obj.represents != null)
            {
                WriteRefAttOrChildNode(obj.represents, xmlEle, "represents", false);
            }
            if (obj.selector != null)
            {
                XmlElement cur_ele = xmlDoc.CreateElement("selector");
                ReflexWriteChildAttribute(cur_ele, obj.selector);
                xmlEle.AppendChild(cur_ele);
            }
            // coveredBy lists fragments by idref only, so serializing a lifeline never writes a
            // fragment's content.
            if (obj.coveredBy.Any())
            {
                foreach (InteractionFragment one in obj.coveredBy)
                {
                    XmlElement cur_ele = xmlDoc.CreateElement("coveredBy");
                    WriteIdrefAttribute(cur_ele, GetTempAttributeValue(one));
                    xmlEle.AppendChild(cur_ele);
                }
            }
        }

        /// <summary>
        /// Writes a Message: named-element properties, the kind and sort attributes, optional
        /// references to connector, receive and send events and signature, then nested arguments.
        /// </summary>
        private void WriteMessageAttribute(XmlElement xmlEle, Message obj, bool writeTypeFlag = true)
        {
            if (writeTypeFlag)
            {
                if (obj.GetType() == typeof(Message))
                {
                    WriteXmiTypeAttribute(xmlEle, obj, false);
                }
            }

            WriteNamedElementAttribute(xmlEle, obj);
            // messageKind and messageSort are written on every call, and unlike the interaction
            // operator their ToString text is not trimmed.
            XmlAttribute attr = xmlDoc.CreateAttribute(GetPropertyName<Message>(a => a.messageKind));
            attr.Value = obj.messageKind.ToString();
            xmlEle.Attributes.Append(attr);
            XmlAttribute attr0 = xmlDoc.CreateAttribute(GetPropertyName<Message>(a => a.messageSort));
            attr0.Value = obj.messageSort.ToString();
            xmlEle.Attributes.Append(attr0);
            if (obj.connector != null)
            {
                // Each optional reference gets its own attribute variable; all four are skipped
                // when null and otherwise hold GetTempAttributeValue of the target.
                XmlAttribute attr1 = xmlDoc.CreateAttribute(GetPropertyName<Message>(a => a.connector));
                attr1.Value = GetTempAttributeValue(obj.connector);
                xmlEle.Attributes.Append(attr1);
            }
            if (obj.receiveEvent != null)
            {
                XmlAttribute attr2 = xmlDoc.CreateAttribute(GetPropertyName<Message>(a => a.receiveEvent));
                attr2.Value = GetTempAttributeValue(obj.receiveEvent);
                xmlEle.Attributes.Append(attr2);
            }
            if (obj.sendEvent != null)
            {
                XmlAttribute attr3 = xmlDoc.CreateAttribute(GetPropertyName<Message>(a => a.sendEvent));
                attr3.Value = GetTempAttributeValue(obj.sendEvent);
                xmlEle.Attributes.Append(attr3);
            }
            if (obj.signature != null)
            {
                XmlAttribute attr4 = xmlDoc.CreateAttribute(GetPropertyName<Message>(a => a.signature));
                attr4.Value = GetTempAttributeValue(obj.signature);
                xmlEle.Attributes.Append(attr4);
            }
            if (obj.argument.Any())
            {
                foreach (ValueSpecification one in obj.argument)
                {
                    XmlElement cur_ele = xmlDoc.CreateElement("argument");
                    ReflexWriteChildAttribute(cur_ele, one);
                    xmlEle.AppendChild(cur_ele);
                }
            }
        }

        /// <summary>
        /// Writes the part shared by message ends, used by the gate and message-occurrence writers;
        /// like the fragment writer it takes no type flag.
        /// </summary>
        private void WriteMessageEndAttribute(XmlElement xmlEle, MessageEnd obj)
        {
            WriteNamedElementAttribute(xmlEle, obj);
            // The message is stored as a reference attribute, not nested, so writing a message end
            // never serializes the message itself.
            if (obj.message != null)
            {
                XmlAttribute attr = xmlDoc.CreateAttribute(GetPropertyName<MessageEnd>(a => a.message));
                attr.Value = GetTempAttributeValue(obj.message);
                xmlEle.Attributes.Append(attr);
            }
        }

        /// <summary>
        /// Writes a MessageOccurrenceSpecification through the message-end writer, then writes
        /// covered lifelines and general orderings itself in the same way as
        /// WriteInteractionFragmentAttribute, which is not called here.
        /// </summary>
        private void WriteMessageOccurrenceSpecificationAttribute(XmlElement xmlEle, MessageOccurrenceSpecification obj, bool writeTypeFlag = true)
        {
            if (writeTypeFlag)
            {
                if (obj.GetType() == typeof(MessageOccurrenceSpecification))
                {
                    WriteXmiTypeAttribute(xmlEle, obj, false);
                }
            }

            WriteMessageEndAttribute(xmlEle, obj);
            // The property is passed under the name GeneralizationOccurrenceSpecification, capital
            // G included, to WriteRefAttOrChildNode.
            if (obj.GeneralizationOccurrenceSpecification != null)
            {
                WriteRefAttOrChildNode(obj.GeneralizationOccurrenceSpecification, xmlEle, "GeneralizationOccurrenceSpecification", false);
            }
            if (obj.covered.Any())
            {
                foreach (Lifeline one in obj.covered)
                {
                    XmlElement cur_ele = xmlDoc.CreateElement("covered");
                    WriteIdrefAttribute(cur_ele, GetTempAttributeValue(one));
                    xmlEle.AppendChild(cur_ele);
                }
            }
            if (obj.generalOrdering.Any())
            {
                foreach (GeneralOrdering one in obj.generalOrdering)
                {
                    XmlElement cur_ele = xmlDoc.CreateElement("generalOrdering");
                    ReflexWriteChildAttribute(cur_ele, one);
                    xmlEle.AppendChild(cur_ele);
                }
            }
        }
        #endregion
    }
}
