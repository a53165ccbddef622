using System.Collections.Generic;

namespace Fuml.Elbenix.Repository
{
    /// <summary>
    /// A source the repository reads model elements from (a file, a stream, or a metamodel built
    /// in code), named by its URN and the namespace URI of its elements.
    /// </summary>
    public interface IRepositoryArtifact
    {
        string getURN();

        string getNamespaceURI();
    }

    /// <summary>A classifier of the repository, over its syntax element.</summary>
    public interface IClassifier
    {
        string getName();

        Fuml.Syntax.Classification.Classifier getDelegate();
    }

    /// <summary>A class of the repository with its attributes looked up by name.</summary>
    public interface IClass_ : IClassifier
    {
        new IClass_ getDelegate();

        string getXmiNamespace();

        IProperty getProperty(string name);

        IProperty findProperty(string name);

        List<IProperty> getNamedProperties();
    }

    public interface IDataType : IClassifier
    {
        new IDataType getDelegate();
    }

    public interface IAssociation : IClassifier
    {
    }

    public interface IOpaqueBehavior : IClassifier
    {
    }

    public interface IPackage
    {
        string getName();
    }

    /// <summary>An attribute of a repository class.</summary>
    public interface IProperty
    {
        string getName();

        /// <summary>At most one value (upper bound 1).</summary>
        bool isSingular();

        bool isRequired();

        bool isDerived();

        IClassifier getType();

        /// <summary>The default value as text, null when there is none.</summary>
        string findPropertyDefault();
    }
}

namespace Fuml.Elbenix.Repository
{
    /// <summary>A model element of the repository, over its syntax element.</summary>
    public interface IElement
    {
        Fuml.Syntax.CommonStructure.Element getDelegate();
    }
}

namespace Fuml.Elbenix.Repository
{
    /// <summary>The metamodel and model elements XMI is read against.</summary>
    public interface IRepository
    {
        /// <summary>The namespace of the syntax class (or enumeration) of this classifier.</summary>
        string GetJavaPackageNameForClass(IClassifier classifier);

        /// <summary>The metaclass of this qualified (or simple) name.</summary>
        IClass_ GetClassifierByQualifiedName(string qualifiedName);
    }
}
