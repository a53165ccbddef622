/*
 * A Class_ subtype that adds component data: a flag for indirect instantiation, packaged elements,
 * provided and required interfaces, and realizations. Each list pairs an appending add with a set
 * that adopts the caller's list.
 */
using System.Collections.Generic;
using GARVELIO.MelveRel.UMLSyntax.CommonStructure;

namespace GARVELIO.MelveRel.UMLSyntax.StructuredClassifiers
{
    public class Component : Class_
    {
        /// <summary>
        /// Starts false until setIsIndirectlyInstantiated changes it.
        /// </summary>
        public bool isIndirectlyInstantiated = false;
        public List<CommonStructure.PackageableElement> packagedElement = new List<CommonStructure.PackageableElement>();
        /// <summary>
        /// provided and required are stored lists filled by the caller, not computed from
        /// realizations or ports.
        /// </summary>
        public List<SimpleClassifiers.Interface_> provided = new List<SimpleClassifiers.Interface_>();
        public List<ComponentRealization> realization = new List<ComponentRealization>();
        public List<SimpleClassifiers.Interface_> required = new List<SimpleClassifiers.Interface_>();
        public void setIsIndirectlyInstantiated(bool IsIndirectly)
        {
            isIndirectlyInstantiated = IsIndirectly;
        }

        public void addPackagedElement(CommonStructure.PackageableElement element)
        {
            packagedElement.Add(element);
        }
        public void setPackagedElement(List<CommonStructure.PackageableElement> elements)
        {
            packagedElement = elements;
        }

        public void addProvided(SimpleClassifiers.Interface_ interface_)
        {
            provided.Add(interface_);
        }
        public void setProvided(List<SimpleClassifiers.Interface_> interfaces)
        {
            provided = interfaces;
        }
        /// <summary>
        /// addRealization does not set the realization's abstraction to this component, so
        /// ComponentRealization.setAbstraction needs its own call.
        /// </summary>
        public void addRealization(ComponentRealization component)
        {
            realization.Add(component);
        }
        public void setRealization(List<ComponentRealization> components)
        {
            realization = components;
        }
        public void addRequired(SimpleClassifiers.Interface_ interface_)
        {
            required.Add(interface_);
        }
        /// <summary>
        /// Like the other set methods, this keeps the caller's list, and passing null makes a later
        /// addRequired throw.
        /// </summary>
        public void setRequired(List<SimpleClassifiers.Interface_> interfaces)
        {
            required = interfaces;
        }
    }
}
