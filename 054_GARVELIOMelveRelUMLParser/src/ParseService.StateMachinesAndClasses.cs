/*
 * Serializes UML state-machine and structured-classifier model objects into XmlElements created
 * from the shared xmlDoc, and builds a few of those model types back from XML nodes. Each
 * Write...Attribute method first writes the XMI type attribute when the object's runtime type
 * exactly matches its own type. It then calls the writer of its base type, so inherited members
 * land on the same element before the type's own members. True boolean flags and references become
 * XML attributes, while owned members become child elements filled by ReflexWriteChildAttribute.
 * Each Get method creates an empty instance and passes it to a Set method.
 */
using System.Xml;
using System.Linq.Expressions;
using GARVELIO.MelveRel.UMLSyntax.BaseObject;
using GARVELIO.MelveRel.UMLSyntax.CommonBehavior;
using GARVELIO.MelveRel.UMLSyntax.SimpleClassifiers;
using GARVELIO.MelveRel.UMLSyntax.StructuredClassifiers;
using GARVELIO.MelveRel.UMLSyntax.StateMachines;
using GARVELIO.MelveRel.UMLSyntax.Classification;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;
using GARVELIO.MelveRel.UMLSyntax.Packages;

namespace GARVELIO.MelveRel.UMLParser;

public partial class ParseService
{
    #region State Machines
    /// <summary>
    /// Writes a State onto xmlEle. The order is: optional type attribute, the Vertex and
    /// RedefinableElement data, the owned behaviors as child elements, flag and reference
    /// attributes, and finally the child collections.
    /// </summary>
    private void WriteStateAttribute(XmlElement xmlEle, State obj, bool writeTypeFlag = true)
    {
        // The check is exact type equality, so an instance of a subclass of State gets no type
        // attribute from here and relies on its own writer for it. Passing writeTypeFlag as false
        // suppresses the attribute even for a plain State.
        if (writeTypeFlag && obj.GetType() == typeof(State))
            WriteXmiTypeAttribute(xmlEle, obj);
        // Base data must come first, because Vertex in turn writes the redefinable-element
        // attributes onto the same element.
        WriteVertexAttribute(xmlEle, obj);
        if (obj.doActivity != null)
        {
            // The child element's name comes from GetPropertyName applied to the member
            // expression. Renaming the property therefore changes the XML element name.
            XmlElement _doActivityEle = xmlDoc.CreateElement(GetPropertyName<State>(a => a.doActivity));
            ReflexWriteChildAttribute(_doActivityEle, obj.doActivity);
            xmlEle.AppendChild(_doActivityEle);
        }
        if (obj.entry != null)
        {
            XmlElement _entryEle = xmlDoc.CreateElement(GetPropertyName<State>(a => a.entry));
            ReflexWriteChildAttribute(_entryEle, obj.entry);
            xmlEle.AppendChild(_entryEle);
        }
        if (obj.exit != null)
        {
            XmlElement _exitEle = xmlDoc.CreateElement(GetPropertyName<State>(a => a.exit));
            ReflexWriteChildAttribute(_exitEle, obj.exit);
            xmlEle.AppendChild(_exitEle);
        }
        // Each boolean flag is written only when true, so a false flag is simply absent from the
        // output. The value is bool.ToString(), which gives "True".
        if (obj.isComposite)
        {
            XmlAttribute _isCompositeAt = xmlDoc.CreateAttribute(GetPropertyName<State>(a => a.isComposite));
            _isCompositeAt.Value = obj.isComposite.ToString();
            xmlEle.Attributes.Append(_isCompositeAt);
        }
        if (obj.isOrthogonal)
        {
            XmlAttribute _isOrthogonalAt = xmlDoc.CreateAttribute(GetPropertyName<State>(a => a.isOrthogonal));
            _isOrthogonalAt.Value = obj.isOrthogonal.ToString();
            xmlEle.Attributes.Append(_isOrthogonalAt);
        }
        if (obj.isSimple)
        {
            XmlAttribute _isSimpleAt = xmlDoc.CreateAttribute(GetPropertyName<State>(a => a.isSimple));
            _isSimpleAt.Value = obj.isSimple.ToString();
            xmlEle.Attributes.Append(_isSimpleAt);
        }
        if (obj.isSubmachineState)
        {
            XmlAttribute _isSubmachineStateAt = xmlDoc.CreateAttribute(GetPropertyName<State>(a => a.isSubmachineState));
            _isSubmachineStateAt.Value = obj.isSubmachineState.ToString();
            xmlEle.Attributes.Append(_isSubmachineStateAt);
        }
        // stateInvariant and submachine are written as attribute values produced by
        // GetTempAttributeValue, not as nested elements.
        if (obj.stateInvariant != null)
        {
            XmlAttribute _stateInvariantAt = xmlDoc.CreateAttribute(GetPropertyName<State>(a => a.stateInvariant));
            _stateInvariantAt.Value = GetTempAttributeValue(obj.stateInvariant);
            xmlEle.Attributes.Append(_stateInvariantAt);
        }
        if (obj.submachine != null)
        {
            XmlAttribute _submachineAt = xmlDoc.CreateAttribute(GetPropertyName<State>(a => a.submachine));
            _submachineAt.Value = GetTempAttributeValue(obj.submachine);
            xmlEle.Attributes.Append(_submachineAt);
        }

        // The collection element names here are string literals rather than GetPropertyName
        // results. Each item in connection, connectionPoint, deferrableTrigger and region becomes
        // its own child element, and an empty collection adds nothing.
        foreach (ConnectionPointReference _connection in obj.connection)
        {
            XmlElement _connectionEle = xmlDoc.CreateElement("connection");
            ReflexWriteChildAttribute(_connectionEle, _connection);
            xmlEle.AppendChild(_connectionEle);
        }
        foreach (Pseudostate _connectionPoint in obj.connectionPoint)
        {
            XmlElement _connectionPointEle = xmlDoc.CreateElement("connectionPoint");
            ReflexWriteChildAttribute(_connectionPointEle, _connectionPoint);
            xmlEle.AppendChild(_connectionPointEle);
        }
        foreach (Trigger _deferrableTrigger in obj.deferrableTrigger)
        {
            XmlElement _deferrableTriggerEle = xmlDoc.CreateElement("deferrableTrigger");
            ReflexWriteChildAttribute(_deferrableTriggerEle, _deferrableTrigger);
            xmlEle.AppendChild(_deferrableTriggerEle);
        }
        foreach (Region _region in obj.region)
        {
            XmlElement _regionEle = xmlDoc.CreateElement("region");
            ReflexWriteChildAttribute(_regionEle, _region);
            xmlEle.AppendChild(_regionEle);
        }
    }
    /// <summary>
    /// Writes a StateMachine as Behavior data followed by its regions, its connection points and
    /// its submachine-state references. An extension block listing its events is added last.
    /// </summary>
    private void WriteStateMachineAttribute(XmlElement xmlEle, StateMachine obj, bool writeTypeFlag = true)
    {
        if (writeTypeFlag && obj.GetType() == typeof(StateMachine))
            WriteXmiTypeAttribute(xmlEle, obj);
        // Behavior data is written first, so the machine's own children follow those of its base.
        WriteBehaviorAttribute(xmlEle, obj);
        foreach (Region _region in obj.region)
        {
            XmlElement _regionEle = xmlDoc.CreateElement("region");
            ReflexWriteChildAttribute(_regionEle, _region);
            xmlEle.AppendChild(_regionEle);
        }
        foreach (Pseudostate _connectionPoint in obj.connectionPoint)
        {
            XmlElement _connectionPointEle = xmlDoc.CreateElement("connectionPoint");
            ReflexWriteChildAttribute(_connectionPointEle, _connectionPoint);
            xmlEle.AppendChild(_connectionPointEle);
        }
        // Submachine states are written as idref children rather than full copies, so each State
        // is serialized once where it is owned.
        foreach (State _submachinState in obj.submachineState)
        {
            XmlElement _submachinStateEle = xmlDoc.CreateElement("submachineState");
            WriteIdrefAttribute(_submachinStateEle, GetTempAttributeValue(_submachinState));
            xmlEle.AppendChild(_submachinStateEle);
        }
        // The extension block is created only when at least one event exists. For two events the
        // result is one extension element holding one modelExtension child, which holds two event
        // elements, each with an idref.
        if (obj.events.Count > 0)
        {
            XmlElement _stateMachineEle = WriteExtensionNode();
            xmlEle.AppendChild(_stateMachineEle);
            XmlElement _modelElementEle = xmlDoc.CreateElement("modelExtension");
            _stateMachineEle.AppendChild(_modelElementEle);
            foreach (Event _event in obj.events)
            {
                XmlElement _eventEle = xmlDoc.CreateElement("event");
                // Events are referenced by getXmiId() directly, unlike the other references in
                // this file, which go through GetTempAttributeValue.
                WriteIdrefAttribute(_eventEle, _event.getXmiId());
                _modelElementEle.AppendChild(_eventEle);
            }
        }
    }
    /// <summary>
    /// Writes a Transition: redefinable-element data, the effect behavior as a child, reference
    /// attributes for guard, redefinedTransition, source and target, the kind attribute, triggers,
    /// and then namespace collections gated by NeedOutput.
    /// </summary>
    private void WriteTransitionAttribute(XmlElement xmlEle, Transition obj, bool writeTypeFlag = true)
    {
        if (writeTypeFlag && obj.GetType() == typeof(Transition))
            WriteXmiTypeAttribute(xmlEle, obj);
        WriteRedefinableElementAttribute(xmlEle, obj);
        if (obj.effect != null)
        {
            XmlElement _effectEle = xmlDoc.CreateElement(GetPropertyName<Transition>(a => a.effect));
            ReflexWriteChildAttribute(_effectEle, obj.effect);
            xmlEle.AppendChild(_effectEle);
        }
        if (obj.guard != null)
        {
            XmlAttribute _guardAt = xmlDoc.CreateAttribute(GetPropertyName<Transition>(a => a.guard));
            _guardAt.Value = GetTempAttributeValue(obj.guard);
            xmlEle.Attributes.Append(_guardAt);
        }
        // kind is written unconditionally, unlike the optional references around it, using the
        // enum member name from ToString.
        XmlAttribute _kindAt = xmlDoc.CreateAttribute(GetPropertyName<Transition>(a => a.kind));
        _kindAt.Value = obj.kind.ToString();
        xmlEle.Attributes.Append(_kindAt);
        if (obj.redefinedTransition != null)
        {
            XmlAttribute _redefinedTransitionAt = xmlDoc.CreateAttribute(GetPropertyName<Transition>(a => a.redefinedTransition));
            _redefinedTransitionAt.Value = GetTempAttributeValue(obj.redefinedTransition);
            xmlEle.Attributes.Append(_redefinedTransitionAt);
        }
        if (obj.source != null)
        {
            XmlAttribute _sourceAt = xmlDoc.CreateAttribute(GetPropertyName<Transition>(a => a.source));
            _sourceAt.Value = GetTempAttributeValue(obj.source);
            xmlEle.Attributes.Append(_sourceAt);
        }
        if (obj.target != null)
        {
            XmlAttribute _targetAt = xmlDoc.CreateAttribute(GetPropertyName<Transition>(a => a.target));
            _targetAt.Value = GetTempAttributeValue(obj.target);
            xmlEle.Attributes.Append(_targetAt);
        }
        foreach (Trigger _trigger in obj.trigger)
        {
            // The trigger element name is derived from the property, so each trigger child is
            // named after the Transition member.
            XmlElement _triggerEle = xmlDoc.CreateElement(GetPropertyName<Transition>(a => a.trigger));
            ReflexWriteChildAttribute(_triggerEle, _trigger);
            xmlEle.AppendChild(_triggerEle);
        }
        // NeedOutput decides per member whether the whole elementImport collection is emitted.
        // When it returns false, none of the items are written, whatever their count.
        if (NeedOutput<Transition>(a => a.elementImport))
            foreach (ElementImport _elementImport in obj.elementImport)
            {
                XmlElement _elementImportEle = xmlDoc.CreateElement("elementImport");
                ReflexWriteChildAttribute(_elementImportEle, _elementImport);
                xmlEle.AppendChild(_elementImportEle);
            }
        // packageImport follows the same gate: one NeedOutput check covers the whole collection.
        if (NeedOutput<Transition>(a => a.packageImport))
            foreach (PackageImport _packageImport in obj.packageImport)
            {
                XmlElement _packageImportEle = xmlDoc.CreateElement("packageImport");
                ReflexWriteChildAttribute(_packageImportEle, _packageImport);
                xmlEle.AppendChild(_packageImportEle);
            }
        // ownedRule constraints are written as full children only when NeedOutput allows this
        // member.
        if (NeedOutput<Transition>(a => a.ownedRule))
            foreach (Constraint _ownedRule in obj.ownedRule)
            {
                XmlElement _ownedRuleEle = xmlDoc.CreateElement("ownedRule");
                ReflexWriteChildAttribute(_ownedRuleEle, _ownedRule);
                xmlEle.AppendChild(_ownedRuleEle);
            }
        // importedMember items are written as full child elements, not as idrefs, when NeedOutput
        // allows.
        if (NeedOutput<Transition>(a => a.importedMember))
            foreach (PackageableElement _importedMember in obj.importedMember)
            {
                XmlElement _importedMemberEle = xmlDoc.CreateElement("importedMember");
                ReflexWriteChildAttribute(_importedMemberEle, _importedMember);
                xmlEle.AppendChild(_importedMemberEle);
            }
    }
    /// <summary>
    /// Writes the data that State shares as a Vertex. It takes no type flag, because the concrete
    /// caller has already handled the type attribute.
    /// </summary>
    private void WriteVertexAttribute(XmlElement xmlEle, Vertex obj)
    {
        WriteRedefinableElementAttribute(xmlEle, obj);
        // redefinedVertex is written only when set, as a single attribute value.
        if (obj.redefinedVertex != null)
        {
            XmlAttribute _redefinedVertexAt = xmlDoc.CreateAttribute(GetPropertyName<Vertex>(a => a.redefinedVertex));
            _redefinedVertexAt.Value = GetTempAttributeValue(obj.redefinedVertex);
            xmlEle.Attributes.Append(_redefinedVertexAt);
        }
    }
    #endregion
    #region Structured Classifiers
    /// <summary>
    /// Writes an Association: classifier data, an isDerived flag when true, memberEnd references,
    /// owned ends, and navigable owned-end references.
    /// </summary>
    private void WriteAssociationAttribute(XmlElement xmlEle, Association obj, bool writeTypeFlag = true)
    {
        if (writeTypeFlag && obj.GetType() == typeof(Association))
            WriteXmiTypeAttribute(xmlEle, obj);
        WriteClassifierAttribute(xmlEle, obj);
        if (obj.isDerived)
        {
            XmlAttribute _isDerivedAt = xmlDoc.CreateAttribute(GetPropertyName<Association>(a => a.isDerived));
            _isDerivedAt.Value = obj.isDerived.ToString();
            xmlEle.Attributes.Append(_isDerivedAt);
        }
        // Member ends are written only as idrefs, since the Property objects themselves are
        // serialized where they are owned.
        foreach (Property _memberEnd in obj.memberEnd)
        {
            XmlElement memberEndEle = xmlDoc.CreateElement("memberEnd");
            WriteIdrefAttribute(memberEndEle, GetTempAttributeValue(_memberEnd));
            xmlEle.AppendChild(memberEndEle);
        }
        // An Extension instance skips the ownedEnd children here, while its memberEnd and
        // navigableOwnedEnd idrefs are still written.
        if (obj is not Extension)
            foreach (Property _ownedEnd in obj.ownedEnd)
            {
                XmlElement _ownedEndEle = xmlDoc.CreateElement("ownedEnd");
                ReflexWriteChildAttribute(_ownedEndEle, _ownedEnd);
                xmlEle.AppendChild(_ownedEndEle);
            }
        // Navigable owned ends are written as idrefs, pointing at the ownedEnd children written
        // just above for non-Extension associations.
        foreach (Property _navigableOwnedEnd in obj.navigableOwnedEnd)
        {
            XmlElement navigableOwnedEndEle = xmlDoc.CreateElement("navigableOwnedEnd");
            WriteIdrefAttribute(navigableOwnedEndEle, GetTempAttributeValue(_navigableOwnedEnd));
            xmlEle.AppendChild(navigableOwnedEndEle);
        }
    }
    /// <summary>
    /// Builds an Association from a node. Only classifier-level data is read, because
    /// SetAssociationAttribute just forwards to SetClassifierAttribute.
    /// </summary>
    private Association GetAssociation(XmlNode node)
    {
        Association returnModel = new Association();
        SetAssociationAttribute(returnModel, node);
        return returnModel;
    }
    private void SetAssociationAttribute(Association model, XmlNode node)
    {
        SetClassifierAttribute(model, node);
    }
    /// <summary>
    /// AssociationClass is written through the Class_ writer with the default flag. That writer's
    /// exact-type check fails for an AssociationClass, so the type attribute is not written twice.
    /// Association members such as memberEnd are not written on this path.
    /// </summary>
    private void WriteAssociationClassAttribute(XmlElement xmlEle, AssociationClass obj, bool writeTypeFlag = true)
    {
        if (writeTypeFlag && obj.GetType() == typeof(AssociationClass))
            WriteXmiTypeAttribute(xmlEle, obj);
        WriteClass_Attribute(xmlEle, obj);
    }
    /// <summary>
    /// Builds an AssociationClass from a node. As with Association, only classifier-level data is
    /// read.
    /// </summary>
    private AssociationClass GetAssociationClass(XmlNode node)
    {
        AssociationClass returnModel = new AssociationClass();
        SetAssociationClassAttribute(returnModel, node);
        return returnModel;
    }
    private void SetAssociationClassAttribute(AssociationClass model, XmlNode node)
    {
        SetClassifierAttribute(model, node);
    }
    /// <summary>
    /// Writes a Class_: behaviored-classifier data, isAbstract and isActive when true, then
    /// operations, receptions, attributes, nested classifiers, extension references and connectors,
    /// in that order.
    /// </summary>
    private void WriteClass_Attribute(XmlElement xmlEle, Class_ obj, bool writeTypeFlag = true)
    {
        if (writeTypeFlag && obj.GetType() == typeof(Class_))
            WriteXmiTypeAttribute(xmlEle, obj);
        WriteBehavioredClassifierAttribute(xmlEle, obj);
        if (obj.isAbstract)
        {
            XmlAttribute _isAbstractAt = xmlDoc.CreateAttribute(GetPropertyName<Class_>(a => a.isAbstract));
            _isAbstractAt.Value = obj.isAbstract.ToString();
            xmlEle.Attributes.Append(_isAbstractAt);
        }
        if (obj.isActive)
        {
            XmlAttribute _isActiveAt = xmlDoc.CreateAttribute(GetPropertyName<Class_>(a => a.isActive));
            _isActiveAt.Value = obj.isActive.ToString();
            xmlEle.Attributes.Append(_isActiveAt);
        }
        // Operations, receptions, attributes and nested classifiers are owned, so each is written
        // in full through ReflexWriteChildAttribute.
        foreach (Operation _ownedOperation in obj.ownedOperation)
        {
            XmlElement ownedOperationEle = xmlDoc.CreateElement("ownedOperation");
            ReflexWriteChildAttribute(ownedOperationEle, _ownedOperation);
            xmlEle.AppendChild(ownedOperationEle);
        }
        foreach (Reception _ownedReception in obj.ownedReception)
        {
            XmlElement ownedReceptionEle = xmlDoc.CreateElement("ownedReception");
            ReflexWriteChildAttribute(ownedReceptionEle, _ownedReception);
            xmlEle.AppendChild(ownedReceptionEle);
        }
        foreach (Property _ownedAttribute in obj.ownedAttribute)
        {
            XmlElement ownedAttributeEle = xmlDoc.CreateElement("ownedAttribute");
            ReflexWriteChildAttribute(ownedAttributeEle, _ownedAttribute);
            xmlEle.AppendChild(ownedAttributeEle);
        }
        foreach (Classifier _nestedClassifier in obj.nestedClassifier)
        {
            XmlElement _nestedClassifierEle = xmlDoc.CreateElement("nestedClassifier");
            ReflexWriteChildAttribute(_nestedClassifierEle, _nestedClassifier);
            xmlEle.AppendChild(_nestedClassifierEle);
        }
        // Extensions are written as idref children, not as nested definitions.
        foreach (Extension _extension in obj.extension)
        {
            XmlElement _extensionEle = xmlDoc.CreateElement("extension");
            WriteIdrefAttribute(_extensionEle, GetTempAttributeValue(_extension));
            xmlEle.AppendChild(_extensionEle);
        }
        // Owned connectors are written last, after the extension references.
        foreach (Connector _ownedConnector in obj.ownedConnector)
        {
            XmlElement ownedConnectorEle = xmlDoc.CreateElement("ownedConnector");
            ReflexWriteChildAttribute(ownedConnectorEle, _ownedConnector);
            xmlEle.AppendChild(ownedConnectorEle);
        }
    }
    /// <summary>
    /// Returns a new Class_. The Class_ overload of SetClassAttribute has an empty body, so the
    /// result keeps its constructor defaults and nothing is read from node.
    /// </summary>
    private Class_ GetClass_(XmlNode node)
    {
        Class_ returnModel = new Class_();
        SetClassAttribute(returnModel, node);
        return returnModel;
    }
    /// <summary>
    /// This is one of three SetClassAttribute overloads. The compiler picks the overload by the
    /// static type of model, so Collaboration and CollaborationUse calls resolve to their own
    /// overloads rather than this one.
    /// </summary>
    private void SetClassAttribute(Class_ model, XmlNode node)
    {

    }
    /// <summary>
    /// Writes a Collaboration: structured-classifier data, each collaboration role, and each owned
    /// behavior as a full child.
    /// </summary>
    private void WriteCollaborationAttribute(XmlElement xmlEle, Collaboration obj, bool writeTypeFlag = true)
    {
        if (writeTypeFlag && obj.GetType() == typeof(Collaboration))
            WriteXmiTypeAttribute(xmlEle, obj);
        WriteStructuredClassifierAttribute(xmlEle, obj);
        foreach (ConnectableElement _collaborationRole in obj.collaborationRole)
        {
            // WriteRefAttOrChildNode decides, for each role, between a reference and a nested
            // child named collaborationRole.
            WriteRefAttOrChildNode(_collaborationRole, xmlEle, "collaborationRole");
        }
        foreach (Behavior _ownedBehavior in obj.ownedBehavior)
        {
            XmlElement _ownedBehaviorEle = xmlDoc.CreateElement("ownedBehavior");
            ReflexWriteChildAttribute(_ownedBehaviorEle, _ownedBehavior);
            xmlEle.AppendChild(_ownedBehaviorEle);
        }
    }
    /// <summary>
    /// Returns a new Collaboration. Overload resolution sends the call to the empty Collaboration
    /// overload below, so no data is taken from node.
    /// </summary>
    private Collaboration GetCollaboration(XmlNode node)
    {
        Collaboration returnModel = new Collaboration();
        SetClassAttribute(returnModel, node);
        return returnModel;
    }
    private void SetClassAttribute(Collaboration model, XmlNode node)
    {

    }
    /// <summary>
    /// Writes a CollaborationUse: named-element data, the type as a reference attribute when set,
    /// and each role binding as a full child element.
    /// </summary>
    private void WriteCollaborationUseAttribute(XmlElement xmlEle, CollaborationUse obj, bool writeTypeFlag = true)
    {
        if (writeTypeFlag && obj.GetType() == typeof(CollaborationUse))
            WriteXmiTypeAttribute(xmlEle, obj);
        WriteNamedElementAttribute(xmlEle, obj);
        if (obj.type != null)
        {
            XmlAttribute _typeAt = xmlDoc.CreateAttribute(GetPropertyName<CollaborationUse>(a => a.type));
            _typeAt.Value = GetTempAttributeValue(obj.type);
            xmlEle.Attributes.Append(_typeAt);
        }
        foreach (Dependency _roleBinding in obj.roleBinding)
        {
            XmlElement _roleBindingEle = xmlDoc.CreateElement("roleBinding");
            ReflexWriteChildAttribute(_roleBindingEle, _roleBinding);
            xmlEle.AppendChild(_roleBindingEle);
        }
    }
    /// <summary>
    /// Returns a new CollaborationUse, filled only by the empty CollaborationUse overload of
    /// SetClassAttribute.
    /// </summary>
    private CollaborationUse GetCollaborationUse(XmlNode node)
    {
        CollaborationUse returnModel = new CollaborationUse();
        SetClassAttribute(returnModel, node);
        return returnModel;
    }
    private void SetClassAttribute(CollaborationUse model, XmlNode node)
    {

    }
    /// <summary>
    /// Writes a Component on top of the Class_ data, then the isIndirectlyInstantiated flag when
    /// true, packaged elements, and realizations.
    /// </summary>
    private void WriteComponentAttribute(XmlElement xmlEle, Component obj, bool writeTypeFlag = true)
    {
        if (writeTypeFlag && obj.GetType() == typeof(Component))
            WriteXmiTypeAttribute(xmlEle, obj);
        WriteClass_Attribute(xmlEle, obj, false);
        if (obj.isIndirectlyInstantiated)
        {
            XmlAttribute _isIndirectlyInstantiatedAt = xmlDoc.CreateAttribute(GetPropertyName<Component>(a => a.isIndirectlyInstantiated));
            _isIndirectlyInstantiatedAt.Value = obj.isIndirectlyInstantiated.ToString();
            xmlEle.Attributes.Append(_isIndirectlyInstantiatedAt);
        }
        // Packaged elements and realizations are owned by the component, so each is written in
        // full rather than as an idref.
        foreach (PackageableElement _pageablKElement in obj.packagedElement)
        {
            XmlElement packagedElementEle = xmlDoc.CreateElement("packagedElement");
            ReflexWriteChildAttribute(packagedElementEle, _pageablKElement);
            xmlEle.AppendChild(packagedElementEle);
        }
        foreach (ComponentRealization _realization in obj.realization)
        {
            XmlElement realizationEle = xmlDoc.CreateElement("realization");
            ReflexWriteChildAttribute(realizationEle, _realization);
            xmlEle.AppendChild(realizationEle);
        }
    }
    /// <summary>
    /// Writes a ComponentRealization as Realization data with its type attribute suppressed,
    /// followed by the realizing classifier.
    /// </summary>
    private void WriteComponentRealizationAttribute(XmlElement xmlEle, ComponentRealization obj, bool writeTypeFlag = true)
    {
        if (writeTypeFlag && obj.GetType() == typeof(ComponentRealization))
            WriteXmiTypeAttribute(xmlEle, obj);
        WriteRealizationAttribute(xmlEle, obj, false);
        // The realizingClassifier is written under that name only when set, with
        // WriteRefAttOrChildNode choosing between reference and child form.
        if (obj.realizingClassifier != null)
            WriteRefAttOrChildNode(obj.realizingClassifier, xmlEle, "realizingClassifier");
    }
    /// <summary>
    /// Writes ConnectableElement data on top of the typed-element data. The templateParameter is
    /// written as a reference attribute only when present.
    /// </summary>
    private void WriteConnectableElementAttribute(XmlElement xmlEle, ConnectableElement obj, bool writeTypeFlag = true)
    {
        WriteTypedElementAttribute(xmlEle, obj);
        if (obj.templateParameter != null)
        {
            XmlAttribute _templateParameter = xmlDoc.CreateAttribute(GetPropertyName<ConnectableElement>(a => a.templateParameter));
            _templateParameter.Value = GetTempAttributeValue(obj.templateParameter);
            xmlEle.Attributes.Append(_templateParameter);
        }
    }
    /// <summary>
    /// Writes a ConnectableElementTemplateParameter: the optional type attribute, the
    /// template-parameter data, then the parametered element under the name parameteredElement.
    /// </summary>
    private void WriteConnectableElementTemplateParameterAttribute(XmlElement xmlEle, ConnectableElementTemplateParameter obj, bool writeTypeFlag = true)
    {
        if (writeTypeFlag && obj.GetType() == typeof(ConnectableElementTemplateParameter))
            WriteXmiTypeAttribute(xmlEle, obj);
        WriteTemplateParameterAttribute(xmlEle, obj);
        if (obj.parameteredElement != null)
            WriteRefAttOrChildNode(obj.parameteredElement, xmlEle, "parameteredElement", false);
    }
    #endregion
}
