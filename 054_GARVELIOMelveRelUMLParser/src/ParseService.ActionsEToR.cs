/*
 * Converts UML action model objects to XML elements built on the shared xmlDoc, and creates them
 * from XML nodes. Each Write*Attribute method may first write a type attribute. It then calls the
 * writer for its base type, so inherited attributes come first, and appends its own non-default
 * attributes and child elements. References become attribute or idref values from
 * GetTempAttributeValue, while nested objects become child elements filled by
 * ReflexWriteChildAttribute. On the reading side, each Get* method creates an empty instance and
 * its Set* method passes the node to the base type's setter, so only inherited attributes are read
 * here.
 */
using System.Xml;
using GARVELIO.MelveRel.UMLSyntax.Actions;

namespace GARVELIO.MelveRel.UMLParser;

public partial class ParseService
	{
		// Actions

		private void WriteExpansionNodeAttribute(XmlElement xmlEle, ExpansionNode obj, bool writeTypeFlag = true)
		{
			// The type attribute needs both the caller's flag and an exact runtime type of
			// ExpansionNode. A subclass instance passed here gets no type attribute from this
			// method, so a subclass writer can call it without the type being written twice.
			if (writeTypeFlag)
			{
				if (obj.GetType() == typeof(ExpansionNode))
				{
					this.WriteXmiTypeAttribute(xmlEle, obj, false);
				}
			}
			// Inherited object node attributes are written before the expansion-specific ones,
			// which fixes their order on the element.
			this.WriteObjectNodeAttribute(xmlEle, obj);
			// Region references are stored as attribute values from GetTempAttributeValue rather
			// than as nested elements. A null reference writes no attribute at all.
			if (obj.regionAsOutput != null)
			{
				// The attribute name is produced by GetPropertyName from the property expression,
				// not from a literal string.
				var attr = this.xmlDoc.CreateAttribute(this.GetPropertyName<ExpansionNode>(a => a.regionAsOutput));
				attr.Value = GetTempAttributeValue(obj.regionAsOutput);
				xmlEle.Attributes.Append(attr);
			}
			if (obj.regionAsInput != null)
			{
				var attr = this.xmlDoc.CreateAttribute(this.GetPropertyName<ExpansionNode>(a => a.regionAsInput));
				attr.Value = GetTempAttributeValue(obj.regionAsInput);
				xmlEle.Attributes.Append(attr);
			}
		}
		
		private ExpansionNode GetExpansionNode(XmlNode node)
		{
			// Creating and filling are kept apart because the Set* methods are chained. For
			// example, SetInputPinAttribute and SetOutputPinAttribute both call SetPinAttribute on
			// their own instance.
			var result = new ExpansionNode();
			this.SetExpansionNodeAttribute(result, node);
			return result;
		}

		private void SetExpansionNodeAttribute(ExpansionNode model, XmlNode node)
		{
			SetObjectNodeAttribute(model, node);
		}
		
		private void WriteExpansionRegionAttribute(XmlElement xmlEle, ExpansionRegion obj, bool writeTypeFlag = true)
		{
			if (writeTypeFlag)
			{
				// Same exact-type rule as for expansion nodes: a subclass of ExpansionRegion gets
				// no type attribute from here.
				if (obj.GetType() == typeof(ExpansionRegion))
				{
					this.WriteXmiTypeAttribute(xmlEle, obj, false);
				}
			}
			// Base structured activity node content is written first, with true passed as its
			// writeTypeFlag.
			this.WriteStructuredActivityNodeAttribute(xmlEle, obj, true);
			// iterative is treated as the default and omitted. Any other mode is written as the
			// enum member name returned by ToString.
			if (obj.mode != ExpansionKind.iterative)
			{
				var attr = this.xmlDoc.CreateAttribute(this.GetPropertyName<ExpansionRegion>(a => a.mode));
				attr.Value = obj.mode.ToString();
				xmlEle.Attributes.Append(attr);
			}
			// Unlike the attribute-style references above, the output and input elements are
			// written as child elements carrying an idref, one child for each non-null reference.
			if (obj.outputElement != null)
			{
				var element = this.xmlDoc.CreateElement("outputElement");
				WriteIdrefAttribute(element, GetTempAttributeValue(obj.outputElement));
				xmlEle.AppendChild(element);
			}
			if (obj.inputElement != null)
			{
				var element = this.xmlDoc.CreateElement("inputElement");
				WriteIdrefAttribute(element, GetTempAttributeValue(obj.inputElement));
				xmlEle.AppendChild(element);
			}
		}
		
		private ExpansionRegion GetExpansionRegion(XmlNode node)
		{
			var result = new ExpansionRegion();
			this.SetExpansionRegionAttribute(result, node);
			return result;
		}

		private void SetExpansionRegionAttribute(ExpansionRegion model, XmlNode node)
		{
			// Reading restores only the structured activity node part of the region.
			SetStructuredActivityNodeAttribute(model, node);
		}
		
		private void WriteInputPinAttribute(XmlElement xmlEle, InputPin obj, bool writeTypeFlag = true)
		{
			if (writeTypeFlag)
			{
				if (obj.GetType() == typeof(InputPin))
				{
					this.WriteXmiTypeAttribute(xmlEle, obj, false);
				}
			}
			// Input pins add nothing of their own, so all content comes from the shared pin writer
			// after the optional type attribute.
			this.WritePinAttribute(xmlEle, obj);
		}
		
		private InputPin GetInputPin(XmlNode node)
		{
			var result = new InputPin();
			this.SetInputPinAttribute(result, node);
			return result;
		}

		private void SetInputPinAttribute(InputPin model, XmlNode node)
		{
			SetPinAttribute(model, node);
		}
		
		private void WriteInvocationActionAttribute(XmlElement xmlEle, InvocationAction obj)
		{
			// This writer takes no writeTypeFlag and writes no type attribute itself, so any type
			// marking has to come from the calling writer.
			this.WriteAction_Attribute(xmlEle, obj);
			if (obj.onPort != null)
			{
				var attr = this.xmlDoc.CreateAttribute(this.GetPropertyName<InvocationAction>(a => a.onPort));
				attr.Value = GetTempAttributeValue(obj.onPort);
				xmlEle.Attributes.Append(attr);
			}
			// Each argument becomes its own argument child, in list order. An empty list adds
			// nothing, and the list must be non-null for the loop to run.
			var arguments = obj.argument;
			foreach (var element in arguments)
			{
				var element_ele = this.xmlDoc.CreateElement("argument");
				this.ReflexWriteChildAttribute(element_ele, element, true);
				xmlEle.AppendChild(element_ele);
			}
		}

		private void SetInvocationActionAttribute(InvocationAction model, XmlNode node)
		{
			SetAction_Attribute(model, node);
		}
		
		private void WriteLinkActionAttribute(XmlElement xmlEle, LinkAction obj)
		{
			this.WriteAction_Attribute(xmlEle, obj);
			// endData is recorded as a reference attribute, while inputValue is written in full as
			// a nested element.
			if (obj.endData != null)
			{
				var attr = this.xmlDoc.CreateAttribute(this.GetPropertyName<LinkAction>(a => a.endData));
				attr.Value = GetTempAttributeValue(obj.endData);
				xmlEle.Attributes.Append(attr);
			}
			if (obj.inputValue != null)
			{
				// The child element's name comes from GetPropertyName for inputValue.
				var element = this.xmlDoc.CreateElement(this.GetPropertyName<LinkAction>(a => a.inputValue));
				ReflexWriteChildAttribute(element, obj.inputValue, true);
				xmlEle.AppendChild(element);
			}
		}

		private void SetLinkActionAttribute(LinkAction model, XmlNode node)
		{
			SetAction_Attribute(model, node);
		}
		
		private void WriteLinkEndCreationDataAttribute(XmlElement xmlEle, LinkEndCreationData obj, bool writeTypeFlag = true)
		{
			if (writeTypeFlag)
			{
				if (obj.GetType() == typeof(LinkEndCreationData))
				{
					this.WriteXmiTypeAttribute(xmlEle, obj, false);
				}
			}
			// Inherited link end data is written first. Passing true writes no second type
			// attribute, because WriteLinkEndDataAttribute only writes one when the runtime type
			// is exactly LinkEndData, which a LinkEndCreationData never is.
			this.WriteLinkEndDataAttribute(xmlEle, obj, true);
			// isReplaceAll is written only when true, so an absent attribute stands for false.
			// bool.ToString yields "True" as the value.
			if (obj.isReplaceAll)
			{
				var attr = this.xmlDoc.CreateAttribute(this.GetPropertyName<LinkEndCreationData>(a => a.isReplaceAll));
				attr.Value = obj.isReplaceAll.ToString();
				xmlEle.Attributes.Append(attr);
			}
			// insertAt is an optional reference and is skipped when null.
			if (obj.insertAt != null)
			{
				var attr = this.xmlDoc.CreateAttribute(this.GetPropertyName<LinkEndCreationData>(a => a.insertAt));
				attr.Value = GetTempAttributeValue(obj.insertAt);
				xmlEle.Attributes.Append(attr);
			}
		}
		
		private LinkEndCreationData GetLinkEndCreationData(XmlNode node)
		{
			var result = new LinkEndCreationData();
			this.SetLinkEndCreationDataAttribute(result, node);
			return result;
		}

		private void SetLinkEndCreationDataAttribute(LinkEndCreationData model, XmlNode node)
		{
			// Chains to SetLinkEndDataAttribute and from there to SetElementAttribute.
			SetLinkEndDataAttribute(model, node);
		}
		
		private void WriteLinkEndDataAttribute(XmlElement xmlEle, LinkEndData obj, bool writeTypeFlag = true)
		{
			if (writeTypeFlag)
			{
				if (obj.GetType() == typeof(LinkEndData))
				{
					this.WriteXmiTypeAttribute(xmlEle, obj, false);
				}
			}
			// Plain element attributes come first. value and end follow as reference attributes,
			// each skipped when null.
			this.WriteElementAttribute(xmlEle, obj);
			if (obj.value != null)
			{
				var attr = this.xmlDoc.CreateAttribute(this.GetPropertyName<LinkEndData>(a => a.value));
				attr.Value = GetTempAttributeValue(obj.value);
				xmlEle.Attributes.Append(attr);
			}
			if (obj.end != null)
			{
				var attr = this.xmlDoc.CreateAttribute(this.GetPropertyName<LinkEndData>(a => a.end));
				attr.Value = GetTempAttributeValue(obj.end);
				xmlEle.Attributes.Append(attr);
			}
		}
		
		private LinkEndData GetLinkEndData(XmlNode node)
		{
			var result = new LinkEndData();
			this.SetLinkEndDataAttribute(result, node);
			return result;
		}

		private void SetLinkEndDataAttribute(LinkEndData model, XmlNode node)
		{
			SetElementAttribute(model, node);
		}
		
		private void WriteLinkEndDestructionDataAttribute(XmlElement xmlEle, LinkEndDestructionData obj, bool writeTypeFlag = true)
		{
			if (writeTypeFlag)
			{
				if (obj.GetType() == typeof(LinkEndDestructionData))
				{
					this.WriteXmiTypeAttribute(xmlEle, obj, false);
				}
			}
			// As with creation data, the exact-type check inside WriteLinkEndDataAttribute keeps
			// the passed true from adding a second type attribute.
			this.WriteLinkEndDataAttribute(xmlEle, obj, true);
			// Same pattern as isReplaceAll: isDestroyDuplicates appears only when true.
			if (obj.isDestroyDuplicates)
			{
				var attr = this.xmlDoc.CreateAttribute(this.GetPropertyName<LinkEndDestructionData>(a => a.isDestroyDuplicates));
				attr.Value = obj.isDestroyDuplicates.ToString();
				xmlEle.Attributes.Append(attr);
			}
			if (obj.destroyAt != null)
			{
				var attr = this.xmlDoc.CreateAttribute(this.GetPropertyName<LinkEndDestructionData>(a => a.destroyAt));
				attr.Value = GetTempAttributeValue(obj.destroyAt);
				xmlEle.Attributes.Append(attr);
			}
		}
		
		private LinkEndDestructionData GetLinkEndDestructionData(XmlNode node)
		{
			var result = new LinkEndDestructionData();
			this.SetLinkEndDestructionDataAttribute(result, node);
			return result;
		}

		private void SetLinkEndDestructionDataAttribute(LinkEndDestructionData model, XmlNode node)
		{
			SetLinkEndDataAttribute(model, node);
		}
		
		private void WriteLoopNodeAttribute(XmlElement xmlEle, LoopNode obj, bool writeTypeFlag = true)
		{
			if (writeTypeFlag)
			{
				if (obj.GetType() == typeof(LoopNode))
				{
					this.WriteXmiTypeAttribute(xmlEle, obj, false);
				}
			}
			this.WriteStructuredActivityNodeAttribute(xmlEle, obj, true);
			// isTestedFirst is written only when true, while decider is a reference attribute
			// written only when non-null.
			if (obj.isTestedFirst)
			{
				var attr = this.xmlDoc.CreateAttribute(this.GetPropertyName<LoopNode>(a => a.isTestedFirst));
				attr.Value = obj.isTestedFirst.ToString();
				xmlEle.Attributes.Append(attr);
			}
			if (obj.decider != null)
			{
				var attr = this.xmlDoc.CreateAttribute(this.GetPropertyName<LoopNode>(a => a.decider));
				attr.Value = GetTempAttributeValue(obj.decider);
				xmlEle.Attributes.Append(attr);
			}
			// The collections are split by kind. test, bodyOutput, bodyPart and setupPart hold
			// references written as idref children, while loopVariableInput, result and
			// loopVariable are written in full by ReflexWriteChildAttribute.
			var tests = obj.test;
			// Children appear grouped by collection in this fixed order, each group in list order.
			// Every collection must be non-null for its loop.
			foreach (var element in tests)
			{
				var element_ele = this.xmlDoc.CreateElement("test");
				WriteIdrefAttribute(element_ele, GetTempAttributeValue(element));
				xmlEle.AppendChild(element_ele);
			}
			var bodyOutputs = obj.bodyOutput;
			foreach (var element in bodyOutputs)
			{
				var element_ele = this.xmlDoc.CreateElement("bodyOutput");
				WriteIdrefAttribute(element_ele, GetTempAttributeValue(element));
				xmlEle.AppendChild(element_ele);
			}
			var loopVariableInputs = obj.loopVariableInput;
			foreach (var element in loopVariableInputs)
			{
				var element_ele = this.xmlDoc.CreateElement("loopVariableInput");
				this.ReflexWriteChildAttribute(element_ele, element, true);
				xmlEle.AppendChild(element_ele);
			}
			var bodyParts = obj.bodyPart;
			foreach (var element in bodyParts)
			{
				var element_ele = this.xmlDoc.CreateElement("bodyPart");
				WriteIdrefAttribute(element_ele, GetTempAttributeValue(element));
				xmlEle.AppendChild(element_ele);
			}
			var results = obj.result;
			foreach (var element in results)
			{
				var element_ele = this.xmlDoc.CreateElement("result");
				this.ReflexWriteChildAttribute(element_ele, element, true);
				xmlEle.AppendChild(element_ele);
			}
			var loopVariables = obj.loopVariable;
			foreach (var element in loopVariables)
			{
				var element_ele = this.xmlDoc.CreateElement("loopVariable");
				this.ReflexWriteChildAttribute(element_ele, element, true);
				xmlEle.AppendChild(element_ele);
			}
			var setupParts = obj.setupPart;
			foreach (var element in setupParts)
			{
				var element_ele = this.xmlDoc.CreateElement("setupPart");
				WriteIdrefAttribute(element_ele, GetTempAttributeValue(element));
				xmlEle.AppendChild(element_ele);
			}
		}
		
		private LoopNode GetLoopNode(XmlNode node)
		{
			var result = new LoopNode();
			this.SetLoopNodeAttribute(result, node);
			return result;
		}

		private void SetLoopNodeAttribute(LoopNode model, XmlNode node)
		{
			// Only the structured activity node attributes are restored from the node.
			SetStructuredActivityNodeAttribute(model, node);
		}
		
		private void WriteOpaqueActionAttribute(XmlElement xmlEle, OpaqueAction obj, bool writeTypeFlag = true)
		{
			if (writeTypeFlag)
			{
				if (obj.GetType() == typeof(OpaqueAction))
				{
					this.WriteXmiTypeAttribute(xmlEle, obj, false);
				}
			}
			this.WriteAction_Attribute(xmlEle, obj);
			// Body and language strings become text-only children. XmlDocument escapes characters
			// such as < and & in InnerText on output.
			var bodys = obj.body;
			foreach (var element in bodys)
			{
				var element_ele = this.xmlDoc.CreateElement("body");
				element_ele.InnerText = element;
				xmlEle.AppendChild(element_ele);
			}
			// All body elements are appended before any language element, so they are not
			// interleaved.
			var languages = obj.language;
			foreach (var element in languages)
			{
				var element_ele = this.xmlDoc.CreateElement("language");
				element_ele.InnerText = element;
				xmlEle.AppendChild(element_ele);
			}
			// Output and input values are written in full as nested children, outputs first.
			var outputValues = obj.outputValue;
			foreach (var element in outputValues)
			{
				var element_ele = this.xmlDoc.CreateElement("outputValue");
				this.ReflexWriteChildAttribute(element_ele, element, true);
				xmlEle.AppendChild(element_ele);
			}
			var inputValues = obj.inputValue;
			foreach (var element in inputValues)
			{
				var element_ele = this.xmlDoc.CreateElement("inputValue");
				this.ReflexWriteChildAttribute(element_ele, element, true);
				xmlEle.AppendChild(element_ele);
			}
		}
		
		private OpaqueAction GetOpaqueAction(XmlNode node)
		{
			var result = new OpaqueAction();
			this.SetOpaqueActionAttribute(result, node);
			return result;
		}

		private void SetOpaqueActionAttribute(OpaqueAction model, XmlNode node)
		{
			SetAction_Attribute(model, node);
		}
		
		private void WriteOutputPinAttribute(XmlElement xmlEle, OutputPin obj, bool writeTypeFlag = true)
		{
			if (writeTypeFlag)
			{
				if (obj.GetType() == typeof(OutputPin))
				{
					this.WriteXmiTypeAttribute(xmlEle, obj, false);
				}
			}
			// Output pins, like input pins, add nothing beyond the shared pin writer.
			this.WritePinAttribute(xmlEle, obj);
		}
		
		private OutputPin GetOutputPin(XmlNode node)
		{
			var result = new OutputPin();
			this.SetOutputPinAttribute(result, node);
			return result;
		}

		private void SetOutputPinAttribute(OutputPin model, XmlNode node)
		{
			SetPinAttribute(model, node);
		}
		
		private void WritePinAttribute(XmlElement xmlEle, Pin obj)
		{
			// Called by both pin writers after their type check. It takes no writeTypeFlag, so it
			// never writes a type attribute itself.
			this.WriteObjectNodeAttribute(xmlEle, obj);
			// isControl is written only when true.
			if (obj.isControl)
			{
				var attr = this.xmlDoc.CreateAttribute(this.GetPropertyName<Pin>(a => a.isControl));
				attr.Value = obj.isControl.ToString();
				xmlEle.Attributes.Append(attr);
			}
		}
		
		private void SetPinAttribute(Pin model, XmlNode node)
		{
			SetObjectNodeAttribute(model, node);
		}
		
		private void WriteReadExtentActionAttribute(XmlElement xmlEle, ReadExtentAction obj, bool writeTypeFlag = true)
		{
			if (writeTypeFlag)
			{
				if (obj.GetType() == typeof(ReadExtentAction))
				{
					this.WriteXmiTypeAttribute(xmlEle, obj, false);
				}
			}
			this.WriteAction_Attribute(xmlEle, obj);
			// result is nested in full, while classifier is handed to WriteRefAttOrChildNode under
			// the name classifier with false as its last argument.
			if (obj.result != null)
			{
				var element = this.xmlDoc.CreateElement(this.GetPropertyName<ReadExtentAction>(a => a.result));
				this.ReflexWriteChildAttribute(element, obj.result, true);
				xmlEle.AppendChild(element);
			}
			if (obj.classifier != null)
			{
				WriteRefAttOrChildNode(obj.classifier, xmlEle, "classifier", false);
			}
		}
		
		private ReadExtentAction GetReadExtentAction(XmlNode node)
		{
			var result = new ReadExtentAction();
			this.SetReadExtentActionAttribute(result, node);
			return result;
		}

		private void SetReadExtentActionAttribute(ReadExtentAction model, XmlNode node)
		{
			SetAction_Attribute(model, node);
		}
		
		private void WriteReadIsClassifiedObjectActionAttribute(XmlElement xmlEle, ReadIsClassifiedObjectAction obj, bool writeTypeFlag = true)
		{
			if (writeTypeFlag)
			{
				if (obj.GetType() == typeof(ReadIsClassifiedObjectAction))
				{
					this.WriteXmiTypeAttribute(xmlEle, obj, false);
				}
			}
			this.WriteAction_Attribute(xmlEle, obj);
			// isDirect is written only when true. The classifier, result and object_ children
			// follow in that order.
			if (obj.isDirect)
			{
				var attr = this.xmlDoc.CreateAttribute(this.GetPropertyName<ReadIsClassifiedObjectAction>(a => a.isDirect));
				attr.Value = obj.isDirect.ToString();
				xmlEle.Attributes.Append(attr);
			}
			if (obj.classifier != null)
			{
				WriteRefAttOrChildNode(obj.classifier, xmlEle, "classifier", false);
			}
			if (obj.result != null)
			{
				var element = this.xmlDoc.CreateElement(this.GetPropertyName<ReadIsClassifiedObjectAction>(a => a.result));
				this.ReflexWriteChildAttribute(element, obj.result, true);
				xmlEle.AppendChild(element);
			}
			if (obj.object_ != null)
			{
				// The element name comes from GetPropertyName for the object_ property, as it
				// stands.
				var element = this.xmlDoc.CreateElement(this.GetPropertyName<ReadIsClassifiedObjectAction>(a => a.object_));
				this.ReflexWriteChildAttribute(element, obj.object_, true);
				xmlEle.AppendChild(element);
			}
		}
		
		private ReadIsClassifiedObjectAction GetReadIsClassifiedObjectAction(XmlNode node)
		{
			var result = new ReadIsClassifiedObjectAction();
			this.SetReadIsClassifiedObjectActionAttribute(result, node);
			return result;
		}

		private void SetReadIsClassifiedObjectActionAttribute(ReadIsClassifiedObjectAction model, XmlNode node)
		{
			SetAction_Attribute(model, node);
		}
		
		private void WriteReadLinkActionAttribute(XmlElement xmlEle, ReadLinkAction obj, bool writeTypeFlag = true)
		{
			if (writeTypeFlag)
			{
				if (obj.GetType() == typeof(ReadLinkAction))
				{
					this.WriteXmiTypeAttribute(xmlEle, obj, false);
				}
			}
			// The link action writer contributes the action attributes, endData and inputValue
			// before result is appended.
			this.WriteLinkActionAttribute(xmlEle, obj);
			if (obj.result != null)
			{
				var element = this.xmlDoc.CreateElement(this.GetPropertyName<ReadLinkAction>(a => a.result));
				this.ReflexWriteChildAttribute(element, obj.result, true);
				xmlEle.AppendChild(element);
			}
		}
		
		private ReadLinkAction GetReadLinkAction(XmlNode node)
		{
			var result = new ReadLinkAction();
			this.SetReadLinkActionAttribute(result, node);
			return result;
		}

		private void SetReadLinkActionAttribute(ReadLinkAction model, XmlNode node)
		{
			// Chains through SetLinkActionAttribute to SetAction_Attribute.
			SetLinkActionAttribute(model, node);
		}
		
		private void WriteReadSelfActionAttribute(XmlElement xmlEle, ReadSelfAction obj, bool writeTypeFlag = true)
		{
			if (writeTypeFlag)
			{
				if (obj.GetType() == typeof(ReadSelfAction))
				{
					this.WriteXmiTypeAttribute(xmlEle, obj, false);
				}
			}
			// Beyond the action attributes, only result is written, as a nested element when
			// non-null.
			this.WriteAction_Attribute(xmlEle, obj);
			if (obj.result != null)
			{
				var element = this.xmlDoc.CreateElement(this.GetPropertyName<ReadSelfAction>(a => a.result));
				this.ReflexWriteChildAttribute(element, obj.result, true);
				xmlEle.AppendChild(element);
			}
		}
		
		private ReadSelfAction GetReadSelfAction(XmlNode node)
		{
			var result = new ReadSelfAction();
			this.SetReadSelfActionAttribute(result, node);
			return result;
		}

		private void SetReadSelfActionAttribute(ReadSelfAction model, XmlNode node)
		{
			SetAction_Attribute(model, node);
		}
		
		private void WriteReadStructuralFeatureActionAttribute(XmlElement xmlEle, ReadStructuralFeatureAction obj, bool writeTypeFlag = true)
		{
			if (writeTypeFlag)
			{
				if (obj.GetType() == typeof(ReadStructuralFeatureAction))
				{
					this.WriteXmiTypeAttribute(xmlEle, obj, false);
				}
			}
			// Structural feature action content is written first, with true passed as
			// writeTypeFlag, and result follows as a nested element.
			this.WriteStructuralFeatureActionAttribute(xmlEle, obj, true);
			if (obj.result != null)
			{
				var element = this.xmlDoc.CreateElement(this.GetPropertyName<ReadStructuralFeatureAction>(a => a.result));
				this.ReflexWriteChildAttribute(element, obj.result, true);
				xmlEle.AppendChild(element);
			}
		}
		
	}
