/*
 * Builds one fUML object from one XMI stream node and links it into the model in several passes.
 * assembleElementClass creates the target by reflection or an import adapter; registerElement
 * gives Type targets a qualified name from enclosing Package assemblers; assembleFeatures assigns
 * attribute and child values and queues reference attributes; associateElement links the target
 * into another assembler's target; assembleReferenceFeatures resolves queued references through
 * the shared id map, the environment or external libraries. Values are written by reflection,
 * trying an add or set method named after the property before a public field. Generalizations
 * collect on the root assembler and are added later in dependency order.
 */
using System.Reflection;
using System.Xml;
using MelveRel.Engine.SchedulingEngine.Interfaces;
using Fuml.Elbenix.Common;
using Fuml.Elbenix.Config;
using Fuml.Elbenix.Environment;
using Fuml.Elbenix.Library;
using Fuml.Elbenix.Library.Libraryclass;
using Fuml.Elbenix.Repository;
using Fuml.Elbenix.Xmi;
using Fuml.Elbenix.Xmi.Stream;
using Fuml.Elbenix.Xmi.Validation;
using Fuml.Semantics.CommonBehavior;
using Fuml.Syntax.Classification;
using Fuml.Syntax.CommonStructure;
using Fuml.Syntax.Packages;
using Fuml.Syntax.SimpleClassifiers;
using Fuml.Syntax.StructuredClassifiers;
using Fuml.UMLPrimitiveTypes;
using Type = System.Type;

namespace Fuml.Elbenix.Assembly
{
    /// <summary>
    /// Assembles and associates individual nodes of an XMI model.
    /// </summary>
    public class ElementAssembler : AssemblerNode, IXmiIdentity, IAssembler
    {
        /// <summary>
        /// In-memory repository for this job, fetched in the constructor. It maps prototypes and
        /// property types to the package name used to build C# type names, and finds classifiers
        /// and elements by qualified name.
        /// </summary>
        private IRepository metadata;
        /// <summary>
        /// The fUML element built for the node, or null until assembleElementClass runs or when the
        /// instance is a Comment. For a PrimitiveType given by href this is the environment's
        /// shared primitive, not the freshly created instance.
        /// </summary>
        private Element target;
        /// <summary>
        /// Holds the instance when it is a Comment rather than an Element. getTargetObject and
        /// getTargetClass fall back to it only while target is null.
        /// </summary>
        private Comment targetComment;
        /// <summary>
        /// Reference attributes queued by assembleFeatures and resolved by
        /// assembleReferenceFeatures. It stays null until addReference first runs, and
        /// assembleReferenceFeatures skips a null list.
        /// </summary>
        private List<IXmiReference> references;
        /// <summary>
        /// Map from xmi id to assembler, passed in by the caller and shared with the other
        /// assemblers of the document. Reference resolution looks here first, so a reference to an
        /// element in the same document finds its target without going to the environment.
        /// </summary>
        private Dictionary<string, ElementAssembler> assemblerMap;
        /// <summary>
        /// Used to decide which properties are reference attributes: those are queued as
        /// references, while the others are converted from their string value at once.
        /// </summary>
        private ModelSupport modelSupport;
        /// <summary>
        /// Assembler of the enclosing XMI node, set from outside through setParentAssembler. The
        /// chain is walked upward to build qualified names and to hand deferred generalizations to
        /// the root assembler.
        /// </summary>
        private ElementAssembler parentAssembler;
        // If a generalization is assembled before specializations of its general element,
        // then the general element is not visible via the environment. This can happen
        // because there are parallel regions within a composite state.
        private List<Generalization> deferredGeneralizations;

        /// <summary>
        /// Taken from the stream node's context in the constructor. It selects the repository,
        /// environment and library used by every lookup in this class, so assemblers of different
        /// jobs do not share model state.
        /// </summary>
        private JobContext _jobContext { get; set; }

        /// <summary>
        /// When false, references to elements outside the XMI data are not resolved.
        /// </summary>
        private bool assembleExternalReferences = true;

        /// <summary>
        /// XMI stream reader node
        /// </summary>
        private IXmiNode source;
        /// <summary>
        /// Parent XMI node. Its xmi id becomes the value of a required reference property that the
        /// configuration maps to the parent.
        /// </summary>
        private IXmiNode parent;
        /// <summary>
        /// The id, href and name attributes are read once in the constructor and are null when the
        /// node lacks them.
        /// </summary>
        private XmlAttribute xmiId;
        private XmlAttribute xmiHref;
        private XmlAttribute xmiName;
        /// <summary>
        /// Namespace URI of the node. The constructor throws when it is null, so later code can
        /// rely on it being set.
        /// </summary>
        private string xmiNamespace;
        /// <summary>
        /// Metamodel class describing the node. Its delegate name picks the C# type to instantiate,
        /// and its properties decide how each attribute and child is assigned.
        /// </summary>
        private IClass_ prototype;

        /// <summary>
        /// Leaves every field null, including source and prototype, so most methods of an instance
        /// built this way would fail.
        /// </summary>
        private ElementAssembler()
        {
            // do nothing
        }

        /// <summary>
        /// The source is cast both to IXmiElement for the base and to StreamNode, so any other node
        /// type fails here with an InvalidCastException before any field beyond the first few is
        /// set.
        /// </summary>
        public ElementAssembler(IXmiNode source, IXmiNode parent, IClass_ prototype,
            Dictionary<string, ElementAssembler> assemblerMap)
            : base((IXmiElement)source)
        {
            this.source = source;
            this.parent = parent;
            this.prototype = prototype;
            this.assemblerMap = assemblerMap;
            // The job context must be read before the repository lookup just below, because the
            // repository is chosen by it.
            _jobContext = ((StreamNode)source).context.jobContext;

            modelSupport = new ModelSupport();
            StreamNode node = (StreamNode)this.source;
            metadata = Repository.Model.InMemoryRepositoryManage.GetInMemoryRepository(_jobContext);
            var id = "id";
            xmiId = node.getAttribute(id);
            var href = "href";
            xmiHref = node.getAttribute(href);
            var name = "name";
            xmiName = node.getAttribute(name);
            xmiNamespace = node.getNamespaceURI();
            // A node without a namespace cannot be assembled, so construction fails instead of
            // producing an assembler whose target could not get an XMI namespace.
            if (xmiNamespace == null)
                throw new AssemblyException("could not find namespace for node '" + node.getLocalName() + "'");
        }

        public ElementAssembler getParentAssembler()
        {
            return parentAssembler;
        }

        public void setParentAssembler(ElementAssembler parentAssembler)
        {
            this.parentAssembler = parentAssembler;
        }

        public List<Generalization> getDeferredGeneralizations()
        {
            return deferredGeneralizations;
        }

        /// <summary>
        /// Recurses up the parent chain, so only the root assembler ever stores entries. For
        /// example, with root R, child C and grandchild G, a call on G forwards to C, then to R,
        /// and R creates its list on first use and adds the generalization there.
        /// </summary>
        public void addDeferredGeneralization(Generalization generalization)
        {
            ElementAssembler parentAssembler = getParentAssembler();
            if (parentAssembler == null)
            {
                if (deferredGeneralizations == null)
                {
                    deferredGeneralizations = new List<Generalization>();
                }
                deferredGeneralizations.Add(generalization);
            }
            else
            {
                parentAssembler.addDeferredGeneralization(generalization);
            }
        }

        /// <summary>
        /// The C# type name is the repository's package name for the prototype plus the prototype's
        /// name. For prototype Class in package P this gives "P.Class_", because the type is named
        /// Class_. A configured import adapter of type assembly builds the instance instead of
        /// reflection.
        /// </summary>
        public void assembleElementClass()
        {
            try
            {
                string packageName = metadata.GetJavaPackageNameForClass(prototype);

                string concreteClassName = prototype.getDelegate().getName();
                // The fUML class type is named Class_, so the plain UML name is given the same
                // underscore suffix before it is used as a type name.
                if ("Class".Equals(concreteClassName)) concreteClassName += "_";
                string targetName = packageName + "." + concreteClassName;

                // TimeEvent and TimeExpression are pinned to the CommonBehavior namespace whatever
                // package the repository reports for them.
                if ("TimeEvent".Equals(concreteClassName))
                {
                    targetName = "Fuml.Syntax.CommonBehavior.TimeEvent";
                }

                if ("TimeExpression".Equals(concreteClassName))
                {
                    targetName = "Fuml.Syntax.CommonBehavior.TimeExpression";
                }

                FumlObject si = null;

                // check for import adapter
                ImportAdapter importAdapter =
                    FumlConfiguration.getInstance().findImportAdapter(concreteClassName);
                // An adapter is used only when its type is assembly; any other adapter type falls
                // through to plain reflective instantiation by type name.
                if (importAdapter != null
                    && importAdapter.type == ImportAdapterType.assembly)
                {
                    IAssemblyAdapter adapter = (IAssemblyAdapter)
                        ReflectionUtils.instanceForName(importAdapter.adapterClassName);
                    si = adapter.assembleElement((StreamNode)source);
                }
                else
                {
                    si = (FumlObject)ReflectionUtils.instanceForName(targetName);
                }

                // When no instance is created the method returns quietly, leaving target and
                // targetComment null; later steps then find no target and skip or log.
                if (si == null)
                {
                    return;
                }

                // A missing xmi:id is replaced with a new GUID, so each assembled object carries
                // some id that environment lookups can use.
                if (xmiId != null) si.setXmiId(xmiId.Value);
                else si.setXmiId(Guid.NewGuid().ToString()); // Just in case there is no id on one of the elements.
                if (xmiHref != null) si.setHref(xmiHref.Value);
                // An element with neither id nor href cannot be referenced by other nodes, so it
                // is reported on the console but still assembled.
                if (xmiId == null && xmiHref == null)
                    System.Console.WriteLine("Warn: found (" + si.GetType().Name + ") element with no xmi:id or href");
                si.setXmiNamespace(xmiNamespace);

                if (si is Element seo)
                {
                    // A PrimitiveType given by href is mapped by the text after the last '#' to
                    // the environment's built-in type. For example "...#Integer" yields "Integer"
                    // and getInteger(); "Bool" and "Boolean" both map to getBoolean. Without a
                    // '#', LastIndexOf returns -1 and the whole href is compared.
                    if (seo is PrimitiveType && seo.getHref() != null)
                    {
                        int index = seo.getHref().LastIndexOf("#");
                        string typeName = seo.getHref().Substring(index + 1);
                        if (typeName.Equals("Integer")) target = EnvironmentManager.GetEnvironment(_jobContext).getInteger();
                        else if (typeName.Equals("String")) target = EnvironmentManager.GetEnvironment(_jobContext).getString();
                        else if (typeName.Equals("Bool") || typeName.Equals("Boolean"))
                            target = EnvironmentManager.GetEnvironment(_jobContext).getBoolean();
                        else if (typeName.Equals("Real")) target = EnvironmentManager.GetEnvironment(_jobContext).getReal();
                        else if (typeName.Equals("UnlimitedNatural"))
                            target = EnvironmentManager.GetEnvironment(_jobContext).getUnlimitedNatural();
                        else throw new AssemblyException("unknown type, " + seo.getHref());

                        // The environment may not hold the requested primitive, which would leave
                        // target null here.
                        if (target == null) throw new AssemblyException( "could not determine target object for prototype, " + prototype.getXmiNamespace() + "#" + prototype.getName());
                    }
                    else
                    {
                        target = seo;

                        if (target == null) throw new AssemblyException("could not determine target object for prototype, " + prototype.getXmiNamespace() + "#" + prototype.getName());
                    }
                }
                else if (si is Comment commentIns)
                {
                    // A Comment is kept separately because it is not an Element; getTargetObject
                    // and getTargetClass still reach it.
                    targetComment = commentIns;

                    if (targetComment == null) throw new AssemblyException("could not determine target object for prototype, " + prototype.getXmiNamespace() + "#" + prototype.getName());
                }
                else throw new AssemblyException("unknown instance, " + si.GetType().Name);
            }
            catch (Exception ex)
            {
                // The failure is printed and rethrown as a plain Exception carrying only the
                // message, so callers cannot catch AssemblyException or ValidationException by
                // type from this method.
                Console.WriteLine(ex.Message);
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Only Type targets get a qualified name; Comment targets and nodes with no target are
        /// left untouched by this method.
        /// </summary>
        public void registerElement()
        {
            try
            {
                if (target is not Syntax.CommonStructure.Type) return; // Also excludes null.

                Syntax.CommonStructure.Type element = (Syntax.CommonStructure.Type)target;

                // Set qualified name.
                ElementAssembler currentParentAssembler = this;
                string namePrefix = "";
                Package package = null;
                // The owning package is taken only from the direct parent; a Type nested under a
                // non-Package parent gets no package_ even if a package lies further up.
                if (currentParentAssembler.getParentAssembler() != null && currentParentAssembler.getParentAssembler().getTarget() is Package)
                {
                    package = (Package)currentParentAssembler.getParentAssembler().getTarget();
                }
                int depth = 0;
                // Walks up while ancestors hold Packages, putting each outer package name in
                // front. For Type T in package B inside package A: depth 0 gives prefix "B", depth
                // 1 gives "A.B", and the result is "A.B.T".
                while ((currentParentAssembler = currentParentAssembler.getParentAssembler())
                       != null)
                {
                    if (currentParentAssembler.getTarget() is Package)
                    {
                        Package parentPackage = (Package)currentParentAssembler.getTarget();
                        string packageName = parentPackage.name;
                        if (depth > 0) namePrefix = packageName + "." + namePrefix;
                        else namePrefix = packageName;
                    }
                    else
                    {
                        // The walk stops at the first ancestor whose target is not a Package, so
                        // packages above that ancestor are not part of the qualified name.
                        break;
                    }
                    depth++;
                }

                string qualifiedName = null;
                // With no enclosing package the qualified name is just the element name.
                if (namePrefix != null && namePrefix.Trim().Length > 0)
                    qualifiedName = namePrefix + "." + element.name;
                else qualifiedName = element.name;

                element.qualifiedName = qualifiedName;
                if (package != null) element.package_ = package;

                // Overwrite elements from generic repository with bridge implementations.
                if (element is Class_ _class1)
                {
                    Class_ _class = (Class_)element;
                    // See if an execution corresponding to this element's qualified
                    // name is registered in the configuration.
                    string executionClassName =
                        FumlConfiguration.getInstance().findExecutionClassName(
                            qualifiedName);
                    if (executionClassName != null)
                    {
                        // Try to instantiate the execution class, and
                        // replace the assembled element with the prototype
                        // if it is successful.
                        IClass_ prototypeClass = metadata.GetClassifierByQualifiedName(
                            executionClassName);

                        var implementation =
                            ReflectionUtils.instanceForName(executionClassName);
                        if (implementation is ImplementationObject)
                        {
                            // replace
                            ImplementationObject object_ =
                                (ImplementationObject)implementation;
                            object_.types.Add(_class);
                            EnvironmentManager.GetEnvironment(_jobContext).locus.add(object_);
                        }
                        else if (implementation is OpaqueBehaviorExecution)
                        {
                            // add prototype
                            OpaqueBehaviorExecution activity =
                                (OpaqueBehaviorExecution)implementation;
                            activity.types.Add(_class);
                            EnvironmentManager.GetEnvironment(_jobContext).locus.factory
                                .addPrimitiveBehaviorPrototype(activity);
                        }
                        else
                            System.Console.WriteLine(
                                "unknown instance, "
                                + implementation.GetType().Name);
                    }
                }
            }
            catch (Exception ex)
            {
                // Unlike the other public methods this catch does not print the message before
                // rethrowing it as a plain Exception.
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Links this node's target into the target of other, the owning node. The property is
        /// found on other's prototype by this node's local name, so for a child named
        /// "ownedAttribute" a collection property calls addOwnedAttribute and a singular one calls
        /// setOwnedAttribute. A public field of that name is the fallback.
        /// </summary>
        public void associateElement(ElementAssembler other)
        {
            try
            {
                IProperty property =
                       other.getPrototype().findProperty(getSource().getLocalName());
                // A child whose name matches no property of the owner is not linked at all.
                if (property == null) return;

                if ("generalization".Equals(source.getLocalName()))
                {
                    // Generalizations are not linked here; they go to the root assembler and are
                    // added by associateDeferredGeneralizations once all of them are known.
                    addDeferredGeneralization((Generalization)getTargetObject());
                    return;
                }

                // In debug mode a missing method surfaces as an exception that sends control to
                // the field fallback. The other branch checks for nulls instead. Both only print a
                // message when nothing fits.
                if (Environment.Environment.DebugModel)
                {
                    if (!property.isSingular())
                    {
                        try
                        {
                            string addName = "add" + getSource().getLocalName().Substring(0, 1).ToUpper()
                                                   + getSource().getLocalName().Substring(1);
                            var addMethod = ReflectionUtils.getMethod(other.getTargetClass(),
                                addName, getTargetClass());
                            object[] argObjs = new object[] { getTargetObject() };
                            addMethod.Invoke(other.getTarget(), argObjs);
                        }
                        catch (Exception e)
                        {
                            try
                            {
                                var field =
                                    other.getTargetClass().GetField(getSource().getLocalName());
                                object collection =
                                    field.GetValue(other.getTargetObject());
                                var addMethod = ReflectionUtils.getMethod(collection.GetType(),
                                    "add", getTargetClass());
                                object[] argObjs = new object[]
                                    { getTargetObject() };
                                addMethod.Invoke(collection, argObjs);
                            }
                            catch (Exception e2)
                            {
                                Console.WriteLine("no 'add' or 'List.add' method found for property, " +
                                                  other.getPrototype().getName() + "." +
                                                  getSource().getLocalName());
                            }
                        }
                    }
                    else
                    {
                        try
                        {
                            string setName = "set" + getSource().getLocalName().Substring(0, 1).ToUpper()
                                                       + getSource().getLocalName().Substring(1);
                            var setMethod = ReflectionUtils.getMethod(other.getTargetClass(),
                                setName, getTargetClass());

                            object[] argObjs = new object[] { getTargetObject() };
                            setMethod.Invoke(other.getTarget(), argObjs);
                        }
                        catch (Exception e)
                        {
                            try
                            {
                                var field =
                                    other.getTargetClass().GetField(getSource().getLocalName());
                                field.SetValue(other.getTargetObject(), getTargetObject());
                            }
                            catch (Exception e2)
                            {
                                Console.WriteLine("no 'set' method or public field found for property, " +
                                                  other.getPrototype().getName() + "." +
                                                  getSource().getLocalName());
                            }
                        }
                    }
                }
                else
                {
                    // Here a missing add method, a missing field or a missing add method on the
                    // collection simply leaves the link unmade, with no message; only an exception
                    // reaches the console message below.
                    if (!property.isSingular())
                    {
                        try
                        {
                            string addName = "add" + getSource().getLocalName().Substring(0, 1).ToUpper()
                                                   + getSource().getLocalName().Substring(1);
                            var addMethod =
                                ReflectionUtils.getMethod(other.getTargetClass(), addName,
                                    getTargetClass());
                            object[] argObjs = new object[]
                                { getTargetObject() };
                            if (addMethod != null)
                            {
                                addMethod.Invoke(other.getTarget(), argObjs);
                            }
                            else
                            {
                                var field =
                                    other.getTargetClass()?.GetField(getSource().getLocalName());
                                if (field != null)
                                {
                                    object collection = field.GetValue(
                                        other.getTargetObject());
                                    // A field holding null makes collection.GetType throw, which
                                    // lands in the catch below and prints the message.
                                    addMethod = ReflectionUtils.getMethod(collection.GetType(), "add",
                                        getTargetClass());
                                    if (addMethod != null)
                                    {
                                        addMethod.Invoke(collection, argObjs);
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("no 'add' or 'List.add' method found for property, " +
                                              other.getPrototype().getName() + "." +
                                              getSource().getLocalName());
                        }
                    }
                    else
                    {
                        try
                        {
                            string setName = "set" + getSource().getLocalName().Substring(0, 1).ToUpper() +
                                             getSource().getLocalName().Substring(1);
                            var setMethod = ReflectionUtils.getMethod(other.getTargetClass(), setName,
                                getTargetClass());

                            object[] argObjs = new object[]
                                { getTargetObject() };
                            if (setMethod != null)
                            {
                                setMethod.Invoke(other.getTarget(), argObjs);
                            }
                            else
                            {
                                var field =
                                    other.getTargetClass()?.GetField(getSource().getLocalName());
                                if (field != null)
                                {
                                    field.SetValue(other.getTargetObject(), getTargetObject());
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("no 'set' method or public field found for property, " +
                                              other.getPrototype().getName() + "." +
                                              getSource().getLocalName());
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Reached for failures outside the inner tries, such as a failed prototype lookup
                // or a generalization child whose target is not a Generalization; the message is
                // printed and rethrown as a plain Exception.
                Console.WriteLine(e.Message);
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Adds each deferred generalization only when no pending generalization has its general as
        /// the specific, so a general element receives its own generalizations first. For [B→A,
        /// A→Root]: B→A is blocked by A→Root, A→Root is added, the list shrinks to [B→A], and the
        /// next outer pass adds it.
        /// </summary>
        public void associateDeferredGeneralizations()
        {
            List<Generalization> deferred = getDeferredGeneralizations();
            if (deferred != null)
            {
                while (deferred.Count != 0)
                {
                    int i = 0;
                    int count = deferred.Count;
                    // The index advances by the number of blockers found, not by one, while a
                    // ready entry is removed and the next one slides into the same index.
                    while (i < deferred.Count)
                    {
                        Generalization generalization = deferred[i];
                        int start = i;
                        foreach (Generalization other in deferred)
                        {
                            if (other.specific == generalization.general)
                            {
                                i++;
                            }
                        }
                        if (i == start)
                        {
                            generalization.specific.addGeneralization(generalization);
                            deferred.Remove(generalization);
                        }
                    }
                    // Generalizations in a cycle never become ready, so the first is added anyway.
                    if (deferred.Count == count)
                    {
                        // Removing the first entry breaks the cycle so that the next outer pass
                        // can make progress and the loop ends.
                        deferred[0].specific.addGeneralization(deferred[0]);
                        deferred.RemoveAt(0);
                    }
                }
            }
        }

        /// <summary>
        /// Runs two passes over the node. The first handles each plain attribute: unknown names
        /// need a validation exemption or raise UNDEFINED_PROPERTY, reference attributes are queued
        /// and the rest are converted and assigned. The second covers named properties lacking a
        /// non-blank attribute, using a child element, then the property default, then a parent
        /// reference mapping.
        /// </summary>
        public void assembleFeatures()
        {
            try
            {
                // The namespace domain is looked up only when a property needs an exemption check
                // and reused while it has a value.
                NamespaceDomain? domain = null;
                StreamNode source = (StreamNode)this.source;
                if (source.hasAttributes())
                {
                    foreach (XmlAttribute attr in source.getAttributes()!)
                    {
                        string propertyName = attr.Name;
                        string prefix = attr.Prefix;
                        // Namespaced attributes such as xmi:id are skipped; the constructor
                        // already read the XMI identity.
                        if (!string.IsNullOrEmpty(prefix)
                            && prefix.Length > 0)
                        {
                            // skip namespaced attributes
                            continue;
                        }
                        // The href was read in the constructor and stored on the instance, so it
                        // is not treated as a model property.
                        if ("href".Equals(propertyName))
                        {
                            // skip href
                            continue;
                        }
                        IProperty property =
                            prototype.findProperty(propertyName);

                        if (property == null)
                        {
                            if (!domain.HasValue) domain =
                                FumlConfiguration.getInstance().findNamespaceDomain(source.getNamespaceURI());

                            // ignore certain standard attributes, depending
                            // on namespace and the classifier
                            ValidationExemption validationExemption =
                                FumlConfiguration.getInstance().findValidationExemptionByProperty(
                                    ValidationExemptionType.undefinedProperty,
                                    prototype as Repository.Model.Classifier, propertyName,
                                    source.getNamespaceURI(), domain);

                            if (validationExemption == null)
                            {
                                // else raise validation error for an undefined attribute
                                throw new ValidationException(
                                    new ValidationError(source, propertyName,
                                        ErrorCode.fromValue("UNDEFINED_PROPERTY"),
                                        ErrorSeverity.fromValue("FATAL")));
                            }
                        }
                        else
                        {
                            (property as Repository.Model.Property).JobContext = _jobContext;
                            IClassifier type = property.getType();
                            if (modelSupport.isReferenceAttribute(property))
                            {
                                // Reference attributes are only queued here because their targets
                                // may not be assembled yet; assembleReferenceFeatures resolves
                                // them later.
                                XmiReferenceAttribute ref_ = new XmiReferenceAttribute(
                                    this.source, attr, getPrototype());
                                addReference(ref_);
                            }
                            else
                            {
                                string stringValue = attr.Value;
                                // An empty attribute takes the property default when one exists;
                                // otherwise the empty string goes on, which the int and double
                                // conversions turn into 0.
                                if (stringValue == null || stringValue.Length == 0)
                                {
                                    string propertyDefault = property.findPropertyDefault();
                                    if (propertyDefault != null)
                                    {
                                        stringValue = propertyDefault;
                                    }
                                }
                                assembleNonReferenceFeature(property, stringValue, type);
                            }
                        }
                    }
                }

                // Second pass: the properties that the first pass could not fill from a non-blank
                // attribute.
                List<IProperty> namedProperties = prototype.getNamedProperties();
                foreach (Repository.Model.Property property in namedProperties)
                {
                    property.JobContext = _jobContext;
                    string propertyName = property.getName();
                    string stringValue = source.getAttributeValue(propertyName);
                    if (stringValue != null && stringValue.Trim().Length > 0)
                    {
                        // If there's a string value for the property, then
                        // it was found as an attributes. Don't do anything
                        // here.
                    }
                    else
                    {
                        // A child element named after the property supplies the value through its
                        // text data; reference-typed children are not handled in this pass.
                        IXmiNode child = source.findChildByName(property.getName());
                        if (child != null)
                        {
                            if (!modelSupport.isReferenceAttribute(property))
                            {
                                assembleNonReferenceFeature(property, child.getData(),
                                    property.getType());
                            }
                        }
                        else
                        {
                            string propertyDefault = property.findPropertyDefault();
                            if (propertyDefault != null)
                            {
                                IClassifier type = property.getType();
                                assembleNonReferenceFeature(property, propertyDefault, type);
                            }
                            else
                            {
                                // Optional properties with no value and no default are simply left
                                // unset.
                                if (!property.isRequired())
                                {
                                    continue;
                                }
                                if (modelSupport.isReferenceAttribute(property) &&
                                    FumlConfiguration.getInstance().hasReferenceMapping(
                                        prototype as Repository.Model.Classifier, property))
                                {
                                    // the property might have a reference mapping, i.e., mapped to an
                                    // attribute of the XML parent (id/idref)
                                    var referenceMappingType =
                                        FumlConfiguration.getInstance().
                                        getReferenceMappingType(
                                            prototype as Repository.Model.Classifier, property);
                                    // With a parent mapping the parent node's xmi id becomes the
                                    // reference value. For a parent with id "p1" an
                                    // XmiMappedReference with ids ["p1"] is queued and later
                                    // resolved like any other reference.
                                    if (referenceMappingType == ReferenceMappingType.parent)
                                    {
                                        if (parent != null &&
                                            !string.IsNullOrEmpty(parent.getXmiId() ) &&
                                            parent.getXmiId().Length > 0)
                                        {
                                            XmiMappedReference ref_ =
                                                new XmiMappedReference(this.source,
                                                    property.getName(),
                                                    new string[] { parent.getXmiId() },
                                                    prototype);
                                            addReference(ref_);
                                            continue; // neither throw exceptions, nor log
                                        }
                                    }
                                }
                                // required property missing from model.
                                if (!property.isDerived())
                                {
                                    // check to see if this validation exemption exists
                                    if (!domain.HasValue) domain =
                                        FumlConfiguration.getInstance().findNamespaceDomain(source.getNamespaceURI());

                                    ValidationExemption validationExemption =
                                        FumlConfiguration.getInstance().findValidationExemptionByProperty(
                                            ValidationExemptionType.requiredProperty,
                                            prototype as Repository.Model.Classifier,
                                            propertyName, source.getNamespaceURI(),
                                            domain);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                throw new Exception(ex.Message);
            }
        }

        public void assembleReferenceFeatures()
        {
            try
            {
                // Any failure while resolving references is passed to the caller, and the
                // remaining ones on this node are not resolved.
                if (references != null)
                {
                    foreach (IXmiReference ref_ in references)
                    {
                        assembleReferenceFeature(ref_);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                // A bare throw keeps the original exception type and stack trace, unlike the other
                // public methods here that wrap the message in a plain Exception.
                throw;
            }

        }

        // PRIVATE

        private void assembleNonReferenceFeature(IProperty property, string stringValue, IClassifier type)
        {
            // Dispatches on the property type: an Enumeration value is parsed into the matching C#
            // enum, a DataType value into a primitive, and the UnlimitedNatural class by hand,
            // where "*" becomes -1 and "5" becomes 5. Any other type aborts with an
            // AssemblyException.
            if (type.getDelegate() is Enumeration)
            {
                Object value = toEnumerationValue(stringValue, type);
                // An unknown literal is only reported; the property keeps whatever value the
                // instance already had.
                if (value == null) Console.WriteLine("no fUML enumeration for " + type.getName());
                else assembleEnumerationFeature(property, value, type);
            }
            else if (type.getDelegate() is DataType)
            {
                Type javaType = toPrimitiveJavaClass((DataType)type.getDelegate());
                object javaValue = toPrimitiveJavaValue(stringValue, (DataType)type.getDelegate(),
					javaType);
                if (property.isSingular())
                    assembleSingularPrimitiveFeature(property, javaValue, javaType);
                else assembleCollectionPrimitiveFeature(property, javaValue, javaType);
            }
            else if (type.getDelegate() is Class_)
            {
                if (typeof(UnlimitedNatural).Name.Equals(type.getName()))
                {
                    UnlimitedNatural value = new UnlimitedNatural();
                    if ("*".Equals(stringValue)) value.naturalValue = -1;
                    else
                        try
                        {
                            value.naturalValue = Int32.Parse(stringValue);
                        }
                        catch (Exception exception)
                        {
                            Console.WriteLine("could not parse String value '" + stringValue
                                                                                + "'", exception);
                            // A non-numeric UnlimitedNatural value other than "*" aborts with an
                            // AssemblyException that wraps the parse failure.
                            throw new AssemblyException("", exception);
                        }
                    if (property.isSingular())
                        assembleSingularPrimitiveFeature(property, value, typeof(UnlimitedNatural));
                    else
                        assembleCollectionPrimitiveFeature(property, value, typeof(UnlimitedNatural));
                }
                else throw new AssemblyException("unexpected Class_, " + type.getName());
            }
            else throw new AssemblyException("unexpected instance, " + type.GetType().Name);
        }

        private void assembleReferenceFeature(IXmiReference reference)
        {
            // Resolves one queued reference. Enumeration and DataType properties are skipped
            // because they are not references. The property type is turned into a C# type name the
            // same way as in assembleElementClass. Targets come from external libraries, the
            // shared assembler map or the environment, in that order of preference.
            StreamNode source = (StreamNode)this.source;
            IProperty property = prototype.getProperty(reference.getLocalName());
            IClassifier type = property.getType();
            if (type.getDelegate() is Enumeration || type.getDelegate() is DataType)
                return;

            // Check if the reference is to a not-yet-assembled element.
            string fumlName = type.getName();
            if ("Class".Equals(fumlName)) fumlName += "_";
            string packageq = metadata.GetJavaPackageNameForClass(type);
            string qualifiedName = packageq + "." + fumlName;
            // Type.GetType with a name that is not assembly-qualified searches only the calling
            // assembly and the core library, and returns null when nothing matches;
            // IsAssignableFrom(null) is false, so such references fall into the skip branch.
            Type class_ = Type.GetType(qualifiedName);

            if (!typeof(Element).IsAssignableFrom(class_))
            {
                // The desired class isn't found, e.g., due to an unimplemented diagram type or unsupported data type.
                // Skip the reference.
            }
            else if (property.isSingular())
            {
                // A count other than one is only reported; the first id is used anyway, and an
                // empty id list throws on the index.
                if (!(reference.getReferenceCount() == 1))
                    Console.WriteLine("expected single reference, not " + reference.getReferenceCount());

                String id = reference.getXmiIds()[0];
                if (reference is XmiExternalReferenceElement)
                {
                    if (assembleExternalReferences)
                    {
                        Element externalReference = resolveExternalReference(source, reference, id);
                        if (externalReference != null)
                            assembleSingularReferenceFeature(externalReference, property, type);
                    }
                }
                else
                {
                    FumlObject reference2 = null;
                    ElementAssembler assembler = null;
                    assemblerMap.TryGetValue(id, out assembler);
                    // The singular path reads getTarget, so an assembler whose instance is a
                    // Comment yields null here and the environment is asked instead.
                    if (assembler != null) reference2 = assembler.getTarget();
                    else
                        reference2 = EnvironmentManager.GetEnvironment(_jobContext).findElementById(id);
                    if (reference2 != null)
                        assembleSingularReferenceFeature(reference2, property, type);
                    else
                    {
                        // Save for assembly in a second pass across all reference attributes.
                        FinalElementAssembler.AllFinalElementAssemblers.Add(
                            new FinalElementAssembler(this, id, property));

                        if (Environment.Environment.DebugModel)
                        {
                            throw new ValidationException(new ValidationError(reference, id,
                                ErrorCode.fromValue("INVALID_REFERENCE"),
                                ErrorSeverity.fromValue("FATAL")));
                        }
                    }
                }
            }
            else
            {
                // Each id is resolved and added separately. Unlike the singular path,
                // getTargetObject is used, so Comment targets are found, and an unresolved id is
                // not queued for a second pass: outside debug mode it is dropped without a
                // message.
                foreach (String id in reference.getXmiIds())
                {
                    if (reference is XmiExternalReferenceElement)
                    {
                        if (assembleExternalReferences)
                        {
                            Element externalReference =
                                resolveExternalReference((StreamNode)source, reference, id);
                            if (externalReference != null)
                                assembleCollectionReferenceFeature(externalReference, property, type);
                        }
                    }
                    else
                    {
                        FumlObject reference2 = null;
                        ElementAssembler assembler = null;
                        assemblerMap.TryGetValue(id, out assembler);
                        if (assembler != null) reference2 = assembler.getTargetObject();
                        else
                            reference2 = EnvironmentManager.GetEnvironment(_jobContext).findElementById(id);
                        if (reference2 != null)
                            assembleCollectionReferenceFeature(reference2, property, type);
                        else
                        {
                            if (Environment.Environment.DebugModel)
                            {
                                throw new ValidationException(new ValidationError(reference, id,
                                    ErrorCode.fromValue("INVALID_REFERENCE"),
                                    ErrorSeverity.fromValue("FATAL")));
                            }
                        }
                    }
                }
            }
        }

        // Second pass for completing assembling of reference attributes.
        internal void DoAssembleReferenceFeature(string id, IProperty property)
        {
            // The second pass looks only in the environment, not in the assembler map, and assigns
            // the result as a singular reference. An id that is still unknown leaves the property
            // unset without a message.
            FumlObject reference = EnvironmentManager.GetEnvironment(_jobContext).findElementById(id);
            if (reference != null)
            {
                assembleSingularReferenceFeature(reference, property, property.getType());
            }
        }

        private Element resolveExternalReference(StreamNode eventNode, IXmiReference reference, string id)
        {
            // A null id yields null, which the callers treat as nothing to assign.
            if (id == null)
            {
                return null;
            }

            string qualifiedName = id;
            // The PATHMAP prefix is matched without regard to case. The part before the last '#'
            // is replaced by the configured target, keeping the '#': for "PATHMAP:lib#Foo" the key
            // is "PATHMAP:lib" and the name becomes the mapping target followed by "#Foo". An
            // unmapped prefix aborts with INVALID_EXTERNAL_REFERENCE.
            if (qualifiedName.ToUpper().StartsWith("PATHMAP:"))
            {
                int index = id.LastIndexOf("#");
                string namespace_ = id.Substring(0, index);
                NamespaceMapping mapping = FumlConfiguration.getInstance().findPathmap(namespace_);
                if (mapping == null)
                    throw new ValidationException(new ValidationError(reference as IXmiNode, qualifiedName,
                        ErrorCode.fromValue("INVALID_EXTERNAL_REFERENCE"),
                        ErrorSeverity.fromValue("FATAL")));

                qualifiedName = mapping.target + id.Substring(index);
            }
            // The library is asked first; the job's repository is searched by qualified name only
            // when the library has no match.
            Element referenceObject =
                Library.Library.getInstance().lookup(qualifiedName, _jobContext);

            if (referenceObject == null)
            {
                IElement iElement = Repository.Model.InMemoryRepositoryManage.GetInMemoryRepository(_jobContext).
                    FindElementByQualifiedName(qualifiedName);
                if (iElement != null)
                    referenceObject = (Element)iElement.getDelegate();
            }

            if (referenceObject == null)
            {
                // An unresolved reference is tolerated when an exemption matches either the raw id
                // or the mapped name; otherwise it aborts. When exempt, null is returned and the
                // caller assigns nothing.
                ValidationExemption validationExemption =
                    FumlConfiguration.getInstance().findValidationExemptionByReference(
                        ValidationExemptionType.externalReference,
                        reference.getClassifier() as Repository.Model.Classifier, id,
                        eventNode.getNamespaceURI(), NamespaceDomain.xmi);
                if (validationExemption == null)
                    validationExemption =
                        FumlConfiguration.getInstance().findValidationExemptionByReference(
                            ValidationExemptionType.externalReference,
                            reference.getClassifier() as Repository.Model.Classifier,
                            qualifiedName, eventNode.getNamespaceURI(), NamespaceDomain.xmi);
                if (validationExemption == null)
                {
                    throw new ValidationException(new ValidationError(
                        reference as IXmiNode, qualifiedName, ErrorCode.fromValue("INVALID_EXTERNAL_REFERENCE"),
                        ErrorSeverity.fromValue("FATAL")));
                }
            }
            return referenceObject;
        }

        /// <summary>
        /// Sets an enum value through a setter named "set" plus the capitalized property name that
        /// takes the value's exact runtime type, then a public field of the property name. The
        /// setter is looked up on getTarget, so a Comment target reaches only the field, found
        /// through getTargetClass.
        /// </summary>
        private void assembleEnumerationFeature(IProperty property, Object value, IClassifier type)
        {
            if (Environment.Environment.DebugModel)
            {
                try
                {
                    Type[] argTypes = new Type[] { value.GetType() };
                    string setName = "set" + property.getName().Substring(0, 1).ToUpper()
                                           + property.getName().Substring(1);
                    var setMethod = getTarget().GetType().GetMethod(setName, argTypes);
                    object[] argObjs = new object[] { value };
                    setMethod.Invoke(getTarget(), argObjs);
                }
                catch (Exception e)
                {
                    try
                    {
                        var field = getTargetClass().GetField(property.getName());
                        if (field != null)
                        {
                            field.SetValue(getTargetObject(), value);
                        }
                    }
                    catch (Exception e2)
                    {
                        string message = ("no fUML (" + getTargetObject().GetType().Name
                                                      + ") setter method or public field found for enumeration feature <" + type.getName() + "> " + this.getPrototype().getName() + "."
                                                      + property.getName());
                    }
                }
            }
            else
            {
                try
                {
                    Type[] argTypes = new Type[] { value.GetType() };
                    string setName = "set" + property.getName().Substring(0, 1).ToUpper()
                                           + property.getName().Substring(1);
                    var setMethod = getTarget()?.GetType().GetMethod(setName, argTypes);
                    object[] argObjs = new object[] { value };
                    if (setMethod != null)
                    {
                        setMethod.Invoke(getTarget(), argObjs);
                    }
                    else
                    {
                        var field = getTargetClass()?.GetField(property.getName());
                        if (field != null)
                        {
                            field.SetValue(getTargetObject(), value);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Outside debug mode a failure is printed and swallowed, so an unassignable
                    // enumeration value never stops assembly.
                    string message = "no fUML (" + getTargetObject().GetType().Name
                                                 + ") setter method or public field found for enumeration feature <" + type.getName() + "> " + this.getPrototype().getName() + "."
                                                 + property.getName();
                    Console.WriteLine(message);
                }
            }
        }

        /// <summary>
        /// Sets a primitive value through a setter taking exactly the converted CLR type. For a
        /// Boolean property "isAbstract" this looks for setIsAbstract(bool); without one a public
        /// field named isAbstract is set.
        /// </summary>
        private void assembleSingularPrimitiveFeature(IProperty property, object value, Type javaType)
        {
            if (Environment.Environment.DebugModel)
            {
                string setName = "set" + property.getName().Substring(0, 1).ToUpper()
                                       + property.getName().Substring(1);
                object[] argObjs = new object[] { value };
                try
                {
                    // In debug mode a missing setter makes setMethod null and the conditional
                    // invoke does nothing, so the field fallback runs only when lookup or
                    // invocation throws.
                    var setMethod = getTargetClass().GetMethod(setName, new Type[] { javaType });
                    setMethod?.Invoke(getTargetObject(), argObjs);
                }
                catch (Exception e)
                {
                    try
                    {
                        var o = getTargetObject();
                        var type = o.GetType();
                        var field = type.GetField(
                            property.getName());
                        if (field != null)
                        {
                            field.SetValue(o, value);
                        }
                    }
                    catch (Exception e2)
                    {
                        string message = ("no fUML (" + GetType().Name
                                                      + ") setter method named '" + setName
                                                      + "' or public field found for primitive feature <"
                                                      + javaType.Name + "> " + this.getPrototype().getName()
                                                      + "." + property.getName());
                    }
                }
            }
            else
            {
                string setName = "set" + property.getName().Substring(0, 1).ToUpper()
                                       + property.getName().Substring(1);
                object[] argObjs = new object[] { value };
                try
                {
                    var setMethod = getTargetClass()?.GetMethod(setName, new Type[] { javaType });
                    if (setMethod != null)
                    {
                        setMethod.Invoke(getTargetObject(), argObjs);
                    }
                    else
                    {
                        var o = getTargetObject();
                        var type = o?.GetType();
                        var field = type?.GetField(
                            property.getName());
                        if (field != null)
                        {
                            field.SetValue(o, value);
                        }
                    }
                }
                catch (Exception e)
                {
                    string message = ("no fUML (" + GetType().Name
                                                  + ") setter method named '" + setName
                                                  + "' or public field found for primitive feature <"
                                                  + javaType.Name + "> " + this.getPrototype().getName()
                                                  + "." + property.getName());
                    Console.WriteLine(message);
                }
            }
        }

        /// <summary>
        /// Appends a primitive value through "add" plus the capitalized property name taking the
        /// CLR type, or else through an add method on the collection held in the public field of
        /// the property name. The call is printed to the console in both modes.
        /// </summary>
        private void assembleCollectionPrimitiveFeature(IProperty property, object value,
			Type javaType)
        {
            if (Environment.Environment.DebugModel)
            {
                string addName = "add" + property.getName().Substring(0, 1).ToUpper()
                                       + property.getName().Substring(1);
                Console.WriteLine($"{addName}({value})");
                try
                {
                    object[] argObjs = new object[] { value };

                    // GetMethod returns null for a missing method, and invoking null throws, which
                    // moves control to the field-collection fallback.
                    var addMethod = getTargetClass().GetMethod(addName,
                        new[] { javaType });
                    addMethod.Invoke(getTargetObject(), argObjs);
                }
                catch (Exception e)
                {
                    try
                    {
                        var field = getTargetClass().GetField(property.getName());
                        object collection = field.GetValue(getTargetObject());
                        var addMethod = ReflectionUtils.getMethod(collection.GetType(),
                            "add", value.GetType());
                        object[] argObjs = new object[] { value };
                        addMethod.Invoke(collection, argObjs);
                    }
                    catch (Exception e2)
                    {
                        string message = ("no fUML (" + getTargetObject().GetType().Name
                                                      + ") add method or public field found for primitive collection property <" + javaType.Name + "> " + this.getPrototype().getName()
                                                      + "." + property.getName());
                        Console.WriteLine(message);
                    }
                }
            }
            else
            {
                string addName = "add" + property.getName().Substring(0, 1).ToUpper()
                                       + property.getName().Substring(1);
                Console.WriteLine($"{addName}({value})");
                try
                {
                    object[] argObjs = new object[] { value };

                    MethodInfo addMethod;
                    addMethod = getTargetClass()?.GetMethod(addName,
                         new [] { javaType });
                    if (addMethod != null)
                    {
                        addMethod.Invoke(getTargetObject(), argObjs);
                    }
                    else
                    {
                        // A missing field or a null collection leaves the value unadded without a
                        // message.
                        var field = getTargetClass()?.GetField(property.getName());
                        object collection = field != null
                            ? field.GetValue(getTargetObject())
                            : null;
                        if (collection != null)
                        {
                            addMethod = ReflectionUtils.getMethod(collection.GetType(),
                                "add", value.GetType());
                            if (addMethod != null)
                            {
                                addMethod.Invoke(collection, argObjs);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    string message = ("no fUML (" + getTargetObject()?.GetType().Name
                                                  + ") add method or public field found for primitive collection property <" + javaType.Name + "> " + this.getPrototype().getName()
                                                  + "." + property.getName());
                    Console.WriteLine(message);
                }
            }
        }

        /// <summary>
        /// Assigns a resolved element through a setter matched to the referenced object's runtime
        /// type, then a public field. The setter is looked up on getTarget's type; the field
        /// fallback goes through getTargetClass and getTargetObject.
        /// </summary>
        private void assembleSingularReferenceFeature(FumlObject target, IProperty property,
			IClassifier type)
        {
            if (Environment.Environment.DebugModel)
            {
                try
                {
                    string setName = "set" + property.getName().Substring(0, 1).ToUpper()
                                           + property.getName().Substring(1);
                    var setMethod = ReflectionUtils.getMethod(getTarget().GetType(), setName, target.GetType());
                    object[] argObjs = new Object[] { target };
                    setMethod.Invoke(getTarget(), argObjs);
                }
                catch (Exception e)
                {
                    try
                    {
                        var field = getTargetClass().GetField(property.getName());
                        field.SetValue(getTargetObject(), target);
                    }
                    catch (Exception e2)
                    {
                        string message = "no fUML (" + getTargetObject().GetType().Name
                                                     + ") setter method or public field found for singular property <" + type.getName() + "> " + this.getPrototype().getName() + "."
                                                     + property.getName();
                        Console.WriteLine(message);
                    }
                }
            }
            else
            {
                try
                {
                    string setName = "set" + property.getName().Substring(0, 1).ToUpper()
                                           + property.getName().Substring(1);
                    var setMethod = ReflectionUtils.getMethod(getTarget().GetType(), setName, target.GetType());
                    object[] argObjs = new object[] { target };
                    if (setMethod != null)
                    {
                        setMethod.Invoke(getTarget(), argObjs);
                    }
                    else
                    {
                        var field = getTargetClass()?.GetField(property.getName());
                        if (field != null)
                        {
                            field.SetValue(getTargetObject(), target);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any failure, including a setter that rejects the argument, is printed and
                    // swallowed so that the other references of the node still get assigned.
                    string message = "no fUML (" + getTargetObject().GetType().Name
                                                 + ") setter method or public field found for singular property <" + type.getName() + "> " + this.getPrototype().getName() +
                                                 "." + property.getName();
                    Console.WriteLine(message);
                }
            }
        }

        /// <summary>
        /// Adds a resolved element through "add" plus the capitalized property name, then through
        /// an add method on the collection in the public field; the collection's method is found
        /// with findMethod, while the direct add method uses getMethod.
        /// </summary>
        private void assembleCollectionReferenceFeature(FumlObject target, IProperty property,
			IClassifier type)
        {
            if (Environment.Environment.DebugModel)
            {
                try
                {
                    string addName = "add" + property.getName().Substring(0, 1).ToUpper()
                                           + property.getName().Substring(1);
                    var addMethod = ReflectionUtils.getMethod(getTargetObject().GetType(), addName,
                        target.GetType());
                    object[] argObjs = new object[] { target };
                    addMethod.Invoke(getTarget(), argObjs);
                }
                catch (Exception e)
                {
                    try
                    {
                        var field = getTargetClass().GetField(property.getName());
                        object collection = field.GetValue(getTargetObject());
                        var addMethod = ReflectionUtils.findMethod(collection.GetType(), "add",
                            target.GetType());
                        object[] argObjs = new object[] { target };
                        addMethod.Invoke(collection, argObjs);
                    }
                    catch (Exception ex)
                    {
                        string message = ("no fUML (" + getTargetObject().GetType().Name
                                                      + ") add method or public field found for collection property <" + type.getName() + "> " + this.getPrototype().getName()
                                                      + "." + property.getName());
                        Console.WriteLine(message);
                    }
                }
            }
            else
            {
                try
                {
                    string addName = "add" + property.getName().Substring(0, 1).ToUpper()
                                           + property.getName().Substring(1);
                    var addMethod = ReflectionUtils.getMethod(getTargetObject().GetType(), addName,
                        target.GetType());
                    object[] argObjs = new object[] { target };
                    if (addMethod != null)
                    {
                        addMethod.Invoke(getTarget(), argObjs);
                    }
                    else
                    {
                        var field = getTargetClass()?.GetField(property.getName());
                        object collection = field != null
                            ? field.GetValue(getTargetObject())
                            : null;
                        // When the field is missing the collection is null and GetType throws; the
                        // catch below then prints the missing-member message.
                        addMethod = ReflectionUtils.findMethod(collection!.GetType(), "add",
                            target.GetType());
                        if (addMethod != null)
                        {
                            addMethod.Invoke(collection, argObjs);
                        }
                    }
                }
                catch (Exception e)
                {
                    string message = ("no fUML (" + getTargetObject().GetType().Name
                                                  + ") add method or public field found for collection property <" + type.getName() + "> " + this.getPrototype().getName()
                                                  + "." + property.getName());
                    Console.WriteLine(message);
                }
            }
        }

        private Type toPrimitiveJavaClass(DataType dataType)
        {
            // Maps a primitive type to its CLR type by name, or by href suffix when the name is
            // blank. Type names compare with the CLR short names, so "String" gives string,
            // "Int32" or "Integer" give int, "Boolean" gives bool, "UnlimitedNatural" gives int
            // and "Real" gives double.
            if (typeof(PrimitiveType).IsAssignableFrom(dataType.GetType()))
            {
                if (dataType.name != null && dataType.name.Trim().Length > 0)
                {
                    if (typeof(string).Name.Equals(dataType.name))
                        return typeof(string);
                    if (typeof(int).Name.Equals(dataType.name)
                        || "Integer".Equals(dataType.name))
                        return typeof(int);
                    if (typeof(bool).Name.Equals(dataType.name))
                        return typeof(bool);
                    if (typeof(UnlimitedNatural).Name.Equals(dataType.name))
                        return typeof(int);
                    if ("Real".Equals(dataType.name)) return typeof(double);
                    throw new
                        AssemblyException("unknown dataType (" + dataType.GetType().Name + ") name: '"
                                          + dataType.name + "'");
                }
                else if (dataType.getHref() != null)
                {
                    // The href is matched by suffix, so "...#Integer" gives int. A nonblank name
                    // is always preferred over the href.
                    if (dataType.getHref().EndsWith(typeof(string).Name))
                        return typeof(string);
                    if (dataType.getHref().EndsWith(typeof(int).Name)
                        || dataType.getHref().EndsWith("Integer"))
                        return typeof(int);
                    if (dataType.getHref().EndsWith(typeof(bool).Name))
                        return typeof(bool);
                    if (dataType.getHref().EndsWith(typeof(UnlimitedNatural).Name))
                        return typeof(int);
                    if (dataType.getHref().EndsWith("Real")) return typeof(double);
                    throw new
                        AssemblyException("unknown dataType (" + dataType.GetType().Name + ") href: '" +
                                          dataType.getHref() + "'");
                }
                else
                {
                    throw new
                        AssemblyException("expected name or href for primitive type, " + dataType.GetType().Name);
                }
            }
            // Any DataType that is not a PrimitiveType aborts here; enumerations are handled
            // before this method is reached.
            throw new AssemblyException("expected primitive type not (" + dataType.GetType().Name + ") name: '" +
                                         dataType.name + "'");
        }

        private object toPrimitiveJavaValue(string value, DataType dataType, Type javaType)
        {
            // Converts the text to the CLR type chosen by toPrimitiveJavaClass. A null or empty
            // number becomes 0, and for UnlimitedNatural "*" becomes -1: int.TryParse fails on
            // "*", the value is not empty and the type name matches, so -1 is returned. Other text
            // throws.
            if (javaType.Equals(typeof(string)))
                return value;
            else if (javaType.Equals(typeof(int)))
            {
                if (int.TryParse(value, out var v))
                {
                    return v;
                }

                if (value == null || value.Length == 0)
                    return 0;
                if (typeof(UnlimitedNatural).Name.Equals(dataType.name)
                    && "*".Equals(value)) return -1;
                throw new Exception($"[{value}]不是int类型");
            }
            else if (javaType.Equals(typeof(bool)))
            {
                // bool.TryParse accepts only "true" or "false", ignoring case and surrounding
                // white space, so an empty value throws here rather than defaulting.
                if (bool.TryParse(value, out var v))
                {
                    return v;
                }
                throw new Exception($"[{value}]不是bool类型");
            }
            else if (javaType.Equals(typeof(double)))
            {
                // double.TryParse uses the current culture's number format, and the empty and "*"
                // rules mirror the int case.
                if (double.TryParse(value, out var v))
                {
                    return v;
                }
                if (value == null || value.Length == 0)
                    return 0.0d;
                if (typeof(UnlimitedNatural).Name.Equals(dataType.name)
                    && "*".Equals(value)) return -1.0d;
                throw new Exception($"[{value}]不是double类型");
            }
            return value;

        }
        private object toEnumerationValue(string value, IClassifier type)
        {
            // Finds the C# enum by the repository package name plus the type name. Literals that
            // are C# keywords are looked up with a trailing underscore, so "in" becomes "in_".
            // Enum.Parse is case-sensitive; any failure, including a type that is not found,
            // returns null.
            string packageq = metadata.GetJavaPackageNameForClass(type);
            string qualifiedName = packageq + "." + type.getName();
            try
            {
                // HACK to get around conflict with CallConcurrencyKinds in Classification and CommonBehavior.
                if (qualifiedName.Equals(
                        "Fuml.Syntax.Classification.CallConcurrencyKind")
                    )
                {
                    // Both packages have a CallConcurrencyKind, and the Classification name is
                    // redirected so that the CommonBehavior enum is the one parsed.
                    qualifiedName =
                        "Fuml.Syntax.CommonBehavior.CallConcurrencyKind";
                }
                Type class_ = Type.GetType(qualifiedName);
                // A type name that resolves to nothing leaves class_ null, and the access here
                // throws into the catch that returns null.
                if (!class_.IsEnum)
                    throw new AssemblyException("expected class as enum, " + class_.Name);
                List<String> reservedWords = new List<String>();
                reservedWords.AddRange(new String[]
                    { "public", "private", "protected", "package", "in", "out", "return" });
                string name = value;
                if (reservedWords.Contains(value))
                {
                    name = value + "_";
                }

                object enumValue = Enum.Parse(class_, name);
                return enumValue;
            }
            catch (Exception e)
            {
                return null;
            }
        }

        public string getXmiId()
        {
            // Null until assembleElementClass has produced an Element or a Comment.
            return getTargetObject()?.getXmiId();
        }

        public Element getTarget()
        {
            return target;
        }

        public FumlObject getTargetObject()
        {
            // The Element takes precedence over the Comment; at most one of the two is set by
            // assembleElementClass.
            if (target != null) return target;
            else return targetComment;
        }

        public Type getTargetClass()
        {
            // Null when nothing was assembled, which is why the non-debug paths use
            // null-conditional access on the result.
            if (target != null) return target.GetType();
            else if (targetComment != null) return targetComment.GetType();
            else return null;
        }

        public Comment getTargetComment()
        {
            return targetComment;
        }

        public IClass_ getPrototype()
        {
            return prototype;
        }

        public IXmiNode getSource()
        {
            return source;
        }

        public IXmiNode getParent()
        {
            return parent;
        }

        public void addReference(IXmiReference ref_)
        {
            // The list is created on first use, so a node without reference attributes keeps it
            // null.
            if (references == null) references = new List<IXmiReference>();
            references.Add(ref_);
        }

        public bool isAssembleExternalReferences()
        {
            // Read by assembleReferenceFeature: when false, external references are left
            // unassigned while references inside the document are still resolved.
            return assembleExternalReferences;
        }

        public void setAssembleExternalReferences(bool assembleExternalReferences)
        {
            this.assembleExternalReferences = assembleExternalReferences;
        }
    }
}
