/*
 * Serializes UML activity model objects into XML elements and builds some of those objects back
 * from XML nodes. Each Write method first calls the writer for its base class, so inherited
 * attributes and children come before the ones added here, and then adds its own properties.
 * Single references become attributes and multi-valued references become child elements carrying
 * an idref, both valued through GetTempAttributeValue. Owned objects become child elements whose
 * content ReflexWriteChildAttribute fills. The Get and Set methods create an empty model and pass
 * it up the matching chain of base-class setters.
 */
using System.Xml;
using Activities = GARVELIO.MelveRel.UMLSyntax.Activities;

namespace GARVELIO.MelveRel.UMLParser
{
    public partial class ParseService
    {
        /// <summary>
        /// Writes an Activity onto xmlEle. Every attribute and child is created from the shared
        /// xmlDoc, because AppendChild and Attributes.Append throw when a node belongs to a
        /// different XmlDocument. Each collection iterated here must be non-null, because foreach
        /// over null throws NullReferenceException.
        /// </summary>
        private void WriteActivityAttribute(XmlElement xmlEle, Activities.Activity obj, bool writeTypeFlag = true)
        {
            // type属性输出在上层
            if (writeTypeFlag)
            {
                // The runtime type must equal Activity exactly, so a subclass's own writer is the
                // one that emits the type attribute. When writeTypeFlag is false, no level writes
                // one.
                if (obj.GetType() == typeof(Activities.Activity))
                {
                    WriteXmiTypeAttribute(xmlEle, obj, false);
                }
            }
            // The behavior-level writer runs before anything Activity-specific is added, so the
            // inherited output comes first within xmlEle.
            WriteBehaviorAttribute(xmlEle, obj);
            // 判断该值减重置于false的时候，才进行输出
            if (obj.isReadOnly)
            {
                // The attribute is added only when the flag is true, so false and absent read the
                // same. The value comes from bool.ToString, which in .NET gives "True" rather than
                // "true".
                XmlAttribute att = xmlDoc.CreateAttribute(this.GetPropertyName<Activities.Activity>(a => a.isReadOnly));
                att.Value = obj.isReadOnly.ToString();
                xmlEle.Attributes.Append(att);
            }
            // 判断该值减重置于false的时候，才进行输出
            if (obj.isSingleExecution)
            {
                // The same only-when-true rule as isReadOnly applies, with a value of "True".
                XmlAttribute att = xmlDoc.CreateAttribute(this.GetPropertyName<Activities.Activity>(a => a.isSingleExecution));
                att.Value = obj.isSingleExecution.ToString();
                xmlEle.Attributes.Append(att);
            }
            // form structuredNode
            if (this.NeedOutput<Activities.Activity>(a => a.structuredNode))
            {
                // Structured nodes are written only when NeedOutput allows the structuredNode
                // property. The node, edge, group and variable loops below have no such gate.
                foreach (var item in obj.structuredNode)
                {
                    // Each owned structured node becomes its own "structuredNode" child, and
                    // ReflexWriteChildAttribute writes that child's content.
                    XmlElement xmlEleTmp = xmlDoc.CreateElement("structuredNode");
                    ReflexWriteChildAttribute(xmlEleTmp, item, true);
                    xmlEle.AppendChild(xmlEleTmp);
                }
            }

            // form node
            foreach (var item in obj.node)
            {
                // Every owned node is written in full as a "node" child, in list order, so an
                // activity with three nodes produces three "node" children.
                XmlElement xmlEleTmp = xmlDoc.CreateElement("node");
                ReflexWriteChildAttribute(xmlEleTmp, item, true);
                xmlEle.AppendChild(xmlEleTmp);
            }

            // from edge
            foreach (var item in obj.edge)
            {
                // Edges are written in full as "edge" children, so their source and target
                // attributes appear inside each child.
                XmlElement xmlEleTmp = xmlDoc.CreateElement("edge");
                ReflexWriteChildAttribute(xmlEleTmp, item, true);
                xmlEle.AppendChild(xmlEleTmp);
            }
            // from group
            foreach (var item in obj.group)
            {
                XmlElement xmlEleTmp = xmlDoc.CreateElement("group");
                ReflexWriteChildAttribute(xmlEleTmp, item, true);
                xmlEle.AppendChild(xmlEleTmp);
            }
            // from partition
            foreach (var item in obj.partition)
            {
                XmlElement xmlEleTmp = xmlDoc.CreateElement("partition");
                // Partitions are written by reference only: an empty "partition" child with an
                // idref taken from GetTempAttributeValue, and no partition content.
                WriteIdrefAttribute(xmlEleTmp, this.GetTempAttributeValue(item));
                xmlEle.AppendChild(xmlEleTmp);
            }
            // from variable
            foreach (var item in obj.variable)
            {
                // Variables are owned content, so ReflexWriteChildAttribute writes each one in
                // full, unlike the reference-only partitions above.
                XmlElement xmlEleTmp = xmlDoc.CreateElement("variable");
                ReflexWriteChildAttribute(xmlEleTmp, item, true);
                xmlEle.AppendChild(xmlEleTmp);
            }
        }
        /// <summary>
        /// Creates an empty Activity and fills it through SetActivityAttribute.
        /// </summary>
        private Activities.Activity GetActivity(XmlNode node)
        {
            Activities.Activity obj = new();
            SetActivityAttribute(obj, node);
            return obj;
        }
        /// <summary>
        /// Reads only what SetBehaviorAttribute reads. This method reads nothing that is specific
        /// to an Activity.
        /// </summary>
        private void SetActivityAttribute(Activities.Activity model, XmlNode node)
        {
            SetBehaviorAttribute(model, node);
        }
        /// <summary>
        /// Writes an edge without any type check. Callers such as WriteControlFlowAttribute add the
        /// type first, and the outgoing and incoming loops in WriteActivityNodeAttribute call this
        /// method directly.
        /// </summary>
        private void WriteActivityEdgeAttribute(XmlElement xmlEle, Activities.ActivityEdge obj)
        {
            WriteRedefinableElementAttribute(xmlEle, obj);

            // source
            if (obj.source != null)
            {
                XmlAttribute att = xmlDoc.CreateAttribute(this.GetPropertyName<Activities.ActivityEdge>(a => a.source));
                // A single reference becomes an attribute holding GetTempAttributeValue of the
                // referenced object, and a null reference writes nothing.
                att.Value = this.GetTempAttributeValue(obj.source);
                xmlEle.Attributes.Append(att);
            }
            // target
            if (obj.target != null)
            {
                XmlAttribute att = xmlDoc.CreateAttribute(this.GetPropertyName<Activities.ActivityEdge>(a => a.target));
                att.Value = this.GetTempAttributeValue(obj.target);
                xmlEle.Attributes.Append(att);
            }

            // guard
            if (obj.guard != null)
            {
                // The guard is owned content, so it becomes a child element named after the guard
                // property, and ReflexWriteChildAttribute writes its full content.
                XmlElement xmlEleTmp = xmlDoc.CreateElement(this.GetPropertyName<Activities.ActivityEdge>(a => a.guard));
                ReflexWriteChildAttribute(xmlEleTmp, obj.guard, true);
                xmlEle.AppendChild(xmlEleTmp);
            }

            // inPartition
            foreach (var item in obj.inPartition)
            {
                XmlElement xmlEleTmp = xmlDoc.CreateElement(this.GetPropertyName<Activities.ActivityEdge>(a => a.inPartition));
                // Each partition the edge belongs to becomes its own child element with an idref,
                // so an edge in two partitions gets two such children.
                WriteIdrefAttribute(xmlEleTmp, this.GetTempAttributeValue(item));
                xmlEle.AppendChild(xmlEleTmp);
            }
            // interrupts
            if (obj.interrupts != null)
            {
                XmlAttribute att = xmlDoc.CreateAttribute(this.GetPropertyName<Activities.ActivityEdge>(a => a.interrupts));
                // The interrupted region is written as a reference attribute, in the same way as
                // source and target.
                att.Value = this.GetTempAttributeValue(obj.interrupts);
                xmlEle.Attributes.Append(att);
            }
            // redefinedEdge
            foreach (var item in obj.redefinedEdge)
            {
                XmlElement xmlEleTmp = xmlDoc.CreateElement(this.GetPropertyName<Activities.ActivityEdge>(a => a.redefinedEdge));
                // Redefined edges are referenced by idref children and are not written inline.
                WriteIdrefAttribute(xmlEleTmp, this.GetTempAttributeValue(item));
                xmlEle.AppendChild(xmlEleTmp);
            }
            // weight
            if (obj.weight != null)
            {
                XmlElement xmlEleTmp = xmlDoc.CreateElement(this.GetPropertyName<Activities.ActivityEdge>(a => a.weight));
                // The weight is owned content and is written as a full child element, in the same
                // way as the guard.
                ReflexWriteChildAttribute(xmlEleTmp, obj.weight, true);
                xmlEle.AppendChild(xmlEleTmp);
            }
        }
        /// <summary>
        /// Only the redefinable-element part of an edge is read here.
        /// </summary>
        private void SetActivityEdgeAttribute(Activities.ActivityEdge model, XmlNode node)
        {
            SetRedefinableElementAttribute(model, node);
        }
        /// <summary>
        /// Tracing an ActivityFinalNode with writeTypeFlag true: the type check here matches and
        /// writes the type. WriteFinalNodeAttribute's check then fails because the type is not
        /// exactly FinalNode, and control continues to the control-node and activity-node writers.
        /// </summary>
        private void WriteActivityFinalNodeAttribute(XmlElement xmlEle, Activities.ActivityFinalNode obj, bool writeTypeFlag = true)
        {
            // type属性输出在上层
            if (writeTypeFlag)
            {
                if (obj.GetType() == typeof(Activities.ActivityFinalNode))
                {
                    WriteXmiTypeAttribute(xmlEle, obj, false);
                }
            }
            WriteFinalNodeAttribute(xmlEle, obj);
        }
        /// <summary>
        /// Creates an empty ActivityFinalNode and fills it through the final-node setter chain.
        /// </summary>
        private Activities.ActivityFinalNode GetActivityFinalNode(XmlNode node)
        {
            Activities.ActivityFinalNode obj = new();
            SetActivityFinalNodeAttribute(obj, node);
            return obj;
        }
        private void SetActivityFinalNodeAttribute(Activities.ActivityFinalNode model, XmlNode node)
        {
            SetFinalNodeAttribute(model, node);
        }
        /// <summary>
        /// Adds only the named-element output. Group subclasses add their own members after this
        /// call.
        /// </summary>
        private void WriteActivityGroupAttribute(XmlElement xmlEle, Activities.ActivityGroup obj)
        {
            WriteNamedElementAttribute(xmlEle, obj);
        }
        private void SetActivityGroupAttribute(Activities.ActivityGroup model, XmlNode node)
        {
            SetNamedElementAttribute(model, node);
        }
        /// <summary>
        /// Writes the activity-node members that every node subclass shares. Single references go
        /// into attributes and collections go into idref children.
        /// </summary>
        private void WriteActivityNodeAttribute(XmlElement xmlEle, Activities.ActivityNode obj)
        {
            WriteRedefinableElementAttribute(xmlEle, obj);
            // inStructuredNode
            if (obj.inStructuredNode != null)
            {
                // The containing structured node is written as a reference attribute, and a null
                // reference writes nothing.
                XmlAttribute att = xmlDoc.CreateAttribute(this.GetPropertyName<Activities.ActivityNode>(a => a.inStructuredNode));
                att.Value = this.GetTempAttributeValue(obj.inStructuredNode);
                xmlEle.Attributes.Append(att);
            }
            // inInterruptibleRegion
            foreach (var item in obj.inInterruptibleRegion)
            {
                XmlElement xmlEleTmp = xmlDoc.CreateElement("inInterruptibleRegion");
                // Every interruptible region the node belongs to becomes a separate reference
                // child.
                WriteIdrefAttribute(xmlEleTmp, this.GetTempAttributeValue(item));
                xmlEle.AppendChild(xmlEleTmp);
            }
            // inPartition
            foreach (var item in obj.inPartition)
            {
                XmlElement xmlEleTmp = xmlDoc.CreateElement("inPartition");
                WriteIdrefAttribute(xmlEleTmp, this.GetTempAttributeValue(item));
                xmlEle.AppendChild(xmlEleTmp);
            }
            // from redefinedNode
            foreach (var item in obj.redefinedNode)
            {
                XmlElement xmlEleTmp = xmlDoc.CreateElement("redefinedNode");
                WriteIdrefAttribute(xmlEleTmp, this.GetTempAttributeValue(item));
                xmlEle.AppendChild(xmlEleTmp);
            }
            // outgoing
            if (this.NeedOutput<Activities.ActivityNode>(a => a.outgoing))
            {
                // Outgoing edges are written inline as full edges inside the node, not as idrefs.
                // They appear only when NeedOutput allows the outgoing property.
                foreach (var item in obj.outgoing)
                {
                    XmlElement xmlEleTmp = xmlDoc.CreateElement("outgoing");
                    // WriteActivityEdgeAttribute writes no type attribute, so these children carry
                    // the edge's members but no type.
                    WriteActivityEdgeAttribute(xmlEleTmp, item);
                    xmlEle.AppendChild(xmlEleTmp);
                }
            }
            // incoming
            if (this.NeedOutput<Activities.ActivityNode>(a => a.incoming))
            {
                // Incoming edges follow the same rule as outgoing ones: they are inline, full, and
                // gated by NeedOutput.
                foreach (var item in obj.incoming)
                {
                    XmlElement xmlEleTmp = xmlDoc.CreateElement("incoming");
                    WriteActivityEdgeAttribute(xmlEleTmp, item);
                    xmlEle.AppendChild(xmlEleTmp);
                }
            }
        }
        private void SetActivityNodeAttribute(Activities.ActivityNode model, XmlNode node)
        {
            SetRedefinableElementAttribute(model, node);
        }
        /// <summary>
        /// Writes a parameter node: the object-node members first, then a reference to its
        /// parameter.
        /// </summary>
        private void WriteActivityParameterNodeAttribute(XmlElement xmlEle, Activities.ActivityParameterNode obj, bool writeTypeFlag = true)
        {
            // type属性输出在上层
            if (writeTypeFlag)
            {
                if (obj.GetType() == typeof(Activities.ActivityParameterNode))
                {
                    WriteXmiTypeAttribute(xmlEle, obj, false);
                }
            }
            WriteObjectNodeAttribute(xmlEle, obj);
            // parameter
            if (obj.parameter != null)
            {
                XmlAttribute att = xmlDoc.CreateAttribute(this.GetPropertyName<Activities.ActivityParameterNode>(a => a.parameter));
                // The parameter is a reference attribute, so only its GetTempAttributeValue is
                // written.
                att.Value = this.GetTempAttributeValue(obj.parameter);
                xmlEle.Attributes.Append(att);
            }
        }
        /// <summary>
        /// Writes a partition. The group members come first, then references to edges and nodes,
        /// the two flags, the represented element, and the nested subpartitions written in full.
        /// </summary>
        private void WriteActivityPartitionAttribute(XmlElement xmlEle, Activities.ActivityPartition obj, bool writeTypeFlag = true)
        {
            // type属性输出在上层
            if (writeTypeFlag)
            {
                if (obj.GetType() == typeof(Activities.ActivityPartition))
                {
                    WriteXmiTypeAttribute(xmlEle, obj, false);
                }
            }
            WriteActivityGroupAttribute(xmlEle, obj);
            // edge
            foreach (var item in obj.edge)
            {
                // The element name here comes from the edge property expression, while the node
                // loop below uses a fixed "node" name.
                XmlElement xmlEleTmp = xmlDoc.CreateElement(this.GetPropertyName<Activities.ActivityPartition>(a => a.edge));
                WriteIdrefAttribute(xmlEleTmp, this.GetTempAttributeValue(item));
                xmlEle.AppendChild(xmlEleTmp);
            }
            // isDimension
            if (obj.isDimension)
            {
                // As with the Activity flags, isDimension is added only when it is true, with the
                // value "True".
                XmlAttribute att = xmlDoc.CreateAttribute(this.GetPropertyName<Activities.ActivityPartition>(a => a.isDimension));
                att.Value = obj.isDimension.ToString();
                xmlEle.Attributes.Append(att);
            }
            // isExternal
            if (obj.isExternal)
            {
                // isExternal follows the same rule and is written only when true.
                XmlAttribute att = xmlDoc.CreateAttribute(this.GetPropertyName<Activities.ActivityPartition>(a => a.isExternal));
                att.Value = obj.isExternal.ToString();
                xmlEle.Attributes.Append(att);
            }
            // node
            foreach (var item in obj.node)
            {
                XmlElement xmlEleTmp = xmlDoc.CreateElement("node");
                WriteIdrefAttribute(xmlEleTmp, this.GetTempAttributeValue(item));
                xmlEle.AppendChild(xmlEleTmp);
            }
            // represents
            if (obj.represents != null)
            {
                XmlAttribute att = xmlDoc.CreateAttribute(this.GetPropertyName<Activities.ActivityPartition>(a => a.represents));
                // The represented element is written only as a reference attribute.
                att.Value = this.GetTempAttributeValue(obj.represents);
                xmlEle.Attributes.Append(att);
            }

            // subpartition
            foreach (var item in obj.subpartition)
            {
                XmlElement xmlEleTmp = xmlDoc.CreateElement("subpartition");
                // Subpartitions are owned and written in full through ReflexWriteChildAttribute,
                // so a tree of partitions nests in the XML one level per subpartition.
                ReflexWriteChildAttribute(xmlEleTmp, item, true);
                xmlEle.AppendChild(xmlEleTmp);
            }
        }
        /// <summary>
        /// Creates an empty ActivityPartition and fills it through the group setter chain.
        /// </summary>
        private Activities.ActivityPartition GetActivityPartition(XmlNode node)
        {
            Activities.ActivityPartition obj = new();
            SetActivityPartitionAttribute(obj, node);
            return obj;
        }
        /// <summary>
        /// Reads only the named-element part. This method does not read edges, nodes or
        /// subpartitions back in.
        /// </summary>
        private void SetActivityPartitionAttribute(Activities.ActivityPartition model, XmlNode node)
        {
            SetActivityGroupAttribute(model, node);
        }
        /// <summary>
        /// Writes the type when the object is exactly a CentralBufferNode, then the object-node
        /// members.
        /// </summary>
        private void WriteCentralBufferNodeAttribute(XmlElement xmlEle, Activities.CentralBufferNode obj, bool writeTypeFlag = true)
        {
            // type属性输出在上层
            if (writeTypeFlag)
            {
                if (obj.GetType() == typeof(Activities.CentralBufferNode))
                {
                    WriteXmiTypeAttribute(xmlEle, obj, false);
                }
            }
            WriteObjectNodeAttribute(xmlEle, obj);
        }
        /// <summary>
        /// Creates an empty CentralBufferNode and fills it through the object-node setter.
        /// </summary>
        private Activities.CentralBufferNode GetCentralBufferNode(XmlNode node)
        {
            Activities.CentralBufferNode obj = new();
            SetCentralBufferNodeAttribute(obj, node);
            return obj;
        }
        private void SetCentralBufferNodeAttribute(Activities.CentralBufferNode model, XmlNode node)
        {
            SetObjectNodeAttribute(model, node);
        }
        /// <summary>
        /// A control flow adds no members of its own, so after the optional type attribute its
        /// output is exactly the activity-edge output.
        /// </summary>
        private void WriteControlFlowAttribute(XmlElement xmlEle, Activities.ControlFlow obj, bool writeTypeFlag = true)
        {
            // type属性输出在上层
            if (writeTypeFlag)
            {
                if (obj.GetType() == typeof(Activities.ControlFlow))
                {
                    WriteXmiTypeAttribute(xmlEle, obj, false);
                }
            }
            WriteActivityEdgeAttribute(xmlEle, obj);
        }
        /// <summary>
        /// Creates an empty ControlFlow and fills it through the edge setter chain.
        /// </summary>
        private Activities.ControlFlow GetControlFlow(XmlNode node)
        {
            Activities.ControlFlow obj = new();
            SetControlFlowAttribute(obj, node);
            return obj;
        }
        private void SetControlFlowAttribute(Activities.ControlFlow model, XmlNode node)
        {
            SetActivityEdgeAttribute(model, node);
        }
        /// <summary>
        /// Writes no type attribute itself, so the caller or a subclass writer must emit one if it
        /// is needed.
        /// </summary>
        private void WriteControlNodeAttribute(XmlElement xmlEle, Activities.ControlNode obj)
        {
            WriteActivityNodeAttribute(xmlEle, obj);
        }
        private void SetControlNodeAttribute(Activities.ControlNode model, XmlNode node)
        {
            SetActivityNodeAttribute(model, node);
        }
        /// <summary>
        /// A DataStoreNode reaches WriteCentralBufferNodeAttribute with the default flag true. That
        /// method's exact-type check fails for a DataStoreNode, so the type attribute appears only
        /// once, written here.
        /// </summary>
        private void WriteDataStoreNodeAttribute(XmlElement xmlEle, Activities.DataStoreNode obj, bool writeTypeFlag = true)
        {
            // type属性输出在上层
            if (writeTypeFlag)
            {
                if (obj.GetType() == typeof(Activities.DataStoreNode))
                {
                    WriteXmiTypeAttribute(xmlEle, obj, false);
                }
            }
            WriteCentralBufferNodeAttribute(xmlEle, obj);
        }
        /// <summary>
        /// Creates an empty DataStoreNode and fills it through the central-buffer setter chain.
        /// </summary>
        private Activities.DataStoreNode GetDataStoreNode(XmlNode node)
        {
            Activities.DataStoreNode obj = new();
            SetDataStoreNodeAttribute(obj, node);
            return obj;
        }
        private void SetDataStoreNodeAttribute(Activities.DataStoreNode model, XmlNode node)
        {
            SetCentralBufferNodeAttribute(model, node);
        }
        /// <summary>
        /// Writes the control-node members, then the decision input and the decision input flow as
        /// reference attributes when they are set.
        /// </summary>
        private void WriteDecisionNodeAttribute(XmlElement xmlEle, Activities.DecisionNode obj, bool writeTypeFlag = true)
        {
            // type属性输出在上层
            if (writeTypeFlag)
            {
                if (obj.GetType() == typeof(Activities.DecisionNode))
                {
                    WriteXmiTypeAttribute(xmlEle, obj, false);
                }
            }
            WriteControlNodeAttribute(xmlEle, obj);
            // decisionInput
            if (obj.decisionInput != null)
            {
                XmlAttribute att = xmlDoc.CreateAttribute(this.GetPropertyName<Activities.DecisionNode>(a => a.decisionInput));
                att.Value = this.GetTempAttributeValue(obj.decisionInput);
                xmlEle.Attributes.Append(att);
            }
            // decisionInputFlow
            if (obj.decisionInputFlow != null)
            {
                XmlAttribute att = xmlDoc.CreateAttribute(this.GetPropertyName<Activities.DecisionNode>(a => a.decisionInputFlow));
                att.Value = this.GetTempAttributeValue(obj.decisionInputFlow);
                xmlEle.Attributes.Append(att);
            }

        }
        /// <summary>
        /// Creates an empty DecisionNode. The Set chain does not read decisionInput or
        /// decisionInputFlow back in.
        /// </summary>
        private Activities.DecisionNode GetDecisionNode(XmlNode node)
        {
            Activities.DecisionNode obj = new();
            SetDecisionNodeAttribute(obj, node);
            return obj;
        }
        private void SetDecisionNodeAttribute(Activities.DecisionNode model, XmlNode node)
        {
            SetControlNodeAttribute(model, node);
        }
        /// <summary>
        /// Writes an exception handler: the element members first, then references to its exception
        /// input and handler body.
        /// </summary>
        private void WriteExceptionHandlerAttribute(XmlElement xmlEle, Activities.ExceptionHandler obj, bool writeTypeFlag = true)
        {
            // type属性输出在上层
            if (writeTypeFlag)
            {
                if (obj.GetType() == typeof(Activities.ExceptionHandler))
                {
                    WriteXmiTypeAttribute(xmlEle, obj, false);
                }
            }
            WriteElementAttribute(xmlEle, obj);
            // exceptionInput
            if (obj.exceptionInput != null)
            {
                XmlAttribute att = xmlDoc.CreateAttribute(this.GetPropertyName<Activities.ExceptionHandler>(a => a.exceptionInput));
                att.Value = this.GetTempAttributeValue(obj.exceptionInput);
                xmlEle.Attributes.Append(att);
            }
            // handlerBody
            if (obj.handlerBody != null)
            {
                XmlAttribute att = xmlDoc.CreateAttribute(this.GetPropertyName<Activities.ExceptionHandler>(a => a.handlerBody));
                att.Value = this.GetTempAttributeValue(obj.handlerBody);
                xmlEle.Attributes.Append(att);
            }
            // exceptionType
            foreach (var item in obj.exceptionType)
            {
                // Each exception type is passed to WriteRefAttOrChildNode with the name
                // "exceptionType" and false as the last argument, one call per item, in list
                // order.
                WriteRefAttOrChildNode(item, xmlEle, "exceptionType", false);
            }
        }
        /// <summary>
        /// Adds handlers to the activity-node output, but only when NeedOutput allows the handler
        /// property. Each handler is then written in full as a "handler" child.
        /// </summary>
        private void WriteExecutableNodeAttribute(XmlElement xmlEle, Activities.ExecutableNode obj)
        {
            WriteActivityNodeAttribute(xmlEle, obj);
            // handler
            if (this.NeedOutput<Activities.ExecutableNode>(a => a.handler))
            {
                foreach (var item in obj.handler)
                {
                    XmlElement xmlEleTmp = xmlDoc.CreateElement("handler");
                    ReflexWriteChildAttribute(xmlEleTmp, item, true);
                    xmlEle.AppendChild(xmlEleTmp);
                }
            }
        }
        private void SetExecutableNodeAttribute(Activities.ExecutableNode model, XmlNode node)
        {
            SetActivityNodeAttribute(model, node);
        }
        /// <summary>
        /// A subclass such as FlowFinalNode calls this method with the default flag. The exact-type
        /// check keeps this method from writing a second type.
        /// </summary>
        private void WriteFinalNodeAttribute(XmlElement xmlEle, Activities.FinalNode obj, bool writeTypeFlag = true)
        {
            // type属性输出在上层
            if (writeTypeFlag)
            {
                if (obj.GetType() == typeof(Activities.FinalNode))
                {
                    WriteXmiTypeAttribute(xmlEle, obj, false);
                }
            }
            WriteControlNodeAttribute(xmlEle, obj);
        }
        /// <summary>
        /// Reads only the control-node part, and the final-node subclasses inherit this setter.
        /// </summary>
        private void SetFinalNodeAttribute(Activities.FinalNode model, XmlNode node)
        {
            SetControlNodeAttribute(model, node);
        }
        /// <summary>
        /// Writes the type only when the object is exactly a FlowFinalNode, then the shared
        /// final-node output.
        /// </summary>
        private void WriteFlowFinalNodeAttribute(XmlElement xmlEle, Activities.FlowFinalNode obj, bool writeTypeFlag = true)
        {
            // type属性输出在上层
            if (writeTypeFlag)
            {
                if (obj.GetType() == typeof(Activities.FlowFinalNode))
                {
                    WriteXmiTypeAttribute(xmlEle, obj, false);
                }
            }
            WriteFinalNodeAttribute(xmlEle, obj);
        }
        /// <summary>
        /// Creates an empty FlowFinalNode and fills it through the final-node setter chain.
        /// </summary>
        private Activities.FlowFinalNode GetFlowFinalNode(XmlNode node)
        {
            Activities.FlowFinalNode obj = new();
            SetFlowFinalNodeAttribute(obj, node);
            return obj;
        }
        private void SetFlowFinalNodeAttribute(Activities.FlowFinalNode model, XmlNode node)
        {
            SetFinalNodeAttribute(model, node);
        }
        /// <summary>
        /// A fork node adds nothing beyond the control-node output apart from its own type
        /// attribute.
        /// </summary>
        private void WriteForkNodeAttribute(XmlElement xmlEle, Activities.ForkNode obj, bool writeTypeFlag = true)
        {
            // type属性输出在上层
            if (writeTypeFlag)
            {
                if (obj.GetType() == typeof(Activities.ForkNode))
                {
                    WriteXmiTypeAttribute(xmlEle, obj, false);
                }
            }
            WriteControlNodeAttribute(xmlEle, obj);
        }
        /// <summary>
        /// Creates an empty ForkNode and fills it through the control-node setter chain.
        /// </summary>
        private Activities.ForkNode GetForkNode(XmlNode node)
        {
            Activities.ForkNode obj = new();
            SetForkNodeAttribute(obj, node);
            return obj;
        }
        private void SetForkNodeAttribute(Activities.ForkNode model, XmlNode node)
        {
            SetControlNodeAttribute(model, node);
        }
        /// <summary>
        /// An initial node writes only its type and the control-node members, which include its
        /// inline outgoing edges when NeedOutput allows them.
        /// </summary>
        private void WriteInitialNodeAttribute(XmlElement xmlEle, Activities.InitialNode obj, bool writeTypeFlag = true)
        {
            // type属性输出在上层
            if (writeTypeFlag)
            {
                if (obj.GetType() == typeof(Activities.InitialNode))
                {
                    WriteXmiTypeAttribute(xmlEle, obj, false);
                }
            }
            WriteControlNodeAttribute(xmlEle, obj);
        }
        /// <summary>
        /// Creates an empty InitialNode and fills it through the control-node setter chain, which
        /// ends at the redefinable-element setter.
        /// </summary>
        private Activities.InitialNode GetInitialNode(XmlNode node)
        {
            Activities.InitialNode obj = new();
            SetInitialNodeAttribute(obj, node);
            return obj;
        }
        private void SetInitialNodeAttribute(Activities.InitialNode model, XmlNode node)
        {
            SetControlNodeAttribute(model, node);
        }
    }
}
