/*
 * Models a class as a behaviored classifier, with public lists for its extensions, nested
 * classifiers, attributes, operations, receptions, superclasses, ports, connectors, parts and
 * roles. It also has abstract and active flags, both false by default. Add methods append to the
 * live list, and set methods replace the list with the caller's own instance. Ports, connectors,
 * parts and roles have add methods only.
 */
namespace GARVELIO.MelveRel.UMLSyntax.StructuredClassifiers;
using BehavioredClassifier = CommonBehavior.BehavioredClassifier;

public class Class_:BehavioredClassifier
{
    public List<Packages.Extension> extension = new List<Packages.Extension>();
    public bool isAbstract = false;
    public bool isActive = false;
    public List<Classification.Classifier> nestedClassifier = new List<Classification.Classifier>();
    public List<Classification.Property> ownedAttribute = new List<Classification.Property>();
    public List<Classification.Operation> ownedOperation = new List<Classification.Operation>();
    public List<SimpleClassifiers.Reception> ownedReception = new List<SimpleClassifiers.Reception>();
    /// <summary>
    /// Holds direct superclasses as Class_ references. Nothing here checks for duplicates or for a
    /// class listing itself, so cycles can be built.
    /// </summary>
    public List<Class_> superClass = new List<Class_>();
    public List<Port> ownedPort = new List<Port>();
    public List<Connector> ownedConnector = new List<Connector>();
    /// <summary>
    /// part and role are filled independently of ownedAttribute, so adding a property to part does
    /// not add it to ownedAttribute.
    /// </summary>
    public List<Classification.Property> part = new List<Classification.Property>();
    public List<ConnectableElement> role = new List<ConnectableElement>();

    public void addOwnedPort(Port port)
    {
        ownedPort.Add(port);
    }

    public void addOwnedConnector(Connector connector)
    {
        ownedConnector.Add(connector);
    }

    public void addPart(Classification.Property property)
    {
        part.Add(property);
    }

    public void addRole(ConnectableElement element)
    {
        role.Add(element);
    }

    public void addExtension(Packages.Extension exten)
    {
        extension.Add(exten);
    }
    
    public void setExtension(List<Packages.Extension> extensions)
    {
        extension = extensions;
    }

    /// <summary>
    /// The parameter name differs from the field, so no this qualifier is needed here. setIsActive
    /// below needs one because its parameter shadows the field.
    /// </summary>
    public void setIsAbstract(bool isAbstact)
    {
        isAbstract = isAbstact;
    }

    public void setIsActive(bool isActive)
    {
        this.isActive = isActive;
    }

    public void addNestedClassifier(Classification.Classifier classifier)
    {
        nestedClassifier.Add(classifier);
    }

    public void setNestedClassifier(List<Classification.Classifier> classifiers)
    {
        nestedClassifier = classifiers;
    }

    public void addOwnedAttribute(Classification.Property ownedAttribute)
    {
        this.ownedAttribute.Add(ownedAttribute);
    }

    /// <summary>
    /// Stores the caller's list itself, so later edits through either reference affect both.
    /// Passing null makes addOwnedAttribute throw.
    /// </summary>
    public void setOwnedAttribute(List<Classification.Property> properties)
    {
        ownedAttribute = properties;
    }

    public void addOwnedOperation(Classification.Operation ownedOperation)
    {
        this.ownedOperation.Add(ownedOperation);
    }

    public void setOwnedOperation(List<Classification.Operation> operations)
    {
        ownedOperation = operations;
    }

    public void addOwnedReception(SimpleClassifiers.Reception ownedReception)
    {
        this.ownedReception.Add(ownedReception);
    }

    public void setOwnedReception(List<SimpleClassifiers.Reception> receptions)
    {
        ownedReception = receptions;
    }

    public void addSuperClass(Class_ class_)
    {
        superClass.Add(class_);
    }

    public void setSuperClass(List<Class_> classes)
    {
        superClass = classes;
    }
}
