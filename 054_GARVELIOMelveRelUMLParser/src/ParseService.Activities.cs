/*
 * Converts activity-diagram model objects (interruptible regions, join and merge nodes, object
 * flows, object nodes and variables) into XMI elements, and builds some of them back from XML
 * nodes. Each Write method first writes its own xmi:type when asked to. It then calls the writer
 * of its base type, so inherited attributes land on the same element, and finally adds its own
 * attributes and children through the shared xmlDoc. References to other model objects are written
 * as idref children or attribute values taken from GetTempAttributeValue, while owned values are
 * nested through ReflexWriteChildAttribute. Each Get method creates an empty object and fills it
 * through its Set method, which passes the node to the setter of the base type.
 */
using System.Xml;
using GARVELIO.MelveRel.UMLSyntax.Activities;
using GARVELIO.MelveRel.UMLSyntax.Additional;
using GARVELIO.MelveRel.UMLSyntax.BaseObject;
using GARVELIO.MelveRel.UMLSyntax.StateMachines;

namespace GARVELIO.MelveRel.UMLParser
{
    public partial class ParseService
    {
        private void WriteInterruptibleActivityRegionAttribute(XmlElement xmlEle, InterruptibleActivityRegion obj, bool writeTypeFlag = true)
        {
            //类型：需要判断，与父节点类型不同时，输出此节点类型
            if (writeTypeFlag)
            {
                // The exact runtime-type comparison means a subclass instance passing through here
                // gets no xmi:type from this method. Only a plain InterruptibleActivityRegion
                // does, and only when writeTypeFlag is true.
                if (obj.GetType() == typeof(InterruptibleActivityRegion)) { WriteXmiTypeAttribute(xmlEle, obj, false); }
            }

            // The base writer runs on the same element before the loops below, so inherited
            // members are added ahead of the edge and node references.
            WriteActivityGroupAttribute(xmlEle, obj);

            //属性赋值
            //interruptingEdge
            foreach (ActivityEdge item1 in obj.interruptingEdge)
            {
                // Each interrupting edge becomes its own child element holding only an idref, so
                // three edges give three sibling elements and an empty list writes none; the edges
                // themselves are not nested here.
                XmlElement itemEle1 = xmlDoc.CreateElement(GetPropertyName<InterruptibleActivityRegion>(a => a.interruptingEdge));
                WriteIdrefAttribute(itemEle1, GetTempAttributeValue(item1));
                xmlEle.AppendChild(itemEle1);
            }
            //node
            foreach (ActivityNode item2 in obj.node)
            {
                // Contained nodes are also referenced by idref, one child element per node, rather
                // than serialized in place.
                XmlElement itemEle2 = xmlDoc.CreateElement(GetPropertyName<InterruptibleActivityRegion>(a => a.node));
                WriteIdrefAttribute(itemEle2, GetTempAttributeValue(item2));
                xmlEle.AppendChild(itemEle2);
            }
        }

        private InterruptibleActivityRegion GetInterruptibleActivityRegion(XmlNode node)
        {
            InterruptibleActivityRegion model = new InterruptibleActivityRegion();
            SetInterruptibleActivityRegionAttribute(model, node);
            return model;
        }

        private void SetInterruptibleActivityRegionAttribute(InterruptibleActivityRegion model, XmlNode node)
        {
            SetActivityGroupAttribute(model, node);
        }

        private void WriteJoinNodeAttribute(XmlElement xmlEle, JoinNode obj, bool writeTypeFlag = true)
        {
            //类型：需要判断，与父节点类型不同时，输出此节点类型
            if (writeTypeFlag)
            {
                if (obj.GetType() == typeof(JoinNode)) { WriteXmiTypeAttribute(xmlEle, obj, false); }
            }

            WriteControlNodeAttribute(xmlEle, obj);

            //属性赋值
            //isCombineDuplicate
            if (!obj.isCombineDuplicate)
            {
                // Only false is written because true is the value assumed when the attribute is
                // absent. With isCombineDuplicate false, the element gets the attribute with the
                // value "False", since bool.ToString capitalizes it.
                XmlAttribute attrisCombineDuplicate = xmlDoc.CreateAttribute(GetPropertyName<JoinNode>(a => a.isCombineDuplicate));
                attrisCombineDuplicate.Value = obj.isCombineDuplicate.ToString();
                xmlEle.Attributes.Append(attrisCombineDuplicate);
            }
            //joinSpec
            if (obj.joinSpec != null)
            {
                XmlElement itemEle = xmlDoc.CreateElement(GetPropertyName<JoinNode>(a => a.joinSpec));
                // joinSpec is an owned value, so it is nested as a full child element rather than
                // referenced by id.
                ReflexWriteChildAttribute(itemEle, obj.joinSpec);
                xmlEle.AppendChild(itemEle);
            }
        }

        private JoinNode GetJoinNode(XmlNode node)
        {
            JoinNode model = new JoinNode();
            SetJoinNodeAttribute(model, node);
            return model;
        }

        private void SetJoinNodeAttribute(JoinNode model, XmlNode node)
        {
            SetControlNodeAttribute(model, node);
        }

        private void WriteMergeNodeAttribute(XmlElement xmlEle, MergeNode obj, bool writeTypeFlag = true)
        {
            //类型：需要判断，与父节点类型不同时，输出此节点类型
            if (writeTypeFlag)
            {
                if (obj.GetType() == typeof(MergeNode)) { WriteXmiTypeAttribute(xmlEle, obj, false); }
            }

            // MergeNode adds nothing of its own, so after the optional xmi:type everything on the
            // element comes from the control-node writer.
            WriteControlNodeAttribute(xmlEle, obj);
        }

        private MergeNode GetMergeNode(XmlNode node)
        {
            MergeNode model = new MergeNode();
            SetMergeNodeAttribute(model, node);
            return model;
        }

        private void SetMergeNodeAttribute(MergeNode model, XmlNode node)
        {
            SetControlNodeAttribute(model, node);
        }

        private void WriteObjectFlowAttribute(XmlElement xmlEle, ObjectFlow obj, bool writeTypeFlag = true)
        {
            //类型：需要判断，与父节点类型不同时，输出此节点类型
            if (writeTypeFlag)
            {
                if (obj.GetType() == typeof(ObjectFlow)) { WriteXmiTypeAttribute(xmlEle, obj, false); }
            }

            WriteActivityEdgeAttribute(xmlEle, obj);

            //属性赋值
            //isMulticast
            if (obj.isMulticast)
            {
                // Unlike isCombineDuplicate, only true is written, so a missing isMulticast
                // means false.
                XmlAttribute attrisMulticast = xmlDoc.CreateAttribute(GetPropertyName<ObjectFlow>(a => a.isMulticast));
                attrisMulticast.Value = obj.isMulticast.ToString();
                xmlEle.Attributes.Append(attrisMulticast);
            }

            //isMultireceive
            XmlElement itemEle = xmlDoc.CreateElement(GetPropertyName<ObjectFlow>(a => a.isMultireceive));
            ReflexWriteChildAttribute(itemEle, obj.isMultireceive);
            xmlEle.AppendChild(itemEle);

            //selection
            if (obj.selection != null)
            {
                XmlAttribute attrselection = xmlDoc.CreateAttribute(GetPropertyName<ObjectFlow>(a => a.selection));
                // selection and transformation are references, so only their id value from
                // GetTempAttributeValue goes into an attribute, and a null reference leaves the
                // attribute out.
                attrselection.Value = GetTempAttributeValue(obj.selection);
                xmlEle.Attributes.Append(attrselection);
            }
            //transformation
            if (obj.transformation != null)
            {
                XmlAttribute attrtransformation = xmlDoc.CreateAttribute(GetPropertyName<ObjectFlow>(a => a.transformation));
                attrtransformation.Value = GetTempAttributeValue(obj.transformation);
                xmlEle.Attributes.Append(attrtransformation);
            }
        }

        private ObjectFlow GetObjectFlow(XmlNode node)
        {
            ObjectFlow model = new ObjectFlow();
            SetObjectFlowAttribute(model, node);
            return model;
        }

        private void SetObjectFlowAttribute(ObjectFlow model, XmlNode node)
        {
            SetActivityEdgeAttribute(model, node);
        }

        /// <summary>
        /// Takes no writeTypeFlag and never writes xmi:type itself; it only adds the object-node
        /// members on top of the activity-node writer.
        /// </summary>
        private void WriteObjectNodeAttribute(XmlElement xmlEle, ObjectNode obj)
        {
            WriteActivityNodeAttribute(xmlEle, obj);

            //属性赋值
            XmlAttribute attrordering = xmlDoc.CreateAttribute(GetPropertyName<ObjectNode>(a => a.ordering));
            // ordering is written on every call as the enum member name from ToString, even when
            // it holds its default value.
            attrordering.Value = obj.ordering.ToString();
            xmlEle.Attributes.Append(attrordering);

            if (obj.selection != null)
            {
                XmlAttribute attrselection = xmlDoc.CreateAttribute(GetPropertyName<ObjectNode>(a => a.selection));
                attrselection.Value = GetTempAttributeValue(obj.selection);
                xmlEle.Attributes.Append(attrselection);
            }
            if (obj.upperBound != null)
            {
                XmlElement eleupperBound = xmlDoc.CreateElement(GetPropertyName<ObjectNode>(a => a.upperBound));
                // upperBound is owned, so it is nested as a child element; it is skipped when
                // null.
                ReflexWriteChildAttribute(eleupperBound, obj.upperBound);

                xmlEle.AppendChild(eleupperBound);
            }

            //isControlType
            if (obj.isControlType)
            {
                // The same rule as isMulticast: only true is written, so an absent
                // isControlType means false.
                XmlAttribute attrisControlType = xmlDoc.CreateAttribute(GetPropertyName<ObjectNode>(a => a.isControlType));
                attrisControlType.Value = obj.isControlType.ToString();
                xmlEle.Attributes.Append(attrisControlType);
            }
            //inState
            foreach (State item in obj.inState)
            {
                // Each state in inState becomes an inState child carrying an idref. The element
                // name is a literal here rather than coming from GetPropertyName.
                XmlElement eleinState = xmlDoc.CreateElement("inState");
                WriteIdrefAttribute(eleinState, GetTempAttributeValue(item));

                xmlEle.AppendChild(eleinState);
            }
            //type，属于元素
            if (obj.type != null)
            {
                // The type goes to WriteRefAttOrChildNode under the name "type", with false as its
                // last argument. That method decides whether it becomes a reference attribute or a
                // child element.
                WriteRefAttOrChildNode(obj.type, xmlEle, "type", false);
            }


        }

        private void SetObjectNodeAttribute(ObjectNode model, XmlNode node)
        {
            SetActivityNodeAttribute(model, node);
        }

        private void WriteVariableAttribute(XmlElement xmlEle, Variable obj, bool writeTypeFlag = true)
        {
            //类型：需要判断，与父节点类型不同时，输出此节点类型
            if (writeTypeFlag)
            {
                if (obj.GetType() == typeof(Variable)) { WriteXmiTypeAttribute(xmlEle, obj, false); }
            }

            // Variable adds no members of its own here; everything after the optional xmi:type
            // comes from the connectable-element writer.
            WriteConnectableElementAttribute(xmlEle, obj, true);
        }
    }
}
