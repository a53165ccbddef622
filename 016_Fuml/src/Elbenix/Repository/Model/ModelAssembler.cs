using System.Collections.Generic;
using Fuml.Syntax.CommonStructure;
using Fuml.Syntax.SimpleClassifiers;

namespace Fuml.Elbenix.Repository.Model
{
    /// <summary>
    /// Base of the assemblers that build a metamodel in code: the factory makes the elements and
    /// the mapping registers them.
    /// </summary>
    public abstract class ModelAssembler
    {
        protected ModelFactory factory = new ModelFactory();
        protected RepositoryMapping mapping;

        protected ModelAssembler(RepositoryMapping mapping)
        {
            this.mapping = mapping;
        }
    }

    /// <summary>Makes metamodel elements with their name and XMI id.</summary>
    public class ModelFactory
    {
        public Enumeration createEnumeration(string name, string id)
        {
            var enumeration = new Enumeration();
            enumeration.setName(name);
            enumeration.setXmiId(id);
            return enumeration;
        }

        /// <summary>The literal is added to <paramref name="enumeration"/>.</summary>
        public EnumerationLiteral createEnumerationLiteral(Enumeration enumeration, string name, string id)
        {
            var literal = new EnumerationLiteral();
            literal.setName(name);
            literal.setXmiId(id);
            enumeration.addOwnedLiteral(literal);
            return literal;
        }
    }

    /// <summary>
    /// Registers metamodel elements by XMI id and by qualified name ("package.name"), each with
    /// the artifact it came from.
    /// </summary>
    public class RepositoryMapping
    {
        private readonly Dictionary<string, NamedElement> elementsById = new Dictionary<string, NamedElement>();
        private readonly Dictionary<string, NamedElement> elementsByQualifiedName = new Dictionary<string, NamedElement>();

        public void MapEnumeration(Enumeration enumeration, string packageName, IRepositoryArtifact artifact)
        {
            enumeration.qualifiedName = packageName + "." + enumeration.name;
            Map(enumeration, new DataType(enumeration, artifact));
        }

        public void MapEnumerationLiteral(EnumerationLiteral literal, string packageName, IRepositoryArtifact artifact)
        {
            literal.qualifiedName = packageName + "." + literal.enumeration?.name + "." + literal.name;
            Map(literal, new NamedElement(literal, artifact));
        }

        private void Map(Fuml.Syntax.CommonStructure.NamedElement element, NamedElement wrapper)
        {
            if (element.getXmiId() != null)
                elementsById[element.getXmiId()] = wrapper;
            elementsByQualifiedName[element.qualifiedName] = wrapper;
        }

        public NamedElement FindElementById(string id)
        {
            return id != null && elementsById.TryGetValue(id, out var e) ? e : null;
        }

        public NamedElement FindElementByQualifiedName(string qualifiedName)
        {
            return qualifiedName != null && elementsByQualifiedName.TryGetValue(qualifiedName, out var e) ? e : null;
        }
    }
}
