using System.Collections.Generic;
using GARVELIO.MelveRel.UMLSyntax.BaseObject;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;
using GARVELIO.MelveRel.UMLSyntax.SimpleClassifiers;
using GARVELIO.MelveRel.UMLSyntax.StructuredClassifiers;
using GARVELIO.MelveRel.UMLSyntax.Values;

namespace GARVELIO.MelveRel.UMLSyntax.Classification
{
    /// <summary>
    /// Property , owned by type
	/// 
	/// A property is a structural feature that represents an attribute, that is, part of the
	/// definition of a type of instance in a system. A property of a class is often realized by
	/// using attributes in an underlying implementation language, but properties also have
	/// additional semantics required for modeling, such as sets of instances.
	/// 
	/// (UML V2.4.1 p.583)
    /// </summary>

    public class Property : StructuralFeature
    {
        /// <summary>
        /// The aggregation of the property is a derived value that indicates whether the
        /// property is an attribute of the Class, an end of a binary Association, or neither.
        /// </summary>
        public AggregationKind aggregation = AggregationKind.none;
        /// <summary>
        /// association, associationEnd and opposite are independent fields; linking one end never
        /// fills in the fields of the other end.
        /// </summary>
        public Association association = null;
        public Property associationEnd = null;
        /// <summary>
        /// The owners class_, datatype and interface_ are separate fields; setting one leaves the
        /// others as they were.
        /// </summary>
        [OutputRemark(false)]
        public Class_ class_ = null;
        [OutputRemark(false)]
        public DataType datatype = null;
        public ValueSpecification defaultValue = null;
        public Interface_ interface_ = null;
        public bool isComposite = false;
        public bool isDerived = false;
        public bool isDerivedUnion = false;
        public bool isID = false;
        public bool isNavigable = false;
        [OutputRemark(false)]
        public Property opposite = null;
        public Association owningAssociation = null;
        /// <summary>
        /// The three lists start empty and accept duplicates. Their set methods store the caller's
        /// list itself, so a null list makes the matching add method throw.
        /// </summary>
        public List<Property> qualifier = new List<Property>();
        public List<Property> redefinedProperty = new List<Property>();
        public List<Property> subsettedProperty = new List<Property>();
    
        /// <summary>
        /// Keeps isComposite in step with the kind: composite gives true, any other kind gives
        /// false. Example: shared sets isComposite to false.
        /// </summary>
        public void setAggregation(AggregationKind aggregation)
        {
            this.aggregation = aggregation;
            if (aggregation==AggregationKind.composite)
                isComposite = true;
            else 
                isComposite = false;
        }

        public void setAssociation(Association association)
        {
            this.association = association;
        }

        public void setAssociationEnd(Property property)
        {
            this.associationEnd = property;
        }

        /// <summary>
        /// If the property is owned by a classifier that is not an association,
        /// it may be defined in another particular class instead
        /// </summary>
        public void setClass(Class_ class_)
        {
            this.class_ = class_;
        }

        public void setDatatype(DataType datatype)
        {
            this.datatype = datatype;
        }

        public void setDefaultValue(ValueSpecification specification)
        {
            this.defaultValue = specification;
        }

        public void setInterface(Interface_ interface_)
        {
            this.interface_ = interface_;
        }

        /// <summary>
        /// Sets the flag only and leaves aggregation unchanged, so a later call here can make the
        /// two disagree.
        /// </summary>
        public void setIsComposite(bool bResult)
        {
            this.isComposite = bResult;
        }

        public void setIsDerived(bool isDer)
        {
            this.isDerived = isDer;
        }

        public void setIsDerivedUnion(bool isUnion)
        {
            this.isDerivedUnion = isUnion;
        }

        public void setIsID(bool isID)
        {
            this.isID = isID;
        }

        public void setIsNavigable(bool navigable)
        {
            this.isNavigable = navigable;
        }

        public void setOpposite(Property opposite)
        {
            this.opposite = opposite;
        }

        public void setOwningAssociation(Association association)
        {
            this.owningAssociation = association;
        }

        public void addQualifier(Property property)
        {
            qualifier.Add(property);
        }

        public void addRedefinedProperty(Property property)
        {
            redefinedProperty.Add(property);
        }

        public void addSubsettedProperty(Property property)
        {
            subsettedProperty.Add(property);
        }

        public void setQualifier(List<Property> properties)
        {
            this.qualifier = properties;
        }

        public void setRedefinedProperty(List<Property> properties)
        {
            this.redefinedProperty = properties;
        }

        public void setSubsettedProperty(List<Property> properties)
        {
            this.subsettedProperty = properties;
        }

    }
}
