/*
 * Repository wrapper around a syntax Class_ that adds a name index over attributes supplied by the
 * caller, plus lazily built views of the class's own attributes and behaviours. setAttributes must
 * run before name lookups can find anything: until then getProperty throws for every name and
 * findProperty returns null. Declared properties are wrapped once and cached, while opaque
 * behaviours are wrapped afresh on each call.
 */
using System;
using System.Collections.Generic;
using Fuml.Syntax.CommonStructure;
using Fuml.Syntax.CommonBehavior;
using Fuml.Syntax.Classification;
using Fuml.Syntax.StructuredClassifiers;

namespace Fuml.Elbenix.Repository.Model {

    public class Class_: Classifier, IClass_ {

        private Fuml.Syntax.StructuredClassifiers.Class_ class_;

        private System.Collections.Generic.List<IProperty> attributes;
        private System.Collections.Generic.Dictionary<String, IProperty> namedAttributes;
        private System.Collections.Generic.List<IProperty> declaredAttributes;
        private System.Collections.Generic.List<Operation> operations;

        public Class_(Fuml.Syntax.StructuredClassifiers.Class_ class_, IRepositoryArtifact artifact)
            : base(class_, artifact) {
            this.class_ = class_;
        }

        /// <summary>
        /// Keeps the given list as is and indexes each attribute whose name is non-blank. With
        /// duplicate names the later attribute wins, and if no name qualifies the index stays null.
        /// </summary>
        public void setAttributes(List<IProperty> attributes) {
            this.attributes = attributes;

            if (this.attributes != null)
            {
                foreach (IProperty p in this.attributes)
                {
                    if (p.getName() != null && p.getName().Trim().Length > 0)
                    {
                        if (namedAttributes == null)
                            namedAttributes = new Dictionary<string, IProperty>();

                        namedAttributes[p.getName()] = p;
                    }
                }
            }
        }

        public void setOperations(List<Operation> operations)
        {
            this.operations = operations;
        }

        public PropertyList getOwnedAttribute() 
        {
            return class_.ownedAttribute;
        }

        public OperationList getOwnedOperation()
        {
            return class_.ownedOperation;
        }

        /// <summary>
        /// Returns this wrapper itself, not the wrapped syntax class.
        /// </summary>
        public IClass_ getDelegate() {
            return this;
        }

        public IProperty getProperty(string name) {
            return getProperty(name, false);
        }

        public IProperty findProperty(string name) {
            return getProperty(name, true);
        }

        /// <summary>
        /// Looks the name up in the index. A missing name throws unless supressErrors is set, in
        /// which case null is returned.
        /// </summary>
        private IProperty getProperty(string name, bool supressErrors) {
            
            IProperty p = null;
            if (namedAttributes != null)
                namedAttributes.TryGetValue(name, out p);

            if (p == null && !supressErrors)
                throw new Exception("no attribute found for, " + getName() + "." + name);

            return p;
        }

        public List<IProperty> getNamedProperties() {
        
            List<IProperty> properties = new List<IProperty>();
            if(namedAttributes != null)
            {
                properties.AddRange(new List<IProperty>(namedAttributes.Values));
            }
            return properties;
        }

        /// <summary>
        /// Returns the very list passed to setAttributes, so changes to it show through. A fresh
        /// empty list is returned when none was set.
        /// </summary>
        public List<IProperty> getAllProperties()
        {
            if (attributes != null)
                return attributes;
            else
                return new List<IProperty>();
        }

        /// <summary>
        /// Built on the first call from ownedAttribute and cached, so attributes added to the
        /// syntax class afterwards are not seen.
        /// </summary>
        public List<IProperty> getDeclaredProperties()
        {
            if (declaredAttributes == null)
            {
                declaredAttributes = new List<IProperty>();
                foreach (Fuml.Syntax.Classification.Property p in class_.ownedAttribute)
                {
                    IProperty property = new Property(p, getArtifact());
                    declaredAttributes.Add(property);
                }
            }

            return declaredAttributes;
        }

        public List<IOpaqueBehavior> getOpaqueBehaviors() {

            List<IOpaqueBehavior> behaviors = new List<IOpaqueBehavior>();
            foreach (Behavior b in class_.ownedBehavior) {
                if (b is Fuml.Syntax.CommonBehavior.OpaqueBehavior)
                    behaviors.Add(new OpaqueBehavior((Fuml.Syntax.CommonBehavior.OpaqueBehavior) b, artifact));
            }

            return behaviors;
        }

    }
}
