/*
 * A classifier that owns attribute properties and operations in two lists that start empty;
 * Enumeration and PrimitiveType build on it. Add methods append and allow duplicates. Set methods
 * keep the caller's list itself, so the caller's edits after setOwnedAttribute or
 * setOwnedOperation appear here.
 */
using System.Collections.Generic;
using GARVELIO.MelveRel.UMLSyntax.Classification;
using GARVELIO.MelveRel.UMLSyntax.CommonBehavior;

namespace GARVELIO.MelveRel.UMLSyntax.SimpleClassifiers
{
    public class DataType : Classifier
    {
        public List<Property> ownedAttribute = new List<Property>();
        public List<Operation> ownedOperation = new List<Operation>();
        public void addOwnedAttribute(Property Attribute)
        {
            this.ownedAttribute.Add(Attribute);
        }
        public void setOwnedAttribute(List<Property> properties)
        {
            this.ownedAttribute = properties;
        }

        public void addOwnedOperation(Operation ope)
        {
            this.ownedOperation.Add(ope);
        }
        public void setOwnedOperation(List<Operation> operations)
        {
            this.ownedOperation = operations;
        }
    }
}
