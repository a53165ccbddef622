/*
 * Models classifiers, generalizations, features, operations and parameters as plain fields with
 * setters. Several adders keep two sides in step: addGeneralization fills specific, general and
 * the inherited members; addFeature records the classifier on the feature; addMethod links the
 * behavior back to its feature; and setAggregation derives isComposite. The paired lists, such as
 * attribute, feature and inheritedMember, stay consistent only when filled through these methods
 * rather than by adding to the public lists directly. Each list class wraps List with getValue and
 * addValue.
 */
using Fuml.Syntax.CommonStructure;

namespace Fuml.Syntax.Classification
{
    /// <summary>
    /// A classifier: a type with features (attributes, operations) and generalizations to more
    /// general classifiers, whose members it inherits.
    /// </summary>
    public abstract class Classifier : Fuml.Syntax.CommonStructure.Type
    {
        public bool isAbstract = false;
        public bool isFinalSpecialization = false;
        public GeneralizationList generalization = new GeneralizationList();
        public FeatureList feature = new FeatureList();
        /// <summary>
        /// Members taken from general classifiers by addGeneralization; each is also passed to
        /// addMember.
        /// </summary>
        public NamedElementList inheritedMember = new NamedElementList();
        public PropertyList attribute = new PropertyList();
        /// <summary>
        /// Direct general classifiers, one entry per addGeneralization call with a non-null
        /// general, repeats included.
        /// </summary>
        public ClassifierList general = new ClassifierList();

        public void setIsAbstract(bool isAbstract)
        {
            this.isAbstract = isAbstract;
        }

        public void setIsFinalSpecialization(bool isFinalSpecialization)
        {
            this.isFinalSpecialization = isFinalSpecialization;
        }

        /// <summary>Adds a generalization to a more general classifier and inherits its public and protected members.</summary>
        public void addGeneralization(Generalization generalization)
        {
            addOwnedElement(generalization);
            this.generalization.addValue(generalization);
            generalization._setSpecific(this);
            // The general classifier must be set on the generalization with setGeneral before this
            // call. With a null general, the generalization is still owned, listed and given its
            // specific, but nothing is inherited and general is left unchanged.
            if (generalization.general != null)
            {
                general.addValue(generalization.general);
                // Only members the general classifier has at this moment are copied; members added
                // to it later are not inherited. Every member whose visibility is not private_
                // qualifies, and one already in member is skipped, so a second generalization to
                // the same classifier adds no duplicate members. Example: a general with public a,
                // private b and protected c, where a is already a member here, yields only c.
                foreach (var inherited in generalization.general.member)
                {
                    if (inherited.visibility != VisibilityKind.private_ && !member.Contains(inherited))
                    {
                        inheritedMember.addValue(inherited);
                        addMember(inherited);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps both directions: the feature lists this classifier as featuring it, and the
        /// feature is passed to addMember.
        /// </summary>
        protected void addFeature(Feature feature)
        {
            this.feature.addValue(feature);
            feature._addFeaturingClassifier(this);
            addMember(feature);
        }

        /// <summary>
        /// An attribute therefore ends up in attribute, in feature and, through addMember, among
        /// the members.
        /// </summary>
        protected void addAttribute(Property attribute)
        {
            this.attribute.addValue(attribute);
            addFeature(attribute);
        }
    }

    /// <summary>A directed relation from a specific classifier to a more general one.</summary>
    public class Generalization : Element
    {
        public bool isSubstitutable = true;
        public Classifier specific = null;
        public Classifier general = null;

        public void setIsSubstitutable(bool isSubstitutable)
        {
            this.isSubstitutable = isSubstitutable;
        }

        /// <summary>
        /// Only stores the general side. The specific side and the classifier's lists are filled
        /// when the generalization is passed to addGeneralization, which reads general, so this
        /// must be called first.
        /// </summary>
        public void setGeneral(Classifier general)
        {
            this.general = general;
        }

        /// <summary>
        /// Set by Classifier.addGeneralization to the classifier that receives the generalization.
        /// </summary>
        public void _setSpecific(Classifier specific)
        {
            this.specific = specific;
        }
    }

    /// <summary>An element that can be redefined in a specialization.</summary>
    public abstract class RedefinableElement : NamedElement
    {
        public bool isLeaf = false;
        /// <summary>
        /// Operation.addRedefinedOperation appends here as well as to its own typed list.
        /// </summary>
        public RedefinableElementList redefinedElement = new RedefinableElementList();

        public void setIsLeaf(bool isLeaf)
        {
            this.isLeaf = isLeaf;
        }
    }

    /// <summary>A feature of classifiers (an attribute, operation or reception).</summary>
    public abstract class Feature : RedefinableElement
    {
        public bool isStatic = false;
        public ClassifierList featuringClassifier = new ClassifierList();

        /// <summary>
        /// Filled by Classifier.addFeature; a feature added to several classifiers lists each of
        /// them.
        /// </summary>
        public void _addFeaturingClassifier(Classifier featuringClassifier)
        {
            this.featuringClassifier.addValue(featuringClassifier);
        }
    }

    /// <summary>A typed feature with a multiplicity (an attribute).</summary>
    public abstract class StructuralFeature : Feature
    {
        public bool isReadOnly = false;
        public Fuml.Syntax.CommonStructure.Type type = null;
        /// <summary>
        /// The type is held twice, here and in type. setType keeps the two equal, so assigning type
        /// directly leaves typedElement out of step.
        /// </summary>
        public TypedElement typedElement = new TypedElement();
        public MultiplicityElement multiplicityElement = new MultiplicityElement();

        public void setIsReadOnly(bool isReadOnly)
        {
            this.isReadOnly = isReadOnly;
        }

        public void setType(Fuml.Syntax.CommonStructure.Type type)
        {
            typedElement.setType(type);
            this.type = type;
        }

        /// <summary>
        /// Hands the value specification to the multiplicity element; the same pattern is used by
        /// Parameter and Pin.
        /// </summary>
        public void setLowerValue(Fuml.Syntax.Values.ValueSpecification lowerValue)
        {
            multiplicityElement.setLowerValue(lowerValue);
        }

        public void setUpperValue(Fuml.Syntax.Values.ValueSpecification upperValue)
        {
            multiplicityElement.setUpperValue(upperValue);
        }
    }

    /// <summary>A feature that is invoked (an operation or a reception), with parameters.</summary>
    public abstract class BehavioralFeature : Feature
    {
        public ParameterList ownedParameter = new ParameterList();
        public bool isAbstract = false;
        public Fuml.Syntax.CommonBehavior.BehaviorList method = new Fuml.Syntax.CommonBehavior.BehaviorList();

        /// <summary>
        /// Owns and lists the parameter but does not call Parameter._setOperation, so the
        /// parameter's operation link is left as it was.
        /// </summary>
        public void addOwnedParameter(Parameter ownedParameter)
        {
            addOwnedElement(ownedParameter);
            this.ownedParameter.addValue(ownedParameter);
        }

        public void setIsAbstract(bool isAbstract)
        {
            this.isAbstract = isAbstract;
        }

        /// <summary>
        /// Links both ways: the behavior is listed in method and is given this feature through
        /// _setSpecification.
        /// </summary>
        public virtual void addMethod(Fuml.Syntax.CommonBehavior.Behavior method)
        {
            this.method.addValue(method);
            method._setSpecification(this);
        }
    }

    public enum AggregationKind
    {
        none,
        shared,
        composite
    }

    /// <summary>An attribute of a classifier, or an end of an association.</summary>
    public class Property : StructuralFeature
    {
        public bool isDerived = false;
        public bool isDerivedUnion = false;
        public bool isID = false;
        public AggregationKind aggregation = AggregationKind.none;
        /// <summary>
        /// Derived from aggregation by setAggregation; it is not updated when aggregation is
        /// assigned directly.
        /// </summary>
        public bool isComposite = false;
        public Fuml.Syntax.SimpleClassifiers.DataType datatype = null;
        public Fuml.Syntax.StructuredClassifiers.Class_ class_ = null;
        public Fuml.Syntax.StructuredClassifiers.Association association = null;
        public Fuml.Syntax.StructuredClassifiers.Association owningAssociation = null;
        public Property opposite = null;
        public Fuml.Syntax.Values.ValueSpecification defaultValue = null;

        public void setIsDerived(bool isDerived)
        {
            this.isDerived = isDerived;
        }

        /// <summary>
        /// Example: setAggregation(composite) sets isComposite to true, and a later
        /// setAggregation(shared) sets it back to false.
        /// </summary>
        public void setAggregation(AggregationKind aggregation)
        {
            this.aggregation = aggregation;
            isComposite = aggregation == AggregationKind.composite;
        }

        public void setDefaultValue(Fuml.Syntax.Values.ValueSpecification defaultValue)
        {
            this.defaultValue = defaultValue;
        }

        public void _setDatatype(Fuml.Syntax.SimpleClassifiers.DataType datatype)
        {
            this.datatype = datatype;
        }

        public void _setClass(Fuml.Syntax.StructuredClassifiers.Class_ class_)
        {
            this.class_ = class_;
        }

        public void _setAssociation(Fuml.Syntax.StructuredClassifiers.Association association)
        {
            this.association = association;
        }

        public void _setOwningAssociation(Fuml.Syntax.StructuredClassifiers.Association association)
        {
            owningAssociation = association;
        }

        public void _setOpposite(Property opposite)
        {
            this.opposite = opposite;
        }
    }

    public enum ParameterDirectionKind
    {
        in_,
        inout,
        out_,
        return_,
        @in = in_,
        @out = out_,
        @return = return_,
        IN_ = in_,
        INOUT_ = inout,
        OUT_ = out_,
        RETURN_ = return_
    }

    /// <summary>A parameter of a behavioral feature or behavior.</summary>
    public class Parameter : TypedElement
    {
        /// <summary>
        /// Parameters are inputs unless set otherwise.
        /// </summary>
        public ParameterDirectionKind direction = ParameterDirectionKind.in_;
        public MultiplicityElement multiplicityElement = new MultiplicityElement();
        /// <summary>
        /// Filled only by _setOperation; addOwnedParameter on the operation does not set it.
        /// </summary>
        public Operation operation = null;

        public void setDirection(ParameterDirectionKind direction)
        {
            this.direction = direction;
        }

        public void setLowerValue(Fuml.Syntax.Values.ValueSpecification lowerValue)
        {
            multiplicityElement.setLowerValue(lowerValue);
        }

        public void setUpperValue(Fuml.Syntax.Values.ValueSpecification upperValue)
        {
            multiplicityElement.setUpperValue(upperValue);
        }

        public void _setOperation(Operation operation)
        {
            this.operation = operation;
        }
    }

    /// <summary>An operation of a class, implemented by its methods.</summary>
    public class Operation : BehavioralFeature
    {
        public Fuml.Syntax.StructuredClassifiers.Class_ class_ = null;
        public OperationList redefinedOperation = new OperationList();
        public Fuml.Syntax.CommonStructure.Type type = null;

        public void _setClass(Fuml.Syntax.StructuredClassifiers.Class_ class_)
        {
            this.class_ = class_;
        }

        /// <summary>
        /// The operation goes into both redefinedOperation and the inherited redefinedElement, so
        /// the typed and general lists stay in step when this method is used.
        /// </summary>
        public void addRedefinedOperation(Operation redefinedOperation)
        {
            this.redefinedOperation.addValue(redefinedOperation);
            this.redefinedElement.addValue(redefinedOperation);
        }
    }

    /// <summary>An instance of classifiers, given by its slots.</summary>
    public class InstanceSpecification : PackageableElement
    {
        public ClassifierList classifier = new ClassifierList();

        /// <summary>
        /// Appends without any back-link on the classifier; repeats are kept.
        /// </summary>
        public void addClassifier(Classifier classifier)
        {
            this.classifier.addValue(classifier);
        }
    }

    public class ClassifierList : List<Classifier>
    {
        /// <summary>
        /// As in the other lists here, getValue is the List indexer and throws
        /// ArgumentOutOfRangeException outside 0..Count-1, while addValue appends without checks.
        /// </summary>
        public Classifier getValue(int i) => this[i];

        public void addValue(Classifier v) => Add(v);
    }

    public class GeneralizationList : List<Generalization>
    {
        public Generalization getValue(int i) => this[i];

        public void addValue(Generalization v) => Add(v);
    }

    public class FeatureList : List<Feature>
    {
        public Feature getValue(int i) => this[i];

        public void addValue(Feature v) => Add(v);
    }

    public class RedefinableElementList : List<RedefinableElement>
    {
        public RedefinableElement getValue(int i) => this[i];

        public void addValue(RedefinableElement v) => Add(v);
    }

    public class PropertyList : List<Property>
    {
        public Property getValue(int i) => this[i];

        public void addValue(Property v) => Add(v);
    }

    public class ParameterList : List<Parameter>
    {
        public Parameter getValue(int i) => this[i];

        public void addValue(Parameter v) => Add(v);
    }

    public class OperationList : List<Operation>
    {
        public Operation getValue(int i) => this[i];

        public void addValue(Operation v) => Add(v);
    }
}
