/*
 * Abstract element with a name, visibility, owning namespace, qualified name and client and
 * supplier dependency lists. Each value is stored by its own setter; the qualified name is kept as
 * given and not derived from name and namespace_.
 */
using System.Collections.Generic;
using GARVELIO.MelveRel.UMLSyntax.Values;

namespace GARVELIO.MelveRel.UMLSyntax.CommonStructure
{
    public abstract class NamedElement : Element
    {
        [OutputRemark(false)]
        public List<Dependency> clientDependency = new List<Dependency>();
        public string name = "";

        [OutputRemark(false)]
        public StringExpression nameExpression = null;
        [OutputRemark(false)]
        public Namespace namespace_ = null;
        /// <summary>
        /// Defaults to public_; PackageableElement hides this field with its own, so reading
        /// visibility through a PackageableElement-typed reference gets that copy instead.
        /// </summary>
        public VisibilityKind visibility = VisibilityKind.public_;
        /// <summary>
        /// An auto-property rather than a field, unlike the other members, and null until set.
        /// </summary>
        [OutputRemark(false)]
        public string qualifiedName { get; set; }
        [OutputRemark(false)]
        public List<Dependency> supplierDependency = new List<Dependency>();

        protected NamedElement() 
        { 
        }

        /// <summary>
        /// Only appends on this side; the dependency's client field is not set here.
        /// </summary>
        public void addClientDependency(Dependency dependency)
        {
            clientDependency.Add(dependency);
        }

        public void setClientDependency(List<Dependency> dependencies)
        {
            clientDependency = dependencies;
        }

        public void setName(string name)
        {
            this.name = name;
        }

        public void setNameExpression(StringExpression expression)
        {
            nameExpression = expression;
        }

        public void setNamespace(Namespace namespace_)
        {
            this.namespace_ = namespace_;
        }

        public void setQualifiedName(string qualifiedName)
        {
            this.qualifiedName = qualifiedName;
        }

        /// <summary>
        /// Virtual: PackageableElement and ValueSpecification override it to write their own field
        /// as well as this one.
        /// </summary>
        public virtual void setVisibility(VisibilityKind visibility)
        {
            this.visibility = visibility;
        }

        public void addSupplierDependency(Dependency dependency)
        {
            supplierDependency.Add(dependency);
        }

        public void setSupplierDependency(List<Dependency> dependencies)
        {
            supplierDependency = dependencies;
        }
    }
}
