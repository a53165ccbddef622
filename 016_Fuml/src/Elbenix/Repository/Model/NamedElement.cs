/*
 * Wraps syntax elements (named elements, packages, properties and opaque behaviors) together with
 * the repository artifact they were read from, so callers can ask each one for its name, xmi id
 * and namespace in the same way. Each wrapper keeps its syntax element under its exact type and
 * hands it back from getDelegate. Property also answers multiplicity questions and turns its
 * default literal into text. Its getType builds a new wrapper for the property's type, carrying
 * the same artifact.
 */
namespace Fuml.Elbenix.Repository.Model
{
    /// <summary>
    /// Base of the repository wrappers: a named syntax element and the artifact it was read from.
    /// </summary>
    public class NamedElement
    {
        /// <summary>
        /// May be null, in which case getName and getXmiId return null instead of throwing.
        /// </summary>
        private readonly Fuml.Syntax.CommonStructure.NamedElement element;
        protected IRepositoryArtifact artifact;

        public NamedElement(Fuml.Syntax.CommonStructure.NamedElement element, IRepositoryArtifact artifact)
        {
            this.element = element;
            this.artifact = artifact;
        }

        public string getName()
        {
            return element?.name;
        }

        public string getXmiId()
        {
            return element?.getXmiId();
        }

        public string getXmiNamespace()
        {
            // The element's own namespace comes first; when the element or its namespace is null,
            // the artifact's namespace URI is used, and null comes back only when both are
            // missing.
            return element?.getXmiNamespace() ?? artifact?.getNamespaceURI();
        }

        public IRepositoryArtifact getArtifact()
        {
            return artifact;
        }
    }

    /// <summary>Wraps a model package.</summary>
    public class Package : NamedElement, IPackage
    {
        private readonly Fuml.Syntax.Packages.Package package_;

        public Package(Fuml.Syntax.Packages.Package package_, IRepositoryArtifact artifact) : base(package_, artifact)
        {
            this.package_ = package_;
        }

        public Fuml.Syntax.Packages.Package getDelegate()
        {
            return package_;
        }
    }

    /// <summary>Wraps a model property (an attribute of a class or data type).</summary>
    public class Property : NamedElement, IProperty
    {
        private readonly Fuml.Syntax.Classification.Property property;

        public Property(Fuml.Syntax.Classification.Property property, IRepositoryArtifact artifact) : base(property, artifact)
        {
            this.property = property;
        }

        /// <summary>The job the model holding this property is read for.</summary>
        public MelveRel.Engine.SchedulingEngine.Interfaces.JobContext JobContext { get; set; }

        public Fuml.Syntax.Classification.Property getDelegate()
        {
            return property;
        }

        public bool isSingular()
        {
            var upper = property.multiplicityElement.upper;
            // A missing upper bound counts as not singular; only an upper bound of exactly 1 does,
            // so 0..* or 1..3 gives false.
            return upper != null && upper.naturalValue == 1;
        }

        public bool isRequired()
        {
            // A lower bound of 0 makes the property optional; 1 or more makes it required.
            return property.multiplicityElement.lower > 0;
        }

        public bool isDerived()
        {
            return property.isDerived;
        }

        public IClassifier getType()
        {
            // The first matching case wins, so the class and data type cases must stay ahead of
            // the general classifier case. A null type or any other element gives null.
            switch (property.type)
            {
                case Fuml.Syntax.StructuredClassifiers.Class_ c: return new Class_(c, artifact);
                case Fuml.Syntax.SimpleClassifiers.DataType d: return new DataType(d, artifact);
                case Fuml.Syntax.Classification.Classifier c: return new Classifier(c, artifact);
                default: return null;
            }
        }

        public string findPropertyDefault()
        {
            switch (property.defaultValue)
            {
                case Fuml.Syntax.Values.LiteralString s: return s.value;
                // Uses the invariant culture, so 2.5 is written as "2.5" and never as "2,5",
                // whatever the machine's locale.
                case Fuml.Syntax.Values.LiteralInteger i: return i.value.ToString(System.Globalization.CultureInfo.InvariantCulture);
                case Fuml.Syntax.Values.LiteralReal r: return r.value.ToString(System.Globalization.CultureInfo.InvariantCulture);
                // Only a value equal to true gives "true"; false or a null value gives "false".
                case Fuml.Syntax.Values.LiteralBoolean b: return b.value == true ? "true" : "false";
                // A negative natural value is written as "*", the unlimited bound; for example -1
                // gives "*" and 3 gives "3".
                case Fuml.Syntax.Values.LiteralUnlimitedNatural u: return u.value.naturalValue < 0 ? "*" : u.value.naturalValue.ToString(System.Globalization.CultureInfo.InvariantCulture);
                default: return null;
            }
        }
    }
}

namespace Fuml.Elbenix
{
    using Fuml.Elbenix.Repository;
    using Fuml.Elbenix.Repository.Model;

    /// <summary>Wraps a model opaque behavior (kept out of the repository model namespace, where its name would clash with the syntax class for code that imports both).</summary>
    public class OpaqueBehavior : Classifier, IOpaqueBehavior
    {
        private readonly Fuml.Syntax.CommonBehavior.OpaqueBehavior behavior;

        public OpaqueBehavior(Fuml.Syntax.CommonBehavior.OpaqueBehavior behavior, IRepositoryArtifact artifact) : base(behavior, artifact)
        {
            this.behavior = behavior;
        }

        /// <summary>
        /// Hides the base getDelegate with one typed as the opaque behavior; a call made through a
        /// Classifier reference still reaches the base version.
        /// </summary>
        public new Fuml.Syntax.CommonBehavior.OpaqueBehavior getDelegate()
        {
            return behavior;
        }
    }
}
