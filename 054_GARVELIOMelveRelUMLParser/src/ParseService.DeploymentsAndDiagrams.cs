/*
 * Serializes UML template, deployment and diagram model objects into XMI elements and attributes
 * on the shared xmlDoc. Most Write*Attribute methods first add an xmi:type attribute, but only
 * when the object's runtime type is exactly the class it handles. They then call the writer for
 * the parent type, then add their own data. References become attributes via GetTempAttributeValue
 * or go through WriteRefAttOrChildNode, and owned objects become child elements via
 * ReflexWriteChildAttribute. Diagrams are written as nested extension subtrees with freshly
 * generated GUIDs, and their flattened view elements end up in a filePart extension on the
 * document's second child node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using GARVELIO.MelveRel.UMLSyntax.BaseObject;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;
using GARVELIO.MelveRel.UMLSyntax.Interactions;
using GARVELIO.MelveRel.UMLSyntax.Values;
using GARVELIO.MelveRel.UMLParser.MDElement;
using GARVELIO.MelveRel.UMLSyntax.Classification;
using GARVELIO.MelveRel.UMLSyntax.Deployments;
using GARVELIO.MelveRel.UMLSyntax.StateMachines;
using GARVELIO.MelveRel.UMLSyntax.UseCases;

namespace GARVELIO.MelveRel.UMLParser
{
	public partial class ParseService
	{
		/// <summary>
		/// Writes element data first, then default as an attribute, then ownedDefault and
		/// ownedParameteredElement as child elements, then parameteredElement and signature as
		/// references. The exact-type check means a derived object passing through here gets no
		/// xmi:type from this method.
		/// </summary>
		private void WriteTemplateParameterAttribute(XmlElement xmlEle, TemplateParameter obj, bool writeTypeFlag = true)
		{
			//Write parent attribute
			if (writeTypeFlag)
			{
				if (obj.GetType() == typeof(TemplateParameter))
				{
					this.WriteXmiTypeAttribute(xmlEle, obj, false);
				}
			}
			this.WriteElementAttribute(xmlEle, obj);

			//Write  attribute
			if (obj.default_ != null)
			{
				XmlAttribute attrdefault = xmlDoc.CreateAttribute("default");
				// default_ holds a reference, so only its attribute value goes here; an owned
				// default value is written separately as a child element below.
				attrdefault.Value = this.GetTempAttributeValue(obj.default_);
				xmlEle.Attributes.Append(attrdefault);
			}


			//Write child node
			if (this.NeedOutput<TemplateParameter>(a => a.ownedDefault))
			{
				if (obj.ownedDefault != null)
				{
					// NeedOutput gates this child. The element name comes from GetPropertyName for
					// ownedDefault, so the tag follows the property rather than a literal string.
					XmlElement childownedDefault = xmlDoc.CreateElement(this.GetPropertyName<TemplateParameter>(a => a.ownedDefault));
					this.ReflexWriteChildAttribute(childownedDefault, obj.ownedDefault, true);
					xmlEle.AppendChild(childownedDefault);
				}
			}

			if (obj.ownedParameteredElement != null)
			{
				// Unlike ownedDefault and signature, this child is not gated by NeedOutput and is
				// written whenever the value is set.
				XmlElement childownedParameteredElement = xmlDoc.CreateElement(this.GetPropertyName<TemplateParameter>(a => a.ownedParameteredElement));
				this.ReflexWriteChildAttribute(childownedParameteredElement, obj.ownedParameteredElement, true);
				xmlEle.AppendChild(childownedParameteredElement);
			}

			if (obj.parameteredElement != null)
			{
				this.WriteRefAttOrChildNode(obj.parameteredElement, xmlEle, "parameteredElement", false);
			}

			if (this.NeedOutput<TemplateParameter>(a => a.signature))
			{
				if (null != obj.signature)
				{
					XmlAttribute attrsignature = xmlDoc.CreateAttribute(this.GetPropertyName<TemplateParameter>(a => a.signature));
					// Written only when NeedOutput allows the signature property and a signature
					// is set.
					attrsignature.Value = this.GetTempAttributeValue(obj.signature);
					xmlEle.Attributes.Append(attrsignature);
				}
			}
		}

		/// <summary>
		/// Reading direction: creates a new TemplateParameter and fills it from the node. Only what
		/// SetElementAttribute reads is populated; no TemplateParameter-specific property is set
		/// here.
		/// </summary>
		private TemplateParameter GetTemplateParameter(XmlNode node)
		{
			var obj = new TemplateParameter();
			this.SetTemplateParameterAttribute(obj, node);
			return obj;
		}

		private void SetTemplateParameterAttribute(TemplateParameter model, XmlNode node)
		{
			this.SetElementAttribute(model, node);
		}

		/// <summary>
		/// Writes a substitution in three parts. The actual reference goes through
		/// WriteRefAttOrChildNode, formal becomes a plain attribute, and ownedActual becomes a
		/// nested child element.
		/// </summary>
		private void WriteTemplateParameterSubstitutionAttribute(XmlElement xmlEle, TemplateParameterSubstitution obj, bool writeTypeFlag = true)
		{
			//Write parent attribute
			if (writeTypeFlag)
			{
				if (obj.GetType() == typeof(TemplateParameterSubstitution))
				{
					this.WriteXmiTypeAttribute(xmlEle, obj, false);
				}
			}
			this.WriteElementAttribute(xmlEle, obj);

			//Write  attribute
			if (obj.actual != null)
			{
				this.WriteRefAttOrChildNode(obj.actual, xmlEle, "actual", false);
			}

			if (null != obj.formal)
			{
				XmlAttribute attrformal = xmlDoc.CreateAttribute(this.GetPropertyName<TemplateParameterSubstitution>(a => a.formal));
				attrformal.Value = this.GetTempAttributeValue(obj.formal);
				xmlEle.Attributes.Append(attrformal);
			}

			if (obj.ownedActual != null)
			{
				XmlElement childownedActual = xmlDoc.CreateElement(this.GetPropertyName<TemplateParameterSubstitution>(a => a.ownedActual));
				this.ReflexWriteChildAttribute(childownedActual, obj.ownedActual, true);
				xmlEle.AppendChild(childownedActual);
			}
		}

		/// <summary>
		/// Each owned parameter becomes its own child element. All referenced parameters are
		/// collected into one space-separated attribute.
		/// </summary>
		private void WriteTemplateSignatureAttribute(XmlElement xmlEle, TemplateSignature obj, bool writeTypeFlag = true)
		{
			//Write parent attribute
			if (writeTypeFlag)
			{
				if (obj.GetType() == typeof(TemplateSignature))
				{
					this.WriteXmiTypeAttribute(xmlEle, obj, false);
				}
			}
			this.WriteElementAttribute(xmlEle, obj);

			//Write List Attribute
			foreach (var item in obj.ownedParameter)
			{
				XmlElement childownedParameter = xmlDoc.CreateElement(this.GetPropertyName<TemplateSignature>(a => a.ownedParameter));
				this.ReflexWriteChildAttribute(childownedParameter, item, true);
				xmlEle.AppendChild(childownedParameter);
			}

			foreach (var item in obj.parameter)
			{
				// The first item creates the attribute. Later items find it by name and append to
				// it, so references to "p1" and "p2" give the value "p1 p2". An empty list writes
				// no attribute at all.
				XmlAttribute attrparameter = xmlEle.GetAttributeNode(this.GetPropertyName<TemplateSignature>(a => a.parameter)) ?? xmlDoc.CreateAttribute(this.GetPropertyName<TemplateSignature>(a => a.parameter));
				attrparameter.Value = string.IsNullOrEmpty(attrparameter.Value) ? this.GetTempAttributeValue(item) : attrparameter.Value + " " + this.GetTempAttributeValue(item);
				xmlEle.Attributes.Append(attrparameter);
			}
		}

		/// <summary>
		/// The type is fully qualified because the using of System would otherwise make Type
		/// resolve ambiguously with System.Type. No xmi:type is written here; only the packageable
		/// element data is delegated.
		/// </summary>
		private void WriteTypeAttribute(XmlElement xmlEle, GARVELIO.MelveRel.UMLSyntax.CommonStructure.Type obj)
		{
			this.WritePackageableElementAttribute(xmlEle, obj);
		}

		private void WriteTypedElementAttribute(XmlElement xmlEle, TypedElement obj)
		{
			// Named element data goes first, then the type reference, which is skipped when no
			// type is set.
			this.WriteNamedElementAttribute(xmlEle, obj);
			if (obj.type != null)
			{
				this.WriteRefAttOrChildNode(obj.type, xmlEle, "type", false);
			}
		}

		private void WriteUsageAttribute(XmlElement xmlEle, Usage obj, bool writeTypeFlag = true)
		{
			if (writeTypeFlag)
			{
				if (obj.GetType() == typeof(Usage))
				{
					this.WriteXmiTypeAttribute(xmlEle, obj, false);
				}
			}
			// Usage adds nothing of its own; everything beyond the optional xmi:type comes from
			// the dependency writer.
			this.WriteDependencyAttribute(xmlEle, obj, true);
		}

		private void WriteArtifactAttribute(XmlElement xmlEle, Artifact obj, bool writeTypeFlag = true)
		{
			if (writeTypeFlag)
			{
				if (obj.GetType() == typeof(Artifact))
				{
					this.WriteXmiTypeAttribute(xmlEle, obj, false);
				}
			}
			// The Artifact chain goes through DeployedArtifact to the named element writer. It
			// then adds the fileName attribute, and only when that name is non-empty.
			this.WriteDeployedArtifactAttribute(xmlEle, obj);

			//Write  attribute
			if (!string.IsNullOrEmpty(obj.fileName))
			{
				XmlAttribute attrfileName = xmlDoc.CreateAttribute(this.GetPropertyName<Artifact>(a => a.fileName));
				attrfileName.Value = obj.fileName.ToString();
				xmlEle.Attributes.Append(attrfileName);
			}

			//Write List Attribute
			foreach (var item in obj.manifestation)
			{
				// The four list loops write one child element per item in a fixed order:
				// manifestations, nested artifacts, owned attributes, owned operations. Empty
				// lists add nothing.
				XmlElement childmanifestation = xmlDoc.CreateElement(this.GetPropertyName<Artifact>(a => a.manifestation));
				this.ReflexWriteChildAttribute(childmanifestation, item, true);
				xmlEle.AppendChild(childmanifestation);
			}

			foreach (var item in obj.nestedArtifact)
			{
				XmlElement childownedArtifact = xmlDoc.CreateElement(this.GetPropertyName<Artifact>(a => a.nestedArtifact));
				this.ReflexWriteChildAttribute(childownedArtifact, item, true);
				xmlEle.AppendChild(childownedArtifact);
			}

			foreach (var item in obj.ownedAttribute)
			{
				XmlElement childownedAttribute = xmlDoc.CreateElement(this.GetPropertyName<Artifact>(a => a.ownedAttribute));
				this.ReflexWriteChildAttribute(childownedAttribute, item, true);
				xmlEle.AppendChild(childownedAttribute);
			}

			foreach (var item in obj.ownedOperation)
			{
				XmlElement childownedOperation = xmlDoc.CreateElement(this.GetPropertyName<Artifact>(a => a.ownedOperation));
				this.ReflexWriteChildAttribute(childownedOperation, item, true);
				xmlEle.AppendChild(childownedOperation);
			}

			if (this._dataView.OwnedDiagrams != null)
			{
				// Diagrams whose context equals this artifact's xmi id are nested under it. Each
				// one appends its own extension element to xmlEle. When OwnedDiagrams is null, no
				// diagram is written.
				foreach (Diagram owndergram in this._dataView.OwnedDiagrams.FindAll(a => a.context == obj.getXmiId()))
				{
					this.WriteDiagramAttribute(xmlEle, owndergram);
				}
			}
		}

		private void WriteCommunicationPathAttribute(XmlElement xmlEle, CommunicationPath obj, bool writeTypeFlag = true)
		{
			//Write parent attribute
			if (writeTypeFlag)
			{
				if (obj.GetType() == typeof(CommunicationPath))
				{
					this.WriteXmiTypeAttribute(xmlEle, obj, false);
				}
			}
			// CommunicationPath adds no data of its own beyond the association data and the
			// optional xmi:type.
			this.WriteAssociationAttribute(xmlEle, obj, false);
		}

		private void WriteDeployedArtifactAttribute(XmlElement xmlEle, DeployedArtifact obj)
		{
			this.WriteNamedElementAttribute(xmlEle, obj);
		}

		private void WriteDeploymentAttribute(XmlElement xmlEle, Deployment obj, bool writeTypeFlag = true)
		{
			//Write parent attribute
			if (writeTypeFlag)
			{
				if (obj.GetType() == typeof(Deployment))
				{
					this.WriteXmiTypeAttribute(xmlEle, obj, false);
				}
			}
			this.WriteDependencyAttribute(xmlEle, obj, false);

			//Write  attribute
			if (obj.deployedArtifact != null)
			{
				// Unlike the other reference writes in this file, deployedArtifact passes true as
				// the last argument of WriteRefAttOrChildNode.
				this.WriteRefAttOrChildNode(obj.deployedArtifact, xmlEle, "deployedArtifact", true);
			}

			foreach (var item in obj.configuration)
			{
				XmlElement childconfiguration = xmlDoc.CreateElement(this.GetPropertyName<Deployment>(a => a.configuration));
				this.ReflexWriteChildAttribute(childconfiguration, item, true);
				xmlEle.AppendChild(childconfiguration);
			}
		}

		private void WriteDeploymentSpecificationAttribute(XmlElement xmlEle, DeploymentSpecification obj, bool writeTypeFlag = true)
		{
			//Write parent attribute
			if (writeTypeFlag)
			{
				if (obj.GetType() == typeof(DeploymentSpecification))
				{
					this.WriteXmiTypeAttribute(xmlEle, obj, false);
				}
			}
			// The artifact writer is called with its default flag. For a DeploymentSpecification
			// its exact-type check fails, so only one xmi:type attribute is written. The artifact
			// writer also adds any diagrams whose context matches.
			this.WriteArtifactAttribute(xmlEle, obj);

			//Write  attribute
			XmlAttribute attrdeployment = xmlDoc.CreateAttribute(this.GetPropertyName<DeploymentSpecification>(a => a.deploymentLocation));
			// Both location attributes are always written. Values are joined with single spaces,
			// so ["a","b"] gives "a b", and an empty collection gives an attribute with an empty
			// value.
			attrdeployment.Value = string.Join(" ", obj.deploymentLocation);
			xmlEle.Attributes.Append(attrdeployment);

			XmlAttribute attrexecutionLocation = xmlDoc.CreateAttribute(this.GetPropertyName<DeploymentSpecification>(a => a.executionLocation));
			attrexecutionLocation.Value = string.Join(" ", obj.executionLocation);
			xmlEle.Attributes.Append(attrexecutionLocation);

		}

		private void WriteDeploymentTargetAttribute(XmlElement xmlEle, DeploymentTarget obj, bool writeTypeFlag = true)
		{
			//Write parent attribute
			if (writeTypeFlag)
			{
				if (obj.GetType() == typeof(DeploymentTarget))
				{
					this.WriteXmiTypeAttribute(xmlEle, obj, false);
				}
			}
			this.WriteNamedElementAttribute(xmlEle, obj);

			//Write List Attribute
			foreach (var item in obj.deployedElement)
			{
				// The names of these child elements are literal strings, not taken from
				// GetPropertyName.
				XmlElement childdeployedElement = xmlDoc.CreateElement("deployedElement");
				this.ReflexWriteChildAttribute(childdeployedElement, item, true);
				xmlEle.AppendChild(childdeployedElement);
			}

			foreach (var item in obj.deployment)
			{
				XmlElement childdeployment = xmlDoc.CreateElement("deployment");
				this.ReflexWriteChildAttribute(childdeployment, item, true);
				xmlEle.AppendChild(childdeployment);
			}

		}

		private void WriteDeviceAttribute(XmlElement xmlEle, Device obj, bool writeTypeFlag = true)
		{
			//Write parent attribute
			if (writeTypeFlag)
			{
				if (obj.GetType() == typeof(Device))
				{
					this.WriteXmiTypeAttribute(xmlEle, obj, false);
				}
			}
			// Device delegates entirely to the Node writer. Node's exact-type check fails for a
			// Device, so only the xmi:type written here appears.
			this.WriteNodeAttribute(xmlEle, obj);
		}

		private void WriteExecutionEnvironmentAttribute(XmlElement xmlEle, ExecutionEnvironment obj, bool writeTypeFlag = true)
		{
			//Write parent attribute
			if (writeTypeFlag)
			{
				if (obj.GetType() == typeof(ExecutionEnvironment))
				{
					this.WriteXmiTypeAttribute(xmlEle, obj, false);
				}
			}
			// ExecutionEnvironment follows the same pattern as Device: its own optional xmi:type,
			// then everything from the Node writer.
			this.WriteNodeAttribute(xmlEle, obj);
		}

		private void WriteManifestationAttribute(XmlElement xmlEle, Manifestation obj, bool writeTypeFlag = true)
		{
			//Write parent attribute
			if (writeTypeFlag)
			{
				if (obj.GetType() == typeof(Manifestation))
				{
					this.WriteXmiTypeAttribute(xmlEle, obj, false);
				}
			}
			// Abstraction data comes first, then utilizedElement as a reference attribute when it
			// is set.
			this.WriteAbstractionAttribute(xmlEle, obj, true);

			//Write  attribute
			if (obj.utilizedElement != null)
			{
				XmlAttribute attrutilizedElement = xmlDoc.CreateAttribute(this.GetPropertyName<Manifestation>(a => a.utilizedElement));
				attrutilizedElement.Value = this.GetTempAttributeValue(obj.utilizedElement);
				xmlEle.Attributes.Append(attrutilizedElement);
			}
		}

		private void WriteNodeAttribute(XmlElement xmlEle, Node obj, bool writeTypeFlag = true)
		{
			//Write parent attribute
			if (writeTypeFlag)
			{
				if (obj.GetType() == typeof(Node))
				{
					this.WriteXmiTypeAttribute(xmlEle, obj, false);
				}
			}
			// Node builds on the Class_ data, then adds one nestedNode child per nested node.
			this.WriteClass_Attribute(xmlEle, obj, true);

			//Write List Attribute
			foreach (var item in obj.nestedNode)
			{
				XmlElement childnestedNode = xmlDoc.CreateElement("nestedNode");
				this.ReflexWriteChildAttribute(childnestedNode, item, true);
				xmlEle.AppendChild(childnestedNode);
			}

		}

		//WriteDiagramAttribute
		public void WriteDiagramAttribute(XmlElement xmlEle, Diagram obj, bool writeTypeFlag = true)
		{

			// Builds this chain under xmlEle: extension, modelExtension, ownedDiagram, extension,
			// diagramRepresentation, the representation object, then diagramContents. ownedDiagram
			// holds the element data, name, ownerOfDiagram and context. diagramContents lists the
			// binary object and the referenced view elements. The view elements themselves go to a
			// filePart at document level. Every call creates new GUIDs, so repeated output
			// differs.
			XmlElement xmlExtension = this.WriteExtensionNode();
			xmlEle.AppendChild(xmlExtension);

			XmlElement modelExtensionElement = xmlDoc.CreateElement("modelExtension");
			xmlExtension.AppendChild(modelExtensionElement);

			XmlElement xmlOwnedDiagram = xmlDoc.CreateElement("ownedDiagram");
			modelExtensionElement.AppendChild(xmlOwnedDiagram);
			if (writeTypeFlag)
			{
				if (obj.GetType() == typeof(Diagram))
				{
					// The xmi:type goes on the ownedDiagram element, not on xmlEle.
					this.WriteXmiTypeAttribute(xmlOwnedDiagram, obj, false);
				}
			}
			this.WriteElementAttribute(xmlOwnedDiagram, obj);

			if (!string.IsNullOrEmpty(obj.name))
			{
				XmlAttribute attrname = xmlDoc.CreateAttribute(this.GetPropertyName<Diagram>(a => a.name));
				attrname.Value = obj.name;
				xmlOwnedDiagram.Attributes.Append(attrname);
			}
			if (!string.IsNullOrEmpty(obj.ownerOfDiagram))
			{
				XmlAttribute attrownerOfDiagram = xmlDoc.CreateAttribute(this.GetPropertyName<Diagram>(a => a.ownerOfDiagram));
				attrownerOfDiagram.Value = obj.ownerOfDiagram;
				xmlOwnedDiagram.Attributes.Append(attrownerOfDiagram);
			}
			if (!string.IsNullOrEmpty(obj.context))
			{
				XmlAttribute attrcontext = xmlDoc.CreateAttribute(this.GetPropertyName<Diagram>(a => a.context));
				attrcontext.Value = obj.context;
				xmlOwnedDiagram.Attributes.Append(attrcontext);
			}

			XmlElement ownedDiagramExtension = this.WriteExtensionNode();
			xmlOwnedDiagram.AppendChild(ownedDiagramExtension);

			XmlElement diagramRepresentationElement = xmlDoc.CreateElement("diagramRepresentation");
			ownedDiagramExtension.AppendChild(diagramRepresentationElement);

			// The namespace depends on currentCategory. The UML category uses the fixed diagram
			// namespace URI; any other category uses the profile name string as the namespace.
			XmlElement diagramObjectElement = xmlDoc.CreateElement("diagram", "DiagramRepresentationObject", this.currentCategory == XMICategory.UML ? "http://www.nomagic.com/ns/magicdraw/core/diagram/1.0" : "Qualera_Profile");
			diagramRepresentationElement.AppendChild(diagramObjectElement);


			if (!string.IsNullOrEmpty(obj.type))
			{
				XmlAttribute attrtype = xmlDoc.CreateAttribute(this.GetPropertyName<Diagram>(a => a.type));
				attrtype.Value = obj.type;
				diagramObjectElement.Attributes.Append(attrtype);
			}

			XmlAttribute attrobjectID = xmlDoc.CreateAttribute("ID");
			// ID, xmi:id, contentHash, the diagramContents id and the binaryObject id each get an
			// independent new GUID. None of them is derived from the diagram's own xmi id.
			attrobjectID.Value = Guid.NewGuid().ToString();
			diagramObjectElement.Attributes.Append(attrobjectID);

			if (!string.IsNullOrEmpty(obj.diagramProperties))
			{
				XmlAttribute attrPro = xmlDoc.CreateAttribute("diagramProperties");
				attrPro.Value = obj.diagramProperties;
				diagramObjectElement.Attributes.Append(attrPro);
			}

			XmlAttribute meta = xmlDoc.CreateAttribute("initialFrameSizeSet");
			// bool.ToString gives "True", with a capital letter.
			meta.Value = true.ToString();
			diagramObjectElement.Attributes.Append(meta);

			XmlAttribute attrObjRequiredFeature = xmlDoc.CreateAttribute("requiredFeature");
			attrObjRequiredFeature.Value = ";UML_Standard_Profile.mdzip^UML_FEATURE~~";
			diagramObjectElement.Attributes.Append(attrObjRequiredFeature);

			XmlAttribute attrObjRequireumlTypeFeature = xmlDoc.CreateAttribute("umlType");
			// Unlike type and diagramProperties, umlType is written without an emptiness check.
			attrObjRequireumlTypeFeature.Value = obj.umlType;
			diagramObjectElement.Attributes.Append(attrObjRequireumlTypeFeature);

			XmlAttribute attrxmiId = xmlDoc.CreateAttribute("xmi", "id", "http://www.omg.org/XMI");
			attrxmiId.Value = Guid.NewGuid().ToString();
			diagramObjectElement.Attributes.Append(attrxmiId);

			XmlAttribute attrxmiVersion = xmlDoc.CreateAttribute("xmi", "version", "http://www.omg.org/XMI");
			attrxmiVersion.Value = "2.0";
			diagramObjectElement.Attributes.Append(attrxmiVersion);

			// Prefix declarations are set as ordinary attributes on the representation object, so
			// its nested content can use these prefixes.
			diagramObjectElement.SetAttribute("xmlns:binary", "http://www.nomagic.com/ns/cameo/client/binary/1.0");
			diagramObjectElement.SetAttribute("xmlns:diagram", "http://www.nomagic.com/ns/magicdraw/core/diagram/1.0");
			diagramObjectElement.SetAttribute("xmlns:xmi", "http://www.omg.org/XMI");
			diagramObjectElement.SetAttribute("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");


			XmlElement diagramContentElement = xmlDoc.CreateElement("diagramContents");
			diagramObjectElement.AppendChild(diagramContentElement);

			diagramContentElement.SetAttribute("contentHash", Guid.NewGuid().ToString());
			diagramContentElement.SetAttribute("exporterName", this._productName);
			if (!string.IsNullOrEmpty(_productVersion))
			{
				diagramContentElement.SetAttribute("exporterVersion", this._productVersion);
			}
			// This SetAttribute overload creates an attribute named id in the XMI namespace. The
			// prefix is resolved by the document, not spelled out here.
			diagramContentElement.SetAttribute("id", "http://www.omg.org/XMI", Guid.NewGuid().ToString());


			// uId links the two halves of the output. It becomes the binaryObject's
			// streamContentID here and the filePart's name in WriteFilePartAttribute.
			string uId = "BINARY-" + Guid.NewGuid().ToString();
			XmlElement binaryObjElement = xmlDoc.CreateElement("binaryObject");
			diagramContentElement.AppendChild(binaryObjElement);
			binaryObjElement.SetAttribute("id", "http://www.omg.org/XMI", Guid.NewGuid().ToString());
			binaryObjElement.SetAttribute("type", "http://www.w3.org/2001/XMLSchema-instance", "binary:StreamIdentityBinaryObject");

			List<MDElement.MDElement> allView = new List<MDElement.MDElement>();
			// The views are flattened depth-first in pre-order. A top level of [A with child B, C]
			// gives A, B, C.
			this.GetMDElements(obj.mdOwnedViews, allView);
			if (allView.Count > 0)
			{
				// allView is non-empty exactly when the top-level mdElement list is non-empty. In
				// that case WriteFilePartAttribute also writes the filePart, so streamContentID is
				// never set without a matching part.
				binaryObjElement.SetAttribute("streamContentID", uId);
			}
			foreach (var item in allView)
			{
				// Elements with no id, or of class DiagramFrame, are left out of both reference
				// lists.
				if (string.IsNullOrEmpty(item.elementID)) continue;
				if (item.elementClass == "DiagramFrame") continue;
				XmlElement elementRefElement = xmlDoc.CreateElement("usedObjects");
				// An element with id "e1" gives href "#e1" here and inner text "e1" in the second
				// pass. The two passes keep all usedObjects ahead of all usedElements.
				elementRefElement.SetAttribute("href", "#" + item.elementID);
				diagramContentElement.AppendChild(elementRefElement);
			}

			foreach (var item in allView)
			{
				if (string.IsNullOrEmpty(item.elementID)) continue;
				if (item.elementClass == "DiagramFrame") continue;

				XmlElement elementRefElement = xmlDoc.CreateElement("usedElements");
				elementRefElement.InnerText = item.elementID;
				diagramContentElement.AppendChild(elementRefElement);
			}

			// Only the top-level list is passed on. The diagram's xmi id ties the stereotype node
			// written there back to this diagram.
			this.WriteFilePartAttribute(obj.mdOwnedViews.mdElement, uId, obj.getXmiId());
		}

		private void GetMDElements(MDOwnedViews ownedViews, List<MDElement.MDElement> elements)
		{
			// Recursion appends each element before its own nested views, which keeps the
			// pre-order that the diagram writer relies on.
			foreach (MDElement.MDElement item in ownedViews.mdElement)
			{
				elements.Add(item);
				if (item.mdOwnedViews != null)
				{
					GetMDElements(item.mdOwnedViews, elements);
				}
			}
		}

		private void WriteFilePartAttribute(List<MDElement.MDElement> mdList, string fileId, string diagramId)
		{
			// Writes to the document's second child node. If that index is out of range or the
			// node is not an element, it returns without writing anything.
			XmlElement cxml = this.xmlDoc.ChildNodes[1] as XmlElement;
			if (cxml == null) return;

			//产生diagram对应的Profile的stereotype节点
			XmlElement DiagramInfoStereotypeNode = xmlDoc.CreateElement(this._ProductProfile, "DiagramInfo", this.currentCategory == XMICategory.UML ? "http://www.omg.org/spec/UML/20131001/MagicDrawProfile" : "Qualera_Profile");
			// The stereotype node is appended even when there are no views. Its id is the diagram
			// id plus an underscore, so "d1" gives "d1_", and base_Diagram refers back to "d1".
			DiagramInfoStereotypeNode.SetAttribute("id", "http://www.omg.org/spec/XMI/20131001", diagramId + "_");
			DiagramInfoStereotypeNode.SetAttribute("base_Diagram", diagramId);
			cxml.AppendChild(DiagramInfoStereotypeNode);

			// With a null or empty list, only the stereotype node is added; no extension or
			// filePart is written.
			if (mdList == null || mdList.Count <= 0) return;

			XmlElement xmlExtension = this.WriteExtensionNode();
			cxml.AppendChild(xmlExtension);

			XmlElement xmlMDOwnedViews = xmlDoc.CreateElement("filePart");
			xmlMDOwnedViews.SetAttribute("name", fileId);
			xmlMDOwnedViews.SetAttribute("type", "XML");
			// The header is stored as a literal attribute value. Its quotes and angle brackets are
			// escaped when the document is saved.
			xmlMDOwnedViews.SetAttribute("header", "<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
			xmlExtension.AppendChild(xmlMDOwnedViews);
			this.w(mdList, xmlMDOwnedViews, "mdOwnedViews");

		}
	}
}
